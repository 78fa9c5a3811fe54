/*
 * Converts MARC records to JSON and back, and arbitrary XML to JSON and back. Each public method
 * passes ConvertFile a delegate that does the work on an input path and an output path, and that
 * delegate reports a count and an error code. In MarcRecord, a non-control field's Data holds two
 * indicator chars followed by subfields, each starting with 0x1F and a one-char code. The
 * MARC-to-JSON and JSON-to-MARC paths build or take apart that layout. The XML paths are
 * mirror-image recursive walks that use "@name" for attributes and "#text" for text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace mengine60
{
    /// <summary>
    /// JSON conversions. MARC records use the MARC-in-JSON layout:
    /// {"leader":"...","fields":[{"001":"..."},{"245":{"ind1":"1","ind2":"0","subfields":[{"a":"..."}]}}]}.
    /// Other XML maps to JSON with "@name" for attributes and "#text" for text; repeated
    /// elements become arrays.
    /// </summary>
    public partial class mengine60
    {
        private static JsonWriterOptions JsonOptions()
        {
            JsonWriterOptions objOptions = new JsonWriterOptions();
            objOptions.Indented = true;
            objOptions.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            return objOptions;
        }

        /// <summary>
        /// Binary MARC to a JSON array of records. Returns the number of records.
        /// </summary>
        public int ReadMARCtoJSON(ref string sSource, ref string sDest, out int lError)
        {
            // UsedErrorHander is cleared before the conversion runs.
            UsedErrorHander = false;
            return ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                using (Stream objOut = CreateOut(sOut))
                using (Utf8JsonWriter w = new Utf8JsonWriter(objOut, JsonOptions()))
                {
                    // One array wraps every record. It is closed after ForEachRecord returns.
                    w.WriteStartArray();
                    lCount = ForEachRecord(sIn, false, delegate (MarcRecord rec)
                    {
                        // Records are converted to Unicode before writing, so the JSON never
                        // carries MARC-8 bytes.
                        ToUnicode(rec, true);
                        w.WriteStartObject();
                        w.WriteString("leader", rec.Leader);
                        w.WriteStartArray("fields");
                        foreach (MarcField f in rec.Fields)
                        {
                            w.WriteStartObject();
                            if (f.bControl)
                            {
                                // A control field becomes a plain string value keyed by its tag.
                                w.WriteString(f.Tag, f.Data);
                            }
                            else
                            {
                                // Padding guarantees two indicator chars. For example, Data "1"
                                // becomes "1 ", giving ind1 "1" and ind2 " ".
                                string sData = f.Data.PadRight(2);
                                w.WriteStartObject(f.Tag);
                                w.WriteString("ind1", sData.Substring(0, 1));
                                w.WriteString("ind2", sData.Substring(1, 1));
                                w.WriteStartArray("subfields");
                                // parts[0] is whatever sits between the indicators and the first
                                // delimiter, and the loop skips it.
                                string[] parts = sData.Substring(2).Split('\u001F');
                                for (int i = 1; i < parts.Length; i++)
                                {
                                    w.WriteStartObject();
                                    // The first char is the code and the rest is the value. For
                                    // example, "aTitle" gives {"a":"Title"}, and an empty part
                                    // gives {" ":""}.
                                    w.WriteString(parts[i].Length > 0 ? parts[i].Substring(0, 1) : " ", parts[i].Length > 1 ? parts[i].Substring(1) : "");
                                    w.WriteEndObject();
                                }
                                w.WriteEndArray();
                                w.WriteEndObject();
                            }
                            w.WriteEndObject();
                        }
                        w.WriteEndArray();
                        w.WriteEndObject();
                        // Each record is pushed to the stream as it is finished, not held until
                        // the end.
                        w.Flush();
                        return 0;
                    }, out lErr);
                    w.WriteEndArray();
                }
            }, out lError);
        }

        private static string JsonText(JsonElement e)
        {
            // Strings are unescaped and null becomes empty. Numbers, booleans, objects and arrays
            // give their raw JSON text, so 5 gives "5".
            return e.ValueKind == JsonValueKind.String ? e.GetString() : (e.ValueKind == JsonValueKind.Null ? "" : e.GetRawText());
        }

        private static MarcRecord JsonRecord(JsonElement e)
        {
            MarcRecord rec = new MarcRecord();
            // Text from JSON is already Unicode, so the record is flagged that way.
            rec.bUnicode = true;
            JsonElement v;
            if (e.TryGetProperty("leader", out v))
            {
                // The leader is forced to exactly 24 chars by padding with blanks or cutting.
                rec.Leader = JsonText(v).PadRight(24).Substring(0, 24);
            }
            // Without a "fields" array, the record has only a leader.
            if (!e.TryGetProperty("fields", out v) || v.ValueKind != JsonValueKind.Array)
            {
                return rec;
            }
            foreach (JsonElement fe in v.EnumerateArray())
            {
                if (fe.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                // Every property of a field object becomes its own field.
                foreach (JsonProperty p in fe.EnumerateObject())
                {
                    MarcField f = new MarcField();
                    // The tag is forced to exactly 3 chars. For example, "24" becomes "24 ".
                    f.Tag = p.Name.PadRight(3).Substring(0, 3);
                    // Any non-object value, including strings and numbers, makes a control field.
                    if (p.Value.ValueKind != JsonValueKind.Object)
                    {
                        f.bControl = true;
                        f.Data = JsonText(p.Value);
                        rec.Fields.Add(f);
                        continue;
                    }
                    JsonElement ind;
                    // A missing indicator becomes a blank.
                    string sInd1 = p.Value.TryGetProperty("ind1", out ind) ? JsonText(ind) : " ";
                    string sInd2 = p.Value.TryGetProperty("ind2", out ind) ? JsonText(ind) : " ";
                    StringBuilder sb = new StringBuilder();
                    // Each indicator is forced to one char, with empty padded to a blank and
                    // longer text cut.
                    sb.Append(sInd1.PadRight(1).Substring(0, 1)).Append(sInd2.PadRight(1).Substring(0, 1));
                    JsonElement subs;
                    if (p.Value.TryGetProperty("subfields", out subs) && subs.ValueKind == JsonValueKind.Array)
                    {
                        foreach (JsonElement se in subs.EnumerateArray())
                        {
                            if (se.ValueKind != JsonValueKind.Object)
                            {
                                continue;
                            }
                            foreach (JsonProperty sp in se.EnumerateObject())
                            {
                                // Each property in a subfield object becomes 0x1F, the first char
                                // of the name, then the value. An empty name gives the code ' '.
                                sb.Append('\u001F').Append(sp.Name.PadRight(1).Substring(0, 1)).Append(JsonText(sp.Value));
                            }
                        }
                    }
                    f.Data = sb.ToString();
                    rec.Fields.Add(f);
                }
            }
            return rec;
        }

        /// <summary>
        /// JSON (one record object or an array of them) to binary MARC in UTF-8. Returns the
        /// number of records.
        /// </summary>
        public int ReadJSONtoMARC(ref string sSource, ref string sDest, out int lError)
        {
            return ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                lErr = 0;
                // The whole file is parsed into memory before any record is written.
                using (FileStream fs = File.OpenRead(sIn))
                using (JsonDocument doc = JsonDocument.Parse(fs))
                using (Stream objOut = CreateOut(sOut))
                {
                    // A root array supplies many records, and any other root is taken as a single
                    // record.
                    List<JsonElement> records = new List<JsonElement>();
                    if (doc.RootElement.ValueKind == JsonValueKind.Array)
                    {
                        records.AddRange(doc.RootElement.EnumerateArray());
                    }
                    else
                    {
                        records.Add(doc.RootElement);
                    }
                    Func<MarcRecord, int> fnWrite = XmlRecordWriter(objOut, 2);
                    foreach (JsonElement e in records)
                    {
                        // Non-object items are skipped and never reach Tally.
                        if (e.ValueKind != JsonValueKind.Object)
                        {
                            continue;
                        }
                        // Tally folds each writer result into the record count and the error code.
                        Tally(fnWrite(JsonRecord(e)), ref lCount, ref lErr);
                    }
                }
            }, out lError);
        }

        private static void WriteXmlAsJson(Utf8JsonWriter w, XmlElement e)
        {
            List<XmlElement> children = new List<XmlElement>();
            StringBuilder sbText = new StringBuilder();
            // Text, CDATA and significant whitespace are joined together. Comments, processing
            // instructions and ignorable whitespace are dropped.
            foreach (XmlNode n in e.ChildNodes)
            {
                if (n is XmlElement)
                {
                    children.Add((XmlElement)n);
                }
                else if (n.NodeType == XmlNodeType.Text || n.NodeType == XmlNodeType.CDATA || n.NodeType == XmlNodeType.SignificantWhitespace)
                {
                    sbText.Append(n.Value);
                }
            }
            // An element with no attributes and no child elements becomes a plain string, which
            // may be empty.
            if (e.Attributes.Count == 0 && children.Count == 0)
            {
                w.WriteStringValue(sbText.ToString());
                return;
            }
            w.WriteStartObject();
            foreach (XmlAttribute a in e.Attributes)
            {
                // Attribute names keep any prefix. For example, xml:lang becomes "@xml:lang".
                w.WriteString("@" + a.Name, a.Value);
            }
            // Whitespace-only text beside child elements is dropped. Other text is written
            // untrimmed.
            if (sbText.ToString().Trim().Length > 0)
            {
                w.WriteString("#text", sbText.ToString());
            }
            // Child names are collected in order of first appearance. This groups all children of
            // a name together and loses how different names were interleaved.
            List<string> names = new List<string>();
            foreach (XmlElement c in children)
            {
                if (!names.Contains(c.Name))
                {
                    names.Add(c.Name);
                }
            }
            foreach (string sName in names)
            {
                // Matching by full name means children with the same local name but different
                // prefixes stay separate.
                List<XmlElement> same = children.FindAll(c => c.Name == sName);
                w.WritePropertyName(XmlConvert.DecodeName(sName));
                // Only a repeated name becomes an array. A single child gives a bare value, so the
                // same name can be an array in one element and not in another. Worked example: <a
                // x="1"><b>p</b><b>q</b></a> becomes {"@x":"1","b":["p","q"]}.
                if (same.Count > 1)
                {
                    w.WriteStartArray();
                }
                foreach (XmlElement c in same)
                {
                    WriteXmlAsJson(w, c);
                }
                if (same.Count > 1)
                {
                    w.WriteEndArray();
                }
            }
            w.WriteEndObject();
        }

        /// <summary>
        /// Any XML to JSON: {"root": {...}}.
        /// </summary>
        public void ReadXMLtoJSON(ref string sSource, ref string sDest, out int lError)
        {
            ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                lErr = 0;
                XmlDocument doc = new XmlDocument();
                // External DTDs and entities are not fetched while the document loads.
                doc.XmlResolver = null;
                using (XmlReader r = XmlReader.Create(sIn, ReaderSettings(false)))
                {
                    doc.Load(r);
                }
                using (Stream objOut = CreateOut(sOut))
                using (Utf8JsonWriter w = new Utf8JsonWriter(objOut, JsonOptions()))
                {
                    w.WriteStartObject();
                    // DecodeName turns _xHHHH_ escapes back into characters for JSON keys,
                    // reversing XmlName.
                    w.WritePropertyName(XmlConvert.DecodeName(doc.DocumentElement.Name));
                    WriteXmlAsJson(w, doc.DocumentElement);
                    w.WriteEndObject();
                }
            }, out lError);
        }

        private static string XmlName(string sName)
        {
            string[] parts = sName.Split(':');
            // Exactly one colon with text on both sides is kept as prefix:local. Each half is
            // encoded separately.
            if (parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0)
            {
                return XmlConvert.EncodeLocalName(parts[0]) + ":" + XmlConvert.EncodeLocalName(parts[1]);
            }
            // Chars not allowed in an XML name become _xHHHH_, and an empty name becomes "item".
            // For example, "my key" becomes "my_x0020_key".
            return XmlConvert.EncodeLocalName(sName.Length == 0 ? "item" : sName);
        }

        private static void WriteJsonAsXml(StringBuilder sb, string sName, JsonElement e)
        {
            // Each array item repeats the element under the same name, mirroring how
            // WriteXmlAsJson groups repeats. Nested arrays are flattened.
            if (e.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in e.EnumerateArray())
                {
                    WriteJsonAsXml(sb, sName, item);
                }
                return;
            }
            string sTag = XmlName(sName);
            sb.Append('<').Append(sTag);
            // A scalar becomes an element holding its escaped text. Null gives an empty element.
            if (e.ValueKind != JsonValueKind.Object)
            {
                sb.Append('>').Append(SecurityElement.Escape(JsonText(e))).Append("</").Append(sTag).Append('>');
                return;
            }
            // The first pass writes only attributes, because they must sit inside the start tag. A
            // name of just "@" gets the name "item".
            foreach (JsonProperty p in e.EnumerateObject())
            {
                if (p.Name.StartsWith("@"))
                {
                    sb.Append(' ').Append(XmlName(p.Name.Substring(1))).Append("=\"").Append(SecurityElement.Escape(JsonText(p.Value))).Append('"');
                }
            }
            sb.Append('>');
            // The second pass writes "#text" and child elements in property order.
            foreach (JsonProperty p in e.EnumerateObject())
            {
                if (p.Name == "#text")
                {
                    sb.Append(SecurityElement.Escape(JsonText(p.Value)));
                }
                else if (!p.Name.StartsWith("@"))
                {
                    WriteJsonAsXml(sb, p.Name, p.Value);
                }
            }
            sb.Append("</").Append(sTag).Append('>');
        }

        /// <summary>
        /// JSON to XML: an object with one property becomes that root element, anything else is
        /// wrapped in a root element. Returns false on error.
        /// </summary>
        public bool ReadJSONtoXML(ref string sSource, ref string sDest, out int lError)
        {
            ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                lErr = 0;
                StringBuilder sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
                using (FileStream fs = File.OpenRead(sIn))
                using (JsonDocument doc = JsonDocument.Parse(fs))
                {
                    JsonElement root = doc.RootElement;
                    // After the loop, sName holds the last property's name. Its value is used only
                    // when the object has exactly one property.
                    int iProps = 0;
                    string sName = "root";
                    if (root.ValueKind == JsonValueKind.Object)
                    {
                        foreach (JsonProperty p in root.EnumerateObject())
                        {
                            iProps++;
                            sName = p.Name;
                        }
                    }
                    // A lone ordinary property with a non-array value becomes the root. For
                    // example, {"book":{"@id":"1"}} gives <book id="1"></book>.
                    if (iProps == 1 && !sName.StartsWith("@") && sName != "#text" && root.GetProperty(sName).ValueKind != JsonValueKind.Array)
                    {
                        WriteJsonAsXml(sb, sName, root.GetProperty(sName));
                    }
                    else if (root.ValueKind == JsonValueKind.Array)
                    {
                        // A root array gives <root> containing one <item> per element.
                        sb.Append("<root>");
                        WriteJsonAsXml(sb, "item", root);
                        sb.Append("</root>");
                    }
                    else
                    {
                        // Every other case, including a lone array-valued property, is wrapped in
                        // a <root> element.
                        WriteJsonAsXml(sb, "root", root);
                    }
                }
                // The complete XML is built in memory and written in one call.
                File.WriteAllText(sOut, sb.ToString(), s_UTF8);
            }, out lError);
            // Success means the delegate reported no error code.
            return lError == 0;
        }
    }
}
