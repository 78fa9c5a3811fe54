using System;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Serbian Cyrillic to and from its ALA-LC romanization, letter by letter.
    /// </summary>
    public class clsSerbian
    {
        // Pairs: letter, romanization (lowercase; capitals follow the source).
        private static readonly string[] arrLetters = new string[]
        {
            "а", "a", "б", "b", "в", "v", "г", "g", "д", "d", "ђ", "\u0111", "е", "e", "ж", "\u017E",
            "з", "z", "и", "i", "ј", "j", "к", "k", "л", "l", "љ", "lj", "м", "m", "н", "n", "њ", "nj",
            "о", "o", "п", "p", "р", "r", "с", "s", "т", "t", "ћ", "\u0107", "у", "u", "ф", "f", "х", "h",
            "ц", "c", "ч", "\u010D", "џ", "d\u017E", "ш", "\u0161"
        };

        public string Serbian2Transliterated(string sText)
        {
            return clsTransliteration.Convert(sText, true, arrLetters);
        }

        public string Transliterated2Serbian(string sText)
        {
            return clsTransliteration.Convert(sText, false, arrLetters);
        }
    }
}
