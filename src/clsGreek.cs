using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Classical Greek to and from its ALA-LC romanization, letter by letter. Accents and the
    /// smooth breathing are not romanized; the rough breathing becomes an initial h.
    /// </summary>
    public class clsGreek
    {
        private static readonly string[] arrLetters = new string[]
        {
            "γγ", "ng", "γκ", "nk", "γξ", "nx", "γχ", "nch", "αυ", "au", "ευ", "eu", "ηυ", "\u0113u",
            "ου", "ou", "υι", "ui", "ῥ", "rh", "αϋ", "a\u00FF", "εϋ", "e\u00FF", "οϋ", "o\u00FF",
            "α", "a", "β", "b", "γ", "g", "δ", "d", "ε", "e", "ζ", "z", "η", "\u0113", "θ", "th",
            "ι", "i", "ϊ", "\u00EF", "κ", "k", "λ", "l", "μ", "m", "ν", "n", "ξ", "x", "ο", "o",
            "π", "p", "ρ", "r", "σ", "s", "ς", "s", "τ", "t", "υ", "y", "ϋ", "\u00FF", "φ", "ph",
            "χ", "ch", "ψ", "ps", "ω", "\u014D", "ϝ", "w"
        };

        // Romanized initial h before a vowel or diphthong: the vowel with a rough breathing.
        private static readonly string[] arrFromLatin = new string[]
        {
            "αι\u0314", "hai", "ει\u0314", "hei", "οι\u0314", "hoi", "υι\u0314", "hui", "αυ\u0314", "hau",
            "ευ\u0314", "heu", "ηυ\u0314", "h\u0113u", "ου\u0314", "hou", "α\u0314", "ha", "ε\u0314", "he",
            "η\u0314", "h\u0113", "ι\u0314", "hi", "ο\u0314", "ho", "υ\u0314", "hy", "ω\u0314", "h\u014D",
            "υ", "u"
        };

        public string Greek2Transliterated(string sText)
        {
            if (string.IsNullOrEmpty(sText))
            {
                return sText ?? "";
            }
            string sWork = sText.Normalize(NormalizationForm.FormD);
            // A word-initial vowel or diphthong with a rough breathing gets a marker, kept through
            // the conversion and turned into h (or H) afterwards.
            sWork = Regex.Replace(sWork, @"(?<![\p{L}\p{M}])([αεηιουω]\p{M}*(?:[ιυ]\p{M}*)?)", m => m.Value.IndexOf('\u0314') > -1 ? "\u0001" + m.Value.Replace("\u0314", "") : m.Value, RegexOptions.IgnoreCase);
            sWork = Regex.Replace(sWork, "[\u0300\u0301\u0313\u0342\u0345]", "");
            string sOut = clsTransliteration.Convert(sWork.Normalize(NormalizationForm.FormC), true, arrLetters);
            sOut = Regex.Replace(sOut, "\u0001(\\p{Lu})(?!\\p{Lu})", m => "H" + m.Groups[1].Value.ToLowerInvariant());
            sOut = Regex.Replace(sOut, "\u0001(?=\\p{Lu})", "H");
            return sOut.Replace("\u0001", "h");
        }

        public string Transliterated2Greek(string sText)
        {
            string sOut = clsTransliteration.Convert(sText, false, arrFromLatin, arrLetters);
            return Regex.Replace(sOut, "σ(?![\\p{L}\\p{M}])", "ς");
        }
    }
}
