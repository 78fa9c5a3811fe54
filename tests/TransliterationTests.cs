/*
 * Drives the editor's transliteration windows through Harness sessions and calls the script tables
 * directly, checking conversions in both directions. Window tests set the source text, press
 * cmdProcess and read the printed destination. Full-file runs rewrite the editor's records and
 * load them back. Fields that start with = gain a $6 link between the original field and its
 * romanized 880.
 */
using System;
using Xunit;

namespace Tests
{
    public class TransliterationTests
    {
        [Fact]
        public void RussianWithSoftSignAndYoGoesToRomanizationAndBack()
        {
            Harness.NewHome();
            // The second run feeds the first run's expected output back in, so the pair checks the
            // round trip.
            string sOut = Harness.Run(Harness.Wizard + "click MarcEditorButton\nclick fromRussianMenu\nset txtSourceData Пьёт Щукин\nclick cmdProcess\nshow\nclose\n"
                + "click toRussianMenu\nset txtSourceData P\u02B9\u00EBt Shchukin\nclick cmdProcess\nshow\nquit\n");

            // IndexOf finds the first printed destination and LastIndexOf the last one, so each
            // assert reads its own run.
            Assert.Contains("| P\u02B9\u00EBt Shchukin", sOut.Substring(sOut.IndexOf("txtDestinationData")));
            Assert.Contains("| Пьёт Щукин", sOut.Substring(sOut.LastIndexOf("txtDestinationData")));
            Assert.Contains("alert: : Results have been copied to the clipboard", sOut);
        }

        [Fact]
        public void GreekRecordGetsALinked880AndArabicLettersAreRomanized()
        {
            Harness.NewHome();
            // The \n inside the set text becomes a line break in the source box, giving two
            // fields. The 245 is linked to its 880 with 01.
            string sOut = Harness.Run(Harness.Wizard + "click MarcEditorButton\nclick fromGreekTransliterate\nset txtSourceData =245  10$aὍμηρος ἄγγελος\\n=500  \\\\$aΣημείωση\nclick cmdProcess\nshow\nclose\n"
                + "click fromGreekTransliterate\nset txtSourceData Ὅμηρος\nclick cmdProcess\nshow\nclose\n"
                + "click mnuToolsTransliterateFromArabic\nset txtSourceData كِتاب محمّد سهل\nclick cmdProcess\nshow\nquit\n");

            string sGreek = sOut.Substring(sOut.IndexOf("txtDestinationData"));
            Assert.Contains("| =245  10$6880-01$aὍμηρος ἄγγελος", sGreek);
            Assert.Contains("| =500  \\\\$aΣημείωση", sGreek);
            Assert.Contains("| =880  10$6245-01$aHom\u0113ros angelos", sGreek);
            // Text without a leading "=" takes the plain path.
            Assert.Contains("| Hom\u0113ros\n", sGreek);
            // A shadda doubles its letter; a prime parts s+h from the digraph sh.
            Assert.Contains("| kit\u0101b m\u1E25mmd", sOut.Substring(sOut.LastIndexOf("txtDestinationData")));
            Assert.Contains("s\u02B9hl", sOut.Substring(sOut.LastIndexOf("txtDestinationData")));
        }

        [Fact]
        public void WholeEditorFileGetsLinked880FieldsAndIsLoadedBack()
        {
            Harness.NewHome();
            // The existing 880 with link 09 is replaced: the new pair uses 01, and the old 880
            // text no longer appears.
            string sOut = Harness.Run(Harness.Wizard + "click MarcEditorButton\nset rEdit =LDR  00000nam  2200000   4500\\n=245  10$6880-09$aВойна и мир\\n=880  10$6245-09$aстарое\\n\n"
                + "click fromRussianMenu\ncheck ckProcessFullFile on\nclick cmdProcess\nwindows\nshow\nquit\n");

            Assert.Contains("alert: : Updated file has been loaded.", sOut);
            // Once the file is loaded, the transliteration window no longer appears in the window
            // list.
            Assert.DoesNotContain("frmTransliterate", sOut.Substring(sOut.IndexOf("Updated file")));
            Assert.Contains("  | =245  10$6880-01$aВойна и мир\n  | =880  10$6245-01$aVo\u012Dna i mir\n", sOut.Replace("\r", ""));
            Assert.DoesNotContain("старое", sOut.Substring(sOut.IndexOf("Updated file")));
        }

