using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Bulgarian Cyrillic to and from its ALA-LC romanization, letter by letter.
    /// </summary>
    public class clsBulgarian
    {
        // Pairs: letter, romanization (lowercase; capitals follow the source).
        private static readonly string[] arrLetters = new string[]
        {
            "а", "a", "б", "b", "в", "v", "г", "g", "д", "d", "е", "e", "ж", "zh", "з", "z",
            "и", "i", "й", "\u012D", "к", "k", "л", "l", "м", "m", "н", "n", "о", "o", "п", "p",
            "р", "r", "с", "s", "т", "t", "у", "u", "ф", "f", "х", "kh", "ц", "t\u0361s", "ч", "ch",
            "ш", "sh", "щ", "sht", "ъ", "\u016D", "ь", "\u02B9", "ю", "i\u0361u", "я", "i\u0361a",
            "ѣ", "i\u0361e"
        };

        public string Bulgarian2Transliterated(string sText)
        {
            return clsTransliteration.Convert(sText, true, arrLetters);
        }

        public string Transliterated2Bulgarian(string sText)
        {
            return clsTransliteration.Convert(sText, false, arrLetters);
        }
    }
}
