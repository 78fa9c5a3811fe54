/*
 * Convert builds one lookup from all the tables on each call, then walks the text greedily and
 * restores capitals from the source.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Table-driven conversion shared by the transliteration classes: each table is a flat list of
    /// script/romanization pairs, matched longest first, case-insensitively, on composed (NFC) text.
    /// </summary>
    internal static class clsTransliteration
    {
        public static string Convert(string sText, bool bToLatin, params string[][] arrTables)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText ?? "";
            }
            Dictionary<string, string> dictMap = new Dictionary<string, string>();
            int iLongest = 1;
            foreach (string[] arrTable in arrTables)
            {
                // Entries are read in pairs with the script form first, and bToLatin picks which
                // side is the key. A trailing odd entry is ignored, empty keys are skipped, and
                // the first table to define a key wins.
                for (int i = 0; i + 1 < arrTable.Length; i += 2)
                {
                    string sKey = (bToLatin ? arrTable[i] : arrTable[i + 1]).Normalize(NormalizationForm.FormC).ToLowerInvariant();
                    if (sKey.Length > 0 && !dictMap.ContainsKey(sKey))
                    {
                        dictMap.Add(sKey, (bToLatin ? arrTable[i + 1] : arrTable[i]).Normalize(NormalizationForm.FormC));
                        iLongest = Math.Max(iLongest, sKey.Length);
                    }
                }
            }

            string sSource = sText.Normalize(NormalizationForm.FormC);
            string sLower = sSource.ToLowerInvariant();
            StringBuilder sbOut = new StringBuilder();
            int iPos = 0;
            while (iPos < sSource.Length)
            {
                // Lengths are tried from the longest key down to one, so with keys "s" and "sh"
                // the text "sha" matches "sh" first. A character with no match is copied as it is.
                int iLen = Math.Min(iLongest, sSource.Length - iPos);
                string sValue = null;
                for (; iLen > 0; iLen--)
                {
                    if (dictMap.TryGetValue(sLower.Substring(iPos, iLen), out sValue))
                    {
                        break;
                    }
                }
                if (iLen == 0)
                {
                    sbOut.Append(sSource[iPos]);
                    iPos++;
                    continue;
                }
                // With a key "ш" mapped to "sh", "Шапка" gives "Shapka" and "ШАПКА" gives
                // "SHAPKA". An empty value deletes the match and is left as it is.
                if (sValue.Length > 0 && char.IsUpper(sSource[iPos]))
                {
                    // All capitals when a neighbouring letter is a capital too, else only the first.
                    bool bAllCaps = (iPos + iLen < sSource.Length && char.IsUpper(sSource[iPos + iLen])) || (iPos > 0 && char.IsUpper(sSource[iPos - 1]));
                    sValue = bAllCaps ? sValue.ToUpperInvariant() : sValue.Substring(0, 1).ToUpperInvariant() + sValue.Substring(1);
                }
                sbOut.Append(sValue);
                iPos += iLen;
            }
            // The result is composed again because joined replacements can form new combining
            // sequences.
            return sbOut.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
