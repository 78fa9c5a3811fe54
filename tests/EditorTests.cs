/*
 * Runs the editor through file handling: opening binary, text and XML files, paging with a small
 * records-per-page setting, Save, Save As, Compile, closing, recent files, autosave, logs and
 * selected-record extraction. Setup prepares HOME, Harness.Edit runs a command script in the
 * editor, and Breaker reads any written .mrc back through the mengine60 engine to count and
 * inspect its records. Most tests change text with the EDIT command, so a saved file holding four
 * records proves the edit replaced a two-record page.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        /// <summary>
        /// A set rEdit command replacing the editor text with one rec003 record; its \n are escaped
        /// so the command stays on one line, and the final real line break ends it. On page 2 of
        /// in.mrc at two a page it replaces rec003 and rec004, which is why saves then hold four
        /// records.
        /// </summary>
        private const string EDIT = "set rEdit =LDR  00000nam a2200000 a 4500\\n=001  rec003\\n=245  10$aEDITED\\n\\n\n";

        // A fresh HOME after the first start, with the given settings, and in.mrc of five records
        // (001 recN, 245 Title N).
        private static string Setup(params string[] arrSettings)
        {
            string sHome = Harness.Started();
            // Settings come as name, value pairs, each saved to config.xml under settings; an odd
            // count would read past the array.
            for (int i = 0; i < arrSettings.Length; i += 2)
                Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", arrSettings[i], arrSettings[i + 1]);
            string[] arrRecords = new string[5];
            // Each record is tag-prefixed lines without spaces, 24510 being tag 245 with
            // indicators 1 and 0, and U+001F, the MARC subfield delimiter, before code a.
            for (int i = 0; i < 5; i++)
                arrRecords[i] = "001rec00" + (i + 1) + "\n24510\u001FaTitle " + (i + 1);
            Harness.MarcFile("in.mrc", arrRecords);
            return sHome;
        }

        /// <summary>
        /// Converts a binary file to mnemonic text beside it, named with .mrk appended, and returns
        /// that text; lCount receives ReadMarc's return value, the record count the tests compare.
        /// </summary>
        private static string Breaker(string sMrc, out int lCount)
        {
            string sOut = sMrc + ".mrk";
            int lError;
            lCount = new mengine60.mengine60().ReadMarc(ref sMrc, ref sOut, out lError);
            return File.ReadAllText(sOut);
        }

        [Fact]
        public void ABinaryFileOpensAsMnemonicTextAndPagedEditsAreKeptThroughPagingSaveAsAndCompile()
        {
            string sHome = Setup("recordsperpage", "2");
            // Page 1 is shown, Next goes to page 2 where EDIT replaces two records, Next and
            // Previous leave and re-enter that page, then Save As writes mnemonic out.mrk and
            // Compile writes binary out.mrc, each path given to the file panel by the preceding
            // file line.
            string sOut = Harness.Edit("in.mrc", null, "show\nclick cmdNext\n" + EDIT
                + "click cmdNext\nclick cmdPrevious\nshow\nfile " + sHome + "/out.mrk\nclick mnuFileSaveAs\nfile " + sHome + "/out.mrc\nclick mnuFileCompile\n");

            // Page 1 holds exactly rec001 and rec002, separated by one blank line.
            Assert.Contains("=001  rec001\n=245  10$aTitle 1\n\n=LDR", Harness.Texts(sOut)[0]);
            Assert.EndsWith("=001  rec002\n=245  10$aTitle 2", Harness.Texts(sOut)[0]);
            // Five records at two a page make three pages.
            Assert.Contains("txtLastPage (NSTextField): \"3\"", sOut);
            // Coming back to page 2 shows the edit, not the file's original text.
            Assert.Contains("=245  10$aEDITED", Harness.Texts(sOut)[1]);
            string sSaved = File.ReadAllText(Path.Combine(sHome, "out.mrk"));
            foreach (string sId in new string[] { "rec001", "rec002", "rec003", "EDITED", "rec005" })
            {
                Assert.Contains(sId, sSaved);
            }
            // rec004 was replaced by the edit, so its title must be missing from the whole saved
            // file.
            Assert.DoesNotContain("Title 4", sSaved);
            int lCount;
            string sBack = Breaker(Path.Combine(sHome, "out.mrc"), out lCount);
            // rec001, rec002, the edited rec003 and rec005.
            Assert.Equal(4, lCount);
            Assert.Contains("=245  10$aEDITED", sBack);
            Assert.Contains("=001  rec005", sBack);
        }

        [Fact]
        public void SavingAPagedBinaryFileWritesItBackAndPagingShowsTheSavedRecords()
        {
            string sHome = Setup("recordsperpage", "2");
            // Save on the paged binary file asks before overwriting in.mrc, then Next pages
            // through the rewritten file.
            string sOut = Harness.Edit("in.mrc", null, "click cmdNext\n" + EDIT + "click mnuFileSave\nclick cmdNext\nshow\n");

            Assert.Contains("Are you sure you want to overwrite in.mrc", sOut);
            int lCount;
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
            // Four records: the edit replaced two with one.
            Assert.Equal(4, lCount);
            Assert.Contains("=245  10$aEDITED", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void OpeningAnotherFileOrARecentOnePagesItAfreshAndAMissingFileIsReported()
        {
            string sHome = Setup("recordsperpage", "2");
            File.WriteAllText(Path.Combine(sHome, "two.mrk"), "=LDR  00000nam\\a2200000\\a\\4500\n=001  two1\n\n");
            // Open is tried first with a missing path, then with two.mrk while on the last page of
            // in.mrc; New and the first recent item then reopen two.mrk.
            string sOut = Harness.Edit("in.mrc", null, "click cmdLast\nfile " + sHome + "/none.mrc\nclick mnuFileOpen\nfile " + sHome
                + "/two.mrk\nclick mnuFileOpen\nshow\nclick mnuFileNew\nclick OpenRecentItem1\nwindows\nshow\n");

            Assert.Contains("alert: File Not Found: " + sHome + "/none.mrc cannot be found.", sOut);
            // Only output before the windows listing is checked, so the page numbers come from
            // opening two.mrk: its one record gives page 1 of 1, not the last page of in.mrc.
            string sFirst = sOut.Substring(0, sOut.IndexOf("1  MainWindow"));
            Assert.Contains("txtFirstPage (NSTextField): \"1\"", sFirst);
            Assert.Contains("txtLastPage (NSTextField): \"1\"", sFirst);
            Assert.Contains("3* frmMarcEditor frmMarcEditorController MarcEditor: two.mrk", sOut);
            Assert.Equal("=LDR  00000nam\\a2200000\\a\\4500\n=001  two1", Harness.Texts(sOut)[^1]);
        }

        [Fact]
        public void WithNewWindowSetASecondFileOpensInAnotherEditorThatPagesOnce()
        {
            // new_window 1 makes Open load the file into another editor window.
            string sHome = Setup("recordsperpage", "2", "new_window", "1");
            string sOpen = "file " + sHome + "/in.mrc\nclick mnuFileOpen\n";
            string sOut = Harness.Edit("in.mrc", null, sOpen + "windows\nclick cmdNext\nshow\n");

            Assert.Contains("3* frmMarcEditor", sOut);
            // One Next from page 1 of the new editor lands on page 2.
            Assert.Contains("txtFirstPage (NSTextField): \"2\"", sOut);
        }

        [Fact]
        public void ClosingAsksAboutUnsavedTextAndAClosedFileIsNotSavedInto()
        {
            string sHome = Setup("recordsperpage", "2");
            // Close is answered first with 2, leaving the editor open with the edit, then with 3,
            // closing it without writing in.mrc; new text saved afterward must go to new.mrk
            // through the Save panel. Exit is then tried with 2 and with 3 the same way.
            string sOut = Harness.Edit("in.mrc", null, EDIT + "answer 2\nclick mnuFileClose\nshow\nanswer 3\nclick mnuFileClose\nset rEdit =LDR  00000nam a2200000 a 4500\\n=001  new1\\n\nfile "
                + sHome + "/new.mrk\nclick mnuFileSave\nset rEdit x\nanswer 2\nclick mnuFileExit\nwindows\nanswer 3\nclick mnuFileExit\nwindows\n");

            Assert.Contains("alert: : There is unsaved content in the MarcEditor.", sOut);
            // After the first close the editor still shows the edit.
            Assert.Contains("  | =245  10$aEDITED", sOut);
            // Save went to the panel's path with the text as typed, ending in its one line break.
            Assert.Equal("=LDR  00000nam a2200000 a 4500\n=001  new1\n", File.ReadAllText(Path.Combine(sHome, "new.mrk")));
            int lCount;
            Breaker(Path.Combine(sHome, "in.mrc"), out lCount);
            // in.mrc keeps all five records, so the discarded edit was never written.
            Assert.Equal(5, lCount);
            // After Exit answered with 2 the editor window remains.
            Assert.Contains("2* frmMarcEditor", sOut);
            // After Exit answered with 3 no editor window is listed.
            Assert.DoesNotContain("frmMarcEditor", sOut.Substring(sOut.LastIndexOf("1* MainWindow")));
        }

        [Fact]
        public void AnAutosavedFileIsOfferedAndRecoveredAsUnsavedText()
        {
            // With autosave on, a file left in configs/autosave is offered for recovery.
            string sHome = Setup("autosave", "1");
            string sDir = Path.Combine(sHome, "marcedit35", "configs", "autosave");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "lost"), "=LDR  00000nam\\a2200000\\a\\4500\n=001  lost1\n\n");
            // The autosaved file is picked and opened, shown, and the prompt on closing gets 2.
            string sOut = Harness.Run("click MarcEditorButton\nclick cmdShowAutoSave\npick tblAutoSave 0\nclick cmdOpen\nshow\nanswer 2\nclose\nquit\n");

            Assert.Contains("  | =001  lost1", sOut);
            // Once the file is recovered, the button that lists autosaves is hidden.
            Assert.Contains("cmdShowAutoSave (NSButton): \"\" off hidden", sOut);
            Assert.Contains("There is unsaved content", sOut);
            // The autosave file is removed once opened.
            Assert.False(File.Exists(Path.Combine(sDir, "lost")));
        }

        [Fact]
        public void TheSessionLogIsShownInTheResultsWindow()
        {
            // Paging with logging on writes a change-check entry to the session log.
            Setup("recordsperpage", "2", "logging_editor", "true");
            string sOut = Harness.Edit("in.mrc", null, "click cmdNext\nclick mnuReportsLogViewCurrent\nwindows\nshow\n");

            Assert.Contains("frmResultsController Log File:", sOut);
            // The CheckChanges entry written by the paging appears in the log view.
            Assert.Contains("  | -99\tCheckChanges Run", sOut);
        }

        [Fact]
        public void DeleteLogsKeepsTheSessionLogInUse()
        {
            Setup("logging_editor", "true");
            // An older log in the log directory must be deleted while the session's own log
            // survives, as the later view shows.
            string sOld = new Mac_MarcEdit.helpers().LogDataPath() + "old.log";
            File.WriteAllText(sOld, "x");
            string sOut = Harness.Edit("in.mrc", null, "click mnuReportsDeleteLogs\nclick mnuReportsLogViewCurrent\nwindows\n");

            Assert.False(File.Exists(sOld));
            Assert.Contains("frmResultsController Log File:", sOut);
        }

        [Fact]
        public void SavingAfterAnEditToolWritesTheLoadedFileWithoutAPanel()
        {
            string sHome = Harness.Started();
            // After an edit tool changes the loaded t.mrk, Save writes it in place with no Save
            // panel.
            string sOut = Harness.Edit("t.mrk", "=LDR  00000nam\\a2200000\\a\\4500\n=001  i1\n=020  \\\\$a0306406152\n\n",
                "click mnuEditShortCutISBN13\nclick cmdOK\nclick mnuFileSave\n");

            Assert.DoesNotContain("panel: Save File", sOut);
            Assert.Contains("=020  \\\\$a9780306406157", File.ReadAllText(Path.Combine(sHome, "t.mrk")));
        }

        [Fact]
        public void FindAllInAPagedFileKeepsTheEditsMadeBeforeIt()
        {
            string sHome = Setup("recordsperpage", "2");
            // Find All opens a results window and focus 2 returns to the editor; moving to the
            // last and first pages must carry the earlier edit into the save.
            Harness.Edit("in.mrc", null, EDIT + "click mnuEditFind\nset txtFindFindText Title\nclick cmdFindAll\nfocus 2\nclick cmdLast\nclick cmdFirst\nclick mnuFileSave\n");

            int lCount;
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
        }

        [Fact]
        public void FieldCountInAPagedFileKeepsTheEditsMadeBeforeIt()
        {
            string sHome = Setup("recordsperpage", "2");
            // Field Count opens its report, then focus returns to the editor; the save must still
            // hold the edit that replaced two records with one.
            Harness.Edit("in.mrc", null, EDIT + "click mnuReportsFieldCount\nfocus 2\nclick mnuFileSave\n");

            int lCount;
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
            Assert.Equal(4, lCount);
        }

        [Fact]
        public void FindingMissingFieldsAndDuplicateTagsInAPagedFileKeepsTheEditsMadeBeforeThem()
        {
            string sHome = Setup("recordsperpage", "2");
            // Both reports read the paged file; the edit made before them must survive into the
            // save.
            Harness.Edit("in.mrc", null, EDIT + "click mnuEditFieldEditsFindRecords\nset txtInput 100\nclick cmdOK\nfocus 2\n"
                + "click mnuEditEditShortcutsFindDuplicateTags\nset txtInput 245\nclick cmdOK\nfocus 2\nclick mnuFileSave\n");

            int lCount;
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
        }

        [Fact]
        public void OtherXmlOpensAsTextAndSaveWritesTheText()
        {
            string sHome = Harness.Started();
            // Dublin Core XML opens as plain text, so the text typed over it is saved as is.
            Harness.Edit("dc.xml", "<dc xmlns=\"http://purl.org/dc/elements/1.1/\"><title>Old</title></dc>",
                "set rEdit <dc xmlns=\"http://purl.org/dc/elements/1.1/\"><title>New</title></dc>\nclick mnuFileSave\n");

            Assert.Contains("<title>New</title>", File.ReadAllText(Path.Combine(sHome, "dc.xml")));
        }

        [Fact]
        public void ATextFileOpensInItsCodePageAndAnOpenedFileIsLeftClosed()
        {
            // With legacy paging, a Latin-1 file where é is one byte must display as café.
            string sHome = Setup("enable_legacy_paging", "1");
            File.WriteAllBytes(Path.Combine(sHome, "t.txt"), Encoding.Latin1.GetBytes("caf\u00e9 one\n"));
            Assert.Equal("caf\u00e9 one", Harness.Texts(Harness.Edit("t.txt", null, "show\n"))[0]);

            // A second fresh HOME, opened and closed with an empty script.
            string sFile = Path.Combine(Setup(), "t.mrk");
            Harness.Edit("t.mrk", "=LDR  00000nam\\a2200000\\a\\4500\n=001  o1\n\n", "");
            // On Linux /proc/self/fd holds one symbolic link per open descriptor of this process,
            // so a link to t.mrk would mean the file was left open.
            Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), f => new FileInfo(f).LinkTarget == sFile);
        }

        [Fact]
        public void SaveAfterSaveAsRdfDoesNotWriteMnemonicTextOverIt()
        {
            string sHome = Harness.Started();
            string sRdf = Path.Combine(sHome, "x.rdf");
            // Save As x.rdf writes BIBFRAME; the later Save after an edit must not write mnemonic
            // text into that file.
            Harness.Edit("t.mrk", "=LDR  00000nam a2200000 a 4500\n=001  rec1\n=245  10$aRome.\n\n", "file " + sRdf + "\nclick mnuFileSaveAs\n" + EDIT + "click mnuFileSave\n");

            // The RDF keeps the title as converted.
            Assert.Contains("<bf:mainTitle>Rome.</bf:mainTitle>", File.ReadAllText(sRdf));
        }

        [Fact]
        public void SaveAfterSaveAsMrcWritesTheNewFile()
        {
            string sHome = Setup();
            // Save As moves the target to y.mrc, so the later Save asks to overwrite y.mrc and
            // writes the edit there.
            string sOut = Harness.Edit("in.mrc", null, "file " + sHome + "/y.mrc\nclick mnuFileSaveAs\n" + EDIT + "click mnuFileSave\n");

            int lCount;
            Assert.Contains("Are you sure you want to overwrite y.mrc", sOut);
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "y.mrc"), out lCount));
            // in.mrc stays as it was.
            Assert.DoesNotContain("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
        }

        [Fact]
        public void ARecordTheEngineCannotWriteIsReportedBySaveAsCompileSaveAndExtractSave()
        {
            string sHome = Setup();
            // A 520 of 10000 characters is longer than the four-digit field length a MARC
            // directory entry can hold, so the engine cannot write this record.
            string sLong = "=LDR  00000nam a2200000 a 4500\\n=001  rec002\\n=520  \\\\$a" + new string('x', 10000) + "\\n\\n\n";
            // Save As and Compile must each report the error.
            string sOut = Harness.Edit("in.mrc", null, "set rEdit " + sLong + "file " + sHome + "/y.mrc\nclick mnuFileSaveAs\nfile " + sHome + "/c.mrc\nclick mnuFileCompile\n");
            Assert.Equal(2, sOut.Split("Error Number: -7").Length - 1);
            // Save As must not announce a save that failed.
            Assert.DoesNotContain("y.mrc has been saved", sOut);

            // Saving back an extracted record that cannot be written reports the error and does
            // not claim the save.
            sOut = Harness.Edit("in.mrc", null, "click mnuFileExtractSelected\npick tableRecords 1\nclick cmdProcess\nset rEdit " + sLong + "click mnuFileSave\n");
            Assert.Contains("alert: : Error Number: -7", sOut);
            Assert.DoesNotContain("Extracted data saved back", sOut);

            // answer 1 replies to the overwrite prompt; after the failed write the text stays in
            // the editor.
            sOut = Harness.Edit("in.mrc", null, "set rEdit " + sLong + "answer 1\nclick mnuFileSave\nshow\n");
            Assert.Contains("alert: : Error Number: -7", sOut);
            Assert.Contains("=001  rec002", Harness.Texts(sOut)[0]);

            // Pointing the BIBFRAME stylesheet at a missing file makes Save As RDF fail with its
            // own error.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", "bibframe_xslt", sHome + "/none.xsl");
            sOut = Harness.Edit("in.mrc", null, "file " + sHome + "/x.rdf\nclick mnuFileSaveAs\n");
            Assert.Contains("alert: : Error Number: -10", sOut);
            Assert.DoesNotContain("x.rdf has been saved", sOut);
        }

        [Fact]
        public void AnUpperCaseExtensionOpensByItsFormat()
        {
            string sHome = Setup();
            // The extension is upper-case here, yet the file must open as binary like in.mrc.
            File.Move(Path.Combine(sHome, "in.mrc"), Path.Combine(sHome, "UP.MRC"));
            string sOut = Harness.Edit("UP.MRC", null, "show\n");

            Assert.Contains("=001  rec001\n=245  10$aTitle 1", Harness.Texts(sOut)[0]);
        }

        [Fact]
        public void ACancelledOpenLeavesTheRecentFiles()
        {
            Harness.Started();
            string sRecent = new Mac_MarcEdit.helpers().ConfigPath() + "openrecent.txt";
            string[] arrRecent = { "/a.mrk", "/b.mrk", "/c.mrk", "/d.mrk" };
            File.WriteAllLines(sRecent, arrRecent);
            // A file line with no path cancels the Open panel; the four recent entries must stay
            // as written, order included.
            Harness.Run("click MarcEditorButton\nfile\nclick mnuFileOpen\nquit\n");

            Assert.Equal(arrRecent, File.ReadAllLines(sRecent));
        }

        [Fact]
        public void OpenRefineImportIsUndoneToTheRecordsBeforeItAndAFailedExportIsReported()
        {
            string sHome = Harness.Started();
            string sTsv = Path.Combine(sHome, "t.tsv");
            // A two-row OpenRefine table holding a leader and a 001 of new1, under the header row
            // the import reads.
            File.WriteAllText(sTsv, "Record\tField\tTag\tIndicators\tSubfield\tValue\n1\t1\tLDR\t\t\t00000nam\\a2200000\\a\\4500\n\t2\t001\t\t\tnew1\n");
            // Export aims at a missing directory and must fail with an alert; import then replaces
            // old1 with new1, Special Undo returns to old1, and Save writes that.
            string sOut = Harness.Edit("t.mrk", "=LDR  00000nam\\a2200000\\a\\4500\n=001  old1\n\n", "file " + sHome + "/none/x.tsv\nclick mnuFileExportOpenRefine\nfile " + sTsv
                + "\nclick mnuFileImportOpenRefine\nshow\nclick mnuEditSpecialUndo\nshow\nclick mnuFileSave\n");

            Assert.Contains("alert: OpenRefine Export Incomplete: Error has occurred on export", sOut);
            Assert.Contains("=001  new1", Harness.Texts(sOut)[0]);
            Assert.Equal("=LDR  00000nam\\a2200000\\a\\4500\n=001  old1", Harness.Texts(sOut)[1]);
            // The import leaves its source file in place.
            Assert.True(File.Exists(sTsv));
            Assert.Contains("=001  old1", File.ReadAllText(Path.Combine(sHome, "t.mrk")));
        }

        [Fact]
        public void JumpToRecordScrollsToThatRecordsLeaderOnItsPage()
        {
            // Two hundred records at 100 a page, so jumps to 150 and 200 land on page 2.
            Setup("recordsperpage", "100");
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= 200; i++)
                sb.Append("=LDR  00000nam\\a2200000\\a\\4500\n=001  r" + i + "\n\n");
            int[] arrJumps = { 1, 50, 100, 150, 200 };
            string sCommands = "";
            foreach (int i in arrJumps)
                sCommands += "click mnuEditJump2Record\nset txtInput " + i + "\nclick cmdOK\nshow\n";
            string sOut = Harness.Edit("big.mrk", sb.ToString(), sCommands);

            // The split leaves the text before the first show at index 0, so show i sits at i + 1.
            string[] arrShows = sOut.Split("window: frmMarcEditor ");
            for (int i = 0; i < arrJumps.Length; i++)
            {
                // Each show reports the 1-based offset rEdit scrolled to; the text from there must
                // begin with the jumped-to record's leader. The appended line break lets the last
                // record, shown without its ending break, match the trailing \n.
                int iAt = int.Parse(Regex.Match(arrShows[i + 1], "rEdit \\(NSTextView\\): scrolled to (\\d+)").Groups[1].Value);
                Assert.StartsWith("=LDR  00000nam\\a2200000\\a\\4500\n=001  r" + arrJumps[i] + "\n", (Harness.Texts(sOut)[i] + "\n").Substring(iAt - 1));
            }
        }

        [Fact]
        public void AfterTheLogManagerClosesTheSessionLogTakesNewEntries()
        {
            Setup("logging_editor", "true");
            // Opening and closing the log manager must not stop logging: the replace made after it
            // still lands in the session log.
            string sOut = Harness.Edit("in.mrc", null, "click mnuReportsAdvancedLogManagement\nclose\nclick mnuEditReplace\nset txtReplaceFind Title 3\nset txtReplaceReplace Third\nclick cmdReplaceAll\nclose\nclick mnuReportsLogViewCurrent\nshow\n");

            // The entry gives record 3, the action and the field before and after, tab-separated.
            Assert.Contains("  | 3\tReplaced\t=245  10$aTitle 3\t=245  10$aThird", sOut);
        }

        [Fact]
        public void TwoSelectedRecordsAreModifiedInTheEditorAndSavedBackInPlace()
        {
            string sHome = Setup();
            // Rows 1 and 3 are the second and fourth records; the extracted text is shown, then
            // replaced with edited copies and saved back.
            string sOut = Harness.Edit("in.mrc", null, "click mnuFileExtractSelected\npick tableRecords 1\npick tableRecords 3\nclick cmdProcess\nshow\n"
                + "set rEdit =LDR  00000nam a2200000 a 4500\\n=001  rec002\\n=245  10$aTWO\\n\\n=LDR  00000nam a2200000 a 4500\\n=001  rec004\\n=245  10$aFOUR\\n\\n\nclick mnuFileSave\n");

            // The last shown text is the extraction before the edit: only rec002 and rec004, with
            // their own titles.
            Assert.Matches(@"^=LDR.*\n=001  rec002\n.*Title 2\n\n=LDR.*\n=001  rec004\n.*Title 4$", Harness.Texts(sOut)[^1]);
            int lCount;
            string sBack = Breaker(Path.Combine(sHome, "in.mrc"), out lCount);
            Assert.Equal(5, lCount);
            // All five records remain in order, with only the two extracted ones changed.
            Assert.Matches(@"rec001\n.*Title 1\n\n.*\n.*rec002\n.*TWO\n\n.*\n.*rec003\n.*Title 3\n\n.*\n.*rec004\n.*FOUR\n\n.*\n.*rec005\n.*Title 5", sBack);
        }

        [Fact]
        public void OpeningAFileFromTheRecentListMovesItFirstAndKeepsTheOtherFour()
        {
            string sHome = Harness.Started();
            string[] arrFiles = new string[5];
            for (int i = 0; i < 5; i++)
            {
                // Files a.mrk to e.mrk, each a lone leader.
                arrFiles[i] = Path.Combine(sHome, (char)('a' + i) + ".mrk");
                File.WriteAllText(arrFiles[i], "=LDR  00000nam\\a2200000\\a\\4500\n\n");
            }
            string sRecent = Path.Combine(sHome, "marcedit35", "configs", "openrecent.txt");
            // The recent list starts as a to e in order.
            File.WriteAllLines(sRecent, arrFiles);
            Harness.Edit("c.mrk", null, "");

            // Opening c.mrk puts it first; the rest keep their relative order and none is dropped.
            Assert.Equal(new string[] { arrFiles[2], arrFiles[0], arrFiles[1], arrFiles[3], arrFiles[4] }, File.ReadAllLines(sRecent));
        }
    }
}
