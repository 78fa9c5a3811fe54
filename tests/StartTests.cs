using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartMakesTheSettingsAndRunsTheWizardThenOpensTheMainWindow()
        {
            string sHome = Harness.NewHome();
            string sOut = Harness.Run("windows\nclick cmdNext\nclick cmdFinished\nwindows\nquit\n");

            Assert.True(File.Exists(Path.Combine(sHome, "marcedit35", "configs", "config.xml")));
            Assert.Contains("frmStartupWizard", sOut);
            Assert.Equal("false", Harness.Settings("default", "firstrun"));
            string sAfter = sOut.Substring(sOut.LastIndexOf("MainWindow"));
            Assert.DoesNotContain("frmStartupWizardFinished", sAfter);
        }

        [Fact]
        public void LaterStartOpensTheMainWindowWithoutTheWizard()
        {
            Harness.NewHome();
            Harness.Run("click cmdNext\nclick cmdFinished\nquit\n");
            string sOut = Harness.Run("windows\nclick MarcToolsButton\nwindows\nquit\n");

            Assert.DoesNotContain("frmStartupWizard", sOut);
            Assert.Contains("MainWindowController", sOut);
            Assert.Contains("MarcToolsController", sOut);
        }

        [Fact]
        public void SettingsStoreKeepsWhatWasSavedAndGivesTheDefaultForAMissingKey()
        {
            string sFile = Path.Combine(Harness.NewHome(), "store.xml");
            string sValue = "";
            Mac_MarcEdit.cxmlini.SaveSettings(sFile, "settings", "recordsperpage", "2");
            Mac_MarcEdit.cxmlini.SaveSettings(sFile, "settings", "recordsperpage", "5");

            Mac_MarcEdit.cxmlini.GetSettings(sFile, "settings", "recordsperpage", "100", ref sValue);
            Assert.Equal("5", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sFile, "settings", "missing", "dflt", ref sValue);
            Assert.Equal("dflt", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sFile, "nosection", "recordsperpage", "dflt", ref sValue);
            Assert.Equal("dflt", sValue);
        }
    }
}
