/*
 * Runs the editor's find, replace, report, cutter and extract tools against small mnemonic files.
 * The checks cover the jump lists, alerts, edited text and written files the tools produce. Most
 * tests build their file with Setup, whose five records differ in leader type and in which of 020,
 * 022, 100 and 650 they carry, so each tool has a known set of hits. The others write their own
 * records through Harness.Edit with the LDR template. Harness.Edit opens the named file, runs the
 * command script and returns the shown text; many checks read the record lines shown after focus
 * 2.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class SearchReportTests
    {
        /// <summary>
        /// The two letters passed in fill leader positions 06 and 07, type of record and
        /// bibliographic level. So am is a book, as a serial, gm visual material and cm a score,
        /// which is what the material type test counts. Backslashes stand for blanks, as in the
        /// indicators.
        /// </summary>
        private const string LDR = "=LDR  00000n{0}\\a2200000\\a\\4500\n";

        // A fresh HOME after the first start and in.mrk of five records: 1 a book (valid ISBN,
        // two 650s), 2 a video (bad ISBN), 3 a score, 4 a serial (valid ISSN), 5 a book (bad ISSN).
        private static string Setup()
        {
            string sHome = Harness.Started();
            // Each record ends in a blank line. Blue, in either case, occurs in the titles of
            // records 1, 2 and 4, and book in the titles of 1 and 5; the replace tests count on
            // this.
            string sText = string.Format(LDR, "am") + "=001  rec1\n=020  \\\\$a0306406152\n=100  1\\$aCarter, John.\n=245  14$aThe blue book.\n=650  \\0$aBooks.\n=650  \\0$aReading.\n\n"
                + string.Format(LDR, "gm") + "=001  rec2\n=020  \\\\$a0306406153\n=245  00$aBlue films.\n\n"
                + string.Format(LDR, "cm") + "=001  rec3\n=100  1\\$aCecil, Anne.\n=245  10$aSongs.\n\n"
                + string.Format(LDR, "as") + "=001  rec4\n=022  \\\\$a0378-5955\n=245  00$aJournal of blue.\n\n"
                + string.Format(LDR, "am") + "=001  rec5\n=022  \\\\$a0378-5954\n=245  10$aLast book.\n\n";
            // in.mrk goes straight into the home folder, where every Harness.Edit call in these
            // tests names it.
            File.WriteAllText(Path.Combine(sHome, "in.mrk"), sText);
            return sHome;
        }

        [Fact]
        public void FindAllListsEveryHitWithItsRecordNumberAndTheJumpListJumpsAndExtracts()
        {
            string sHome = Harness.Started();
            // With one record per page, jumping to the hit in the third record must move the
            // editor to page 3, which the txtFirstPage check sees.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", "recordsperpage", "1");
            // Finds blue in all records, shows the jump list, picks its second row, jumps to it,
            // then extracts the hits to hits.mrk. The middle record has no hit, so the list holds
            // records 1 and 3 and the extract must leave None out.
            string sOut = Harness.Edit("in.mrk", string.Format(LDR, "am") + "=245  00$aBlue one.\n\n" + string.Format(LDR, "am") + "=245  00$aNone.\n\n"
                + string.Format(LDR, "am") + "=245  00$aBlue two.", "click mnuEditFind\nset txtFindFindText blue\nclick cmdFindAll\nshow\npick tableViewContainer 1\nclick cmdJumpTo\nfile " + sHome
                + "/hits.mrk\nclick cmdExtract\nfocus 2\nshow\n");

            // Rows are numbered from zero in brackets, followed by the matching line and the
            // one-based record number.
            Assert.Contains("[0] =245  00$aBlue one. | 1 |", sOut);
            Assert.Contains("[1] =245  00$aBlue two. | 3 |", sOut);
            Assert.Contains("2 rows", sOut);
            Assert.Contains("txtFirstPage (NSTextField): \"3\"", sOut);
            string sHits = File.ReadAllText(Path.Combine(sHome, "hits.mrk"));
            Assert.Contains("Blue one.", sHits);
            Assert.Contains("=245  00$aBlue two.", sHits);
            Assert.DoesNotContain("None", sHits);
        }

        [Fact]
        public void ReplaceAllWithARegexGroupChangesExactlyTheMatchingRecordsAndABadPatternIsRefused()
        {
            Setup();
            // The first find, an unbalanced parenthesis, must be refused with an alert before
            // anything changes. The second swaps the word after blue with group 1, which captures
            // only the first letter: "The blue book." becomes "The book b." and "Blue films."
            // becomes "films B.". Record 4's blue is followed by a period rather than a space and
            // word, so it stays, giving 2 modifications.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckReplaceUseRegularExpressions on\nclick ckReplaceUseRegularExpressions\nset txtReplaceFind (blue\nclick cmdReplaceAll\n"
                + "set txtReplaceFind (B|b)lue (\\w+)\nset txtReplaceReplace $2 $1\nclick cmdReplaceAll\nfocus 2\nshow\n");

            Assert.Contains("alert: : Invalid regular expression:", sOut);
            Assert.Contains("alert: Operation Completed: 2 modifications were made.", sOut);
            Assert.Contains("| =245  14$aThe book b.", sOut);
            Assert.Contains("| =245  00$afilms B.", sOut);
            Assert.Contains("| =245  00$aJournal of blue.", sOut);
        }

        [Fact]
        public void JumpListExtractCountsRecordsNotBlankLines()
        {
            string sHome = Harness.Started();
            // Here the records are separated by two blank lines each. The extract must still take
            // exactly the two records holding blue, so empty lines are not taken as records.
            Harness.Edit("in.mrk", string.Format(LDR, "am") + "=245  00$aBlue one.\n\n\n" + string.Format(LDR, "am") + "=245  00$aNone.\n\n\n" + string.Format(LDR, "am") + "=245  00$aBlue two.\n",
                "click mnuEditFind\nset txtFindFindText blue\nclick cmdFindAll\nfile " + sHome + "/hits.mrk\nclick cmdExtract\n");

            string sHits = File.ReadAllText(Path.Combine(sHome, "hits.mrk"));
            Assert.Contains("Blue one.", sHits);
            Assert.Contains("Blue two.", sHits);
            Assert.DoesNotContain("None", sHits);
        }

        [Fact]
        public void ReplaceWithARegexConditionChangesOnlyTheRecordsItMatches()
        {
            Setup();
            // book is replaced by volume only in records whose text matches the REGEX condition, a
            // 245 followed later by $aLast. Record 1 also holds book but fails the condition and
            // keeps its title, giving 1 modification.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\nset txtReplaceFind book\nset txtReplaceReplace volume\ncheck ckPerformConditional on\nclick ckPerformConditional\n"
                + "pick cmbConditionalType REGEX\nset txtConditionalText =245.*\\$aLast\nclick cmdReplaceAll\nfocus 2\nshow\n");

            Assert.Contains("alert: Operation Completed: 1 modifications were made.", sOut);
            Assert.Contains("| =245  10$aLast volume.", sOut);
            Assert.Contains("| =245  14$aThe blue book.", sOut);
        }

        [Fact]
        public void ReplaceFromListFilesOnlyWhereTheConditionHoldsPreviewsAndCopiesATaskLine()
        {
            string sHome = Setup();
            File.WriteAllText(Path.Combine(sHome, "find.txt"), "book\nblue\n");
            File.WriteAllText(Path.Combine(sHome, "repl.txt"), "volume\nred\n");
            File.WriteAllText(Path.Combine(sHome, "cond.txt"), "rec1\nrec4\n");
            // The outcome shows that each line of find.txt pairs with the same line of repl.txt
            // and cond.txt. So book becomes volume only in the record holding rec1, and blue
            // becomes red only in the record holding rec4. With exact word match on, record 1's
            // 650 Books. stays, and record 5's book is left because it lacks rec1. The preview
            // must list both changes before Replace All makes them. Afterwards the list mode is
            // turned off and the task line is copied to the clipboard.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckExactWordMatch on\nclick ckExactWordMatch\ncheck ckFile on\nclick ckFile\nfile " + sHome + "/find.txt\nclick cmdROpen\nfile "
                + sHome + "/repl.txt\nclick cmdRReplaceOpen\ncheck ckPerformConditional on\nclick ckPerformConditional\nfile " + sHome + "/cond.txt\nclick cmdRConditionalOpen\n"
                + "click cmdPreviewResults\nshow\nclose\nclick cmdReplaceAll\nfocus 2\nshow\nfocus 3\nset txtReplaceFind Songs\ncheck ckFile off\nclick ckFile\nclick cmdAddToTask\n");

            Assert.Contains("Replaced: =245  14$aThe blue book. => =245  14$aThe blue volume.", sOut);
            Assert.Contains("Replaced: =245  00$aJournal of blue. => =245  00$aJournal of red.", sOut);
            Assert.Contains("alert: Operation Completed: 2 modifications were made.", sOut);
            Assert.Contains("| =245  14$aThe blue volume.", sOut);
            Assert.Contains("| =650  \\0$aBooks.", sOut);
            Assert.Contains("| =245  10$aLast book.", sOut);
            // The copied task line is tab separated and starts with the REPLACE keyword and Songs,
            // the find text set just before.
            Assert.StartsWith("REPLACE\tSongs\t", new Mac_MarcEdit.helpers().GetClipboardText());
        }

        [Fact]
        public void ReplaceFromListFilesWithARegexAndMultilineReadsTheListItself()
        {
            string sHome = Setup();
            File.WriteAllText(Path.Combine(sHome, "find.txt"), "(B|b)lue\n");
            File.WriteAllText(Path.Combine(sHome, "repl.txt"), "red\n");
            // Regular expressions and multiline are both on here, and the line in find.txt is
            // still used as a pattern paired with the line in repl.txt, as record 4's title shows.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckReplaceUseRegularExpressions on\nclick ckReplaceUseRegularExpressions\ncheck ckReplaceMultiline on\n"
                + "check ckFile on\nclick ckFile\nfile " + sHome + "/find.txt\nclick cmdROpen\nfile " + sHome + "/repl.txt\nclick cmdRReplaceOpen\nclick cmdReplaceAll\nfocus 2\nshow\n");

            Assert.Contains("| =245  00$aJournal of red.", sOut);
        }

        [Fact]
        public void ReplaceFromAListOfListsTakesTheListsItNames()
        {
            string sHome = Setup();
            File.WriteAllText(Path.Combine(sHome, "find.txt"), "book\n");
            File.WriteAllText(Path.Combine(sHome, "repl.txt"), "volume\n");
            File.WriteAllText(Path.Combine(sHome, "cond.txt"), "rec5\n");
            // A file of tab-separated paths to a find list, a replacement list and a condition
            // list: opened in the find slot, it loads all three. So book becomes volume only in
            // record 5, and record 1 keeps its title.
            File.WriteAllText(Path.Combine(sHome, "lists.txt"), sHome + "/find.txt\t" + sHome + "/repl.txt\t" + sHome + "/cond.txt");
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckFile on\nclick ckFile\nfile " + sHome + "/lists.txt\nclick cmdROpen\nclick cmdReplaceAll\nfocus 2\nshow\n");

            Assert.Contains("alert: Operation Completed: 1 modifications were made.", sOut);
            Assert.Contains("| =245  10$aLast volume.", sOut);
            Assert.Contains("| =245  14$aThe blue book.", sOut);
        }

        [Fact]
        public void AddToTaskFromAListOfListsNamesTheCopyTheTaskUses()
        {
            string sHome = Setup();
            // A task folder with capitals, as a home folder on a Mac has.
            Directory.CreateDirectory(Path.Combine(sHome, "Tasks"));
            // The moved-to messages are compared with TaskListPath, so they must name the list
            // inside the task folder set here.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "network", "task_folder", sHome + "/Tasks/");
            File.WriteAllText(Path.Combine(sHome, "find.txt"), "book\n");
            File.WriteAllText(Path.Combine(sHome, "repl.txt"), "volume\n");
            File.WriteAllText(Path.Combine(sHome, "lists.txt"), sHome + "/find.txt\t" + sHome + "/repl.txt");
            File.WriteAllText(Path.Combine(sHome, "lists2.txt"), sHome + "/find.txt\t" + sHome + "/repl.txt");
            // Each cmdAddToTask after a cmdROpen reports where the opened list now lives inside
            // the task folder.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckFile on\nclick ckFile\nfile " + sHome + "/lists.txt\nclick cmdROpen\nclick cmdAddToTask\n"
                + "file " + sHome + "/lists2.txt\nclick cmdROpen\nclick cmdAddToTask\n");

            Assert.Contains("have been moved to: \n" + new Mac_MarcEdit.helpers().TaskListPath() + "lists.txt\nin order", sOut);
            // A second list naming the same files is a new task too.
            Assert.Contains("have been moved to: \n" + new Mac_MarcEdit.helpers().TaskListPath() + "lists2.txt\nin order", sOut);

            // A changed list updates the cache twice: the second time the cache names its own copies.
            File.AppendAllText(Path.Combine(sHome, "find.txt"), "blue\n");
            // answer 1 comes before each cmdAddToTask to supply the reply to the dialog that add
            // raises.
            sOut = Harness.Edit("in.mrk", null, "click mnuEditReplace\ncheck ckFile on\nclick ckFile\nfile " + sHome + "/lists.txt\nclick cmdROpen\nanswer 1\nclick cmdAddToTask\nanswer 1\nclick cmdAddToTask\n");

            // Splitting on the message gives one more piece than there are messages, so 3 means
            // both adds copied a task to the clipboard.
            Assert.Equal(3, sOut.Split("Task has been copied to clipboard.").Length);
            // The copy kept under Tasks/lists must hold the updated find list with both of its
            // lines.
            Assert.Equal("book\nblue\n", File.ReadAllText(Path.Combine(sHome, "Tasks", "lists", "find.txt")));
        }

        [Fact]
        public void FieldCountCountsARepeatedFieldOncePerRecordAndInTotal()
        {
            string sHome = Setup();
            // The table is in tag order: 000, 001, 020, 022, 100, 245, 650. So row 6 is the 650
            // drill-down, and the report is then saved to count.txt.
            string sOut = Harness.Edit("in.mrk", null, "click mnuReportsFieldCount\nshow\npick tableView 6\nfile " + sHome + "/count.txt\nclick cmdGenerateReport\n");

            // Record 1 holds both 650s, so the field shows 2 occurrences in 1 record, while 245
            // appears once in each of the five records.
            Assert.Contains("Field 650: 2 occurrences.  Found in 1 records.", sOut);
            Assert.Contains("Field 245: 5 occurrences.  Found in 5 records.", sOut);
            Assert.Contains("alert: Count Results: Field 650: 2", sOut);
            Assert.Contains("\tInd2 --  0: 2", sOut);
            string sReport = File.ReadAllText(Path.Combine(sHome, "count.txt"));
            // A tag row in the saved report gives the tag, an empty column, the record count and
            // the occurrence count, followed by one row per subfield. Carriage returns are removed
            // before comparing.
            Assert.Contains("650\t\t1\t2\n\t$a\t\t2", sReport.Replace("\r", ""));

            // A field ending in "$" and a line too short to hold a tag are counted without them.
            File.WriteAllText(Path.Combine(sHome, "in.mrk"), File.ReadAllText(Path.Combine(sHome, "in.mrk")).Replace("=245  10$aLast book.\n", "=245  10$aLast book.\n=500  \\\\$aNote.$\nxx\n"));
            // The added 500 sorts between 245 and 650, so row 6 is now the 500 row.
            sOut = Harness.Edit("in.mrk", null, "click mnuReportsFieldCount\npick tableView 6\nfile " + sHome + "/count.txt\nclick cmdGenerateReport\n");

            // The trailing $ adds no empty subfield: only $a is counted, once, and each blank
            // indicator, shown as a backslash, is counted once. The short xx line adds no field.
            Assert.Contains("alert: Count Results: Field 500: 1\n\tInd1 --  \\: 1\n\tInd2 --  \\: 1\n\t$a: 1\n", sOut);
            Assert.Contains("500\t\t1\t1\n\t$a\t\t1\n650", File.ReadAllText(Path.Combine(sHome, "count.txt")).Replace("\r", ""));
        }

        [Fact]
        public void FieldCountDrillDownOnTheLeaderRowCountsEveryLeader()
        {
            Setup();
            // Row 0 is the leader, reported as field 000, and each of the five records has one.
            string sOut = Harness.Edit("in.mrk", null, "click mnuReportsFieldCount\npick tableView 0\n");

            Assert.Contains("alert: Count Results: Field 000: 5", sOut);
        }

        [Fact]
        public void MaterialTypeReportTotalsAMixedFileAndListsOneType()
        {
            Setup();
            // The first report totals the material types read from the leaders. After it is
            // closed, the Books list must be a two-row jump list of records 1 and 5.
            string sOut = Harness.Edit("in.mrk", null, "click mnuReportsMaterialTypesGenerateReport\nshow\nclose\nclick mnuReportsMaterialTypeBooks\nshow\n");

            Assert.Contains("| Books: 2", sOut);
            Assert.Contains("| Continuing Resources: 1", sOut);
            Assert.Contains("| Scores: 1", sOut);
            Assert.Contains("| Visual Materials: 1", sOut);
            Assert.Contains("| 1 |", sOut);
            Assert.Contains("| 5 |", sOut);
            Assert.Contains("2 rows", sOut);
        }

        [Fact]
        public void InvalidIsbnsAndIssnsAreListedAndValidOnesAreNot()
        {
            Setup();
            // ISBNs are checked in 020$a and ISSNs in the whole 022 field, and only failing
            // numbers are listed under a record heading. So the valid ISBN must appear nowhere,
            // and the valid ISSN must not appear in the ISSN section.
            string sOut = Harness.Edit("in.mrk", null, "click mnuReportsValidateISBNs\nset txtInput 020$a\nclick cmdOK\nshow\nclose\nclick mnuReportsValidateISSN\nset txtInput 022\nclick cmdOK\nshow\n");

            Assert.Contains("| Record # 2\n  | \t0306406153", sOut.Replace("\r", ""));
            Assert.DoesNotContain("0306406152", sOut);
            Assert.Contains("| Record # 5\n  | \t0378-5954", sOut.Replace("\r", ""));
            Assert.DoesNotContain("0378-5955", sOut.Substring(sOut.IndexOf("ISSNs failing")));
        }

        [Fact]
        public void RecordsMissingAFieldAndRecordsRepeatingOneAreListed()
        {
            Setup();
            // Records 2, 4 and 5 lack a 100, so Find Records gives three rows. The duplicate
            // search on 650$a then finds only record 1, which repeats that field.
            string sOut = Harness.Edit("in.mrk", null, "click mnuEditFieldEditsFindRecords\nset txtInput 100\nclick cmdOK\nshow\nclose\nclick mnuEditEditShortcutsFindDuplicateTags\nset txtInput 650$a\nclick cmdOK\nshow\n");

            // The output is cut at the last jump-list window so that each result set is checked on
            // its own.
            string sMissing = sOut.Substring(0, sOut.LastIndexOf("window: frmJumpList"));
            Assert.Contains("3 rows", sMissing);
            Assert.Contains("[0] =245  00$aBlue films. | 2 |", sMissing);
            Assert.Contains("[1] =245  00$aJournal of blue. | 4 |", sMissing);
            Assert.Contains("1 rows", sOut.Substring(sOut.LastIndexOf("window: frmJumpList")));
            Assert.Contains("[0] =245  14$aThe blue book. | 1 |", sOut.Substring(sOut.LastIndexOf("window: frmJumpList")));
        }

        [Fact]
        public void LcCuttersForKnownNamesAreAddedToTheCallNumber()
        {
            Setup();
            // Cutters are taken from the main entry of the two records with a 100, Carter and
            // Cecil, and written to 090$b.
            string sOut = Harness.Edit("in.mrk", null, "click mnuToolsGenerateCutters\nset txtCutterField 090$b\ncheck rdMainEntry on\nclick cmdProcess\nshow\n");

            Assert.Contains("| =090  \\\\$b.C37", sOut);
            Assert.Contains("| =090  \\\\$b.C43", sOut);
        }

        [Fact]
        public void TwoOfFiveRecordsAreExtractedToANewFileOrDroppedFromTheEditor()
        {
            string sHome = Setup();
            // The extract tool opens in.mrk from disk, outside the editor, and writes rows 1 and 4
            // to two.mrk. Rows count from zero, so these are records 2 and 5.
            Harness.Run("click mnuToolsExtractDeleteSelected\nfile " + sHome + "/in.mrk\nclick cmdOpen\npick tableRecords 1\npick tableRecords 4\nfile " + sHome + "/two.mrk\nclick cmdProcess\nquit\n");
            // Row 2 is picked twice, and the count of 2 of 5 shows the second pick clears it,
            // leaving rows 1 and 4. Ticking ckDelete then removes those records from the editor
            // instead of saving them.
            string sOut = Harness.Edit("in.mrk", null, "click mnuFileExtractSelected\npick tableRecords 1\npick tableRecords 2\npick tableRecords 4\npick tableRecords 2\nshow\n"
                + "check ckDelete on\nclick ckDelete\nclick cmdProcess\nfocus 2\nshow\n");

            Assert.Contains("\"2 of 5 records selected\"", sOut);
            string sTwo = File.ReadAllText(Path.Combine(sHome, "two.mrk"));
            Assert.Contains("=001  rec2", sTwo);
            Assert.Contains("=001  rec5", sTwo);
            Assert.DoesNotContain("rec3", sTwo);
            // Splitting on =LDR gives one more piece than there are records, so the file holds
            // exactly two.
            Assert.Equal(2, sTwo.Split("=LDR").Length - 1);
            string sEditor = sOut.Substring(sOut.LastIndexOf("rEdit (NSTextView)"));
            Assert.Contains("=001  rec4", sEditor);
            Assert.DoesNotContain("rec5", sEditor);
        }

        [Fact]
        public void AnIsbnWithALowercaseXCheckDigitPasses()
        {
            Harness.Started();
            // A lowercase x check digit must be accepted, so the number must be absent from the
            // failing list.
            string sOut = Harness.Edit("x.mrk", string.Format(LDR, "am") + "=020  \\\\$a080442957x\n\n", "click mnuReportsValidateISBNs\nset txtInput 020$a\nclick cmdOK\nshow\n");

            Assert.DoesNotContain("| \t080442957x", sOut);
        }

        [Fact]
        public void AnIsbnWithASignIsListed()
        {
            Harness.Started();
            // A leading plus sign must make a value fail. Setup's valid ISBN digits follow the
            // sign in record 1, and both records must be listed.
            string sOut = Harness.Edit("x.mrk", string.Format(LDR, "am") + "=020  \\\\$a+306406152\n\n" + string.Format(LDR, "am") + "=020  \\\\$a+978030640615\n\n",
                "click mnuReportsValidateISBNs\nset txtInput 020$a\nclick cmdOK\nshow\n");

            Assert.Contains("| Record # 1\n  | \t+306406152", sOut.Replace("\r", ""));
            Assert.Contains("| Record # 2\n  | \t+978030640615", sOut.Replace("\r", ""));
        }
    }
}