        [Fact]
        public void SerbianRecordGetsLatin880sAndLatinTextGetsCyrillicFromBothMenuItems()
        {
            Harness.NewHome();
            // The first run romanizes a whole record. toSerbianMenuItem then turns a Latin field
            // into a Cyrillic 880, and the last run gives Latin for plain Cyrillic text.
            string sOut = Harness.Run(Harness.Wizard + "click MarcEditorButton\nset rEdit =LDR  00000nam  2200000   4500\\n=100  1\\$aЂорђевић, Љубиша\\n=245  10$aЊегош\\n\n"
                + "click frmSerbianMenuItem\ncheck ckProcessFullFile on\nclick cmdProcess\nshow\nclick toSerbianMenuItem\nset txtSourceData =245  10$aD\u017Eak\nclick cmdProcess\nshow\nclose\n"
                + "click frmSerbianMenuItem\nset txtSourceData Ћуприја\nclick cmdProcess\nshow\nquit\n");

            // Each field gets its own link number in field order: 01 for the 100 and 02 for the
            // 245.
            Assert.Contains("  | =880  1\\$6100-01$a\u0110or\u0111evi\u0107, Ljubi\u0161a\n  | =880  10$6245-02$aNjego\u0161\n", sOut.Replace("\r", ""));
            Assert.Contains("| =880  10$6245-01$aЏак", sOut);
            Assert.Contains("| \u0106uprija", sOut.Substring(sOut.LastIndexOf("txtDestinationData")));
        }

        [Fact]
        public void TablesKeepCapitalsAndPartLettersThatWouldReadAsADigraph()
        {
            // Digraphs in an all-capital word come out in capitals, and the tie bar, prime and
            // middle dot keep apart letters that would otherwise read as one digraph. Each pair of
            // asserts converts one way and then back.
            Assert.Equal("SHCHUKIN T\u0361sar\u02B9", new Mac_MarcEdit.clsRussian().Russian2Transliterated("ЩУКИН Царь"));
            Assert.Equal("ЩУКИН Царь", new Mac_MarcEdit.clsRussian().Transliterated2Russian("SHCHUKIN T\u0361sar\u02B9"));
            Assert.Equal("Z\u00B7hurs\u02B9ky\u012D Zhuk", new Mac_MarcEdit.clsUkrainian().Ukrainian2Transliterated("Згурський Жук"));
            Assert.Equal("Згурський Жук", new Mac_MarcEdit.clsUkrainian().Transliterated2Ukrainian("Z\u00B7hurs\u02B9ky\u012D Zhuk"));
            // The reverse table restores the breathing on the capital but not the accent.
            Assert.Equal("Ὁμηρος", new Mac_MarcEdit.clsGreek().Transliterated2Greek("Hom\u0113ros"));
        }

        [Fact]
        public void SelectedArabicTextRunsOnceOnTheFullFileAndSpecialUndoBringsItBack()
        {
            Harness.NewHome();
            // pick rEdit selects the word in the editor, yet with ckProcessFullFile on the whole
            // file is processed once.
            string sOut = Harness.Run(Harness.Wizard + "click MarcEditorButton\nset rEdit =LDR  00000nam  2200000   4500\\n=245  10$aكتاب\\n\npick rEdit كتاب\n"
                + "click mnuToolsTransliterateFromArabic\ncheck ckProcessFullFile on\nclick cmdProcess\nclick mnuEditSpecialUndo\nshow\nquit\n");

            // Splitting into two parts means the message appears exactly once.
            Assert.Equal(2, sOut.Split("Updated file has been loaded.").Length);
            // Texts(sOut)[0] is the only show, taken after special undo, and holds the original
            // record without its trailing newlines.
            Assert.Equal("=LDR  00000nam  2200000   4500\n=245  10$aكتاب", Harness.Texts(sOut)[0]);
        }
    }
}
