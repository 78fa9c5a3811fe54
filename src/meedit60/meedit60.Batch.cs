/*
 * Applies batch edits to MARC-style mnemonic text, where each field is one line such as "=245
 * 10$aTitle" and a backslash stands for a blank. Each public method reads its options once, sets
 * bLogOn so that Log calls made later follow the caller's flag, and then passes a per-record
 * lambda to ProcessRecords or EditFields, which rebuild the text from the edited lists of field
 * lines. A field is split with ParseField into tag, indicators, data and subfields, changed, and
 * written back through BuildField or plain concatenation; SetLine both replaces the line and logs
 * it. Counts are gathered in captured locals and copied to the ref lCount only after processing
 * ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    public partial class meedit60
    {
        #region add and delete

        /// <summary>
        /// Shorthand for the full overload: no record condition, logging on; the edited text is
        /// returned and the number of records changed goes to lCount.
        /// </summary>
        public string AddField(ref string sSource, ref string sField, int lOption, ref int lCount)
        {
            return AddField(ref sSource, ref sField, lOption, "", ref lCount, true);
        }

        /// <summary>
        /// Adds sField ("=500  \\$adata") to each record. lOption: 100 before fields of the same
        /// tag, 101 only where the tag is absent, 105 at the end of the record, 106 only where the
        /// record holds sControl, 108 only where an identical field is absent, otherwise after the
        /// fields of the same or a lower tag. A non-empty sControl ("text" or "/regex/") is a
        /// condition on the record.
        /// </summary>
        public string AddField(ref string sSource, ref string sField, int lOption, string sControl, ref int lCount, bool bLog)
        {
            // Log reads this instance flag, so it must be set before any record is processed.
            bLogOn = bLog;
            // Leading and trailing line breaks are trimmed so the added field stays one line
            // inside the record.
            string sLine = Norm((sField ?? "").Trim('\r', '\n'));
            // Accepts a field typed without its marker: "500  \\$aX" becomes "=500  \\$aX".
            if (!sLine.StartsWith("="))
                sLine = "=" + sLine;
            // Upper-cased so that option 101 matches the record's tags without regard to case.
            string sTag = Tag(sLine).ToUpper();
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // A record that fails the sControl condition is returned as it is and is not
                // counted.
                if (!ConditionMatch(string.Join("\n", lRec), sControl))
                    return lRec;
                // Option 101 leaves alone any record that already has a field with this tag.
                if (lOption == 101 && lRec.Exists(l => Tag(l).ToUpper() == sTag))
                    return lRec;
                // Option 108 compares whole lines with trailing space ignored and case folded, so
                // "=500  \\$aNote " counts as present when "=500  \\$anote" is being added.
                if (lOption == 108 && lRec.Exists(l => string.Equals(l.TrimEnd(), sLine.TrimEnd(), StringComparison.OrdinalIgnoreCase)))
                    return lRec;
                // Option 105 appends at the end. All other options go through InsertInOrder, and
                // its last argument is true only for 100, which puts the field before the existing
                // fields of the same tag.
                if (lOption == 105)
                    lRec.Add(sLine);
                else
                    InsertInOrder(lRec, sLine, lOption == 100);
                // Counts records, not fields: a record gets at most one added field per call.
                iCount++;
                Log(iRec, "", sLine, "Field added");
                return lRec;
            });
            // A lambda cannot capture a ref parameter, so the count is gathered in a local and
            // copied out at the end.
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Builds the key that decides whether two fields are duplicates. It lower-cases the text,
        /// collapses runs of whitespace and trims trailing spaces and punctuation, so "Smith,
        /// John." and "smith, john" both give "smith, john". Leading whitespace is left in place.
        /// </summary>
        private static string DedupKey(string sData)
        {
            return Regex.Replace(sData.ToLowerInvariant(), @"\s+", " ").TrimEnd(' ', '.', ',', ';', ':', '/');
        }

        /// <summary>
        /// Deletes fields with tag sField whose data matches sFind (all of them when sFind is
        /// empty). sFind may end in "{me_dedup_option}keep". bDedup removes repeated fields of the
        /// tag, keeping the first, or the one that matches "keep"; bDedupKeep removes the fields that
        /// do not match sFind. bPosition takes sFind as the 1-based positions ("2", "1,3") of the
        /// tag's fields in each record; bInvalid deletes only fields holding invalid characters.
        /// </summary>
        public string DeleteField(ref string sSource, ref string sField, ref string sFind, int lOption, bool bDedup, bool bDedupKeep, ref int lCount, bool bLog, bool bPosition = false, bool bInvalid = false)
        {
            bLogOn = bLog;
            string sTag = CleanTag(sField);
            string sData = sFind ?? "";
            string sKeep = "";
            // Splits off the keep pattern: "abc{me_dedup_option}LC" leaves "abc" as the find text
            // and "LC" as sKeep.
            int iMark = sData.IndexOf("{me_dedup_option}");
            if (iMark > -1)
            {
                sKeep = sData.Substring(iMark + "{me_dedup_option}".Length);
                sData = sData.Substring(0, iMark);
            }
            // An empty find text gives a null regex, and each mode below treats null as "every
            // field of the tag".
            Regex rx = sData.Length > 0 ? BuildRegex(Norm(sData), lOption) : null;
            Regex rxKeep = sKeep.Length > 0 ? BuildRegex(Norm(sKeep), lOption) : null;
            // Built in every mode but read only when bPosition is set. "1, 3" becomes ["1","3"],
            // and the entries are compared as strings with the running ordinal, so "01" matches no
            // field.
            List<string> lPositions = new List<string>(sData.Replace(" ", "").Split(','));
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // Holds, per record, the dedup key and the index of the field currently kept for
                // that key.
                Dictionary<string, int> dKeep = new Dictionary<string, int>();
                // Decisions are made in a first pass and applied in a second, so the indexes held
                // in dKeep stay valid and an earlier field can still be marked after later ones
                // are seen.
                bool[] bDelete = new bool[lRec.Count];
                int iPosition = 0;
                for (int i = 0; i < lRec.Count; i++)
                {
                    if (!TagMatch(Tag(lRec[i]), sTag))
                        continue;
                    string sFieldData = ParseField(lRec[i]).Data;
                    // Ordinal among this tag's fields only, starting at 1, whatever other fields
                    // lie between them.
                    iPosition++;
                    if (bPosition)
                    {
                        bDelete[i] = lPositions.Contains(iPosition.ToString());
                    }
                    else if (bInvalid)
                    {
                        // Deleted only when the field matches the find text (or no find was given)
                        // and removing invalid characters would change its data.
                        bDelete[i] = (rx == null || rx.IsMatch(sFieldData)) && StripInvalid(sFieldData) != sFieldData;
                    }
                    else if (bDedup)
                    {
                        // In dedup mode, fields that do not match the find text are neither kept
                        // nor deleted, and they do not count as duplicates.
                        if (rx != null && !rx.IsMatch(sFieldData))
                            continue;
                        string sKey = DedupKey(sFieldData);
                        if (!dKeep.ContainsKey(sKey))
                        {
                            // The first field with a given key is the one kept by default.
                            dKeep[sKey] = i;
                        }
                        else if (rxKeep != null && !rxKeep.IsMatch(ParseField(lRec[dKeep[sKey]]).Data) && rxKeep.IsMatch(sFieldData))
                        {
                            // A later duplicate that matches the keep pattern replaces an earlier
                            // kept one that does not: the earlier field is marked for deletion and
                            // this one becomes the keeper. With keys equal for fields 2 and 5,
                            // where only 5 matches "keep", field 2 is deleted.
                            bDelete[dKeep[sKey]] = true;
                            dKeep[sKey] = i;
                        }
                        else
                        {
                            // Any other repeat of a key already seen is deleted.
                            bDelete[i] = true;
                        }
                    }
                    else if (bDedupKeep)
                    {
                        // Deletes the tag's fields that do not match; with an empty find text
                        // nothing is deleted.
                        bDelete[i] = rx != null && !rx.IsMatch(sFieldData);
                    }
                    else
                    {
                        // Plain delete: with an empty find text every field of the tag goes.
                        bDelete[i] = rx == null || rx.IsMatch(sFieldData);
                    }
                }
                // Second pass: the marked lines are dropped and logged one by one, so lCount
                // counts deleted fields.
                List<string> lOut = new List<string>();
                for (int i = 0; i < lRec.Count; i++)
                {
                    if (bDelete[i])
                    {
                        iCount++;
                        Log(iRec, lRec[i], "", "Field deleted");
                    }
                    else
                    {
                        lOut.Add(lRec[i]);
                    }
                }
                return lOut;
            });
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Deletes by a list file: a line holding a whole field ("=650  \\0$aX") deletes that exact
        /// field; any other line is data that a field of tag sField must match to be deleted.
        /// </summary>
        public string DeleteFieldBatch(ref string sSource, ref string sField, ref string sBatchFile, int lOption, ref int lCount)
        {
            // This method always logs; it has no flag for logging.
            bLogOn = true;
            string sTag = CleanTag(sField);
            // Whole-field lines are looked up case-insensitively and need an exact match after
            // trimming.
            HashSet<string> hLines = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<Regex> lData = new List<Regex>();
            // When the list file is missing both lists stay empty, nothing is deleted and lCount
            // becomes 0.
            if (File.Exists(sBatchFile))
            {
                foreach (string sLine in File.ReadAllLines(sBatchFile, pEncoding))
                {
                    string s = Norm(sLine.Trim());
                    if (s.Length == 0)
                        continue;
                    // A line counts as a whole field when it starts with "=", its tag has three
                    // characters and it is longer than "=650". A bare "=650" is therefore taken as
                    // a data pattern.
                    if (s.StartsWith("=") && Tag(s).Length == 3 && s.Length > 4)
                        hLines.Add(s);
                    else
                        lData.Add(BuildRegex(s, lOption));
                }
            }
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                List<string> lOut = new List<string>();
                foreach (string sLine in lRec)
                {
                    // A whole-field line deletes a matching field whatever its tag; only the
                    // record line is trimmed at this point.
                    bool bDel = hLines.Contains(sLine.Trim());
                    if (!bDel && TagMatch(Tag(sLine), sTag))
                    {
                        string sData = ParseField(sLine).Data;
                        // Data patterns apply only to fields whose tag matches sField; any single
                        // pattern is enough.
                        bDel = lData.Exists(r => r.IsMatch(sData));
                    }
                    if (bDel)
                    {
                        iCount++;
                        Log(iRec, sLine, "", "Field deleted");
                    }
                    else
                    {
                        lOut.Add(sLine);
                    }
                }
                return lOut;
            });
            lCount = iCount;
            return sResult;
        }

        #endregion

        #region field edits

        /// <summary>
        /// Parses a position as "6", "6-7" (inclusive) or "6:2" (start and length); zero based.
        /// </summary>
        private static bool ParsePosition(string sPos, int iDefaultLength, out int iStart, out int iLength)
        {
            // The defaults apply when no length is given: "6" with a default of 3 gives start 6
            // and length 3. A default below 1 is raised to 1.
            iStart = 0;
            iLength = Math.Max(1, iDefaultLength);
            sPos = (sPos ?? "").Trim();
            // An empty position returns false, and callers then treat the edit as having no
            // position.
            if (sPos.Length == 0)
                return false;
            // Splits once on the first ':' or '-', so "6-7" gives ["6","7"] and "6:2" gives
            // ["6","2"].
            string[] parts = sPos.Split(new char[] { ':', '-' }, 2);
            if (!int.TryParse(parts[0].Trim(), out iStart) || iStart < 0)
                return false;
            // "6-7" gives length 7 - 6 + 1 = 2 and "6:2" gives length 2. A second part that is not
            // a number, as in "6-", keeps the default length.
            if (parts.Length > 1 && int.TryParse(parts[1].Trim(), out int iOther))
                iLength = sPos.IndexOf(':') > -1 ? iOther : iOther - iStart + 1;
            // A reversed range such as "7-6" gives length 0 and fails.
            return iLength > 0;
        }

        private static string Blanks(string s)
        {
            // Lets a user type blanks as spaces: "a b" becomes "a\\b".
            return (s ?? "").Replace(' ', '\\');
        }

        private static string SetSegment(string sData, int iStart, int iLength, string sValue)
        {
            // Pads with blanks so a position past the end of the data can still be written.
            sData = sData.PadRight(iStart + iLength, '\\');
            // The value is padded or cut to exactly iLength, so later positions never shift.
            // SetSegment("abc", 5, 2, "x") returns "abc", two backslashes, "x" and one more
            // backslash.
            return sData.Substring(0, iStart) + sValue.PadRight(iLength, '\\').Substring(0, iLength) + sData.Substring(iStart + iLength);
        }

        /// <summary>
        /// Find and replace in the data of fields with tag sField. lOption: 0 match case, 1 ignore
        /// case, 2 regular expression. sField "008|7:4" limits a control field to a range.
        /// </summary>
        public string Edit_Field(ref string sSource, ref string sField, ref string sFind, ref string sReplace, int lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            // "008|7:4" splits into the tag "008" and the position "7:4"; with no "|" the position
            // is empty.
            string[] parts = (sField ?? "").Split('|');
            string sTag = CleanTag(parts[0]);
            string sPos = Col(parts, 1);
            string sFindText = Norm(sFind ?? "");
            string sRepl = Norm(sReplace ?? "");
            // Maps the public option onto TextCompare: 2 regex, 0 case-sensitive literal, anything
            // else case-insensitive.
            int iMode = lOption == 2 ? (int)TextCompare.Regex : (lOption == 0 ? (int)TextCompare.CaseSensitive_Literal : (int)TextCompare.CaseInsesitive);
            Regex rx = sFindText.Length > 0 ? BuildRegex(sFindText, iMode) : null;
            bool bRegex = lOption == 2;
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                int iHits = 0;
                string sNew;
                // A position applies only to control fields. Its default length is the
                // replacement's length, so "008|7" with replacement "abcd" covers positions 7 to
                // 10.
                if (f.Control && ParsePosition(sPos, sRepl.Length, out int iStart, out int iLength))
                {
                    // The segment is read from padded data so a range beyond the end reads as
                    // blanks.
                    string sSeg = f.Data.PadRight(iStart + iLength, '\\').Substring(iStart, iLength);
                    // With no find text the segment is overwritten by the replacement, with spaces
                    // turned into blanks.
                    string sNewSeg = rx == null ? Blanks(sRepl) : ReplaceText(sSeg, rx, sRepl, bRegex, ref iHits);
                    sNew = SetSegment(f.Data, iStart, iLength, sNewSeg);
                }
                else
                {
                    // Data fields, and control fields without a valid position, are searched as a
                    // whole; with no find text they stay unchanged.
                    sNew = rx == null ? f.Data : ReplaceText(f.Data, rx, sRepl, bRegex, ref iHits);
                }
                // An unchanged field returns 0, so it is neither rewritten, logged nor counted.
                if (sNew == f.Data)
                    return 0;
                return SetLine(lRec, i, "=" + f.Tag + "  " + sNew, iRec, "Field edited");
            });
        }

        private static bool IndMatch(string sInd, string sPattern)
        {
            // An empty or blank pattern accepts any indicators.
            sPattern = sPattern ?? "";
            if (sPattern.Trim().Length == 0)
                return true;
            // A short indicator string is padded with blanks and a short pattern with '*', so the
            // pattern "1" means "1*".
            sInd = sInd.PadRight(2, '\\');
            sPattern = sPattern.PadRight(2, '*');
            for (int i = 0; i < 2; i++)
            {
                // In a pattern, space, '_' and '#' all mean blank, and '*' and '?' accept
                // anything. "#0" matches "\0" but not "10".
                char p = sPattern[i] == ' ' || sPattern[i] == '_' || sPattern[i] == '#' ? '\\' : sPattern[i];
                char c = sInd[i] == ' ' ? '\\' : sInd[i];
                if (p != '*' && p != '?' && p != c)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds new indicators from a pattern: "*" or "?" keeps the current character, and blank
        /// aliases write a backslash. NewInd("10", "*4") gives "14", and an empty pattern keeps
        /// both.
        /// </summary>
        private static string NewInd(string sInd, string sPattern)
        {
            sInd = sInd.PadRight(2, '\\');
            sPattern = (sPattern ?? "").PadRight(2, '*');
            char[] c = sInd.ToCharArray();
            for (int i = 0; i < 2; i++)
            {
                char p = sPattern[i];
                if (p == '*' || p == '?')
                    continue;
                c[i] = (p == ' ' || p == '_' || p == '#') ? '\\' : p;
            }
            return new string(c);
        }

        /// <summary>
        /// sIndicator: "=tag", current indicators ("" or "*" for any position), text the field
        /// must hold ("/regex/" allowed), new indicators ("*" keeps a position).
        /// </summary>
        public string Change_Indicators(ref string sSource, ref string[] sIndicator, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            // sIndicator holds, in order, the tag, the current-indicator pattern, the condition
            // text and the new-indicator pattern. Missing entries come back from Col as empty
            // text, and an empty pattern accepts or keeps everything.
            string sTag = CleanTag(sIndicator[0]);
            string sOld = Col(sIndicator, 1);
            string sCond = Norm(Col(sIndicator, 2));
            string sNewInd = Col(sIndicator, 3);
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                // Control fields have no indicators and are skipped, as are fields whose
                // indicators or data fail the pattern or condition.
                if (f.Control || !IndMatch(f.Ind, sOld) || !ConditionMatch(f.Data, sCond))
                    return 0;
                string sInd = NewInd(f.Ind, sNewInd);
                // Only real changes are counted and logged.
                if (sInd == f.Ind)
                    return 0;
                f.Ind = sInd;
                return SetLine(lRec, i, BuildField(f), iRec, "Indicators changed");
            });
        }

        /// <summary>
        /// sOption: "=LDR" or "=00x", position ("6", "6-7", "6:2"; empty for the whole field), text
        /// that must be there (empty: any), new text. Blanks may be typed as spaces.
        /// </summary>
        public string Edit_ControlField(ref string sSource, ref string[] sOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            string sTag = CleanTag(sOption[0]);
            string sPos = Col(sOption, 1);
            // Spaces typed in the find or replace text become blanks, matching how control data is
            // stored.
            string sFindText = Blanks(Norm(Col(sOption, 2)));
            string sRepl = Blanks(Norm(Col(sOption, 3)));
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                string sNew = f.Data;
                // The default length is the longer of find and replace: position "6", find "a" and
                // replace "bc" cover positions 6 and 7.
                if (ParsePosition(sPos, Math.Max(sFindText.Length, sRepl.Length), out int iStart, out int iLength))
                {
                    string sSeg = f.Data.PadRight(iStart + iLength, '\\').Substring(iStart, iLength);
                    // The find text needs to match only the start of the segment, and an empty
                    // find always writes the replacement.
                    if (sFindText.Length == 0 || sSeg.StartsWith(sFindText))
                        sNew = SetSegment(f.Data, iStart, iLength, sRepl);
                }
                else if (sFindText.Length > 0)
                {
                    // With no position, every occurrence in the whole data is replaced, matching
                    // case exactly.
                    sNew = f.Data.Replace(sFindText, sRepl);
                }
                if (sNew == f.Data)
                    return 0;
                return SetLine(lRec, i, "=" + f.Tag + "  " + sNew, iRec, "Control field edited");
            });
        }

        #endregion

        #region subfields

        /// <summary>
        /// The text a subfield comparison sees: the subfield with its code for RegexComparison
        /// and vbTextCompare, the data alone otherwise.
        /// </summary>
        private static bool CodeInScope(int lCompare)
        {
            // Shared by the subfield edits below to decide whether a find regex sees the code
            // letter as well as the data.
            return lCompare == (int)TextCompare.RegexComparison || lCompare == (int)TextCompare.vbTextCompare;
        }

        /// <summary>
        /// Reads the subfield options the subfield edits share: sOption "=tag", subfield code(s),
        /// find text; lOption[1] a TextCompare value. Returns the find text's regex (null: none).
        /// </summary>
        private Regex SubfieldOptions(string[] sOption, int[] lOption, out string sTag, out string sCodes, out int iCompare)
        {
            sTag = CleanTag(sOption[0]);
            // Dollar signs are dropped, so "$a$b" becomes the code list "ab".
            sCodes = Col(sOption, 1).Replace("$", "").Trim();
            string sFindText = Norm(Col(sOption, 2));
            // Without a second option the comparison is case-insensitive.
            iCompare = lOption.Length > 1 ? lOption[1] : (int)TextCompare.CaseInsesitive;
            return sFindText.Length > 0 ? BuildRegex(sFindText, iCompare) : null;
        }

        /// <summary>
        /// sOption: "=tag", subfield code(s), find, replace. lOption[0]: 0 replace within the
        /// subfield (empty find sets its data), 101 add the subfield where missing, 102 add it to
        /// every matching field; lOption[1] is a TextCompare value.
        /// </summary>
        public string Edit_Subfield(ref string sSource, ref string[] sOption, ref int[] lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            Regex rx = SubfieldOptions(sOption, lOption, out string sTag, out string sCodes, out int iCompare);
            string sRepl = Norm(Col(sOption, 3));
            // Any value other than 101 or 102, including a missing one, selects replace mode.
            int iSpecial = lOption.Length > 0 ? lOption[0] : 0;
            bool bRegex = IsRegexMode(iCompare);
            bool bScope = CodeInScope(iCompare);
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                if (f.Control)
                    return 0;
                int iHits = 0;
                if (iSpecial == 101 || iSpecial == 102)
                {
                    // Only the first code is used for adding; with no code the subfield is added
                    // as 'a'.
                    char cCode = sCodes.Length > 0 ? sCodes[0] : 'a';
                    // When adding, the find text is a condition on the field's whole data, not a
                    // text to replace.
                    if (rx != null && !rx.IsMatch(f.Data))
                        return 0;
                    // Option 101 skips fields that already hold a subfield with this code, while
                    // 102 adds one anyway.
                    if (iSpecial == 101 && f.Subs.Exists(s => Code(s) == cCode))
                        return 0;
                    // The new subfield always goes last in the field.
                    f.Subs.Add(cCode + sRepl);
                    iHits = 1;
                }
                else
                {
                    // Walks backwards so removing a subfield does not shift those still to be
                    // visited.
                    for (int j = f.Subs.Count - 1; j >= 0; j--)
                    {
                        string sSub = f.Subs[j];
                        if (!CodeMatch(Code(sSub), sCodes))
                            continue;
                        // With no find text, each matching subfield's data is set to the
                        // replacement, and a hit is counted only when the data really changes.
                        if (rx == null)
                        {
                            if (Value(sSub) != sRepl)
                            {
                                f.Subs[j] = Code(sSub) + sRepl;
                                iHits++;
                            }
                            continue;
                        }
                        int iBefore = iHits;
                        // In the modes that show the code, the match runs on the code letter plus
                        // the data, so a pattern such as "^a" can see the code; otherwise only the
                        // data is searched and the code is kept.
                        string sNew = bScope ? ReplaceText(sSub, rx, sRepl, bRegex, ref iHits) : Code(sSub) + ReplaceText(Value(sSub), rx, sRepl, bRegex, ref iHits);
                        // A subfield counts as changed only when a hit was recorded and the text
                        // actually differs.
                        if (iHits == iBefore || sNew == sSub)
                            continue;
                        // A replacement that removes everything, code included, deletes the
                        // subfield.
                        if (sNew.Length == 0)
                            f.Subs.RemoveAt(j);
                        else
                            f.Subs[j] = sNew;
                    }
                }
                if (iHits == 0)
                    return 0;
                return SetLine(lRec, i, BuildField(f), iRec, "Subfield edited");
            });
        }

        /// <summary>
        /// lOption[0] 103 moves data. In a data field the subfields with the given code (holding
        /// the find text, if any) move to the position in sOption[3]: a 1-based number, a subfield
        /// code to follow, or empty for the end. In a control field the characters at sOption[1]
        /// move to the position in sOption[3].
        /// </summary>
        public string Advanced_Edit(ref string sSource, ref string[] sOption, ref int[] lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            Regex rx = SubfieldOptions(sOption, lOption, out string sTag, out string sCodes, out int iCompare);
            // The destination may be a 1-based number, a subfield code such as "$b", or empty.
            string sTarget = Col(sOption, 3).Trim();
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                if (f.Control)
                {
                    // For a control field the code option holds a position and the target must be
                    // a number, otherwise the field is left alone.
                    if (!ParsePosition(sCodes, 1, out int iStart, out int iLength) || !int.TryParse(sTarget, out int iDest))
                        return 0;
                    string sData = f.Data.PadRight(iStart + iLength, '\\');
                    string sSeg = sData.Substring(iStart, iLength);
                    if (rx != null && !rx.IsMatch(sSeg))
                        return 0;
                    // The segment is cut out first, so the destination counts within the shortened
                    // data. For "abcdef" with position "1:2" and target 3, "bc" is removed to give
                    // "adef" and inserted at 3 to give "adebcf".
                    f.Data = sData.Remove(iStart, iLength).PadRight(iDest, '\\').Insert(iDest, sSeg);
                }
                else
                {
                    // The subfields to move are chosen by code and, when a find text is given, by
                    // the find regex on either the whole subfield or its data.
                    List<string> lMove = f.Subs.FindAll(s => CodeMatch(Code(s), sCodes) && (rx == null || rx.IsMatch(CodeInScope(iCompare) ? s : Value(s))));
                    if (lMove.Count == 0)
                        return 0;
                    // All chosen subfields are lifted out before the destination index is worked
                    // out against the remaining ones.
                    f.Subs.RemoveAll(s => lMove.Contains(s));
                    // By default the moved subfields go to the end.
                    int iPos = f.Subs.Count;
                    // A number is 1-based and clamped: "1" puts them first, and "99" puts them
                    // last when fewer subfields remain.
                    if (int.TryParse(sTarget, out int iNum))
                        iPos = Math.Max(0, Math.Min(f.Subs.Count, iNum - 1));
                    else if (sTarget.Length > 0)
                    {
                        // A code target places them after the first remaining subfield with that
                        // code; when that code is absent they go to the end.
                        int iAfter = f.Subs.FindIndex(s => Code(s) == sTarget.Replace("$", "")[0]);
                        if (iAfter > -1)
                            iPos = iAfter + 1;
                    }
                    f.Subs.InsertRange(iPos, lMove);
                }
                return SetLine(lRec, i, BuildField(f), iRec, "Data moved");
            });
        }

        /// <summary>
        /// sOption: "=tag", subfield code(s) (a position for a control field), find text.
        /// lOption[0] 107, lOption[1] TextCompare, lOption[2] 1 removes repeated subfields.
        /// Matching subfields are removed (all with the code when find is empty); a field left
        /// without subfields is removed. In a control field the position is blanked.
        /// </summary>
        public string Remove_Subfield(ref string sSource, ref string[] sOption, ref int[] lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            Regex rx = SubfieldOptions(sOption, lOption, out string sTag, out string sCodes, out int iCompare);
            // lOption[2] equal to 1 switches from removing every match to removing only repeats.
            bool bDedup = lOption.Length > 2 && lOption[2] == 1;
            bool bScope = CodeInScope(iCompare);
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // Walks the record backwards because an emptied field is removed from lRec inside
                // the loop.
                for (int i = lRec.Count - 1; i >= 0; i--)
                {
                    if (!TagMatch(Tag(lRec[i]), sTag))
                        continue;
                    Field f = ParseField(lRec[i]);
                    if (f.Control)
                    {
                        // For a control field the code option is read as a position.
                        if (!ParsePosition(sCodes, 1, out int iStart, out int iLength))
                            continue;
                        string sSeg = f.Data.PadRight(iStart + iLength, '\\').Substring(iStart, iLength);
                        if (rx != null && !rx.IsMatch(sSeg))
                            continue;
                        // Writing an empty value fills the whole range with blanks, so control
                        // data keeps its length.
                        f.Data = SetSegment(f.Data, iStart, iLength, "");
                        iCount += SetLine(lRec, i, BuildField(f), iRec, "Position cleared");
                        continue;
                    }
                    // Each field has its own seen-set, so a repeat counts only within one field.
                    HashSet<string> hSeen = new HashSet<string>();
                    int iRemoved = f.Subs.RemoveAll(s =>
                    {
                        if (!CodeMatch(Code(s), sCodes))
                            return false;
                        // With dedup on, the first matching subfield for each code and key is kept
                        // and later ones are removed, using the same key as DeleteField. Subfields
                        // with other codes are never touched.
                        return (rx == null || rx.IsMatch(bScope ? s : Value(s))) && (!bDedup || !hSeen.Add(Code(s) + DedupKey(Value(s))));
                    });
                    if (iRemoved == 0)
                        continue;
                    // Counts removed subfields, not fields.
                    iCount += iRemoved;
                    // A field left with nothing but blank subfields is deleted outright instead of
                    // being rewritten.
                    if (f.Subs.Exists(s => Value(s).Trim().Length > 0))
                        SetLine(lRec, i, BuildField(f), iRec, "Subfield removed");
                    else
                    {
                        Log(iRec, lRec[i], "", "Subfield removed; empty field deleted");
                        lRec.RemoveAt(i);
                    }
                }
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        private static bool IsInvalidChar(string s, int i)
        {
            // A surrogate half is valid only when paired with its neighbour, so a proper pair
            // survives and a lone half is invalid.
            char c = s[i];
            if (char.IsHighSurrogate(c))
                return i + 1 >= s.Length || !char.IsLowSurrogate(s[i + 1]);
            if (char.IsLowSurrogate(c))
                return i == 0 || !char.IsHighSurrogate(s[i - 1]);
            // U+FFFD, U+FFFE, U+FFFF and control characters are invalid, tab excepted; line breaks
            // count as control characters.
            return c == '\uFFFD' || c == '\uFFFE' || c == '\uFFFF' || (char.IsControl(c) && c != '\t');
        }

        /// <summary>
        /// Keeps every valid character in order. Both halves of a surrogate pair are tested against
        /// each other and kept together.
        /// </summary>
        private static string StripInvalid(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                if (!IsInvalidChar(s, i))
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes the find text from the data of subfields with the given code(s); lOption[0]
        /// 109 removes invalid characters (control characters, U+FFFD, broken surrogates) instead.
        /// </summary>
        public string Remove_Subfield_Text(ref string sSource, ref string[] sOption, ref int[] lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            Regex rx = SubfieldOptions(sOption, lOption, out string sTag, out string sCodes, out int iCompare);
            // Option 109 ignores the find text and strips invalid characters from the matching
            // subfields' data.
            bool bInvalid = lOption.Length > 0 && lOption[0] == 109;
            bool bRegex = IsRegexMode(iCompare);
            bool bScope = CodeInScope(iCompare);
            return EditFields(sSource, sTag, ref lCount, (lRec, i, iRec) =>
            {
                Field f = ParseField(lRec[i]);
                if (f.Control)
                    return 0;
                int iChanged = 0;
                for (int j = 0; j < f.Subs.Count; j++)
                {
                    string sSub = f.Subs[j];
                    if (!CodeMatch(Code(sSub), sCodes))
                        continue;
                    int iHits = 0;
                    string sNew;
                    if (bInvalid)
                        sNew = sSub.Length > 0 ? sSub[0] + StripInvalid(Value(sSub)) : sSub;
                    else if (rx == null)
                        continue;
                    else if (bScope)
                    {
                        // The match sees the code letter too. When it consumes the code, so that
                        // the result is empty or starts with another character, the code is put
                        // back in front.
                        sNew = ReplaceText(sSub, rx, "", bRegex, ref iHits);
                        if (sNew.Length == 0 || sNew[0] != Code(sSub))
                            sNew = Code(sSub) + sNew;
                    }
                    else
                        sNew = Code(sSub) + ReplaceText(Value(sSub), rx, "", bRegex, ref iHits);
                    // Only subfields whose text changed are written back.
                    if (sNew != sSub)
                    {
                        f.Subs[j] = sNew;
                        iChanged++;
                    }
                }
                // Returns the number of changed subfields as this field's count.
                if (iChanged > 0)
                    SetLine(lRec, i, BuildField(f), iRec, "Subfield text removed");
                return iChanged;
            });
        }

        #endregion

        #region swap and copy

        private static bool TextMatch(string sData, string sFind, bool bRegex)
        {
            // An empty find matches every field.
            if (string.IsNullOrEmpty(sFind))
                return true;
            // A regex match uses default options and so is case-sensitive; a literal match is a
            // case-insensitive substring test.
            return bRegex ? Regex.IsMatch(sData, sFind) : sData.IndexOf(sFind, StringComparison.OrdinalIgnoreCase) > -1;
        }

        /// <summary>
        /// Moves (or copies) subfields of one field into another. sOrigField: tag, indicators
        /// ("**" any), subfield codes (empty: all), text the field must hold, "0" every matching
        /// field or "1" the first only. sModField: target tag, indicators (empty: the source's),
        /// target codes paired by position with the source codes, text an existing target must
        /// hold, "true" when those texts are regular expressions. lOption: [0] 1 keep the source,
        /// [1] 1 add to an existing target field, [2] 1 sort the target's subfields, [3] 1 one new
        /// field per subfield.
        /// </summary>
        public string Swap_Fields(ref string sSource, ref string[] sOrigField, ref string[] sModField, ref int[] lOption, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            string sTag = CleanTag(sOrigField[0]);
            string sInd = Col(sOrigField, 1);
            string sCodes = Col(sOrigField, 2).Replace("$", "").Trim();
            string sFindText = Norm(Col(sOrigField, 3));
            // With "1", only the first source field that qualifies in each record is used.
            bool bFirstOnly = sOrigField.Length > 4 && sOrigField[4] == "1";
            string sNewTag = CleanTag(sModField[0]);
            string sNewInd = Col(sModField, 1);
            string sNewCodes = Col(sModField, 2).Replace("$", "").Trim();
            string sModFind = Norm(Col(sModField, 3));
            // The same flag decides how both the source find text and the target find text are
            // matched.
            bool bRegex = Col(sModField, 4).ToLower() == "true";
            bool bCopy = lOption.Length > 0 && lOption[0] == 1;
            bool bExisting = lOption.Length > 1 && lOption[1] == 1;
            bool bSort = lOption.Length > 2 && lOption[2] == 1;
            bool bOnePer = lOption.Length > 3 && lOption[3] == 1;
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                List<KeyValuePair<string, List<string>>> lAdd = new List<KeyValuePair<string, List<string>>>();
                for (int i = 0; i < lRec.Count; i++)
                {
                    if (!TagMatch(Tag(lRec[i]), sTag))
                        continue;
                    Field f = ParseField(lRec[i]);
                    // "**" is turned into an empty pattern, so any indicators pass; control fields
                    // are never sources.
                    if (f.Control || !IndMatch(f.Ind, sInd == "**" ? "" : sInd) || !TextMatch(f.Data, sFindText, bRegex))
                        continue;
                    // With no source codes, every subfield is taken.
                    List<string> lPicked = f.Subs.FindAll(s => sCodes.Length == 0 || CodeMatch(Code(s), sCodes));
                    if (lPicked.Count == 0)
                        continue;
                    List<string> lMapped = new List<string>();
                    foreach (string s in lPicked)
                    {
                        // Codes are paired by position: source "ab" and target "xy" map a to x and
                        // b to y. A single target code takes every subfield, and a code with no
                        // partner keeps its own letter.
                        int iIdx = sCodes.IndexOf(Code(s));
                        char cNew = Code(s);
                        if (iIdx > -1 && iIdx < sNewCodes.Length)
                            cNew = sNewCodes[iIdx];
                        else if (sNewCodes.Length == 1)
                            cNew = sNewCodes[0];
                        lMapped.Add(cNew + Value(s));
                    }
                    // New indicators are applied over the source's indicators; with none given,
                    // the source's indicators are copied.
                    string sTargetInd = sNewInd.Trim().Length > 0 ? NewInd(f.Ind, sNewInd) : f.Ind.PadRight(2, '\\');
                    // Each queued entry becomes one target field, holding either one subfield or
                    // all the subfields taken from this source.
                    if (bOnePer)
                    {
                        foreach (string s in lMapped)
                            lAdd.Add(new KeyValuePair<string, List<string>>(sTargetInd, new List<string> { s }));
                    }
                    else
                    {
                        lAdd.Add(new KeyValuePair<string, List<string>>(sTargetInd, lMapped));
                    }
                    // When moving, the source loses the subfields it gave. A field left without
                    // non-blank data is set to null rather than removed, so the loop's indexes
                    // stay valid.
                    if (!bCopy)
                    {
                        string sPrev = lRec[i];
                        f.Subs.RemoveAll(s => lPicked.Contains(s));
                        lRec[i] = f.Subs.Exists(s => Value(s).Trim().Length > 0) ? BuildField(f) : null;
                        Log(iRec, sPrev, lRec[i] ?? "", "Source field changed by swap");
                    }
                    // Stops after the first source field that qualifies.
                    if (bFirstOnly)
                        break;
                }
                // Removes the emptied source fields only after every source field has been
                // scanned.
                lRec.RemoveAll(l => l == null);
                foreach (KeyValuePair<string, List<string>> kv in lAdd)
                {
                    // The target is looked up again for each queued entry: the first non-control
                    // field with the new tag whose data holds the target find text. Several
                    // entries can therefore land in the same field.
                    int iTarget = bExisting ? lRec.FindIndex(l => TagMatch(Tag(l), sNewTag) && !IsControlTag(Tag(l)) && TextMatch(ParseField(l).Data, sModFind, bRegex)) : -1;
                    Field t;
                    if (iTarget > -1)
                    {
                        t = ParseField(lRec[iTarget]);
                        t.Subs.AddRange(kv.Value);
                    }
                    else
                    {
                        t = new Field();
                        t.Tag = sNewTag;
                        t.Control = IsControlTag(sNewTag);
                        t.Ind = kv.Key;
                        t.Subs.AddRange(kv.Value);
                        // A control-field target has no subfields, so its data is the moved values
                        // joined with spaces.
                        if (t.Control)
                            t.Data = string.Join(" ", kv.Value.ConvertAll(s => Value(s)));
                    }
                    // Sorts by code character only.
                    if (bSort)
                        t.Subs.Sort((a, b) => Code(a).CompareTo(Code(b)));
                    string sLine = BuildField(t);
                    if (iTarget > -1)
                        SetLine(lRec, iTarget, sLine, iRec, "Swapped into existing field");
                    else
                    {
                        // New target fields go in tag order, and each queued entry adds one to the
                        // count.
                        InsertInOrder(lRec, sLine, false);
                        Log(iRec, "", sLine, "Swapped into new field");
                    }
                    iCount++;
                }
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        /// <summary>
        /// Copies fields: sOption [0] "=source tag", [1] "=destination tag", [2] "true" deletes the
        /// source, [3] "true" when sFind is a regular expression, [4] with a regex, the new field's
        /// data built from the match ($1...), [5] "true:N" places the copy at field N (or beside
        /// the source when N is empty) instead of in tag order. sFind: text the source must hold.
        /// </summary>
        public string Copy_Fields(ref string sSource, ref string[] sOption, ref string sFind, ref int lCount, bool bLog)
        {
            bLogOn = bLog;
            string sSrc = CleanTag(sOption[0]);
            string sDest = CleanTag(sOption[1]);
            bool bDelete = Col(sOption, 2).ToLower() == "true";
            bool bRegex = Col(sOption, 3).ToLower() == "true";
            string sTemplate = Norm(Col(sOption, 4));
            string sMove = Col(sOption, 5);
            bool bPlace = sMove.ToLower().StartsWith("true");
            // "true:3" gives "3" and a plain "true" gives an empty place, meaning beside the
            // source.
            string sPlace = bPlace && sMove.IndexOf(':') > -1 ? sMove.Substring(sMove.IndexOf(':') + 1).Trim() : "";
            string sFindText = Norm(sFind ?? "");
            // This regex is built directly with default options and so matches case-sensitively.
            Regex rx = bRegex && sFindText.Length > 0 ? new Regex(sFindText) : null;
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                // Sources are collected first, so copies inserted during the loop are never copied
                // again, even when the source and destination tags are the same.
                List<string> lSources = lRec.FindAll(l => TagMatch(Tag(l), sSrc));
                foreach (string sLine in lSources)
                {
                    string sData = ParseField(sLine).Data;
                    string sNewData = sData;
                    if (rx != null)
                    {
                        // In regex mode a source must match. The new data is the template expanded
                        // with the match's groups, or the source data unchanged when there is no
                        // template.
                        Match m = rx.Match(sData);
                        if (!m.Success)
                            continue;
                        if (sTemplate.Length > 0)
                            sNewData = ExpandReplacement(m, sTemplate);
                    }
                    else if (!TextMatch(sData, sFindText, false))
                    {
                        // In literal mode the find text is a case-insensitive substring condition,
                        // and an empty find copies every source.
                        continue;
                    }
                    string sNew = "=" + sDest + "  " + sNewData;
                    // The index is looked up again because earlier insertions and deletions in
                    // this record shift positions; IndexOf gives the first identical line.
                    int iSrc = lRec.IndexOf(sLine);
                    int iPos;
                    if (bPlace)
                    {
                        // By default the copy follows the source; a number N puts it at the
                        // 1-based place N, clamped to the record.
                        iPos = iSrc + 1;
                        if (int.TryParse(sPlace, out int iN))
                            iPos = Math.Max(0, Math.Min(lRec.Count, iN - 1));
                        lRec.Insert(iPos, sNew);
                    }
                    else
                    {
                        // InsertInOrder returns the index where the copy went, which is needed
                        // below to find the source.
                        iPos = InsertInOrder(lRec, sNew, false);
                    }
                    if (bDelete)
                        lRec.RemoveAt(iPos <= iSrc ? iSrc + 1 : iSrc);
                    // Counts copies made, one per source field that qualifies.
                    iCount++;
                    Log(iRec, sLine, sNew, bDelete ? "Field moved" : "Field copied");
                }
                return lRec;
            });
            lCount = iCount;
            return sResult;
        }

        #endregion
    }
}
