/*
 * Converts mnemonic MARC text into table rows and back again. ExportData reads records lazily
 * through ReadMnemonic and splits each line into control-field or subfield rows. It holds every
 * record in memory, then writes either tab-separated text with a header or an indented JSON array.
 * ImportData reads tab-separated rows only: a filled Record column starts a new record and a
 * change in the Field column starts a new line. Both raise UpdateStatus once per record and use
 * IsControl for fields that have no indicators or subfields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace FormatHandler
{
    /// <summary>
    /// Moves mnemonic records to and from an OpenRefine-friendly table: one row per control field
    /// or subfield, with the record number (on the first row of each record only, as OpenRefine's
    /// record mode expects), the field's position in the record, tag, indicators, subfield code
    /// and value.
    /// </summary>
    public class OpenRefine
    {
        public enum ExportFormats
        {
            json,
            tsv
        }

        public event EventHandler UpdateStatus;

        /// <summary>
        /// Column order shared by both directions. Index 0 is the record number, and the JSON
        /// writer uses the other names, in lower case, as keys.
        /// </summary>
        private static readonly string[] HEADER = { "Record", "Field", "Tag", "Indicators", "Subfield", "Value" };

        public void ExportData(string sSource, string sDest, out Exception objErr, ExportFormats eFormat)
        {
            objErr = null;
            try
            {
                List<List<string[]>> lRecords = new List<List<string[]>>();
                foreach (List<string> lLines in ReadMnemonic(sSource))
                {
                    List<string[]> lRows = new List<string[]>();
                    for (int iField = 0; iField < lLines.Count; iField++)
                    {
                        string sLine = lLines[iField];
                        // The tag is read from positions 1 to 3 and the data from position 6, past
                        // the two spaces after the tag. "=245  10$aTitle" gives tag 245 and data
                        // "10$aTitle", while "=LDR" gives tag LDR and no data.
                        string sTag = sLine.Length > 4 ? sLine.Substring(1, 3) : sLine.Substring(1);
                        string sData = sLine.Length > 6 ? sLine.Substring(6) : "";
                        string sField = (iField + 1).ToString();
                        if (IsControl(sTag))
                        {
                            lRows.Add(new string[] { "", sField, sTag, "", "", sData });
                            continue;
                        }
                        // The first two data characters are the indicators, and splitting the rest
                        // on '$' gives the subfields. "10$aTitle$cMe" gives indicators 10 and rows
                        // a/Title and c/Me. Text before the first '$' becomes a row with an empty
                        // subfield code.
                        string sInd = sData.Length > 2 ? sData.Substring(0, 2) : sData;
                        string[] arrParts = sData.Substring(sInd.Length).Split('$');
                        int iRows = lRows.Count;
                        if (arrParts[0].Length > 0)
                            lRows.Add(new string[] { "", sField, sTag, sInd, "", arrParts[0].Replace("{dollar}", "$") });
                        for (int i = 1; i < arrParts.Length; i++)
                        {
                            string sCode = arrParts[i].Length > 0 ? arrParts[i].Substring(0, 1) : "";
                            lRows.Add(new string[] { "", sField, sTag, sInd, sCode, arrParts[i].Substring(sCode.Length).Replace("{dollar}", "$") });
                        }
                        // A field that produced no row, such as one with indicators and no
                        // subfields, still gets one empty row so its tag and indicators survive
                        // the round trip.
                        if (lRows.Count == iRows)
                            lRows.Add(new string[] { "", sField, sTag, sInd, "", "" });
                    }
                    // Only the first row of a record carries its number, counted from 1 over the
                    // records read so far.
                    if (lRows.Count > 0)
                        lRows[0][0] = (lRecords.Count + 1).ToString();
                    lRecords.Add(lRows);
                    UpdateStatus?.Invoke(this, EventArgs.Empty);
                }

                if (eFormat == ExportFormats.tsv)
                {
                    using (StreamWriter objWriter = new StreamWriter(sDest, false, new UTF8Encoding(false)))
                    {
                        objWriter.WriteLine(string.Join("\t", HEADER));
                        foreach (List<string[]> lRows in lRecords)
                        {
                            foreach (string[] arrRow in lRows)
                                objWriter.WriteLine(string.Join("\t", Array.ConvertAll(arrRow, s => s.Replace("\t", " "))));
                        }
                    }
                    return;
                }

                using (FileStream objStream = new FileStream(sDest, FileMode.Create, FileAccess.Write))
                using (Utf8JsonWriter objJson = new Utf8JsonWriter(objStream, new JsonWriterOptions() { Indented = true }))
                {
                    objJson.WriteStartArray();
                    for (int r = 0; r < lRecords.Count; r++)
                    {
                        objJson.WriteStartObject();
                        // Each record becomes an object holding its number and a fields array of
                        // row objects, which leave out the record column.
                        objJson.WriteString("record", (r + 1).ToString());
                        objJson.WriteStartArray("fields");
                        foreach (string[] arrRow in lRecords[r])
                        {
                            objJson.WriteStartObject();
                            for (int c = 1; c < HEADER.Length; c++)
                                objJson.WriteString(HEADER[c].ToLower(), arrRow[c]);
                            objJson.WriteEndObject();
                        }
                        objJson.WriteEndArray();
                        objJson.WriteEndObject();
                    }
                    objJson.WriteEndArray();
                }
            }
            catch (Exception ex)
            {
                // The exception is handed back through objErr and also rethrown, so callers see it
                // either way.
                objErr = ex;
                throw;
            }
        }

        public void ImportData(string sSource, string sDest, out Exception objErr)
        {
            objErr = null;
            try
            {
                StringBuilder sbOut = new StringBuilder();
                StringBuilder sbRecord = new StringBuilder();
                StringBuilder sbLine = null;
                string sLastField = null;
                foreach (string sRow in File.ReadAllLines(sSource, Encoding.UTF8))
                {
                    if (sRow.Trim().Length == 0)
                        continue;
                    string[] arrCols = sRow.Split('\t');
                    // Short rows are padded to six columns, and the nulls from padding become
                    // empty strings, so later column reads never fail.
                    if (arrCols.Length < HEADER.Length)
                        Array.Resize(ref arrCols, HEADER.Length);
                    for (int c = 0; c < arrCols.Length; c++)
                        arrCols[c] = arrCols[c] ?? "";
                    // The header row is recognised by its Record and Tag cells and is skipped
                    // wherever it appears.
                    if (arrCols[0] == HEADER[0] && arrCols[2] == HEADER[2])
                        continue;

                    bool bNewRecord = arrCols[0].Trim().Length > 0;
                    // A filled Record cell or a new Field number ends the current line. A new
                    // record also flushes the finished record to the output, followed by a blank
                    // line.
                    if (bNewRecord || arrCols[1] != sLastField)
                    {
                        if (sbLine != null)
                            sbRecord.Append(sbLine.ToString()).Append(Environment.NewLine);
                        if (bNewRecord && sbRecord.Length > 0)
                        {
                            sbOut.Append(sbRecord.ToString()).Append(Environment.NewLine);
                            sbRecord.Clear();
                            UpdateStatus?.Invoke(this, EventArgs.Empty);
                        }
                        // A line starts with "=", the tag and two spaces, then the indicators, or
                        // for a control field its whole value. A row with no subfield code adds
                        // its value as the text before the first '$'.
                        sbLine = new StringBuilder("=" + arrCols[2] + "  " + (IsControl(arrCols[2]) ? arrCols[5] : arrCols[3]));
                        sLastField = arrCols[1];
                        if (IsControl(arrCols[2]))
                            continue;
                        if (arrCols[4].Length == 0)
                        {
                            sbLine.Append(arrCols[5].Replace("$", "{dollar}"));
                            continue;
                        }
                    }
                    // Subfield rows append '$', the code and the value, with literal dollar signs
                    // escaped as "{dollar}". Rows a/Title and c/Me of field 245 with indicators 10
                    // give "=245  10$aTitle$cMe".
                    sbLine.Append("$").Append(arrCols[4]).Append(arrCols[5].Replace("$", "{dollar}"));
                }
                // The last line and the last record are flushed here, since no following row
                // triggers the flush.
                if (sbLine != null)
                    sbRecord.Append(sbLine.ToString()).Append(Environment.NewLine);
                if (sbRecord.Length > 0)
                {
                    sbOut.Append(sbRecord.ToString()).Append(Environment.NewLine);
                    UpdateStatus?.Invoke(this, EventArgs.Empty);
                }
                File.WriteAllText(sDest, sbOut.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                objErr = ex;
                throw;
            }
        }

        private static bool IsControl(string sTag)
        {
            // LDR, and three-character tags that start with "00" and end in a digit such as 001 or
            // 008, are control fields; 010 is not.
            return sTag == "LDR" || (sTag.Length == 3 && sTag.StartsWith("00") && char.IsDigit(sTag[2]));
        }

        /// <summary>
        /// Mnemonic records: "=TAG  data" lines, records split by blank lines; a line not starting
        /// with "=" continues the line before it.
        /// </summary>
        private static IEnumerable<List<string>> ReadMnemonic(string sFile)
        {
            // Records are yielded one at a time as the file is read. A blank line ends a record,
            // extra blank lines yield nothing, and a continuation line is joined to the line
            // before it with no separator.
            List<string> lLines = new List<string>();
            foreach (string sLine in File.ReadLines(sFile, Encoding.UTF8))
            {
                if (sLine.Trim().Length == 0)
                {
                    if (lLines.Count > 0)
                        yield return lLines;
                    lLines = new List<string>();
                }
                else if (sLine.StartsWith("=") || lLines.Count == 0)
                    lLines.Add(sLine);
                else
                    lLines[lLines.Count - 1] += sLine;
            }
            if (lLines.Count > 0)
                yield return lLines;
        }
    }
}
