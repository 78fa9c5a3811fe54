/*
 * Reads an XML or JSON file, flattens each record into lists of values keyed by path, and either
 * previews the records as tab-separated rows or writes them as MARC mnemonic text driven by a
 * profile. ReadRecords rebuilds the shared column list through AddValue while it flattens, and
 * Preview and Values then index that list. A profile's column numbers therefore mean
 * first-appearance order in the same file. ProcessProfile parses the profile, reads every record,
 * builds its lines with BuildRecord, optionally sorts them and raises UpdateStatus once per record
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace meparsemarkup
{
    /// <summary>
    /// Raised by ProcessProfile after each record has been written, with empty event args.
    /// </summary>
    public delegate void ProcessedRecord(object sender, EventArgs e);

    public static class helpers
    {
        /// <summary>
        /// True only for non-empty text that int.TryParse accepts, so "008" and "245" count as
        /// numeric and "LDR" does not.
        /// </summary>
        public static bool IsNumeric(string sValue)
        {
            int iValue;
            return !string.IsNullOrEmpty(sValue) && int.TryParse(sValue, out iValue);
        }
    }

    /// <summary>
    /// Reads XML or JSON records as delimited rows: each record is flattened into columns named by
    /// the path of each value below the record node ("title", "author/name", "@id"), numbered in
    /// the order they first appear. A profile (.xprofile) maps those column numbers to MARC fields.
    /// </summary>
    public class delimitedText
    {
        /// <summary>
        /// One mapping line of a profile: lng_Tab indexes lColumns, str_MARC_Field is a spec such
        /// as "245$a" or "*245$a", and str_Punc is trailing punctuation or, when lng_Constant is 1,
        /// the constant text; lng_Repeatable 1 takes every value.
        /// </summary>
        public struct T_Fields
        {
            public int lng_Tab;
            public string str_Indicators;
            public string str_MARC_Field;
            public string str_Punc;
            public int lng_Constant;
            public int lng_Repeatable;
        }

        public event ProcessedRecord UpdateStatus;

        public string LastError { get; set; } = "";

        /// <summary>
        /// Column paths in first-appearance order, replaced on every ReadRecords call, so they
        /// describe only the file read last; hColumns mirrors it to reject duplicates.
        /// </summary>
        private List<string> lColumns = new List<string>();
        private HashSet<string> hColumns = new HashSet<string>();

        public string[] parseXMLAsDelimitedPreview(string sFile, string sRecordElement, int iLimit)
        {
            return Preview(sFile, sRecordElement, iLimit, false);
        }

        public string[] parseJsonAsDelimitedPreview(string sFile, string sRecordElement, int iLimit)
        {
            return Preview(sFile, sRecordElement, iLimit, true);
        }

        /// <summary>
        /// Row 0 holds the column names, rows 1..n one record each; cells are tab separated and
        /// repeated values in a cell are joined with "; ". Null when no record is found.
        /// </summary>
        private string[] Preview(string sFile, string sRecordElement, int iLimit, bool bJson)
        {
            LastError = "";
            List<Dictionary<string, List<string>>> lRecords = ReadRecords(sFile, sRecordElement, bJson, iLimit);
            if (lRecords.Count == 0)
            {
                LastError = "No records were found at: " + sRecordElement;
                return null;
            }
            List<string> lRows = new List<string>();
            lRows.Add(string.Join("\t", lColumns));
            foreach (Dictionary<string, List<string>> dRecord in lRecords)
            {
                string[] arrCells = new string[lColumns.Count];
                for (int i = 0; i < lColumns.Count; i++)
                    arrCells[i] = dRecord.ContainsKey(lColumns[i]) ? Clean(string.Join("; ", dRecord[lColumns[i]])) : "";
                lRows.Add(string.Join("\t", arrCells));
            }
            return lRows.ToArray();
        }

        public bool ProcessProfile(string sSource, string sDest, string sProfile, string sFilingChars)
        {
            LastError = "";
            try
            {
                bool bSort = false, bNonFiling = false;
                string sRecordNode = "";
                List<T_Fields> lMap = new List<T_Fields>();
                // Lines starting "#SORT", "#CALC_NONFILING" or "#RECORD_NODE=" set options; other
                // lines not starting with "#" that contain U+001E are mappings, and all remaining
                // lines are ignored.
                foreach (string sLine in File.ReadAllLines(sProfile, Encoding.UTF8))
                {
                    if (sLine.StartsWith("#SORT"))
                        bSort = true;
                    else if (sLine.StartsWith("#CALC_NONFILING"))
                        bNonFiling = true;
                    else if (sLine.StartsWith("#RECORD_NODE="))
                        sRecordNode = sLine.Substring(13).Trim();
                    else if (!sLine.StartsWith("#") && sLine.IndexOf('\u001E') > -1)
                    {
                        // A mapping needs at least three parts; fewer, or a non-numeric number
                        // part, throws and ends in LastError through the catch below.
                        string[] arrLine = sLine.Split('\u001E');
                        T_Fields objField = new T_Fields();
                        objField.lng_Tab = Convert.ToInt32(arrLine[0]);
                        objField.str_Indicators = arrLine[1];
                        objField.str_MARC_Field = arrLine[2];
                        objField.str_Punc = arrLine.Length > 3 ? arrLine[3] : "";
                        objField.lng_Constant = arrLine.Length > 4 ? Convert.ToInt32(arrLine[4]) : 0;
                        objField.lng_Repeatable = arrLine.Length > 5 ? Convert.ToInt32(arrLine[5]) : 0;
                        lMap.Add(objField);
                    }
                }
                if (lMap.Count == 0)
                {
                    LastError = "The profile defines no field mappings.";
                    return false;
                }

                // The default articles are replaced wholesale by the first tab-separated column of
                // each non-empty line of the filing-characters file, lower-cased.
                List<string> lArticles = new List<string>() { "a", "an", "the" };
                if (bNonFiling && !string.IsNullOrEmpty(sFilingChars) && File.Exists(sFilingChars))
                {
                    lArticles = File.ReadAllLines(sFilingChars).Select(s => s.Split('\t')[0].Trim().ToLower()).Where(s => s.Length > 0).ToList();
                }

                // Files ending in ".json" are read as JSON and anything else as XML, with no limit
                // on the record count.
                List<Dictionary<string, List<string>>> lRecords = ReadRecords(sSource, sRecordNode, sSource.ToLower().EndsWith(".json"), int.MaxValue);
                using (StreamWriter objWriter = new StreamWriter(sDest, false, new UTF8Encoding(false)))
                {
                    foreach (Dictionary<string, List<string>> dRecord in lRecords)
                    {
                        List<string> lFields = BuildRecord(dRecord, lMap, bNonFiling, lArticles);
                        if (bSort)
                            lFields = lFields.OrderBy(s => s.Substring(1, 3) == "LDR" ? "" : s.Substring(1, 3), StringComparer.Ordinal).ToList();
                        foreach (string sField in lFields)
                            objWriter.WriteLine(sField);
                        // The blank line separates one record from the next.
                        objWriter.WriteLine();
                        UpdateStatus?.Invoke(this, EventArgs.Empty);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// One mnemonic line per field. Mappings whose field carries the same run of leading "*"
        /// and tag (a join) make one field together; any other mapping makes a field of its own,
        /// one per value when it is repeatable (else from the first value). A constant mapping
        /// takes its text from the punctuation slot.
        /// </summary>
        private List<string> BuildRecord(Dictionary<string, List<string>> dRecord, List<T_Fields> lMap, bool bNonFiling, List<string> lArticles)
        {
            List<string> lFields = new List<string>();
            string sLeader = null;
            // Join keys already emitted; a join's whole group is handled at its first mapping, so
            // its later members are skipped here.
            HashSet<string> hDone = new HashSet<string>();
            for (int i = 0; i < lMap.Count; i++)
            {
                string sMap = lMap[i].str_MARC_Field ?? "";
                string sJoin = JoinKey(sMap);
                if (sJoin != null && !hDone.Add(sJoin))
                    continue;
                // A group collects, in profile order, every mapping from i on with the same key:
                // "*245$a" and "*245$b" share "*245" and make one field "$a...$b...", while
                // "**245$c" has key "**245" and makes another.
                List<T_Fields> lGroup = sJoin == null ? new List<T_Fields>() { lMap[i] } : lMap.Skip(i).Where(f => JoinKey(f.str_MARC_Field) == sJoin).ToList();

                string sTag = Tag(sMap);
                string sInd = "";
                StringBuilder sbData = new StringBuilder();
                foreach (T_Fields objMap in lGroup)
                {
                    // The subfield code is the text after the first '$', e.g. "a" from "245$a";
                    // empty when there is no '$'.
                    string sCode = objMap.str_MARC_Field.IndexOf('$') > -1 ? objMap.str_MARC_Field.Substring(objMap.str_MARC_Field.IndexOf('$') + 1) : "";
                    if (sInd.Length == 0 && !string.IsNullOrEmpty(objMap.str_Indicators))
                        sInd = objMap.str_Indicators;
                    foreach (string sValue in Values(dRecord, objMap))
                    {
                        if (sTag.ToUpper() == "LDR")
                            sLeader = sValue.PadRight(24).Substring(0, 24).Replace(' ', '\\');
                        else if (helpers.IsNumeric(sTag) && Convert.ToInt32(sTag) < 10)
                            lFields.Add("=" + sTag + "  " + sValue.Replace(' ', '\\'));
                        else if (sJoin != null)
                            sbData.Append(sCode.Length > 0 ? "$" + sCode : "").Append(sValue);
                        else if (sCode.Length > 0 || helpers.IsNumeric(sTag))
                            lFields.Add(DataField(sTag, sInd, (sCode.Length > 0 ? "$" + sCode : "") + sValue, bNonFiling, lArticles));
                        else
                            lFields.Add("=" + sTag + "  " + sValue);
                    }
                }
                // A join whose mappings produced no values adds no field.
                if (sbData.Length > 0)
                    lFields.Add(DataField(sTag, sInd, sbData.ToString(), bNonFiling, lArticles));
            }
            // The leader always comes first, using the default text when no LDR mapping gave a
            // value.
            lFields.Insert(0, "=LDR  " + (sLeader ?? "00000nam\\a2200000\\\\\\4500"));
            return lFields;
        }

        private static string JoinKey(string sMap)
        {
            sMap = sMap ?? "";
            // The leading run of "*" plus the tag, e.g. "**245$a" gives "**245"; a spec without a
            // leading "*" is not a join and gives null.
            return sMap.StartsWith("*") ? sMap.Substring(0, sMap.Length - sMap.TrimStart('*').Length) + Tag(sMap) : null;
        }

        private static string Tag(string sMap)
        {
            string sTag = sMap.TrimStart('*');
            // Strips the join stars and the subfield part: "*245$a" gives "245", "LDR" stays
            // "LDR".
            return sTag.IndexOf('$') > -1 ? sTag.Substring(0, sTag.IndexOf('$')) : sTag;
        }

        private List<string> Values(Dictionary<string, List<string>> dRecord, T_Fields objMap)
        {
            List<string> lValues = new List<string>();
            // A constant ignores the column and yields its text once; an empty text is dropped by
            // the final filter.
            if (objMap.lng_Constant == 1)
                lValues.Add(objMap.str_Punc ?? "");
            else if (objMap.lng_Tab >= 0 && objMap.lng_Tab < lColumns.Count && dRecord.ContainsKey(lColumns[objMap.lng_Tab]))
            {
                foreach (string sValue in dRecord[lColumns[objMap.lng_Tab]])
                {
                    // "$" becomes "{dollar}" so data cannot be read as a subfield delimiter;
                    // punctuation is added only when missing, so "Smith" with "." gives "Smith."
                    // and "Smith." stays as it is.
                    string sText = Clean(sValue).Replace("$", "{dollar}");
                    if (!string.IsNullOrEmpty(objMap.str_Punc) && !sText.EndsWith(objMap.str_Punc))
                        sText += objMap.str_Punc;
                    lValues.Add(sText);
                    // A non-repeatable mapping keeps only the first value.
                    if (objMap.lng_Repeatable != 1)
                        break;
                }
            }
            return lValues.Where(s => s.Length > 0).ToList();
        }

        /// <summary>
        /// A data field line; with bNonFiling the nonfiling-characters indicator of title fields
        /// is set from the leading article of $a.
        /// </summary>
        private static string DataField(string sTag, string sInd, string sData, bool bNonFiling, List<string> lArticles)
        {
            // Indicators become exactly two characters with backslash for blank: "1" gives "1\",
            // "" gives "\\", "123" gives "12".
            sInd = sInd.Replace(' ', '\\').PadRight(2, '\\').Substring(0, 2);
            // iPos picks which indicator holds the nonfiling count: the first for 130, 630, 730
            // and 740, the second for 222, 240, 242, 243, 245 and 830.
            int iPos = "130 630 730 740".Contains(sTag) ? 0 : "222 240 242 243 245 830".Contains(sTag) ? 1 : -1;
            if (bNonFiling && iPos > -1 && sData.StartsWith("$a"))
            {
                string sTitle = sData.Substring(2).ToLower();
                int iSkip = 0;
                foreach (string sArticle in lArticles)
                {
                    // The longest matching article wins; one followed by a space counts the space
                    // ("the" gives 4), one ending in an apostrophe counts only itself ("l'" gives
                    // 2). So "$aThe cat" with indicators "1\" becomes "14$aThe cat".
                    if (sTitle.StartsWith(sArticle + " ") || (sArticle.EndsWith("'") && sTitle.StartsWith(sArticle)))
                        iSkip = Math.Max(iSkip, sArticle.Length + (sArticle.EndsWith("'") ? 0 : 1));
                }
                // The count is capped at 9 because the indicator holds one digit.
                sInd = sInd.Remove(iPos, 1).Insert(iPos, Math.Min(iSkip, 9).ToString());
            }
            return "=" + sTag + "  " + sInd + sData;
        }

        private static string Clean(string sValue)
        {
            return sValue.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ").Trim();
        }

        /// <summary>
        /// Flattens up to iLimit records and extends the column list with paths not seen yet.
        /// </summary>
        private List<Dictionary<string, List<string>>> ReadRecords(string sFile, string sRecordNode, bool bJson, int iLimit)
        {
            List<Dictionary<string, List<string>>> lRecords = new List<Dictionary<string, List<string>>>();
            // Columns are rebuilt from scratch, so profile column numbers follow this read alone.
            lColumns = new List<string>();
            hColumns = new HashSet<string>();
            sRecordNode = (sRecordNode ?? "").Trim();
            if (bJson)
            {
                using (JsonDocument objDoc = JsonDocument.Parse(File.ReadAllText(sFile), new JsonDocumentOptions() { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                {
                    List<JsonElement> lNodes = new List<JsonElement>() { objDoc.RootElement };
                    // A leading "$" is dropped and steps split on "." or "/"; arrays are expanded
                    // before each step, so "records.item" passes through arrays, and an empty path
                    // keeps the root.
                    foreach (string sStep in sRecordNode.TrimStart('$').Split(new char[] { '.', '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        List<JsonElement> lNext = new List<JsonElement>();
                        foreach (JsonElement objNode in Expand(lNodes))
                        {
                            JsonElement objChild;
                            if (objNode.ValueKind == JsonValueKind.Object && objNode.TryGetProperty(sStep, out objChild))
                                lNext.Add(objChild);
                        }
                        lNodes = lNext;
                    }
                    // An array at the end of the path gives one record per item; any other node is
                    // a single record.
                    foreach (JsonElement objNode in Expand(lNodes).Take(iLimit))
                    {
                        Dictionary<string, List<string>> dRecord = new Dictionary<string, List<string>>();
                        FlattenJson(objNode, "", dRecord);
                        lRecords.Add(dRecord);
                    }
                }
                return lRecords;
            }

            // With a null resolver, DTDs and external resources named in the file are not fetched.
            XmlDocument objXml = new XmlDocument() { XmlResolver = null };
            objXml.Load(sFile);
            IEnumerable<XmlElement> lElements;
            // An empty node or the root's name makes the whole document one record; a value
            // containing "/" is run as XPath; otherwise every descendant element with that name or
            // local name is a record, in document order.
            if (sRecordNode.Length == 0 || sRecordNode == objXml.DocumentElement.Name || sRecordNode == objXml.DocumentElement.LocalName)
                lElements = new XmlElement[] { objXml.DocumentElement };
            else if (sRecordNode.IndexOf('/') > -1)
                lElements = objXml.SelectNodes(sRecordNode).OfType<XmlElement>();
            else
                lElements = objXml.DocumentElement.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.Name == sRecordNode || e.LocalName == sRecordNode);
            foreach (XmlElement objRecord in lElements.Take(iLimit))
            {
                Dictionary<string, List<string>> dRecord = new Dictionary<string, List<string>>();
                FlattenXml(objRecord, "", dRecord);
                lRecords.Add(dRecord);
            }
            return lRecords;
        }

        /// <summary>
        /// Flattens one level of arrays only; nested arrays are yielded as array elements.
        /// </summary>
        private static IEnumerable<JsonElement> Expand(List<JsonElement> lNodes)
        {
            foreach (JsonElement objNode in lNodes)
            {
                if (objNode.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement objItem in objNode.EnumerateArray())
                        yield return objItem;
                }
                else
                    yield return objNode;
            }
        }

        private void AddValue(Dictionary<string, List<string>> dRecord, string sPath, string sValue)
        {
            // Null or whitespace-only values are skipped, so such a path never becomes a column.
            if (sValue == null || sValue.Trim().Length == 0)
                return;
            if (hColumns.Add(sPath))
                lColumns.Add(sPath);
            if (!dRecord.ContainsKey(sPath))
                dRecord.Add(sPath, new List<string>());
            dRecord[sPath].Add(sValue.Trim());
        }

        private void FlattenXml(XmlElement objElement, string sPath, Dictionary<string, List<string>> dRecord)
        {
            // The record element's own path is "", so its children get bare names like "title" and
            // grandchildren "author/name".
            string sPrefix = sPath.Length == 0 ? "" : sPath + "/";
            foreach (XmlAttribute objAttr in objElement.Attributes)
            {
                // Namespace declarations are not data and never become "@xmlns" columns.
                if (objAttr.Name != "xmlns" && !objAttr.Name.StartsWith("xmlns:"))
                    AddValue(dRecord, sPrefix + "@" + objAttr.Name, objAttr.Value);
            }
            bool bChildren = false;
            foreach (XmlNode objNode in objElement.ChildNodes)
            {
                if (objNode is XmlElement)
                {
                    bChildren = true;
                    // Repeated child elements share one path, so their values collect in the same
                    // list.
                    FlattenXml((XmlElement)objNode, sPrefix + objNode.Name, dRecord);
                }
            }
            // Only leaf elements contribute text; an element with child elements drops its own
            // text, and a leaf record element is keyed by its own name.
            if (!bChildren)
                AddValue(dRecord, sPath.Length == 0 ? objElement.Name : sPath, objElement.InnerText);
        }

        private void FlattenJson(JsonElement objNode, string sPath, Dictionary<string, List<string>> dRecord)
        {
            switch (objNode.ValueKind)
            {
                case JsonValueKind.Object:
                    foreach (JsonProperty objProp in objNode.EnumerateObject())
                        FlattenJson(objProp.Value, sPath.Length == 0 ? objProp.Name : sPath + "/" + objProp.Name, dRecord);
                    break;
                case JsonValueKind.Array:
                    foreach (JsonElement objItem in objNode.EnumerateArray())
                        FlattenJson(objItem, sPath, dRecord);
                    break;
                case JsonValueKind.String:
                    // Strings use their unescaped text; a bare scalar record is keyed "value".
                    AddValue(dRecord, sPath.Length == 0 ? "value" : sPath, objNode.GetString());
                    break;
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    break;
                default:
                    // Numbers and booleans keep their raw JSON text, e.g. "12.50" or "true".
                    AddValue(dRecord, sPath.Length == 0 ? "value" : sPath, objNode.GetRawText());
                    break;
            }
        }
    }
}
