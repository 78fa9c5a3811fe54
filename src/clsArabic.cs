using System;
using System.Text.RegularExpressions;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Arabic to and from its ALA-LC romanization, letter by letter: the written consonants and
    /// vowel signs; a shadda doubles its consonant.
    /// </summary>
    public class clsArabic
    {
        private static readonly string[] arrLetters = new string[]
        {
            "ء", "\u02BC", "آ", "\u02BC\u0101", "أ", "\u02BC", "إ", "\u02BC", "ؤ", "\u02BC", "ئ", "\u02BC",
            "ا", "\u0101", "ب", "b", "ت", "t", "ث", "th", "ج", "j", "ح", "\u1E25", "خ", "kh", "د", "d",
            "ذ", "dh", "ر", "r", "ز", "z", "س", "s", "ش", "sh", "ص", "\u1E63", "ض", "\u1E0D", "ط", "\u1E6D",
            "ظ", "\u1E93", "ع", "\u02BB", "غ", "gh", "ف", "f", "ق", "q", "ك", "k", "ل", "l", "م", "m",
            "ن", "n", "ه", "h", "ة", "h", "و", "w", "ي", "y", "ى", "\u00E1",
            // A prime keeps two letters apart where they would read as one digraph.
            "ته", "t\u02B9h", "ده", "d\u02B9h", "سه", "s\u02B9h", "كه", "k\u02B9h",
            "\u064Eا", "\u0101", "\u064Eى", "\u00E1", "\u064Fو", "\u016B", "\u0650ي", "\u012B",
            "\u064E", "a", "\u0650", "i", "\u064F", "u", "\u0670", "\u0101",
            "٠", "0", "١", "1", "٢", "2", "٣", "3", "٤", "4", "٥", "5", "٦", "6", "٧", "7", "٨", "8", "٩", "9",
            "،", ",", "؛", ";", "؟", "?"
        };

        // Signs that are romanized but not restored: tanwin, sukun, tatweel.
        private static readonly string[] arrToLatin = new string[]
        {
            "\u064B", "an", "\u064C", "un", "\u064D", "in", "\u0652", "", "\u0640", ""
        };

        public string Arabic2Transliterated(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText ?? "";
            }
            string sWork = Regex.Replace(sText.Normalize(System.Text.NormalizationForm.FormC), "(\\p{Lo})([\u064B-\u0650]*)\u0651", "$1$1$2");
            string sOut = clsTransliteration.Convert(sWork, true, arrLetters, arrToLatin);
            // An initial hamza is not romanized.
            return Regex.Replace(sOut, "(?<![\\p{L}\\p{M}])\u02BC(?=\\p{L})", "");
        }

        public string Transliterated2Arabic(string sText)
        {
            return clsTransliteration.Convert(sText, false, arrLetters);
        }
    }
}
