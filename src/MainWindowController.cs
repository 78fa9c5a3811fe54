/*
 * Runs the main start window. AwakeFromNib may show a first-run wizard, fills the two help combo
 * boxes, and attaches a handler to every menu item and toolbar button. It also enables or disables
 * mnuOCLC from an integration setting, rebuilds the plugin menu and starts background work. Most
 * handlers create a window controller, center it and show it against this window; others open a
 * help page in the system viewer or forward to another handler. RunThreads runs update,
 * log-cleanup, plugin-update and backup work on thread-pool tasks and posts anything that touches
 * the interface back to the main thread. Two report handlers read a record file, converting it to
 * a temporary mnemonic text file when needed, and count material types or fields and subfields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using marcengine = mengine60.mengine60;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under this name, which is how the nib
    /// finds and instantiates it.
    /// </summary>
    [Register("MainWindowController")]
    public class MainWindowController : NSWindowController
    {
        /// <summary>
        /// Topic names for the search help box; LoadOmniHelp fills it through
        /// clsOmniHelp.Initialize_Help and CmbOmniHelp_Changed passes it to Help_TextChanged to
        /// filter the box.
        /// </summary>
        List<string> pContext_Collection = new List<string>();
        /// <summary>
        /// Lookup data filled alongside pContext_Collection by Initialize_Help and handed to
        /// OpenOmniHelpTopic when a topic is chosen.
        /// </summary>
        Dictionary<string, object> pContext_Hash = new Dictionary<string, object>();

        #region "Outlets"
        /// <summary>
        /// Each [Outlet] property is bound by the nib when the window loads; AwakeFromNib uses all
        /// of them directly, so every one must be connected in the nib before it runs.
        /// </summary>
        [Outlet]
        NSBox boxQuestions { get; set; }

        [Outlet]
        NSComboBox cmbNeedHelp { get; set; }

        [Outlet]
        NSComboBox cmbOmniHelp { get; set; }

        [Outlet]
        NSButton cmdClustering { get; set; }

        [Outlet]
        NSButton cmdConvertCharacters { get; set; }

        [Outlet]
        NSButton cmdDelimitedText { get; set; }

        [Outlet]
        NSButton cmdEditMarcFile { get; set; }

        [Outlet]
        NSButton cmdHarvestOAIData { get; set; }

        [Outlet]
        NSButton cmdMainHarvest { get; set; }

        [Outlet]
        NSButton cmdMainValidator { get; set; }

        [Outlet]
        NSButton cmdMergeMARCdata { get; set; }

        [Outlet]
        NSButton cmdPreferences { get; set; }

        [Outlet]
        NSButton cmdWorkWithLinkedData { get; set; }

        [Outlet]
        NSButton cmdZ3950 { get; set; }

        [Outlet]
        NSButton GoHome { get; set; }

        [Outlet]
        NSToolbar mainToolbar { get; set; }

        [Outlet]
        NSButton MarcEditorButton { get; set; }

        [Outlet]
        NSButton MARCJoinButton { get; set; }

        [Outlet]
        NSButton MARCNextButton { get; set; }

        [Outlet]
        NSButton MARCSplitButton { get; set; }

        [Outlet]
        NSButton MarcToolsButton { get; set; }

        [Outlet]
        NSMenuItem mnuAdvancedLogManagement { get; set; }

        [Outlet]
        NSMenuItem mnuCharacterSetConvert { get; set; }

        [Outlet]
        NSMenuItem mnuDeleteLogFiles { get; set; }

        [Outlet]
        NSButtonCell mnuHelpButton { get; set; }

        [Outlet]
        NSMenuItem mnuOCLC { get; set; }

        [Outlet]
        NSMenuItem mnuOCLCBibUpload { get; set; }

        [Outlet]
        NSMenuItem mnuOCLCDownloader { get; set; }

        [Outlet]
        NSMenuItem mnuOCLCRecordsHoldings { get; set; }

        [Outlet]
        NSPopUpButton mnuPluginButtonHost { get; set; }

        [Outlet]
        NSMenuItem mnuPluginOpenPluginManager { get; set; }

        [Outlet]
        NSMenuItem mnuPlugins { get; set; }

        [Outlet]
        NSMenuItem mnuToolGenerateCallNumbers { get; set; }

        [Outlet]
        NSMenuItem mnuToolsBatchProcess { get; set; }

        [Outlet]
        NSMenuItem mnuToolsBuildLinks { get; set; }

        [Outlet]
        NSMenuItem mnuToolsCharacterset { get; set; }

        [Outlet]
        NSMenuItem mnuToolsDelimitedTextTranslator { get; set; }

        [Outlet]
        NSMenuItem mnuToolsDuplicationRecords { get; set; }

        [Outlet]
        NSMenuItem mnuToolsExportDelimited { get; set; }

        [Outlet]
        NSMenuItem mnuToolsExtractDeleteSelected { get; set; }

        [Outlet]
        NSMenuItem mnuToolsGenerateLC { get; set; }

        [Outlet]
        NSMenuItem mnuToolsGenerateReportsFieldCount { get; set; }

        [Outlet]
        NSMenuItem mnuToolsGenerateReportsFileCharacterizations { get; set; }

        [Outlet]
        NSMenuItem mnuToolsGenerateReportsMaterialTypes { get; set; }

        [Outlet]
        NSMenuItem mnuToolsHarvestOAI { get; set; }

        [Outlet]
        NSMenuItem mnuToolsJoin { get; set; }

        [Outlet]
        NSMenuItem mnuToolsMARCSQLExplorer { get; set; }

        [Outlet]
        NSMenuItem mnuToolsMARCValidator { get; set; }

        [Outlet]
        NSMenuItem mnuToolsMerge { get; set; }

        [Outlet]
        NSMenuItem mnuToolsOpenRefineExport { get; set; }

        [Outlet]
        NSMenuItem mnuToolsOpenRefineImport { get; set; }

        [Outlet]
        NSMenuItem mnuToolsSplit { get; set; }

        [Outlet]
        NSMenuItem mnuToolsUnimarcTools { get; set; }

        [Outlet]
        NSMenuItem mnuToolsValidateHeadings { get; set; }

        [Outlet]
        NSMenuItem mnuToolsVerifyURLs { get; set; }

        [Outlet]
        NSMenuItem mnuToolsVirtualKeyboard { get; set; }

        [Outlet]
        NSMenuItem mnuToolsZ3950Client { get; set; }

        [Outlet]
        NSMenuItem mnuViewAllLogFiles { get; set; }

        [Outlet]
        NSButton RDAButton { get; set; }

        [Outlet]
        NSButton ValidatorButton { get; set; }

        /// <summary>
        /// Disposes each outlet's managed wrapper and nulls the property. The null check skips
        /// outlets that were never bound or were already released, so a second call does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (cmdMainValidator != null)
            {
                cmdMainValidator.Dispose();
                cmdMainValidator = null;
            }

            if (cmdMainHarvest != null)
            {
                cmdMainHarvest.Dispose();
                cmdMainHarvest = null;
            }

            if (cmbNeedHelp != null)
            {
                cmbNeedHelp.Dispose();
                cmbNeedHelp = null;
            }

            if (boxQuestions != null)
            {
                boxQuestions.Dispose();
                boxQuestions = null;
            }

            if (cmbOmniHelp != null)
            {
                cmbOmniHelp.Dispose();
                cmbOmniHelp = null;
            }

            if (cmdClustering != null)
            {
                cmdClustering.Dispose();
                cmdClustering = null;
            }

            if (cmdConvertCharacters != null)
            {
                cmdConvertCharacters.Dispose();
                cmdConvertCharacters = null;
            }

            if (cmdDelimitedText != null)
            {
                cmdDelimitedText.Dispose();
                cmdDelimitedText = null;
            }

            if (cmdEditMarcFile != null)
            {
                cmdEditMarcFile.Dispose();
                cmdEditMarcFile = null;
            }

            if (cmdHarvestOAIData != null)
            {
                cmdHarvestOAIData.Dispose();
                cmdHarvestOAIData = null;
            }

            if (cmdMergeMARCdata != null)
            {
                cmdMergeMARCdata.Dispose();
                cmdMergeMARCdata = null;
            }

            if (cmdPreferences != null)
            {
                cmdPreferences.Dispose();
                cmdPreferences = null;
            }

            if (cmdWorkWithLinkedData != null)
            {
                cmdWorkWithLinkedData.Dispose();
                cmdWorkWithLinkedData = null;
            }

            if (cmdZ3950 != null)
            {
                cmdZ3950.Dispose();
                cmdZ3950 = null;
            }

            if (GoHome != null)
            {
                GoHome.Dispose();
                GoHome = null;
            }

            if (mainToolbar != null)
            {
                mainToolbar.Dispose();
                mainToolbar = null;
            }

            if (MarcEditorButton != null)
            {
                MarcEditorButton.Dispose();
                MarcEditorButton = null;
            }

            if (MARCJoinButton != null)
            {
                MARCJoinButton.Dispose();
                MARCJoinButton = null;
            }

            if (MARCNextButton != null)
            {
                MARCNextButton.Dispose();
                MARCNextButton = null;
            }

            if (MARCSplitButton != null)
            {
                MARCSplitButton.Dispose();
                MARCSplitButton = null;
            }

            if (MarcToolsButton != null)
            {
                MarcToolsButton.Dispose();
                MarcToolsButton = null;
            }

            if (mnuAdvancedLogManagement != null)
            {
                mnuAdvancedLogManagement.Dispose();
                mnuAdvancedLogManagement = null;
            }

            if (mnuCharacterSetConvert != null)
            {
                mnuCharacterSetConvert.Dispose();
                mnuCharacterSetConvert = null;
            }

            if (mnuDeleteLogFiles != null)
            {
                mnuDeleteLogFiles.Dispose();
                mnuDeleteLogFiles = null;
            }

            if (mnuHelpButton != null)
            {
                mnuHelpButton.Dispose();
                mnuHelpButton = null;
            }

            if (mnuOCLC != null)
            {
                mnuOCLC.Dispose();
                mnuOCLC = null;
            }

            if (mnuOCLCBibUpload != null)
            {
                mnuOCLCBibUpload.Dispose();
                mnuOCLCBibUpload = null;
            }

            if (mnuOCLCDownloader != null)
            {
                mnuOCLCDownloader.Dispose();
                mnuOCLCDownloader = null;
            }

            if (mnuOCLCRecordsHoldings != null)
            {
                mnuOCLCRecordsHoldings.Dispose();
                mnuOCLCRecordsHoldings = null;
            }

            if (mnuPluginButtonHost != null)
            {
                mnuPluginButtonHost.Dispose();
                mnuPluginButtonHost = null;
            }

            if (mnuPluginOpenPluginManager != null)
            {
                mnuPluginOpenPluginManager.Dispose();
                mnuPluginOpenPluginManager = null;
            }

            if (mnuPlugins != null)
            {
                mnuPlugins.Dispose();
                mnuPlugins = null;
            }

            if (mnuToolGenerateCallNumbers != null)
            {
                mnuToolGenerateCallNumbers.Dispose();
                mnuToolGenerateCallNumbers = null;
            }

            if (mnuToolsBatchProcess != null)
            {
                mnuToolsBatchProcess.Dispose();
                mnuToolsBatchProcess = null;
            }

            if (mnuToolsBuildLinks != null)
            {
                mnuToolsBuildLinks.Dispose();
                mnuToolsBuildLinks = null;
            }

            if (mnuToolsCharacterset != null)
            {
                mnuToolsCharacterset.Dispose();
                mnuToolsCharacterset = null;
            }

            if (mnuToolsDelimitedTextTranslator != null)
            {
                mnuToolsDelimitedTextTranslator.Dispose();
                mnuToolsDelimitedTextTranslator = null;
            }

            if (mnuToolsDuplicationRecords != null)
            {
                mnuToolsDuplicationRecords.Dispose();
                mnuToolsDuplicationRecords = null;
            }

            if (mnuToolsExportDelimited != null)
            {
                mnuToolsExportDelimited.Dispose();
                mnuToolsExportDelimited = null;
            }

            if (mnuToolsExtractDeleteSelected != null)
            {
                mnuToolsExtractDeleteSelected.Dispose();
                mnuToolsExtractDeleteSelected = null;
            }

            if (mnuToolsGenerateLC != null)
            {
                mnuToolsGenerateLC.Dispose();
                mnuToolsGenerateLC = null;
            }

            if (mnuToolsGenerateReportsFieldCount != null)
            {
                mnuToolsGenerateReportsFieldCount.Dispose();
                mnuToolsGenerateReportsFieldCount = null;
            }

            if (mnuToolsGenerateReportsFileCharacterizations != null)
            {
                mnuToolsGenerateReportsFileCharacterizations.Dispose();
                mnuToolsGenerateReportsFileCharacterizations = null;
            }

            if (mnuToolsGenerateReportsMaterialTypes != null)
            {
                mnuToolsGenerateReportsMaterialTypes.Dispose();
                mnuToolsGenerateReportsMaterialTypes = null;
            }

            if (mnuToolsHarvestOAI != null)
            {
                mnuToolsHarvestOAI.Dispose();
                mnuToolsHarvestOAI = null;
            }

            if (mnuToolsJoin != null)
            {
                mnuToolsJoin.Dispose();
                mnuToolsJoin = null;
            }

            if (mnuToolsMARCSQLExplorer != null)
            {
                mnuToolsMARCSQLExplorer.Dispose();
                mnuToolsMARCSQLExplorer = null;
            }

            if (mnuToolsMARCValidator != null)
            {
                mnuToolsMARCValidator.Dispose();
                mnuToolsMARCValidator = null;
            }

            if (mnuToolsMerge != null)
            {
                mnuToolsMerge.Dispose();
                mnuToolsMerge = null;
            }

            if (mnuToolsOpenRefineExport != null)
            {
                mnuToolsOpenRefineExport.Dispose();
                mnuToolsOpenRefineExport = null;
            }

            if (mnuToolsOpenRefineImport != null)
            {
                mnuToolsOpenRefineImport.Dispose();
                mnuToolsOpenRefineImport = null;
            }

            if (mnuToolsSplit != null)
            {
                mnuToolsSplit.Dispose();
                mnuToolsSplit = null;
            }

            if (mnuToolsUnimarcTools != null)
            {
                mnuToolsUnimarcTools.Dispose();
                mnuToolsUnimarcTools = null;
            }

            if (mnuToolsValidateHeadings != null)
            {
                mnuToolsValidateHeadings.Dispose();
                mnuToolsValidateHeadings = null;
            }

            if (mnuToolsVerifyURLs != null)
            {
                mnuToolsVerifyURLs.Dispose();
                mnuToolsVerifyURLs = null;
            }

            if (mnuToolsVirtualKeyboard != null)
            {
                mnuToolsVirtualKeyboard.Dispose();
                mnuToolsVirtualKeyboard = null;
            }

            if (mnuToolsZ3950Client != null)
            {
                mnuToolsZ3950Client.Dispose();
                mnuToolsZ3950Client = null;
            }

            if (mnuViewAllLogFiles != null)
            {
                mnuViewAllLogFiles.Dispose();
                mnuViewAllLogFiles = null;
            }

            if (RDAButton != null)
            {
                RDAButton.Dispose();
                RDAButton = null;
            }

            if (ValidatorButton != null)
            {
                ValidatorButton.Dispose();
                ValidatorButton = null;
            }
        }
        #endregion

        #region "Constructors"
        /// <summary>
        /// Used by the runtime when it wraps an existing native controller object.
        /// </summary>
        public MainWindowController(IntPtr handle) : base(handle) { }

        /// <summary>
        /// Called when the controller is decoded from an archived nib.
        /// </summary>
        [Export("initWithCoder:")]
        public MainWindowController(NSCoder coder) : base(coder) { }

        /// <summary>
        /// Creating the controller in code loads the nib named MainWindow, which binds the outlets
        /// above.
        /// </summary>
        public MainWindowController() : base("MainWindow") { }
        #endregion

        #region windowEvents
        /// <summary>
        /// Runs after the nib has connected the outlets, so the outlet uses below are valid only
        /// from here on.
        /// </summary>
        public override void AwakeFromNib()
        {
            helpers objH = new helpers();
            Window.BackgroundColor = NSColor.White;
            // A light yellow fill sets the questions box apart from the white window background.
            boxQuestions.FillColor = NSColor.FromRgb(255, 250, 205);

            Window.Center();
            base.AwakeFromNib();

            // Any failure while reading or writing the first-run settings is swallowed, so the
            // window still finishes loading.
            try
            {
                string sIsFirstRun = "";
                // The default "false" means a settings file without this key never triggers the
                // wizard; only the exact string "true" does.
                cxmlini.GetSettings(objH.XMLPath(), "default", "firstrun", "false", ref sIsFirstRun);

                if (sIsFirstRun == "true")
                {
                    frmStartupWizardController objForm = new frmStartupWizardController();
                    objForm.Window.Center();
                    // RunModalForWindow blocks here until the wizard ends the modal session, so
                    // the two settings below are written only after the wizard closes.
                    NSApplication.SharedApplication.RunModalForWindow(objForm.Window);
                    // Clearing the flag keeps the wizard from showing on the next launch; the
                    // running version number is stored next to it.
                    cxmlini.SaveSettings(objH.XMLPath(), "default", "firstrun", "false");
                    cxmlini.SaveSettings(objH.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
                }
            }
            catch { }

            Window.Title = "MarcEdit " + clsGlobal.VERSION_NUMBER + " by Jordan Sample";
            // Filling the search help box needs mainToolbar, which Initialize_Help receives, so
            // the outlets must already be bound.
            LoadOmniHelp();
            // The items the window's layout gives the "Need help?" box, in the order
            // CmbNeedHelp_Activated reads them.
            foreach (string sItem in new string[] { "Editing my first record", "Harvesting OAI data", "Merging MARC data sets",
                "Translating Excel data to MARC", "Working with linked data", "Exporting tab-delimited text",
                "Using regular expressions", "Validating MARC records", "Batch processing records", "What's new" })
            {
                cmbNeedHelp.Add(NSObject.FromObject(sItem));
            }

            //WireUp menu actions

            //utilities menu
            mnuToolsBatchProcess.Activated += MnuToolsBatchProcess_Activated;
            // Handlers are attached in code rather than through nib actions; several toolbar
            // buttons below reuse the same handler as a menu item, so both paths open the same
            // window.
            mnuToolsJoin.Activated += MnuToolsJoin_Activated;
            mnuToolsSplit.Activated += MnuToolsSplit_Activated;
            mnuToolsDuplicationRecords.Activated += MnuToolsDuplicationRecords_Activated;
            mnuToolsMerge.Activated += MnuToolsMerge_Activated;
            mnuToolsMARCValidator.Activated += MnuToolsMARCValidator_Activated;
            mnuToolsBuildLinks.Activated += MnuToolsBuildLinks_Activated;
            mnuToolsDelimitedTextTranslator.Activated += MnuToolsDelimitedTextTranslator_Activated;
            mnuToolsExportDelimited.Activated += MnuToolsExportDelimited_Activated;
            mnuToolsValidateHeadings.Activated += MnuToolsValidateHeadings_Activated;
            mnuToolsZ3950Client.Activated += MnuToolsZ3950Client_Activated;
            mnuToolsExtractDeleteSelected.Activated += MnuToolsExtractDeleteSelected_Activated;
            mnuToolsVerifyURLs.Activated += MnuToolsVerifyURLs_Activated;
            mnuToolsOpenRefineExport.Activated += MnuToolsOpenRefineExport_Activated;
            mnuToolsOpenRefineImport.Activated += MnuToolsOpenRefineImport_Activated;
            mnuToolsCharacterset.Activated += MnuToolsCharacterset_Activated;
            mnuCharacterSetConvert.Activated += MnuCharacterSetConvert_Activated;
            mnuToolsUnimarcTools.Activated += MnuToolsUnimarcTools_Activated;
            mnuToolsMARCSQLExplorer.Activated += MnuToolsMARCSQLExplorer_Activated;
            mnuToolsHarvestOAI.Activated += MnuToolsHarvestOAI_Activated;

            //preferences menu
            mnuDeleteLogFiles.Activated += MnuDeleteLogFiles_Activated;
            mnuViewAllLogFiles.Activated += MnuViewAllLogFiles_Activated;
            mnuAdvancedLogManagement.Activated += MnuAdvancedLogManagement_Activated;

            //oclc menu
            mnuToolGenerateCallNumbers.Activated += MnuToolGenerateCallNumbers_Activated;
            mnuToolsGenerateLC.Activated += MnuToolsGenerateLC_Activated;

            mnuToolsVirtualKeyboard.Activated += MnuToolsVirtualKeyboard_Activated;

            //reports
            mnuToolsGenerateReportsFieldCount.Activated += MnuToolsGenerateReportsFieldCount_Activated;
            mnuToolsGenerateReportsMaterialTypes.Activated += MnuToolsGenerateReportsMaterialTypes_Activated;
            mnuToolsGenerateReportsFileCharacterizations.Activated += MnuToolsGenerateReportsFileCharacterizations_Activated;

            //toolbar//top buttons
            MarcToolsButton.Activated += MarcToolsButton_Activated;
            MarcEditorButton.Activated += MarcEditorButton_Activated;
            cmdClustering.Activated += CmdClustering_Activated;
            cmdDelimitedText.Activated += CmdDelimitedText_Activated;
            cmdMainHarvest.Activated += CmdMainHarvest_Activated;
            cmdMainValidator.Activated += CmdMainValidator_Activated;
            // Activated fires when an entry of the fixed list is chosen; CmbNeedHelp_Activated
            // maps its index to an action.
            cmbNeedHelp.Activated += CmbNeedHelp_Activated;
            cmdWorkWithLinkedData.Activated += CmdWorkWithLinkedData_Activated;
            cmdConvertCharacters.Activated += CmdConvertCharacters_Activated;
            cmdMergeMARCdata.Activated += CmdMergeMARCdata_Activated;
            cmdHarvestOAIData.Activated += CmdHarvestOAIData_Activated;
            cmdEditMarcFile.Activated += CmdEditMarcFile_Activated;
            mnuHelpButton.Activated += MnuHelpButton_Activated;
            ValidatorButton.Activated += ValidatorButton_Activated;
            MARCJoinButton.Activated += MARCJoinButton_Activated;
            MARCSplitButton.Activated += MARCSplitButton_Activated;

            RDAButton.Activated += RDAButton_Activated;
            GoHome.Activated += GoHome_Activated;
            cmdPreferences.Activated += CmdPreferences_Activated;
            cmdZ3950.Activated += CmdZ3950_Activated;
            MARCNextButton.Activated += MARCNextButton_Activated;

            //add OCLC menu options
            mnuOCLCDownloader.Activated += MnuOCLCDownloader_Activated;
            mnuOCLCRecordsHoldings.Activated += MnuOCLCRecordsHoldings_Activated;
            mnuOCLCBibUpload.Activated += MnuOCLCBibUpload_Activated;

            //add Plugins
            mnuPluginOpenPluginManager.Activated += MnuPluginOpenPluginManager_Activated;

            //help
            cmbOmniHelp.Activated += CmbOmniHelp_Activated;          
            // Changed fires as the user edits the text, so the topic list is refiltered on each
            // edit, while Activated opens the chosen topic.
            cmbOmniHelp.Changed += CmbOmniHelp_Changed;

            string sActive = "0";
            // The menu is enabled only when the integration settings hold exactly "1"; any other
            // value, including the default "0", disables it.
            cxmlini.GetSettings(objH.IntegrationConfigPath(), "oclcapi", "IsValidate", "0", ref sActive);
            if (sActive == "1")
            {
                mnuOCLC.Enabled = true;
            }
            else
            {
                mnuOCLC.Enabled = false;
            }

            //Load Plugins
            ReloadPluginMenu();

            // ReloadPluginMenu has to run before RunThreads, because RunThreads only starts the
            // plugin update check when helpers.domains already holds plugins.
            try
            {
                // SizeLabels and RunThreads share this try, so an exception from SizeLabels also
                // skips starting the background work.
                objH.SizeLabels(this.Window, null);
                RunThreads();
            }
            catch { }
        }



        /// <summary>
        /// The toolbar harvest button reuses the menu handler, so both open the same editor and
        /// harvester pair.
        /// </summary>
        private void CmdMainHarvest_Activated(object sender, EventArgs e)
        {
            MnuToolsHarvestOAI_Activated(this, new EventArgs());
        }

        private void CmdMainValidator_Activated(object sender, EventArgs e)
        {
            MnuToolsMARCValidator_Activated(this, new EventArgs());
        }

        /// <summary>
        /// The index follows the fixed order of entries added in AwakeFromNib; -1 means no entry is
        /// selected, and the method returns.
        /// </summary>
        private void CmbNeedHelp_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            int iIndex = (int)cmbNeedHelp.SelectedIndex;
            if (iIndex == -1) return;

            string sURL = "";
            // Most entries open a help page; entries 5 and 7 open the export tool and the
            // validator instead.
            switch (iIndex)
            {
                case 0:
                    h.OpenInSystemViewer("https://marcedit.example/learning_marcedit/welcome-to-marcedit/chapter-3-editing-my-first-record/");
                    break;
                case 1:
                    h.OpenInSystemViewer("https://marcedit.example/harvest-oai-data-in-marcedit");
                    break;
                case 2:
                    h.OpenInSystemViewer("https://marcedit.example/learning_marcedit/9-2/chapter-4-merging-marc-data-sets/");
                    break;
                case 3:
                    h.OpenInSystemViewer("https://marcedit.example/translating-excel-data-to-marc");
                    break;
                case 4:
                    h.OpenInSystemViewer("https://marcedit.example/working-with-linked-data-in-marcedit");
                    break;
                case 5:
                    MnuToolsExportDelimited_Activated(this, new EventArgs());
                    break;
                case 6:
                    h.OpenInSystemViewer("https://marcedit.example/learning_marcedit/book-iii-the-marceditor/chapter-2-regular-expressions-01/");
                    break;
                case 7:
                    MnuToolsMARCValidator_Activated(this, new EventArgs());
                    break;

                case 8:
                    h.OpenInSystemViewer("https://marcedit.example/learning_marcedit/9-2/chapter-5-batch-processing-records-02/");
                    break;

                case 9:
                    h.OpenInSystemViewer("https://blog.example/archives/2726");
                    break;
            }

            if (String.IsNullOrEmpty(sURL)) return;
            h.OpenInSystemViewer(sURL);
        }

        /// <summary>
        /// Shown without blocking, against this window, like most tool windows opened from here.
        /// </summary>
        private void MnuToolsGenerateLC_Activated(object sender, EventArgs e)
        {
            frmGenerateLCSHController objForm = new frmGenerateLCSHController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// Rebuilds the plugin submenu. It empties the shared helpers.domains table, removes
        /// earlier plugin entries, reloads the plugins and adds one item per loaded plugin. It is
        /// internal, so other controllers in the assembly can call it.
        /// </summary>
        internal void ReloadPluginMenu()
        {
            var objH = new helpers();
            // helpers.domains is static, so clearing it drops the plugin entries for every user of
            // the table until LoadPlugins refills it.
            helpers.domains.Clear();
            var count = mnuPlugins.Menu.Items.Length;
            // The first three items are fixed entries and stay. With 6 items the loop removes
            // indexes 5, 4 and 3, walking backwards so a removal never shifts an item still to be
            // removed.
            if (count > 3)
            {
                for (int i = count - 1; i >= 3; i--)
                    mnuPlugins.Menu.RemoveItemAt(i);
            }

            objH.LoadPlugins();
            if (helpers.domains.Count > 0)
            {
                string[] sKeys = new string[helpers.domains.Count];
                // Keys are copied into an array first, so the loop walks a fixed snapshot of the
                // table.
                helpers.domains.Keys.CopyTo(sKeys, 0);

                try
                {
                    foreach (string s in sKeys)
                    {
                        helpers.plugin_funct objPlugin = (helpers.plugin_funct)helpers.domains[s];
                        NSMenuItem item = new NSMenuItem();
                        item.Title = objPlugin.name;
                        // The tooltip carries obj_name, and Item_Activated uses the tooltip as the
                        // key into helpers.domains, so obj_name must match the key each plugin is
                        // stored under.
                        item.ToolTip = objPlugin.obj_name;
                        // Every plugin item shares Item_Activated; the sender tells it which
                        // plugin was picked.
                        item.Activated += Item_Activated;
                        mnuPlugins.Menu.AddItem(item);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building items stops the loop, keeps the items already added
                    // and shows the full exception text.
                    objH.MessageBox(this, ex.ToString(), "", false, false);
                }
            }



        }

        /// <summary>
        /// Starts the startup background work without waiting for it. The try/catch around each
        /// Task.Run only catches failures to queue the task; exceptions thrown inside a task are
        /// left to the code the task runs.
        /// </summary>
        private void RunThreads()
        {
            helpers objH = new helpers();

            //check to see if plugins can be updated.
            string autoval = "";
            // Update checking is on by default ("1") when the setting is absent.
            cxmlini.GetSettings(objH.XMLPath(), "settings", "autoupdate", "1", ref autoval);
            if (autoval == "1")
            {
                try
                {
                    Task.Run(() =>
                    {
                        CheckUpdate();
                    });
                }
                catch { }
            }

            //clean up old log files
            try
            {
                // Log cleanup is queued on every start, whatever the settings say.
                Task.Run(() =>
                {
                    CleanLogs();
                });
            }
            catch { }

            //Check to see if plugins have updates
            if (helpers.domains.Count > 0)
            {
                // The plugin check is skipped when ReloadPluginMenu loaded no plugins.
                try
                {
                    Task.Run(() =>
                    {
                        CheckPlugins();
                    });
                }
                catch { }
            }

            //create backup
            Task.Run(() =>
            {
                // This setting is read on the worker thread; automatic backups are on by default.
                string result = "";
                cxmlini.GetSettings(objH.XMLPath(),
                    "settings",
                    "autobackup_settings",
                    "1", ref result);
                if (result == "1")
                {
                    var data = objH.GetLastBackup();
                    // GetLastBackup returns a pair; only a false second element leads to a new
                    // backup, and a failing backup is ignored.
                    if (data.Item2 == false)
                    {
                        try
                        {
                            objH.CreateAutoBackup();
                        }
                        catch { }
                    }
                }
                
            });

        }

        /// <summary>
        /// Runs on a worker task. It compares each loaded plugin's version with the list from
        /// GetAvailablePlugins and offers, on the main thread, to fetch newer ones. The list has
        /// one plugin per line with tab-separated fields: name first, path second and an optional
        /// version fourth. Any exception ends the method quietly.
        /// </summary>
        private void CheckPlugins()
        {
            helpers objH;
            string updateList;
            Hashtable update_urls;
            try
            {
                objH = new helpers();
                update_urls = new Hashtable();
                Hashtable available = new Hashtable();

                string[] pluginData = objH.GetAvailablePlugins().Split("\n".ToCharArray());
                foreach (string pg in pluginData)
                {
                    // Blank lines are skipped; every other line needs at least two tab-separated
                    // fields for the name and the path.
                    if (pg.Trim().Length > 0)
                    {
                        string[] pgItem = pg.Split("\t".ToCharArray());
                        helpers.plugin_funct plugin;


                        plugin = new helpers.plugin_funct();
                        plugin.name = pgItem[0];
                        string key = plugin.name;

                        // When a name appears on several lines, the first line wins and later ones
                        // are ignored.
                        if (!available.ContainsKey(key))
                        {
                            // A line with no fourth field, or an empty one, keeps the version
                            // 0.0.0.
                            plugin.version = "0.0.0";
                            plugin.path = pgItem[1];
                            if (pgItem.Length > 3 && pgItem[3].Trim().Length > 0)
                                plugin.version = pgItem[3].Trim();

                            available.Add(key, plugin);
                        }
                    }
                }

                string[] sKeys = new string[helpers.domains.Count];
                helpers.domains.Keys.CopyTo(sKeys, 0);
                updateList = "";
                try
                {
                    foreach (string s in sKeys)
                    {
                        helpers.plugin_funct objPlugin = (helpers.plugin_funct)helpers.domains[s];
                        if (available.ContainsKey(objPlugin.name)
                            && !string.IsNullOrEmpty(((helpers.plugin_funct)available[objPlugin.name]).version))
                        {
                            // Version compares part by part, as numbers. An installed 1.2.0
                            // against an available 1.10.0 counts as older because 2 < 10, where a
                            // plain string comparison would say the opposite.
                            if (Version.Parse(objPlugin.version) < Version.Parse(((helpers.plugin_funct)available[objPlugin.name]).version))
                            {
                                update_urls.Add(objPlugin.name, ((helpers.plugin_funct)available[objPlugin.name]).path);
                                // update_urls maps each plugin name to its download path.
                                // updateList joins the names with semicolons, so two plugins A and
                                // B give "A;B;" until the trailing semicolon is trimmed.
                                updateList += objPlugin.name + ";";
                            }
                        }
                    }
                }
                catch { }

                if (update_urls.Count > 0)
                {
                    updateList = updateList.TrimEnd(";".ToCharArray());
                    // This method runs on a worker task, so the prompt is queued onto the main
                    // thread with BeginInvokeOnMainThread, which returns without waiting for the
                    // user.
                    this.BeginInvokeOnMainThread(() =>
                    {
                        // Answering no leaves every plugin as it is and nothing is downloaded.
                        if (objH.MessageBox(this, "The following plugins have been updated: " + updateList + ".\nWould you like to update these plugins?", "Plugin Updates Available", true, true))
                        {
                            foreach (string url in update_urls.Values)
                            {
                                // Only paths on the release host are downloaded directly; any
                                // other path is opened in the system viewer so the user can fetch
                                // it by hand.
                                if (IsReleaseHost(url))
                                {
                                    objH.DownloadPluginFile(url); //release updates are on the marcedit.example domain
                                }
                                else
                                {
                                    objH.OpenInSystemViewer(url);
                                }
                            }

                            objH.MessageBox(this, "These plugins will be updated when MarcEdit restarts.", "", false, false);
                        }

                        return;
                    });

                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only for an absolute URL whose host, compared without case, is the release
        /// host itself or a subdomain of it. The dot in the suffix test rejects hosts that merely
        /// end in the same letters without being a subdomain. A relative or malformed URL returns
        /// false.
        /// </summary>
        private static bool IsReleaseHost(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            string host = uri.Host.ToLowerInvariant();
            return host == "marcedit.example" || host.EndsWith(".marcedit.example");
        }

        /// <summary>
        /// Opens the characterization report window against this window.
        /// </summary>
        private void MnuToolsGenerateReportsFileCharacterizations_Activated(object sender, EventArgs e)
        {
            frmFileCharacterizationsController objForm = new frmFileCharacterizationsController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// Counts records per material type from leader positions 06 and 07. Within each type it
        /// counts a form value taken from the 008, or from 245 $h when the record's 008 gave none.
        /// htMatCount is keyed by type; htSubCount is keyed by type and form joined with an
        /// underscore.
        /// </summary>
        private void MnuToolsGenerateReportsMaterialTypes_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            Hashtable htMatCount = new Hashtable();
            Hashtable htSubCount = new Hashtable();

            // All eight types start at zero so the report loop can cast each value to int; a type
            // still at zero is left out of the results.
            htMatCount.Add("Books", 0);
            htMatCount.Add("Continuing Resources", 0);
            htMatCount.Add("Visual Materials", 0);
            htMatCount.Add("Mixed Materials", 0);
            htMatCount.Add("Maps", 0);
            htMatCount.Add("Scores", 0);
            htMatCount.Add("Sound Recordings", 0);
            htMatCount.Add("Computer Files", 0);

            string lsource = "";
            string scur = "";
            string ldr6 = "", format = "";
            // current_material carries the type from a record's leader line to the 008 and 245
            // lines that follow it, so each record's leader has to come before those fields in the
            // file.
            string current_material = "";
            bool has_008 = false;

            string spath = "";
            // The last open folder is the dialog's starting point, falling back to the user data
            // path.
            cxmlini.GetSettings(objH.XMLPath(), "settings", "open", objH.UserDataPath(), ref spath);

            string sFilename = objH.OpenDialog(this, "Select File for Report", spath, new string[] { "*.mrc" }, true);

            // An empty name means the dialog was cancelled; the method returns without a message.
            if (string.IsNullOrEmpty(sFilename))
                return;
            if (!File.Exists(sFilename))
            {
                objH.MessageBox(this, "Defined file does not appear to exist.", "", false, false);
                return;
            }

            //process the the file...

            frmStatusController objFormStatus = new frmStatusController();
            objFormStatus.Window.Center();
            objFormStatus.ShowWindow(this);
            objFormStatus.Window.Title = "Generating Report";
            objFormStatus.SetStatus("MarcEdit: Generating Report");
            // DoEvents lets the status window draw before the long read below keeps the main
            // thread busy.
            objH.DoEvents();

            // Binary files are converted by the engine into a temporary mnemonic file, so the
            // parser below only handles text lines; a file already in mnemonic form is read in
            // place.
            if (!objH.IsMnemonicFile(sFilename))
            {
                int iStatus = 0;
                lsource = objH.GenerateTempFile();
                marcengine p = objH.CreateMARCEngine();
                p.ReadMarc(ref sFilename, ref lsource, out iStatus);
            }
            else
            {
                lsource = sFilename;
            }

            // This reads UTF-8, skipping a byte-order mark. Blank lines are skipped before
            // any Substring, so every processed line must be at least 4 characters long.
            using StreamReader addTo = new StreamReader(lsource, System.Text.Encoding.UTF8,false);
            while (addTo.Peek() > -1)
            {
                scur = addTo.ReadLine();
                if (scur.Trim().Length != 0)
                {
                    // The check ignores case, so =LDR, =ldr and =000 each start a new record.
                    if (scur.Substring(0, 4).ToLower() == "=ldr" || scur.Substring(0, 4).ToLower() == "=000")
                    {
                        //ldr06 is scur[12] in mnemonic format
                        ldr6 = scur.Substring(12, 1);
                        // The leader text starts at index 6, after a six-character prefix, so
                        // index 12 is leader position 06 and index 13 is position 07.
                        format = scur.Substring(13, 1);
                        // has_008 is reset for every record, so a form found in one record's 008
                        // never suppresses 245 $h in the next.
                        has_008 = false;

                        switch (ldr6.ToLower())
                        {
                            case "a":
                            case "t":
                                // Leader 07 of a, c, d or m makes a language-material record a
                                // book; any other value, such as s, counts it as a continuing
                                // resource.
                                if (new Regex("[acdm]").IsMatch(format))
                                {
                                    htMatCount["Books"] = (int)htMatCount["Books"] + 1;
                                    current_material = "Books";
                                }
                                else
                                {
                                    htMatCount["Continuing Resources"] = (int)htMatCount["Continuing Resources"] + 1;
                                    current_material = "Continuing Resources";

                                }
                                break;
                            case "g":
                            case "k":
                            case "r":
                            case "o":
                                htMatCount["Visual Materials"] = (int)htMatCount["Visual Materials"] + 1;
                                current_material = "Visual Materials";
                                break;
                            case "p":
                                htMatCount["Mixed Materials"] = (int)htMatCount["Mixed Materials"] + 1;
                                current_material = "Mixed Materials";
                                break;
                            case"e":
                            case "f":
                                htMatCount["Maps"] = (int)htMatCount["Maps"] + 1;
                                current_material = "Maps";
                                break;
                            case "c":
                            case "d":
                                htMatCount["Scores"] = (int)htMatCount["Scores"] + 1;
                                current_material = "Scores";
                                break;
                            case "i":
                            case "j":
                                htMatCount["Sound Recordings"] = (int)htMatCount["Sound Recordings"] + 1;
                                current_material = "Sound Recordings";
                                break;
                            case "m":
                                htMatCount["Computer Files"] = (int)htMatCount["Computer Files"] + 1;
                                current_material = "Computer Files";
                                break;
                        }
                    }
                    else if (scur.Substring(0, 4) == "=008")
                    {
                        //008/35 for maps, vis. matieral; 008/29 for others
                        string p008 = "";
                        // With the same six-character prefix, index 35 is 008 position 29, where
                        // maps and visual materials keep form of item, and index 29 is 008
                        // position 23, used for the other types.
                        if ((current_material == "Maps") || (current_material == "Visual Materials"))
                        {
                            p008 = scur.Substring(35, 1);
                        }
                        else
                        {
                            p008 = scur.Substring(29, 1);
                        }

                        // Codes outside this list, blank included, become an empty string and are
                        // not counted.
                        switch (p008.ToLower())
                        {
                            case "a":
                                p008 = "Microfilm";
                                break;
                            case "b":
                                p008 = "Microform";
                                break;
                            case "c":
                                p008 = "Microopaque";
                                break;
                            case "d":
                                p008 = "Large Print";
                                break;
                            case "f":
                                p008 = "Brailie";
                                break;
                            case "o":
                                p008 = "Online";
                                break;
                            case "q":
                                p008 = "Direct Electronic";
                                break;
                            case "r":
                                p008 = "Regular Print Reproduction";
                                break;
                            case "s":
                                p008 = "Electronic";
                                break;
                            default:
                                p008 = "";
                                break;
                        }
                        if (p008 != "")
                        {
                            // Setting has_008 keeps this record's 245 $h from being counted as a
                            // second form.
                            has_008 = true;
                            // For a Books record with code o the key is Books_Online; the first
                            // hit adds it with 1 and each later hit adds one.
                            if (!htSubCount.ContainsKey(current_material + "_" + p008))
                            {
                                htSubCount.Add(current_material + "_" + p008, 1);
                            }
                            else
                            {
                                htSubCount[current_material + "_" + p008] = (int)htSubCount[current_material + "_" + p008] + 1;
                            }
                        }
                    }
                    else if (scur.Substring(0, 4) == "=245")
                    {
                        string gmd = "";
                        // 245 $h is used only when no recognised 008 form was seen earlier in the
                        // same record; lines are handled in file order, so an 008 placed after the
                        // 245 would not stop it.
                        if ((has_008 == false) && (scur.IndexOf("$h") > -1))
                        {
                            // Splitting on $ yields the text before the first subfield, then one
                            // piece per subfield beginning with its code letter.
                            string[] ar245 = scur.Split("$".ToCharArray());

                            foreach (string ss245 in ar245)
                            {
                                if (ss245.StartsWith("h"))
                                {
                                    // For example, the piece "h[electronic resource] /" loses its
                                    // code, brackets and trailing " /" to give "electronic
                                    // resource", and the next line turns it into "Electronic
                                    // resource".
                                    gmd = ss245.Substring(1).Replace("[", "").Replace("]", "").TrimEnd(" /.:;".ToCharArray());
                                    gmd = gmd.Substring(0, 1).ToUpper() + gmd.Substring(1);
                                    break;
                                }
                            }

                            // The count uses the same type-underscore-form key as the 008 counts,
                            // so both sources merge under one subtype line in the report.
                            if (!htSubCount.ContainsKey(current_material + "_" + gmd))
                            {
                                htSubCount.Add(current_material + "_" + gmd, 1);
                            }
                            else
                            {
                                htSubCount[current_material + "_" + gmd] = (int)htSubCount[current_material + "_" + gmd] + 1;
                            }
                        }
                    }
                }
            }
            addTo.Close();

            frmResultsController objForm;
            string results;

            objForm = new frmResultsController();
            // results is plain text: one line per type with a count above zero, each followed by
            // its forms indented with a tab.
            results = "Material Type Report Results" + Environment.NewLine + Environment.NewLine;
            string[] mtypes = new string[htMatCount.Count];
            string[] subtypes = new string[htSubCount.Count];

            htMatCount.Keys.CopyTo(mtypes, 0);
            htSubCount.Keys.CopyTo(subtypes, 0);
            // Both key arrays are sorted, so types print in alphabetical order and each type's
            // forms follow alphabetically.
            Array.Sort(subtypes);
            Array.Sort(mtypes);

            foreach (string M in mtypes)
            {
                if ((int)htMatCount[M] > 0)
                {
                    results += M + ": " + Convert.ToString((int)htMatCount[M]) + Environment.NewLine;
                    foreach (string S in subtypes)
                    {
                        // Each subtype key starts with its type name; Substring(M.Length + 1)
                        // drops the name and the underscore, so Books_Online prints as Online
                        // under Books.
                        if (S.StartsWith(M))
                        {
                            results += "\t" + S.Substring(M.Length + 1) + ": " + Convert.ToString((int)htSubCount[S]) + Environment.NewLine;
                        }
                    }
                }
            }

            // The paths differ only when a temporary converted file was made, so the user's own
            // mnemonic file is never deleted; failures to delete are ignored.
            if (lsource != sFilename)
            {
                try
                {
                    System.IO.File.Delete(lsource);
                }
                catch { }
            }

            // The status window closes first, and the results text is loaded after the results
            // window is shown.
            objFormStatus.Close();
            objForm.Window.Center();
            objForm.ShowWindow(this);
            objForm.LoadResultsScreen(results, frmResultsController.LOAD_TYPE.message_type);
            objH.DoEvents();
        }

        /// <summary>
        /// Builds a tab-separated report of how often each tag occurs and, per tag, how often each
        /// subfield code occurs, then writes it to a text file the user picks.
        /// </summary>
        private void MnuToolsGenerateReportsFieldCount_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            string spath = "";
            string ssave = "";
            string sColName = "Field";
            string sColSubName = "Subfield";
            string sColTotal = "Total";
            string lsource = "";

            cxmlini.GetSettings(objH.XMLPath(), "settings", "open", objH.UserDataPath(), ref spath);
            lsource = objH.OpenDialog(this, "Select File for Report", spath, new string[] { "*.mrc" }, true);

            if (string.IsNullOrEmpty(lsource))
                return;
            // Only the chosen source file is checked here; the save location is asked for next.
            if (!File.Exists(lsource))
            {
                objH.MessageBox(this, "Defined file does not appear to exist.", "", false, false);
                return;
            }

            cxmlini.GetSettings(objH.XMLPath(), "settings", "save", objH.UserDataPath(), ref spath);
            // Cancelling the save dialog gives an empty path and ends the method. Otherwise
            // everything before the last path separator becomes the next default save folder.
            ssave = objH.SaveDialog(this.Window, "Save File", spath, new string[] {"txt" }); if (ssave.Length != 0)
            {
                cxmlini.SaveSettings(objH.XMLPath(), "settings", "save", ssave.Substring(0, ssave.LastIndexOf(Path.DirectorySeparatorChar.ToString())));
            }
            else
            {
                return;
            }

            // UTF8Encoding(false) writes the report without a byte-order mark.
            UTF8Encoding encod = new UTF8Encoding(false);
            using FileStream fs = new FileStream(ssave, FileMode.Create, FileAccess.Write);
            IDictionaryEnumerator Enumerator;
            Hashtable htData = new Hashtable();
            int iSubF = 0;
            string[] subs;

            //foundData => field => subfield => count
            //htData    => field => count
            Hashtable foundData = new Hashtable();
            String source = "";
            string scur = "";
            string temp_target = "";

            frmStatusController objFormStatus = new frmStatusController();
            objFormStatus.Window.Center();
            objFormStatus.ShowWindow(this);
            objFormStatus.Window.Title = "Generating Report";
            objFormStatus.SetStatus("MarcEdit: Generating Report");
            objH.DoEvents();

            // As in the material report, a non-mnemonic file is first converted to a temporary
            // file; source then differs from lsource, and that decides the cleanup at the end.
            if (!objH.IsMnemonicFile(lsource))
            {
                int iStatus = 0;
                source = objH.GenerateTempFile();
                marcengine p = objH.CreateMARCEngine();
                p.ReadMarc(ref lsource, ref source, out iStatus);
            }
            else
            {
                source = lsource;
            }

            // This reader gets only an encoding, so StreamReader may still switch to another
            // encoding if the file starts with a different byte-order mark.
            using var addTo = new StreamReader(source, System.Text.Encoding.UTF8);
            while (addTo.Peek() > -1)
            {
                scur = addTo.ReadLine();
                if (scur.Trim().Length != 0)
                {
                    // Leader lines are renamed to =000 so the leader is counted under tag 000; the
                    // match ignores case.
                    if (scur.Substring(0, 4).ToLower() == "=ldr")
                    {
                        scur = "=000" + scur.Substring(4);
                    }
                    // A line of four characters or fewer holds only a tag and is not counted.
                    if (scur.Length > 4)
                    {
                        // Characters 1 to 3 are the tag, after the leading =.
                        temp_target = scur.Substring(1, 3);
                        subs = scur.Split("$".ToCharArray());

                        //handle the field counting day...
                        if (!foundData.ContainsKey(temp_target))
                            foundData.Add(temp_target, new Hashtable());

                        // Index 0 holds what precedes the first $, so counting starts at 1. For
                        // example, "=245  10$aTitle$cName" splits into "=245  10", "aTitle" and
                        // "cName", and codes a and c each gain one under 245.
                        for (iSubF = 1; iSubF < subs.Length; iSubF++)
                        {
                            var subHash = (Hashtable)foundData[temp_target];
                            // An empty piece, from $$ or a trailing $, has no code and is skipped.
                            if (subs[iSubF].Length >= 1)
                            {
                                if (subHash.ContainsKey(subs[iSubF].Substring(0, 1)))
                                {
                                    subHash[subs[iSubF].Substring(0, 1)] = Convert.ToInt32(subHash[subs[iSubF].Substring(0, 1)].ToString()) + 1;
                                    foundData[temp_target] = subHash;
                                }
                                else
                                {
                                    subHash.Add(subs[iSubF].Substring(0, 1), 1);
                                    foundData[temp_target] = subHash;
                                }
                            }
                        }

                        // htData counts lines per tag, so a tag repeated within one record is
                        // counted once per occurrence.
                        if (htData.ContainsKey((scur.Substring(1, 3))))
                        {
                            htData[scur.Substring(1, 3)] = Convert.ToInt32(htData[scur.Substring(1, 3)].ToString()) + 1;
                        }
                        else
                        {
                            htData.Add(scur.Substring(1, 3), 1);
                        }
                    }
                }
            }
            addTo.Close();

            //start enumerate..
            string[] dataKeys = new string[htData.Keys.Count];
            htData.Keys.CopyTo(dataKeys, 0);
            // Tags are sorted as strings; three-digit tags therefore come out in numeric order,
            // with 000 first.
            Array.Sort(dataKeys);
            iSubF = 0;
            //begin building report
            scur = sColName + "\t" + sColSubName + "\t" + sColTotal + Environment.NewLine;
            foreach (string s in dataKeys)
            {
                if ((Convert.ToInt32(htData[s].ToString())) > 0)
                {
                    // Subfield codes under a tag come out in Hashtable order, which is not sorted.
                    Enumerator = ((Hashtable)foundData[s]).GetEnumerator();
                    iSubF++;
                    // A tag row holds the tag, an empty subfield column and the tag's total; the
                    // subfield rows below it start with a tab and put a $ before the code.
                    scur += s.PadRight(3, '0') + "\t\t" + htData[s].ToString() + Environment.NewLine;
                    while (Enumerator.MoveNext())
                    {
                        scur += "\t$" + Enumerator.Key + "\t" + Enumerator.Value + Environment.NewLine;
                    }
                }
            }

            if (source != lsource)
            {
                try
                {
                    File.Delete(source);
                }
                catch { }
            }

            objFormStatus.Close();
            // The file stream was opened with FileMode.Create before processing, so an existing
            // file at that path was already emptied; closing the writer also closes the stream.
            StreamWriter addTo1 = new StreamWriter(fs, encod);
            addTo1.Write(scur);
            addTo1.Close();
            objH.MessageBox(this, "Your report has been generated", "", false, false);

        }

        private void CmdWorkWithLinkedData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/working-with-linked-data-in-marcedit");
        }

        /// <summary>
        /// These toolbar buttons only open help pages in the system viewer and change nothing in
        /// the application.
        /// </summary>
        private void CmdConvertCharacters_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/learning_marcedit/9-2/dealing-with-character-encodings-in-marcedit/");
        }

        private void CmdMergeMARCdata_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/learning_marcedit/9-2/chapter-4-merging-marc-data-sets/");
        }

        private void CmdHarvestOAIData_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/harvest-oai-data-in-marcedit");
        }

        private void CmdClustering_Activated(object sender, EventArgs e)
        {
            frmClusteringController frm = new frmClusteringController();
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        private void MnuToolsVirtualKeyboard_Activated(object sender, EventArgs e)
        {
            virtualkeyboardController objForm = new virtualkeyboardController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// Opens the topic named by the box's current text, using the lookup data loaded at start.
        /// </summary>
        private void CmbOmniHelp_Activated(object sender, EventArgs e)
        {
            clsOmniHelp objHelp = new clsOmniHelp();
            objHelp.OpenOmniHelpTopic(this.Window, pContext_Hash, cmbOmniHelp.StringValue);
        }

        private void MnuToolGenerateCallNumbers_Activated(object sender, EventArgs e)
        {
            frmOCLCClassifyController objForm = new frmOCLCClassifyController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// C# cannot pass a property by ref, so the outlet is copied to a local, passed by ref to
        /// Help_TextChanged and written back in case the call replaced it.
        /// </summary>
        private void CmbOmniHelp_Changed(object sender, EventArgs e)
        {
            NSComboBox help = this.cmbOmniHelp;
            clsOmniHelp objHelp = new clsOmniHelp();
            objHelp.Help_TextChanged(ref help, ref pContext_Collection);
            this.cmbOmniHelp = help;
            // Sending popUp: to the cell opens the drop-down list, so the filtered topics show
            // while the user types.
            cmbOmniHelp.Cell.PerformSelector(new ObjCRuntime.Selector("popUp:"));
        }

        private void LoadOmniHelp()
        {
            clsOmniHelp objHelp = new clsOmniHelp();
            // Initialize_Help fills both context fields from the toolbar; the collection then
            // seeds the combo box list.
            objHelp.Initialize_Help(this.mainToolbar, ref pContext_Hash, ref pContext_Collection);
            foreach (string s in pContext_Collection)
            {
                cmbOmniHelp.Add(NSObject.FromObject(s));
            }

        }

        private void CmdDelimitedText_Activated(object sender, EventArgs e)
        {
            MnuToolsDelimitedTextTranslator_Activated(this, new EventArgs());
        }

        private void CmdEditMarcFile_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/learning_marcedit/welcome-to-marcedit/chapter-3-editing-my-first-record/");

        }

        private void MnuPluginOpenPluginManager_Activated(object sender, EventArgs e)
        {
            frmPluginManagerController frm = new frmPluginManagerController();
            // The plugin manager gets this controller through pCaller, so it holds a reference
            // back to this window's controller.
            frm.pCaller = this;
            frm.Window.Center();
            frm.ShowWindow(this);
        }

        /// <summary>
        /// Runs on a worker task from RunThreads. It deletes log files last written more than 14
        /// days ago: a file changed 15 days ago is removed, one changed 13 days ago stays. A file
        /// that cannot be read or deleted is skipped, and a failure to list the folder ends the
        /// method quietly.
        /// </summary>
        private void CleanLogs()
        {
            try
            {
                helpers objHelper = new helpers();
                foreach (string file in Directory.GetFiles(objHelper.LogDataPath()))
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            var fileInfo = new FileInfo(file);
                            var lastModified = DateTime.Now - fileInfo.LastWriteTime;
                            if (lastModified.TotalDays > 14f)
                                File.Delete(file);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        private void MnuAdvancedLogManagement_Activated(object sender, EventArgs e)
        {
            frmLogManagerController frm = new frmLogManagerController();

            frm.Window.Center();
            // The nib is loaded explicitly before LoadValues runs with two empty strings, and only
            // then is the window shown.
            frm.LoadWindow();
            frm.LoadValues("", "");
            frm.ShowWindow(this);

        }

        private void MnuViewAllLogFiles_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            objH.OpenInSystemViewer(objH.LogDataPath());
        }

        /// <summary>
        /// Deletes every file in the log folder without asking. A file that cannot be deleted, such
        /// as one still in use, is skipped silently, which is why the message speaks only of files
        /// not in use.
        /// </summary>
        private void MnuDeleteLogFiles_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            foreach (string file in Directory.GetFiles(objH.LogDataPath()))
            {
                if (File.Exists(file))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                }
            }
            objH.MessageBox(this, "Log files not in use at: " + objH.LogDataPath() + " have been deleted.", "", false, false);

        }

        /// <summary>
        /// Opens a new editor and a harvester together; the harvester gets the editor as pCaller
        /// and is shown against the editor's window rather than this one.
        /// </summary>
        private void MnuToolsHarvestOAI_Activated(object sender, EventArgs e)
        {
            frmMarcEditorController objEditor = new frmMarcEditorController();
            frmOAIHarvesterController objHarvester = new frmOAIHarvesterController();
            objEditor.Window.Center();
            objHarvester.pCaller = objEditor;
            objHarvester.Window.Center();

            objEditor.ShowWindow(this);
            objHarvester.ShowWindow(objEditor.Window);

        }

        private void MnuToolsMARCSQLExplorer_Activated(object sender, EventArgs e)
        {
            frmSQLExplorerController objForm = new frmSQLExplorerController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsUnimarcTools_Activated(object sender, EventArgs e)
        {
            frmUnimarcController objForm = new frmUnimarcController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MARCNextButton_Activated(object sender, EventArgs e)
        {
            frmMARCNextController objForm = new frmMARCNextController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuCharacterSetConvert_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController objForm = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.character_conversion);
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsCharacterset_Activated(object sender, EventArgs e)
        {
            frmCharacterDetectionController objForm = new frmCharacterDetectionController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsOpenRefineImport_Activated(object sender, EventArgs e)
        {
            
            frmOpenRefineController objForm = new frmOpenRefineController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
            // The same window serves import and export; On then Off selects the import choice
            // here, and the export handler sets the reverse.
            objForm.SetRadioValue(NSCellStateValue.On, NSCellStateValue.Off);
        }

        private void MnuToolsOpenRefineExport_Activated(object sender, EventArgs e)
        {
            
            frmOpenRefineController objForm = new frmOpenRefineController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
            objForm.SetRadioValue(NSCellStateValue.Off, NSCellStateValue.On);
        }

        private void MnuToolsVerifyURLs_Activated(object sender, EventArgs e)
        {
           
            frmURLValidateController objForm = new frmURLValidateController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsExtractDeleteSelected_Activated(object sender, EventArgs e)
        {
            frmSelectRecordsController objForm = new frmSelectRecordsController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// Before opening the client it checks, unless settings turn the check off, whether the
        /// Z39.50 library is present. A missing library leads to an explanation and a yes/no
        /// question. Yes turns the check off for good and carries on; no ends the method without
        /// opening the client. A library present but not built as universal only produces a
        /// warning, and the client still opens.
        /// </summary>
        private void CmdZ3950_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            string strValue = "";
            // The check is on when the setting is absent, since the default is yes; the comparison
            // ignores case.
            cxmlini.GetSettings(objH.XMLPath(), "z3950", "dependency_check", "yes", ref strValue);
            if (strValue.ToLower() == "yes")
            {
                helpers.YAZ_STATUS yazStatus = objH.Check4Z3950();
                if (yazStatus == helpers.YAZ_STATUS.missing)
                {
                    objH.MessageBox(this, "Potential Z39.50 Dependency Error!!!!\n\n" +
                        "It appears that yaz has not been installed.  Z39.50 is only officially supported when installing via HomeBrew using the following commands: \n" +
                        "brew update \n" +
                        "brew install yaz --without-icu4c\n\n", "Z39.50 Dependency Error", false, false);
                    bool bOtherInstall = objH.MessageBox(this, "Have you installed Yaz via another method (manual compile or MacPorts)? \n" +
                        "If yes, MarcEdit will disable this dependency check.  Please be aware however, the preference is " +
                        "for the library to be compiled as the universal (preferred) or 64-bit binary and must be able" +
                        " to be found as: libyaz.dylib", "Z39.50 Dependency Error", true, true);
                    if (bOtherInstall)
                    {
                        cxmlini.SaveSettings(objH.XMLPath(), "z3950", "dependency_check", "no");
                    }
                    else
                    {
                        objH.MessageBox(this, "You must install yaz -- preferably using homebrew, in order to use the Z39.50 functionality.  Existing.", "", false, false);
                        return;
                    }
                }
                else if (yazStatus == helpers.YAZ_STATUS.not_universal)
                {
                    objH.MessageBox(this, "Potential Z39.50 Dependency Error!!!!\n\n" +
                       "It appears that yaz has been installed but not as a universal install.  Z39.50 is only officially supported when installing via HomeBrew as a universal image.  Reinstall yaz using the following commands: \n" +
                       "brew uninstall yaz \n" +
                       "brew update \n" +
                       "brew install --universal yaz --without-icu4c", "Z39.50 Dependency Error", false, false);
                }
            }
            MnuToolsZ3950Client_Activated(sender, new EventArgs());
        }

        private void MnuToolsZ3950Client_Activated(object sender, EventArgs e)
        {           
            frmZ3950Controller objForm = new frmZ3950Controller();
            objForm.Window.Center();
            // Unlike the other tool windows, this one is shown against
            // clsGlobal.global_main_window_object instead of this controller.
            objForm.ShowWindow(clsGlobal.global_main_window_object);
        }

        private void MnuToolsValidateHeadings_Activated(object sender, EventArgs e)
        {
            frmValidateHeadingsController objForm = new frmValidateHeadingsController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsExportDelimited_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController objForm = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.tabbed);
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsDelimitedTextTranslator_Activated(object sender, EventArgs e)
        {
            frmDelimitedTextController objForm = new frmDelimitedTextController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuHelpButton_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example/help");
        }

        private void MnuToolsBuildLinks_Activated(object sender, EventArgs e)
        {
            frmBuildLinksController objForm = new frmBuildLinksController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
            
        }

        /// <summary>
        /// Shows sMessage in a new update notification window attached to this controller.
        /// </summary>
        void MainWindowController_OnUpdateStatus(object sender, string sMessage, EventArgs e)
        {
            frmUpdateNotificationController objForm = new frmUpdateNotificationController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
            objForm.LoadMessage(sMessage);
        }

        /// <summary>
        /// Runs on a worker task. The first line of the downloaded notice is the newest version.
        /// The running version joins the bundle's short version string and build number with a dot,
        /// so short version x.y.z with build n becomes x.y.z.n. Only a strictly newer remote
        /// version leads to the notice, and any failure, including a version string that cannot be
        /// parsed, is swallowed.
        /// </summary>
        private void CheckUpdate()
        {
            string sversion = "";
            string data;
            try
            {                
                helpers objH = new helpers();
                data = objH.GetWebContent(clsGlobal.MacNotificationURI);
                sversion = data.Split(Environment.NewLine.ToCharArray())[0].Trim();
                if (!String.IsNullOrEmpty(data))
                {
                    NSObject currentBuild = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
                    NSObject currentRelease = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];
                    Version vLatestVersion = new Version(sversion);
                    Version vCurrentVersion = new Version(currentRelease.ToString() + "." + currentBuild.ToString());

                    if (vLatestVersion > vCurrentVersion)
                    {
                        // AppKit windows must be created on the main thread, so the notice is
                        // built inside InvokeOnMainThread, which waits until the block has run.
                        this.InvokeOnMainThread(() =>
                        {
                            frmUpdateNotificationController objForm = new frmUpdateNotificationController();
                            objForm.Window.Center();
                            objForm.ShowWindow(this);
                            // The notice shows the version line as a build heading, followed by
                            // the full downloaded text.
                            objForm.LoadMessage("Build #" + sversion + Environment.NewLine + Environment.NewLine + data);
                        }
                        );
                    }
                }
            }
            catch { }
        }

        private void CmdPreferences_Activated(object sender, EventArgs e)
        {
            frmPreferencesController objForm = new frmPreferencesController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void GoHome_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            h.OpenInSystemViewer("http://marcedit.example");
        }

        private void RDAButton_Activated(object sender, EventArgs e)
        {
            frmRDAHelperController objForm = new frmRDAHelperController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void ValidatorButton_Activated(object sender, EventArgs e)
        {
            MnuToolsMARCValidator_Activated(this, new EventArgs());
        }

        private void MARCJoinButton_Activated(object sender, EventArgs e)
        {
            MnuToolsJoin_Activated(this, new EventArgs());
        }

        private void MARCSplitButton_Activated(object sender, EventArgs e)
        {
            MnuToolsSplit_Activated(this, new EventArgs());
        }

        private void MarcEditorButton_Activated(object sender, EventArgs e)
        {
            frmMarcEditorController objForm = new frmMarcEditorController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }
        #endregion

        #region menuEvents
        /// <summary>
        /// Shared by the Tools menu item, both validator buttons and the help box entry, so they
        /// all open the same validator window.
        /// </summary>
        private void MnuToolsMARCValidator_Activated(object sender, EventArgs e)
        {
            frmValidatorController objForm = new frmValidatorController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsMerge_Activated(object sender, EventArgs e)
        {
            frmMergeController objForm = new frmMergeController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuToolsDuplicationRecords_Activated(object sender, EventArgs e)
        {
            frmDuplicateController objForm = new frmDuplicateController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// MarcToolsController receives this controller in gMain before it is shown.
        /// </summary>
        private void MarcToolsButton_Activated(object sender, EventArgs e)
        {
            MarcToolsController objForm = new MarcToolsController();
            objForm.Window.Center();
            objForm.gMain = this;
            objForm.ShowWindow(this);
        }

        private void MnuToolsSplit_Activated(object sender, EventArgs e)
        {
            // Split, join, batch, export and character conversion all open the same utilities
            // window, each on a different starting tab.
            frmMARCUtilitiesController objForm = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
            objForm.Window.Center();
            objForm.ShowWindow(this);

        }

        private void MnuToolsJoin_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController objForm = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
            objForm.Window.Center();
            objForm.ShowWindow(this);

        }

        private void MnuToolsBatchProcess_Activated(object sender, EventArgs e)
        {
            frmMARCUtilitiesController objForm = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuOCLCBibUpload_Activated(object sender, EventArgs e)
        {
           
            frmOCLCUploadBib2WorldCatController objForm = new frmOCLCUploadBib2WorldCatController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuOCLCRecordsHoldings_Activated(object sender, EventArgs e)
        {
            frmOCLCUpdateHoldingsController objForm = new frmOCLCUpdateHoldingsController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        private void MnuOCLCDownloader_Activated(object sender, EventArgs e)
        {
            frmOCLCDownloaderController objForm = new frmOCLCDownloaderController();
            objForm.Window.Center();
            objForm.ShowWindow(this);
        }

        /// <summary>
        /// Handles every plugin menu item. The item's tooltip is the key into helpers.domains, and
        /// the stored assembly goes to RunPlugin together with this controller. A key missing from
        /// the table or an entry of another type raises an exception here; the catch reports it and
        /// returns before RunPlugin is called.
        /// </summary>
        private void Item_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            Assembly cAssembly = null;

            try
            {
                NSMenuItem item = (NSMenuItem)sender;
                var sName = item.ToolTip;
                cAssembly = ((helpers.plugin_funct)helpers.domains[sName]).assembly;
            }
            catch (Exception ex)
            {
                objH.MessageBox(this, "Unable to load the plug-in.  Error message to follow:\n" + ex.Message, "", false, false);
                return;
            }
            objH.RunPlugin(cAssembly, this);
        }
        #endregion
    }
}
