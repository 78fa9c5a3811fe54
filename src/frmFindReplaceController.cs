/*
 * Runs find and replace over the text of a MARC editor window through a meedit60 engine, and also
 * builds and edits saved Replace All tasks. The Find tab saves the editor text to a temporary
 * file, searches it, and lists the matches in a jump list. The Replace tab turns its checkboxes
 * into one TextCompare option and replaces either once or once per line of paired list files,
 * feeding each pass's result into the next. The result then goes to the editor's undo handling or
 * to a preview report. In task mode the same settings become a tab-separated REPLACE record for
 * the task editor or task clipboard, and list files are first copied into the task cache.
 * PopulateReplaceTask loads such a record back into the form.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using static meedit60.meedit60;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmFindReplaceController : AppKit.NSWindowController
    {
        /// <summary>
        /// Index of the tab to select when the window loads; only the int constructor sets it, so
        /// the other constructors open on tab 0.
        /// </summary>
        private int p_itab;
        /// <summary>
        /// Editor whose text is searched and replaced; it must be set before Find All or Replace
        /// All runs, since both save its text through it.
        /// </summary>
        private frmMarcEditorController pCaller;
        private NSTextView prEdit;
        /// <summary>
        /// When true, ReplaceAll appends its result to the editor's TaskStatusMessage instead of
        /// showing a message box; PopulateReplaceTask turns it on.
        /// </summary>
        private bool pSuppressMessages;
        /// <summary>
        /// Position passed to the task editor's SetTask when a task is saved; -1 until a caller
        /// sets it.
        /// </summary>
        private int pTaskIndex = -1;
        /// <summary>
        /// Set by PopulateReplaceTask in edit mode; Replace All then saves the settings as a task
        /// instead of running them, and AwakeFromNib disables file mode when it is already true.
        /// </summary>
        private bool pIsTask = false;
        /// <summary>
        /// Task editor that receives the finished REPLACE record through SetTask.
        /// </summary>
        private frmTaskEditorController pTEditor;
        /// <summary>
        /// Set by the Add to Task button so ReplaceAll copies a task record to the task clipboard;
        /// ReplaceAll clears it after copying.
        /// </summary>
        bool bCopyTask = false;
        /// <summary>
        /// True only while the Preview Results handler runs, which makes ReplaceAll log to a
        /// temporary file and show a report instead of changing the editor.
        /// </summary>
        bool gb_Preview_Results = false;
        public bool SuppressMessages
        {
            get { return pSuppressMessages;}
            set { pSuppressMessages = value; }
        }
        public frmMarcEditorController MarcEditor_Window
        {
            get { return pCaller;}
            set { pCaller = value;}
        }
        public NSTextView MarcEditor_TextView
        {
            get { return prEdit; }
            set { prEdit = value; }
        }


        public frmTaskEditorController TaskEditor_Window
        {
            get { return pTEditor; }
            set { pTEditor = value; }
        }

        public int TaskIndex
        {
            get { return pTaskIndex; }
            set { pTaskIndex = value; }
        }

        public bool IsTask
        {
            get { return pIsTask; }
            set { pIsTask = value; }
        }
        #region Constructors

        /// <summary>
        /// Loads the frmFindReplace layout and records which tab AwakeFromNib should select.
        /// </summary>
        public frmFindReplaceController(int itab) : base("frmFindReplace")
        {
            p_itab = itab; 
        }
        // Called when created from unmanaged code.
        public frmFindReplaceController(IntPtr handle) : base (handle)
        {
        }
        // Called when created directly from a XIB file.
        [Export("initWithCoder:")]
        public frmFindReplaceController(NSCoder coder) : base (coder) { }

        #endregion
        /// <summary>
        /// Reading Window here loads the window, so AwakeFromNib runs before the visibility is
        /// applied.
        /// </summary>
        public frmFindReplaceController(bool IsVisible = true) : base ("frmFindReplace")
        {
            Window.IsVisible = IsVisible;
        }
		public frmFindReplaceController() : base("frmFindReplace")
        {
        }

		/// <summary>
		/// Runs once the layout is loaded: colours the window and boxes, selects the starting tab,
		/// fills the condition types, and connects each control to its handler.
		/// </summary>
		public override void AwakeFromNib () {
            base.AwakeFromNib();
            Window.BackgroundColor = NSColor.White;
            boxFind.FillColor = NSColor.FromRgb(255, 250, 205);
            boxReplace.FillColor = NSColor.FromRgb(255, 250, 205);
            tabContainer.SelectAt(p_itab);
            // The condition choices the window's layout held.
            cmbConditionalType.Add(NSObject.FromObject("HAS"));
            cmbConditionalType.Add(NSObject.FromObject("REGEX"));
            // HAS is the default; ReplaceAll treats any text other than "regex" (case-insensitive)
            // as an Exact condition.
            cmbConditionalType.SelectItem(0);
            cmdReplaceClose.Activated += CmdReplaceClose_Activated;
            cmdReplaceAll.Activated += CmdReplaceAll_Activated;
            cmdFindClose.Activated += CmdFindClose_Activated;
            cmdFindAll.Activated += CmdFindAll_Activated;
            ckPerformConditional.Activated += CkPerformConditional_Activated;
            ckReplaceMatchCase.Activated += CkReplaceMatchCase_Activated;
            ckReplaceUseRegularExpressions.Activated += CkReplaceUseRegularExpressions_Activated;
            ckExactWordMatch.Activated += CkExactWordMatch_Activated;
            ckFindMatchCase.Activated += CkFindMatchCase_Activated;
            ckFindUseRegularExpressions.Activated += CkFindUseRegularExpressions_Activated;
            ckFile.Activated += CkFile_Activated;
            cmdROpen.Activated += CmdROpen_Activated;
            cmdRReplaceOpen.Activated += CmdRReplaceOpen_Activated;
            cmdRConditionalOpen.Activated += CmdRConditionalOpen_Activated;
            cmdPreviewResults.Activated += CmdPreviewResults_Activated;
            ck_find_ordinal.Activated += Ck_Find_Ordinal_Activated;
            cmdAddToTask.Activated += CmdAddToTask_Activated;
            // IsTask is read only at load time, so setting it afterwards does not disable the file
            // checkbox.
            if (IsTask)
            {
                ckFile.Enabled = false;
            }
            helpers h = new helpers();
            h.SizeLabels(this.Window, null);
		}

        /// <summary>
        /// Brackets one Replace All run with the preview flag, so the run is logged and reported
        /// without being applied, then clears the flag again.
        /// </summary>
        private void CmdPreviewResults_Activated(object sender, EventArgs e)
        {
            gb_Preview_Results = true;
            CmdReplaceAll_Activated(this, new EventArgs());
            gb_Preview_Results = false;
        }

        /// <summary>
        /// Routes ReplaceAll into the task branch with the clipboard as its target, whatever the
        /// IsTask setting.
        /// </summary>
        private void CmdAddToTask_Activated(object sender, EventArgs e)
        {
            bCopyTask = true;
            ReplaceAll();
        }

        /// <summary>
        /// Ordinal, match case and regex are kept exclusive; when all three are off, CmdFindAll
        /// uses Exact.
        /// </summary>
        private void Ck_Find_Ordinal_Activated(object sender, EventArgs e)
        {
            if (ck_find_ordinal.State == NSCellStateValue.On)
            {
                ckFindMatchCase.State = NSCellStateValue.Off;
                ckFindUseRegularExpressions.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Opens a file dialog that starts in the saved "open" folder (CommonDocuments when none is
        /// stored) and puts the chosen path into the condition field.
        /// </summary>
        private void CmdRConditionalOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sDefault = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref sDefault);
            string res = h.OpenDialog(this, "Open File", sDefault, new string[] { "Text File", "txt", "*.*" }, true);
            txtConditionalText.StringValue = res;
        }

        /// <summary>
        /// Same dialog as the other open buttons; the path goes into the replace field, which file
        /// mode reads as the replacement list.
        /// </summary>
        private void CmdRReplaceOpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sDefault = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref sDefault);
            string res = h.OpenDialog(this, "Open File", sDefault, new string[] { "Text File", "txt", "*.*" }, true);
            txtReplaceReplace.StringValue = res;
        }

        /// <summary>
        /// Same dialog; the path goes into the find field, which file mode reads as a find list or
        /// as a list of lists.
        /// </summary>
        private void CmdROpen_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sDefault = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref sDefault);
            string res = h.OpenDialog(this, "Open File", sDefault, new string[] { "Text File", "txt", "*.*" }, true);
            txtReplaceFind.StringValue = res;
        }

        /// <summary>
        /// In file mode the typed replace and condition fields are disabled and the browse button
        /// is shown, because ReplaceAll then reads replacement and condition lines from files.
        /// </summary>
        private void CkFile_Activated(object sender, EventArgs e)
        {
            if (ckFile.State == NSCellStateValue.On)
            {
                cmdROpen.Hidden = false;
                txtReplaceReplace.Enabled = false;
                txtConditionalText.Enabled = false;
            }
            else
            {
                cmdROpen.Hidden = true;
                txtReplaceReplace.Enabled = true;
                txtConditionalText.Enabled = true;
            }
        }

        /// <summary>
        /// Regex clears match case and ordinal so that at most one find option stays on.
        /// </summary>
        private void CkFindUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckFindUseRegularExpressions.State == NSCellStateValue.On)
            {
                ckFindMatchCase.State = NSCellStateValue.Off;
                ck_find_ordinal.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Match case clears regex and ordinal for the same reason.
        /// </summary>
        private void CkFindMatchCase_Activated(object sender, EventArgs e)
        {
            if (ckFindMatchCase.State == NSCellStateValue.On)
            {
                ckFindUseRegularExpressions.State = NSCellStateValue.Off;
                ck_find_ordinal.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Regex clears match case and exact word. Multiline is enabled only while regex is on, and
        /// ReplaceAll adds "/m" only when multiline is both enabled and checked.
        /// </summary>
        private void CkReplaceUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
                ckReplaceMatchCase.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
            }

            if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
                ckReplaceMultiline.Enabled = true;
            }
            else
            {
                ckReplaceMultiline.Enabled = false;
            }
        }

        /// <summary>
        /// Searches a saved copy of the editor text and opens a jump list on the matches; it closes
        /// this window when anything is found.
        /// </summary>
        private void CmdFindAll_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            pCaller.LoadOverride = true;
            meedit60.meedit60 m = h.CreateMEditObject();
            string sFind = txtFindFindText.StringValue;
            // Temporary file that receives the editor text; it is passed by reference to the
            // engine.
            string sMarcList = h.GenerateTempFile();
            int lopt = 0;
            int lMatches = 0;
            // Empty find text stops the search before anything is saved.
            if (sFind.Length == 0)
            {
                h.MessageBox(this, "Field data cannot be left undefined.", "User Input Error");
                return;
                
            }
            try
            {
                // The change flag is read before the temporary save and written back afterwards,
                // so the save leaves the editor's unsaved state unchanged.
                bool bChanged = this.pCaller.txt_change;
                MarcEditor_Window.SaveFile(sMarcList, false, false);
                MarcEditor_Window.txt_change = bChanged;
                // When there are unsaved edits, the temporary copy is registered with
                // UpdateModFile and reloaded into the editor, with loadSilent set only for that
                // load.
                if (MarcEditor_Window.txt_change)
                {
                    h.UpdateModFile(MarcEditor_Window, sMarcList);
                    pCaller.loadSilent = true;
                    MarcEditor_Window.LoadFile(sMarcList, false, false);
                    pCaller.loadSilent = false;
                }
                // Order of precedence: match case, then ordinal, then Exact when both match case
                // and regex are off, then regex. One branch is always taken; for example, ordinal
                // off, match case off and regex on reaches the Regex branch.
                if (ckFindMatchCase.State == NSCellStateValue.On)
                {
                    lopt = Convert.ToInt32(TextCompare.MatchCase);
                }
                else if (ck_find_ordinal.State == NSCellStateValue.On)
                {
                    lopt = Convert.ToInt32(TextCompare.Ordinal);
                }
                else if (ckFindMatchCase.State == NSCellStateValue.Off && ckFindUseRegularExpressions.State == NSCellStateValue.Off)
                {
                    lopt = Convert.ToInt32(TextCompare.Exact);
                }
                else if (ckFindUseRegularExpressions.State == NSCellStateValue.On)
                {
                    // Item1 reports whether the pattern is valid and Item2 holds the message shown
                    // when it is not; an invalid pattern ends the search.
                    if (!m.IsValidRegexPattern(txtFindFindText.StringValue).Item1)
                    {
                        h.MessageBox(this, m.IsValidRegexPattern(txtFindFindText.StringValue).Item2);
                        return;
                    }
                    lopt = Convert.ToInt32(TextCompare.Regex);
                }

                m.FileEncoding = pCaller.pEncoding;
                // Find_Special searches the file at sMarcList, sets lMatches by reference, and
                // returns the entries handed to the jump list.
                ArrayList enums = m.Find_Special(ref sMarcList, ref sFind, lopt, ref lMatches);
                if (lMatches > 0)
                {
                    var jumpFrmController = new frmJumpListController();
                    jumpFrmController.MarcEditor_Window = MarcEditor_Window;
                    jumpFrmController.enums = enums;
                    jumpFrmController.Window.Center();
                    jumpFrmController.ShowWindow(MarcEditor_Window);
                    Close();
                }
                else
                {
                    h.MessageBox(this, "Text not found.", "Search Results");
                }

                try
                {
                    // The temporary copy is deleted unless the editor now uses it as its mod file,
                    // which the reload above can cause; deletion errors are ignored.
                    if (sMarcList != MarcEditor_Window.gModFile)
                        File.Delete(sMarcList);
                }
                catch
                { }

                
            }
            catch (Exception exp)
            {
                // Any failure while saving, reloading or searching is shown as a message, and the
                // window stays open.
                h.MessageBox(this, exp.ToString(), "Processing Error");
            }
        }

        private void CmdFindClose_Activated(object sender, EventArgs e)
        {
            Close();
        }

        private void CkReplaceMatchCase_Activated(object sender, EventArgs e)
        {
            if (ckReplaceMatchCase.State == NSCellStateValue.On)
            {
                ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Exact word clears match case and regex whether it was just checked or unchecked.
        /// </summary>
        private void CkExactWordMatch_Activated(object sender, EventArgs e)
        {
            ckReplaceMatchCase.State = NSCellStateValue.Off;
            ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
        }

        /// <summary>
        /// Passes IsTask, so in task edit mode this button saves the task instead of running it.
        /// </summary>
        private void CmdReplaceAll_Activated(object sender, EventArgs e)
        {
            ReplaceAll(IsTask);
        }

        /// <summary>
        /// Shows the "if" label, the condition text and the type selector only while the
        /// conditional checkbox is on.
        /// </summary>
        private void CkPerformConditional_Activated(object sender, EventArgs e)
        {
            bool bhide = false;
            if (ckPerformConditional.State == NSCellStateValue.Off)
            {
                bhide = true;
            }
            lbIf.Hidden = bhide;
            txtConditionalText.Hidden = bhide;
            cmbConditionalType.Hidden = bhide;
        }

        private void CmdReplaceClose_Activated(object sender, EventArgs e)
        {
            Close();
        }
        #region strongly typed window accessor
        public new frmFindReplace Window
        {
            get { return (frmFindReplace)base.Window;}
        }
        #endregion

        /// <summary>
        /// Reads every Replace option first. It then either builds a task record (bTask or the copy
        /// flag) and returns, or saves the editor text and replaces over it, once or once per list
        /// line. Finally it hands the result to the editor, or to a preview report when previewing.
        /// </summary>
        public void ReplaceAll(bool bTask=false)
        {
            helpers h = new helpers();
            StreamWriter sw = null;
            // Preview log target; it is written only when gb_Preview_Results is set.
            string sprev = h.GenerateTempFile();
            meedit60.meedit60 m = h.CreateMEditObject();
            string sMarcList = h.GenerateTempFile();
            string sResults = "";
            string sFind = txtReplaceFind.StringValue;
            string sReplace = txtReplaceReplace.StringValue;
            string sCon = string.Empty;
            // The condition option defaults to Exact and changes only when a regex condition is
            // chosen.
            int lopt2 = Convert.ToInt32(TextCompare.Exact);
            int lopt = 0;
            // Precedence here is match case, then Exact when both are off, then regex; the exact
            // word check below overrides all three with Words.
            if (ckReplaceMatchCase.State == NSCellStateValue.On)
            {
                lopt = Convert.ToInt32(TextCompare.MatchCase);
            }
            else if (ckReplaceMatchCase.State == NSCellStateValue.Off && ckReplaceUseRegularExpressions.State == NSCellStateValue.Off)
            {
                lopt = Convert.ToInt32(TextCompare.Exact);
            }
            else if (ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
            {
                // In file mode the find field holds a path, so regex validation is skipped; each
                // line is not validated either.
                if (ckFile.State == NSCellStateValue.Off)
                {
                    if (!m.IsValidRegexPattern(txtReplaceFind.StringValue).Item1)
                    {
                        h.MessageBox(this, m.IsValidRegexPattern(txtReplaceFind.StringValue).Item2);
                        return;
                    }
                }
                //Procedure for multiline.  Because multiline is looking for a string match on the last invocation
                //of the regex, we have to add the option for this to happen - but we want to add it only if the 
                //option is activated and the string hasn't been added to the find field

                if (ckReplaceMultiline.Enabled)
                {
                    if (ckReplaceMultiline.State == NSCellStateValue.On)
                    {
                        // "/m" marks a multiline pattern inside the find string itself. It is
                        // added once only, so a saved task that already carries it is not suffixed
                        // twice. PopulateReplaceTask strips it again when loading. In file
                        // mode the find field holds a list path and is left alone.
                        if (ckFile.State == NSCellStateValue.Off && !sFind.EndsWith("/m"))
                        {
                            sFind = sFind + "/m";
                        }
                    }
                }
                lopt = Convert.ToInt32(TextCompare.Regex);

                // Only typed replacement text is passed through fixRegEx here; in file mode each
                // replacement line is fixed inside the loop.
                if (ckFile.State == NSCellStateValue.Off)
                {
                    sReplace = m.fixRegEx(sReplace);
                }

            }

            // The condition is read only while its checkbox is on: a "REGEX" type gives a Regex
            // option, and anything else gives Exact.
            if (ckPerformConditional.State == NSCellStateValue.On)
            {
                sCon = txtConditionalText.StringValue;
                if (cmbConditionalType.StringValue.ToLower() == "regex")
                {
                    lopt2 = Convert.ToInt32(TextCompare.Regex);
                }
                else
                {
                    lopt2 = Convert.ToInt32(TextCompare.Exact);
                }
            }

            // Applied last, so Words replaces whatever option was chosen above.
            if (ckExactWordMatch.State == NSCellStateValue.On)
            {
                lopt = Convert.ToInt32(TextCompare.Words);
            }

            //Task Specific Operation
            if (bTask || bCopyTask)
            {
                //This is a new file - we will need to store it for later
                if (ckFile.State == NSCellStateValue.On)
                {
                    //The Task file structure will combine the task list's name
                    //with the path: findfile<path>reffile<path>conditionalfile

                    //Check to see if the task cache exists
                    if (!Directory.Exists(h.TaskListPath()))
                    {   
                        // The cache folder is created only when it is missing, and only after
                        // checking that the selected list exists; a missing list stops without
                        // saving.
                        try
                        {
                            
                            if (!File.Exists(sFind))
                            {
                                h.MessageBox(this, "The specified field cannot be located.  Unable to save the task.");
                                return;
                            }

                            Directory.CreateDirectory(h.TaskListPath());
                        }
                        catch
                        {
                            h.MessageBox(this, "Unable to process this task.  Unable to move the specified list to the task list location: " + h.TaskListPath());
                            return;
                        }
                    }

                    // The cache path is TaskListPath joined directly to the list's file name. For
                    // example, a list /lists/batch.txt maps to TaskListPath() + "batch.txt", so
                    // TaskListPath must end in a separator.
                    string newTaskPath = h.TaskListPath() + (new FileInfo(sFind)).Name;
                    if (File.Exists(newTaskPath))
                    {
                        //This is the function that checks to see if any of the files have changed
                        //If the files have changed, it prompts the user.  If the user chooses yes - it updates
                        //the files, if not, saves the task to a new filename.
                        string[] arrFiles = File.ReadAllText(newTaskPath).Split("\t");
                        // Change is judged by file length alone: the selected list against its
                        // cached copy, and each file named in the cached list against the file of
                        // the same name in the cache.
                        try
                        {
                            long lBatchFile = new FileInfo(sFind).Length;
                            long lBatchCache = new FileInfo(newTaskPath).Length;
                            // When the cached list's first entry is not an existing file, the
                            // cached list is a plain list and is overwritten with the selected one
                            // without a prompt.
                            if (!File.Exists(arrFiles[0]))
                            {
                                File.Copy(sFind, newTaskPath, true);
                            }
                            else
                            {
                                long lFindFile = new FileInfo(arrFiles[0]).Length;
                                long lFindCache = 0;
                                if (File.Exists(h.TaskListPath() + new FileInfo(arrFiles[0]).Name))
                                {
                                    lFindCache = new FileInfo(h.TaskListPath() + new FileInfo(arrFiles[0]).Name).Length;
                                }

                                // A second entry is required; a cached list whose single entry
                                // names an existing file throws here and ends in the "Unable to
                                // resolve" message.
                                long lReplaceFile = new FileInfo(arrFiles[1]).Length;
                                long lReplaceCache = 0;
                                if (File.Exists(h.TaskListPath() + new FileInfo(arrFiles[1]).Name))
                                {
                                    lReplaceCache = new FileInfo(h.TaskListPath() + new FileInfo(arrFiles[1]).Name).Length;
                                }
                                long lConFile = 0;
                                long lConCache = 0;
                                // A condition entry counts only when there are exactly three
                                // entries and the third is not blank; otherwise both condition
                                // lengths stay 0 and compare equal.
                                if (arrFiles.Length == 3)
                                {
                                    if (arrFiles[2].Trim().Length > 0)
                                    {
                                        lConFile = new FileInfo(arrFiles[2]).Length;
                                        lConCache = 0;
                                        if (File.Exists(h.TaskListPath() + new FileInfo(arrFiles[2]).Name))
                                        {
                                            lConCache = new FileInfo(h.TaskListPath() + new FileInfo(arrFiles[2]).Name).Length;
                                        }
                                    }
                                }
                                // For example, list 120 vs 120, find 300 vs 300 and replacement
                                // 310 vs 305 bytes differ, so the user is asked. When all lengths
                                // match, nothing is copied and the task uses the existing cached
                                // list.
                                if (lBatchFile != lBatchCache || lFindFile != lFindCache || lReplaceFile != lReplaceCache || lConFile != lConCache)
                                {

                                    // Yes refreshes the cache in place: the list and each named
                                    // file are copied over their cache names, and the cached list
                                    // is rewritten to point at those cache copies.
                                    if (h.MessageBox(this, "A batch file of the same name has been found in the task cache and appears to have been changed.  Would you like to update this file?", "Task Cache", true, true))
                                    {
                                        //Copy the find and replace to the targeted location over a new name
                                        if (txtReplaceFind.StringValue.ToLower() != newTaskPath.ToLower())
                                        {
                                            // The case-insensitive comparison skips copying a file
                                            // onto its own path.
                                            File.Copy(txtReplaceFind.StringValue, newTaskPath, true);
                                        }
                                        if (arrFiles[0].ToLower() != (h.TaskListPath() + new FileInfo(arrFiles[0]).Name).ToLower())
                                        {
                                            File.Copy(arrFiles[0], h.TaskListPath() + new FileInfo(arrFiles[0]).Name, true);
                                        }

                                        // Entries are joined by tabs in find, replacement,
                                        // condition order; the condition entry is added only when
                                        // it had a non-zero length.
                                        string sBatchTaskFile = h.TaskListPath() + new FileInfo(arrFiles[0]).Name + "\t";
                                        if (arrFiles[1].ToLower() != (h.TaskListPath() + new FileInfo(arrFiles[1]).Name).ToLower())
                                        {
                                            File.Copy(arrFiles[1], h.TaskListPath() + new FileInfo(arrFiles[1]).Name, true);
                                        }
                                        sBatchTaskFile += h.TaskListPath() + new FileInfo(arrFiles[1]).Name;
                                        if (lConFile != 0)
                                        {
                                            if (arrFiles[2].ToLower() != (h.TaskListPath() + new FileInfo(arrFiles[2]).Name).ToLower())
                                            {
                                                File.Copy(arrFiles[2], h.TaskListPath() + new FileInfo(arrFiles[2]).Name, true);
                                            }
                                            sBatchTaskFile += "\t" + h.TaskListPath() + new FileInfo(arrFiles[2]).Name;
                                        }

                                        // Written as UTF-8 without a byte order mark, so the first
                                        // path read back and split on tabs has no leading marker.
                                        File.WriteAllText(newTaskPath, sBatchTaskFile, new UTF8Encoding(false));

                                    }
                                    else
                                    {
                                        // No keeps the existing cached task as it is: the list and
                                        // each named file are saved under the names
                                        // NextAvailableFilename gives for their cache paths, and
                                        // the new list points at those names.
                                        newTaskPath = h.NextAvailableFilename(newTaskPath);
                                        //Otherwise, we want to save it to a new location
                                        if (txtReplaceFind.StringValue.ToLower() != newTaskPath.ToLower())
                                        {
                                            File.Copy(txtReplaceFind.StringValue, newTaskPath, true);
                                        }

                                        string sNewBatch = h.TaskListPath() + new FileInfo(arrFiles[0]).Name;
                                        sNewBatch = h.NextAvailableFilename(sNewBatch);
                                        if (arrFiles[0].ToLower() != sNewBatch.ToLower())
                                        {
                                            File.Copy(arrFiles[0], sNewBatch, true);
                                        }
                                        string sBatchTaskFile = sNewBatch + "\t";
                                        sNewBatch = h.TaskListPath() + new FileInfo(arrFiles[1]).Name;
                                        sNewBatch = h.NextAvailableFilename(sNewBatch);
                                        if (arrFiles[1].ToLower() != sNewBatch.ToLower())
                                        {
                                            File.Copy(arrFiles[1], sNewBatch, true);
                                        }
                                        sBatchTaskFile += sNewBatch;

                                        if (lConFile != 0)
                                        {

                                            sNewBatch = h.TaskListPath() + new FileInfo(arrFiles[2]).Name;
                                            sNewBatch = h.NextAvailableFilename(sNewBatch);
                                            if (arrFiles[2].ToLower() != sNewBatch.ToLower())
                                            {
                                                File.Copy(arrFiles[2], sNewBatch, false);
                                            }
                                            sBatchTaskFile += "\t" + sNewBatch;
                                        }
                                        File.WriteAllText(newTaskPath, sBatchTaskFile, new UTF8Encoding(false));

                                    }
                                }
                            }

                        }
                        catch (Exception)
                        {
                            // Any I/O error while comparing or copying stops without saving the
                            // task.
                            h.MessageBox(this, "Unable to resolve one of the defined replacement files.  Stopping.");
                            return;
                        }
                    }
                    else
                    {
                        // New task: the list and the files it names are copied into the cache,
                        // using the next free name for the list itself. A named file already
                        // cached under its name is replaced, as an update replaces it.
                        newTaskPath = h.NextAvailableFilename(newTaskPath);
                        string FindFile = "";
                        string ReplaceFile = "";
                        string ConditionalFile = "";
                        string sBatTaskFile = "";
                        // When the first tab-separated entry of the selected list is an existing
                        // file, the list is a list of lists; otherwise it is a plain find list.
                        string[] arrFiles = File.ReadAllText(sFind).Split("\t");
                        FindFile = arrFiles[0];

                        // A plain list is copied as it is under the new cache name.
                        if (!File.Exists(FindFile))
                        {
                            File.Copy(sFind, newTaskPath, true);
                        }
                        else
                        {
                            ReplaceFile = arrFiles[1];
                            if (arrFiles.Length == 3)
                            {
                                if (arrFiles[2].Trim().Length > 0)
                                {
                                    ConditionalFile = arrFiles[2];
                                }
                            }

                            // The list is copied without overwrite to the free name chosen above.
                            // Each named file is copied into the cache under its own name.
                            File.Copy(txtReplaceFind.StringValue, newTaskPath, false);
                            File.Copy(FindFile, h.TaskListPath() + (new FileInfo(FindFile)).Name, true);
                            File.Copy(ReplaceFile, h.TaskListPath() + (new FileInfo(ReplaceFile)).Name, true);

                            // This rewritten list records the original paths of the named files,
                            // not the paths of their cache copies.
                            sBatTaskFile = FindFile + "\t" + ReplaceFile;
                            if (ConditionalFile != "")
                            {
                                File.Copy(ConditionalFile, h.TaskListPath() + (new FileInfo(ConditionalFile)).Name, true);
                                sBatTaskFile += "\t" + ConditionalFile;
                            }

                            File.WriteAllText(newTaskPath, sBatTaskFile, new UTF8Encoding(false));

                            h.MessageBox(this, "List at: " + txtReplaceFind.StringValue + " and associated files have been moved to: \n" + newTaskPath + "\nin order to be used with the task.  If you want to edit the list, please make sure you edit the file found in this location.");
                        }


                    }

                    // From here the task record refers to the cached list rather than the path the
                    // user picked.
                    sFind = newTaskPath;
                }
                // Record layout: REPLACE, find, replace, option, condition, condition option,
                // tab-separated. With regex and multiline, find carries the "/m" suffix and
                // replace has already passed through fixRegEx; PopulateReplaceTask reads these
                // values back.
                string sData = "REPLACE\t" + sFind + "\t" + sReplace + "\t" + lopt.ToString() + "\t" + sCon + "\t" + lopt2.ToString();
                // Copy mode puts the record on the task clipboard and clears the flag; otherwise
                // the record replaces the task at TaskIndex and the window closes.
                if (bCopyTask)
                {
                    clsGlobal._TaskClipboard.CopyData(sData);
                    bCopyTask = false;
                    h.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                }
                else
                {
                    TaskEditor_Window.SetTask(sData, TaskIndex);
                    this.Close();
                }
                // The task branch never runs a replacement.
                return;
                
            }
            // A normal run logs to the editor's log handler when a caller is set; a preview logs
            // to the sprev file, which is closed before the report reads it.
            if (gb_Preview_Results == false)
            {
                if (pCaller != null) { m.LogFileHandle = pCaller.logfilehandler; }
                
            }
            else
            {
                sw = new StreamWriter(sprev, false, new UTF8Encoding(false));
                m.LogFileHandle = sw;
            }

         
            int lResult = 0;
            StreamReader fr = null, fr2 = null, fr3 = null;
            // Empty find text stops here, after the task branch has already had its chance to run.
            if (sFind.Length == 0)
            {
                h.MessageBox(this, "Field data cannot be left undefined.", "User Input Required");
                return;

            }
            try
            {

                // The editor text is saved to a temporary file and read in the editor's encoding;
                // the engine returns the path of the replaced output.
                MarcEditor_Window.SaveFile(sMarcList, false, false);
                m.FileEncoding = MarcEditor_Window.EditorEncoding;
                if (ckFile.State == NSCellStateValue.On)
                {
                    // The original path is kept because sMarcList moves to each pass's output and
                    // must be restored for SetSpecialUndo.
                    string sOriginalMarcFile = sMarcList;
                    int lTotalCount = 0;
                    lb_R_Status.Hidden = false;
                    lb_R_Status.StringValue = "Prepping for batch processing";
                    h.DoEvents();
                    
                    // A list of lists names the find, replacement and condition lists, tab
                    // separated, as a file task's cached list does.
                    string[] arrFiles = File.ReadAllText(sFind).Split("\t");
                    // A list of lists needs more than one entry and an existing first entry. For
                    // example, "/a/find.txt\t/a/repl.txt" supplies both lists, while a plain list
                    // is itself the find list and the replace field names the replacement list.
                    if (arrFiles.Length > 1 && File.Exists(arrFiles[0].Trim()))
                    {
                        sFind = arrFiles[0].Trim();
                        sReplace = arrFiles[1].Trim();
                        sCon = arrFiles.Length == 3 ? arrFiles[2].Trim() : sCon;
                    }

                    // All list files are read in the editor's encoding.
                    fr = new StreamReader(sFind, MarcEditor_Window.EditorEncoding, false);
                    fr2 = new StreamReader(sReplace, MarcEditor_Window.EditorEncoding, false);
                    // A conditional list is opened only when a path was given, with the checkbox
                    // on or in the list of lists. Otherwise fr3 stays null, and the loop clears the
                    // condition on each pass.
                    if (!string.IsNullOrEmpty(sCon))
                    {
                        fr3 = new StreamReader(sCon, MarcEditor_Window.EditorEncoding, false);
                    }


                    // Lines are paired by position, one replacement per find line; a shorter
                    // replacement or condition list gives null for the missing lines.
                    while (fr.Peek() > -1)
                    {
                        lb_R_Status.StringValue = "Processing argument: " + sFind;
                        h.DoEvents();

                        sFind = fr.ReadLine();
                        sReplace = fr2.ReadLine();
                        if (this.ckReplaceUseRegularExpressions.State == NSCellStateValue.On)
                        {
                            sReplace = m.fixRegEx(sReplace);
                        }
                        if (fr3 != null)
                        {
                            sCon = fr3.ReadLine();
                            // A condition line switches the condition option to Regex only when
                            // the type says regex; otherwise it keeps the earlier value.
                            if (cmbConditionalType.StringValue.ToLower() == "regex")
                            {
                                lopt2 = Convert.ToInt32(TextCompare.Regex);
                            }
                        }
                        else
                        {
                            sCon = "";
                        }
                        sResults = m.Replace_Special(ref sMarcList, ref sFind, ref sReplace, lopt,
                            ref sCon, lopt2, ref lResult, true);
                        
                        // Counts from all passes are summed and reported as one total.
                        lTotalCount += lResult;
                        
                        // Each pass's output becomes the next pass's input only while lines
                        // remain. With three lines: original→R1, R1→R2, R2→R3; sResults ends as
                        // R3, and sMarcList is reset to the original.
                        if (fr.Peek() > -1)
                        {
                            sMarcList = sResults;
                        }
                    }
                    fr.Close();
                    fr2.Close();
                    if (fr3 != null)
                    {
                        fr3.Close();
                    }
                    lResult = lTotalCount;
                    sMarcList = sOriginalMarcFile;
                    lb_R_Status.Hidden = true;
                    lb_R_Status.StringValue="";
                }
                else
                {
                    // Without a file, the typed find, replacement and condition run in one pass.
                    sResults = m.Replace_Special(ref sMarcList, ref sFind, ref sReplace, lopt,
                        ref sCon, lopt2, ref lResult, true);
                }


                if (gb_Preview_Results == false)
                {
                    // The count, the original copy and the result path go to SetSpecialUndo, which
                    // applies the change to the editor.
                    h.SetSpecialUndo(MarcEditor_Window, lResult, sMarcList, sResults);

                    // Interactive runs show the count; task runs add find, replace and count to
                    // the editor's task status text instead.
                    if (!SuppressMessages)
                    {
                        string sMessage = lResult.ToString() + " modifications were made.";
                        h.MessageBox(this, sMessage, "Operation Completed");
                    }
                    else
                    {
                        MarcEditor_Window.TaskStatusMessage += "Replace Results:\nFind: " + sFind +
                            "\nReplace: " + sReplace + "\nResults: " + lResult.ToString() + " modifications were made.\n\n";
                    }
                }
                else
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }

                    // The preview report opens only when something changed, and loads the rows
                    // logged to sprev.
                    if (lResult > 0)
                    {
                        frmPreviewReportController rtnFrm = new frmPreviewReportController();
                        rtnFrm.Window.Center();
                        rtnFrm.ShowWindow(this);


                        rtnFrm.LoadGrid(sprev, lResult);
                    }
                    else
                    {
                        h.MessageBox(this, "No changes were identified.");
                    }
                }
                


            }
            catch (Exception exp)
            {
                throw exp;
            }
            

        }

        /// <summary>
        /// Loads a task's values into the Replace tab and maps the stored option back onto the
        /// checkboxes. It then either runs the task hidden (brun) or shows it for editing as a
        /// task. SuppressMessages is turned on so a hidden run reports through TaskStatusMessage.
        /// </summary>
        internal void PopulateReplaceTask(string sFind, string sReplace, int lOption, string sCon = "", int loption2 = -1, bool UseFile = false, bool brun = false)
        {
            helpers h = new helpers();
            txtReplaceFind.StringValue = sFind;
            txtReplaceReplace.StringValue = sReplace;

            SuppressMessages = true;
            

            if (lOption == Convert.ToInt32(TextCompare.MatchCase))
            {
                ckReplaceMatchCase.State = NSCellStateValue.On;
                ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
            }
            else if (lOption == Convert.ToInt32(TextCompare.Exact))
            {
                ckReplaceMatchCase.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
                ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else if (lOption == Convert.ToInt32(TextCompare.Regex))
            {
                ckReplaceMatchCase.State = NSCellStateValue.Off;
                ckExactWordMatch.State = NSCellStateValue.Off;
                // Removes the "/m" suffix that ReplaceAll adds for multiline and checks multiline
                // instead, so saving again adds it back exactly once.
                if ( sFind.EndsWith("/m") )
                {
                    ckReplaceMultiline.Enabled = true;
					ckReplaceMultiline.State = NSCellStateValue.On;
                    sFind = sFind.Substring(0, sFind.Length - 2);
                    txtReplaceFind.StringValue = sFind;
                }
                ckReplaceUseRegularExpressions.State = NSCellStateValue.On;
            }
            else if (lOption == Convert.ToInt32(TextCompare.Words))
            {
                ckExactWordMatch.State = NSCellStateValue.On;
                ckReplaceMatchCase.State = NSCellStateValue.Off;
                ckReplaceUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                // An option that matches none of the known values only turns match case on and
                // leaves the other boxes as they were.
                ckReplaceMatchCase.State = NSCellStateValue.On;
            }
            // A non-empty condition shows the condition controls; the default loption2 of -1 and
            // any non-Regex value select HAS.
            if (!string.IsNullOrEmpty(sCon))
            {
                ckPerformConditional.State = NSCellStateValue.On;
                lbIf.Hidden = false;
                txtConditionalText.Hidden = false;
                cmbConditionalType.Hidden = false;
                txtConditionalText.StringValue = sCon;
                if (loption2 == Convert.ToInt32(TextCompare.Regex))
                {
                    cmbConditionalType.StringValue = "REGEX";
                }
                else
                {
                    cmbConditionalType.StringValue = "HAS";
                }
            }

            if (UseFile)
            {
                ckFile.State = NSCellStateValue.On;
            }
            
            if (brun)
            {
                // Selecting tab 1 before removing tab 0 leaves only the replace controls, still
                // selected.
                tabContainer.SelectAt(1);
                tabContainer.Remove(tabContainer.Items[0]);
                Window.IsVisible = false;
                // This runs through the Replace All handler, so it saves instead of running if
                // IsTask is already true.
                CmdReplaceAll_Activated(this, new EventArgs());
                Close();
            }
            else
            {
				// Marks edit mode, so Replace All sends the edited record back through SetTask.
				IsTask = true;
				tabContainer.SelectAt(1);
				tabContainer.Remove(tabContainer.Items[0]);
				Window.Title = "Task Edit: Replace All Task";
				Window.Center();
				Window.IsVisible = true;
			}
            


        }
    }
}
