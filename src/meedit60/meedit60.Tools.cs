/*
 * Holds batch tools for mnemonic record files: find and replace, character cleanup, record
 * deletion, leader insertion, normalizing of loosely formatted text, and sorting. Most tools pass
 * a per-record callback either to ProcessRecords, which returns a new file, or through
 * EditDataInPlace to ProcessInPlace, which edits the source and returns an undo copy. The callback
 * edits the record list and returns it, and changes are reported through SetLine and Log after the
 * public method sets bLogOn. Counts are collected in captured locals and copied to the ref or out
 * count once processing ends. Sorting reads every record into memory, orders them with a stable
 * index sort and NaturalCompare, and writes a new file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    public partial class meedit60
    {
        #region find and replace

        /// <summary>
        /// Lists every line that matches sFind (lOption: a TextCompare value) as a Find_Enum
        /// holding the line and its 1-based record number; lCount is the number of lines.
        /// </summary>
        public ArrayList Find_Special(ref string sSource, ref string sFind, int lOption, ref int lCount)
        {
            ArrayList aFound = new ArrayList();
            lCount = 0;
            // An empty find text or a missing file gives an empty list and a count of 0.
            if (string.IsNullOrEmpty(sFind) || !File.Exists(sSource))
                return aFound;
            // The find text passes through Norm before the regex is built, as the texts in
            // Replace_Special do.
            Regex rx = BuildRegex(Norm(sFind), lOption);
            int iRec = 0;
            foreach (List<string> lRec in ReadRecords(sSource))
            {
                // Record numbers start at 1 and follow ReadRecords order. A record with several
                // matching lines gives one entry per line.
                iRec++;
                foreach (string sLine in lRec)
                {
                    if (rx.IsMatch(sLine))
                    {
                        Find_Enum f = new Find_Enum();
                        f.found_line = sLine;
                        f.record_number = iRec;
                        aFound.Add(f);
                    }
                }
            }
            lCount = aFound.Count;
            return aFound;
        }

        /// <summary>
        /// Replaces sFind with sReplace in every line (lOption: MatchCase, Exact, Regex, Words).
        /// A regex ending in "/m" runs over the whole record in multiline mode. A non-empty sCon
        /// limits the edit to records holding it (lOption2: Regex or Exact). lCount: replacements.
        /// </summary>
        public string Replace_Special(ref string sSource, ref string sFind, ref string sReplace, int lOption, ref string sCon, int lOption2, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            string sFindText = Norm(sFind ?? "");
            string sRepl = Norm(sReplace ?? "");
            bool bRegex = IsRegexMode(lOption);
            bool bMulti = false;
            // The "/m" suffix is honored only in regex mode. "^=500.*$/m" becomes the pattern
            // without the suffix, compiled with Multiline so that ^ and $ anchor at each line of
            // the joined record.
            if (bRegex && sFindText.EndsWith("/m"))
            {
                bMulti = true;
                sFindText = sFindText.Substring(0, sFindText.Length - 2);
            }
            Regex rx = null;
            // An empty find text leaves rx null, so every record is returned unchanged and the
            // count stays 0.
            if (sFindText.Length > 0)
                rx = bMulti ? new Regex(sFindText, RegexOptions.Multiline | RegexOptions.CultureInvariant) : BuildRegex(sFindText, lOption);
            string sCond = Norm(sCon ?? "");
            // The condition is a regex only when lOption2 is in regex mode; otherwise it uses
            // Exact matching. It is tested against the whole record joined with "\n".
            Regex rxCon = sCond.Length > 0 ? BuildRegex(sCond, IsRegexMode(lOption2) ? (int)TextCompare.Regex : (int)TextCompare.Exact) : null;
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                if (rx == null || (rxCon != null && !rxCon.IsMatch(string.Join("\n", lRec))))
                    return lRec;
                if (bMulti)
                {
                    // In multiline mode the whole record is replaced in one pass. The result is
                    // split back into lines and blank lines are dropped, so a replacement can add
                    // or remove whole fields by inserting or removing "\n".
                    string sText = string.Join("\n", lRec);
                    string sNew = ReplaceText(sText, rx, sRepl, true, ref iCount);
                    if (sNew == sText)
                        return lRec;
                    Log(iRec, sText.Replace("\n", " "), sNew.Replace("\n", " "), "Record replaced");
                    // Carriage returns are stripped because the replacement text may carry CRLF
                    // pairs.
                    List<string> lNew = new List<string>(sNew.Replace("\r", "").Split('\n'));
                    lNew.RemoveAll(l => l.Trim().Length == 0);
                    return lNew;
                }
                for (int i = 0; i < lRec.Count; i++)
                    SetLine(lRec, i, ReplaceText(lRec[i], rx, sRepl, bRegex, ref iCount), iRec, "Replaced");
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Reads find, replace and (optional) condition lists line by line into rows; a regex
        /// replacement or condition is passed through fixRegEx.
        /// </summary>
        public Tuple<string, string, string>[] BuildReplaceList(string sFindFile, string sReplaceFile, string sConFile, int lOption, int lOption2)
        {
            List<Tuple<string, string, string>> lRows = new List<Tuple<string, string, string>>();
            // A missing find file gives an empty array. A missing replace or condition file counts
            // as empty.
            if (!File.Exists(sFindFile))
                return lRows.ToArray();
            string[] aFind = File.ReadAllLines(sFindFile, pEncoding);
            string[] aRepl = File.Exists(sReplaceFile) ? File.ReadAllLines(sReplaceFile, pEncoding) : new string[0];
            string[] aCon = !string.IsNullOrEmpty(sConFile) && File.Exists(sConFile) ? File.ReadAllLines(sConFile, pEncoding) : new string[0];
            for (int i = 0; i < aFind.Length; i++)
            {
                // Blank find lines are skipped, but i still advances, so replace and condition
                // line i stay paired with find line i.
                if (aFind[i].Length == 0)
                    continue;
                // Replace or condition files shorter than the find file supply "" for the rows
                // they lack.
                string sRepl = i < aRepl.Length ? aRepl[i] : "";
                string sCon = i < aCon.Length ? aCon[i] : "";
                if (IsRegexMode(lOption))
                    sRepl = fixRegEx(sRepl);
                if (IsRegexMode(lOption2))
                    sCon = fixRegEx(sCon);
                lRows.Add(new Tuple<string, string, string>(aFind[i], sRepl, sCon));
            }
            return lRows.ToArray();
        }

        #endregion

        #region cleaning

        private static string DecodeNotation(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s ?? "";
            s = Regex.Replace(s, @"\\u([0-9A-Fa-f]{4})|[Uu]\+([0-9A-Fa-f]{4,6})|&#[xX]([0-9A-Fa-f]+);|&#([0-9]+);", m =>
            {
                try
                {
                    if (m.Groups[4].Success)
                        return char.ConvertFromUtf32(int.Parse(m.Groups[4].Value));
                    string sHex = m.Groups[1].Success ? m.Groups[1].Value : (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
                    return char.ConvertFromUtf32(int.Parse(sHex, NumberStyles.HexNumber));
                }
                catch
                {
                    // A code point out of the Unicode range or in the surrogate block, or a number
                    // too large for int, makes the parse or ConvertFromUtf32 throw. The notation
                    // then stays as written.
                    return m.Value;
                }
            });
            return s;
        }

        /// <summary>
        /// Edits the data part of each line (after "=tag  ") in place and returns the undo copy.
        /// </summary>
        private string EditDataInPlace(string sSource, Func<string, string, string> fnData, ref int lCount)
        {
            int iCount = 0;
            string sBackup = ProcessInPlace(sSource, (lRec, iRec) =>
            {
                for (int i = 0; i < lRec.Count; i++)
                {
                    string sLine = lRec[i];
                    // Lines without a tag, or no longer than the six-character "=245  " prefix,
                    // are skipped.
                    if (Tag(sLine).Length == 0 || sLine.Length <= 6)
                        continue;
                    // The prefix is kept and fnData sees only the text after it, along with the
                    // tag. The int results of SetLine are summed, and callers read the total as
                    // the number of changed lines.
                    iCount += SetLine(lRec, i, sLine.Substring(0, 6) + fnData(Tag(sLine), sLine.Substring(6)), iRec, "Characters replaced");
                }
                return lRec;
            });
            lCount = iCount;
            return sBackup;
        }

        /// <summary>
        /// htList: character (or "\uXXXX", "U+XXXX", "&amp;#x..;" notation) to replacement; keys
        /// starting "#regex_" are regular expressions. The file is cleaned in place; the return is
        /// the copy of the original for undo. lCount: characters replaced.
        /// </summary>
        public string CleanSmartCharaters(string sSource, Hashtable htList, out bool bFound, out int lCount, bool bLog)
        {
            bLogOn = bLog;
            List<KeyValuePair<Regex, string>> lRules = new List<KeyValuePair<Regex, string>>();
            foreach (DictionaryEntry de in htList)
            {
                string sKey = de.Key.ToString();
                // The value is decoded first, so a replacement written as "U+2019" inserts the
                // character itself.
                string sRepl = DecodeNotation(Convert.ToString(de.Value));
                // For a "#regex_" key, the rest of the key is the pattern and the value is used as
                // a substitution, so "$1" refers to a group.
                if (sKey.StartsWith("#regex_"))
                    lRules.Add(new KeyValuePair<Regex, string>(new Regex(sKey.Substring(7)), sRepl));
                else if (sKey.Length > 0)
                    lRules.Add(new KeyValuePair<Regex, string>(new Regex(Regex.Escape(DecodeNotation(sKey))), sRepl.Replace("$", "$$")));
            }
            int iHits = 0;
            int iLines = 0;
            string sBackup = EditDataInPlace(sSource, (sTag, sData) =>
            {
                // Rules run in Hashtable enumeration order, which is not the order of insertion,
                // and each rule sees the output of the rules before it.
                foreach (KeyValuePair<Regex, string> kv in lRules)
                    sData = ReplaceText(sData, kv.Key, kv.Value, true, ref iHits);
                return sData;
            }, ref iLines);
            // bFound and lCount come from replacement hits, not from the number of lines changed.
            bFound = iHits > 0;
            lCount = iHits;
            return sBackup;
        }

        /// <summary>
        /// htOptions: field key ("245", "245$a", "6xx$ax") to a List of ISBD_Options applied to
        /// each subfield named (all subfields when none are named; the data of a control field).
        /// Cleans in place and returns the undo copy. lCount: replacements.
        /// </summary>
        public string CleanISBDCharaters(string sSource, Hashtable htOptions, ref bool bFound, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            int iHits = 0;
            int iLines = 0;
            string sBackup = EditDataInPlace(sSource, (sTag, sData) =>
            {
                // Every entry is tried on every line. "*" matches any tag, and "6xx$ax" splits
                // into tag "6xx" and codes "ax".
                foreach (DictionaryEntry de in htOptions)
                {
                    string sKey = de.Key.ToString().Trim();
                    int iDollar = sKey.IndexOf('$');
                    string sKeyTag = iDollar > -1 ? sKey.Substring(0, iDollar) : sKey;
                    string sCodes = iDollar > -1 ? sKey.Substring(iDollar + 1) : "";
                    if (!TagMatch(sTag, sKeyTag) && sKeyTag != "*")
                        continue;
                    // An entry whose value is not a List<ISBD_Options> is ignored.
                    List<ISBD_Options> lOpts = de.Value as List<ISBD_Options>;
                    if (lOpts == null)
                        continue;
                    Func<string, string> fnApply = sText =>
                    {
                        foreach (ISBD_Options o in lOpts)
                        {
                            if (string.IsNullOrEmpty(o.spattern))
                                continue;
                            // A pattern that is not a regex is escaped so it matches literally.
                            // Empty patterns were skipped just above.
                            Regex rx = o.IsRegEx ? new Regex(o.spattern) : new Regex(Regex.Escape(o.spattern));
                            sText = ReplaceText(sText, rx, o.sreplacement ?? "", o.IsRegEx, ref iHits);
                        }
                        return sText;
                    };
                    // The data is parsed again for each matching entry, so later entries see the
                    // edits of earlier ones.
                    Field f = ParseField("=" + sTag + "  " + sData);
                    if (f.Control)
                    {
                        // For a control field the options apply to the whole data, and any codes
                        // in the key are ignored.
                        sData = fnApply(sData);
                        continue;
                    }
                    for (int j = 0; j < f.Subs.Count; j++)
                    {
                        // With no codes in the key every subfield is cleaned. The code is kept and
                        // only the value passes through the options.
                        if (sCodes.Length == 0 || CodeMatch(Code(f.Subs[j]), sCodes))
                            f.Subs[j] = Code(f.Subs[j]) + fnApply(Value(f.Subs[j]));
                    }
                    // The rebuilt line minus its six-character prefix becomes the data that the
                    // next entry and EditDataInPlace see.
                    sData = BuildField(f).Substring(6);
                }
                return sData;
            }, ref iLines);
            bFound = iHits > 0;
            lCount = iHits;
            return sBackup;
        }

        /// <summary>
        /// Replaces numeric (&amp;#x2019; &amp;#8217;) and named (&amp;eacute;) character
        /// references with the characters. Returns the new file.
        /// </summary>
        public string ReplaceNRCNotations(string sSource, ref bool bFound, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            // Matches hex and decimal numeric references and named references of 2 to 32
            // characters that start with a letter.
            Regex rx = new Regex(@"&#[xX][0-9A-Fa-f]+;|&#[0-9]+;|&[A-Za-z][A-Za-z0-9]{1,31};");
            int iHits = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                for (int i = 0; i < lRec.Count; i++)
                {
                    string sNew = rx.Replace(lRec[i], m =>
                    {
                        string sChar = m.Value.StartsWith("&#") ? DecodeNotation(m.Value) : WebUtility.HtmlDecode(m.Value);
                        // WebUtility.HtmlDecode leaves unknown names unchanged, so such a
                        // reference stays as written and is not counted.
                        if (sChar == m.Value)
                            return m.Value;
                        iHits++;
                        // A decoded "$" is written as {dollar} so it cannot start a subfield.
                        return sChar.Replace("$", "{dollar}");
                    });
                    if (sNew != lRec[i])
                    {
                        Log(iRec, lRec[i], sNew, "Character references replaced");
                        // The log shows the text before Norm, while the record stores the
                        // normalized text.
                        lRec[i] = Norm(sNew);
                    }
                }
                return lRec;
            });
            bFound = iHits > 0;
            lCount = iHits;
            return sResult;
        }

        /// <summary>
        /// Repairs mnemonics written with a parenthesis or bracket in place of a brace, e.g.
        /// "(dollar}" or "{dollar)", in place; returns the undo copy.
        /// </summary>
        public string FixLeftRightParen(string sSource, ref bool bFound, bool bLog)
        {
            bLogOn = bLog;
            // Any opening and closing pair drawn from ( { [ and ) } ], around 2 to 8 letters or
            // "U+XXXX", is a candidate.
            Regex rx = new Regex(@"[\(\{\[]([A-Za-z]{2,8}|U\+[0-9A-Fa-f]{4})[\)\}\]]");
            int iLines = 0;
            string sBackup = EditDataInPlace(sSource, (sTag, sData) => rx.Replace(sData, m =>
            {
                string sName = m.Groups[1].Value;
                // Only names that ResolveMnemonic accepts are rewritten, so bracketed words that
                // are not mnemonics stay. A match that already has braces on both sides is
                // returned unchanged.
                bool bKnown = mengine60.mengine60.ResolveMnemonic(sName, out _, out _);
                if (!bKnown || (m.Value[0] == '{' && m.Value[m.Value.Length - 1] == '}'))
                    return m.Value;
                return "{" + sName + "}";
            }), ref iLines);
            // bFound reflects changed lines; this method has no count output.
            bFound = iLines > 0;
            return sBackup;
        }

        /// <summary>
        /// Removes empty subfields and fields without data, in place; returns the undo copy.
        /// lCount: removals.
        /// </summary>
        public string RemoveEmptyField_Subfield(ref string sSource, ref int lCount)
        {
            bLogOn = true;
            int iCount = 0;
            string sBackup = ProcessInPlace(sSource, (lRec, iRec) =>
            {
                // The loop walks backwards so that RemoveAt does not shift the lines still to be
                // visited.
                for (int i = lRec.Count - 1; i >= 0; i--)
                {
                    if (Tag(lRec[i]).Length == 0)
                        continue;
                    Field f = ParseField(lRec[i]);
                    // Subfields whose value is blank or only whitespace are removed. Control
                    // fields have no subfields, so nothing is removed from them here.
                    int iRemoved = f.Control ? 0 : f.Subs.RemoveAll(s => Value(s).Trim().Length == 0);
                    // A field is dropped when its control data is blank, or when no subfields
                    // remain and the text before the first subfield (Pre) is blank. A dropped
                    // field adds 1 to the count, however many subfields it lost.
                    if (f.Control ? f.Data.Trim().Length == 0 : (f.Subs.Count == 0 && f.Pre.Trim().Length == 0))
                    {
                        Log(iRec, lRec[i], "", "Empty field removed");
                        lRec.RemoveAt(i);
                        iCount++;
                    }
                    else if (iRemoved > 0)
                    {
                        SetLine(lRec, i, BuildField(f), iRec, "Empty subfield removed");
                        iCount += iRemoved;
                    }
                }
                return lRec;
            });
            lCount = iCount;
            return sBackup;
        }

        /// <summary>
        /// Drops blank lines other than the single one that ends each record. Returns the new
        /// file; lCount: lines dropped.
        /// </summary>
        public string RemoveBlankLines(ref string sSource, ref int lCount, bool bLog)
        {
            lCount = 0;
            if (!File.Exists(sSource))
                return "";
            string sDest = NewFile(sSource);
            int iRemoved = 0;
            using (StreamReader sr = new StreamReader(sSource, pEncoding, true))
            using (StreamWriter sw = new StreamWriter(sDest, false, WriteEncoding(pEncoding)))
            {
                // Starting with bPrevBlank true drops leading blank lines. Each run of blanks then
                // keeps its first line, written as an empty line. Example: "A", "", "  ", "", "B"
                // becomes "A", "", "B" with lCount 2.
                bool bPrevBlank = true;
                string sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    bool bBlank = sLine.Trim().Length == 0;
                    if (bBlank && bPrevBlank)
                    {
                        iRemoved++;
                        continue;
                    }
                    sw.WriteLine(bBlank ? "" : sLine);
                    bPrevBlank = bBlank;
                }
            }
            lCount = iRemoved;
            return sDest;
        }

        #endregion

        #region record tools

        /// <summary>
        /// Deletes the records listed as "1,3-5" (1-based). Returns the new file.
        /// </summary>
        public string DeleteRecords(ref string sSource, ref string sRecords, ref int lCount)
        {
            bLogOn = true;
            HashSet<int> hDelete = new HashSet<int>();
            // Parts may be separated by commas, semicolons or spaces. "5-3" covers the same
            // records as "3-5", and parts that do not parse are ignored.
            foreach (string sPart in (sRecords ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] aRange = sPart.Split('-');
                if (aRange.Length == 2 && int.TryParse(aRange[0].Trim(), out int iFrom) && int.TryParse(aRange[1].Trim(), out int iTo))
                {
                    for (int i = Math.Min(iFrom, iTo); i <= Math.Max(iFrom, iTo); i++)
                        hDelete.Add(i);
                }
                else if (int.TryParse(sPart.Trim(), out int iOne))
                {
                    hDelete.Add(iOne);
                }
            }
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // Records not in the set are returned unchanged. A listed record is logged by its
                // first line and returns null.
                if (!hDelete.Contains(iRec))
                    return lRec;
                iCount++;
                Log(iRec, lRec[0], "", "Record deleted");
                return null;
            });
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Removes records whose fields matching sField ("245", "24x"; "" for any) hold invalid
        /// characters, appending them to sBadFile when one is named. Returns the new file.
        /// </summary>
        public string DeleteRecordsWithInvalidCharacters(ref string sSource, ref string sBadFile, ref string sField, ref int lCount)
        {
            bLogOn = true;
            // An empty field list means every line of the record is checked.
            string[] aTags = (sField ?? "").Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string sBad = sBadFile;
            StreamWriter swBad = null;
            int iCount = 0;
            string sResult;
            try
            {
                sResult = ProcessRecords(sSource, (lRec, iRec) =>
                {
                    // The first line with an invalid character marks the whole record as bad.
                    bool bBad = lRec.Exists(l =>
                    {
                        string sTag = Tag(l);
                        if (aTags.Length > 0 && !Array.Exists(aTags, p => TagMatch(sTag, p)))
                            return false;
                        for (int i = 0; i < l.Length; i++)
                        {
                            if (IsInvalidChar(l, i))
                                return true;
                        }
                        return false;
                    });
                    if (!bBad)
                        return lRec;
                    iCount++;
                    Log(iRec, lRec[0], "", "Record with invalid characters removed");
                    if (!string.IsNullOrEmpty(sBad))
                    {
                        // The bad-record file is opened lazily in append mode, so nothing is
                        // created when no record is bad. The finally block closes it even if
                        // processing throws.
                        if (swBad == null)
                            swBad = new StreamWriter(sBad, true, WriteEncoding(pEncoding));
                        WriteRecord(swBad, lRec);
                    }
                    return null;
                });
            }
            finally
            {
                if (swBad != null)
                    swBad.Close();
            }
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Puts sLDR ("=LDR  00000nam...") at the top of every record that has no leader.
        /// </summary>
        public string LDR_AddField(ref string sSource, ref string sLDR, ref int lCount)
        {
            bLogOn = true;
            string sLine = (sLDR ?? "").Trim();
            // Bare leader data gets the "=LDR  " prefix. A value that already starts with "=" is
            // used as given.
            if (!sLine.StartsWith("="))
                sLine = "=LDR  " + sLine;
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // The tag check ignores case. A record that already has a leader keeps it, and the
                // new leader is not counted for that record.
                if (lRec.Exists(l => Tag(l).ToUpper() == "LDR"))
                    return lRec;
                lRec.Insert(0, sLine);
                iCount++;
                Log(iRec, "", sLine, "Leader added");
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        #endregion

        #region normalizing

        /// <summary>
        /// Rewrites loosely formatted lines ("245 10 |a Title", "24510_aTitle^") as mnemonic
        /// lines. Lines that start with whitespace continue the line before.
        /// </summary>
        private string NormalizeLoose(string sSource, string sDelims, bool bMicrolif)
        {
            if (!File.Exists(sSource))
                return "";
            List<string> lOut = new List<string>();
            foreach (string sRaw in File.ReadAllLines(sSource, pEncoding))
            {
                // In MicroLIF mode a trailing "`" ends the record and is removed, along with any
                // "^" field terminators.
                string sLine = sRaw.TrimEnd();
                bool bEnd = false;
                if (bMicrolif)
                {
                    if (sLine.EndsWith("`"))
                    {
                        bEnd = true;
                        sLine = sLine.TrimEnd('`');
                    }
                    sLine = sLine.TrimEnd('^');
                }
                // A blank line becomes one record separator. Leading and repeated separators are
                // suppressed.
                if (sLine.Trim().Length == 0)
                {
                    if (lOut.Count > 0 && lOut[lOut.Count - 1].Length > 0)
                        lOut.Add("");
                    continue;
                }
                // A continuation is detected from the raw line and checked before the other cases.
                // The trimmed text joins the previous non-blank line after a single space.
                if ((sRaw.StartsWith(" ") || sRaw.StartsWith("\t")) && lOut.Count > 0 && lOut[lOut.Count - 1].Length > 0)
                {
                    lOut[lOut.Count - 1] += " " + sLine.Trim();
                }
                else if (sLine.StartsWith("=") && sLine.Length > 6 && sLine.Substring(4, 2) == "  ")
                {
                    lOut.Add(sLine);
                }
                else
                {
                    string sText = sLine.Trim().TrimStart('=');
                    string sTag = sText.Substring(0, Math.Min(3, sText.Length)).ToUpper();
                    string sRest = sText.Length > 3 ? sText.Substring(3) : "";
                    // One space after the tag is dropped, so "245 10" and "24510" both leave
                    // "10..." behind.
                    if (sRest.StartsWith(" "))
                        sRest = sRest.Substring(1);
                    if (sTag == "000")
                        sTag = "LDR";
                    if (IsControlTag(sTag))
                    {
                        // The spaces in control field data become "\" blanks.
                        lOut.Add("=" + sTag + "  " + sRest.Replace(' ', '\\'));
                    }
                    else
                    {
                        // When the two characters after the tag are a delimiter followed by a
                        // lowercase letter, such as "|a", no indicators were written, so they
                        // become blank and the data is kept. Otherwise the first two characters
                        // are taken as indicators.
                        string sInd = sRest.PadRight(2).Substring(0, 2);
                        if (sDelims.IndexOf(sInd[0]) > -1 && (sInd[1] >= 'a' && sInd[1] <= 'z'))
                            sInd = "  ";
                        else
                            sRest = sRest.Length > 2 ? sRest.Substring(2) : "";
                        // A space, "_" or "#" in an indicator becomes the "\" blank.
                        sInd = sInd.Replace(' ', '\\').Replace('_', '\\').Replace('#', '\\');
                        // Each delimiter and its surrounding whitespace collapse to "$" plus the
                        // code; "$$" in the replacement is a literal "$". Example: "245 10 |a
                        // Title" gives indicators "10" and data " |a Title", which becomes "=245
                        // 10$aTitle".
                        string sData = Regex.Replace(sRest, @"\s*[" + Regex.Escape(sDelims) + @"]([a-z0-9])\s*", "$$$1");
                        lOut.Add("=" + sTag + "  " + sInd + sData.Trim());
                    }
                }
                // The end of a MicroLIF record becomes a blank separator line.
                if (bEnd)
                    lOut.Add("");
            }
            // The original is copied to the returned undo file before the source is overwritten.
            string sBackup = NewFile(sSource);
            File.Copy(sSource, sBackup, true);
            File.WriteAllText(sSource, string.Join(Environment.NewLine, lOut) + Environment.NewLine, WriteEncoding(pEncoding));
            return sBackup;
        }

        /// <summary>
        /// Normalizes text copied from a Library of Congress "MARC tags" display (tag, indicators,
        /// "|a" delimiters) into mnemonic form, in place; returns the undo copy.
        /// </summary>
        public string NormalizeLC(ref string sSource)
        {
            return NormalizeLoose(sSource, "|", false);
        }

        /// <summary>
        /// Normalizes MicroLIF text (tag+indicators+data, "_" or "|" delimiters, "^" field and
        /// "`" record terminators) into mnemonic form, in place; returns the undo copy.
        /// </summary>
        public string NormalizeMicrolif(ref string sSource)
        {
            return NormalizeLoose(sSource, "_|", true);
        }

        #endregion

        #region sorting

        /// <summary>
        /// Builds a key for comparing text. "{dollar}" is reduced to "$", which then becomes a
        /// space, so the letters of the mnemonic never enter the key. Diacritics are dropped
        /// through FormD. Letters and digits are lowercased, and periods are kept for call numbers.
        /// Other characters become spaces and runs of spaces collapse. Example: "Émile: a life!"
        /// becomes "emile a life".
        /// </summary>
        private static string SortText(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in (s ?? "").Replace("{dollar}", "$").Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                    continue;
                sb.Append(char.IsLetterOrDigit(c) || c == ' ' || c == '.' ? char.ToLowerInvariant(c) : ' ');
            }
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Compares with digit runs taken as numbers, so "QA76.9" sorts before "QA123".
        /// </summary>
        private static int NaturalCompare(string a, string b)
        {
            int i = 0, j = 0;
            while (i < a.Length && j < b.Length)
            {
                if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
                {
                    int si = i, sj = j;
                    while (i < a.Length && char.IsDigit(a[i]))
                        i++;
                    while (j < b.Length && char.IsDigit(b[j]))
                        j++;
                    // Leading zeros are trimmed. A longer digit run is the larger number, and runs
                    // of equal length compare ordinally, so runs of any length compare without
                    // overflow. Example: for "QA76.9" and "QA123", the run "76" is shorter than
                    // "123", so the result is -1.
                    string na = a.Substring(si, i - si).TrimStart('0');
                    string nb = b.Substring(sj, j - sj).TrimStart('0');
                    int c = na.Length != nb.Length ? na.Length.CompareTo(nb.Length) : string.CompareOrdinal(na, nb);
                    if (c != 0)
                        return c;
                }
                else
                {
                    // Characters that are not both digits compare by UTF-16 code unit.
                    int c = a[i].CompareTo(b[j]);
                    if (c != 0)
                        return c;
                    i++;
                    j++;
                }
            }
            // When one string runs out, the one with less left over sorts first, so "qa" comes
            // before "qa1". "qa007" and "qa7" compare as equal.
            return (a.Length - i).CompareTo(b.Length - j);
        }

        /// <summary>
        /// The value of a key such as "245$a", "1xx$a" or "001" in a record, or null.
        /// </summary>
        private static string KeyValue(List<string> lRec, string sSpec, bool bNonFiling)
        {
            sSpec = (sSpec ?? "").Trim();
            int iDollar = sSpec.IndexOf('$');
            string sTag = iDollar > -1 ? sSpec.Substring(0, iDollar) : sSpec;
            string sCodes = iDollar > -1 ? sSpec.Substring(iDollar + 1) : "";
            foreach (string sLine in lRec)
            {
                // Only the first line whose tag matches is used.
                if (!TagMatch(Tag(sLine), sTag))
                    continue;
                Field f = ParseField(sLine);
                // A control field returns its whole data, whatever codes were named.
                if (f.Control)
                    return f.Data;
                StringBuilder sb = new StringBuilder();
                foreach (string s in f.Subs)
                {
                    // Each matching subfield value is followed by a space, so the result keeps a
                    // trailing space. A field with no matching subfield returns "" rather than
                    // null.
                    if (CodeMatch(Code(s), sCodes))
                        sb.Append(Value(s)).Append(' ');
                }
                string sValue = sb.ToString();
                if (bNonFiling && f.Tag == "245" && f.Ind.Length == 2 && char.IsDigit(f.Ind[1]))
                    sValue = sValue.Substring(Math.Min(sValue.Length, f.Ind[1] - '0'));
                return sValue;
            }
            return null;
        }

        private string SortRecords(string sSource, Func<List<string>, string> fnKey, bool bDescending)
        {
            if (!File.Exists(sSource))
                return "";
            List<KeyValuePair<string, List<string>>> lRecs = new List<KeyValuePair<string, List<string>>>();
            // Every record is held in memory along with its key.
            foreach (List<string> lRec in ReadRecords(sSource))
                lRecs.Add(new KeyValuePair<string, List<string>>(fnKey(lRec), lRec));
            int iSign = bDescending ? -1 : 1;
            MergeSort(lRecs, (x, y) =>
            {
                if (x.Key == null || y.Key == null)
                    return x.Key == null ? (y.Key == null ? 0 : 1) : -1;
                return iSign * NaturalCompare(x.Key, y.Key);
            });
            string sDest = NewFile(sSource);
            using (StreamWriter sw = new StreamWriter(sDest, false, WriteEncoding(pEncoding)))
            {
                foreach (KeyValuePair<string, List<string>> kv in lRecs)
                    WriteRecord(sw, kv.Value);
            }
            return sDest;
        }

        private static void MergeSort<T>(List<T> lItems, Comparison<T> fnCompare)
        {
            // List.Sort is not stable; records and fields with equal keys keep their order here.
            T[] aItems = lItems.ToArray();
            int[] aIndex = new int[aItems.Length];
            for (int i = 0; i < aIndex.Length; i++)
                aIndex[i] = i;
            // Sorting indexes instead of items lets ties fall back to the original positions. The
            // items are then copied back into lItems in the new order.
            Array.Sort(aIndex, (x, y) =>
            {
                int c = fnCompare(aItems[x], aItems[y]);
                return c != 0 ? c : x.CompareTo(y);
            });
            for (int i = 0; i < aIndex.Length; i++)
                lItems[i] = aItems[aIndex[i]];
        }

        /// <summary>
        /// Sorts records by the title key (" 245$a"); bNonFiling skips the non-filing characters
        /// that 245 indicator 2 gives; bDescending reverses. Returns the new file.
        /// </summary>
        public string SortByTitle(ref string sSource, string sTitleTag, bool bNonFiling, bool bDescending)
        {
            // The key is null when the record lacks the field, which sends the record to the end.
            return SortRecords(sSource, r => { string s = KeyValue(r, sTitleTag, bNonFiling); return s == null ? null : SortText(s); }, bDescending);
        }

        public string SortByControlNumber(ref string sSource, string sControlTag)
        {
            // Control numbers are only trimmed and lowercased, not passed through SortText, so
            // their punctuation counts in the order.
            return SortRecords(sSource, r => { string s = KeyValue(r, sControlTag, false); return s == null ? null : s.Trim().ToLowerInvariant(); }, false);
        }

        public string SortByCall(ref string sSource, string sCallTag)
        {
            return SortRecords(sSource, r => { string s = KeyValue(r, sCallTag, false); return s == null ? null : SortText(s); }, false);
        }

        public string SortByAuthor(ref string sSource, string sAuthorTag, string sTitleTag)
        {
            return SortRecords(sSource, r =>
            {
                string sAuthor = KeyValue(r, sAuthorTag, false);
                if (sAuthor == null)
                    return null;
                return SortText(sAuthor) + "\u0001" + SortText(KeyValue(r, sTitleTag, true) ?? "");
            }, false);
        }

        private static string FieldSortKey(string sLine, bool b880Linked)
        {
            string sTag = Tag(sLine).ToUpper();
            // Lines without a tag get "~~~", which files after every digit tag.
            if (sTag.Length == 0)
                return "~~~";
            if (sTag == "LDR")
                return "000";
            if (sTag == "880" && b880Linked)
            {
                // An 880 whose $6 begins "245" gets the key "245~". This files after the 245, and
                // before the 246 because "~" sorts above every digit. An 880 without such a $6
                // keeps "880".
                Match m = Regex.Match(sLine, @"\$6([0-9]{3})");
                if (m.Success)
                    return m.Groups[1].Value + "~";
            }
            return sTag;
        }

        /// <summary>
        /// Sorts by tag the fields fnMovable picks, in the places they hold; the others stay.
        /// </summary>
        private string SortFieldsIn(string sSource, Predicate<string> fnMovable, bool bLinked)
        {
            return ProcessRecords(sSource, (lRec, iRec) =>
            {
                // The positions of the movable lines are recorded. The sorted lines are written
                // back into those same positions, so lines that cannot move keep their index, for
                // example an excluded 500 between two movable fields.
                List<int> lSlots = new List<int>();
                List<string> lMovable = new List<string>();
                for (int i = 0; i < lRec.Count; i++)
                {
                    if (!fnMovable(Tag(lRec[i])))
                        continue;
                    lSlots.Add(i);
                    lMovable.Add(lRec[i]);
                }
                // The sort is stable, so fields with the same key keep their relative order.
                MergeSort(lMovable, (a, b) => string.CompareOrdinal(FieldSortKey(a, bLinked), FieldSortKey(b, bLinked)));
                for (int i = 0; i < lSlots.Count; i++)
                    lRec[lSlots[i]] = lMovable[i];
                return lRec;
            });
        }

        /// <summary>
        /// Sorts the fields of every record by tag, the leader first; bSort false sorts only the
        /// leader and 0xx fields. With both 880 options on, an 880 files after the field its $6
        /// links to. Returns the new file.
        /// </summary>
        public string SortFields(ref string sSource, bool b880Order, bool b880InUse, bool bSort)
        {
            // With bSort false only the leader and the 0xx fields move, and only among their own
            // positions. 880 linking applies only when both 880 flags are set.
            return SortFieldsIn(sSource, sTag => bSort || sTag.ToUpper() == "LDR" || sTag.StartsWith("0"), b880Order && b880InUse);
        }

        /// <summary>
        /// Sorts fields by tag, except the tags in sFields (e.g. "500", "LDR"), which stay where
        /// they are. Returns the new file.
        /// </summary>
        public string SortCustomFields(ref string sSource, ref string[] sFields)
        {
            string[] aExclude = sFields ?? new string[0];
            // Exclusions match through TagMatch, and 880 linking follows g880SpecialRules rather
            // than a parameter.
            return SortFieldsIn(sSource, sTag => !Array.Exists(aExclude, p => TagMatch(sTag, p)), g880SpecialRules);
        }

        #endregion
    }
}
