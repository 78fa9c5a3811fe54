using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    /// <summary>
    /// Record-edit engine over mnemonic (.mrk) files. Edits read a source file, write the result
    /// to a new file beside it and return that file's path; the source is left as it was.
    /// </summary>
    public partial class meedit60
    {
        public enum CutterTypes
        {
            lc,
            sanborn
        }

        public struct Find_Enum
        {
            public string found_line;
            public int record_number;
        }

        public class ISBD_Options
        {
            public bool IsRegEx;
            public string spattern;
            public string sreplacement;
        }

        public class Preview_Results_Type
        {
            public int id;
            public string data;
        }

        public class Preview_Results
        {
            public int iPercentAnalyzed;
            public int iPotentialChanges;
            public List<Preview_Results_Type> list_results = new List<Preview_Results_Type>();
        }

        // vbBinaryCompare is 0 because callers put it in slots where 0 means "no special mode";
        // vbTextCompare is treated as a regular expression with the subfield code in scope.
        public enum TextCompare
        {
            vbBinaryCompare = 0,
            vbTextCompare = 1,
            CaseInsesitive = 2,
            CaseSensitive_Literal = 4,
            Exact = 8,
            MatchCase = 16,
            Ordinal = 32,
            Regex = 64,
            RegexComparison = 128,
            Regexes_UseGroups = 256,
            Words = 512
        }

        private Encoding pEncoding = new UTF8Encoding(false);

        public meedit60(string sPath)
        {
        }

        public bool EnforceNormalization { get; set; }
        public NormalizationForm UseNormalization { get; set; } = NormalizationForm.FormD;
        public bool g880SpecialRules { get; set; }
        public bool MARC21Rules { get; set; } = true;
        public string Ignore_4_Insert { get; set; } = "";
        public StreamWriter LogFileHandle { get; set; }
        public Encoding FileEncoding
        {
            get { return pEncoding; }
            set { pEncoding = value ?? new UTF8Encoding(false); }
        }

        #region record and field plumbing

        private class Field
        {
            public string Tag = "";
            public string Ind = "";
            public string Pre = "";
            public List<string> Subs = new List<string>();
            public string Data = "";
            public bool Control;
        }

        internal static Encoding WriteEncoding(Encoding enc)
        {
            return (enc == null || enc is UTF8Encoding) ? new UTF8Encoding(false) : enc;
        }

        private string Norm(string s)
        {
            if (!EnforceNormalization || string.IsNullOrEmpty(s))
                return s;
            try
            {
                return s.Normalize(UseNormalization);
            }
            catch
            {
                return s;
            }
        }

        private IEnumerable<List<string>> ReadRecords(string sSource)
        {
            List<string> lRec = new List<string>();
            using (StreamReader sr = new StreamReader(sSource, pEncoding, true))
            {
                string sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    if (sLine.Trim().Length == 0)
                    {
                        if (lRec.Count > 0)
                            yield return lRec;
                        lRec = new List<string>();
                    }
                    else
                    {
                        lRec.Add(Norm(sLine));
                    }
                }
            }
            if (lRec.Count > 0)
                yield return lRec;
        }

        internal static string NewFile(string sSource)
        {
            string sDir = Path.GetDirectoryName(Path.GetFullPath(sSource));
            if (string.IsNullOrEmpty(sDir) || !Directory.Exists(sDir))
                sDir = Path.GetTempPath();
            return Path.Combine(sDir, Path.GetRandomFileName() + ".mrk");
        }

        private static void WriteRecord(TextWriter tw, List<string> lRec)
        {
            foreach (string s in lRec)
                tw.WriteLine(s);
            tw.WriteLine();
        }

        /// <summary>
        /// Runs fnEdit on each record (1-based number) and writes what it returns to a new file;
        /// a null return drops the record. Returns the new file's path.
        /// </summary>
        private string ProcessRecords(string sSource, Func<List<string>, int, List<string>> fnEdit)
        {
            if (string.IsNullOrEmpty(sSource) || !File.Exists(sSource))
                return "";
            string sDest = NewFile(sSource);
            using (StreamWriter sw = new StreamWriter(sDest, false, WriteEncoding(pEncoding)))
            {
                int iRec = 0;
                foreach (List<string> lRec in ReadRecords(sSource))
                {
                    iRec++;
                    List<string> lOut = fnEdit(lRec, iRec);
                    if (lOut != null && lOut.Count > 0)
                        WriteRecord(sw, lOut);
                }
            }
            return sDest;
        }

        /// <summary>
        /// Runs fnEdit on each field line (lRec, index, record number) whose tag matches sTag,
        /// first to last; fnEdit returns the number of changes it made. Returns the new file.
        /// </summary>
        private string EditFields(string sSource, string sTag, ref int lCount, Func<List<string>, int, int, int> fnEdit)
        {
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                for (int i = 0; i < lRec.Count; i++)
                {
                    if (TagMatch(Tag(lRec[i]), sTag))
                        iCount += fnEdit(lRec, i, iRec);
                }
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Puts sLine in place of line i and logs the change; returns 1, or 0 when line i already
        /// reads sLine.
        /// </summary>
        private int SetLine(List<string> lRec, int i, string sLine, int iRec, string sMessage)
        {
            if (sLine == lRec[i])
                return 0;
            Log(iRec, lRec[i], sLine, sMessage);
            lRec[i] = sLine;
            return 1;
        }

        /// <summary>
        /// Writes the result over sSource and returns a copy of the original (the undo file).
        /// </summary>
        private string ProcessInPlace(string sSource, Func<List<string>, int, List<string>> fnEdit)
        {
            string sResult = ProcessRecords(sSource, fnEdit);
            if (sResult.Length == 0)
                return "";
            string sBackup = NewFile(sSource);
            File.Copy(sSource, sBackup, true);
            File.Copy(sResult, sSource, true);
            File.Delete(sResult);
            return sBackup;
        }

        private static string Tag(string sLine)
        {
            return (sLine.Length >= 4 && sLine[0] == '=') ? sLine.Substring(1, 3) : "";
        }

        private static bool IsControlTag(string sTag)
        {
            return sTag.ToUpper() == "LDR" || sTag.StartsWith("00");
        }

        /// <summary>
        /// Item i of an option (or task) row; "" when it is missing or null.
        /// </summary>
        internal static string Col(string[] t, int i)
        {
            return i < t.Length && t[i] != null ? t[i] : "";
        }

        private static string CleanTag(string sTag)
        {
            sTag = (sTag ?? "").Trim();
            if (sTag.StartsWith("="))
                sTag = sTag.Substring(1);
            return sTag.Trim();
        }

        /// <summary>
        /// Tag patterns use x, X, * or ? as a wildcard digit ("6xx"); "ldr" matches the leader.
        /// </summary>
        private static bool TagMatch(string sTag, string sPattern)
        {
            sPattern = CleanTag(sPattern);
            if (sTag.Length != 3 || sPattern.Length != 3)
                return false;
            for (int i = 0; i < 3; i++)
            {
                char p = char.ToUpper(sPattern[i]);
                if (p == 'X' || p == '*' || p == '?')
                    continue;
                if (p != char.ToUpper(sTag[i]))
                    return false;
            }
            return true;
        }

        private static Field ParseField(string sLine)
        {
            Field f = new Field();
            f.Tag = Tag(sLine);
            f.Data = sLine.Length > 6 ? sLine.Substring(6) : (sLine.Length > 4 ? sLine.Substring(4).TrimStart() : "");
            f.Control = IsControlTag(f.Tag);
            if (!f.Control)
            {
                string sRest = f.Data;
                int iDollar = sRest.IndexOf('$');
                if (iDollar < 0)
                    iDollar = sRest.Length;
                f.Ind = iDollar >= 2 ? sRest.Substring(0, 2) : sRest.Substring(0, iDollar);
                f.Pre = sRest.Substring(f.Ind.Length, iDollar - f.Ind.Length);
                if (iDollar < sRest.Length)
                {
                    string[] parts = sRest.Substring(iDollar + 1).Split('$');
                    f.Subs.AddRange(parts);
                }
            }
            return f;
        }

        private static string BuildField(Field f)
        {
            if (f.Control)
                return "=" + f.Tag + "  " + f.Data;
            StringBuilder sb = new StringBuilder("=" + f.Tag + "  " + f.Ind + f.Pre);
            foreach (string s in f.Subs)
                sb.Append('$').Append(s);
            return sb.ToString();
        }

        private static char Code(string sSub)
        {
            return sSub.Length > 0 ? sSub[0] : ' ';
        }

        private static string Value(string sSub)
        {
            return sSub.Length > 1 ? sSub.Substring(1) : "";
        }

        /// <summary>
        /// Subfield code lists: "a", "abc", "$a$b", "a:c" (a range), "*" (any) or a regex class
        /// such as "[a-c]".
        /// </summary>
        private static bool CodeMatch(char cCode, string sCodes)
        {
            sCodes = (sCodes ?? "").Trim();
            if (sCodes.Length == 0 || sCodes == "*")
                return true;
            if (sCodes.IndexOf('[') > -1)
            {
                try
                {
                    return Regex.IsMatch(cCode.ToString(), "^(?:" + sCodes + ")$");
                }
                catch
                {
                    return false;
                }
            }
            sCodes = sCodes.Replace("$", "");
            if (sCodes.Length == 3 && sCodes[1] == ':')
                return cCode >= sCodes[0] && cCode <= sCodes[2];
            return sCodes.IndexOf(cCode) > -1;
        }

        /// <summary>
        /// Inserts a field line after the last field whose tag sorts at or before it (fields listed
        /// in Ignore_4_Insert are passed over), or before the first same-tag field when bBefore.
        /// </summary>
        private int InsertInOrder(List<string> lRec, string sLine, bool bBefore)
        {
            string sNew = Tag(sLine).ToUpper();
            List<string> lIgnore = new List<string>((Ignore_4_Insert ?? "").Split(new char[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            int iPos = lRec.Count;
            for (int i = 0; i < lRec.Count; i++)
            {
                string sTag = Tag(lRec[i]).ToUpper();
                if (sTag.Length == 0 || sTag == "LDR" || lIgnore.Exists(p => TagMatch(sTag, p)))
                    continue;
                int c = string.CompareOrdinal(sTag, sNew);
                if (c > 0 || (bBefore && c == 0))
                {
                    iPos = i;
                    break;
                }
            }
            if (sNew == "LDR")
                iPos = 0;
            lRec.Insert(iPos, sLine);
            return iPos;
        }

        #endregion

        #region comparison

        private static bool IsRegexMode(int lOption)
        {
            return lOption == (int)TextCompare.Regex || lOption == (int)TextCompare.RegexComparison ||
                lOption == (int)TextCompare.Regexes_UseGroups || lOption == (int)TextCompare.vbTextCompare;
        }

        /// <summary>
        /// Builds one regex for every comparison mode: literal text is escaped, case-insensitive
        /// modes ignore case, Words matches whole words only.
        /// </summary>
        private static Regex BuildRegex(string sFind, int lOption)
        {
            if (IsRegexMode(lOption))
                return new Regex(sFind, RegexOptions.CultureInvariant);
            string sEsc = Regex.Escape(sFind ?? "");
            RegexOptions opts = RegexOptions.CultureInvariant;
            if (lOption == (int)TextCompare.CaseInsesitive || lOption == (int)TextCompare.Exact ||
                lOption == (int)TextCompare.Ordinal || lOption == (int)TextCompare.Words)
                opts |= RegexOptions.IgnoreCase;
            if (lOption == (int)TextCompare.Words)
                sEsc = @"(?:(?<!\w)|(?<=\$\w))" + sEsc + @"(?!\w)";
            return new Regex(sEsc, opts);
        }

        private static readonly Regex rxCaseFn = new Regex(@"(ucase|lcase|titlecase)\(([^()]*)\)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Expands a replacement for one match: $1, $+ and the other .NET substitutions, plus
        /// ucase(...), lcase(...) and titlecase(...) around them.
        /// </summary>
        private static string ExpandReplacement(Match m, string sReplace)
        {
            StringBuilder sb = new StringBuilder();
            int iPos = 0;
            foreach (Match f in rxCaseFn.Matches(sReplace))
            {
                sb.Append(m.Result(sReplace.Substring(iPos, f.Index - iPos)));
                string sInner = m.Result(f.Groups[2].Value);
                int iStart = sb.Length;
                switch (f.Groups[1].Value.ToLower())
                {
                    case "ucase":
                        sb.Append(sInner.ToUpper());
                        break;
                    case "lcase":
                        sb.Append(sInner.ToLower());
                        break;
                    default:
                        // A {...} name belongs to its word: it is cased as combining marks.
                        sb.Append(CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Regex.Replace(sInner.ToLower(), @"\{[^{}]*\}", c => new string('\u0301', c.Length))));
                        break;
                }
                // {...} character names keep their case.
                foreach (Match c in Regex.Matches(sInner, @"\{[^{}]*\}"))
                    sb.Remove(iStart + c.Index, c.Length).Insert(iStart + c.Index, c.Value);
                iPos = f.Index + f.Length;
            }
            sb.Append(m.Result(sReplace.Substring(iPos)));
            return sb.ToString();
        }

        private static string ReplaceText(string sData, Regex rx, string sReplace, bool bRegex, ref int iHits)
        {
            int n = 0;
            string sOut = rx.Replace(sData, m =>
            {
                n++;
                return bRegex ? ExpandReplacement(m, sReplace ?? "") : (sReplace ?? "");
            });
            iHits += n;
            return sOut;
        }

        /// <summary>
        /// A condition text wrapped in slashes ("/abc/") is a regular expression; otherwise it is
        /// matched as case-insensitive text.
        /// </summary>
        private static bool ConditionMatch(string sText, string sCond)
        {
            if (string.IsNullOrEmpty(sCond))
                return true;
            if (sCond.Length > 2 && sCond.StartsWith("/") && sCond.EndsWith("/"))
                return Regex.IsMatch(sText, sCond.Substring(1, sCond.Length - 2));
            return sText.IndexOf(sCond, StringComparison.OrdinalIgnoreCase) > -1;
        }

        public (bool valid, string parseString) IsValidRegexPattern(string sPattern)
        {
            if (sPattern == null)
                return (false, "The regular expression is empty.");
            try
            {
                new Regex(sPattern);
                return (true, "");
            }
            catch (ArgumentException ex)
            {
                return (false, "Invalid regular expression: " + ex.Message);
            }
        }

        /// <summary>
        /// Prepares a typed replacement (or condition) for regex use: \n, \r and \t become the
        /// characters and an escaped "\$" is kept as a literal dollar sign.
        /// </summary>
        public string fixRegEx(string sReplace)
        {
            if (string.IsNullOrEmpty(sReplace))
                return sReplace ?? "";
            return sReplace.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\\$", "$$");
        }

        #endregion

        #region logging

        private bool bLogOn = true;

        private void Log(int iRec, string sOriginal, string sChange, string sMessage)
        {
            if (bLogOn)
                new Mac_MarcEdit.helpers().LogString(LogFileHandle, iRec.ToString(), (sOriginal ?? "").Trim(), sChange, sMessage);
        }

        /// <summary>
        /// Reads a change log (record, message, original, change: tab-separated) back as rows for
        /// the preview grid.
        /// </summary>
        public Preview_Results ProcessPreviewLog(string sLogFile, int lCount)
        {
            Preview_Results oResults = new Preview_Results();
            oResults.iPotentialChanges = lCount;
            if (File.Exists(sLogFile))
            {
                foreach (string sLine in File.ReadAllLines(sLogFile, Encoding.UTF8))
                {
                    if (sLine.Trim().Length == 0)
                        continue;
                    string[] parts = sLine.Split('\t');
                    Preview_Results_Type item = new Preview_Results_Type();
                    int.TryParse(parts[0], out item.id);
                    string sMessage = parts.Length > 1 ? parts[1] : "";
                    string sOriginal = parts.Length > 2 ? parts[2] : "";
                    string sChange = parts.Length > 3 ? string.Join("\t", parts, 3, parts.Length - 3) : "";
                    item.data = sMessage + ": " + sOriginal + (sOriginal.Length > 0 && sChange.Length > 0 ? " => " : "") + sChange;
                    oResults.list_results.Add(item);
                }
            }
            oResults.iPercentAnalyzed = 100;
            return oResults;
        }

        #endregion
    }
}
