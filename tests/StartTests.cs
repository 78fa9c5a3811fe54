/*
 * Checks what the application does at start: the first-run wizard and the settings it creates, an
 * upgrade from an older version number, and the XML settings store on its own. It also covers a
 * first start that finds only an older settings folder.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartMakesTheSettingsAndRunsTheWizardOnceThenOpensTheMainWindow()
        {
            // NewHome gives an empty home, so this run is a first start; Harness.Wizard supplies
            // the commands that finish the wizard between two window listings.
            string sHome = Harness.NewHome();
            string sOut = Harness.Run("windows\n" + Harness.Wizard + "windows\nquit\n");

            Assert.True(File.Exists(Path.Combine(sHome, "marcedit35", "configs", "config.xml")));
            Assert.Contains("frmStartupWizard", sOut);
            Assert.Equal("false", Harness.Settings("default", "firstrun"));
            // Only the text after the last MainWindow listing is searched, so the wizard's
            // finished window must be gone by then.
            Assert.DoesNotContain("frmStartupWizardFinished", sOut.Substring(sOut.LastIndexOf("MainWindow")));
            // Deleting the linked data profile checks that a later start recreates it, while the
            // wizard stays away now that firstrun is false.
            File.Delete(Path.Combine(sHome, "marcedit35", "configs", "linked_data_profile.xml"));
            sOut = Harness.Run("windows\nquit\n");
            Assert.True(File.Exists(Path.Combine(sHome, "marcedit35", "configs", "linked_data_profile.xml")));
            Assert.DoesNotContain("frmStartupWizard", sOut);
            Assert.Contains("MainWindowController", sOut);
        }

        [Fact]
        public void UpgradeKeepsTheUsersTaskAndMacroLists()
        {
            string sMacros = Path.Combine(Harness.Started(), "marcedit35", "macros");
            File.WriteAllText(Path.Combine(sMacros, "_tasks.txt"), "Three edits\tthree.txt\n");
            File.WriteAllText(Path.Combine(sMacros, "_macros.txt"), "My macro\tmine.txt\n");
            // Storing an older mac_version makes the next start an upgrade. Afterwards the stored
            // version is the current one, and the user's task and macro lists are unchanged.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(Harness.Home, "marcedit35", "configs", "config.xml"), "settings", "mac_version", "0.0.1");

            Harness.Run("quit\n");

            Assert.Equal(Mac_MarcEdit.clsGlobal.VERSION_NUMBER, Harness.Settings("settings", "mac_version"));
            Assert.Equal("Three edits\tthree.txt\n", File.ReadAllText(Path.Combine(sMacros, "_tasks.txt")));
            Assert.Equal("My macro\tmine.txt\n", File.ReadAllText(Path.Combine(sMacros, "_macros.txt")));
        }

        [Fact]
        public void SettingsStoreKeepsWhatWasSavedAndGivesTheDefaultForAMissingKey()
        {
            string sFile = Path.Combine(Harness.NewHome(), "store.xml");
            string sValue = "";
            // Saving the same key twice must keep only the later value. A missing key, or a
            // missing section, must give back the default passed in.
            Mac_MarcEdit.cxmlini.SaveSettings(sFile, "settings", "recordsperpage", "2");
            Mac_MarcEdit.cxmlini.SaveSettings(sFile, "settings", "recordsperpage", "5");

            Mac_MarcEdit.cxmlini.GetSettings(sFile, "settings", "recordsperpage", "100", ref sValue);
            Assert.Equal("5", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sFile, "settings", "missing", "dflt", ref sValue);
            Assert.Equal("dflt", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sFile, "nosection", "recordsperpage", "dflt", ref sValue);
            Assert.Equal("dflt", sValue);
        }

        [Fact]
        public void FirstStartOverAnOlderFolderExtractsEveryMissingFileAndKeepsTheOldSettings()
        {
            string sHome = Harness.Started();
            // The start's settings backup runs in the background; the folder is moved once it is made.
            string sBackup = Path.Combine(sHome, "marcedit35", "setting_backup");
            // The wait lasts up to 10000 ms for at least one file in the backup folder, so the
            // move below does not race that background work.
            SpinWait.SpinUntil(() => Directory.Exists(sBackup) && Directory.GetFiles(sBackup).Length > 0, 10000);
            // A changed setting and a deleted help_topics.txt are set up, then the folder is
            // renamed to marcedit3 so the next start finds only the older folder.
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sHome, "marcedit35", "configs", "config.xml"), "settings", "recordsperpage", "7");
            File.Delete(Path.Combine(sHome, "marcedit35", "configs", "help_topics.txt"));
            Directory.Move(Path.Combine(sHome, "marcedit35"), Path.Combine(sHome, "marcedit3"));
            // After the wizard, searching cmbOmniHelp for tool must list MARC Tools, and the
            // recordsperpage value saved before the move must still read 7.
            string sOut = Harness.Run(Harness.Wizard + "set cmbOmniHelp tool\nshow\nquit\n");

            Assert.Contains("[MARC Tools]", sOut);
            Assert.Equal("7", Harness.Settings("settings", "recordsperpage"));
        }
    }
}
