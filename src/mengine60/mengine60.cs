/*
 * Reads and writes ISO 2709 binary MARC and mnemonic text, and holds the record model and settings
 * shared with the XML conversions. Binary files are cut into records by NextRecordBytes, parsed by
 * ParseStrict or, when the directory does not match, ParseLoose, and passed one at a time to a
 * callback by ForEachRecord; mnemonic files take the same callback route through
 * ForEachMnemonicRecord and FromMnemonic. Callbacks recode a record with ToUnicode or ToMarc8 and
 * emit it with WriteRecord or MnemonicText, returning a negative code that Tally keeps as the
 * error. ConvertFile wraps each public file conversion, checking the source and turning exceptions
 * into error codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Xml;

namespace mengine60
{
    /// <summary>
    /// MARC conversion engine: ISO 2709 binary MARC, mnemonic text (.mrk), MARCXML, JSON and XSLT.
    /// Error codes (out int): 0 ok, -2 file permissions, -3 undefined file type, -4 file not found,
    /// -6 XSLT error, -7 record too large, -8 invalid directory, -10 XSLT not defined,
    /// -11 invalid file format, -500 generic, -5000 a record's directory does not match its data
    /// (strict reading; set READMARC_UNSAFE and read again).
    /// </summary>
    public partial class mengine60
    {
        public enum XSLT_ENGINE
        {
            SAXON,
            MSXML
        }

        // Field data is a Unicode string when the record's bUnicode is set, else one char per byte.
        private class MarcField
        {
            /// <summary>
            /// Three characters. For a data field Data holds the two indicators followed by
            /// subfields, each a 0x1F delimiter, a one-character code and its text; for a control
            /// field it holds the value alone. No field terminator is stored.
            /// </summary>
            public string Tag;
            public string Data;
            public bool bControl;
        }

        private class MarcRecord
        {
            /// <summary>
            /// Leader for records built without one; WriteRecord recomputes its length and base
            /// address on output.
            /// </summary>
            public string Leader = "00000nam a2200000 a 4500";
            public List<MarcField> Fields = new List<MarcField>();
            /// <summary>
            /// True when field data is Unicode text; false when each char stands for one byte,
            /// which FieldBytes writes back unchanged.
            /// </summary>
            public bool bUnicode;
        }

        /// <summary>
        /// Latin-1 maps bytes 0-255 to chars 0-255 and back, so byte data round-trips through
        /// strings without loss.
        /// </summary>
        private static readonly Encoding s_Latin1 = Encoding.Latin1;
        /// <summary>
        /// UTF-8 without byte order mark, used for output.
        /// </summary>
        private static readonly Encoding s_UTF8 = new UTF8Encoding(false);
        /// <summary>
        /// Throws on invalid bytes, which lets ReadLine tell UTF-8 lines from others.
        /// </summary>
        private static readonly Encoding s_StrictUTF8 = new UTF8Encoding(false, true);

        /// <summary>
        /// Applied whenever text is decoded from or encoded to UTF-8.
        /// </summary>
        public NormalizationForm UTFNormalization { get; set; } = NormalizationForm.FormC;
        /// <summary>
        /// When false, leader/09 is neither read as a UTF-8 marker nor set.
        /// </summary>
        public bool IsMARC21 { get; set; } = true;
        public string local_TempPath { get; set; } = Path.GetTempPath();
        public XSLT_ENGINE Set_XSLT_Engine { get; set; } = XSLT_ENGINE.MSXML;
        public Encoding UserDefined_Encoding { get; set; }
        public bool ReplaceSmartCharacters { get; set; } = true;
        public bool CorrectIncorrectMnemonics { get; set; } = true;
        /// <summary>
        /// Lets ForEachRecord read a mismatched record loosely even when a strict check is asked
        /// for.
        /// </summary>
        public bool READMARC_UNSAFE { get; set; }
        /// <summary>
        /// Set when a record had to be read by ParseLoose.
        /// </summary>
        public bool UsedErrorHander { get; private set; }
        public string XSLTError { get; private set; } = string.Empty;

        #region binary MARC
        private static bool IsControlTag(string sTag)
        {
            // True for tags 000 to 009.
            return sTag.Length == 3 && sTag[0] == '0' && sTag[1] == '0' && char.IsDigit(sTag[2]);
        }

        private static bool IsNumericTag(string sTag)
        {
            return sTag.Length == 3 && char.IsDigit(sTag[0]) && char.IsDigit(sTag[1]) && char.IsDigit(sTag[2]);
        }

        /// <summary>
        /// Parses iLen ASCII digits at iStart; -1 when the run passes the end or holds a non-digit.
        /// Example: bytes "00714" give 714.
        /// </summary>
        private static int Digits(byte[] b, int iStart, int iLen)
        {
            int n = 0;
            if (iStart + iLen > b.Length)
            {
                return -1;
            }
            for (int i = iStart; i < iStart + iLen; i++)
            {
                if (b[i] < '0' || b[i] > '9')
                {
                    return -1;
                }
                n = n * 10 + (b[i] - '0');
            }
            return n;
        }

        // Reads the next record's bytes up to and including 0x1D; leading line breaks, blanks and
        // NULs between records are skipped. Returns null at the end.
        private static byte[] NextRecordBytes(Stream objStream)
        {
            // Separator bytes are skipped only while nothing is buffered, so blanks inside a
            // record stay. At end of stream a record with no 0x1D is still returned.
            MemoryStream ms = new MemoryStream();
            int c;
            while ((c = objStream.ReadByte()) > -1)
            {
                if (ms.Length == 0 && (c == '\r' || c == '\n' || c == ' ' || c == 0 || c == 0x1A))
                {
                    continue;
                }
                ms.WriteByte((byte)c);
                if (c == 0x1D)
                {
                    break;
                }
            }
            return ms.Length == 0 ? null : ms.ToArray();
        }

        private static MarcField NewField(string sTag, byte[] b, int iStart, int iLen)
        {
            MarcField f = new MarcField();
            f.Tag = sTag;
            f.Data = s_Latin1.GetString(b, iStart, Math.Max(0, iLen));
            f.bControl = IsControlTag(sTag) || (!IsNumericTag(sTag) && (f.Data.Length < 3 || f.Data[2] != '\u001F'));
            return f;
        }

        // ISO 2709 parse, following the directory. Returns null when the directory does not
        // match the data.
        private static MarcRecord ParseStrict(byte[] b)
        {
            // 25 bytes is the smallest possible record: the 24-byte leader and the 0x1E ending the
            // directory.
            int n = b.Length;
            if (n < 25)
            {
                return null;
            }
            int iBase = Digits(b, 12, 5);
            // Leader 0-4 must be digits; the base address in leader 12-16 must fall inside the
            // record, follow a 0x1E and leave a directory of whole 12-byte entries. Example: base
            // 49 leaves 24 directory bytes, two entries.
            if (Digits(b, 0, 5) < 0 || iBase < 25 || iBase > n || b[iBase - 1] != 0x1E || (iBase - 25) % 12 != 0)
            {
                return null;
            }
            MarcRecord rec = new MarcRecord();
            rec.Leader = s_Latin1.GetString(b, 0, 24);
            // Fields must end before the record terminator when one is present.
            int iEnd = b[n - 1] == 0x1D ? n - 1 : n;
            for (int p = 24; p < iBase - 1; p += 12)
            {
                // Entry layout: tag 3 bytes, length 4, start 5, the start counted from the base.
                // Example: entry "245004200012" with base 49 gives tag 245 and 42 bytes from 61,
                // the last being 0x1E; the field keeps the 41 before it.
                int iLen = Digits(b, p + 3, 4);
                int iStart = Digits(b, p + 7, 5);
                if (iLen < 1 || iStart < 0 || iBase + iStart + iLen > iEnd || b[iBase + iStart + iLen - 1] != 0x1E)
                {
                    return null;
                }
                rec.Fields.Add(NewField(s_Latin1.GetString(b, p, 3), b, iBase + iStart, iLen - 1));
            }
            // A record with a consistent directory but no final 0x1D is still rejected, leaving it
            // to the loose parser.
            if (b[n - 1] != 0x1D)
            {
                return null;
            }
            return rec;
        }

        // Loose parse: fields are split at their 0x1E terminators and take the directory's tags
        // in order.
        private static MarcRecord ParseLoose(byte[] b)
        {
            MarcRecord rec = new MarcRecord();
            int n = b.Length;
            // The record terminator is dropped so it does not end up in the last field.
            if (n > 0 && b[n - 1] == 0x1D)
            {
                n--;
            }
            rec.Leader = s_Latin1.GetString(b, 0, Math.Min(24, n)).PadRight(24, ' ');
            // The directory ends at the first 0x1E after the leader; with none, a non-blank leader
            // still gives a record without fields and a blank one gives null.
            int iDirEnd = Array.IndexOf(b, (byte)0x1E, Math.Min(24, n));
            if (iDirEnd < 0 || iDirEnd >= n)
            {
                return rec.Leader.Trim().Length == 0 ? null : rec;
            }
            List<string> tags = new List<string>();
            // Tags are taken every 12 bytes without checking lengths or starts; a partial last
            // entry still yields a tag when its three bytes come before the 0x1E.
            for (int p = 24; p + 3 <= iDirEnd; p += 12)
            {
                tags.Add(s_Latin1.GetString(b, p, 3));
            }
            int iStart = iDirEnd + 1;
            int i = 0;
            while (iStart < n)
            {
                int iStop = Array.IndexOf(b, (byte)0x1E, iStart, n - iStart);
                if (iStop < 0)
                {
                    iStop = n;
                }
                // Fields beyond the directory's tags are tagged 999: two tags and three fields
                // give the third tag 999.
                string sTag = i < tags.Count ? tags[i] : "999";
                rec.Fields.Add(NewField(sTag, b, iStart, iStop - iStart));
                iStart = iStop + 1;
                i++;
            }
            return rec;
        }

        private byte[] FieldBytes(MarcRecord rec, string sData)
        {
            // Unicode records are normalized with UTFNormalization and encoded as UTF-8; byte
            // records go back through Latin-1 unchanged.
            return rec.bUnicode ? s_UTF8.GetBytes(sData.Normalize(UTFNormalization)) : s_Latin1.GetBytes(sData);
        }

        // Builds the ISO 2709 record: leader 0-4 and 12-16 recomputed, 10-11 "22", 20-23 "4500".
        private int WriteRecord(Stream objOut, MarcRecord rec)
        {
            // Field bytes are collected first because the directory needs every length and offset
            // before anything is written.
            List<byte[]> data = new List<byte[]>();
            StringBuilder sbDir = new StringBuilder();
            int iPos = 0;
            foreach (MarcField f in rec.Fields)
            {
                byte[] bField = FieldBytes(rec, f.Data);
                // The length counts the 0x1E terminator and must fit the four digits of a
                // directory entry.
                int iLen = bField.Length + 1;
                if (iLen > 9999)
                {
                    return -7;
                }
                sbDir.Append(f.Tag.PadRight(3).Substring(0, 3)).Append(iLen.ToString("0000")).Append(iPos.ToString("00000"));
                data.Add(bField);
                iPos += iLen;
            }
            // Example: fields of 10 and 30 bytes give lengths 11 and 31 at offsets 0 and 11; the
            // directory is 24 chars, so the base address is 24 + 24 + 1 = 49 and the total 49 + 42
            // + 1 = 92.
            int iBase = 24 + sbDir.Length + 1;
            int iTotal = iBase + iPos + 1;
            // The total must fit leader 0-4. On either -7 nothing has reached objOut, since the
            // record is built in memory first.
            if (iTotal > 99999)
            {
                return -7;
            }
            char[] ldr = rec.Leader.PadRight(24).Substring(0, 24).ToCharArray();
            iTotal.ToString("00000").CopyTo(0, ldr, 0, 5);
            iBase.ToString("00000").CopyTo(0, ldr, 12, 5);
            ldr[10] = '2';
            ldr[11] = '2';
            "4500".CopyTo(0, ldr, 20, 4);
            MemoryStream ms = new MemoryStream(iTotal);
            // Leader and directory are ASCII, so Latin-1 writes them byte for byte.
            byte[] bHead = s_Latin1.GetBytes(new string(ldr) + sbDir.ToString() + "\u001E");
            ms.Write(bHead, 0, bHead.Length);
            foreach (byte[] bField in data)
            {
                ms.Write(bField, 0, bField.Length);
                ms.WriteByte(0x1E);
            }
            ms.WriteByte(0x1D);
            ms.WriteTo(objOut);
            return 0;
        }

        private static void SetLeader9(MarcRecord rec, char c)
        {
            // The leader is padded to 24 first so a short leader can still take position 9.
            rec.Leader = rec.Leader.PadRight(24).Substring(0, 9) + c + rec.Leader.PadRight(24).Substring(10);
        }

        // Turns a record read from bytes into Unicode: UTF-8 when leader/09 is 'a', else the
        // user-defined code page when one is set (and bCodePage), else MARC-8.
        private void ToUnicode(MarcRecord rec, bool bCodePage)
        {
            if (rec.bUnicode)
            {
                return;
            }
            // Byte data came in as Latin-1 chars, so it is turned back into bytes before decoding.
            // With IsMARC21 false, UTF-8 is never assumed from the leader.
            bool bUtf8 = rec.Leader[9] == 'a' && IsMARC21;
            foreach (MarcField f in rec.Fields)
            {
                if (bUtf8)
                {
                    f.Data = s_UTF8.GetString(s_Latin1.GetBytes(f.Data)).Normalize(UTFNormalization);
                }
                else if (bCodePage && UserDefined_Encoding != null)
                {
                    f.Data = UserDefined_Encoding.GetString(s_Latin1.GetBytes(f.Data)).Normalize(UTFNormalization);
                }
                else
                {
                    f.Data = ConvertMARC8String(f.Data);
                }
            }
            rec.bUnicode = true;
            // From here FieldBytes writes UTF-8; leader/09 says so only under MARC 21.
            if (IsMARC21)
            {
                SetLeader9(rec, 'a');
            }
        }

        private void ToMarc8(MarcRecord rec)
        {
            // A byte record not marked UTF-8 is taken as MARC-8 already and left alone; a byte
            // record marked UTF-8 is first decoded by ToUnicode, whose bCodePage false keeps
            // UserDefined_Encoding out.
            if (!rec.bUnicode && (!IsMARC21 || rec.Leader[9] != 'a'))
            {
                return;
            }
            ToUnicode(rec, false);
            foreach (MarcField f in rec.Fields)
            {
                f.Data = ConvertUTF8String(f.Data);
            }
            // Byte data again, so FieldBytes writes the MARC-8 chars as single bytes; leader/09
            // becomes blank under MARC 21.
            rec.bUnicode = false;
            if (IsMARC21)
            {
                SetLeader9(rec, ' ');
            }
        }

        // Reads every record of a binary MARC file. bStrictCheck: a record whose directory does
        // not match fails with -5000 unless READMARC_UNSAFE is set.
        private int ForEachRecord(string sSource, bool bStrictCheck, Func<MarcRecord, int> fnRecord, out int lError)
        {
            // Each record is parsed and handed to fnRecord as it is read; whenever the run stops,
            // the count so far is returned.
            lError = 0;
            int iCount = 0;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = -4;
                return 0;
            }
            try
            {
                using (FileStream fs = new FileStream(sSource, FileMode.Open, FileAccess.Read, FileShare.Read, 65536))
                {
                    byte[] b;
                    while ((b = NextRecordBytes(fs)) != null)
                    {
                        MarcRecord rec = ParseStrict(b);
                        if (rec == null)
                        {
                            // Not a MARC record at all (no record length): not read loosely either.
                            if (Digits(b, 0, 5) < 0)
                            {
                                lError = -11;
                                return iCount;
                            }
                            // Strict callers stop at the first mismatched record with -5000 unless
                            // READMARC_UNSAFE is set; others fall through to ParseLoose.
                            if (bStrictCheck && !READMARC_UNSAFE)
                            {
                                lError = -5000;
                                return iCount;
                            }
                            rec = ParseLoose(b);
                            if (rec == null)
                            {
                                // A loose parse that finds nothing is skipped without a count or
                                // an error.
                                continue;
                            }
                            UsedErrorHander = true;
                        }
                        Tally(fnRecord(rec), ref iCount, ref lError);
                    }
                }
            }
            catch (Exception ex)
            {
                // Stream errors become -2 or -500 through ReadError; records already passed on
                // stay counted.
                lError = ReadError(ex);
            }
            return iCount;
        }

        private static Stream CreateOut(string sDest)
        {
            // Creates or truncates sDest; the caller disposes the stream.
            return new FileStream(sDest, FileMode.Create, FileAccess.Write, FileShare.None, 65536);
        }

        // -2 for a file that cannot be read, -500 for anything else.
        private static int ReadError(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException ? -2 : -500;
        }

        // Counts a record that went through, or keeps the error it gave.
        private static void Tally(int iResult, ref int iCount, ref int lError)
        {
            if (iResult < 0)
            {
                lError = iResult;
            }
            else
            {
                iCount++;
            }
        }

        /// <summary>
        /// Job that ConvertFile runs on an existing source; it reports its record count through
        /// iCount and its own error through lError.
        /// </summary>
        private delegate void FileJob(string sSource, string sDest, ref int iCount, out int lError);

        // Runs fnJob when sSource exists (else -4); an exception it lets out gives -11 for XML or
        // JSON that does not parse, else -2. Returns the count it reached.
        private static int ConvertFile(string sSource, string sDest, FileJob fnJob, out int lError)
        {
            // An exception overrides whatever error the job reported; otherwise lError is the
            // job's own code.
            int iCount = 0;
            int lErr = 0;
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
            {
                lError = -4;
                return 0;
            }
            try
            {
                fnJob(sSource, sDest, ref iCount, out lErr);
            }
            catch (Exception ex)
            {
                lErr = ex is XmlException || ex is JsonException ? -11 : -2;
            }
            lError = lErr;
            return iCount;
        }
        #endregion

        #region mnemonic
        private string MnemonicText(MarcRecord rec, int iStyle)
        {
            StringBuilder sb = new StringBuilder();
            string nl = Environment.NewLine;
            // Blanks in leader and indicators are written as backslashes so they stay visible:
            // leader "00714cam a2200205 a 4500" becomes "=LDR  00714cam\a2200205\a\4500".
            sb.Append("=LDR  ").Append(rec.Leader.Replace(' ', '\\')).Append(nl);
            foreach (MarcField f in rec.Fields)
            {
                // Two blanks follow the tag, so data starts at column 6, where FromMnemonic reads
                // it.
                sb.Append('=').Append(f.Tag).Append("  ");
                if (f.bControl)
                {
                    sb.Append(Escape(f.Data, iStyle, false, true));
                }
                else
                {
                    string sData = f.Data.PadRight(2);
                    sb.Append(sData.Substring(0, 2).Replace(' ', '\\'));
                    sb.Append(Escape(sData.Substring(2), iStyle, true, false));
                }
                sb.Append(nl);
            }
            // The extra newline leaves a blank line, which ForEachMnemonicRecord reads as the end
            // of the record.
            sb.Append(nl);
            return sb.ToString();
        }

        private static string ReadLine(Stream objStream, out bool bRaw, ref bool bFirst)
        {
            MemoryStream ms = new MemoryStream();
            int c;
            bRaw = false;
            // Raw bytes are read up to '\n' so the encoding can be decided line by line.
            while ((c = objStream.ReadByte()) > -1 && c != '\n')
            {
                ms.WriteByte((byte)c);
            }
            // null only at end of stream with nothing read; a last line without a newline is still
            // returned.
            if (c < 0 && ms.Length == 0)
            {
                return null;
            }
            byte[] b = ms.ToArray();
            int iLen = b.Length > 0 && b[b.Length - 1] == '\r' ? b.Length - 1 : b.Length;
            int iStart = 0;
            // A UTF-8 byte order mark is removed from the first line only; bFirst is cleared after
            // the first call.
            if (bFirst && iLen >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                iStart = 3;
            }
            bFirst = false;
            try
            {
                return s_StrictUTF8.GetString(b, iStart, iLen - iStart);
            }
            catch (DecoderFallbackException)
            {
                // Bytes that are not valid UTF-8 come back one char per byte, and bRaw tells
                // FromMnemonic so.
                bRaw = true;
                return s_Latin1.GetString(b, iStart, iLen - iStart);
            }
        }

        private class MnemonicLine
        {
            public string Text;
            public bool bRaw;
        }

        // Builds a record from its mnemonic lines; the target is Unicode when leader/09 is 'a'.
        private MarcRecord FromMnemonic(List<MnemonicLine> lines)
        {
            // The leader is found before any field, since leader/09 decides how every field line
            // is unescaped; when several =LDR lines occur, the last wins.
            MarcRecord rec = new MarcRecord();
            List<MnemonicLine> fields = new List<MnemonicLine>();
            foreach (MnemonicLine l in lines)
            {
                if (l.Text.StartsWith("=LDR"))
                {
                    // Text after "=LDR  " (6 chars), backslashes back to blanks, fitted to 24.
                    rec.Leader = (l.Text.Length > 6 ? l.Text.Substring(6) : "").Replace('\\', ' ').PadRight(24).Substring(0, 24);
                }
                else
                {
                    fields.Add(l);
                }
            }
            rec.bUnicode = rec.Leader[9] == 'a' && IsMARC21;
            foreach (MnemonicLine l in fields)
            {
                MarcField f = new MarcField();
                // Tag is chars 1-3; a shorter line is padded, so "=99" gives "99 ".
                f.Tag = l.Text.Length >= 4 ? l.Text.Substring(1, 3) : l.Text.Substring(1).PadRight(3);
                string sData = l.Text.Length > 6 ? l.Text.Substring(6) : "";
                // Same data-field test as NewField, with '$' at index 2 standing for the delimiter
                // after two indicators. Example: "=245  10$aTitle" gives tag 245, indicators "10"
                // and subfield text "$aTitle".
                f.bControl = IsControlTag(f.Tag) || (!IsNumericTag(f.Tag) && (sData.Length < 3 || sData[2] != '$'));
                if (f.bControl)
                {
                    // The raw flag reaches Unescape only when the record is not Unicode.
                    f.Data = Unescape(sData, rec.bUnicode, l.bRaw && !rec.bUnicode, false, true);
                }
                else
                {
                    sData = sData.PadRight(2);
                    string sInd = sData.Substring(0, 2).Replace('\\', ' ');
                    f.Data = sInd + Unescape(sData.Substring(2), rec.bUnicode, l.bRaw && !rec.bUnicode, true, false);
                }
                rec.Fields.Add(f);
            }
            return rec;
        }

        // Reads the records of a mnemonic file: a record starts at =LDR and ends at a blank line;
        // a line not starting with '=' continues the line before it.
        private int ForEachMnemonicRecord(Stream fs, Func<MarcRecord, int> fnRecord, out int lError)
        {
            // lines gathers the current record's lines; a record is flushed at a blank line, at
            // end of input, or when a new =LDR arrives while lines are pending.
            lError = 0;
            int iCount = 0;
            try
            {
                List<MnemonicLine> lines = new List<MnemonicLine>();
                bool bFirst = true;
                bool bRaw;
                string sLine;
                do
                {
                    sLine = ReadLine(fs, out bRaw, ref bFirst);
                    bool bEnd = sLine == null || sLine.Trim().Length == 0 || (sLine.StartsWith("=LDR") && lines.Count > 0);
                    if (bEnd && lines.Count > 0)
                    {
                        // The flush comes before the new line is stored, so an =LDR line starts
                        // the next record.
                        Tally(fnRecord(FromMnemonic(lines)), ref iCount, ref lError);
                        lines.Clear();
                    }
                    if (sLine == null || sLine.Trim().Length == 0)
                    {
                        // After a null line the loop still ends here, since continue goes to the
                        // while test.
                        continue;
                    }
                    if (sLine.StartsWith("="))
                    {
                        MnemonicLine l = new MnemonicLine();
                        l.Text = sLine;
                        l.bRaw = bRaw;
                        lines.Add(l);
                    }
                    else if (lines.Count > 0)
                    {
                        // Continuation text is joined with no separator and the raw flag spreads
                        // to the joined line; text before any '=' line is dropped.
                        lines[lines.Count - 1].Text += sLine;
                        lines[lines.Count - 1].bRaw |= bRaw;
                    }
                }
                while (sLine != null);
            }
            catch (Exception ex)
            {
                lError = ReadError(ex);
            }
            return iCount;
        }

        /// <summary>
        /// MARC Breaker: binary MARC to mnemonic text. iMode: 0/1 (default) as each record is
        /// coded (MARC-8 written as mnemonics, UTF-8 as characters); 2 no character translation
        /// (bytes written as they are); 4 to UTF-8 (MARC-8, or UserDefined_Encoding when set,
        /// converted; leader/09 'a'); 5 to MARC-8 (UTF-8 converted; leader/09 ' ').
        /// Returns the number of records.
        /// </summary>
        public int ReadMarc(ref string sSource, ref string sDest, out int lError, int iMode = 1)
        {
            // Reset so it reports only this file; ForEachRecord sets it on a loose parse.
            UsedErrorHander = false;
            int iCount = ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                using (Stream objOut = CreateOut(sOut))
                {
                    // Strict check: a mismatched directory stops the run with -5000 unless
                    // READMARC_UNSAFE is set.
                    lCount = ForEachRecord(sIn, true, delegate (MarcRecord rec)
                    {
                        string sText;
                        // Examples: leader/09 blank with iMode 1 takes the last branch, where
                        // ToMarc8 leaves the bytes alone; 'a' with iMode 1 becomes Unicode without
                        // UserDefined_Encoding; iMode 5 sends even 'a' records to MARC-8.
                        bool bUtf8 = rec.Leader[9] == 'a' && IsMARC21;
                        if (iMode == 2)
                        {
                            sText = MnemonicText(rec, 3);
                        }
                        else if (iMode == 4 || (bUtf8 && iMode != 5))
                        {
                            ToUnicode(rec, iMode == 4);
                            sText = MnemonicText(rec, 2);
                        }
                        else
                        {
                            ToMarc8(rec);
                            sText = MnemonicText(rec, 1);
                        }
                        // Style 3 text from iMode 2 holds one char per byte and goes back through
                        // Latin-1 unchanged; other styles are written as UTF-8.
                        byte[] b = iMode == 2 ? s_Latin1.GetBytes(sText) : s_UTF8.GetBytes(sText);
                        objOut.Write(b, 0, b.Length);
                        return 0;
                    }, out lErr);
                }
            }, out lError);
            // On -5000 the count is reported as 0, though records before the mismatch were already
            // written.
            return lError == -5000 ? 0 : iCount;
        }

        private int MnemonicToMarc(Stream objIn, Stream objOut, int iMode, out int lError)
        {
            return ForEachMnemonicRecord(objIn, delegate (MarcRecord rec)
            {
                // Mode 2 forces UTF-8 with leader/09 'a', mode 3 MARC-8; other modes write each
                // record as FromMnemonic built it.
                if (iMode == 2)
                {
                    ToUnicode(rec, false);
                }
                else if (iMode == 3)
                {
                    ToMarc8(rec);
                }
                // A -7 from WriteRecord goes to Tally, which keeps it while the next record is
                // still read.
                return WriteRecord(objOut, rec);
            }, out lError);
        }

        /// <summary>
        /// MARC Maker: mnemonic text to binary MARC. iMode: 0/1 (default) each record as its
        /// leader/09 says; 2 to UTF-8 (leader/09 'a'); 3 to MARC-8 (leader/09 ' ').
        /// Returns the number of records.
        /// </summary>
        public int ReadMnemonic(ref string sSource, ref string sDest, out int lError, int iMode = 1)
        {
            // Both files are opened inside the job, so a file that cannot be opened becomes an
            // error code through ConvertFile.
            return ConvertFile(sSource, sDest, delegate (string sIn, string sOut, ref int lCount, out int lErr)
            {
                using (Stream fs = new FileStream(sIn, FileMode.Open, FileAccess.Read, FileShare.Read, 65536))
                using (Stream objOut = CreateOut(sOut))
                {
                    lCount = MnemonicToMarc(fs, objOut, iMode, out lErr);
                }
            }, out lError);
        }
        #endregion
    }
}
