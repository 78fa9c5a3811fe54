/*
 * Backs a MARC editor window whose text view, menus and navigation buttons come from a nib.
 * AwakeFromNib wires every menu item and navigation button to its handler, then reads stored
 * settings to pick the text encoding, font, logging mode, autosave timer, integration menus and
 * plugin menu items. The chosen encoding is kept in pEncoding and handed to the record-editing
 * object that the bulk delete commands create. Those delete commands save the editor to a
 * temporary file, run the edit on that file, and then either register a special undo or delete the
 * files they made. The transliteration commands open a transliteration window set to one direction
 * and preload it with the text read from the editor when there is any.
 */
using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
    [Register ("frmMarcEditorController")]
    public partial class frmMarcEditorController : AppKit.NSWindowController, Interfaces.IHost
    {
        #region Variables
        private System.Threading.Timer aTimer;

        private string pLoaded_File = "";
        private long pcurrentpage;
        private long pMaxPage;
        private long ptotalrecords;
        private long pback_currentpage;
        private long pback_maxpage;
        private long pback_totalrecords;
        /// <summary>
        /// A fixed chunk length in characters, kept as a constant so every use of it shares one
        /// value.
        /// </summary>
        private const int CHUNK_SIZE = 8256;
        /// <summary>
        /// 65001 is the Windows code page number for UTF-8. The encoding parsers test for it so
        /// that they build a UTF8Encoding without a byte order mark instead of asking GetEncoding
        /// for it.
        /// </summary>
        private const int CP_UTF8 = 65001;
        private bool ptxt_change;
        private bool pmanual_change;
        private System.Collections.Hashtable records_keys;


        private file_types pedit_stream;

        private int _pTaskCount;
        private int _pTaskSteps;
        private int _pTaskSteps_Finished;
        private me_taskbroker.TaskManager _pTaskObject;
        private frmStatusController _pStatus;


        internal helpers.XMLTYPES g_enumXML;
        private System.String select_source_file = "";
        /// <summary>
        /// The encoding the editor currently works in. SetEncoding and AwakeFromNib both assign it,
        /// and the record delete commands pass it to CreateMEditObject, so changing it changes how
        /// later edits read and write the file.
        /// </summary>
        internal System.Text.Encoding pEncoding;

        internal bool IsPreview;
        internal bool LoadOverride;


        //File information
        private System.String tmp_task_special_file = "";
        internal System.String gTempSpecial = "";
        internal System.String gModFile = "";
        internal System.Collections.ArrayList File_Positions = new System.Collections.ArrayList();
        internal System.Collections.Hashtable Page_Table = new System.Collections.Hashtable();


        internal bool gboolIsXML = false;
        internal long start_position = 0;
        internal long old_start_position = 0;


        //Instead of reading the file, lets read the data.
        internal System.Collections.ArrayList array_Extract;
        internal System.String array_DestFile = "";
        private int export_count;

        /// <summary>
        /// Backs MyTimer. AwakeFromNib creates it only when autosave is switched on in the
        /// settings, so any code that reads it must allow for null.
        /// </summary>
        internal System.Timers.Timer timer;

        internal bool bTask = false;
        internal frmTaskEditorController pTEditor;
        /// <summary>
        /// Autosave target for this window: the autosave folder path followed by a new GUID, set in
        /// AwakeFromNib, so two windows never share one autosave name.
        /// </summary>
        internal System.String pAutoSaveFile = "";

        /// <summary>
        /// Set once in AwakeFromNib from the logging_editor setting; when true, a log session is
        /// started and logfilehandler is meant to receive that window's log output.
        /// </summary>
        internal bool bRunLogging;
        internal System.IO.StreamWriter logfilehandler;

        private System.Collections.Hashtable tasks_in_process = new System.Collections.Hashtable();
        private System.String pTaskMessage = "";

        private bool pbHasRight2Left;
        internal string previewed_mrc_file_name = "";
        internal int pTaskIndex = -1;
        internal bool bool_manual_edit = true;

        #endregion



        private System.Collections.Hashtable objRecentList = new System.Collections.Hashtable();

        /// <summary>
        /// A plain wrapper over pTaskMessage with no checks, so null or empty text is stored as
        /// given.
        /// </summary>
        public string TaskStatusMessage
        {
            get { return pTaskMessage; }
            set { pTaskMessage = value; }
        }

        /// <summary>
        /// This returns this window's autosave timer. It is null unless the window started
        /// autosave.
        /// </summary>
        internal System.Timers.Timer MyTimer
        {
            get { return timer; }
        }

        /// <summary>
        /// The autosave button and the status label occupy the same spot, so these two methods
        /// always show exactly one of them and hide the other.
        /// </summary>
        internal void HideAutoSave()
        {
            cmdShowAutoSave.Hidden = true;
            lbStatus.Hidden = false;
            return;
        }

        internal void ShowAutoSave()
        {
            cmdShowAutoSave.Hidden = false;
            lbStatus.Hidden = true;
            return;
        }


        //Sets the encoding parameter
        public void SetEncoding(string val = "marc8", bool showToolbar = true)
        {
            System.Text.Encoding tempEncoding = null;
            if (val != "" && val.ToLower() != "ansel" && val.ToLower() != "utf8")
            {
                try
                {
                    // Settings may carry a label after the number. For "1252 (Western)" the "(" is
                    // at index 5, Substring(0, 4) gives "1252", and Trim leaves "1252". A string
                    // that begins with "(" makes the length -1, which throws and ends up as UTF-8
                    // in the catch.
                    if (val.IndexOf("(", 0) > -1)
                    {
                        val = val.Substring(0, val.IndexOf("(", 0) - 1).Trim();
                    }
                    else
                    {
                        val = val.Trim();
                    }
                    int intEncoding = 0;
                    intEncoding = Convert.ToInt32(val);
                    if (intEncoding == CP_UTF8)
                    {
                        tempEncoding = new System.Text.UTF8Encoding(false);
                    }
                    else
                    {
                        // GetEncoding throws for a code page the runtime does not support; the
                        // catch below turns that, and any non-numeric text, into UTF-8 rather than
                        // leaving pEncoding unset.
                        tempEncoding = System.Text.Encoding.GetEncoding(intEncoding);
                    }
                }
                catch
                {
                    tempEncoding = new System.Text.UTF8Encoding(false);
                }
            }
            else if (val.ToLower() == "utf8")
            {
                tempEncoding = new System.Text.UTF8Encoding(false);
            }
            else
            {
                // Reached for an empty value or "ansel", which both map to the Windows Latin-1
                // code page 1252 and not to UTF-8.
                tempEncoding = System.Text.Encoding.GetEncoding(1252);
            }

            pEncoding = tempEncoding;
        }

        #region Limited Functions in tools.cs

        private bool bdecision;
        internal bool loadSilent = false;

        #endregion
        #region Constructors

        // Called when created from unmanaged code
        public frmMarcEditorController(IntPtr handle) : base(handle)
        {
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmMarcEditorController(NSCoder coder) : base(coder)
        {
        }
        // Call to load from the XIB/NIB file
        public frmMarcEditorController() : base("frmMarcEditor")
        {
        }

        /// <summary>
        /// The override never calls base.Close, so calling Close on this controller returns without
        /// doing anything.
        /// </summary>
        public override void Close()
        {
            return;
        }

        /// <summary>
        /// Runs once after the nib loads and sets up the whole window. Handlers are attached before
        /// any setting is read, so every menu item works even if a later setting is missing or
        /// malformed. The ILS and OCLC menus, the encoding, the font, logging, autosave and the
        /// plugin items each depend on a separate stored setting.
        /// </summary>
        public override void AwakeFromNib()
        {

            string sEncoding = "";
            helpers cHelp = new helpers();
            // The GUID is added by plain string concatenation, not Path.Combine, so any path
            // separator between folder and name has to come from the value AutoSavePath returns.
            pAutoSaveFile = cHelp.AutoSavePath() + string.Format("{0}", Guid.NewGuid());
            // set value
            base.AwakeFromNib();
            this.mnuFileExit.Activated += MnuFileExit_Activated;
            this.mnuFileNew.Activated += MnuFileNew_Activated;
            this.mnuFileOpen.Activated += MnuFileOpen_Activated;
            this.mnuFileSave.Activated += MnuFileSave_Activated;
            this.mnuFileSaveAs.Activated += MnuFileSaveAs_Activated;
            this.mnuFileReturn2Main.Activated += MnuFileReturn2Main_Activated;
            this.mnuFileCompile.Activated += MnuFileCompile_Activated;
            this.mnuFileCompileToMARC8.Activated += MnuFileCompileToMARC8_Activated;
            this.mnuFileCompileToUTF8.Activated += MnuFileCompileToUTF8_Activated;
            this.mnuFileClose.Activated += MnuFileClose_Activated;

            this.mnuFileExportOpenRefine.Activated += MnuFileExportOpenRefine_Activated;
            this.mnuFileImportOpenRefine.Activated += MnuFileImportOpenRefine_Activated;
            this.mnuFilePackage4Debugging.Activated += MnuFilePackage4Debugging_Activated;
            this.mnuFileExtractSelected.Activated += MnuFileExtractSelected_Activated;

            //Edit Menu
            this.mnuEditJump2Page.Activated += MnuEditJump2Page_Activated;
            mnuEditJump2Record.Activated += MnuEditJump2Record_Activated;
            this.mnuEditFind.Activated += MnuEditFind_Activated;
            this.mnuEditReplace.Activated += MnuEditReplace_Activated;
            this.mnuEditSpecialUndo.Activated += MnuEditSpecialUndo_Activated;
            this.mnuEditConvertClipboard2Marc8.Activated += MnuEditConvertClipboard2Marc8_Activated;
            this.mnuEditConvertClipboard2UTF8.Activated += MnuEditConvertClipboard2UTF8_Activated;
            this.mnuEdit006Book.Activated += MnuEdit006Book_Activated;
            this.mnuEdit006CartoR.Activated += MnuEdit006CartoR_Activated;
            this.mnuEdit006CR.Activated += MnuEdit006CR_Activated;
            this.mnuEdit006ER.Activated += MnuEdit006ER_Activated;
            this.mnuEdit006MM.Activated += MnuEdit006MM_Activated;
            this.mnuEdit006Score.Activated += MnuEdit006Score_Activated;
            this.mnuEdit006SR.Activated += MnuEdit006SR_Activated;
            this.mnuEdit006VM.Activated += MnuEdit006VM_Activated;
            this.mnuEdit006Edit.Activated += MnuEdit006Edit_Activated;
            this.mnuEditVirtualKeyboard.Activated += MnuEditVirtualKeyboard_Activated;
            this.mnuEditDeleteRecordByRange.Activated += MnuEditDeleteRecordByRange_Activated;
            this.mnuEditDeleteRecordByBadUTF8.Activated += MnuEditDeleteRecordByBadUTF8_Activated;
            this.mnuEditChangeCasetoLower.Activated += MnuEditChangeCasetoLower_Activated;
            this.mnuEditChangeCaseInitial.Activated += MnuEditChangeCaseInitial_Activated;
            this.mnuEditChangeCasetoUpper.Activated += MnuEditChangeCasetoUpper_Activated;
            this.mnuEditChangeCaseTitle.Activated += MnuEditChangeCaseTitle_Activated;
            this.mnuEditChangeCaseCapitalizeInitial.Activated += MnuEditChangeCaseCapitalizeInitial_Activated;
            this.mnuEditFieldEditsFindRecords.Activated += MnuEditFieldEditsFindRecords_Activated;
            this.mnuEditFieldEditsLimitFieldNumber.Activated += MnuEditFieldEditsLimitFieldNumber_Activated;
            this.mnuEditShortcutsMarkRecords.Activated += MnuEditShortcutsMarkRecords_Activated;
            this.mnuEditEditShortcutsFindDuplicateTags.Activated += MnuEditEditShortcutsFindDuplicateTags_Activated;
            this.mnuEditEditShortCutsMathToDecimalDegrees.Activated += MnuEditEditShortCutsMathToDecimalDegrees_Activated;
            this.mnuEditShortCutsClearSmartCharacters.Activated += MnuEditShortCutsClearSmartCharacters_Activated;
            this.mnuEditShortCutMnemonicErrors.Activated += MnuEditShortCutMnemonicErrors_Activated;
            this.mnuEditShortCutISBN13.Activated += MnuEditShortCutISBN13_Activated;
            this.mnuEditShortcutCleanISBD.Activated += MnuEditShortcutCleanISBD_Activated;
            this.mnuEditShortCutsReplaceHTMLEntities.Activated += MnuEditShortCutsReplaceHTMLEntities_Activated;
            this.mnuEditShortcutsFieldInsertGenericLDR.Activated += MnuEditShortcutsFieldInsertGenericLDR_Activated;
            this.mnuEditWordWrap.Activated += MnuEditWordWrap_Activated;

            //Tools menu
            this.mnuToolsCatalogingCalculator.Activated += MnuToolsCatalogingCalculator_Activated;
            this.mnuToolsGenerateCutters.Activated += MnuToolsGenerateCutters_Activated;
            this.mnuToolsCuttersSanborn3.Activated += MnuToolsCuttersSanborn3_Activated;
            this.mnuToolsValidateRecords.Activated += MnuToolsValidateRecords_Activated;
            this.mnuToolsAddDeleteField.Activated += MnuToolsAddDeleteField_Activated;
            this.mnuToolsCopyField.Activated += MnuToolsCopyField_Activated;
            this.mnuToolsEditFields.Activated += MnuToolsEditFields_Activated;
            this.mnuToolsEditIndicators.Activated += MnuToolsEditIndicators_Activated;
            this.mnuToolsEditSubfields.Activated += MnuToolsEditSubfields_Activated;
            this.mnuToolsSwapFields.Activated += MnuToolsSwapFields_Activated;
            this.mnuToolsManageTasks.Activated += MnuToolsManageTasks_Activated;
            this.mnuToolsRDAHelper.Activated += MnuToolsRDAHelper_Activated;
            this.mnuToolsGenerateMARCfromURL.Activated += MnuToolsGenerateMARCfromURL_Activated;
            this.mnuToolsBuildLinks.Activated += MnuToolsBuildLinks_Activated;
            this.mnuToolsGenerateCallNumbers.Activated += MnuToolsGenerateCallNumbers_Activated;
            this.mnuToolsGenerateControlNumbers.Activated += MnuToolsGenerateControlNumbers_Activated;
            this.mnuToolsBuildNewField.Activated += MnuToolsBuildNewField_Activated;
            this.mnuToolsRemoveEmptyFields_Subfields.Activated += MnuToolsRemoveEmptyFields_Subfields_Activated;
            this.mnuToolsNormalizeLC.Activated += MnuToolsNormalizeLC_Activated;
            this.mnuToolsNormalizeMicrolif.Activated += MnuToolsNormalizeMicrolif_Activated;
            this.mnuToolsHarvestOAI.Activated += MnuToolsHarvestOAI_Activated;
            this.mnuToolsRemoveBlankLines.Activated += MnuToolsRemoveBlankLines_Activated;
            this.mnuToolsZ3950Client.Activated += MnuToolsZ3950Client_Activated;
            this.mnuToolsClusteringTools.Activated += MnuToolsClusteringTools_Activated;
            this.mnuToolsExpressionStore.Activated += MnuToolsExpressionStore_Activated;
            //--------------------
            this.mnuToolsTransliterateToArabic.Activated += MnuToolsTransliterateToArabic_Activated;
            this.mnuToolsTransliterateFromArabic.Activated += MnuToolsTransliterateFromArabic_Activated;

            this.fromBelorussianMenu.Activated += FromBelorussianMenu_Activated;
            this.toBelorussianMenu.Activated += ToBelorussianMenu_Activated;
            this.fromBulgarianMenu.Activated += FromBulgarianMenu_Activated;
            this.toBulgarianMenu.Activated += ToBulgarianMenu_Activated;
            this.fromRussianMenu.Activated += FromRussianMenu_Activated;
            this.toRussianMenu.Activated += ToRussianMenu_Activated;
            this.fromUkrainianMenu.Activated += FromUkrainianMenu_Activated;
            this.toUkrainianMenu.Activated += ToUkrainianMenu_Activated;
            this.fromGreekTransliterate.Activated += FromGreekTransliterate_Activated;
            this.toGreekTransliterate.Activated += ToGreekTransliterate_Activated;
            this.frmSerbianMenuItem.Activated += FrmSerbianMenuItem_Activated;
            this.toSerbianMenuItem.Activated += ToSerbianMenuItem_Activated;
            //--------------------

            //Record Menu
            this.mnuRecordOrderAuthor.Activated += MnuRecordOrderAuthor_Activated;
            this.mnuRecordOrderCallNumber.Activated += MnuRecordOrderCallNumber_Activated;
            this.mnuRecordOrderControlNumber.Activated += MnuRecordOrderControlNumber_Activated;
            this.mnuRecordOrderTitle.Activated += MnuRecordOrderTitle_Activated;
            this.mnuRecordOrderCustom.Activated += MnuRecordOrderCustom_Activated;
            this.mnuRecordSortWithin0xxFields.Activated += MnuRecordSortWithin0xxFields_Activated;
            this.mnuRecordSortWithinAllFields.Activated += MnuRecordSortWithinAllFields_Activated;
            this.mnuRecordSortWithinCustom.Activated += MnuRecordSortWithinCustom_Activated;

            //Reports Menu
            this.mnuReportsFieldCount.Activated += MnuReportsFieldCount_Activated;
            this.mnuReportsMarcValidator.Activated += MnuReportsMarcValidator_Activated;
            this.mnuReportsValidateHeadings.Activated += MnuReportsValidateHeadings_Activated;
            this.mnuReportsValidateISBNs.Activated += MnuReportsValidateISBNs_Activated;
            this.mnuReportsValidateISSN.Activated += MnuReportsValidateISSN_Activated;
            this.mnuReportsMaterialTypesGenerateReport.Activated += MnuReportsMaterialTypesGenerateReport_Activated;
            this.mnuReportsMaterialTypeBooks.Activated += MnuReportsMaterialTypeBooks_Activated;
            this.mnuReportsMaterialTypeComputerFiles.Activated += MnuReportsMaterialTypeComputerFiles_Activated;
            this.mnuReportsMaterialTypeContinuingResources.Activated += MnuReportsMaterialTypeContinuingResources_Activated;
            this.mnuReportsMaterialTypesMaps.Activated += MnuReportsMaterialTypesMaps_Activated;
            this.mnuReportsMaterialTypesMixMaterials.Activated += MnuReportsMaterialTypesMixMaterials_Activated;
            this.mnuReportsMaterialTypesScores.Activated += MnuReportsMaterialTypesScores_Activated;
            this.mnuReportsMaterialTypesSoundRecordings.Activated += MnuReportsMaterialTypesSoundRecordings_Activated;
            this.mnuReportsMaterialTypesVisualMaterials.Activated += MnuReportsMaterialTypesVisualMaterials_Activated;
            this.mnuReportsDeleteLogs.Activated += MnuReportsDeleteLogs_Activated;
            this.mnuReportsLogsViewAll.Activated += MnuReportsLogsViewAll_Activated;
            this.mnuReportsLogViewCurrent.Activated += MnuReportsLogViewCurrent_Activated;
            this.mnuReportsAdvancedLogManagement.Activated += MnuReportsAdvancedLogManagement_Activated;
            this.mnuReportsCustomReporting.Activated += MnuReportsCustomReporting_Activated;


            //Plugins
            this.mnuPluginPluginManager.Activated += MnuPluginPluginManager_Activated;

            //Integration features
            this.mnuILSSearch.Activated += MnuILSSearch_Activated;
            this.mnuILSUpdate.Activated += MnuILSUpdate_Activated;
            System.String retVal = "";
            // The ILS menu appears only when ils_enabled is exactly "1"; its parent title is then
            // replaced by the stored ils_name, and retVal ends up holding that name.
            cxmlini.GetSettings(System.IO.Path.Combine(new helpers().IntegrationConfigPath()), "integrations", "ils_enabled", "0", ref retVal);
            if (retVal == "1")
            {
                cxmlini.GetSettings(System.IO.Path.Combine(new helpers().IntegrationConfigPath()), "integrations", "ils_name", "", ref retVal);
                this.mnuILSParent.Title = retVal;
                this.mnuILSParentButton.Hidden = false;
            }
            // retVal is set back to "0" before the OCLC read. Afterwards, only the value "0" hides
            // the OCLC button and every other value shows it.
            retVal = "0";
            cxmlini.GetSettings(System.IO.Path.Combine(new helpers().IntegrationConfigPath()), "oclcapi", "IsValidate", "0", ref retVal);
            if (retVal == "0")
            {
                //hide menu
                this.mnuOCLCParentButton.Hidden = true;
            }
            else
            {
                //Show menu
                this.mnuOCLCParentButton.Hidden = false;
            }

            this.mnuOCLCSearch.Activated += MnuOCLCSearch_Activated;
            this.mnuOCLCLocalBibData.Activated += MnuOCLCLocalBibData_Activated;
            this.mnuOCLCMasterWorldCatData.Activated += MnuOCLCMasterWorldCatData_Activated;
            this.mnuOCLCHoldingsData.Activated += MnuOCLCHoldingsData_Activated;



            //Activate the recently added files
            ProcessOpenRecent();



            //Behind the scenses stuff....
            this.rEdit.Delegate = new TextViewDelegate(this);
            // Turns off every automatic text substitution in the editor, so typed quotes, dashes,
            // links and spellings are kept exactly as typed and not rewritten by the text system.
            this.rEdit.AutomaticDashSubstitutionEnabled = false;
            this.rEdit.AutomaticLinkDetectionEnabled = false;
            this.rEdit.AutomaticDataDetectionEnabled = false;
            this.rEdit.AutomaticQuoteSubstitutionEnabled = false;
            this.rEdit.AutomaticSpellingCorrectionEnabled = false;
            this.rEdit.AutomaticTextReplacementEnabled = false;

            this.cmdFirst.Activated += CmdFirst_Activated;
            this.cmdLast.Activated += CmdLast_Activated;
            this.cmdNext.Activated += CmdNext_Activated;
            this.cmdPrevious.Activated += CmdPrevious_Activated;

            //Get encoding value
            cxmlini.GetSettings(cHelp.XMLPath(), "settings", "editor_encoding", "UTF8", ref sEncoding);

            System.Text.Encoding tempEncoding = new System.Text.UTF8Encoding(false);
            if (sEncoding != "" && sEncoding.ToLower() != "ansel" && sEncoding.ToLower() != "utf8")
            {
                try
                {
                    if (sEncoding.IndexOf("(", 0) > -1)
                    {
                        // Same cleanup as in SetEncoding: "1252 (Western)" becomes "1252" before
                        // the number is parsed.
                        sEncoding = sEncoding.Substring(0, (sEncoding.IndexOf("(", 0) - 1)).Trim();
                    }
                    else
                    {
                        sEncoding = sEncoding.Trim();
                    }
                    int intEncoding = 0;
                    intEncoding = Convert.ToInt32(sEncoding);
                    if (intEncoding == CP_UTF8)
                    {
                        tempEncoding = new System.Text.UTF8Encoding(false);
                    }
                    else
                    {
                        tempEncoding = System.Text.Encoding.GetEncoding(intEncoding);
                    }
                }
                catch
                {
                    tempEncoding = new System.Text.UTF8Encoding(false);
                }
            }
            else if (sEncoding.ToLower() == "utf8")
            {
                tempEncoding = new System.Text.UTF8Encoding(false);
            }
            else
            {
                tempEncoding = System.Text.Encoding.GetEncoding(1252);
            }

            pEncoding = tempEncoding;

            //test for font setting
            AppKit.NSFont oldFont = this.rEdit.Font;
            string TypeFace = "";
            string TypeSize = "";
            cxmlini.GetSettings(cHelp.XMLPath(), "font", "name", "Arial Unicode MS", ref TypeFace);
            cxmlini.GetSettings(cHelp.XMLPath(), "font", "size", "13", ref TypeSize);
            try
            {
                // The defaults, when nothing is stored, are Arial Unicode MS at size 13; the
                // stored size must be a whole number string such as "13".
                this.rEdit.Font = AppKit.NSFont.FromFontName(TypeFace, Convert.ToInt32(TypeSize));
            }
            catch
            {
                this.rEdit.Font = oldFont;
            }

            // Smart insert and delete are turned off for the same reason as the substitutions
            // above, so spaces around pasted text are not added or removed.
            this.rEdit.SmartInsertDeleteEnabled = false;

            //get preference whether or not to run the logging feature

            System.String sLogging = "";
            cxmlini.GetSettings(cHelp.XMLPath(), "settings", "logging_editor", "false", ref sLogging);

            // Only "false", in any case, turns logging off; an empty string or any other value
            // turns it on.
            if (sLogging.ToLower() == "false")
            {
                bRunLogging = false;
            }
            else
            {
                bRunLogging = true;
            }

            if (bRunLogging == true)
            {
                // Any failure while starting the log session is caught and ignored, so the editor
                // still opens, with bRunLogging left true.
                try
                {
                    CreateNewLogSession();
                }
                catch { }
            }

            //lets get the autosave preferences
            this.Window.Delegate = new MarcEditorDelegate(this);

            string AutoSaveBool = "-1";
            cxmlini.GetSettings(cHelp.XMLPath(), "settings", "autosave", "-1", ref AutoSaveBool);
            // Autosave only runs when the setting is exactly "1". The default "-1" and any other
            // value leave the timer unset, and MyTimer then stays null.
            if (AutoSaveBool == "1")
            {
                // Each editor window has its own timer, which autosaves that window.
                timer = new System.Timers.Timer();
                // 5 * 60000 ms = 300000 ms, which is one save every five minutes. AutoReset true
                // makes it fire again after each interval instead of only once. Elapsed is raised
                // on a thread pool thread because no SynchronizingObject is set.
                timer.Interval = 5*60000;

                timer.AutoReset = true;
                timer.Elapsed += Timer_Elapsed;

                //start the timer
                timer.Start();

                //check for autosaves

                if (System.IO.Directory.Exists(cHelp.AutoSavePath()))
                {
                    // An earlier session may have left autosave files in this folder. The first
                    // file whose name does not begin with "." counts as a recoverable autosave,
                    // while hidden entries such as .DS_Store are skipped.
                    string[] myFiles = System.IO.Directory.GetFiles(cHelp.AutoSavePath());
                    if (myFiles.Length > 0)
                    {
                        for (int i = 0; i < myFiles.Length; i++)
                        {
                            string fName = myFiles[i];
                            if (fName.Length > 0)
                            {
                                if (!(System.IO.Path.GetFileName(fName).StartsWith(".")))
                                {
                                    // The handler is attached only at the point where the button
                                    // is shown, and the break right after it ensures it is
                                    // attached once, even when many autosave files exist.
                                    this.cmdShowAutoSave.Activated += CmdShowAutoSave_Activated;
                                    this.ShowAutoSave();
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //Now, lets do some domain config
            if (helpers.domains.Count > 0)
            {
                // The keys are copied into an array first, so the loop walks a fixed snapshot and
                // not the live Hashtable.
                String[] array = new String[helpers.domains.Count];
                helpers.domains.Keys.CopyTo(array, 0);

                try
                {
                    foreach (string key in array)
                    {
                        helpers.plugin_funct obj = (helpers.plugin_funct)helpers.domains[key];
                        var tempItem = new AppKit.NSMenuItem();
                        tempItem.Title = obj.name;
                        tempItem.ToolTip = obj.obj_name;
                        tempItem.Activated += Item_Activated;
                        this.mnuPluginsMain.AddItem(tempItem);
                    }
                }
                catch (Exception ex)
                {
                    // An exception on one entry ends the loop, so items for the remaining plugins
                    // are not added, and the error text is shown in a message box.
                    cHelp.MessageBox(this, ex.ToString());
                }
            }

            //And load the task menu
            this.LoadTaskMenu();

            //testing sizing function
            cHelp.SizeLabels(this.Window);

            //Check the window height, etc.  I don't really do this on windows..but I think it's becoming more of a requirement....
            string bHeight = "";
            string bWidth = "";
            string bState = "";
            string bX = "";
            string bY = "";

            cxmlini.GetSettings(cHelp.XMLPath(), "windowmetrics", "height", "", ref bHeight);
            cxmlini.GetSettings(cHelp.XMLPath(), "windowmetrics", "width", "", ref bWidth);
            cxmlini.GetSettings(cHelp.XMLPath(), "windowmetrics", "windowsstate", "", ref bState);
            cxmlini.GetSettings(cHelp.XMLPath(), "windowmetrics", "x", "", ref bX);
            cxmlini.GetSettings(cHelp.XMLPath(), "windowmetrics", "y", "", ref bY);

        }

        /// <summary>
        /// Flips the menu check mark first and then reads the new state, so the two if blocks
        /// always act on the state the user just chose.
        /// </summary>
        private void MnuEditWordWrap_Activated(object sender, EventArgs e)
        {
            if (mnuEditWordWrap.State == NSCellStateValue.On)
            {
                mnuEditWordWrap.State = NSCellStateValue.Off;
            }
            else
            {
                mnuEditWordWrap.State = NSCellStateValue.On;
            }


            if (mnuEditWordWrap.State == NSCellStateValue.On)
            {
                // When wrap is on, the horizontal scroller is removed so long lines wrap to the
                // view width; when wrap is off, it is restored.
                rEditContainer.HasHorizontalScroller = false;
            }
            else
            {
                rEditContainer.HasHorizontalScroller = true;
            }
        }
        /// <summary>
        /// Deletes records by position using a list such as "1,3-5", which names records 1, 3, 4
        /// and 5. Cancel or an empty answer returns before any temporary file is made.
        /// </summary>
        private void MnuEditDeleteRecordByRange_Activated(object sender, EventArgs e)
        {
            helpers cHelper = new helpers();
            string toDelete;
            var strInput = cHelper.InputBox(Window, "Delete Record(s)", "Which Records would you like to delete? (example: 1,3-5)", "");
            if (string.IsNullOrEmpty(strInput))
                return;

            toDelete = strInput;
            string tempFile =cHelper.GenerateTempFile();
            // SaveFile is given the temporary path before DeleteRecords runs, and DeleteRecords
            // then works on that file, not on the text in the view.
            SaveFile(tempFile, false, false);

            int intChanges = 0;
            // tempFile and toDelete go in by ref, so the call may change them. intChanges comes
            // back as the number of records changed, and the return value is the undo file path,
            // or empty when there is none.
            System.String strUndo = cHelper.CreateMEditObject(pEncoding).DeleteRecords(ref tempFile, ref toDelete, ref intChanges);
            // A change only counts when at least one record changed and a file path remains.
            // SetSpecialUndo then takes charge of both the temporary file and the undo file.
            if (intChanges > 0 && tempFile.Length > 0)
            {
                cHelper.SetSpecialUndo(this, intChanges, tempFile, strUndo);
            }
            else
            {
                // With no changes, the files this method made are removed. The undo file is
                // deleted only when a path was returned, because an empty path would make
                // File.Delete throw.
                if (strUndo.Length > 0)
                {
                    System.IO.File.Delete(tempFile);
                    System.IO.File.Delete(strUndo);
                }
                else
                {
                    System.IO.File.Delete(tempFile);
                }

            }

            // The completion message is shown whether or not any record was deleted.
            cHelper.MessageBox(this, "Process has completed.");
            return;
        }

        /// <summary>
        /// Removes records whose chosen field, such as 245 or a range such as 24x (240 to 249),
        /// holds invalid Unicode. It uses the same temporary-file, undo and cleanup flow as the
        /// range delete above.
        /// </summary>
        private void MnuEditDeleteRecordByBadUTF8_Activated(object sender, EventArgs e)
        {
            helpers cHelper = new helpers();
            string toDelete;
            string strMsg = "MarcEdit can evaluate specific fields and remove records that contain invalid Unicode characters in that field.\n" +
                "Fields can be defined as a particular field, or a field range as in the following examples: Single: 245; Multiple: 24x (will process 240-249)\n" +
                "Invalid records will be saved in a file with the same name as the source but with a _bad{date}.mrk extension.  Enter a field number...";

            var strInput = cHelper.InputBox(Window, "Delete Record(s", strMsg,"");
            if (string.IsNullOrEmpty(strInput))
                return;


            toDelete = strInput;
            string tempFile = cHelper.GenerateTempFile();
            SaveFile(tempFile, false, false);
            string toSave = "";

            // The removed records go to a file next to the loaded one, named with "_bad", a
            // timestamp and ".mrk". The "hh" in the format is a 12-hour clock, so a morning and an
            // afternoon run twelve hours apart get the same stamp. When no file is loaded, toSave
            // stays empty.
            if (!helpers.BlankString(Loaded_File))
            {
                toSave = Loaded_File + "_bad" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".mrk";
            }

            int intChanges = 0;
            System.String strUndo = cHelper.CreateMEditObject(pEncoding).DeleteRecordsWithInvalidCharacters(ref tempFile, ref toSave, ref toDelete, ref intChanges);

            if (intChanges > 0 && tempFile.Length > 0)
            {
                // Unlike the range delete, the count given to SetSpecialUndo here is always 1,
                // while the real number of changes, intChanges, appears only in the final message.
                cHelper.SetSpecialUndo(this, 1, tempFile, strUndo);
            }
            else
            {
                if (strUndo.Length > 0)
                {
                    System.IO.File.Delete(tempFile);
                    System.IO.File.Delete(strUndo);
                }
                else
                {
                    System.IO.File.Delete(tempFile);
                }

            }

            cHelper.MessageBox(this, "Process has completed with " + intChanges + " changes.");
            return;
        }

        /// <summary>
        /// Opens the transliteration window with latin2serbian, preloaded with the selected editor
        /// text when there is any.
        /// </summary>
        private void ToSerbianMenuItem_Activated(object sender, System.EventArgs e)
        {
            var cHelper = new helpers();
            string strSelectedText = "", strLDR = "";
            if (rEdit.Value.Length != 0)
            {
                try
                {
                    // This reads the selected editor text for the transliteration window. Errors
                    // are swallowed, so a failure leaves strSelectedText empty and the window
                    // opens with no data.
                    GetTextFromEditor(ref strSelectedText, ref strLDR, rEdit, true);
                }
                catch { }
            }

            if (string.IsNullOrEmpty(strSelectedText))
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2serbian;
                frmTransliterate.gEditor = this;
                frmTransliterate.Window.Center();
                frmTransliterate.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2serbian;
                frmTransliterate.gEditor = this;
                frmTransliterate.ShowWindow(this);
                frmTransliterate.LoadData(strSelectedText);
            }
        }


        /// <summary>
        /// Same flow as ToSerbianMenuItem_Activated, but in the serbian2latin direction. An empty
        /// editor or a failed read opens a centered window with no data.
        /// </summary>
        private void FrmSerbianMenuItem_Activated(object sender, System.EventArgs e)
        {
            var cHelper = new helpers();
            string strSelectedText = "", strLDR = "";
            if (rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref strSelectedText, ref strLDR, rEdit, true);

                }
                catch { }
            }

            // The window is centered only on the empty path. When there is text, it is shown first
            // and LoadData runs afterwards, so the window's controls exist before the text is put
            // into them.
            if (string.IsNullOrEmpty(strSelectedText))
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.serbian2latin;
                frmTransliterate.gEditor = this;
                frmTransliterate.Window.Center();
                frmTransliterate.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.serbian2latin;
                frmTransliterate.gEditor = this;
                frmTransliterate.ShowWindow(this);
                frmTransliterate.LoadData(strSelectedText);
            }
        }

        /// <summary>
        /// Same flow as the Serbian handlers, set to latin2classicalgreek. Any text read from the
        /// editor is loaded into the window once it has been shown.
        /// </summary>
        private void ToGreekTransliterate_Activated(object sender, System.EventArgs e)
        {
            var cHelper = new helpers();
            string strSelectedText = "", strLDR = "";
            if (rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref strSelectedText, ref strLDR, rEdit, true);

                }
                catch { }
            }

            if (string.IsNullOrEmpty(strSelectedText))
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2classicalgreek;
                frmTransliterate.gEditor = this;
                frmTransliterate.Window.Center();
                frmTransliterate.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2classicalgreek;
                frmTransliterate.gEditor = this;

                frmTransliterate.ShowWindow(this);
                frmTransliterate.LoadData(strSelectedText);
            }
        }

        /// <summary>
        /// Same flow as the Serbian handlers, set to classicalgreek2latin. Errors while reading the
        /// editor are swallowed, leaving the window empty.
        /// </summary>
        private void FromGreekTransliterate_Activated(object sender, System.EventArgs e)
        {
            var cHelper = new helpers();
            string strSelectedText = "", strLDR = "";
            if (rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref strSelectedText, ref strLDR, rEdit, true);

                }
                catch { }
            }

            if (string.IsNullOrEmpty(strSelectedText))
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.classicalgreek2latin;
                frmTransliterate.gEditor = this;
                frmTransliterate.Window.Center();
                frmTransliterate.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.classicalgreek2latin;
                frmTransliterate.gEditor = this;
                frmTransliterate.ShowWindow(this);
                frmTransliterate.LoadData(strSelectedText);
            }
        }

        /// <summary>
        /// Same flow as the Serbian handlers, set to latin2ukrainian. The LDR text that
        /// GetTextFromEditor fills in is not passed on to the window.
        /// </summary>
        private void ToUkrainianMenu_Activated(object sender, System.EventArgs e)
        {
            var cHelper = new helpers();
            string strSelectedText = "", strLDR = "";
            if (rEdit.Value.Length != 0)
            {
                try
                {
                    GetTextFromEditor(ref strSelectedText, ref strLDR, rEdit, true);

                }
                catch { }
            }

            if (string.IsNullOrEmpty(strSelectedText))
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2ukrainian;
                frmTransliterate.gEditor = this;
                frmTransliterate.Window.Center();
                frmTransliterate.ShowWindow(this);
            }
            else
            {
                frmTransliterateController frmTransliterate = new frmTransliterateController();
                frmTransliterate.gTranType = frmTransliterateController.Transliterate_Type.latin2ukrainian;
                frmTransliterate.gEditor = this;
                frmTransliterate.ShowWindow(this);
                frmTransliterate.LoadData(strSelectedText);
            }
        }

        #endregion

    }
}
