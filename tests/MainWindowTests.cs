/*
 * Drives the application's main window through Harness.Run scripts made of click, file, show,
 * focus, answer, windows and quit lines, then checks the printed output, the files written and the
 * saved settings. Most tests call Start first. Start waits until the start-up settings backup is
 * written, because later steps use the same folder. MarcFile compiles the shared Mnemonic sample
 * into a binary MARC file, so reports and tools always get the same three records. Each test seeds
 * its input and reads its results under Harness.Home and the marcedit35 data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Three records: a book whose 008 marks it online, with two 650 fields, one of which has a
        /// $x; a film with a $h; and a serial. The report tests below count from these lines, and
        /// the leader types nam, ngm and nas decide the material types.
        /// </summary>
        private const string Mnemonic =
            "=LDR  00000nam a2200000 a 4500\n=001  rec1\n=008  200101s2020\\\\\\\\xxu\\\\\\\\\\o\\\\\\\\\\000\\0\\eng\\d\n" +
            "=245  10$aFirst book /$cby someone.\n=650  \\0$aCats.$xHistory.\n=650  \\0$aDogs.\n\n" +
            "=LDR  00000ngm a2200000 a 4500\n=001  rec2\n=245  10$aA film$h[videorecording] /$cby someone.\n\n" +
            "=LDR  00000nas a2200000 a 4500\n=001  rec3\n=245  00$aA serial.\n";

        /// <summary>
        /// Returns the marcedit35 data folder under the harness start folder once the background
        /// settings backup has written at least one file.
        /// </summary>
        private static string Start()
        {
            string sData = Path.Combine(Harness.Started(), "marcedit35");
            // The first start backs the settings up in the background; it shares its staging
            // folder with the settings export, so wait for it.
            WaitFor(delegate { return Directory.Exists(sData + "/setting_backup") && Directory.GetFiles(sData + "/setting_backup").Length > 0; });
            return sData;
        }

        /// <summary>
        /// Polls the condition up to 100 times with 100 ms sleeps, about ten seconds in all. On
        /// timeout it just returns, so the caller's assertions report the failure.
        /// </summary>
        private static void WaitFor(Func<bool> fDone)
        {
            for (int i = 0; i < 100 && !fDone(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Writes Mnemonic to in.mrk, compiles it into in.mrc with the app's own MARC engine and
        /// returns that path. The error count from ReadMnemonic is not checked.
        /// </summary>
        private static string MarcFile()
        {
            string sMrk = Path.Combine(Harness.Home, "in.mrk");
            string sMrc = Path.Combine(Harness.Home, "in.mrc");
            File.WriteAllText(sMrk, Mnemonic);
            int iError;
            new Mac_MarcEdit.helpers().CreateMARCEngine().ReadMnemonic(ref sMrk, ref sMrc, out iError);
            return sMrc;
        }

        [Fact]
        public void MainWindowAndApplicationMenuOpenTheirWindowsWithWhatTheHandlersHandThem()
        {
            Start();
            // A focus 1 line comes before each main window button, so the click goes to that
            // window rather than to the one just opened.
            string sOut = Harness.Run("click mnuToolsOpenRefineExport\nshow\nclick mnuAdvancedLogManagement\nshow\n" +
                "focus 1\nclick MARCSplitButton\nfocus 1\nclick ValidatorButton\n" +
                "click mnuSharedAboutMarcEdit\nclick mnuSharedPluginManager\nclick mnuHelpSystemInfo\nfocus 1\nclick cmdZ3950\nwindows\nquit\n");

            Assert.DoesNotContain("error:", sOut);
            // The OpenRefine window opened from the Tools menu starts in export mode: rdImport is
            // off and rdExport is on.
            Assert.Contains("rdImport (NSButton): \"\" off\nrdExport (NSButton): \"\" on", sOut.Replace("\r", ""));
            Assert.Contains("txtLogPath (NSTextField): \"\"", sOut);
            foreach (string s in new string[] { "frmMARCUtilitiesController", "frmValidatorController", "frmAboutController", "frmPluginManagerController", "Results", "frmZ3950Controller" })
                Assert.Contains(s, sOut);
            // Without the Yaz library the Z39.50 check raises this alert and then stores
            // dependency_check as no.
            Assert.Contains("alert: Z39.50 Dependency Error: Have you installed Yaz", sOut);
            Assert.Equal("no", Harness.Settings("z3950", "dependency_check"));
        }

        [Fact]
        public void SystemInfoShowsTheProgramsVersion()
        {
            Start();
            string sOut = Harness.Run("click mnuHelpSystemInfo\nshow\nquit\n").Replace("\r", "");

            // The show output prints each control as name (type) and continues multi-line text
            // under a two-space | prefix, which this expected line relies on.
            Assert.Contains("\n  | AutoUpdate Version : 3.5.81\n", sOut);
        }

        [Fact]
        public void FieldCountReportWritesTheTalliesOfTheChosenFile()
        {
            Start();
            string sReport = Path.Combine(Harness.Home, "count.txt");
            // The two file lines answer, in order, the report's choice of source file and of
            // output file.
            string sOut = Harness.Run("file " + MarcFile() + "\nfile " + sReport + "\nclick mnuToolsGenerateReportsFieldCount\nquit\n");

            Assert.Contains("Your report has been generated", sOut);
            // Trailing newlines are trimmed before the split, so no empty last entry is counted.
            string[] arrLines = File.ReadAllText(sReport).Replace("\r", "").TrimEnd('\n').Split('\n');
            Assert.Equal("Field\tSubfield\tTotal", arrLines[0]);
            // Field lines start with a digit. LDR counts as 000 in all three records, 008 appears
            // only in the first, and 650 appears twice in the first. Control fields get no
            // subfield lines.
            Assert.Equal(new string[] { "000\t\t3", "001\t\t3", "008\t\t1", "245\t\t3", "650\t\t2" }, Array.FindAll(arrLines, delegate (string s) { return char.IsDigit(s[0]); }));
            int i650 = Array.IndexOf(arrLines, "650\t\t2");
            // The two subfield lines after 650 may come in either order, so they are sorted
            // ordinally before the comparison.
            string[] arr650 = new string[] { arrLines[i650 + 1], arrLines[i650 + 2] };
            Array.Sort(arr650, StringComparer.Ordinal);
            Assert.Equal(new string[] { "\t$a\t2", "\t$x\t1" }, arr650);
            // 11 lines: the header, five field lines, three subfield lines for 245 ($a, $c and $h
            // across the records) and two for 650.
            Assert.Equal(11, arrLines.Length);
        }

        [Fact]
        public void MaterialTypeReportShowsTheTotalsInTheResultsWindow()
        {
            Start();
            string sOut = Harness.Run("file " + MarcFile() + "\nclick mnuToolsGenerateReportsMaterialTypes\nshow\nquit\n").Replace("\r", "");

            // The book is also tallied as Online and the film as Videorecording, each indented by
            // a tab under its type.
            Assert.Contains("| Books: 1\n  | \tOnline: 1\n  | Continuing Resources: 1\n  | Visual Materials: 1\n  | \tVideorecording: 1\n", sOut);
        }

        [Fact]
        public void HelpBoxFiltersTheTopicsAsYouTypeAndNeedHelpRunsItsTools()
        {
            Start();
            // Typing tool into the help box filters the topic list. Picking entry 5 of cmbNeedHelp
            // opens the MARC tools window, which the windows line then lists.
            string sOut = Harness.Run("set cmbOmniHelp tool\nshow\npick cmbNeedHelp 5\nwindows\nquit\n");

            Assert.Contains("[MARC Tools]", sOut);
            Assert.DoesNotContain("Batch edits", sOut);
            Assert.Contains("frmMARCUtilitiesController", sOut);
        }

        [Fact]
        public void ExportedSettingsComeBackOnImport()
        {
            string sData = Start();
            string sExport = Path.Combine(Harness.Home, "my.export");
            File.WriteAllText(Path.Combine(sData, "macros", "mytask.txt"), "task");
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sData, "configs", "config.xml"), "settings", "recordsperpage", "7");
            // Only the config and task groups are ticked, and the file line names where the
            // package is written.
            string sOut = Harness.Run("click mnuShareMainExport\ncheck ckConfig on\ncheck ckTasks on\nfile " + sExport + "\nclick cmdExport\nquit\n");
            Assert.Contains("Files have been generated", sOut);

            // Both exported items are changed before the import, so the asserts pass only if the
            // import restores them: recordsperpage goes from 9 back to 7 and the deleted task
            // returns.
            File.Delete(Path.Combine(sData, "macros", "mytask.txt"));
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sData, "configs", "config.xml"), "settings", "recordsperpage", "9");
            sOut = Harness.Run("file " + sExport + "\nclick mnuSharedMainImportSettings\nquit\n");

            Assert.Contains("Your settings have been imported.", sOut);
            Assert.DoesNotContain("Exception", sOut);
            Assert.Equal("7", Harness.Settings("settings", "recordsperpage"));
            Assert.Equal("task", File.ReadAllText(Path.Combine(sData, "macros", "mytask.txt")));
        }

        [Fact]
        public void IntegrationImportReplacesTheProfileAndRenumbersAClashingServer()
        {
            string sData = Start();
            string sBatch = Path.Combine(sData, "configs", "mebatch_db.xml");
            // Seeds a local server with id 1, so the profile's own server with id 1 clashes with
            // it.
            Mac_MarcEdit.cxmlini.AppendNode(sBatch, "/mebatch_db", "<service id=\"1\"><name>Mine</name></service>");
            string sProfile = Path.Combine(Harness.Home, "profile.xml");
            File.WriteAllText(sProfile, "<profile>\n  <integrations>\n    <ils_name>koha</ils_name>\n    <ils_z3950_id>1</ils_z3950_id>\n  </integrations>\n" +
                "  <oclcapi>\n    <IsValidate>1</IsValidate>\n  </oclcapi>\n  <service id=\"1\"><name>Theirs</name></service>\n</profile>\n");

            string sOut = Harness.Run("file " + sProfile + "\nclick mnuSharedImportIntegrated\nquit\n");

            Assert.Contains("Import has completed.", sOut);
            string sIntegrations = Path.Combine(sData, "configs", "integrations.xml");
            string sValue = "";
            Mac_MarcEdit.cxmlini.GetSettings(sIntegrations, "integrations", "ils_name", "", ref sValue);
            Assert.Equal("koha", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sIntegrations, "integrations", "ils_z3950_id", "", ref sValue);
            // The clash moves the imported server to id 2, and ils_z3950_id, which pointed at the
            // profile's id 1, follows it to 2. Mine keeps id 1.
            Assert.Equal("2", sValue);
            Assert.True(Mac_MarcEdit.cxmlini.BatchIdExists(sBatch, "service[@id='2' and name='Theirs']"));
            Assert.True(Mac_MarcEdit.cxmlini.BatchIdExists(sBatch, "service[@id='1' and name='Mine']"));
            Assert.Contains("mnuOCLC (NSMenuItem): \"\" off\n", Harness.Run("show\nquit\n").Replace("\r", ""));
        }

        [Fact]
        public void IntegrationImportTakesEachSectionWhenNoSpaceSeparatesThem()
        {
            string sData = Start();
            string sBatch = Path.Combine(sData, "configs", "mebatch_db.xml");
            string sProfile = Path.Combine(Harness.Home, "profile.xml");
            // The whole profile sits on one line. Ids 5 and 6 do not clash here, so ils_z3950_id
            // stays 5, and the oclcapi value and the second service still come through.
            File.WriteAllText(sProfile, "<profile><integrations><ils_name>koha</ils_name><ils_z3950_id>5</ils_z3950_id></integrations>" +
                "<oclcapi><IsValidate>1</IsValidate></oclcapi><service id=\"5\"><name>A</name></service><service id=\"6\"><name>B</name></service></profile>");

            Assert.Contains("Import has completed.", Harness.Run("file " + sProfile + "\nclick mnuSharedImportIntegrated\nquit\n"));
            string sIntegrations = Path.Combine(sData, "configs", "integrations.xml");
            string sValue = "";
            Mac_MarcEdit.cxmlini.GetSettings(sIntegrations, "integrations", "ils_z3950_id", "", ref sValue);
            Assert.Equal("5", sValue);
            Mac_MarcEdit.cxmlini.GetSettings(sIntegrations, "oclcapi", "IsValidate", "", ref sValue);
            Assert.Equal("1", sValue);
            Assert.True(Mac_MarcEdit.cxmlini.BatchIdExists(sBatch, "service[@id='6' and name='B']"));
        }

        [Fact]
        public void IntegrationImportOfABrokenPackageSaysSoAndPutsTheProfileBack()
        {
            string sData = Start();
            string sProfile = Path.Combine(Harness.Home, "profile.xml");
            // The first service element is never closed, so the profile is not well-formed XML.
            // The import must report the error and leave integrations.xml without the ils_name it
            // would have set.
            File.WriteAllText(sProfile, "<profile>\n  <integrations>\n    <ils_name>koha</ils_name>\n  </integrations>\n  <service id=\"1\"><name>Theirs</name>\n</profile>\n");

            string sOut = Harness.Run("file " + sProfile + "\nclick mnuSharedImportIntegrated\nquit\n");

            Assert.Contains("Error Processing Config file.", sOut);
            Assert.DoesNotContain("Import has completed.", sOut);
            string sValue = "";
            Mac_MarcEdit.cxmlini.GetSettings(Path.Combine(sData, "configs", "integrations.xml"), "integrations", "ils_name", "", ref sValue);
            Assert.Equal("", sValue);
        }

        [Fact]
        public void LinkedDataServiceCheckListsEachEndpointsOutcome()
        {
            string sData = Start();
            HttpListener objListener = new HttpListener();
            // Picks a random port from 40000 to 59999.
            int iPort = 40000 + new Random().Next(20000);
            objListener.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
            objListener.Start();
            // Serves exactly one request with a two-byte body, which is enough for the Here
            // endpoint to count as online.
            Task.Run(delegate
            {
                HttpListenerContext c = objListener.GetContext();
                c.Response.OutputStream.Write(new byte[] { 111, 107 }, 0, 2);
                c.Response.Close();
            });
            // Gone points at port 1 on the loopback address, where this test starts no listener,
            // so its check fails.
            File.WriteAllText(Path.Combine(sData, "configs", "linked_data_profile.xml"),
                "<marcedit_linked_data_profile><collections><collection><name>Here</name><uri>http://127.0.0.1:" + iPort + "/x</uri></collection>" +
                "<collection><name>Gone</name><uri>http://127.0.0.1:1/x</uri></collection></collections></marcedit_linked_data_profile>");

            string sOut = Harness.Run("click mnuSharedLinkedDataService\nshow\nquit\n");
            // The listener is stopped only after Run returns, so the single request is served
            // while the check runs.
            objListener.Stop();

            Assert.Contains("Here.....online.", sOut);
            Assert.Contains("Gone.....appears unavailable.", sOut);
        }

        [Fact]
        public void StartWritesTheSettingsBackupAndDeletesOldLogs()
        {
            string sData = Start();
            // Start made exactly one backup, named dailybackup followed by today's date as
            // yyyy_MM_dd.
            string[] arrBackups = Directory.GetFiles(Path.Combine(sData, "setting_backup"));
            Assert.Single(arrBackups);
            Assert.StartsWith("dailybackup" + DateTime.Now.ToString("yyyy_MM_dd"), Path.GetFileName(arrBackups[0]));

            Directory.CreateDirectory(Path.Combine(sData, "configs", "logs"));
            string sLog = Path.Combine(sData, "configs", "logs", "old.log");
            string sNew = Path.Combine(sData, "configs", "logs", "new.log");
            File.WriteAllText(sLog, "x");
            File.WriteAllText(sNew, "x");
            // old.log is backdated 20 days, so the start-up cleanup removes it, while new.log,
            // written just now, stays.
            File.SetLastWriteTime(sLog, DateTime.Now.AddDays(-20));
            Harness.Run("quit\n");
            // The cleanup can finish after the run returns, so the test polls until the file is
            // deleted.
            WaitFor(delegate { return !File.Exists(sLog); });

            Assert.False(File.Exists(sLog));
            Assert.True(File.Exists(sNew));
            // A second start on the same day adds no further backup.
            Assert.Single(Directory.GetFiles(Path.Combine(sData, "setting_backup")));
        }

        [Fact]
        public void PluginInstalledAtStartIsListedAndRunsFromItsMenuItem()
        {
            string sData = Start();
            // The start-up installer picks up a zip dropped into plugins/tmp.
            string sTmp = Path.Combine(sData, "plugins", "tmp");
            Directory.CreateDirectory(sTmp);
            string sDll = Path.Combine(Harness.Home, "sampleplugin.dll");
            BuildPlugin(sDll);
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(Path.Combine(sTmp, "sample.zip"))))
            {
                zip.PutNextEntry(new ZipEntry("sampleplugin.dll"));
                byte[] b = File.ReadAllBytes(sDll);
                zip.Write(b, 0, b.Length);
            }

            // The menu item's title comes from the assembly's title attribute. Clicking it runs
            // Startup with the main window controller as parent.
            string sOut = Harness.Run("click Sample Plug-in\nquit\n");

            // The dll was unpacked into plugins35.
            Assert.True(File.Exists(Path.Combine(sData, "plugins35", "sampleplugin.dll")));
            Assert.Contains("sample plug-in started by MainWindowController", sOut);

            // A _remove.txt line holds the plug-in title and its dll path, separated by a tab. The
            // next start deletes the dll, so the menu item is gone and the click reports an error.
            File.WriteAllText(Path.Combine(sData, "plugins", "_remove.txt"), "Sample Plug-in\t" + Path.Combine(sData, "plugins35", "sampleplugin.dll") + "\n");
            sOut = Harness.Run("click Sample Plug-in\nquit\n");
            Assert.False(File.Exists(Path.Combine(sData, "plugins35", "sampleplugin.dll")));
            Assert.Contains("error: no outlet Sample", sOut);
        }

        [Fact]
        public void ClearTempResetSettingsAndShowTheMainWindowAgain()
        {
            string sData = Start();
            string sTmp = Path.GetTempPath();
            // Of these four files in the temp folder, a.tmp and marcwork are expected to be
            // cleared, while MARC.dat and keep.txt are kept.
            foreach (string s in new string[] { "a.tmp", "marcwork", "keep.txt", "MARC.dat" })
                File.WriteAllText(Path.Combine(sTmp, s), "x");
            File.Delete(Path.Combine(sData, "configs", "help_topics.txt"));
            Mac_MarcEdit.cxmlini.SaveSettings(Path.Combine(sData, "configs", "config.xml"), "settings", "recordsperpage", "7");

            // answer 2 replies to the first prompt, and a.tmp surviving shows that this clear
            // deleted nothing. Reset restores the deleted help_topics.txt. The windows lines
            // before close, after close and after mnuSharedStartMarcEdit track the main window
            // going away and coming back.
            string sOut = Harness.Run("answer 2\nclick mnuSharedClearTemp\nclick mnuShareResetConfigData\nwindows\nclose\nwindows\nclick mnuSharedStartMarcEdit\nwindows\nquit\n");
            Assert.True(File.Exists(Path.Combine(sTmp, "a.tmp")));
            // With no scripted answer, this clear goes ahead.
            Harness.Run("click mnuSharedClearTemp\nquit\n");

            // Ordinal order puts the uppercase MARC.dat before keep.txt.
            Assert.Equal(new string[] { "MARC.dat", "keep.txt" }, Array.ConvertAll(Directory.GetFiles(sTmp), delegate (string s) { return Path.GetFileName(s); }).OrderBy(s => s, StringComparer.Ordinal));
            Assert.True(File.Exists(Path.Combine(sData, "configs", "help_topics.txt")));
            // The reset leaves recordsperpage at the 7 written before the run.
            Assert.Equal("7", Harness.Settings("settings", "recordsperpage"));
            // Splitting on the name gives one more piece than there are matches. The main window
            // is listed by the first windows line and again after the restart, but not after
            // close, so the count is 2.
            Assert.Equal(2, sOut.Split("MainWindowController").Length - 1);
        }

        [Fact]
        public void FileGivenOnTheCommandLineOpensInMarcTools()
        {
            Start();
            string sMrc = MarcFile();
            // The second Run argument is passed as the file given on the command line. The file
            // opens in MarcTools with its path shown in txtSource.
            string sOut = Harness.Run("show\nquit\n", sMrc);

            Assert.Contains("MarcTools", sOut);
            Assert.Contains("txtSource (NSTextField): \"" + sMrc + "\"", sOut);
        }

        [Fact]
        public void EditorExportsOpenRefineDataAndImportsItBackAsTheSameRecords()
        {
            Start();
            string sMrk = Path.Combine(Harness.Home, "in.mrk");
            File.WriteAllText(sMrk, Mnemonic);
            string sTsv = Path.Combine(Harness.Home, "out.tsv");
            string sJson = Path.Combine(Harness.Home, "out.json");

            // The two exports, first TSV and then JSON, run on the window opened for the
            // command-line mnemonic file. The main window's MarcEditorButton then opens an editor
            // that imports the TSV back.
            string sOut = Harness.Run("file " + sTsv + "\nclick mnuFileExportOpenRefine\nfile " + sJson + "\nclick mnuFileExportOpenRefine\n" +
                "focus 1\nclick MarcEditorButton\nfile " + sTsv + "\nclick mnuFileImportOpenRefine\nshow\nquit\n", sMrk).Replace("\r", "");

            Assert.StartsWith("Record\tField\tTag\tIndicators\tSubfield\tValue", File.ReadAllText(sTsv));
            Assert.Contains("\"tag\": \"245\"", File.ReadAllText(sJson));
            Assert.Contains("Records have been Imported.", sOut);
            // Only the text after the editor view's label is searched, and every mnemonic line
            // must appear under the show prefix, so the imported records match the originals line
            // for line.
            string sShown = sOut.Substring(sOut.IndexOf("rEdit (NSTextView):"));
            Assert.Contains("  | " + Mnemonic.Replace("\n", "\n  | "), sShown);
        }

        [Fact]
        public void IlsUploadCreatesThenUpdatesTheRecordsInTheLibrarySystem()
        {
            string sData = Start();
            string sIntegrations = Path.Combine(sData, "configs", "integrations.xml");
            string sKoha = Path.Combine(Harness.Home, "koha");
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_name", "koha");
            // The Koha hostname here is a local folder, and each held record shows up there as one
            // file.
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_hostname", sKoha);
            string sMrk = Path.Combine(Harness.Home, "in.mrk");
            // Two records, keyed by the 999 $d values 101 and 102.
            string sRecords = "=LDR  00000nam a2200000 a 4500\n=245  00$aOld title.\n=999  \\\\$d101\n\n=LDR  00000nam a2200000 a 4500\n=245  00$aOther.\n=999  \\\\$d102\n";
            File.WriteAllText(sMrk, sRecords);

            string sOut = Harness.Run("click mnuILSUpdate\nquit\n", sMrk);
            Assert.Contains("Records Processed: 2", sOut);
            Assert.Equal(2, Directory.GetFiles(sKoha).Length);

            // The second upload changes only a title. The count staying at two and the 101 file
            // holding the new title show the record was updated in place, not added.
            File.WriteAllText(sMrk, sRecords.Replace("Old title.", "New title."));
            Harness.Run("click mnuILSUpdate\nquit\n", sMrk);
            string[] arrHeld = Directory.GetFiles(sKoha);
            Assert.Equal(2, arrHeld.Length);
            string sHeld = File.ReadAllText(Array.Find(arrHeld, delegate (string s) { return File.ReadAllText(s).Contains(">101<"); }));
            Assert.Contains("New title.", sHeld);
            Assert.DoesNotContain("Old title.", sHeld);
            // The upload also saves 999 as ils_control_field.
            Assert.Equal("999", Harness.Settings("settings", "ils_control_field"));

            // With an unknown ILS name and a new id 103, the upload raises no alert and adds
            // nothing to the folder.
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_name", "other");
            File.WriteAllText(sMrk, sRecords.Replace("=999  \\\\$d102", "=999  \\\\$d103"));
            Assert.DoesNotContain("alert:", Harness.Run("click mnuILSUpdate\nquit\n", sMrk));
            Assert.Equal(2, Directory.GetFiles(sKoha).Length);

            // The local ILS writes each record as a mnemonic file named after its 901 $a, here
            // key1.mrk.
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_name", "local");
            File.WriteAllText(sMrk, "=LDR  00000nam a2200000 a 4500\n=245  00$aLocal.\n=901  \\\\$akey1\n\n");
            Harness.Run("click mnuILSUpdate\nquit\n", sMrk);
            Assert.EndsWith("=245  00$aLocal.\n=901  \\\\$akey1\n", File.ReadAllText(Path.Combine(sKoha, "key1.mrk")));
        }

        [Fact]
        public void BundledPluginsAreListedOnAFreshStartAndRunFromTheMainWindowAndTheEditor()
        {
            Start();
            // Each bundled plug-in is clicked once from the main window and once more after
            // MarcEditorButton opens the editor, so each ran line appears twice.
            string sOut = Harness.Run("click KBART Tools\nclick Internet Archive to HathiTrust\nclick MarcEditorButton\nclick KBART Tools\nclick Internet Archive to HathiTrust\nquit\n");

            Assert.DoesNotContain("alert:", sOut);
            Assert.Equal(2, sOut.Split("plug-in: KBART Tools ran").Length - 1);
            Assert.Equal(2, sOut.Split("plug-in: Internet Archive to HathiTrust ran").Length - 1);
        }

        // A plug-in is outside code: this one is the smallest the loader takes, a Connection with
        // parent_window and a Startup that says who started it.
        private static void BuildPlugin(string sPath)
        {
            // The title attribute gives the name the loader lists and the menu item shows, which
            // the test clicks as Sample Plug-in.
            CustomAttributeBuilder objTitle = new CustomAttributeBuilder(typeof(AssemblyTitleAttribute).GetConstructor(new Type[] { typeof(string) }), new object[] { "Sample Plug-in" });
            // A persisted builder is used because the assembly must be saved as a dll to go into
            // the zip.
            PersistedAssemblyBuilder ab = new PersistedAssemblyBuilder(new AssemblyName("sampleplugin"), typeof(object).Assembly, new CustomAttributeBuilder[] { objTitle });
            TypeBuilder tb = ab.DefineDynamicModule("sampleplugin").DefineType("sampleplugin.Connection", TypeAttributes.Public | TypeAttributes.Class);
            FieldBuilder fb = tb.DefineField("objParent", typeof(object), FieldAttributes.Private);
            MethodAttributes mAttr = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
            // The setter for parent_window stores its argument in objParent.
            MethodBuilder mSet = tb.DefineMethod("set_parent_window", mAttr, null, new Type[] { typeof(object) });
            ILGenerator il = mSet.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, fb);
            il.Emit(OpCodes.Ret);
            tb.DefineProperty("parent_window", PropertyAttributes.None, typeof(object), null).SetSetMethod(mSet);
            // Startup prints the prefix joined with the name of the parent's runtime type, for
            // example sample plug-in started by MainWindowController. parent_window must be set
            // first, because GetType on a null objParent throws.
            il = tb.DefineMethod("Startup", MethodAttributes.Public, null, Type.EmptyTypes).GetILGenerator();
            il.Emit(OpCodes.Ldstr, "sample plug-in started by ");
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, fb);
            il.Emit(OpCodes.Callvirt, typeof(object).GetMethod("GetType"));
            il.Emit(OpCodes.Callvirt, typeof(Type).GetProperty("Name").GetGetMethod());
            il.Emit(OpCodes.Call, typeof(string).GetMethod("Concat", new Type[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Call, typeof(Console).GetMethod("WriteLine", new Type[] { typeof(string) }));
            il.Emit(OpCodes.Ret);
            // A public parameterless constructor lets the loader create the Connection.
            tb.DefineDefaultConstructor(MethodAttributes.Public);
            // CreateType finishes the type before the assembly is saved.
            tb.CreateType();
            ab.Save(sPath);
        }

        [Fact]
        public void LocalIlsUpdateCountsItsRecordsFromOne()
        {
            // Uses the started folder directly, without waiting for the settings backup.
            string sData = Path.Combine(Harness.Started(), "marcedit35");
            string sIntegrations = Path.Combine(sData, "configs", "integrations.xml");
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_name", "local");
            Mac_MarcEdit.cxmlini.SaveSettings(sIntegrations, "integrations", "ils_hostname", Path.Combine(Harness.Home, "local"));
            string sMrk = Path.Combine(Harness.Home, "in.mrk");
            File.WriteAllText(sMrk, "=LDR  00000nam a2200000 a 4500\n=245  00$aLocal.\n=901  \\\\$akey1\n\n");
            // A single record shows the status Updating record #: 1, so the counter starts at one.
            string sOut = Harness.Run("click mnuILSUpdate\nshow\nquit\n", sMrk);

            Assert.Contains("lbStatus (NSTextField): \"Updating record #: 1\"", sOut);
        }

        [Fact]
        public void MaterialTypeReportCountsTheFirstRecordOfAFileWithAByteOrderMark()
        {
            Harness.Started();
            string sMrk = Path.Combine(Harness.Home, "bom.mrk");
            // The file is written with a UTF-8 byte order mark ahead of the first record, and
            // Books: 1 shows that record is still read.
            File.WriteAllText(sMrk, Mnemonic, new System.Text.UTF8Encoding(true));
            string sOut = Harness.Run("file " + sMrk + "\nclick mnuToolsGenerateReportsMaterialTypes\nshow\nquit\n");

            Assert.Contains("| Books: 1\n", sOut.Replace("\r", ""));
        }
    }
}
