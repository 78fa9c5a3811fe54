/*
 * Decides from the encoding and two flags whether text is normalized, then normalizes it either
 * whole or line by line. Both WrapNormalization overloads go through Applies and then Normalize,
 * and NormalizeFile streams a file through the string overload. All settings are static
 * properties, so a change affects every later call in the process and should be made before
 * writing starts.
 */
using System;
using System.IO;
using System.Text;

namespace MarcEdit.Essentials
{
    /// <summary>
    /// Unicode normalization of editor text before it is written.
    /// Text written as UTF-8 is normalized to UseNormalization; bForceNormalization extends this to
    /// every encoding. With g880SpecialRules on MARC 21 data, 880 lines (alternate scripts) are kept
    /// composed (FormC) so that scripts such as Hangul are not split into jamo.
    /// </summary>
    public static class StringNormalizations
    {
        public static bool bForceNormalization { get; set; }
        public static bool g880SpecialRules { get; set; }
        public static bool IsMARC21Format { get; set; } = true;
        public static NormalizationForm UseNormalization { get; set; } = NormalizationForm.FormC;

        /// <summary>
        /// True when normalization is forced or the encoding is UTF-8 (code page 65001); a null
        /// encoding counts only when forced.
        /// </summary>
        private static bool Applies(Encoding pEncoding)
        {
            return bForceNormalization || (pEncoding != null && pEncoding.CodePage == 65001);
        }

        private static string Normalize(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText;
            }
            // The line-by-line path is taken only when an 880 line may exist and the target form
            // is not FormC, because with FormC the whole text ends up composed anyway. This search
            // looks anywhere in the text, while the test below needs the tag at the start of a
            // line.
            bool b880 = g880SpecialRules && IsMARC21Format && sText.IndexOf("=880", StringComparison.Ordinal) > -1
                && UseNormalization != NormalizationForm.FormC;
            if (!b880)
            {
                return sText.IsNormalized(UseNormalization) ? sText : sText.Normalize(UseNormalization);
            }
            StringBuilder sb = new StringBuilder(sText.Length);
            int iStart = 0;
            while (iStart < sText.Length)
            {
                // Each slice keeps its trailing newline, so line endings pass through unchanged,
                // including a carriage return before the newline. With FormD, "=245  a\n=880  b"
                // gives a decomposed first slice and a composed second slice, which ends at the
                // end of the text.
                int iEnd = sText.IndexOf('\n', iStart);
                iEnd = iEnd < 0 ? sText.Length : iEnd + 1;
                string sLine = sText.Substring(iStart, iEnd - iStart);
                sb.Append(sLine.StartsWith("=880") ? sLine.Normalize(NormalizationForm.FormC) : sLine.Normalize(UseNormalization));
                iStart = iEnd;
            }
            return sb.ToString();
        }

        public static string WrapNormalization(this string sText, Encoding pEncoding)
        {
            if (sText == null || !Applies(pEncoding))
            {
                return sText;
            }
            return Normalize(sText);
        }

        public static byte[] WrapNormalization(byte[] bData, Encoding pEncoding, int iLength)
        {
            if (bData == null)
            {
                return new byte[0];
            }
            // The length is clamped to the array, so a negative value gives zero bytes and an
            // oversized one gives the whole array.
            iLength = Math.Max(0, Math.Min(iLength, bData.Length));
            if (!Applies(pEncoding))
            {
                byte[] bOut = new byte[iLength];
                Array.Copy(bData, bOut, iLength);
                return bOut;
            }
            // A null encoding gets this far only when normalization is forced, and it is then read
            // as UTF-8 without a byte order mark.
            Encoding objEnc = pEncoding ?? new UTF8Encoding(false);
            int iSkip = 0;
            // A leading UTF-8 byte order mark is kept out of decoding and normalization, and the
            // same three bytes are put back in front of the re-encoded text; for 10 bytes starting
            // EF BB BF, seven are decoded.
            if (objEnc.CodePage == 65001 && iLength >= 3 && bData[0] == 0xEF && bData[1] == 0xBB && bData[2] == 0xBF)
            {
                iSkip = 3;
            }
            string sText = objEnc.GetString(bData, iSkip, iLength - iSkip);
            byte[] bText = objEnc.GetBytes(Normalize(sText));
            if (iSkip == 0)
            {
                return bText;
            }
            byte[] bResult = new byte[bText.Length + 3];
            Array.Copy(bData, bResult, 3);
            Array.Copy(bText, 0, bResult, 3, bText.Length);
            return bResult;
        }

        /// <summary>
        /// Copies sSource to sDest in pEncoding, normalizing the text on the way.
        /// </summary>
        public static void NormalizeFile(string sSource, string sDest, Encoding pEncoding)
        {
            if (pEncoding == null)
            {
                pEncoding = new UTF8Encoding(false);
            }
            // The reader may switch to an encoding named by a byte order mark in the source, but
            // pEncoding still decides whether normalization happens.
            using (StreamReader objReader = new StreamReader(sSource, pEncoding, true))
            using (StreamWriter objWriter = new StreamWriter(sDest, false, pEncoding))
            {
                char[] cBuffer = new char[65536];
                StringBuilder sbPending = new StringBuilder();
                int iRead;
                while ((iRead = objReader.Read(cBuffer, 0, cBuffer.Length)) > 0)
                {
                    sbPending.Append(cBuffer, 0, iRead);
                    string sData = sbPending.ToString();
                    // Only text up to the last newline is written, and the rest waits for the next
                    // read, so no line is split between two chunks. This keeps combining marks
                    // with their base characters and keeps each 880 line whole for the line test.
                    // A chunk without a newline simply adds to the pending text.
                    int iLast = sData.LastIndexOf('\n');
                    if (iLast < 0)
                    {
                        continue;
                    }
                    objWriter.Write(sData.Substring(0, iLast + 1).WrapNormalization(pEncoding));
                    sbPending.Clear();
                    sbPending.Append(sData, iLast + 1, sData.Length - iLast - 1);
                }
                if (sbPending.Length > 0)
                {
                    objWriter.Write(sbPending.ToString().WrapNormalization(pEncoding));
                }
            }
        }
    }
}
