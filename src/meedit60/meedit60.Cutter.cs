/*
 * Builds Cutter numbers for call numbers, and turns web pages into mnemonic records. A name is
 * first reduced to lowercase ASCII letters by CutterLetters. LcCutter turns those letters into an
 * initial plus table digits. SanbornCutter looks them up in a sorted table that is loaded from the
 * config folder and kept in the static lSanborn. GenerateCutter picks a name for each record
 * inside the ProcessRecords callback, writes the cutter into the call number field or a new field,
 * and deletes its output file when no record changed. HarvestfURL fetches a page synchronously and
 * builds a record from its title and meta tags, or returns MARCXML unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace meedit60
{
    public partial class meedit60
    {
        #region cutters

        // Library of Congress Cutter table (G 063): the number for the letter(s) after the
        // initial; a letter between two entries takes the lower entry's number.
        private static readonly string[] aLcVowel = { "b", "d", "l", "n", "p", "r", "s", "u" };
        /// <summary>
        /// These digits are parallel to aLcVowel: key i gives digit i. The keys must stay in
        /// ascending ordinal order, because LcFloor takes the last key that is not greater than the
        /// rest of the name.
        /// </summary>
        private static readonly int[] iLcVowel = { 2, 3, 4, 5, 6, 7, 8, 9 };
        /// <summary>
        /// Keys for names starting with s. The two-letter "ch" works because the comparison is
        /// ordinal on whole strings: "ch" files after "c" and before "ci".
        /// </summary>
        private static readonly string[] aLcS = { "a", "ch", "e", "h", "m", "t", "u", "w" };
        private static readonly int[] iLcS = { 2, 3, 4, 5, 6, 7, 8, 9 };
        /// <summary>
        /// Keys for names starting with "qu", applied to the letters after the u. These keys start
        /// at "a", so the caller's fallback digit of 3 is never reached with letter input.
        /// </summary>
        private static readonly string[] aLcQu = { "a", "e", "i", "o", "r", "t", "y" };
        private static readonly int[] iLcQu = { 3, 4, 5, 6, 7, 8, 9 };
        /// <summary>
        /// Keys for any other consonant initial, with the same parallel-array and ordering rules as
        /// the vowel table.
        /// </summary>
        private static readonly string[] aLcConsonant = { "a", "e", "i", "o", "r", "u", "y" };
        private static readonly int[] iLcConsonant = { 3, 4, 5, 6, 7, 8, 9 };

        /// <summary>
        /// Decomposes to FormD, so an accented letter splits into its base letter plus a combining
        /// mark. Only ASCII letters are kept, lowercased. For example, "Émile-Zola 2" becomes
        /// "emilezola". The {dollar} mnemonic is removed first so its letters never enter a key.
        /// Null input gives "".
        /// </summary>
        private static string CutterLetters(string sName)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in (sName ?? "").Replace("{dollar}", "").Normalize(NormalizationForm.FormD))
            {
                // Combining marks and non-Latin letters are all 128 or above, so this test drops
                // them along with digits, spaces and punctuation.
                if (c < 128 && char.IsLetter(c))
                    sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gives the expansion digit for a lowercase letter by range: a–d 3, e–h 4, i–l 5, m–o 6,
        /// p–s 7, t–v 8, and w–z 9 through the final return. Input always comes from CutterLetters,
        /// so it is a lowercase ASCII letter.
        /// </summary>
        private static int LcExpansion(char c)
        {
            if (c <= 'd')
                return 3;
            if (c <= 'h')
                return 4;
            if (c <= 'l')
                return 5;
            if (c <= 'o')
                return 6;
            if (c <= 's')
                return 7;
            if (c <= 'v')
                return 8;
            return 9;
        }

        /// <summary>
        /// Returns the digit of the floor entry, which is the last key that sorts ordinally at or
        /// before sRest. If every key sorts after sRest, it returns iBelow. iUsed reports how many
        /// letters of sRest the table used. Example: Smith gives sRest "mith" against aLcS; "m"
        /// &lt;= "mith" and "t" &gt; "mith", so the digit is 6 and iUsed is 1.
        /// </summary>
        private static int LcFloor(string sRest, string[] aKeys, int[] iValues, int iBelow, out int iUsed)
        {
            int iFound = -1;
            for (int i = 0; i < aKeys.Length; i++)
            {
                // The loop does not stop at the first key that fails. It keeps overwriting iFound,
                // which yields the floor only because the keys are sorted.
                if (string.CompareOrdinal(aKeys[i], sRest) <= 0)
                    iFound = i;
            }
            iUsed = 1;
            // Example: a vowel initial followed by "a" sorts before "b", so the caller's iBelow of
            // 1 is used.
            if (iFound < 0)
                return iBelow;
            // A floor key that sRest does not start with still uses one letter. For "Scott", sRest
            // "cott" floors to "ch", giving digit 3 with iUsed 1. The expansion then comes from
            // "o", which gives 6, so the cutter is ".S36".
            if (sRest.StartsWith(aKeys[iFound]))
                iUsed = aKeys[iFound].Length;
            return iValues[iFound];
        }

        /// <summary>
        /// LC Cutter number (".S65" for Smith): the initial, one digit from the table for what
        /// follows it, and one expansion digit.
        /// </summary>
        private static string LcCutter(string sName)
        {
            string s = CutterLetters(sName);
            // An empty result tells GenerateCutter to leave the record unchanged.
            if (s.Length == 0)
                return "";
            StringBuilder sb = new StringBuilder("." + char.ToUpperInvariant(s[0]));
            string sRest = s.Substring(1);
            int iUsed = 1;
            // A one-letter name gets only its initial, for example ".X".
            if (sRest.Length == 0)
                return sb.ToString();
            if ("aeiou".IndexOf(s[0]) > -1)
                sb.Append(LcFloor(sRest, aLcVowel, iLcVowel, 1, out iUsed));
            else if (s[0] == 's')
                sb.Append(LcFloor(sRest, aLcS, iLcS, 2, out iUsed));
            else if (s[0] == 'q' && sRest.StartsWith("u"))
            {
                // The u after q is consumed here, so the table lookup and the expansion both start
                // at the letter after "qu". "Qu" alone gets digit 3.
                sRest = sRest.Substring(1);
                if (sRest.Length == 0)
                    return sb.Append('3').ToString();
                sb.Append(LcFloor(sRest, aLcQu, iLcQu, 3, out iUsed));
            }
            else if (s[0] == 'q')
            {
                sb.Append('2');
                // iUsed of 0 makes the expansion digit come from the letter right after the q. For
                // example, "Qatar" gives ".Q21".
                iUsed = 0;
            }
            else
                sb.Append(LcFloor(sRest, aLcConsonant, iLcConsonant, 3, out iUsed));
            // The expansion digit comes from the first letter that the table did not use, and only
            // if such a letter remains. For Smith, sRest[1] is "i", which gives 5.
            if (iUsed < sRest.Length)
                sb.Append(LcExpansion(sRest[iUsed]));
            return sb.ToString();
        }

        /// <summary>
        /// Holds the sorted Sanborn table once SanbornTable has filled it; null means the table is
        /// not loaded yet. Later calls return the same list, so changes to the file are not
        /// re-read.
        /// </summary>
        private static List<KeyValuePair<string, string>> lSanborn = null;

        /// <summary>
        /// The Cutter-Sanborn table from configs/cutter_sanborn.txt: "name prefix TAB number" lines.
        /// </summary>
        private static List<KeyValuePair<string, string>> SanbornTable()
        {
            if (lSanborn != null)
                return lSanborn;
            List<KeyValuePair<string, string>> lTable = new List<KeyValuePair<string, string>>();
            string sFile = new Mac_MarcEdit.helpers().ConfigPath() + "cutter_sanborn.txt";
            // A missing file leaves an empty table, which is cached too, so every Sanborn lookup
            // then returns "".
            if (File.Exists(sFile))
            {
                foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
                {
                    // Lines starting with "#" and lines without a tab are skipped. Only the first
                    // two tab-separated columns are read.
                    if (sLine.StartsWith("#") || sLine.IndexOf('\t') < 0)
                        continue;
                    string[] parts = sLine.Split('\t');
                    // The key passes through CutterLetters so that it compares with names
                    // normalized the same way. Keys left with no letters are dropped.
                    string sKey = CutterLetters(parts[0]);
                    if (sKey.Length > 0 && parts[1].Trim().Length > 0)
                        lTable.Add(new KeyValuePair<string, string>(sKey, parts[1].Trim()));
                }
            }
            // Sorted ordinally because SanbornCutter walks the list in order and stops at the
            // first key beyond the name. For duplicate keys, the one that ends up last wins, and
            // the sort does not fix that order.
            lTable.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
            lSanborn = lTable;
            return lSanborn;
        }

        /// <summary>
        /// Cutter-Sanborn number: the initial and the number of the last table entry that files at
        /// or before the name; none when the table holds no entry for it.
        /// </summary>
        private static string SanbornCutter(string sName)
        {
            string s = CutterLetters(sName);
            if (s.Length == 0)
                return "";
            string sNumber = null;
            foreach (KeyValuePair<string, string> kv in SanbornTable())
            {
                // Entries with another initial are skipped rather than ending the loop. Earlier
                // initials sort before the name's initial, and later ones will pass the break test
                // below.
                if (kv.Key[0] != s[0])
                    continue;
                // Example: with entries "smi" 663, "smit" 664 and "smo" 666, the name "smith"
                // passes "smi" and "smit" and stops at "smo", so sNumber is "664" and the result
                // is "S664".
                if (string.CompareOrdinal(kv.Key, s) > 0)
                    break;
                sNumber = kv.Value;
            }
            // A name that sorts before the first key for its letter, such as "sa" when the first s
            // entry is "sab", gets no cutter.
            if (sNumber == null)
                return "";
            // A table value that already starts with a letter is taken as the whole cutter, and
            // the initial is not added.
            if (sNumber.Length > 0 && char.IsLetter(sNumber[0]))
                return sNumber;
            return char.ToUpperInvariant(s[0]) + sNumber;
        }

        private static string TitleForFiling(List<string> lRec)
        {
            // The true argument drops the non-filing characters counted by 245 indicator 2. The
            // result is null when the record has no 245.
            string sTitle = KeyValue(lRec, "245$a", true);
            return sTitle == null ? null : sTitle.Trim();
        }

        /// <summary>
        /// Adds a cutter to the call number field sCallField ("090", "050$b"; subfield b when none
        /// is named) of every record lacking one. The name is the main entry (1xx$a, then the
        /// title; the title first with bOrder2xx1xx) or, for Sanborn, htOptions["FIELD"] (e.g.
        /// "600$a") holding htOptions["INSTRING"]. Sanborn cutters get a work mark from the title.
        /// Returns the new file, or "" when nothing changed.
        /// </summary>
        public string GenerateCutter(ref string sSource, string sCallField, bool bOrder2xx1xx, CutterTypes cType, Hashtable htOptions)
        {
            // Accepts "=090", "090" and "050$b". A spec ending in "$" with nothing after it falls
            // back to subfield code b.
            string sSpec = (sCallField ?? "").Trim().TrimStart('=');
            int iDollar = sSpec.IndexOf('$');
            string sTag = (iDollar > -1 ? sSpec.Substring(0, iDollar) : sSpec).Trim();
            char cCode = iDollar > -1 && iDollar + 1 < sSpec.Length ? sSpec[iDollar + 1] : 'b';
            string sField = htOptions != null && htOptions.ContainsKey("FIELD") ? Convert.ToString(htOptions["FIELD"]) : "main";
            string sInString = htOptions != null && htOptions.ContainsKey("INSTRING") ? Convert.ToString(htOptions["INSTRING"]) : "";
            // A tag that is not exactly three characters returns "" before any record is read.
            if (sTag.Length != 3)
                return "";
            int iCount = 0;
            string sResult = ProcessRecords(sSource, (lRec, iRec) =>
            {
                string sName = null;
                bool bTitleEntry = false;
                // Sanborn with a named field: the first line whose tag matches the tag part of
                // sField and that passes ConditionMatch with sInString supplies the name, taken
                // from the subfields named in sField. bTitleEntry stays false, so a work mark is
                // added.
                if (cType == CutterTypes.sanborn && sField.Length > 0 && sField.ToLower() != "main")
                {
                    foreach (string sLine in lRec)
                    {
                        if (TagMatch(Tag(sLine), sField.Split('$')[0]) && ConditionMatch(sLine, sInString))
                        {
                            sName = KeyValue(new List<string> { sLine }, sField, false);
                            break;
                        }
                    }
                }
                else
                {
                    string sMain = KeyValue(lRec, "1xx$a", false);
                    string sTitle = TitleForFiling(lRec);
                    sName = bOrder2xx1xx ? (sTitle ?? sMain) : (sMain ?? sTitle);
                    // This is string equality, so a main entry whose text equals the title also
                    // counts as a title entry and gets no work mark.
                    bTitleEntry = sName != null && sName == sTitle;
                }
                if (string.IsNullOrEmpty(sName))
                    return lRec;
                string sCutter = cType == CutterTypes.lc ? LcCutter(sName) : SanbornCutter(sName);
                if (sCutter.Length == 0)
                    return lRec;
                // The work mark is the first letter of the filing title, lowercased. For example,
                // "S664" becomes "S664t" for a title filed as "tempest".
                if (cType == CutterTypes.sanborn && !bTitleEntry)
                {
                    string sWork = CutterLetters(TitleForFiling(lRec) ?? "");
                    if (sWork.Length > 0)
                        sCutter += sWork[0];
                }
                // Only the first field with the call number tag is examined.
                int iField = lRec.FindIndex(l => TagMatch(Tag(l), sTag));
                if (iField > -1)
                {
                    Field f = ParseField(lRec[iField]);
                    // A control field, or a field that already holds the subfield code, is left
                    // alone. Running the method again therefore adds nothing twice.
                    if (f.Control || f.Subs.Exists(s => Code(s) == cCode))
                        return lRec;
                    f.Subs.Add(cCode + sCutter);
                    SetLine(lRec, iField, BuildField(f), iRec, "Cutter added");
                }
                else
                {
                    // A new field gets two blank indicators ("\\") and goes into tag order through
                    // InsertInOrder.
                    string sLine = "=" + sTag + "  \\\\$" + cCode + sCutter;
                    InsertInOrder(lRec, sLine, false);
                    Log(iRec, "", sLine, "Cutter added");
                }
                iCount++;
                return lRec;
            });
            // When no record changed and a file was produced, that file is deleted and "" signals
            // "nothing changed".
            if (iCount == 0 && sResult.Length > 0)
            {
                File.Delete(sResult);
                return "";
            }
            return sResult;
        }

        #endregion

        #region harvesting

        private static string MetaAttribute(string sTag, string sName)
        {
            // The value can be double-quoted, single-quoted or bare up to whitespace or ">". The
            // first capture group that matched is returned, and null is returned when the
            // attribute is absent.
            Match m = Regex.Match(sTag, sName + @"\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
            return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value)) : null;
        }

        private static string CleanHtml(string s)
        {
            // Tags become spaces before entities are decoded. This way "&lt;b&gt;" survives as the
            // text "<b>" instead of being stripped as a tag.
            s = WebUtility.HtmlDecode(Regex.Replace(s ?? "", "<[^>]+>", " "));
            // Whitespace runs collapse to single spaces. "$" is written as {dollar} so it cannot
            // be read as a subfield delimiter.
            return Regex.Replace(s, @"\s+", " ").Trim().Replace("$", "{dollar}");
        }

        /// <summary>
        /// Reads the page at sUrl and returns a mnemonic record built from its title and meta tags
        /// (245 title, 720 author, 520 description, 653 keywords, 856 the address). A page that
        /// is MARCXML comes back as it is.
        /// </summary>
        public string HarvestfURL(string sUrl)
        {
            sUrl = (sUrl ?? "").Trim();
            if (sUrl.Length == 0)
                return "";
            // An address without a scheme is fetched over http.
            if (sUrl.IndexOf("://") < 0)
                sUrl = "http://" + sUrl;
            string sPage = "";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (compatible; record-harvester)");
                    // Blocks on the async call. Any failure, including a timeout, a failed lookup
                    // or a non-success status (which GetStringAsync raises as an exception),
                    // leaves sPage empty. The record is then built from the address alone.
                    sPage = client.GetStringAsync(sUrl).GetAwaiter().GetResult();
                }
            }
            catch
            {
                sPage = "";
            }
            // A page passes through as MARCXML only when it starts with an XML declaration and has
            // a record or collection element whose tag text contains "marc".
            if (Regex.IsMatch(sPage, @"<(\w+:)?(record|collection)[^>]*marc", RegexOptions.IgnoreCase) && sPage.TrimStart().StartsWith("<?xml"))
                return sPage;

            Dictionary<string, string> dMeta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(sPage, @"<meta\s[^>]*>", RegexOptions.IgnoreCase))
            {
                string sName = MetaAttribute(m.Value, "name") ?? MetaAttribute(m.Value, "property");
                string sContent = MetaAttribute(m.Value, "content");
                // Meta names are case-insensitive, and the first occurrence of a name wins over
                // later duplicates.
                if (sName != null && sContent != null && !dMeta.ContainsKey(sName))
                    dMeta[sName] = CleanHtml(sContent);
            }
            // Returns the content of the first listed name that has non-empty content, or "" when
            // none does.
            Func<string[], string> fnMeta = aNames =>
            {
                foreach (string s in aNames)
                {
                    if (dMeta.ContainsKey(s) && dMeta[s].Length > 0)
                        return dMeta[s];
                }
                return "";
            };
            // A lazy, single-line match takes the first <title> element even when it spans lines.
            // The fallbacks are the og/dc titles, then the address.
            Match mTitle = Regex.Match(sPage, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string sTitle = mTitle.Success ? CleanHtml(mTitle.Groups[1].Value) : "";
            if (sTitle.Length == 0)
                sTitle = fnMeta(new string[] { "og:title", "dc.title", "DC.title" });
            if (sTitle.Length == 0)
                sTitle = sUrl;
            string sAuthor = fnMeta(new string[] { "author", "dc.creator", "article:author" });
            string sDescription = fnMeta(new string[] { "description", "og:description", "dc.description" });
            string sKeywords = fnMeta(new string[] { "keywords", "dc.subject" });
            string sPublisher = fnMeta(new string[] { "og:site_name", "dc.publisher", "publisher" });
            string sDate = fnMeta(new string[] { "dc.date", "article:published_time", "date" });
            // Takes the first four-digit year from 1500 to 2099 in the date text. Otherwise the
            // current year is used.
            Match mYear = Regex.Match(sDate, @"\b(1[5-9]|20)\d\d\b");
            string sYear = mYear.Success ? mYear.Value : DateTime.Now.Year.ToString();

            // Builds the 40-character 008 with every position blank ("\") except those set below
            // by index. The first six positions get today's date as yyMMdd.
            char[] a008 = new string('\\', 40).ToCharArray();
            DateTime.Now.ToString("yyMMdd").CopyTo(0, a008, 0, 6);
            a008[6] = 's';
            // sYear is always four digits here, from the regex match or the current year, so it
            // fits positions 7 to 10.
            sYear.CopyTo(0, a008, 7, 4);
            "xx".CopyTo(0, a008, 15, 2);
            a008[23] = 'o';
            a008[26] = 'j';
            "eng".CopyTo(0, a008, 35, 3);
            a008[39] = 'd';

            int iNonFiling = 0;
            foreach (string sArticle in new string[] { "The ", "An ", "A " })
            {
                // iNonFiling is the article's length including its space, for example 4 for "The
                // ". It becomes indicator 2 of the 245.
                if (sTitle.StartsWith(sArticle, StringComparison.OrdinalIgnoreCase))
                {
                    iNonFiling = sArticle.Length;
                    break;
                }
            }
            List<string> lRec = new List<string>();
            lRec.Add("=LDR  00000nmi\\a2200000\\i\\4500");
            lRec.Add("=008  " + new string(a008));
            // Trailing periods are removed and exactly one is added back.
            lRec.Add("=245  0" + iNonFiling + "$a" + sTitle.TrimEnd('.') + ".");
            // The 264 is written only when there is a publisher or a year found on the page. A
            // year from the current-date fallback alone writes no 264.
            if (sPublisher.Length > 0 || mYear.Success)
                lRec.Add("=264  \\1" + (sPublisher.Length > 0 ? "$a[Place of publication not identified] :$b" + sPublisher + "," : "") + "$c" + sYear + ".");
            if (sDescription.Length > 0)
                lRec.Add("=520  \\\\$a" + sDescription);
            // Keywords split on commas and semicolons, and each non-blank part becomes its own
            // 653.
            foreach (string sKeyword in sKeywords.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (sKeyword.Trim().Length > 0)
                    lRec.Add("=653  \\\\$a" + sKeyword.Trim());
            }
            if (sAuthor.Length > 0)
                lRec.Add("=720  \\\\$a" + sAuthor);
            lRec.Add("=856  40$u" + sUrl.Replace("$", "{dollar}"));
            // The leading newline and the closing blank line let the record be appended to a file
            // as a separate record.
            return Environment.NewLine + string.Join(Environment.NewLine, lRec) + Environment.NewLine + Environment.NewLine;
        }

        #endregion
    }
}
