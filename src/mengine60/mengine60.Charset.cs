/*
 * Converts between MARC-8 strings, which hold one char per byte, and Unicode, and turns either
 * form into a brace-mnemonic text and back. A static constructor parses the byte table into four
 * lookups that every method here shares. MARC-8 puts combining marks before their base letter and
 * Unicode puts them after. ConvertMARC8String and ConvertUTF8String therefore buffer marks and
 * emit them on the other side of the base, and code points with no ANSEL byte travel as &#x...;
 * references. Escape writes field text as mnemonics, and Unescape reads them back, sending runs of
 * literal Unicode through ConvertUTF8String when the target is MARC-8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace mengine60
{
    /// <summary>
    /// MARC-8 (ASCII G0 + ANSEL extended Latin G1) to Unicode and back, and the mnemonic forms.
    /// A MARC-8 string here holds one char per byte (0x00-0xFF).
    /// </summary>
    public partial class mengine60
    {
        // MARC-8 byte, Unicode code point, mnemonic name (MARC 21 Specifications for Character
        // Sets: Extended Latin (ANSEL)). Bytes 0xE0-0xFE are combining marks written before their
        // base letter in MARC-8.
        private const string MARC8_TABLE = @"
88 0098 nsb
89 009C nse
8D 200D joiner
8E 200C nonjoin
A1 0141 Lstrok
A2 00D8 Ostrok
A3 0110 Dstrok
A4 00DE THORN
A5 00C6 AElig
A6 0152 OElig
A7 02B9 softsign
A8 00B7 middot
A9 266D flat
AA 00AE reg
AB 00B1 plusmn
AC 01A0 Ohorn
AD 01AF Uhorn
AE 02BC mlrhring
B0 02BB mllhring
B1 0142 lstrok
B2 00F8 ostrok
B3 0111 dstrok
B4 00FE thorn
B5 00E6 aelig
B6 0153 oelig
B7 02BA hardsign
B8 0131 inodot
B9 00A3 pound
BA 00F0 eth
BC 01A1 ohorn
BD 01B0 uhorn
C0 00B0 deg
C1 2113 scriptl
C2 2117 phono
C3 00A9 copy
C4 266F sharp
C5 00BF iquest
C6 00A1 iexcl
C7 00DF szlig
C8 20AC euro
E0 0309 hooka
E1 0300 grave
E2 0301 acute
E3 0302 circ
E4 0303 tilde
E5 0304 macr
E6 0306 breve
E7 0307 dot
E8 0308 umlaut
E9 030C caron
EA 030A ring
EB FE20 llig
EC FE21 rlig
ED 0315 rcommaa
EE 030B dblac
EF 0310 candra
F0 0327 cedil
F1 0328 ogon
F2 0323 dotb
F3 0324 dbldotb
F4 0325 ringb
F5 0333 dblunder
F6 0332 under
F7 0326 commab
F8 031C rcedil
F9 032E breveb
FA FE22 ldbltil
FB FE23 rdbltil
FE 0313 commaa";

        /// <summary>
        /// Filled from the table with bytes 0x88-0xFE. Bytes 0x80 and up that are missing here pass
        /// through as the char with the same code.
        /// </summary>
        private static readonly Dictionary<int, char> s_Marc8ToUni = new Dictionary<int, char>();
        /// <summary>
        /// Reverse of s_Marc8ToUni, used by ConvertUTF8String. If two table lines shared a code
        /// point, the later line would win.
        /// </summary>
        private static readonly Dictionary<char, int> s_UniToMarc8 = new Dictionary<char, int>();
        /// <summary>
        /// Indexed directly by a char of 0xFF or below, so it needs all 256 slots. A slot is null
        /// where a byte has no name.
        /// </summary>
        private static readonly string[] s_ByteNames = new string[256];
        /// <summary>
        /// Besides the table names, this also holds the aliases "uml" and "esc" added below, so
        /// Unescape accepts them.
        /// </summary>
        private static readonly Dictionary<string, int> s_NameToByte = new Dictionary<string, int>();
        /// <summary>
        /// Group 1 holds 2 to 6 hex digits, which covers the four-or-more-digit references that Ncr
        /// writes.
        /// </summary>
        private static readonly Regex s_NCR = new Regex("&#x([0-9A-Fa-f]{2,6});");

        static mengine60()
        {
            // Makes code-page encodings available to later Encoding lookups in the process. It
            // runs once, before any conversion here.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Splitting on '\n' and trimming each line handles the leading blank line and any
            // '\r'. Lines with fewer than three fields are skipped.
            foreach (string sLine in MARC8_TABLE.Split('\n'))
            {
                string[] parts = sLine.Trim().Split(' ');
                if (parts.Length < 3)
                {
                    continue;
                }
                // For example, "E2 0301 acute" gives b = 0xE2, u = U+0301 and the name "acute".
                int b = Convert.ToInt32(parts[0], 16);
                char u = (char)Convert.ToInt32(parts[1], 16);
                s_Marc8ToUni[b] = u;
                s_UniToMarc8[u] = b;
                s_ByteNames[b] = parts[2];
                s_NameToByte[parts[2]] = b;
            }
            // An alias, so {uml} and {umlaut} both resolve to 0xE8. Escape still writes only
            // "umlaut".
            s_NameToByte["uml"] = 0xE8;
            // ESC is not in the table. Naming it lets {esc} resolve back to 0x1B in Unescape.
            s_NameToByte["esc"] = 0x1B;
            s_ByteNames[0x1B] = "esc";
        }

        private static bool IsMarc8Combining(int b)
        {
            // The ANSEL diacritic range. Callers also check the table, except Unescape, which
            // treats any byte in this range as a mark.
            return b >= 0xE0 && b <= 0xFE;
        }

        // Length of the escape region starting at i (an ESC): up to and including the next
        // sequence that returns to the default sets (ESC ( B or ESC s), else to the end.
        private static int EscapeRegionLength(string s, int i)
        {
            // The scan starts at i itself, so a region beginning with ESC ( B is only 3 chars
            // long. Worked example: for "\x1B(3xy\x1B(B" with i = 0, the ESC at 6 is followed by
            // "(B", so the result is 6 + 3 - 0 = 9.
            for (int j = i; j < s.Length; j++)
            {
                if (s[j] != '\u001B')
                {
                    continue;
                }
                if (j + 2 < s.Length && s[j + 1] == '(' && s[j + 2] == 'B')
                {
                    return j + 3 - i;
                }
                if (j + 1 < s.Length && s[j + 1] == 's')
                {
                    return j + 2 - i;
                }
            }
            return s.Length - i;
        }

        /// <summary>
        /// MARC-8 (one char per byte) to Unicode, normalized to UTFNormalization.
        /// </summary>
        public string ConvertMARC8String(string sMarc8)
        {
            // Null and empty input are returned unchanged, without normalization.
            if (string.IsNullOrEmpty(sMarc8))
            {
                return sMarc8;
            }
            StringBuilder sb = new StringBuilder(sMarc8.Length + 8);
            StringBuilder sbMarks = new StringBuilder();
            for (int i = 0; i < sMarc8.Length; i++)
            {
                int b = sMarc8[i];
                char u;
                if (b == 0x1B)
                {
                    // Escape-region chars are copied verbatim and not mapped. Marks still pending
                    // are not flushed here, so they attach to the first base after the region.
                    int iLen = EscapeRegionLength(sMarc8, i);
                    sb.Append(sMarc8, i, iLen);
                    i += iLen - 1;
                    continue;
                }
                // A combining byte known to the table is held back. It is not written yet.
                if (b >= 0x80 && s_Marc8ToUni.TryGetValue(b, out u) && IsMarc8Combining(b))
                {
                    sbMarks.Append(u);
                    continue;
                }
                // ASCII and unmapped high bytes keep their own code, so 0xBB becomes U+00BB.
                if (b < 0x80 || !s_Marc8ToUni.TryGetValue(b, out u))
                {
                    u = (char)b;
                }
                sb.Append(u);
                if (sbMarks.Length > 0)
                {
                    sb.Append(sbMarks);
                    sbMarks.Clear();
                }
            }
            // Marks with no following base are kept and placed at the end.
            sb.Append(sbMarks);
            // Turns the references written by ConvertUTF8String back into characters, so
            // "&#x2014;" becomes U+2014. Any literal text of that shape is converted too.
            string sOut = s_NCR.Replace(sb.ToString(), m => char.ConvertFromUtf32(Convert.ToInt32(m.Groups[1].Value, 16)));
            // Recomposes base-plus-mark sequences into the form held in UTFNormalization.
            return sOut.Normalize(UTFNormalization);
        }

        private static string Ncr(int iCode)
        {
            // Uses uppercase hex with at least four digits. For example, 0xE9 gives "&#x00E9;" and
            // 0x1F600 gives "&#x1F600;".
            return "&#x" + iCode.ToString("X4") + ";";
        }

        private static string ReplaceSmart(string s)
        {
            // Curly quotes, dashes, no-break space and the ellipsis have no ANSEL byte. Without
            // this they would become references.
            return s.Replace('\u2018', '\'').Replace('\u2019', '\'').Replace('\u201A', '\'').Replace('\u201C', '"')
                .Replace('\u201D', '"').Replace('\u201E', '"').Replace('\u2013', '-').Replace('\u2014', '-')
                .Replace('\u00A0', ' ').Replace("\u2026", "...");
        }

        /// <summary>
        /// Unicode to MARC-8 (one char per byte). Characters outside ASCII and ANSEL become
        /// numeric character references (&amp;#xXXXX;), as the MARC 21 lossless conversion does.
        /// </summary>
        public string ConvertUTF8String(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText;
            }
            if (ReplaceSmartCharacters)
            {
                sText = ReplaceSmart(sText);
            }
            // FormD splits precomposed letters so each mark can be mapped by itself. For example,
            // "é" becomes 'e' + U+0301.
            sText = sText.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(sText.Length + 8);
            int i = 0;
            while (i < sText.Length)
            {
                // A surrogate pair is read as one code point, and iNext then skips both halves.
                int iBase = char.IsSurrogatePair(sText, i) ? char.ConvertToUtf32(sText, i) : sText[i];
                int iNext = i + (iBase > 0xFFFF ? 2 : 1);
                StringBuilder sbAfter = new StringBuilder();
                // Mapped marks are written at once, ahead of the base, as MARC-8 requires.
                // Unmapped marks go to sbAfter as references after the base. For example, 'e' +
                // U+0301 gives 0xE2 then 'e'.
                while (iNext < sText.Length && IsCombining(sText[iNext]))
                {
                    int m;
                    if (s_UniToMarc8.TryGetValue(sText[iNext], out m))
                    {
                        sb.Append((char)m);
                    }
                    else
                    {
                        sbAfter.Append(Ncr(sText[iNext]));
                    }
                    iNext++;
                }
                int b;
                if (iBase < 0x80)
                {
                    // ASCII is kept, including ESC and other control chars.
                    sb.Append((char)iBase);
                }
                else if (iBase <= 0xFFFF && s_UniToMarc8.TryGetValue((char)iBase, out b))
                {
                    // This lookup runs only for BMP code points, since the map is keyed by single
                    // chars.
                    sb.Append((char)b);
                }
                else
                {
                    // A supplementary character becomes a five- or six-digit reference, which
                    // ConvertMARC8String still matches.
                    sb.Append(Ncr(iBase));
                }
                sb.Append(sbAfter);
                i = iNext;
            }
            return sb.ToString();
        }

        private static bool IsCombining(char c)
        {
            UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(c);
            // The U+FE20-U+FE23 half marks are listed explicitly. The table maps them to 0xEB,
            // 0xEC, 0xFA and 0xFB.
            return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark || (c >= '\uFE20' && c <= '\uFE23');
        }

        /// <summary>
        /// MARC-8 text to its mnemonic form ({acute}, {dollar}, ...).
        /// </summary>
        public string getMnemonics(string sMarc8)
        {
            // Style 1 with no subfield or control-field handling. Bytes above 0x7F become names or
            // two-digit hex.
            return Escape(sMarc8, 1, false, false);
        }

        /// <summary>
        /// Mnemonic text to characters: iMode 1 gives MARC-8 (one char per byte), 2 gives Unicode.
        /// </summary>
        public string Replace_Diacritics(string sText, int iMode)
        {
            if (sText == null)
            {
                return sText;
            }
            // Any mode other than 2 gives MARC-8 with bRaw set. Literal chars are then copied
            // unchanged, and only mnemonics become bytes.
            return Unescape(sText, iMode == 2, true, false, false);
        }

        private static bool IsKnownMnemonic(string s, int i)
        {
            int iEnd = s.IndexOf('}', i);
            // This uses the same 12-char limit as Unescape, so Escape treats a brace as a mnemonic
            // exactly when Unescape would.
            if (iEnd < 0 || iEnd - i > 12)
            {
                return false;
            }
            int b;
            char c;
            return ResolveMnemonic(s.Substring(i + 1, iEnd - i - 1), out b, out c);
        }

        // A mnemonic name resolves to a MARC-8 byte (b >= 0) or to a Unicode char (b = -1).
        internal static bool ResolveMnemonic(string sName, out int b, out char c)
        {
            b = -1;
            c = '\0';
            // The four literal names are checked first. The byte-table names come next, then
            // "U+XXXX" forms, then bare two-digit hex.
            switch (sName)
            {
                case "dollar": c = '$'; return true;
                case "lcub": c = '{'; return true;
                case "rcub": c = '}'; return true;
                case "bsol": c = '\\'; return true;
            }
            if (s_NameToByte.TryGetValue(sName, out b))
            {
                return true;
            }
            // TryGetValue leaves b at 0 on a miss, so it is reset to mark the result as not being
            // a byte.
            b = -1;
            int iCode;
            // The name needs at least four hex digits and a value no higher than FFFF, so
            // "{U+00E9}" gives the char U+00E9.
            if (sName.StartsWith("U+") && sName.Length >= 6 && int.TryParse(sName.Substring(2), NumberStyles.HexNumber, null, out iCode) && iCode <= 0xFFFF)
            {
                c = (char)iCode;
                return true;
            }
            // Exactly two hex digits give a raw byte. For example, "{1E}" gives 0x1E and "{BB}"
            // gives 0xBB.
            if (sName.Length == 2 && int.TryParse(sName, NumberStyles.HexNumber, null, out iCode))
            {
                b = iCode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Field text to mnemonic text. iStyle: 1 MARC-8 (bytes above 0x7F as mnemonics),
        /// 2 Unicode (characters kept), 3 raw (bytes kept). In control data a blank is '\'.
        /// </summary>
        private string Escape(string s, int iStyle, bool bSubfields, bool bControl)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length + 16);
            // End of the current escape region. High bytes before it belong to another character
            // set, so they are written as hex, not ANSEL names.
            int iEscEnd = -1;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\u001B' && iStyle != 2)
                {
                    iEscEnd = i + EscapeRegionLength(s, i);
                }
                // The subfield test comes before the '$' test, so a delimiter becomes '$' while a
                // literal '$' becomes {dollar}.
                if (c == '\u001F' && bSubfields)
                {
                    sb.Append('$');
                }
                else if (c == '$')
                {
                    sb.Append("{dollar}");
                }
                else if (c == '{')
                {
                    // With CorrectIncorrectMnemonics set, a stray '{' stays literal. A '{' that
                    // starts a known name becomes {lcub}, so Unescape will not resolve it.
                    sb.Append(CorrectIncorrectMnemonics && !IsKnownMnemonic(s, i) ? "{" : "{lcub}");
                }
                else if (c == '}')
                {
                    sb.Append(CorrectIncorrectMnemonics ? "}" : "{rcub}");
                }
                else if (bControl && c == ' ')
                {
                    // In control data, a blank becomes '\' and a literal '\' becomes {bsol}, so
                    // Unescape can tell them apart.
                    sb.Append('\\');
                }
                else if (bControl && c == '\\')
                {
                    sb.Append("{bsol}");
                }
                else if (c == '\u001B')
                {
                    sb.Append("{esc}");
                }
                else if (c < 0x20)
                {
                    // Other control chars become two-digit hex. For example, 0x1E becomes {1E}.
                    sb.Append('{').Append(((int)c).ToString("X2")).Append('}');
                }
                else if (c < 0x80 || iStyle == 2 || (iStyle == 3 && c <= 0xFF))
                {
                    sb.Append(c);
                }
                else if (c <= 0xFF && i >= iEscEnd && s_ByteNames[c] != null)
                {
                    sb.Append('{').Append(s_ByteNames[c]).Append('}');
                }
                else if (c <= 0xFF)
                {
                    sb.Append('{').Append(((int)c).ToString("X2")).Append('}');
                }
                else
                {
                    // Chars above 0xFF, which are possible in style 1 with Unicode input, become
                    // {U+XXXX}. ResolveMnemonic accepts that form.
                    sb.Append("{U+").Append(((int)c).ToString("X4")).Append('}');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Mnemonic text to field text: Unicode (bUnicode) or MARC-8 (one char per byte).
        /// bRaw: literal chars are already bytes (MARC-8 target) and are kept as they are.
        /// </summary>
        private string Unescape(string s, bool bUnicode, bool bRaw, bool bSubfields, bool bControl)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            // Literal chars bound for MARC-8 when bRaw is off. They are converted together by
            // FlushRun.
            StringBuilder sbRun = new StringBuilder();
            // MARC-8 marks from mnemonics when the target is Unicode, held until the next base.
            StringBuilder sbMarks = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int b = -1;
                char u = '\0';
                bool bToken = false;
                if (c == '{')
                {
                    int iEnd = s.IndexOf('}', i);
                    // An unclosed brace, or a name longer than the limit or unknown, leaves '{' as
                    // a literal char.
                    if (iEnd > i && iEnd - i <= 12 && ResolveMnemonic(s.Substring(i + 1, iEnd - i - 1), out b, out u))
                    {
                        bToken = true;
                        i = iEnd;
                    }
                }
                if (!bToken)
                {
                    // These replacements apply only to literals, so {dollar} and {bsol} still give
                    // '$' and '\'.
                    if (c == '$' && bSubfields)
                    {
                        c = '\u001F';
                    }
                    else if (c == '\\' && bControl)
                    {
                        c = ' ';
                    }
                    if (bUnicode)
                    {
                        sb.Append(c);
                        if (sbMarks.Length > 0 && !IsCombining(c))
                        {
                            sb.Append(sbMarks);
                            sbMarks.Clear();
                        }
                    }
                    else if (bRaw)
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        sbRun.Append(c);
                    }
                    continue;
                }
                if (!bUnicode)
                {
                    // The run is flushed first, so the token's byte lands after the literals that
                    // precede it.
                    FlushRun(sb, sbRun);
                    if (b >= 0)
                    {
                        sb.Append((char)b);
                    }
                    else
                    {
                        // Names like {dollar} give ASCII directly. A {U+XXXX} char is converted to
                        // a MARC-8 byte or a reference.
                        sb.Append(u < 0x80 ? u.ToString() : ConvertUTF8String(u.ToString()));
                    }
                    continue;
                }
                if (b >= 0)
                {
                    char m;
                    // Bytes with no table entry keep their own code, the same as
                    // ConvertMARC8String does.
                    if (!s_Marc8ToUni.TryGetValue(b, out m))
                    {
                        m = (char)b;
                    }
                    if (IsMarc8Combining(b))
                    {
                        sbMarks.Append(m);
                        continue;
                    }
                    u = m;
                }
                sb.Append(u);
                if (sbMarks.Length > 0)
                {
                    sb.Append(sbMarks);
                    sbMarks.Clear();
                }
            }
            // Anything still buffered at the end is written. Trailing marks with no base end up
            // last.
            FlushRun(sb, sbRun);
            sb.Append(sbMarks);
            return sb.ToString();
        }

        private void FlushRun(StringBuilder sb, StringBuilder sbRun)
        {
            if (sbRun.Length > 0)
            {
                // The whole run is converted at once, so marks inside it are reordered in front of
                // their base letters.
                sb.Append(ConvertUTF8String(sbRun.ToString()));
                sbRun.Clear();
            }
        }
    }
}
