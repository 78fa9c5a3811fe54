/*
 * Converts between binary MARC, MARCXML and mnemonic text, and runs XSLT stylesheets over files
 * and strings. MARCXML is written record by record with WriteXmlRecord and read with the streaming
 * ForEachXmlRecord, which hands each finished record to a callback such as XmlRecordWriter, so
 * whole files are never held as DOM trees. Routes that need a stylesheet chain their steps through
 * temporary files from TempFile, which are removed in finally blocks. Every stylesheet run goes
 * through Transform, which compiles via LoadXslt. The one compiled stylesheet and its key live on
 * the instance, so all transforms on one instance share that cache.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace mengine60
{
    /// <summary>
    /// MARCXML (MARC 21 slim) and XSLT conversions. Both XSLT_ENGINE choices run on
    /// XslCompiledTransform (XSLT 1.0, document() on, scripts off).
    /// </summary>
    public partial class mengine60
    {
        /// <summary>
        /// Namespace URI put on every element WriteXmlRecord writes; ForEachXmlRecord never checks
        /// it and matches local names only.
        /// </summary>
        private const string MARC_NS = "http://www.loc.gov/MARC21/slim";

        /// <summary>
        /// Last compiled stylesheet, reused while m_sXsltKey still matches; only LoadXslt sets this
        /// pair.
        /// </summary>
        private XslCompiledTransform m_objXslt;
        /// <summary>
        /// Path plus last-write ticks of the stylesheet held in m_objXslt.
        /// </summary>
        private string m_sXsltKey;

        #region MARCXML
        /// <summary>
        /// Writer settings for MARCXML output: UTF-8 without byte order mark, indented, with a
        /// declaration only when bDeclaration. CheckCharacters off lets control characters in field
        /// data reach the output instead of throwing.
        /// </summary>
        private static XmlWriterSettings XmlSettings(bool bDeclaration)
        {
            XmlWriterSettings objSettings = new XmlWriterSettings();
            objSettings.Encoding = s_UTF8;
            objSettings.Indent = true;
            objSettings.CheckCharacters = false;
            objSettings.OmitXmlDeclaration = !bDeclaration;
            return objSettings;
        }

        /// <summary>
        /// Reader settings for all XML input here: DTDs are skipped rather than processed, and an
        /// XmlUrlResolver is given only when bRemote, so by default nothing external is fetched.
        /// </summary>
        private static XmlReaderSettings ReaderSettings(bool bRemote)
        {
            XmlReaderSettings objSettings = new XmlReaderSettings();
            objSettings.DtdProcessing = DtdProcessing.Ignore;
            objSettings.CheckCharacters = false;
            objSettings.XmlResolver = bRemote ? new XmlUrlResolver() : null;
            return objSettings;
        }

        /// <summary>
        /// Writes one record as record, leader, controlfield and datafield elements in field order;
        /// the caller supplies the surrounding collection, or none. An empty sPrefix leaves the
        /// MARC namespace as the default one.
        /// </summary>
        private static void WriteXmlRecord(XmlWriter w, MarcRecord rec, string sPrefix)
        {
            w.WriteStartElement(sPrefix, "record", MARC_NS);
            w.WriteElementString(sPrefix, "leader", MARC_NS, rec.Leader);
            foreach (MarcField f in rec.Fields)
            {
                if (f.bControl)
                {
                    w.WriteStartElement(sPrefix, "controlfield", MARC_NS);
                    w.WriteAttributeString("tag", f.Tag);
                    w.WriteString(f.Data);
                    w.WriteEndElement();
                    continue;
                }
                // PadRight(2) keeps a field shorter than its two indicators from failing
                // Substring; a missing indicator becomes a blank.
                string sData = f.Data.PadRight(2);
                w.WriteStartElement(sPrefix, "datafield", MARC_NS);
                w.WriteAttributeString("tag", f.Tag);
                w.WriteAttributeString("ind1", sData.Substring(0, 1));
                w.WriteAttributeString("ind2", sData.Substring(1, 1));
                string[] parts = sData.Substring(2).Split('\u001F');
                for (int i = 1; i < parts.Length; i++)
                {
                    w.WriteStartElement(sPrefix, "subfield", MARC_NS);
                    // An empty part, from two delimiters in a row, still yields a subfield, coded
                    // with a blank.
                    w.WriteAttributeString("code", parts[i].Length > 0 ? parts[i].Substring(0, 1) : " ");
                    w.WriteString(parts[i].Length > 1 ? parts[i].Substring(1) : "");
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        // Reads every marc record element (any prefix) as a Unicode record.
        private static int ForEachXmlRecord(XmlReader r, Func<MarcRecord, int> fnRecord, out int lError)
        {
            // Streaming state: rec is the record being built (null outside record elements), fData
            // the current datafield that subfields append to, sLeaf the open leader, controlfield
            // or subfield element whose text sbText gathers, and sAttr its tag or code. Elements
            // are matched by local name only, so prefix and namespace do not matter.
            lError = 0;
            int iCount = 0;
            MarcRecord rec = null;
            MarcField fData = null;
            string sLeaf = null;
            string sAttr = "";
            StringBuilder sbText = new StringBuilder();
            while (r.Read())
            {
                string sEnd = null;
                if (r.NodeType == XmlNodeType.Element)
                {
                    switch (r.LocalName)
                    {
                        case "record":
                            rec = new MarcRecord();
                            rec.bUnicode = true;
                            break;
                        case "leader":
                        case "controlfield":
                        case "subfield":
                            sLeaf = r.LocalName;
                            // The attribute is read now because the reader has moved past it by
                            // the time the end tag arrives; a missing subfield code becomes a
                            // blank.
                            sAttr = sLeaf == "controlfield" ? (r.GetAttribute("tag") ?? "") : (r.GetAttribute("code") ?? " ");
                            sbText.Clear();
                            break;
                        case "datafield":
                            fData = new MarcField();
                            // Tag and each indicator are forced to fixed widths, so tag "24"
                            // becomes "24 " and a missing ind1 a blank. The field joins the record
                            // at once so later subfields fill it in place.
                            fData.Tag = (r.GetAttribute("tag") ?? "").PadRight(3).Substring(0, 3);
                            fData.Data = (r.GetAttribute("ind1") ?? " ").PadRight(1).Substring(0, 1) + (r.GetAttribute("ind2") ?? " ").PadRight(1).Substring(0, 1);
                            if (rec != null)
                            {
                                rec.Fields.Add(fData);
                            }
                            break;
                    }
                    // An empty element such as a self-closed subfield has no EndElement node, so
                    // its end is handled here, with the empty text cleared above.
                    if (r.IsEmptyElement)
                    {
                        sEnd = r.LocalName;
                    }
                }
                else if (r.NodeType == XmlNodeType.EndElement)
                {
                    sEnd = r.LocalName;
                }
                else if (sLeaf != null && (r.NodeType == XmlNodeType.Text || r.NodeType == XmlNodeType.CDATA || r.NodeType == XmlNodeType.Whitespace || r.NodeType == XmlNodeType.SignificantWhitespace))
                {
                    // Text is kept only inside a leaf element, so indentation between fields is
                    // ignored; whitespace nodes are included so spaces inside a leaf survive.
                    sbText.Append(r.Value);
                }
                // End tags outside a record, such as collection, need no handling.
                if (sEnd == null || rec == null)
                {
                    continue;
                }
                switch (sEnd)
                {
                    case "leader":
                        // Leader text is padded or cut to exactly 24 characters.
                        rec.Leader = sbText.ToString().PadRight(24).Substring(0, 24);
                        break;
                    case "controlfield":
                        MarcField f = new MarcField();
                        f.Tag = sAttr.PadRight(3).Substring(0, 3);
                        f.Data = sbText.ToString();
                        f.bControl = true;
                        rec.Fields.Add(f);
                        break;
                    case "subfield":
                        if (fData != null)
                        {
                            // Each subfield is appended to the datafield as delimiter,
                            // one-character code and text, the same Data layout WriteXmlRecord
                            // splits.
                            fData.Data += "\u001F" + (sAttr.Length > 0 ? sAttr.Substring(0, 1) : " ") + sbText.ToString();
                        }
                        break;
                    case "record":
                        // The finished record goes to the callback; Tally counts it or keeps its
                        // negative result in lError, and reading goes on either way.
                        Tally(fnRecord(rec), ref iCount, ref lError);
                        rec = null;
                        break;
                }
                // Closing the leaf stops text collection until the next leaf opens.
                if (sEnd == sLeaf)
                {
                    sLeaf = null;
                }
            }
            return iCount;
        }

        // Writes Unicode records as binary MARC: iMode 3 MARC-8, otherwise UTF-8.
        private Func<MarcRecord, int> XmlRecordWriter(Stream objOut, int iMode)
        {
            // Records from ForEachXmlRecord are Unicode, so unless MARC-8 is asked for,
            // WriteRecord encodes them as UTF-8 and leader/09 is set to 'a' under MARC 21.
            // WriteRecord's result is returned, so a -7 for a too large record reaches Tally.
            return delegate (MarcRecord rec)
            {
                if (iMode == 3)
                {
                    ToMarc8(rec);
                }
                else if (IsMARC21)
                {
                    SetLeader9(rec, 'a');
                }
                return WriteRecord(objOut, rec);
            };
        }

        /// <summary>
        /// Binary MARC to MARCXML. bUseNamespace: elements carry the marc: prefix; otherwise the
        /// MARC 21 slim namespace is the default one. Returns the number of records.
        /// </summary>
        public int ReadMARCXML(ref string sSource, ref string sDest, bool bUseNamespace, out int lError)
        {
            // Cleared here and set by ForEachRecord when a record had to be parsed loosely, so
            // afterwards it tells whether this file needed that.
            UsedErrorHander = false;
            string sPrefix = bUseNamespace ? "marc" : "";
            return ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                using (XmlWriter w = XmlWriter.Create(sOut, XmlSettings(true)))
                {
                    // The collection opens before any record and closes after the last, so an
                    // input with no records still gives an empty collection.
                    w.WriteStartElement(sPrefix, "collection", MARC_NS);
                    w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                    w.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", MARC_NS + " http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd");
                    // bStrictCheck false: a record whose directory does not match is parsed
                    // loosely instead of ending the run with -5000. ToUnicode gets bCodePage true,
                    // so UserDefined_Encoding applies to records not marked UTF-8.
                    lCount = ForEachRecord(sIn, false, delegate (MarcRecord rec)
                    {
                        ToUnicode(rec, true);
                        WriteXmlRecord(w, rec, sPrefix);
                        // Returning 0 counts every record read.
                        return 0;
                    }, out lErr);
                    w.WriteEndElement();
                }
            }, out lError);
        }

        /// <summary>
        /// One binary MARC record (a string of one char per byte, as read through code page 1252)
        /// to a marc:record element.
        /// </summary>
        public string SingleMARC2MARCXMLStream(string sRecord, out int lError)
        {
            // Empty input and bytes that neither parser accepts both give -11 and an empty string.
            lError = 0;
            if (string.IsNullOrEmpty(sRecord))
            {
                lError = -11;
                return "";
            }
            // Code page 1252 turns each char back into the byte it stood for, so the ISO 2709
            // parsers see the record's bytes.
            byte[] b = Encoding.GetEncoding(1252).GetBytes(sRecord);
            // A strict parse is tried first; the loose one takes records whose directory does not
            // match their data.
            MarcRecord rec = ParseStrict(b) ?? ParseLoose(b);
            if (rec == null)
            {
                lError = -11;
                return "";
            }
            ToUnicode(rec, true);
            StringWriter sw = new StringWriter();
            // No XML declaration, since the result is a single element meant to be embedded in
            // other output.
            using (XmlWriter w = XmlWriter.Create(sw, XmlSettings(false)))
            {
                WriteXmlRecord(w, rec, "marc");
            }
            return sw.ToString();
        }

        /// <summary>
        /// MARCXML to binary MARC. iMode 3 writes MARC-8, otherwise UTF-8. Returns the number of
        /// records.
        /// </summary>
        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, out int lError, int iMode = 1)
        {
            // The reader gets no resolver, so external resources are never fetched.
            return ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                using (XmlReader r = XmlReader.Create(sIn, ReaderSettings(false)))
                using (Stream objOut = CreateOut(sOut))
                {
                    // Each record is written as soon as it is read, so memory holds one record at
                    // a time.
                    lCount = ForEachXmlRecord(r, XmlRecordWriter(objOut, iMode), out lErr);
                }
            }, out lError);
        }

        /// <summary>
        /// MARCXML to binary MARC (UTF-8) through a MARCXML-to-mnemonic stylesheet when sXslt names
        /// one, else natively.
        /// </summary>
        public int ReadMARCXMLtoMARC(ref string sSource, ref string sDest, ref string sXslt, out int lError)
        {
            // Without an existing stylesheet the native reader runs with mode 2, which is not 3,
            // so the output is UTF-8.
            if (string.IsNullOrEmpty(sXslt) || !File.Exists(sXslt))
            {
                return ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, 2);
            }
            string sTemp = TempFile();
            try
            {
                // The stylesheet's output goes to a temporary mnemonic file that ReadMnemonic
                // turns into UTF-8 binary MARC; a failed transform returns 0 records with its code
                // left in lError.
                if (Transform(sSource, sTemp, sXslt, false, null, null, out lError) < 0)
                {
                    return 0;
                }
                return ReadMnemonic(ref sTemp, ref sDest, out lError, 2);
            }
            finally
            {
                // Removed whether or not a step failed.
                DeleteFile(sTemp);
            }
        }

        /// <summary>
        /// MARCXML text to mnemonic text: the stylesheet's output when sXslt names one, else the
        /// native conversion (iMode 3 MARC-8 mnemonics, otherwise UTF-8). lCount gets the number
        /// of records.
        /// </summary>
        public string ReadMARCXMLStreamtoMnemonic(string sXml, string sXslt, bool bRemote, out int lCount, int iMode = 0)
        {
            // lErr takes per-record results that this method does not return; failures show only
            // as an empty string with XSLTError set.
            lCount = 0;
            int lErr;
            try
            {
                if (!string.IsNullOrEmpty(sXslt) && File.Exists(sXslt))
                {
                    using (XmlReader r = XmlReader.Create(new StringReader(sXml), ReaderSettings(bRemote)))
                    {
                        // First pass only counts, its callback returning 0 for each record. A
                        // second reader follows because an XmlReader reads forward once.
                        lCount = ForEachXmlRecord(r, rec => 0, out lErr);
                    }
                    MemoryStream ms = new MemoryStream();
                    using (XmlReader r = XmlReader.Create(new StringReader(sXml), ReaderSettings(bRemote)))
                    {
                        if (Transform(r, ms, sXslt, null, null) < 0)
                        {
                            return "";
                        }
                    }
                    // The transform output is decoded as UTF-8 and a leading byte order mark
                    // removed.
                    return StripBom(s_UTF8.GetString(ms.ToArray()));
                }
                StringBuilder sb = new StringBuilder();
                using (XmlReader r = XmlReader.Create(new StringReader(sXml), ReaderSettings(bRemote)))
                {
                    lCount = ForEachXmlRecord(r, delegate (MarcRecord rec)
                    {
                        // iMode 3 converts each record to MARC-8 and writes style 1 text; any
                        // other value keeps Unicode and marks leader/09 'a' under MARC 21.
                        if (iMode == 3)
                        {
                            ToMarc8(rec);
                            sb.Append(MnemonicText(rec, 1));
                        }
                        else
                        {
                            if (IsMARC21)
                            {
                                SetLeader9(rec, 'a');
                            }
                            sb.Append(MnemonicText(rec, 2));
                        }
                        return 0;
                    }, out lErr);
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Any exception, from the XML or the stylesheet, ends with an empty result and its
                // message in XSLTError.
                XSLTError = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// MARCXML text to binary MARC records returned as a string (UTF-8 decoded, or one char
        /// per byte for iMode 3 MARC-8).
        /// </summary>
        public string ReadMARCXMLStreamtoMARC(string sXml, string sXslt, bool bRemote, out int lError, int iMode)
        {
            // Output is gathered in memory and returned as one string.
            lError = 0;
            try
            {
                MemoryStream objOut = new MemoryStream();
                if (!string.IsNullOrEmpty(sXslt) && File.Exists(sXslt))
                {
                    MemoryStream ms = new MemoryStream();
                    using (XmlReader r = XmlReader.Create(new StringReader(sXml), ReaderSettings(bRemote)))
                    {
                        // Transform gives 0 or a negative code, used directly as lError.
                        lError = Transform(r, ms, sXslt, null, null);
                    }
                    if (lError < 0)
                    {
                        return "";
                    }
                    // The writer left the stream at its end; rewinding lets MnemonicToMarc read it
                    // from the start.
                    ms.Position = 0;
                    // Mnemonic mode 3 gives MARC-8; any other iMode uses mode 2, UTF-8.
                    MnemonicToMarc(ms, objOut, iMode == 3 ? 3 : 2, out lError);
                }
                else
                {
                    using (XmlReader r = XmlReader.Create(new StringReader(sXml), ReaderSettings(bRemote)))
                    {
                        ForEachXmlRecord(r, XmlRecordWriter(objOut, iMode), out lError);
                    }
                }
                // MARC-8 output is decoded through Latin-1, one char per byte, so every byte
                // survives; UTF-8 output is decoded as text.
                return (iMode == 3 ? s_Latin1 : s_UTF8).GetString(objOut.ToArray());
            }
            catch (XmlException)
            {
                // Only malformed XML is caught here, giving -11; other exceptions reach the
                // caller.
                lError = -11;
                return "";
            }
        }
        #endregion

        #region XSLT
        /// <summary>
        /// Removes one leading U+FEFF; an empty string comes back as is.
        /// </summary>
        private static string StripBom(string s)
        {
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        private string TempFile()
        {
            // local_TempPath is used only when set and existing, else the system temp directory; a
            // GUID name in N format (32 hex digits) keeps concurrent calls from colliding.
            string sDir = string.IsNullOrEmpty(local_TempPath) || !Directory.Exists(local_TempPath) ? Path.GetTempPath() : local_TempPath;
            return Path.Combine(sDir, Guid.NewGuid().ToString("N") + ".tmp");
        }

        private static void DeleteFile(string sPath)
        {
            // Errors are swallowed so cleanup in a finally block cannot replace the result of the
            // conversion.
            try
            {
                if (File.Exists(sPath))
                {
                    File.Delete(sPath);
                }
            }
            catch
            {
            }
        }

        private XslCompiledTransform LoadXslt(string sXslt)
        {
            // Cache key: path plus last-write time in ticks, so an edited stylesheet is compiled
            // again. For a URL File.Exists is false and the key is the path with an empty time
            // part. Only one stylesheet is kept, so alternating between two recompiles each time.
            string sKey = sXslt + "|" + (File.Exists(sXslt) ? File.GetLastWriteTimeUtc(sXslt).Ticks.ToString() : "");
            if (m_objXslt != null && m_sXsltKey == sKey)
            {
                return m_objXslt;
            }
            XslCompiledTransform objXslt = new XslCompiledTransform();
            // XsltSettings(true, false) enables document() and disables embedded script; the
            // XmlUrlResolver resolves xsl:include and xsl:import.
            objXslt.Load(sXslt, new XsltSettings(true, false), new XmlUrlResolver());
            // The cache changes only after Load succeeds, so a stylesheet that fails to compile
            // leaves the previous one cached.
            m_objXslt = objXslt;
            m_sXsltKey = sKey;
            return objXslt;
        }

        // Runs the stylesheet over r into objOut; returns 0, or -10 (no stylesheet) or -6
        // (XSLT error, message in XSLTError).
        private int Transform(XmlReader r, Stream objOut, string sXslt, Hashtable oParams, Hashtable oExtensions)
        {
            // Cleared first so XSLTError reflects only this run.
            XSLTError = string.Empty;
            // A path that is not a local file is accepted only when it contains "://".
            if (string.IsNullOrEmpty(sXslt) || (!File.Exists(sXslt) && !sXslt.Contains("://")))
            {
                XSLTError = "XSLT file not defined: " + sXslt;
                return -10;
            }
            try
            {
                XslCompiledTransform objXslt = LoadXslt(sXslt);
                XsltArgumentList args = new XsltArgumentList();
                if (oParams != null)
                {
                    foreach (DictionaryEntry e in oParams)
                    {
                        // Parameters are added with an empty namespace URI; a null value becomes
                        // an empty string, others their ToString text.
                        args.AddParam(e.Key.ToString(), "", e.Value == null ? "" : e.Value.ToString());
                    }
                }
                if (oExtensions != null)
                {
                    foreach (DictionaryEntry e in oExtensions)
                    {
                        args.AddExtensionObject(e.Key.ToString(), e.Value);
                    }
                }
                // A clone is changed so the cached stylesheet's own output settings stay as
                // loaded. Code page 65001 is UTF-8; swapping in s_UTF8 keeps a byte order mark out
                // of the output.
                XmlWriterSettings objSettings = objXslt.OutputSettings.Clone();
                objSettings.CheckCharacters = false;
                if (objSettings.Encoding.CodePage == 65001)
                {
                    objSettings.Encoding = s_UTF8;
                }
                using (XmlWriter w = XmlWriter.Create(objOut, objSettings))
                {
                    // The resolver given here serves document() calls during the run.
                    objXslt.Transform(r, args, w, new XmlUrlResolver());
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Load and run errors both land here, with the inner exception's message appended.
                XSLTError = ex.Message + (ex.InnerException != null ? " " + ex.InnerException.Message : "");
                return -6;
            }
        }

        private int Transform(string sSource, string sDest, string sXslt, bool bRemote, Hashtable oParams, Hashtable oExtensions, out int lError)
        {
            // Returns and sets lError: -4 when the source file is missing, else Transform's code,
            // or -11 or -2 from the catch below.
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = -4;
                return lError;
            }
            try
            {
                using (XmlReader r = XmlReader.Create(sSource, ReaderSettings(bRemote)))
                using (Stream objOut = CreateOut(sDest))
                {
                    lError = Transform(r, objOut, sXslt, oParams, oExtensions);
                }
            }
            catch (Exception ex)
            {
                // Takes exceptions outside the stylesheet run itself, such as creating sDest: an
                // XmlException gives -11, anything else -2.
                XSLTError = ex.Message;
                lError = ex is XmlException ? -11 : -2;
            }
            return lError;
        }

        /// <summary>
        /// Binary MARC to MARCXML, then through the stylesheet sXslt into sDest. Returns the number
        /// of records.
        /// </summary>
        public int ReadMARCtoXML(ref string sSource, ref string sDest, ref string sXslt, bool bRemote, out int lError)
        {
            // Unlike Transform, only a local stylesheet file is accepted here.
            XSLTError = string.Empty;
            if (string.IsNullOrEmpty(sXslt) || !File.Exists(sXslt))
            {
                XSLTError = "XSLT file not defined: " + sXslt;
                lError = -10;
                return 0;
            }
            string sTemp = TempFile();
            try
            {
                // MARCXML with the marc prefix goes to a temporary file first; any negative
                // lError, including one from a single record, stops before the transform.
                int iCount = ReadMARCXML(ref sSource, ref sTemp, true, out lError);
                if (lError < 0)
                {
                    return 0;
                }
                Transform(sTemp, sDest, sXslt, bRemote, null, null, out lError);
                // The count is the number of records converted to MARCXML, reported only when the
                // transform also succeeded.
                return lError < 0 ? 0 : iCount;
            }
            finally
            {
                DeleteFile(sTemp);
            }
        }

        /// <summary>
        /// XML through the stylesheet sXslt. oParams: stylesheet parameters (name, value);
        /// oExtensions: extension objects (namespace URI, object). Returns 1, or the error code.
        /// </summary>
        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXslt, bool bRemote, out int lError, Hashtable oParams = null, Hashtable oExtensions = null)
        {
            // Returns 1 on success, not a record count.
            XSLTError = string.Empty;
            Transform(sSource, sDest, sXslt, bRemote, oParams, oExtensions, out lError);
            return lError < 0 ? lError : 1;
        }

        public int ReadXMLtoXML(ref string sSource, ref string sDest, ref string sXslt, out int lError, Hashtable oParams = null)
        {
            // Same as the full overload with bRemote false and no extension objects.
            return ReadXMLtoXML(ref sSource, ref sDest, ref sXslt, false, out lError, oParams, null);
        }

        /// <summary>
        /// Any XML to binary MARC: sXslt makes MARCXML, then sMARCXMLXslt (a MARCXML-to-mnemonic
        /// stylesheet, when it exists) or the native reader makes MARC. iMode 3 writes MARC-8,
        /// otherwise UTF-8. Returns the number of records.
        /// </summary>
        public int ReadXMLtoMARC(ref string sSource, ref string sDest, ref string sXslt, ref string sMARCXMLXslt, bool bRemote, out int lError, int iMode, Hashtable oParams = null)
        {
            // sTemp takes the MARCXML made by sXslt, sTemp2 the mnemonic text made by
            // sMARCXMLXslt.
            string sTemp = TempFile();
            string sTemp2 = TempFile();
            try
            {
                // The first stylesheet may be a URL, since Transform accepts one; the second must
                // exist locally to be used.
                Transform(sSource, sTemp, sXslt, bRemote, oParams, null, out lError);
                if (lError < 0)
                {
                    return 0;
                }
                if (string.IsNullOrEmpty(sMARCXMLXslt) || !File.Exists(sMARCXMLXslt))
                {
                    // Native route: iMode passes through, 3 meaning MARC-8.
                    return ReadMARCXMLtoMARC(ref sTemp, ref sDest, out lError, iMode);
                }
                Transform(sTemp, sTemp2, sMARCXMLXslt, bRemote, null, null, out lError);
                if (lError < 0)
                {
                    return 0;
                }
                // Mnemonic route: mode 3 for MARC-8, any other iMode mode 2, UTF-8.
                return ReadMnemonic(ref sTemp2, ref sDest, out lError, iMode == 3 ? 3 : 2);
            }
            finally
            {
                // Both are removed even when the second was never written; DeleteFile ignores
                // missing files.
                DeleteFile(sTemp);
                DeleteFile(sTemp2);
            }
        }
        #endregion
    }
}
