using System;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        private const string START = "click cmdNext\nclick cmdFinished\n";
        private const string EDIT = "set rEdit =LDR  00000nam a2200000 a 4500\\n=001  rec003\\n=245  10$aEDITED\\n\\n\n";

        // A fresh HOME after the first start, with the given settings, and a binary file of
        // lCount records (001 recN, 245 Title N) made through the engine.
        private static string Setup(int lCount, params string[] arrSettings)
        {
            string sHome = Harness.NewHome();
            Harness.Run(START + "quit\n");
            for (int i = 0; i < arrSettings.Length; i += 2)
            {
                Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", arrSettings[i], arrSettings[i + 1]);
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 1; i <= lCount; i++)
            {
                sb.Append("=LDR  00000nam\\a2200000\\a\\4500\n=001  rec00" + i + "\n=245  10$aTitle " + i + "\n\n");
            }
            string sMrk = Path.Combine(sHome, "in.mrk");
            string sMrc = Path.Combine(sHome, "in.mrc");
            File.WriteAllText(sMrk, sb.ToString());
            int lError;
            new mengine60.mengine60().ReadMnemonic(ref sMrk, ref sMrc, out lError);
            return sHome;
        }

        private static string Breaker(string sMrc, out int lCount)
        {
            string sOut = sMrc + ".mrk";
            int lError;
            lCount = new mengine60.mengine60().ReadMarc(ref sMrc, ref sOut, out lError);
            return File.ReadAllText(sOut);
        }

        [Fact]
        public void OpeningABinaryFileShowsItsRecordsAsMnemonicText()
        {
            string sHome = Setup(3);
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\nshow\nquit\n");

            Assert.Contains("  | =001  rec001", sOut);
            Assert.Contains("  | =245  10$aTitle 1", sOut);
            Assert.Contains("  | =001  rec003", sOut);
        }

        [Fact]
        public void PagedEditsAreKeptThroughPagingSaveAsAndCompile()
        {
            string sHome = Setup(5, "recordsperpage", "2");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\nclick cmdNext\n" + EDIT
                + "click cmdNext\nclick cmdPrevious\nshow\nfile " + sHome + "/out.mrk\nclick mnuFileSaveAs\nfile " + sHome + "/out.mrc\nclick mnuFileCompile\nquit\n");

            Assert.Contains("txtLastPage (NSTextField): \"3\"", sOut);
            Assert.Contains("  | =245  10$aEDITED", sOut);
            string sSaved = File.ReadAllText(Path.Combine(sHome, "out.mrk"));
            foreach (string sId in new string[] { "rec001", "rec002", "rec003", "EDITED", "rec005" })
            {
                Assert.Contains(sId, sSaved);
            }
            Assert.DoesNotContain("Title 4", sSaved);
            int lCount;
            string sBack = Breaker(Path.Combine(sHome, "out.mrc"), out lCount);
            Assert.Equal(4, lCount);
            Assert.Contains("=245  10$aEDITED", sBack);
            Assert.Contains("=001  rec005", sBack);
        }

        [Fact]
        public void SavingAPagedBinaryFileWritesItBackAndPagingShowsTheSavedRecords()
        {
            string sHome = Setup(5, "recordsperpage", "2");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\nclick cmdNext\n" + EDIT
                + "click mnuFileSave\nclick cmdNext\nshow\nquit\n");

            Assert.Contains("Are you sure you want to overwrite in.mrc", sOut);
            int lCount;
            Assert.Contains("$aEDITED", Breaker(Path.Combine(sHome, "in.mrc"), out lCount));
            Assert.Equal(4, lCount);
            Assert.Contains("  | =245  10$aEDITED", sOut.Substring(sOut.LastIndexOf("window:")));
        }

        [Fact]
        public void OpeningAnotherFileOrARecentOnePagesItAfresh()
        {
            string sHome = Setup(5, "recordsperpage", "2");
            File.WriteAllText(Path.Combine(sHome, "two.mrk"), "=LDR  00000nam\\a2200000\\a\\4500\n=001  two1\n\n");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\nclick cmdLast\nfile " + sHome
                + "/two.mrk\nclick mnuFileOpen\nshow\nclick mnuFileNew\nclick OpenRecentItem1\nwindows\nshow\nquit\n");

            string sFirst = sOut.Substring(0, sOut.IndexOf("1  MainWindow"));
            Assert.Contains("txtFirstPage (NSTextField): \"1\"", sFirst);
            Assert.Contains("txtLastPage (NSTextField): \"1\"", sFirst);
            Assert.Contains("3* frmMarcEditor frmMarcEditorController MarcEditor: two.mrk", sOut);
            Assert.Contains("  | =001  two1", sOut.Substring(sOut.LastIndexOf("window:")));
        }

        [Fact]
        public void WithNewWindowSetASecondFileOpensInAnotherEditorThatPagesOnce()
        {
            string sHome = Setup(5, "recordsperpage", "2", "new_window", "1");
            string sOpen = "file " + sHome + "/in.mrc\nclick mnuFileOpen\n";
            string sOut = Harness.Run("click MarcEditorButton\n" + sOpen + sOpen + "windows\nclick cmdNext\nshow\nquit\n");

            Assert.Contains("3* frmMarcEditor", sOut);
            Assert.Contains("txtFirstPage (NSTextField): \"2\"", sOut);
        }

        [Fact]
        public void ClosingAsksAboutUnsavedTextAndAClosedFileIsNotSavedInto()
        {
            string sHome = Setup(5, "recordsperpage", "2");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\n" + EDIT
                + "answer 2\nclick mnuFileClose\nshow\nanswer 3\nclick mnuFileClose\nset rEdit =LDR  00000nam a2200000 a 4500\\n=001  new1\\n\nfile "
                + sHome + "/new.mrk\nclick mnuFileSave\nset rEdit x\nanswer 2\nclick mnuFileExit\nwindows\nanswer 3\nclick mnuFileExit\nwindows\nquit\n");

            Assert.Contains("alert: : There is unsaved content in the MarcEditor.", sOut);
            Assert.Contains("  | =245  10$aEDITED", sOut);
            Assert.Equal("=LDR  00000nam a2200000 a 4500\n=001  new1\n", File.ReadAllText(Path.Combine(sHome, "new.mrk")));
            int lCount;
            Breaker(Path.Combine(sHome, "in.mrc"), out lCount);
            Assert.Equal(5, lCount);
            Assert.Contains("2* frmMarcEditor", sOut);
            Assert.DoesNotContain("frmMarcEditor", sOut.Substring(sOut.LastIndexOf("1* MainWindow")));
        }

        [Fact]
        public void SpecialUndoRestoresTheTextBeforeAGlobalChange()
        {
            string sHome = Setup(1);
            File.WriteAllText(Path.Combine(sHome, "e.mrk"), "=LDR  00000nam\\a2200000\\a\\4500\n=001  r1\n=500  \\\\$a\n=245  10$aKept\n\n");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/e.mrk\nclick mnuFileOpen\nclick mnuToolsRemoveEmptyFields_Subfields\nshow\nclick mnuEditSpecialUndo\nshow\nquit\n");

            int iUndo = sOut.LastIndexOf("window:");
            Assert.DoesNotContain("=500", sOut.Substring(0, iUndo));
            Assert.Contains("  | =500  \\\\$a", sOut.Substring(iUndo));
        }

        [Fact]
        public void AnAutosavedFileIsOfferedAndRecoveredAsUnsavedText()
        {
            string sHome = Setup(1, "autosave", "1");
            string sDir = Path.Combine(sHome, "marcedit35", "configs", "autosave");
            Directory.CreateDirectory(sDir);
            File.WriteAllText(Path.Combine(sDir, "lost"), "=LDR  00000nam\\a2200000\\a\\4500\n=001  lost1\n\n");
            string sOut = Harness.Run("click MarcEditorButton\nclick cmdShowAutoSave\npick tblAutoSave 0\nclick cmdOpen\nshow\nanswer 2\nclose\nquit\n");

            Assert.Contains("  | =001  lost1", sOut);
            Assert.Contains("cmdShowAutoSave (NSButton): \"\" off hidden", sOut);
            Assert.Contains("There is unsaved content", sOut);
            Assert.False(File.Exists(Path.Combine(sDir, "lost")));
        }

        [Fact]
        public void TheSessionLogIsShownInTheResultsWindow()
        {
            string sHome = Setup(5, "recordsperpage", "2", "logging_editor", "true");
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/in.mrc\nclick mnuFileOpen\nclick cmdNext\nclick mnuReportsLogViewCurrent\nwindows\nshow\nquit\n");

            Assert.Contains("frmResultsController Log File:", sOut);
            Assert.Contains("  | -99\tCheckChanges Run", sOut);
        }

        [Fact]
        public void OpeningAFileThatDoesNotExistSaysSo()
        {
            string sHome = Setup(1);
            string sOut = Harness.Run("click MarcEditorButton\nfile " + sHome + "/none.mrc\nclick mnuFileOpen\nquit\n");

            Assert.Contains("alert: File Not Found: " + sHome + "/none.mrc cannot be found.", sOut);
        }
    }
}
