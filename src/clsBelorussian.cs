using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Belarusian Cyrillic to and from its ALA-LC romanization, letter by letter.
    /// </summary>
    public class clsBelorussian
    {
        // Pairs: letter, romanization (lowercase; capitals follow the source).
        private static readonly string[] arrLetters = new string[]
        {
            "а", "a", "б", "b", "в", "v", "г", "h", "ґ", "g", "д", "d", "е", "e", "ё", "\u00EB",
            "ж", "zh", "з", "z", "і", "i", "й", "\u012D", "к", "k", "л", "l", "м", "m", "н", "n",
            "о", "o", "п", "p", "р", "r", "с", "s", "т", "t", "у", "u", "ў", "\u016D", "ф", "f",
            "х", "kh", "ц", "t\u0361s", "ч", "ch", "ш", "sh", "ы", "y", "ь", "\u02B9", "э", "\u0117",
            "ю", "i\u0361u", "я", "i\u0361a", "\u2019", "\u02BA", "\u02BC", "\u02BA", "'", "\u02BA",
            // A middle dot keeps two letters apart where they would read as one digraph.
            "зг", "z\u00B7h", "кг", "k\u00B7h", "сг", "s\u00B7h", "цг", "t\u0361s\u00B7h"
        };

        public string Belorussian2Transliterated(string sText)
        {
            return clsTransliteration.Convert(sText, true, arrLetters);
        }

        public string Transliterated2Belorussian(string sText)
        {
            return clsTransliteration.Convert(sText, false, arrLetters);
        }
    }
}
