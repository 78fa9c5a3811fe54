/*
 * Drives the MARC editor's Edit, Tools and Record menu actions end to end. Each test builds
 * mnemonic record text and passes it to Harness with a script of click, set, pick, answer and show
 * commands. It then checks the editor texts that Harness.Texts pulls from the output, the alerts
 * in the raw output, or files written under HOME. Ids and Tags read results back as 001 values in
 * record order and as one record's tag sequence. Tests that need files or settings written after a
 * start call Harness.Edit directly, because Edit calls Harness.Started again first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class EditShortcutTests
    {
        /// <summary>
        /// Mnemonic leader line that starts most records here; each backslash stands for a blank,
        /// which is why the generic leader the record tools insert is compared with spaces instead.
        /// </summary>
        private const string LDR = "=LDR  00000nam\\a2200000\\a\\4500\n";

        // Opens a mnemonic file holding sRecords in the editor on a fresh HOME and runs the commands.
        private static string Edit(string sRecords, string sCommands)
        {
            Harness.Started();
            return Harness.Edit("t.mrk", sRecords, sCommands);
        }

        /// <summary>
        /// Lists every 001 value in the order its record appears, space-separated, so a sort or
        /// delete can be checked as one string such as "c3 c2 c1".
        /// </summary>
        private static string Ids(string sText)
        {
            return string.Join(" ", Regex.Matches(sText, "=001  (\\w+)").Select(m => m.Groups[1].Value));
        }

        /// <summary>
        /// Splits the text into records at blank lines and takes the one whose 001 line is sId
        /// followed by a line break, then lists that record's tags in order, LDR included. If no
        /// record matches, Array.Find gives null and Regex.Matches throws rather than returning an
        /// empty list.
        /// </summary>
        private static string Tags(string sText, string sId)
        {
            string sRecord = Array.Find(sText.Split("\n\n"), r => r.Contains("=001  " + sId + "\n"));
            return string.Join(" ", Regex.Matches(sRecord, "^=(\\w{3})", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void RecordToolsDeleteLimitMarkAndAddLeadersAndSpecialUndoBringsTheTextBack()
        {
            // Built as bytes so record r1 can carry a lone 0xFF, a byte that never occurs in valid
            // UTF-8, for the bad-UTF-8 delete to find; r2 has no leader for the generic-leader
            // insert, r3 holds two 945s for the field limit, and r4 is the third record left for
            // the range delete.
            byte[] bBad = Encoding.UTF8.GetBytes(LDR + "=001  r1\n=245  10$aBad ");
            byte[] bRest = Encoding.UTF8.GetBytes("\n\n=001  r2\n=245  10$aNo leader\n\n" + LDR + "=001  r3\n=945  \\\\$a1\n=945  \\\\$a2\n\n" + LDR + "=001  r4\n\n");
            byte[] bFile = new byte[bBad.Length + 1 + bRest.Length];
            bBad.CopyTo(bFile, 0);
            bFile[bBad.Length] = 0xFF;
            bRest.CopyTo(bFile, bBad.Length + 1);
            // The raw bytes go to disk here, and Harness.Edit gets null records so it opens the
            // file exactly as written.
            Harness.Started();
            File.WriteAllBytes(Path.Combine(Harness.Home, "t.mrk"), bFile);
            // The bare cmdOK after the first limit and range clicks gives empty input; the limit
            // one raises the blank-input alert and is rerun with 945=1. The range delete with 3
            // removes the third remaining record, r4. Marking then adds the record-number headers
            // in the first show, and Special Undo takes them away again.
            string sOut = Harness.Edit("t.mrk", null, "click mnuEditDeleteRecordByBadUTF8\nset txtInput 245\nclick cmdOK\nclick mnuEditShortcutsFieldInsertGenericLDR\nclick cmdOK\n"
                + "click mnuEditFieldEditsLimitFieldNumber\nclick cmdOK\nclick mnuEditFieldEditsLimitFieldNumber\nset txtInput 945=1\nclick cmdOK\n"
                + "click mnuEditDeleteRecordByRange\nclick cmdOK\nclick mnuEditDeleteRecordByRange\nset txtInput 3\nclick cmdOK\nclick mnuEditShortcutsMarkRecords\nshow\nclick mnuEditSpecialUndo\nshow\n");

            List<string> lTexts = Harness.Texts(sOut);
            // r1 went to the bad-data file and r4 to the range delete.
            Assert.Equal("r2 r3", Ids(lTexts[0]));
            // r2 now starts with the inserted generic leader, whose blanks are spaces, and marking
            // numbered it record 1.
            Assert.Contains("# Record Number: 1\n\n=LDR  00000nam  2200000   4500\n=001  r2\n", lTexts[0]);
            // r3 keeps its first 945 under the 945=1 limit.
            Assert.Contains("# Record Number: 2\n\n" + LDR + "=001  r3\n=945  \\\\$a1", lTexts[0]);
            Assert.Contains("alert: User Input Error: Field/limit data cannot be left blank", sOut);
            // The record dropped for bad UTF-8 is written to a file in HOME whose name starts with
            // t.mrk_bad.
            Assert.Contains("=001  r1", File.ReadAllText(Directory.GetFiles(Harness.Home, "t.mrk_bad*")[0]));
            Assert.Equal("r2 r3", Ids(lTexts[1]));
            // After Special Undo the headers are gone while the deletions stay.
            Assert.DoesNotContain("# Record Number", lTexts[1]);
        }

        [Fact]
        public void CleaningToolsFixCharactersPunctuationEntitiesMnemonicsAndEmptyFields()
        {
            // One record exercises each cleaner: curly quotes for the smart-character clear, a 245
            // with a slash before $c and a period ending $c for the ISBD clean, &amp; for the
            // entity replace, (dollar} for the mnemonic fix and an empty 500 $a for the
            // empty-field removal. Each answer 2 line is queued for the prompt raised by the click
            // after it.
            string sOut = Edit(LDR + "=001  c1\n=245  14$aThe \u201Csmart\u201D title &amp; more /$cby Ann Zeta.\n=500  \\\\$a\n=650  \\0$aCats (dollar} dogs.\n\n",
                "answer 2\nclick mnuEditShortCutsClearSmartCharacters\nanswer 2\nclick mnuEditShortcutCleanISBD\nclick mnuEditShortCutsReplaceHTMLEntities\n"
                + "click mnuEditShortCutMnemonicErrors\nclick mnuToolsRemoveEmptyFields_Subfields\nshow\nclick mnuEditSpecialUndo\nshow\n");

            List<string> lTexts = Harness.Texts(sOut);
            // After all five cleaners: straight quotes, the space-slash and the period ending $c
            // gone, & decoded, {dollar} repaired, the empty 500 dropped, while the 650's final
            // period is left in place.
            Assert.Equal(LDR + "=001  c1\n=245  14$aThe \"smart\" title & more$cby Ann Zeta\n=650  \\0$aCats {dollar} dogs.", lTexts[0]);
            // Special Undo restores the text from before the cleaners, empty 500 included.
            Assert.Contains("=500  \\\\$a\n", lTexts[1]);

            // A rules line of two columns is skipped, as a task skips it; the others still run.
            File.WriteAllText(Path.Combine(Harness.Home, "marcedit35", "configs", "remove_isbd_punc.txt"), "245$c\t\\.\\s*$\n245$a\t\\s*[/:;=]\\s*$\t\n");
            // Harness.Edit is called directly so the rules file just written under this HOME stays
            // in force. Only the three-column 245$a rule applies, so the space and slash ending $a
            // go while the period ending $c stays.
            sOut = Harness.Edit("t.mrk", LDR + "=245  10$aTitle /$cby me.\n\n", "answer 2\nclick mnuEditShortcutCleanISBD\nshow\n");
            Assert.Equal(LDR + "=245  10$aTitle$cby me.", Harness.Texts(sOut)[0]);

            // Pipe-delimited lines with spaced subfields: normalizing turns each into =tag, two
            // indicators with a blank written as a backslash, and $code with the spaces around the
            // delimiter dropped; removing blank lines collapses the run of empty lines into one
            // record break.
            sOut = Edit("245 10 |a Loose title / |c by someone.\n100 1  |a Smith, John.\n\n\n\n245 00 |a Another.\n", "click mnuToolsNormalizeLC\nclick mnuToolsRemoveBlankLines\nshow\n");
            // The space before the slash inside $a is kept; only the spaces touching each |code
            // go.
            Assert.Equal("=245  10$aLoose title /$cby someone.\n=100  1\\$aSmith, John.\n\n=245  00$aAnother.", Harness.Texts(sOut)[0]);

            // Lines using _ as the subfield delimiter, ^ to end a field and ` to end the record;
            // normalizing makes $ subfields, drops those marks and writes the 650's blank first
            // indicator as a backslash.
            sOut = Edit("245 10_aMicro title /_cby me.^\n650  0_aCats.^`\n", "click mnuToolsNormalizeMicrolif\nshow\n");
            Assert.Equal("=245  10$aMicro title /$cby me.\n=650  \\0$aCats.", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void FixMnemonicErrorsRepairsEveryNameTheCharacterTableKnows()
        {
            // Each brace pair with one wrong side is repaired when it holds a name the table
            // knows, such as acute, grave, dollar or copy, while (Cats} is left alone because Cats
            // is no such name.
            string sOut = Edit(LDR + "=500  \\\\$aR{acute)esum(grave} {dollar) (copy} (Cats}\n\n", "click mnuEditShortCutMnemonicErrors\nshow\n");

            Assert.Equal(LDR + "=500  \\\\$aR{acute}esum{grave} {dollar} {copy} (Cats}", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void CaseChangesWorkOnTheFieldAndSubfieldAskedFor()
        {
            // Each case command is asked for one field and subfield and must touch only that one:
            // upper on 245$a, lower on 100$a, initial on 245$b, title on 245$c and capitalize
            // initial on 500$a. The last two uppercase runs give empty input and a bare tag, which
            // only raise alerts.
            string sOut = Edit(LDR + "=100  1\\$aZETA, Ann.\n=245  10$athe Title$bsub TITLE$cby ann zeta\n=500  \\\\$alower start\n\n",
                "click mnuEditChangeCasetoUpper\nset txtInput 245$a\nclick cmdOK\nclick mnuEditChangeCasetoLower\nset txtInput 100$a\nclick cmdOK\n"
                + "click mnuEditChangeCaseInitial\nset txtInput 245$b\nclick cmdOK\nclick mnuEditChangeCaseTitle\nset txtInput 245$c\nclick cmdOK\n"
                + "click mnuEditChangeCaseCapitalizeInitial\nset txtInput 500$a\nclick cmdOK\nclick mnuEditChangeCasetoUpper\nclick cmdOK\n"
                + "click mnuEditChangeCasetoUpper\nset txtInput 245\nclick cmdOK\nshow\n");

            // Worked results: "sub TITLE" becomes "Sub title" with the rest lowered, "by ann zeta"
            // becomes "By Ann Zeta", and "lower start" gets only its first letter raised.
            Assert.Equal(LDR + "=100  1\\$azeta, ann.\n=245  10$aTHE TITLE$bSub title$cBy Ann Zeta\n=500  \\\\$aLower start", Harness.Texts(sOut)[0]);
            // The empty input and the tag-only 245 each stop with their own alert and leave the
            // text as checked above.
            Assert.Contains("alert: User Input Error: Field/Subfield cannot be left blank", sOut);
            Assert.Contains("alert: User Input Error: Function requires a field/subfield pair.", sOut);
        }

        [Fact]
        public void CaseChangesKeepTheCharacterNamesInBraces()
        {
            // The letters around the character names are raised while the names inside braces keep
            // their lower case.
            string sOut = Edit(LDR + "=245  10$aR{acute}esum{acute}e\n\n", "click mnuEditChangeCasetoUpper\nset txtInput 245$a\nclick cmdOK\nshow\n");

            Assert.Equal(LDR + "=245  10$aR{acute}ESUM{acute}E", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void TitleCaseKeepsACharacterNameInItsWord()
        {
            // The brace names sit inside the word, so only its first letter is raised and not the
            // e after {acute}; du and jour get capitals as separate words.
            string sOut = Edit(LDR + "=245  10$ar{acute}esum{acute}e du jour\n\n", "click mnuEditChangeCaseTitle\nset txtInput 245$a\nclick cmdOK\nshow\n");

            Assert.Equal(LDR + "=245  10$aR{acute}esum{acute}e Du Jour", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void NumbersAddTheIsbn13OfAnIsbn10AndConvert034ToDecimalDegrees()
        {
            // The first round takes each tool's default input with a bare cmdOK; after show, the
            // degrees tool gets 034:d, one coordinate instead of four, and ISBN-13 gets 020 with
            // no subfield, and both must refuse with an alert.
            string sOut = Edit(LDR + "=020  \\\\$a0306406152$q(pbk.)\n=034  1\\$aa$dW1234500$eW1230000$fN0450000$gN0443000\n\n",
                "click mnuEditShortCutISBN13\nclick cmdOK\nclick mnuEditEditShortCutsMathToDecimalDegrees\nclick cmdOK\nshow\n"
                + "click mnuEditEditShortCutsMathToDecimalDegrees\nset txtInput 034:d\nclick cmdOK\nclick mnuEditShortCutISBN13\nset txtInput 020\nclick cmdOK\n");

            // Worked numbers: 978030640615 weighted 1,3 alternately sums to 93, so the check digit
            // is 10 minus 3, giving 9780306406157 in a second 020 that keeps $q. W1234500 is 123
            // degrees 45 minutes, 123.75, negative for west; N0443000 is 44 plus 30/60, +044.5000.
            Assert.Equal(LDR + "=020  \\\\$a0306406152$q(pbk.)\n=020  \\\\$a9780306406157$q(pbk.)\n=034  1\\$aa$d-123.7500$e-123.0000$f+045.0000$g+044.5000", Harness.Texts(sOut)[0]);
            Assert.Contains("alert: : Function requires the definition of a field and four coordinates.", sOut);
            Assert.Contains("alert: User Input Error: Function requires a field/subfield pair.", sOut);
        }

        [Fact]
        public void AnIsbn13GetsNoPairedIsbn13()
        {
            // An ISBN already 13 digits long stays the only 020.
            string sOut = Edit(LDR + "=020  \\\\$a9780306406157\n\n", "click mnuEditShortCutISBN13\nclick cmdOK\nshow\n");

            Assert.Equal(LDR + "=020  \\\\$a9780306406157", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void DecimalDegreesAddTheMinutesAndSecondsToTheDegrees()
        {
            // Seconds count too: W0733015 is 73 + 30/60 + 15/3600 = 73.5042 west, and N0403045 is
            // 40 + 0.5 + 0.0125 = +040.5125, written to four places.
            string sOut = Edit(LDR + "=034  1\\$aa$dW0733015$eW0740000$fN0403045\n\n", "click mnuEditEditShortCutsMathToDecimalDegrees\nclick cmdOK\nshow\n");

            Assert.Equal(LDR + "=034  1\\$aa$d-073.5042$e-074.0000$f+040.5125", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void RecordsSortByEachOrderAndFieldsSortWithinRecords()
        {
            // Three records whose 100, 245, 090, 001 and 500 values each order differently, and c2
            // has its fields out of tag order, so every record sort gives its own id order and
            // every field sort its own tag order for c2.
            string sOut = Edit(LDR + "=245  14$aThe Zebra\n=100  1\\$aBeta\n=090  \\\\$aQA9\n=001  c2\n=500  \\\\$ac\n\n"
                + LDR + "=001  c3\n=090  \\\\$aQA123\n=100  1\\$aAlpha\n=245  10$aMiddle\n=500  \\\\$aa\n\n"
                + LDR + "=001  c1\n=090  \\\\$aQA76\n=100  1\\$aGamma\n=245  10$aApple\n=500  \\\\$ab\n\n",
                "click mnuRecordOrderAuthor\nshow\nclick mnuRecordOrderControlNumber\nshow\nclick mnuRecordOrderTitle\nshow\nclick mnuRecordOrderCallNumber\nshow\n"
                + "click mnuRecordOrderCustom\nset txtInput 500$a\nclick cmdOK\nshow\nclick mnuRecordSortWithin0xxFields\nshow\n"
                + "click mnuRecordSortWithinCustom\nset txtInput 245\nclick cmdOK\nshow\nclick mnuRecordSortWithinAllFields\nshow\n");

            List<string> lTexts = Harness.Texts(sOut);
            // By author 100$a: Alpha c3, Beta c2, Gamma c1.
            Assert.Equal("c3 c2 c1", Ids(lTexts[0]));
            Assert.Equal("c1 c2 c3", Ids(lTexts[1]));
            // By title: c2's 245 has second indicator 4, so "The " is skipped and Zebra sorts
            // after Apple (c1) and Middle (c3).
            Assert.Equal("c1 c3 c2", Ids(lTexts[2]));
            // Call numbers sort by their numbers, QA9 then QA76 then QA123, where plain text order
            // would put QA123 first.
            Assert.Equal("c2 c1 c3", Ids(lTexts[3]));
            // Custom key 500$a: a, b, c.
            Assert.Equal("c3 c1 c2", Ids(lTexts[4]));
            // Only the 0xx fields trade places: 001 and 090 swap within the two slots they held,
            // and 245 and 100 stay put.
            Assert.Equal("LDR 245 100 001 090 500", Tags(lTexts[5], "c2"));
            // The field named, 245, keeps its slot while the others fall into tag order around it.
            Assert.Equal("LDR 245 001 090 100 500", Tags(lTexts[6], "c2"));
            // Sorting all fields puts every tag in order after the leader.
            Assert.Equal("LDR 001 090 100 245 500", Tags(lTexts[7], "c2"));
        }

        [Fact]
        public void JobsKeepTheLastLineOfAFileEndingWithOneLineBreak()
        {
            string sHome = Harness.Started();
            string sIntegrations = Path.Combine(sHome, "marcedit35", "configs", "integrations.xml");
            // The ILS settings point the update at a directory under HOME, where the ILS job below
            // writes key2.mrk for the record whose 901 $a is key2.
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_name", "local");
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_hostname", sHome + "/ils");
            // Each job runs on editor text that ends with one line break, no blank line after it.
            string[] arrJobs = {
                LDR + "=001  i1\n=020  \\\\$a0306406152\n\n" + LDR + "=001  i2\n=020  \\\\$a0306406152\n", "click mnuEditShortCutISBN13\nclick cmdOK\nshow\n",
                LDR + "=001  d1\n=034  1\\$aa$dW1234500$eW1230000$fN0450000$gN0443000\n", "click mnuEditEditShortCutsMathToDecimalDegrees\nclick cmdOK\nshow\n",
                LDR + "=001  t1\n=500  \\\\$aOne.\n=500  \\\\$aTwo.\n", "click mnuEditEditShortcutsFindDuplicateTags\nset txtInput 500\nclick cmdOK\nshow\nclose\n",
                LDR + "=001  m1\n\n" + LDR + "=001  m2\n=500  \\\\$aOne.\n", "click mnuEditFieldEditsFindRecords\nset txtInput 500\nclick cmdOK\nshow\nclose\n",
                LDR + "=001  l1\n=500  \\\\$aOne.\n=500  \\\\$aTwo.\n=650  \\0$aSubject.\n", "click mnuEditFieldEditsLimitFieldNumber\nset txtInput 500=1\nclick cmdOK\nshow\n",
                LDR + "=001  s1\n=901  \\\\$akey1\n\n" + LDR + "=001  s2\n=901  \\\\$akey2\n", "click mnuILSUpdate\n",
                LDR + "=001  k1\n\n" + LDR + "=001  k2\n", "click mnuEditShortcutsMarkRecords\nshow\n" };
            // Each job becomes a set rEdit command with its line breaks written as \n so the whole
            // text fits on one command line, followed by the job's own commands; all jobs run one
            // after another in the same editor.
            string sCommands = "";
            for (int i = 0; i < arrJobs.Length; i += 2)
                sCommands += "set rEdit " + arrJobs[i].Replace("\n", "\\n") + "\n" + arrJobs[i + 1];
            string sOut = Harness.Edit("t.mrk", LDR + "=001  x\n\n", sCommands);

            List<string> lTexts = Harness.Texts(sOut);
            // Both records get an ISBN-13, the last one though its 020 ends the text.
            Assert.Contains("ISBN-13 Fields Created: 2", sOut);
            Assert.EndsWith("=001  i2\n=020  \\\\$a0306406152\n=020  \\\\$a9780306406157", lTexts[0]);
            Assert.EndsWith("=034  1\\$aa$d-123.7500$e-123.0000$f+045.0000$g+044.5000", lTexts[1]);
            // The find-records job must see the 500 on the text's last line, so no empty result is
            // reported.
            Assert.DoesNotContain("No items found.", sOut);
            // The duplicate-tag and find-records jobs each show a table with one matching record,
            // so only four editor texts are shown and lTexts[2] is the limit job.
            Assert.Equal(2, sOut.Split("(NSTableView): 1 rows").Length - 1);
            // 500=1 keeps the first 500 and the 650 that ends the text.
            Assert.EndsWith("=500  \\\\$aOne.\n=650  \\0$aSubject.", lTexts[2]);
            // The ILS job wrote the last record, whose key sits on the final line.
            Assert.True(File.Exists(sHome + "/ils/key2.mrk"));
            // Marking reaches the second record though no blank line follows it.
            Assert.EndsWith("# Record Number: 2\n\n" + LDR + "=001  k2", lTexts[3]);

            // Modify selected records, Save: the edited record and the last one keep their last lines.
            string sFile = "";
            // Five records with a 500 each; trimming and adding one break makes the file end on
            // r5's 500 line with a single line break.
            for (int i = 1; i <= 5; i++)
                sFile += LDR + "=001  r" + i + "\n=500  \\\\$aSee " + i + ".\n\n";
            // Row 1 of tableRecords is r2, as the replacement's 001 shows; the edited text
            // replaces it and Save writes it back into t.mrk.
            sOut = Harness.Edit("t.mrk", sFile.TrimEnd('\n') + "\n", "click mnuFileExtractSelected\npick tableRecords 1\nclick cmdProcess\nset rEdit "
                + LDR.Replace("\n", "\\n") + "=001  r2\\n=245  10$aEdited\\n=500  \\\\$aKept.\\n\nclick mnuFileSave\n");
            string sSaved = File.ReadAllText(sHome + "/t.mrk");
            Assert.Contains("=001  r2\n=245  10$aEdited\n=500  \\\\$aKept.\n", sSaved);
            Assert.Contains("=001  r5\n=500  \\\\$aSee 5.\n", sSaved);

            // Paging: page 2 of 150 records at 100 a page shows the last field, and a save keeps it.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", "recordsperpage", "100");
            StringBuilder sb = new StringBuilder();
            // 150 records at 100 a page put p101 to p150 on page 2, so p150's 500 is the last line
            // there.
            for (int i = 1; i <= 150; i++)
                sb.Append(LDR + "=001  p" + i + "\n=500  \\\\$aLast " + i + ".\n\n");
            // Next moves to page 2, Replace All renames p150 to q150 on it, and Save writes the
            // whole file back.
            sOut = Harness.Edit("big.mrk", sb.ToString().TrimEnd('\n') + "\n", "click cmdNext\nshow\nclick mnuEditReplace\nset txtReplaceFind p150\nset txtReplaceReplace q150\nclick cmdReplaceAll\nclose\nclick mnuFileSave\n");
            // The page shown before the replace ends with p150's 500 line.
            Assert.EndsWith("=001  p150\n=500  \\\\$aLast 150.", Harness.Texts(sOut)[0]);
            // The saved file keeps the renamed record's 500 with its line break.
            Assert.Contains("=001  q150\n=500  \\\\$aLast 150.\n", File.ReadAllText(sHome + "/big.mrk"));
        }

        [Fact]
        public void FixedFieldEditorWritesItsFieldIntoTheRecordAtTheCaret()
        {
            // A 40-character 008 in mnemonic form, backslashes for blanks, to be edited at index
            // 23.
            string s008 = "200101s2020\\\\\\\\xxu" + new string('\\', 11) + "000\\0\\eng\\d";
            // The book editor is asked for an 008 and its element at index 33 set to 1, then the
            // score editor for an 006 saved unchanged, then another editor given x, which must be
            // refused. Later an existing 008 is loaded and edited, and finally a short 008 under a
            // leader of type e is opened.
            string sOut = Edit(LDR + "=001  f1\n=245  10$aFixed\n\n",
                "click mnuEdit006Book\nset txtInput 008\nclick cmdOK\npick tblElements 33\nset txtValue 1\nclick cmdSave\n"
                + "click mnuEdit006Score\nset txtInput 006\nclick cmdOK\nclick cmdSave\nclick mnuEdit006SR\nset txtInput x\nclick cmdOK\nshow\n"
                + "set rEdit =008  " + s008 + "\nclick mnuEdit006Edit\npick tblElements 23\nset txtValue o\nclick cmdSave\nshow\n"
                + "set rEdit =LDR  00000cem\\a2200000\\a\\4500\\n=008  200101\npick rEdit 200101\nclick mnuEdit006Edit\nshow\n");

            List<string> lTexts = Harness.Texts(sOut);
            // A new 008 begins with the current date as yyMMdd, then blanks; the 1 set at index 33
            // lands after 6 date characters and 27 blanks, and 6 more blanks close the 40
            // characters.
            string sNew = DateTime.Now.ToString("yyMMdd") + new string('\\', 27) + "1" + new string('\\', 6);
            // The new 006 is c plus 17 blanks, 18 characters, and both new fields are placed in
            // tag order between 001 and 245.
            Assert.Equal(LDR + "=001  f1\n=006  c" + new string('\\', 17) + "\n=008  " + sNew + "\n=245  10$aFixed", lTexts[0]);
            Assert.Contains("alert: User input error: The insert field must be an 006 or 008 field.", sOut);
            // Only the character at index 23 changes, to o.
            Assert.Equal("=008  " + s008.Substring(0, 23) + "o" + s008.Substring(24), lTexts[1]);
            // A short 008 under a map's leader: the leader line is read whole, not cut to the 008's length.
            Assert.Contains("lblField (NSTextField): \"008 Map\"", sOut);
        }

        [Fact]
        public void ClipboardTextConvertsToMarc8MnemonicsAndBack()
        {
            Harness.Started();
            // The plain pasteboard type holds an é and a $5; conversion to MARC-8 mnemonics writes
            // é as {acute}e and must leave the dollar sign as typed.
            AppKit.NSPasteboard.GeneralPasteboard.SetStringForType("Caf\u00E9 $5", "NSStringPboardType");
            Harness.Run("click MarcEditorButton\nclick mnuEditConvertClipboard2Marc8\nquit\n");
            Assert.Equal("Caf{acute}e $5", AppKit.NSPasteboard.GeneralPasteboard.GetStringForType("NSStringPboardType"));

            // Converting back reads the mnemonic text the first run left on the pasteboard.
            Harness.Run("click MarcEditorButton\nclick mnuEditConvertClipboard2UTF8\nquit\n");
            // decomposed, as the settings' default (utfnotation kd) asks
            Assert.Equal("Cafe\u0301 $5", AppKit.NSPasteboard.GeneralPasteboard.GetStringForType("NSStringPboardType"));
        }

        [Fact]
        public void ARecordIsBuiltFromAWebPage()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so HttpListener can take that port on loopback.
            TcpListener objPort = new TcpListener(IPAddress.Loopback, 0);
            objPort.Start();
            string sUrl = "http://127.0.0.1:" + ((IPEndPoint)objPort.LocalEndpoint).Port + "/page/";
            objPort.Stop();
            HttpListener objServer = new HttpListener();
            objServer.Prefixes.Add(sUrl);
            objServer.Start();
            // Serves exactly one request with a page holding a title, an author meta tag and
            // comma-separated keywords, then closes the response; GetContext blocks until the
            // editor fetches the URL.
            Task.Run(() =>
            {
                HttpListenerContext objContext = objServer.GetContext();
                byte[] b = Encoding.UTF8.GetBytes("<html><head><title>A Local Page</title><meta name=\"author\" content=\"Doe, Jane\"><meta name=\"keywords\" content=\"tests, pages\"></head><body></body></html>");
                objContext.Response.OutputStream.Write(b, 0, b.Length);
                objContext.Response.Close();
            });
            string sOut = Edit(LDR + "=001  w1\n\n", "click mnuToolsGenerateMARCfromURL\nset txtInput " + sUrl + "\nclick cmdOK\nshow\n");
            // Stopped only after the editor run, once the page has been fetched.
            objServer.Stop();

            string sText = Harness.Texts(sOut)[0];
            // The title becomes a 245 ending in a period, with second indicator 2 for the two
            // non-filing characters of "A ".
            Assert.Contains("=245  02$aA Local Page.\n", sText);
            // Keywords split at the comma into one 653 each, the author goes to a 720, and the URL
            // itself to an 856 $u.
            Assert.Contains("=653  \\\\$atests\n=653  \\\\$apages\n=720  \\\\$aDoe, Jane\n=856  40$u" + sUrl, sText);
        }

        [Fact]
        public void SortWithinRecordLeavesTheEndOfAnExcludedRangeInPlace()
        {
            // The range 020-100 pins the 100 and the 020 in their slots, so 020 stays last though
            // it sorts before 245; the unpinned 001 and 245 are already in order.
            string sOut = Edit(LDR + "=001  s1\n=245  10$aT\n=100  1\\$aA\n=020  \\\\$a1\n\n", "click mnuRecordSortWithinCustom\nset txtInput 020-100\nclick cmdOK\nshow\n");

            Assert.Equal("LDR 001 245 100 020", Tags(Harness.Texts(sOut)[0], "s1"));
        }

        [Fact]
        public void DecimalDegreesCountsARecordWithTwo034sOnce()
        {
            string s034 = "=034  1\\$aa$dW0733015$eW0740000$fN0403045\n";
            // The alert counts records, not fields, so two 034s in one record give 1.
            string sOut = Edit(LDR + s034 + s034 + "=245  10$aT\n\n", "click mnuEditEditShortCutsMathToDecimalDegrees\nclick cmdOK\n");

            Assert.Contains("alert: Conversion Complete: 1 records have been processed.", sOut);
        }
    }
}
