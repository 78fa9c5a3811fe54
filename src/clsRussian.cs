/*
 * Converts Russian text both ways with a single table of letter pairs, and the two methods differ
 * only in the bool they pass to clsTransliteration.Convert.
 */
using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Russian Cyrillic to and from its ALA-LC romanization, letter by letter.
    /// </summary>
    public class clsRussian
    {
        // Pairs: letter, romanization (lowercase; capitals follow the source).
        private static readonly string[] arrLetters = new string[]
        {
            "а", "a", "б", "b", "в", "v", "г", "g", "д", "d", "е", "e", "ё", "\u00EB", "ж", "zh",
            "з", "z", "и", "i", "й", "\u012D", "к", "k", "л", "l", "м", "m", "н", "n", "о", "o",
            "п", "p", "р", "r", "с", "s", "т", "t", "у", "u", "ф", "f", "х", "kh", "ц", "t\u0361s",
            "ч", "ch", "ш", "sh", "щ", "shch", "ъ", "\u02BA", "ы", "y", "ь", "\u02B9", "э", "\u0117",
            "ю", "i\u0361u", "я", "i\u0361a", "і", "\u012B", "ѣ", "i\u0361e", "ѳ", "\u1E1F", "ѵ", "\u1E8F"
        };

        /// <summary>
        /// Null or empty text goes straight to Convert, because this method has no guard of its
        /// own, unlike the Arabic and Greek converters.
        /// </summary>
        public string Russian2Transliterated(string sText)
        {
            return clsTransliteration.Convert(sText, true, arrLetters);
        }

        /// <summary>
        /// The table is the same one the forward method uses, so a pair added to arrLetters changes
        /// both directions.
        /// </summary>
        public string Transliterated2Russian(string sText)
        {
            return clsTransliteration.Convert(sText, false, arrLetters);
        }
    }
}
