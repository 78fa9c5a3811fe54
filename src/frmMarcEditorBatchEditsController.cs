/*
 * Drives a tabbed batch-edit window that changes the record text held by a
 * frmMarcEditorController. Its tabs add or delete fields, copy fields, edit field text, change
 * indicators, edit or remove subfields, and swap fields. Each process handler reads its tab's
 * boxes into arrays and option codes and then takes one of three routes. With IsTask or bCopyTask
 * set, it builds a tab-separated task string headed by a keyword and hands it to the task editor
 * or the task clipboard. Otherwise it saves the editor's text to a temp file, runs the matching
 * meedit60 call on that copy and passes the result to helpers.SetSpecialUndo, or, with gbPreview
 * set, logs to a temp file shown in a frmPreviewReportController grid. The Populate methods go the
 * other way: they load a stored task back into the controls, then either run its handler hidden or
 * open only that tab for editing.
 */
using AppKit;
using CoreFoundation;
using Foundation;
using FormatHandler;
using local_api;
using meedit60;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using Image = AppKit.NSImage;
using View=AppKit.NSView;
namespace Mac_MarcEdit
{
    /// <summary>
    /// Exposes the class to the Objective-C runtime under this name so the frmMarcEditorBatchEdits
    /// nib can bind to it. The tabs, boxes and buttons are reached through the outlet properties at
    /// the end of the class. Those outlets are null until the nib has loaded.
    /// </summary>
    [Register("frmMarcEditorBatchEditsController")]
    public class frmMarcEditorBatchEditsController : AppKit.NSWindowController
    {
        /// <summary>
        /// Each value, cast to int, is used as a tab index by SelectAt and RemoveTabs, so the order
        /// here must match the tab order in the nib. add_delete is 0, copy_field 1, edit_field 2,
        /// edit_indicators 3, edit_subfields 4 and swap_fields 5.
        /// </summary>
        public enum tabpages { add_delete, copy_field, edit_field, edit_indicators, edit_subfields, swap_fields};
        /// <summary>
        /// Backing field for MarcEditor_Window. The run and preview routes save this editor's text
        /// to a temp file and read its log handle, encoding and status text, so it must be set
        /// before a handler runs anything but the task route.
        /// </summary>
        private frmMarcEditorController pCaller;
        /// <summary>
        /// Tab index stored by the tabpages constructor and selected in AwakeFromNib. It stays 0,
        /// the add_delete tab, when another constructor is used.
        /// </summary>
        private nint ptab = 0;
        /// <summary>
        /// Slot that TaskEditor_Window.SetTask overwrites when an edited task is saved back. It is
        /// -1 until a caller sets TaskIndex.
        /// </summary>
        private int pTaskIndex = -1;
        /// <summary>
        /// When true, a finished run appends a line to the editor's TaskStatusMessage instead of
        /// showing a message box. PopulateEditField sets it only on a hidden run; the other
        /// Populate methods set it whenever they are called.
        /// </summary>
        private bool pSuppressMessages = false;
        /// <summary>
        /// While true, the process handler being called builds its task string, copies it to
        /// clsGlobal._TaskClipboard, shows a notice and returns without touching the editor. The
        /// handler also clears the flag on that path.
        /// </summary>
        private bool bCopyTask = false;
        /// <summary>
        /// While true, the engine call logs to a temp file, that file is shown in a preview grid,
        /// and SetSpecialUndo is not called. It is only read after the task route has been passed.
        /// </summary>
        private bool gbPreview = false;
        /// <summary>
        /// Set by the Populate methods when a task is opened for editing. A process handler then
        /// writes its rebuilt task string back through TaskEditor_Window.SetTask and closes this
        /// window instead of running the edit.
        /// </summary>
        private bool pIsTask = false;
        /// <summary>
        /// Task editor that receives the rebuilt task string. It is read only on the IsTask route.
        /// </summary>
        private frmTaskEditorController pTEditor;
        public bool SuppressMessages
        {
            get { return pSuppressMessages; }
            set { pSuppressMessages = value; }
        }
        public frmMarcEditorController MarcEditor_Window
        {
            get { return this.pCaller; }
            set { this.pCaller = value; }
        }
        public frmTaskEditorController TaskEditor_Window
        {
            get { return pTEditor; }
            set { pTEditor = value; }
        }
        public int TaskIndex
        {
            get { return pTaskIndex;}
            set { pTaskIndex = value;}
        }
        public bool IsTask
        {
            get { return pIsTask; }
            set { pIsTask = value; }
        }

        /// <summary>
        /// Private view of ptab, typed as nint so it can go straight to NSTabView.SelectAt.
        /// </summary>
        nint TabPage
        {
            get { return ptab; }
            set { ptab = value; }
        }

        /// <summary>
        /// Stores the tab to open before the nib loads. AwakeFromNib reads TabPage once the window
        /// is first loaded and selects that tab. For example, tabpages.swap_fields stores 5, and
        /// the window opens on the swap tab.
        /// </summary>
        public frmMarcEditorBatchEditsController(tabpages lPanel) : base("frmMarcEditorBatchEdits")
        {
            this.TabPage = (int)lPanel;
        }
        #region Constructors

        // Called when created from unmanaged code
        public frmMarcEditorBatchEditsController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmMarcEditorBatchEditsController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public frmMarcEditorBatchEditsController() : base("frmMarcEditorBatchEdits")
        {
        }

        /// <summary>
        /// Reading Window here loads the nib, so AwakeFromNib has already run when IsVisible is
        /// set. A call written with no arguments binds to the parameterless constructor, not to
        /// this one, because C# prefers the overload that needs no default value.
        /// </summary>
        public frmMarcEditorBatchEditsController(System.Boolean IsVisible = true) : base("frmMarcEditorBatchEdits")
        {
            Window.IsVisible = IsVisible;
        }
        //strongly typed window accessor
        public new frmMarcEditorBatchEdits Window
        {
            get
            {
                // Reference cast of the base window. It throws if the nib's window is of another
                // type, so the nib must use frmMarcEditorBatchEdits.
                return (frmMarcEditorBatchEdits)base.Window;
            }
        }
        #endregion
        /// <summary>
        /// Runs after the nib's outlets are connected, so the outlets used here are already set. It
        /// colors the window and six boxes, selects the tab stored in TabPage, attaches the
        /// Activated handlers, then sizes labels across the window.
        /// </summary>
        public override void AwakeFromNib()
        {
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            // The six boxes share one fill color, set here rather than in the nib.
            this.boxAdd.FillColor = NSColor.FromRgb(255, 250, 205);
            this.boxCopy.FillColor = NSColor.FromRgb(255, 250, 205);
            this.boxDelete.FillColor = NSColor.FromRgb(255, 250, 205);
            this.boxOptions.FillColor = NSColor.FromRgb(255, 250, 205);
            this.boxEditField.FillColor = NSColor.FromRgb(255, 250, 205);
            this.boxEditSubfields.FillColor = NSColor.FromRgb(255, 250, 205);
            // Opens on the tab given to the tabpages constructor. With the other constructors
            // TabPage is still 0, so the add_delete tab shows first.
            this.tbEditTools.SelectAt(this.TabPage);

            // Handlers are attached here rather than in a constructor because the outlets are null
            // until the nib loads. AwakeFromNib runs once per load, so each handler is attached
            // once and each click runs it once.
            this.cmdAddDelete_DeleteField.Activated += CmdAddDelete_DeleteField_Activated;
            this.cmdAddDelete_AddField.Activated += CmdAddDelete_AddField_Activated;
            this.cmdAddDelete_Close.Activated += CmdAddDelete_Close_Activated;
            this.cmdOpenbatch.Activated += CmdOpenbatch_Activated;
            this.ckAddDeleteInsertBefore.Activated += CkAddDeleteInsertBefore_Activated;
            this.ckAddDeleteInsertLast.Activated += CkAddDeleteInsertLast_Activated;
            this.ckAddDeleteAddIfNotPresent.Activated += CkAddDeleteAddIfNotPresent_Activated;
            this.ckAddFieldIfPresent.Activated += CkAddFieldIfPresent_Activated;
            this.ckAddDeleteUseRegularExpressions.Activated += CkAddDeleteUseRegularExpressions_Activated;
            this.ckAddDeleteRemoveDuplicateData.Activated += CkAddDeleteRemoveDuplicateData_Activated;
            this.ckAddDeleteRemoveIfDataDoesNotMatch.Activated += CkAddDeleteRemoveIfDataDoesNotMatch_Activated;
            this.ck_DeleteField_delete_invalid_chars.Activated += Ck_Deletefield_Delete_Invalid_Chars_Activated;
            this.ck_A_addifnotduplicate.Activated += Ck_A_addifnotduplicate_Activated;
            this.ckbatchdelete.Activated += Ckbatchdelete_Activated;

            // Copy Task buttons for the copy tab. Each routes through the matching process handler
            // with bCopyTask set.
            this.cmdCopyAddTask.Activated += CmdCopyAddTask_Activated;
            this.cmdCopyDeleteTask.Activated += CmdCopyDeleteTask_Activated;
            this.cmdCopyClose.Activated += CmdCopyClose_Activated;
            this.cmdCopyProcess.Activated += CmdCopyProcess_Activated;
            this.ckCopyUseRegularExpressions.Activated += CkCopyUseRegularExpressions_Activated;
            this.ckCopyMoveField.Activated += CkCopyMoveField_Activated;
            this.cmdCopyCopyFieldTask.Activated += CmdCopyCopyFieldTask_Activated;


            // Edit-field tab wiring. The two checkboxes clear each other when ticked.
            this.cmdEditFieldClose.Activated += CmdEditFieldClose_Activated;
            this.cmdEditFieldProcess.Activated += CmdEditFieldProcess_Activated;
            this.ckEditFieldUseRegularExpression.Activated += CkEditFieldUseRegularExpression_Activated;
            this.ckEditFieldMatchCase.Activated += CkEditFieldMatchCase_Activated;
            this.cmdCopyEditFieldTask.Activated += CmdCopyEditFieldTask_Activated;

            // Indicator tab wiring. This tab has no checkboxes that need linking.
            this.cmdEditIndicatorsClose.Activated += CmdEditIndicatorsClose_Activated;
            this.cmdEditIndicatorsProcess.Activated += CmdEditIndicatorsProcess_Activated;
            this.cmdCopyIndicatorsTask.Activated += CmdCopyIndicatorsTask_Activated;


            this.cmdEditSubfieldsClose.Activated += CmdEditSubfieldsClose_Activated;
            // The subfield text box's own action relabels its caption by field type; see
            // TxtEditSubfieldSubfield_Activated.
            this.txtEditSubfieldSubfield.Activated += TxtEditSubfieldSubfield_Activated;
            this.cmdEditSubfieldsReplaceText.Activated += CmdEditSubfieldsReplaceText_Activated;
            this.cmdEditSubfieldsRemoveText.Activated += CmdEditSubfieldsRemoveText_Activated;
            this.cmdCopyReplaceTextTask.Activated += CmdCopyReplaceTextTask_Activated;
            this.cmdCopyRemoveTextTask.Activated += CmdCopyRemoveTextTask_Activated;
            this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.Activated += CkEditSubfieldRegExRemoveSubfieldCodeFromScope_Activated;
            this.ckEditSubfieldsUseRegularExpressions.Activated += CkEditSubfieldsUseRegularExpressions_Activated;

            // Swap tab wiring. The eight preview menu items that follow each run one process
            // handler with gbPreview set.
            this.cmdSwapFieldsClose.Activated += CmdSwapFieldsClose_Activated;
            this.cmdSwapFieldsProcess.Activated += CmdSwapFieldsProcess_Activated;
            this.cmdCopySwapTask.Activated += CmdCopySwapTask_Activated;
            this.cmdAddPreviewResults.Activated += CmdAddPreviewResults_Activated;
            this.cmdCopyPreviewResults.Activated += CmdCopyPreviewResults_Activated;
            this.cmdDeletePreviewResults.Activated += CmdDeletePreviewResults_Activated;
            this.cmdEditPreviewResults.Activated += CmdEditPreviewResults_Activated;
            this.cmdEditSubfieldRemovePreviewResults.Activated += CmdEditSubfieldRemovePreviewResults_Activated;
            this.cmdIndicatorsPreviewResults.Activated += CmdIndicatorsPreviewResults_Activated;
            this.cmdReplaceSubfieldPreviewResults.Activated += CmdReplaceSubfieldPreviewResults_Activated;
            this.cmdSwapPreviewResults.Activated += CmdSwapPreviewResults_Activated;

            // Label sizing runs last, after the tab is chosen and the handlers are wired, and
            // covers the whole window.
            helpers help = new helpers();
            help.SizeLabels(this.Window, null);
            
        }

        /// <summary>
        /// Keeps the use-groups box tied to the regex box. Turning regex off clears and disables
        /// use-groups; turning regex on only re-enables it and leaves it unticked.
        /// </summary>
        private void CkEditSubfieldsUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (this.ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.Off)
            {
                this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State = NSCellStateValue.Off;
                this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.Enabled = false;
            }
            else
                this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.Enabled = true;
        }

        /// <summary>
        /// The reverse link: ticking use-groups also ticks regex. The remove and replace handlers
        /// read use-groups only inside their regex branch, so a tick there alone would have no
        /// effect.
        /// </summary>
        private void CkEditSubfieldRegExRemoveSubfieldCodeFromScope_Activated(object sender, EventArgs e)
        {
            if (this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State == NSCellStateValue.On)
            {
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
            }
        }

        /// <summary>
        /// Each preview wrapper runs its process handler with gbPreview true and clears it
        /// afterwards. If IsTask or bCopyTask is set, the handler returns on the task route before
        /// gbPreview is read, so no preview appears.
        /// </summary>
        private void CmdSwapPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdSwapFieldsProcess_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of a subfield replace. The control-field, data-field and non-numeric routes of
        /// CmdEditSubfieldsReplaceText_Activated each read gbPreview.
        /// </summary>
        private void CmdReplaceSubfieldPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdEditSubfieldsReplaceText_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of an indicator change, which Change_Indicators logs to the temp file.
        /// </summary>
        private void CmdIndicatorsPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdEditIndicatorsProcess_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of a subfield removal. Both Remove_Subfield and Remove_Subfield_Text log to the
        /// preview file.
        /// </summary>
        private void CmdEditSubfieldRemovePreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdEditSubfieldsRemoveText_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of a field find-and-replace.
        /// </summary>
        private void CmdEditPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdEditFieldProcess_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of a delete. The same handler takes the batch branch when ckbatchdelete is
        /// ticked, so batch deletes can be previewed too.
        /// </summary>
        private void CmdDeletePreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdAddDelete_DeleteField_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of a copy or move.
        /// </summary>
        private void CmdCopyPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdCopyProcess_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Preview of an add, including the conditional add-if-present overload.
        /// </summary>
        private void CmdAddPreviewResults_Activated(object sender, EventArgs e)
        {
            gbPreview = true;
            CmdAddDelete_AddField_Activated(this, new EventArgs());
            gbPreview = false;
        }

        /// <summary>
        /// Delete-invalid-characters cannot be combined with the insert, add-if or dedup options,
        /// so ticking it clears those seven boxes. Unticking it changes nothing else.
        /// </summary>
        private void Ck_Deletefield_Delete_Invalid_Chars_Activated(object sender, EventArgs e)
        {
            if (this.ck_DeleteField_delete_invalid_chars.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
            }
        }

        //sSwapFields
        private void CmdCopySwapTask_Activated(object sender, EventArgs e)
        {
            // Each Copy Task button sets bCopyTask and reuses the process handler, then clears
            // the flag, which an input error leaves set.
            this.bCopyTask = true;
            this.CmdSwapFieldsProcess_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }
        //cSubfield_Remove
        private void CmdCopyRemoveTextTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdEditSubfieldsRemoveText_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }

        private void CmdCopyReplaceTextTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdEditSubfieldsReplaceText_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }
        //cIndicators
        private void CmdCopyIndicatorsTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdEditIndicatorsProcess_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }
        //cEditField
        private void CmdCopyEditFieldTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdEditFieldProcess_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }

        private void CmdCopyCopyFieldTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdCopyProcess_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }

        private void CmdCopyDeleteTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdAddDelete_DeleteField_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }

        private void CmdCopyAddTask_Activated(object sender, EventArgs e)
        {
            this.bCopyTask = true;
            this.CmdAddDelete_AddField_Activated(this, new EventArgs());
            this.bCopyTask = false;
        }

        /// <summary>
        /// Shows the preserve-position label and box only while move is ticked. Hiding them also
        /// clears the box, so ticking move again starts from an empty position rather than an old
        /// one.
        /// </summary>
        private void CkCopyMoveField_Activated(object sender, EventArgs e)
        {
            if (ckCopyMoveField.State == NSCellStateValue.Off)
            {
                lbCopyPreservePosition.Hidden = true;
                txtCopyPreservePositionLocation.Hidden = true;
                this.txtCopyPreservePositionLocation.StringValue = "";
            }
            else
            {
                lbCopyPreservePosition.Hidden = false;
                txtCopyPreservePositionLocation.Hidden = false;
            }
        }


        /// <summary>
        /// The open-batch button is visible only while batch delete is ticked. The list it picks
        /// becomes the field data that the delete handler passes to DeleteFieldBatch.
        /// </summary>
        private void Ckbatchdelete_Activated(object sender, EventArgs e)
        {
            if (this.ckbatchdelete.State == NSCellStateValue.On)
                this.cmdOpenbatch.Hidden = false;
            else
                this.cmdOpenbatch.Hidden = true;
        }
        #region Swap_Click

        /// <summary>
        /// Swaps data from one field into another. It builds sOrigField (tag, indicators,
        /// subfields, find text, match-all flag) and sModField (tag, indicators, subfields, find
        /// text, regex flag) plus four lOption flags, then takes the task, run or preview route.
        /// </summary>
        private void CmdSwapFieldsProcess_Activated(object sender, EventArgs e)
        {


            helpers help = new helpers();
            StreamWriter sw = null;
            // The preview log path is created on every call, though only the preview route writes
            // to it.
            string filepath = help.GenerateTempFile();
            meedit60.meedit60  myFunction = help.CreateMEditObject();
            string destinationFile;
            string results = "";
            string[] sOrigField = new string[5];
            string[] sModField = new string[5];
            Int32[] lOption = new Int32[4];
            Int32 modifications = 0;


            // Only the two tags are required; any other swap box may be left blank.
            if (this.txtSwapFieldsOrigField.StringValue.Length == 0 || this.txtSwapFieldsModField.StringValue.Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            sOrigField[0] = this.txtSwapFieldsOrigField.StringValue;
            sOrigField[1] = this.txtSwapFieldsOrigIndicators.StringValue;
            sOrigField[2] = this.txtSwapFieldsOrigSubfields.StringValue;
            sOrigField[3] = this.txtSwapFieldOrigFind.StringValue;
            // The flag is inverted: match-all ticked gives "0" and unticked gives "1". swapall
            // below carries the same value as an int for the task string.
            sOrigField[4] = this.ckSwapMatchAll.State == NSCellStateValue.On ? "0" : "1";

            // A blank original-indicator box becomes "**" for the engine. The task string still
            // carries the raw box text, which is empty.
            if (sOrigField[1].Length == 0)
            {
                sOrigField[1] = "**";
            }

            sModField[0] = this.txtSwapFieldsModField.StringValue;
            sModField[1] = this.txtSwapFieldsModIndicators.StringValue;
            sModField[2] = this.txtSwapFieldsModSubfields.StringValue;
            sModField[3] = this.txtSwapFieldsModFind.StringValue;
            // The regex flag is the text "true" or "false" in this array, and m_option 1 or 0 in
            // the task string.
            sModField[4] = (this.ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On ? "true" : "false");

            // All four slots start at 0. Each is then set again from its checkbox either way.
            lOption[0] = 0;
            lOption[1] = 0;
            lOption[2] = 0;
            lOption[3] = 0;

            if (this.ckSwapFieldsCopySource.State == NSCellStateValue.On)
            {
                lOption[0] = 1;
            }
            else
            {
                lOption[0] = 0;

            }
            // Add-to-existing outranks add-to-new: both ticked gives 1, only add-to-new gives 2,
            // neither gives 0. PopulateSwapField maps 1 and 2 back to the same boxes.
            if (this.ckSwapFieldsAdd2ExistingField.State == NSCellStateValue.On)
            {
                lOption[1] = 1;
            }
            else if (this.ckSwapFieldsAdd2ECNew.State == NSCellStateValue.On)
            {
                lOption[1] = 2;
            }
            else
            {
                lOption[1] = 0;
            }
            if (this.ckSwapFieldsSortModField.State == NSCellStateValue.On)
            {
                lOption[2] = 1;
            }
            else
            {
                lOption[2] = 0;
            }
            if (this.ckSwapFieldsPOnePerSwap.State == NSCellStateValue.On)
            {
                lOption[3] = 1;
            }
            else
            {
                lOption[3] = 0;
            }


            int m_option = 0;
            if (ckSwapFieldsModTreatAsRegEx.State == NSCellStateValue.On)
            {
                m_option = 1;
            }
            else
            {
                m_option = 0;
            }

            int swapall = 0;
            if (ckSwapMatchAll.State == NSCellStateValue.On)
            {
                swapall = 0;
            }
            else
            {
                swapall = 1;
            }

            
            // Task route. It reads only this window's controls, so the editor's text is not saved
            // or changed on this path.
            if (IsTask || bCopyTask == true)
            {

                // Fifteen tab-separated fields: SWAP, the four original boxes, the three modified
                // boxes, lOption[0] to lOption[2], the modified find text, lOption[3], m_option
                // and swapall. Example with only 245 and 246 typed and every box clear: SWAP, 245,
                // three empty fields, 246, two empty fields, 0, 0, 0, one empty field, 0, 0, 1.
                String Astr = "SWAP" + "\t" + this.txtSwapFieldsOrigField.StringValue + "\t"  + this.txtSwapFieldsOrigIndicators.StringValue + "\t" + 
                    this.txtSwapFieldsOrigSubfields.StringValue + "\t" + this.txtSwapFieldOrigFind.StringValue + "\t" + this.txtSwapFieldsModField.StringValue 
                    + "\t" + this.txtSwapFieldsModIndicators.StringValue + 
                                "\t" + this.txtSwapFieldsModSubfields.StringValue + "\t" + lOption[0] + "\t" + lOption[1] + "\t" + 
                                lOption[2] + "\t" + this.txtSwapFieldsModFind.StringValue + "\t" + lOption[3] + "\t" + m_option + "\t" + swapall;

                // bCopyTask is tested first, so the clipboard route wins if both flags are set.
                if (bCopyTask == true)
                {
                   
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    // Overwrites slot TaskIndex in the task editor and closes this window; the
                    // editor's text is left alone.
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }


            // The engine reads and writes the temp copy in the editor's encoding.
            myFunction.FileEncoding = MarcEditor_Window.EditorEncoding;
            // A normal run logs through the editor's shared log handle. Preview logs instead to a
            // new UTF-8 file without a byte-order mark at filepath, which the preview grid reads
            // later.
            if (gbPreview == false)
                myFunction.LogFileHandle = this.MarcEditor_Window.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }

            // The engine works on a fresh temp copy of the editor's current text, never on the
            // editor itself. destinationFile is passed by ref, so the call may change which path
            // it holds.
            destinationFile = help.GenerateTempFile();
            this.MarcEditor_Window.SaveFile(destinationFile, false,false);

            // The change count comes back through modifications by ref. results, the returned
            // string, goes to SetSpecialUndo with destinationFile.
            results = myFunction.Swap_Fields(ref destinationFile, ref sOrigField, ref sModField, ref lOption, ref modifications, true);
            if (gbPreview == false)
            {
                // Undo is recorded only when the count is above zero and results is non-empty.
                if ((modifications > 0) && !(string.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, destinationFile, results);
                }
                // A message box shows when the user runs the swap by hand; a line is appended to
                // the status text when a task runs it with SuppressMessages set.
                if (this.SuppressMessages == false)
                {
                    string display = modifications + " modifications were made.";
                    help.MessageBox(this, display, "Global Batch Process Complete");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Swap Field Results: " + modifications + " modifications were made.\n\n";

                }
            }
            else
            {
                // Closing the writer flushes its buffered lines before LoadGrid reads the file.
                if (sw != null)
                    sw.Close();

                // A zero count shows a message instead of an empty grid.
                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }            
        }

        /// <summary>
        /// Add-if-not-duplicate cannot be combined with the other add options, match case, regex or
        /// remove-duplicates, so ticking it clears those seven boxes.
        /// </summary>
        private void Ck_A_addifnotduplicate_Activated(object sender, EventArgs e)
        {
            if (this.ck_A_addifnotduplicate.State == NSCellStateValue.On)
            {
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
            }
        }
        /// <summary>
        /// Picks a batch-delete list from disk. The dialog starts in the folder saved under
        /// settings/open, or on the desktop when none is stored, and accepts .txt files. The chosen
        /// path goes into the field data box, and its folder is saved with a trailing separator. An
        /// empty or null result leaves both the box and the setting unchanged.
        /// </summary>
        private void CmdOpenbatch_Activated(object sender, EventArgs e)
        {
            string filepath = "";
            helpers help = new helpers();
            cxmlini.GetSettings(help.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ref filepath);
            string path = help.OpenDialog(this, "Select file to process", filepath, new string[] { "txt" }, true);

            if (!string.IsNullOrEmpty(path))
            {
                this.txtAddDeleteFieldData.StringValue = path;
                // Example: choosing lists/del.txt under some folder saves that folder path
                // followed by the separator, and the next dialog opens there.
                cxmlini.SaveSettings(help.XMLPath(), "settings", "open", System.IO.Path.GetDirectoryName(path) + System.IO.Path.DirectorySeparatorChar);
            }
        }
        #endregion
        //cAddDelete
        #region cAddDelete_Clicks

        private void CmdAddDelete_Close_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        private void CmdSwapFieldsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Remove_Subfield_Click
        /// <summary>
        /// Removes whole subfields, or text inside them, from one tag. It checks the tag and
        /// subfield boxes, builds sSFOption and three lOption slots, then sends remove-subfield
        /// cases to Remove_Subfield and all others to Remove_Subfield_Text.
        /// </summary>
        private void CmdEditSubfieldsRemoveText_Activated(object sender, EventArgs e)
        {
            helpers help = new helpers();
            StreamWriter sw = null;
            string filepath = help.GenerateTempFile();
            meedit60.meedit60 myFunction = new meedit60.meedit60("");
            string destinationFile = "";
            string results = "";
            string[] sSFOption = new string[4];
            Int32[] lOption = new Int32[3];
            Int32 modifications = 0;

            // Length is checked without trimming, so a box holding only spaces passes.
            if (this.txtEditSubfieldField.StringValue.Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            if (this.txtEditSubfieldSubfield.StringValue.Length == 0)
            {
                help.MessageBox(this, "Subfield cannot be left undefined.", "User Input Error");
                return;
            }

            string sSubfield = this.txtEditSubfieldSubfield.StringValue;
            // The trimmed copy, with leading and trailing '$' and spaces removed, is used only for
            // the format check. sSFOption[1] takes the untrimmed box text. Example: "$a" is
            // checked as "a".
            sSubfield = sSubfield.Trim(new char[] { '$', ' ' }); //Trim $ character if included

            string sField = this.txtEditSubfieldField.StringValue;

            //Data fields expect a single subfield code.
            if (sField.ToLower() != "ldr")
            {
                // Applies to tags other than ldr that are non-numeric or 10 and up. The ||
                // short-circuits, so Convert.ToInt32 only ever sees numeric text, and numeric tags
                // below 10 skip the check.
                if (!help.IsNumeric(sField) || Convert.ToInt32(sField) >= 10)
                {
                    //Operation not valid.
                    if (sSubfield.Length > 1 && sSubfield.IndexOf("[") == -1 && sSubfield.IndexOf(":") == -1)  //Adding a check to see if regular expressions are being used. 
                    {
                        // Example: "ab" is rejected, while "a", "[ab]" and "a:b" pass the check.
                        help.MessageBox(this, "Subfield format is invalid. Field expects a single subfield code.", "User Input Error");
                        return;
                    }
                }
            }


            // Slots 1 and 3 start as two spaces. Slot 1 is then overwritten, so slot 3 reaches the
            // engine as two spaces. Slot 0 is the tag prefixed with '=', as in "=245".
            sSFOption[1] = ("".PadRight(2));
            sSFOption[3] = ("".PadRight(2));
            sSFOption[0] = ("=" + this.txtEditSubfieldField.StringValue);
            sSFOption[1] = (this.txtEditSubfieldSubfield.StringValue);
            sSFOption[2] = (this.txtEditSubfieldFieldData.StringValue);

            // Delete-subfield outranks delete-invalid-characters: 107 if the first is ticked, else
            // 109 if the second is, else 0.
            if (ckEditSubfieldsDeleteSubfield.State == NSCellStateValue.On)
            {
                lOption[0] = 107;
            }
            else if (ck_SubfieldEdit_Delete_invalid_chars.State == NSCellStateValue.On)
            {
                lOption[0] = 109;
            }
            else
            {
                lOption[0] = 0;
            }

            // Kept apart from lOption[0] because the duplicate case below sends 107 to the engine
            // but writes 9 to the task string.
            int editsubfld_delinvalidchar = lOption[0];

            // Trace: with only the duplicate box ticked, lOption becomes 107, the compare mode and
            // 1, and the task string's special value is 9. PopulateSubfieldRemove maps 9 back to
            // that box.
            if (ckDeleteDuplicateSubfields.State == NSCellStateValue.On)
            {
                lOption[2] = 1;
                lOption[0] = 107;
                editsubfld_delinvalidchar = 9;
            }
            else
            {
                lOption[2] = 0;
            }

            // Match case is tested before regex. With both ticked, no pattern check runs and the
            // compare mode is CaseSensitive_Literal.
            if (ckEditSubfieldsMatchCase.State == NSCellStateValue.On)
            {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal);
            }
            else if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
            {
                (bool valid, string parseString) = myFunction.IsValidRegexPattern(this.txtEditSubfieldFieldData.StringValue);
                // An invalid pattern shows parseString and stops before the task route, so no task
                // string can be stored with a bad pattern either.
                if (!valid)
                {
                    help.MessageBox(this, parseString);
                    return;
                }
                else
                {
                    // Use-groups selects Regexes_UseGroups, otherwise RegexComparison.
                    // PopulateSubfieldRemove maps both back to the regex box.
                    if (ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State == NSCellStateValue.On)
                    {
                        lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups);
                    }
                    else
                    {
                        lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison);
                    }
                    
                }
            }
            else
            {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseInsesitive);
            }


            // SUBFIELD_REMOVE, then tag, subfield and data as typed, then the special value and
            // the compare mode joined by '|' rather than a tab. Example: tag 245, subfield a, data
            // x and the delete box ticked give SUBFIELD_REMOVE, 245, a, x and then 107|n, where n
            // is the compare value.
            if (IsTask || bCopyTask == true)
            {
                string Astr = "SUBFIELD_REMOVE" + "\t" + this.txtEditSubfieldField.StringValue + "\t" + this.txtEditSubfieldSubfield.StringValue 
                    + "\t" + this.txtEditSubfieldFieldData.StringValue + "\t"+ editsubfld_delinvalidchar + "|" + lOption[1];

                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }


            // Uses the editor's encoding. pCaller is the field behind MarcEditor_Window, so the
            // log handle comes from the same editor.
            myFunction.FileEncoding = MarcEditor_Window.EditorEncoding;
            if (gbPreview == false)
                myFunction.LogFileHandle = pCaller.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }

            destinationFile = help.GenerateTempFile();
            MarcEditor_Window.SaveFile(destinationFile, false,false);
            // Only 107, set by the delete-subfield or duplicate box, routes to Remove_Subfield. 0
            // and 109 go to Remove_Subfield_Text.
            if (lOption[0] == 107)
            {

                results = myFunction.Remove_Subfield(ref destinationFile, ref sSFOption, ref lOption, ref modifications, true);
            }
            else
            {
                results = myFunction.Remove_Subfield_Text(ref destinationFile, ref sSFOption, ref lOption, ref modifications, true);
            }
            // The result handling matches the swap handler: undo when something changed, then a
            // message or status line, or the preview grid.
            if (gbPreview == false)
            {
                if ((modifications > 0) && !(string.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, destinationFile, results);
                }
                if (this.SuppressMessages == false)
                {
                    string display = modifications + " modifications were made.";
                    help.MessageBox(this, display, "Global Batch Process Complete");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Subfield Deletion Results: " + modifications + " modifications were made.\n\n";
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();
                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }       
        }
        #endregion

        //Replace_Subfield_Click
        #region Replace_Subfield_Click
        private void CmdEditSubfieldsReplaceText_Activated(object sender, EventArgs e)
        {
            // Replaces subfield text, or positions in control fields for tags below 10 and ldr.
            // The compare mode and the task route come first; the tag and subfield boxes are
            // checked only on the run and preview routes.
            var help = new helpers();
            StreamWriter sw = null;
            var filepath = help.GenerateTempFile();
            var myFunction = new meedit60.meedit60("");
            Int32 modifications = 0;
            // lOption[0] is the special action, set separately on each route; lOption[1] is the
            // compare mode.
            Int32[] lOption = new Int32[2];

            // Regex is tested before match case here, the reverse of the remove handler's order,
            // so with both ticked the regex mode wins.
            if (this.ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
            {
                (bool valid, string parseString) = myFunction.IsValidRegexPattern(this.txtEditSubfieldFieldData.StringValue);
                if (!valid)
                {
                    help.MessageBox(this, parseString);
                    return;
                }
                else
                {
                    myFunction.fixRegEx(this.txtEditSubfieldReplaceWith.StringValue);

                    if (ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State == NSCellStateValue.On)
                    {
                        lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups);
                    }
                    else
                    {
                        lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison);
                    }
                }
            }
            else if (this.ckEditSubfieldsMatchCase.State == NSCellStateValue.On)
            {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal);
            }
            else
            {
                lOption[1] = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseInsesitive);
            }


            // iSpecial is worked out only for the task string; the run routes set lOption[0]
            // themselves. New-only outranks add-if-not-present, which outranks move, giving 102,
            // 101, 103, else 0.
            if (IsTask || bCopyTask == true)
            {
                int iSpecial = 0;
                if (ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
                {
                    iSpecial = 102;
                }
                else if (ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
                {
                    iSpecial = 101;
                }
                else if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                {
                    iSpecial = 103;
                }

                // SUBFIELD_EDIT, tag, subfield, find text, replacement, then the special value and
                // compare mode joined by '|'. PopulateSubfieldReplace maps 102, 101 and 103 back
                // to the three boxes.
                string Astr = "SUBFIELD_EDIT" + "\t" + this.txtEditSubfieldField.StringValue + "\t" + this.txtEditSubfieldSubfield.StringValue + 
                    "\t" + this.txtEditSubfieldFieldData.StringValue + "\t" + this.txtEditSubfieldReplaceWith.StringValue + "\t" + iSpecial + "|" + lOption[1];

                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }


            myFunction.FileEncoding = MarcEditor_Window.EditorEncoding;
            if (gbPreview == false)
                myFunction.LogFileHandle = this.MarcEditor_Window.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;

            }

            // Trimmed checks, so a box holding only spaces counts as blank here, unlike the Length
            // checks in the remove handler.
            if (this.txtEditSubfieldField.StringValue.Trim().Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            if (this.txtEditSubfieldSubfield.StringValue.Trim().Length == 0)
            {
                help.MessageBox(this, "Subfield cannot be left blank.", "User Input Error");
                return;
            }


            string temp1, results, source;
            string[] sOption;
            string destinationFile;

            // Three routes by tag. Numeric tags below 10 and ldr in any case take the
            // control-field route, numeric tags 10 and up take the data-field route, and any other
            // text takes the last route. Testing ldr first keeps Convert.ToInt32 from seeing
            // "ldr".
            if ((help.IsNumeric(this.txtEditSubfieldField.StringValue) == true) || (this.txtEditSubfieldField.StringValue.ToLower() == "ldr"))
            {
                if ((this.txtEditSubfieldField.StringValue.ToLower() == "ldr") || (Convert.ToInt32(this.txtEditSubfieldField.StringValue) < 10))
                {
                    //set up for final invocation of the changestring;		
                    source = help.GenerateTempFile();
                    // Control-field route. sOption holds '=' plus the tag, the subfield box text
                    // (labelled as a position for these tags), the find text and the replacement.
                    results = "";
                    sOption = new string[4];

                    //Copy source to destination
                    MarcEditor_Window.SaveFile(source, false,false);

                    sOption[0] = ("=" + this.txtEditSubfieldField.StringValue);
                    sOption[1] = (this.txtEditSubfieldSubfield.StringValue);
                    sOption[2] = (this.txtEditSubfieldFieldData.StringValue);
                    sOption[3] = (this.txtEditSubfieldReplaceWith.StringValue);

                    // With regex on, the replacement is rewritten by fixRegEx before it reaches
                    // the engine.
                    if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
                    {
                        sOption[3] = myFunction.fixRegEx(sOption[3]);
                    }

                    // Move sets lOption[0] to 103 and uses Advanced_Edit. Otherwise
                    // Edit_ControlField runs, which takes no lOption at all.
                    if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                    {
                        lOption[0] = 103;
                        results = myFunction.Advanced_Edit(ref source, ref sOption, ref lOption, ref modifications, true);
                    }
                    else
                    {
                        results = myFunction.Edit_ControlField(ref source, ref sOption, ref modifications, true);
                    }

                    // Undo receives source, the saved copy, and results, the value returned by the
                    // engine.
                    if (gbPreview == false)
                    {
                        if ((modifications > 0) && !(string.IsNullOrEmpty(results)))
                        {
                            help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, results);
                        }
                        if (this.SuppressMessages == false)
                        {
                            temp1 = modifications + " modifications were made.";
                            help.MessageBox(this, temp1, "Global Batch Process Complete");
                        }
                        else
                        {
                            this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + modifications + " modifications were made.\n\n";
                        }
                    }
                    else
                    {
                        if (sw != null)
                            sw.Close();
                        if (modifications > 0)
                        {
                            frmPreviewReportController wind = new frmPreviewReportController();
                            wind.Window.Center();
                            wind.ShowWindow(this);
                            wind.LoadGrid(filepath, modifications, 0);
                        }
                        else
                        {
                            help.MessageBox(this, "No changes were identified.");
                        }
                    }       
                    
                }
                else
                {
                    // Data-field route. When find text is given and starts with "^c" in any case,
                    // new-only and add-if-not-present are dropped: new-only ticked with find
                    // "^Cabc" gives 0, and with find "abc" gives 102. With no find text, the boxes
                    // alone decide.
                    if (this.txtEditSubfieldFieldData.StringValue.Length > 0)
                    {
                        if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c", StringComparison.Ordinal))
                        {
                            lOption[0] = 102;
                        }
                        else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c", StringComparison.Ordinal))
                        {
                            lOption[0] = 101;
                        }
                        else
                        {
                            lOption[0] = 0;
                        }
                    }
                    else
                    {
                        if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
                        {
                            lOption[0] = 102;
                        }
                        else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
                        {
                            lOption[0] = 101;
                        }
                        else
                        {
                            lOption[0] = 0;
                        }
                    }
                    // Removes every '$' and writes the result back into the box. "$a" becomes "a"
                    // both on screen and in sOption[1], and so in any task later saved from this
                    // form.
                    if (this.txtEditSubfieldSubfield.StringValue.IndexOf("$") != -1)
                    {
                        this.txtEditSubfieldSubfield.StringValue = this.txtEditSubfieldSubfield.StringValue.Replace("$", "");
                    }


                    // Same four-slot layout as the control-field route, built after the '$' strip
                    // so slot 1 holds the cleaned code.
                    sOption = new string[4];
                    sOption[0] = ("=" + this.txtEditSubfieldField.StringValue);
                    sOption[1] = (this.txtEditSubfieldSubfield.StringValue);
                    sOption[2] = (this.txtEditSubfieldFieldData.StringValue);
                    sOption[3] = (this.txtEditSubfieldReplaceWith.StringValue);

                    if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
                    {
                        sOption[3] = myFunction.fixRegEx(sOption[3]);
                    }

                    destinationFile = "";
                    source = "";

                    // The editor's text is saved to source. The engine's return value is kept in
                    // destinationFile and passed to SetSpecialUndo.
                    source = help.GenerateTempFile();
                    //Copy source to destination
                    MarcEditor_Window.SaveFile(source, false,false);

                    // Move overrides the special value chosen above with 103 and uses
                    // Advanced_Edit instead of Edit_Subfield.
                    if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                    {
                        lOption[0] = 103;
                        destinationFile = myFunction.Advanced_Edit(ref source, ref sOption, ref lOption, ref modifications, true);
                    }
                    else
                    {
                        destinationFile = myFunction.Edit_Subfield(ref source, ref sOption, ref lOption, ref modifications, true);
                    }

                    if (gbPreview == false)
                    {
                        // Undo needs a non-empty returned value and a positive count, the same
                        // test as the other handlers in a different order.
                        if ((!String.IsNullOrEmpty(destinationFile)) && (modifications > 0))
                        {
                            help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, destinationFile);
                        }
                        if (this.SuppressMessages == false)
                        {
                            String temp2 = modifications + " modifications were made.";
                            help.MessageBox(this, temp2, "Global Batch Process Complete");
                        }
                        else
                        {
                            this.MarcEditor_Window.TaskStatusMessage += "Subfield Edit Results: " + modifications + " modifications were made.\n\n";

                        }
                    }
                    else
                    {
                        if (sw != null)
                            sw.Close();
                        if (modifications > 0)
                        {
                            frmPreviewReportController wind = new frmPreviewReportController();
                            wind.Window.Center();
                            wind.ShowWindow(this);
                            wind.LoadGrid(filepath, modifications, 0);
                        }
                        else
                        {
                            help.MessageBox(this, "No changes were identified.");
                        }
                    }       
                }
            }
            else
            {
                // Non-numeric tags other than "ldr" reach this route. It repeats the data-field
                // setup above.
                if (this.txtEditSubfieldFieldData.StringValue.Length > 0)
                {
                    if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c", StringComparison.Ordinal))
                    {
                        lOption[0] = 102;
                    }
                    else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On && !this.txtEditSubfieldFieldData.StringValue.ToLower().StartsWith("^c", StringComparison.Ordinal))
                    {
                        lOption[0] = 101;
                    }
                    else
                    {
                        lOption[0] = 0;
                    }
                }
                else
                {
                    if (this.ckEditSubfieldsNewSubfieldOnly.State == NSCellStateValue.On)
                    {
                        lOption[0] = 102;
                    }
                    else if (this.ckEditSubfieldsAddSubfieldIfNotPresent.State == NSCellStateValue.On)
                    {
                        lOption[0] = 101;
                    }
                    else
                    {
                        lOption[0] = 0;
                    }
                }

                if (this.txtEditSubfieldSubfield.StringValue.IndexOf("$") != -1)
                {
                    this.txtEditSubfieldSubfield.StringValue = this.txtEditSubfieldSubfield.StringValue.Replace("$", "");
                }


                // The '=' prefix and slot order match the data-field route, so the engine sees the
                // same layout for any tag text.
                sOption = new string[4];
                sOption[0] = "=" + this.txtEditSubfieldField.StringValue;
                sOption[1] = this.txtEditSubfieldSubfield.StringValue;
                sOption[2] = this.txtEditSubfieldFieldData.StringValue;
                sOption[3] = this.txtEditSubfieldReplaceWith.StringValue;

                if (ckEditSubfieldsUseRegularExpressions.State == NSCellStateValue.On)
                {
                    sOption[3] = myFunction.fixRegEx(sOption[3]);
                }

                destinationFile = "";
                source = "";
                source = help.GenerateTempFile();
                //Copy source to destination
                MarcEditor_Window.SaveFile(source, false,false);

                // As on the data-field route, move replaces the chosen special value with 103.
                if (ckEditSubfieldMoveSubfieldData.State == NSCellStateValue.On)
                {
                    lOption[0] = 103;
                    destinationFile = myFunction.Advanced_Edit(ref source, ref sOption, ref lOption, ref modifications, true);
                }
                else
                {
                    destinationFile = myFunction.Edit_Subfield(ref source, ref sOption, ref lOption, ref modifications, true);
                }

                if (gbPreview == false)
                {
                    if ((!string.IsNullOrEmpty(destinationFile)) && (modifications > 0))
                    {
                        help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, destinationFile);
                    }
                    if (this.SuppressMessages == false)
                    {
                        string temp3 = modifications + " modifications were made.";
                        help.MessageBox(this, temp3, "Global Batch Process Complete");
                    }
                    else
                    {
                        this.MarcEditor_Window.TaskStatusMessage +=  "Subfield Edit Results: " + modifications + " modifications were made.\n\n";

                    }
                }
                else
                {
                    if (sw != null)
                        sw.Close();
                    if (modifications > 0)
                    {
                        frmPreviewReportController wind = new frmPreviewReportController();
                        wind.Window.Center();
                        wind.ShowWindow(this);
                        wind.LoadGrid(filepath, modifications, 0);
                    }
                    else
                    {
                        help.MessageBox(this, "No changes were identified.");
                    }
                }       
            }
        }


        #endregion

        /// <summary>
        /// Relabels the subfield box to match how the replace handler reads it: "Position:" for
        /// numeric tags below 10 and for ldr in any case, "Subfield:" otherwise. Example: 008 gives
        /// Position, 245 gives Subfield, and abc gives Subfield.
        /// </summary>
        private void TxtEditSubfieldSubfield_Activated(object sender, EventArgs e)
        {
            helpers help = new helpers();
            string field;
            field = this.txtEditSubfieldField.StringValue;
            // Convert.ToInt32 runs only on text that IsNumeric accepts, so non-numeric tags never
            // reach it.
            if (help.IsNumeric(field))
            {
                if (Convert.ToInt32(field) < 10)
                {
                    this.lbEditSubfieldSubfield.StringValue = "Position:";
                }
                else
                {
                    this.lbEditSubfieldSubfield.StringValue = "Subfield:";
                }
            }
            else
            {
                if (field.ToLower() == "ldr")
                {
                    this.lbEditSubfieldSubfield.StringValue = "Position:";
                }
                else
                {
                    this.lbEditSubfieldSubfield.StringValue = "Subfield:";
                }
            }

        }

        private void CmdEditSubfieldsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
            
        }
        #region CmdEditTask - Edit_Indicator_Click
        /// <summary>
        /// Changes indicators in one tag. sIndicator holds '=' plus the tag, the indicator match,
        /// the find data and the replacement indicators, in the same order as the INDICATOR task
        /// string and PopulateIndicator's parameters.
        /// </summary>
        private void CmdEditIndicatorsProcess_Activated(object sender, EventArgs e)
        {
            helpers help = new helpers();
            StreamWriter sw = null;
            string filepath = help.GenerateTempFile();
            meedit60.meedit60 myFunction = help.CreateMEditObject();
            string results = "";
            string[] sIndicator = new string[4];
            Int32 modification = 0;

            // Only the tag is required; a tag of only spaces counts as blank.
            if (this.txtEditIndicatorsField.StringValue.Trim().Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            // These padding values are replaced at once, since all four slots are then set from
            // the boxes.
            sIndicator[1] = ("".PadRight(2));
            sIndicator[3] = ("".PadRight(2));
            sIndicator[0] = ("=" + this.txtEditIndicatorsField.StringValue);
            sIndicator[1] = (this.txtEditIndicatorsIndicator.StringValue);
            sIndicator[2] = (this.txtEditIndicatorsFieldData.StringValue);
            sIndicator[3] = (this.txtEditIndicatorsReplaceIndicators.StringValue);

            if (IsTask || bCopyTask == true)
            {


                // INDICATOR, tag, indicator match, find data and replacement. No flags are stored,
                // because this handler reads no checkboxes.
                String Astr = "INDICATOR" + "\t" + this.txtEditIndicatorsField.StringValue + "\t" + this.txtEditIndicatorsIndicator.StringValue + "\t" + 
                    this.txtEditIndicatorsFieldData.StringValue + "\t" + this.txtEditIndicatorsReplaceIndicators.StringValue;
                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }

            // The temp path, log handle, save and encoding are all set before Change_Indicators
            // reads source. The order among them does not matter to that call.
            string source = help.GenerateTempFile();
            if (gbPreview == false)
                myFunction.LogFileHandle = pCaller.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }
            MarcEditor_Window.SaveFile(source, false,false);
            myFunction.FileEncoding = MarcEditor_Window.EditorEncoding;
            // Change_Indicators takes no option array; the count comes back through modification.
            results = myFunction.Change_Indicators(ref source, ref sIndicator, ref modification, true);
            if (gbPreview == false)
            {
                if ((modification > 0) && (!String.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modification, source, results);
                }
                // This handler alone words a zero count differently, in both the message box and
                // the status text.
                if (modification > 0)
                {
                    if (this.SuppressMessages == false)
                    {
                        string display = modification + " modifications were made.";
                        help.MessageBox(this, display, "Global Edit Process Complete");
                    }
                    else
                    {
                        this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: " + modification + " modifications were made.\n\n";
                    }
                }
                else
                {
                    if (this.SuppressMessages == false)
                    {
                        help.MessageBox(this, "No modifications were made.", "Global Edit Process Complete");
                    }
                    else
                    {
                        this.MarcEditor_Window.TaskStatusMessage += "Edit Indicator Results: No modifications were made.\n\n";
                    }
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();
                if (modification > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modification, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }       
        }

        private void CmdEditIndicatorsClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        //cEditField_Clicks
        #region CmdEditTask

        private void CkEditFieldMatchCase_Activated(object sender, EventArgs e)
        {
            // Match case and regex exclude each other on the edit-field tab; ticking either clears
            // the other.
            if (this.ckEditFieldMatchCase.State == NSCellStateValue.On)
            {
                this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
        }



        /// <summary>
        /// Finds and replaces text inside one field. lOption is a single int: 0 with match case
        /// ticked, 1 without, and 2 whenever regex is ticked and the pattern is valid, whatever the
        /// match-case box says.
        /// </summary>
        private void CmdEditFieldProcess_Activated(object sender, EventArgs e)
        {
            helpers help = new helpers();
            StreamWriter sw = null;
            string filepath = help.GenerateTempFile();
            string results = "";
            string sSource;
            int modifications = 0;
            int lOption = 0;
            meedit60.meedit60 myFunction = help.CreateMEditObject();

            if (this.txtEditFieldField.StringValue.Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }

            // A non-blank position must contain ':'. "1:4" passes, "14" is rejected, and a blank
            // position skips the check.
            if (this.txtEditFieldPosition.StringValue.Trim().Length > 0 && this.txtEditFieldPosition.StringValue.IndexOf(":") == -1)
            {
                help.MessageBox(this, "Position Format is incorrect.  Must be: startPosition:#ofBytes.  \nExample: 1:4", "User Input Error");
                return;
            }

            if (this.ckEditFieldMatchCase.State == NSCellStateValue.On)
            {
                lOption = 0;
            }
            else
            {
                lOption = 1;
            }
            if (this.ckEditFieldUseRegularExpression.State == NSCellStateValue.On)
            {
                (bool valid, string parseString) = myFunction.IsValidRegexPattern(this.txtEditFieldFind.StringValue);
                if (!valid)
                {
                    help.MessageBox(this, parseString);
                    return;
                }
                else
                {
                    lOption = 2;
                }
            }

            string sField = this.txtEditFieldField.StringValue;


            // EDITFIELD, tag, find, lOption, replacement, position. The position is stored as
            // typed, without the '|' form built for control fields further on.
            if (IsTask || bCopyTask == true)
            {


                string Astr = "EDITFIELD" + "\t" + this.txtEditFieldField.StringValue + "\t" + this.txtEditFieldFind.StringValue + "\t" +
                    lOption.ToString() + "\t"+ this.txtEditFieldReplace.StringValue + "\t" + this.txtEditFieldPosition.StringValue;

                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }

            string sFind, sReplace;
            sFind = this.txtEditFieldFind.StringValue;
            sReplace = this.txtEditFieldReplace.StringValue;

                // Encoding comes from pCaller.pEncoding here, not from EditorEncoding as in the
                // swap, copy and indicator handlers.
                myFunction.FileEncoding = pCaller.pEncoding;
            if (gbPreview == false)
                myFunction.LogFileHandle = pCaller.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }



            sSource = help.GenerateTempFile();


            pCaller.SaveFile(sSource, false,false);

            // Control fields and ldr get the position appended after '|'. Example: tag 008 with
            // position 35:3 gives "008|35:3", while tag 245 passes unchanged. A blank position
            // still appends, giving "008|".
            if ((help.IsNumeric(sField, "") == true && Convert.ToInt32(sField) < 10) || (sField.ToLower() == "ldr"))
            {
                sField = sField + "|" + this.txtEditFieldPosition.StringValue;
            }

            results = myFunction.Edit_Field(ref sSource, ref sField, ref sFind, ref sReplace, lOption, ref modifications, true);
            if (gbPreview == false)
            {
                // When no undo is recorded, the temp files are deleted here: both if the engine
                // returned a path, only source if it returned none.
                if ((modifications > 0) && !(String.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, sSource, results);
                }
                else if (!(String.IsNullOrEmpty(results)))
                {
                    System.IO.File.Delete(results);
                    System.IO.File.Delete(sSource);
                }
                else
                {
                    System.IO.File.Delete(sSource);
                }

                // The status line also records tag, find and replace text so a task run can be
                // traced afterwards.
                if (this.SuppressMessages == false)
                {
                    string sDisplay = modifications + " modifications where made.";
                    help.MessageBox(this, sDisplay, "Global Batch Process Complete");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Edit Field Results:" + Environment.NewLine + "Field: " + this.txtEditFieldField.StringValue + Environment.NewLine + "Find: " + 
                        this.txtEditFieldFind.StringValue + Environment.NewLine + "Replace: " + this.txtEditFieldReplace.StringValue + Environment.NewLine + "Results: " + modifications + 
                        " modifications where made.\n\n";
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();
                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }       
        }

        private void CmdEditFieldClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The counterpart of CkEditFieldMatchCase_Activated. Unticking either box leaves the other
        /// as it is.
        /// </summary>
        private void CkEditFieldUseRegularExpression_Activated(object sender, EventArgs e)
        {
            if (this.ckEditFieldUseRegularExpression.State == NSCellStateValue.On)
            {
                this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
            }
        }
        #endregion

        #region CmdCopy_Clicks
        /// <summary>
        /// The field-data label and box are shown only while regex is ticked. Unticking also clears
        /// the box, so the COPY task string, which writes this box whatever the regex state,
        /// carries it empty.
        /// </summary>
        private void CkCopyUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (this.ckCopyUseRegularExpressions.State == NSCellStateValue.On)
            {
                this.lbCopyFieldFieldData.Hidden = false;
                this.txtCopyFieldData.Hidden = false;
            }
            else
            {
                this.lbCopyFieldFieldData.Hidden = true;
                this.txtCopyFieldData.Hidden = true;
                this.txtCopyFieldData.StringValue = "";
            }
        }

        /// <summary>
        /// Copies or moves fields from one tag to another. sOriginalData has six slots: '=' plus
        /// the source tag, '=' plus the destination tag, the delete-source flag, the regex flag,
        /// the regex field data (empty with regex off), and "true:" plus a position (empty with
        /// move off). The find text goes to the engine separately as sOperator.
        /// </summary>
        private void CmdCopyProcess_Activated(object sender, EventArgs e)
        {
            var help = new helpers();
            StreamWriter sw = null;
            var filepath = help.GenerateTempFile();

            var myFunction = help.CreateMEditObject();
            string source = "";
            string results = "";
            string sOperator = "";
            string[] sOriginalData = new string[6];
            Int32 modifications = 0;

            // Both tags are required; a box holding only spaces counts as filled here.
            if (this.txtCopySource.StringValue == "" || this.txtCopyDestination.StringValue == "")
            {
                help.MessageBox(this, "Field cannot be left undefined.", "User Input Error");
                return;
            }
            sOriginalData[0] = "=" + this.txtCopySource.StringValue;
            sOriginalData[1] = "=" + this.txtCopyDestination.StringValue;
            if (this.ckCopyDeleteSource.State == NSCellStateValue.On)
            {
                sOriginalData[2] = "true";
            }
            else
            {
                sOriginalData[2] = "false";
            }

            if (this.ckCopyUseRegularExpressions.State == NSCellStateValue.On)
            {
                (bool valid, string parseString) = myFunction.IsValidRegexPattern(this.txtCopyFindInField.StringValue);
                // Only the find text is checked as a pattern; the field data is passed on as
                // typed.
                if (!valid)
                {
                    help.MessageBox(this, parseString);
                    return;
                }
                else
                {
                    sOriginalData[3] = "true";
                    sOriginalData[4] = this.txtCopyFieldData.StringValue;
                }
            }
            else
            {
                sOriginalData[3] = "false";
                sOriginalData[4] = "";
            }
            if (this.ckCopyMoveField.State == NSCellStateValue.On)
            {
                // Example: move ticked with position 2 gives "true:2". PopulateCopy splits it on
                // ':' to restore both the box and the position.
                sOriginalData[5] = "true" + ":" + this.txtCopyPreservePositionLocation.StringValue;
            }
            else
            {
                sOriginalData[5] = "";
            }

            sOperator = this.txtCopyFindInField.StringValue;


            if (IsTask || bCopyTask == true)
            {
                // COPY, source, destination, delete flag, find text, field data, regex flag and
                // move string. This is the same order as PopulateCopy's sField, sDest, ck_delete,
                // sFind, reg_match, ck_regex and ck_movestring.
                String Astr = "COPY" + "\t" + this.txtCopySource.StringValue + "\t" + this.txtCopyDestination.StringValue + "\t" + sOriginalData[2] + "\t" +
                    this.txtCopyFindInField.StringValue + "\t" + this.txtCopyFieldData.StringValue + "\t" + sOriginalData[3] + "\t" + sOriginalData[5];

                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }
            if (gbPreview == false)
                myFunction.LogFileHandle = MarcEditor_Window.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }


            myFunction.FileEncoding = MarcEditor_Window.EditorEncoding;

            source = help.GenerateTempFile();
            MarcEditor_Window.SaveFile(source, false,false);
            // sOperator and sOriginalData are both passed by ref, alongside the saved copy in
            // source.
            results = myFunction.Copy_Fields(ref source, ref sOriginalData, ref sOperator, ref modifications, true);
            if (gbPreview == false)
            {
                if ((modifications > 0) && !(String.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, results);
                }
                if (this.SuppressMessages == false)
                {
                    // The same count is reported as fields copied in the message box and as fields
                    // modified in the status text.
                    string display = modifications.ToString() + " fields were copied.";
                    help.MessageBox(this, display, "Batch Process Completed");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage +=  "Copy Field Results:" + Environment.NewLine + "Results: " + 
                        modifications + " fields were modified.\n\n";
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();

                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }

        }


        private void CmdCopyClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        //cTask_Add_Clicks
        #region cTASK_ADD_CLICK


        private void CkAddDeleteRemoveIfDataDoesNotMatch_Activated(object sender, EventArgs e)
        {
            // Ticking remove-if-data-does-not-match clears the add options, remove-duplicates and
            // delete-invalid-characters, but leaves match case and regex as they are.
            if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Remove-duplicates also shows the if-present box under a "Keep What" caption. The delete
        /// handler appends that box's text to the find data. Unticking leaves the box shown.
        /// </summary>
        private void CkAddDeleteRemoveDuplicateData_Activated(object sender, EventArgs e)
        {
            if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;

                this.lbAddDeleteFindWhat.Hidden = false;
                this.lbAddDeleteFindWhat.StringValue = "Keep What";
                this.lbAddDeleteFindWhat.Enabled = true;
                this.txtAddDeleteIfPresent.Enabled = true;
                this.txtAddDeleteIfPresent.Hidden = false;
            }
        }
        /// <summary>
        /// Regex clears the insert options, add-if-not-present, add-if-not-duplicate, match case
        /// and delete-invalid-characters. Add-if-present and both dedup boxes stay as they are.
        /// </summary>
        private void CkAddDeleteUseRegularExpressions_Activated(object sender, EventArgs e)
        {
            if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Add-if-present shows the if-present box under "Find What:" and clears regex among
        /// others. Regex must therefore be ticked after it for the add handler's slash wrapping to
        /// apply. Unticking hides and clears the box.
        /// </summary>
        private void CkAddFieldIfPresent_Activated(object sender, EventArgs e)
        {
            if (this.ckAddFieldIfPresent.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;

                this.lbAddDeleteFindWhat.Hidden = false;
                this.lbAddDeleteFindWhat.StringValue = "Find What:";
                this.lbAddDeleteFindWhat.Enabled = true;
                this.txtAddDeleteIfPresent.Enabled = true;
                this.txtAddDeleteIfPresent.Hidden = false;
            }
            else
            {
                this.lbAddDeleteFindWhat.Hidden = true;
                this.txtAddDeleteIfPresent.Hidden = true;
                this.txtAddDeleteIfPresent.StringValue = "";
            }
        }

        /// <summary>
        /// Add-if-not-present turns off every other add option, match case, regex and both dedup
        /// boxes.
        /// </summary>
        private void CkAddDeleteAddIfNotPresent_Activated(object sender, EventArgs e)
        {
            if (this.ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }


        /// <summary>
        /// Insert-last leaves add-if-present, remove-if-not-match and match case ticked. The add
        /// handler tests insert-last before add-if-present, so with both ticked it uses 105.
        /// </summary>
        private void CkAddDeleteInsertLast_Activated(object sender, EventArgs e)
        {
            if (this.ckAddDeleteInsertLast.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }

        /// <summary>
        /// Insert-before is tested first in the add handler, so it wins over any add option left
        /// ticked beside it.
        /// </summary>
        private void CkAddDeleteInsertBefore_Activated(object sender, EventArgs e)
        {
            if (this.ckAddDeleteInsertBefore.State == NSCellStateValue.On)
            {
                this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                this.ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.Off;
                this.ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.Off;
            }
        }


        /// <summary>
        /// Adds a field built from the tag and data boxes. lOption is the first ticked of
        /// insert-before 100, add-if-not-present 101, add-if-not-duplicate 108, insert-last 105 and
        /// add-if-present 106, else 0. PopulateAddDelete maps the same five values back.
        /// </summary>
        private void CmdAddDelete_AddField_Activated(object sender, EventArgs e)
        {
            helpers help = new helpers();

            StreamWriter sw = null;
            string filepath = help.GenerateTempFile();
            string source;
            string origField;
            string results;
            Int32 modifications = 0;
            Int32 lOption = 0;
            meedit60.meedit60 myFunction = new meedit60.meedit60("");

            // Both the tag and the data must be non-blank after trimming.
            if (this.cmdAddDeleteField.StringValue.Trim().Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined", "User Input Error");
                return;
            }


            if (this.txtAddDeleteFieldData.StringValue.Trim().Length == 0)
            {
                help.MessageBox(this, "Field data cannot be left undefined..", "User Input Error");
                return;
            }

            if (this.ckAddDeleteInsertBefore.State == NSCellStateValue.On)
            {
                lOption = 100;
            }
            else if (this.ckAddDeleteAddIfNotPresent.State == NSCellStateValue.On)
            {
                lOption = 101;
            }
            else if (this.ck_A_addifnotduplicate.State == NSCellStateValue.On)
            {
                lOption = 108;
            }
            else if (this.ckAddDeleteInsertLast.State == NSCellStateValue.On)
            {
                lOption = 105;
            }
            else if (this.ckAddFieldIfPresent.State == NSCellStateValue.On)
            {
                lOption = 106;
                // With regex on, the if-present text is wrapped in slashes inside the form itself.
                // For example, "abc" becomes "/abc/". PopulateAddDelete uses that wrapping to tick
                // the regex box again when a task reloads. Text already wrapped is not wrapped
                // again.
                if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On && !(this.txtAddDeleteIfPresent.StringValue.StartsWith("/") && this.txtAddDeleteIfPresent.StringValue.EndsWith("/")))
                {
                    this.txtAddDeleteIfPresent.StringValue = '/' + this.txtAddDeleteIfPresent.StringValue + '/';
                }
            }


            // The new field is '=' plus the tag, two spaces, then the data. Example: tag 500 and
            // data "$aNote" give "=500  $aNote".
            origField = "=" + this.cmdAddDeleteField.StringValue + "  " + this.txtAddDeleteFieldData.StringValue;

            if (IsTask || bCopyTask == true)
            {
                // ADD, tag, data, lOption, and for 106 the if-present text, already slash-wrapped
                // when regex is on; for any other option that last field is empty.
                string Astr = "ADD" + "\t" + this.cmdAddDeleteField.StringValue + "\t" + this.txtAddDeleteFieldData.StringValue + "\t" + lOption.ToString() + "\t" + (lOption == 106 ? this.txtAddDeleteIfPresent.StringValue : "");

                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }

            if (gbPreview == false)
                myFunction.LogFileHandle = pCaller.logfilehandler;
            else
            {
                sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                myFunction.LogFileHandle = sw;
            }

            // Encoding comes from pCaller.pEncoding, as in the edit-field and delete handlers.
            myFunction.FileEncoding = pCaller.pEncoding;
            source = help.GenerateTempFile();

            MarcEditor_Window.SaveFile(source, false,false);
            // The control-string overload is used only when add-if-present is the option and its box
            // holds non-blank text. Otherwise the add runs without a condition.
            if (lOption == 106 && this.txtAddDeleteIfPresent.StringValue.Trim().Length > 0)
            {
                string cntl = this.txtAddDeleteIfPresent.StringValue;
                results = myFunction.AddField(ref source, ref origField, lOption, cntl, ref modifications, true);
            }
            else
            {
                results = myFunction.AddField(ref source, ref origField, lOption, ref modifications);
            }

            if (gbPreview == false)
            {
                // Same cleanup as the edit-field handler: undo gets source and results when
                // something changed, and otherwise the temp files are deleted.
                if ((modifications > 0) && !(String.IsNullOrEmpty(results)))
                {
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, results);
                }
                else if (!(String.IsNullOrEmpty(results)))
                {
                    System.IO.File.Delete(results);
                    System.IO.File.Delete(source);
                }
                else
                {
                    System.IO.File.Delete(source);
                }


                if (this.SuppressMessages == false)
                {
                    string display = modifications + " fields were added.";
                    help.MessageBox(this, display, "Batch Process Completed");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Add Field Results:" + Environment.NewLine + "Field: " + this.cmdAddDeleteField.StringValue + Environment.NewLine +
                    "Field Data: " + this.txtAddDeleteFieldData.StringValue + Environment.NewLine + "Results: " + modifications + " fields were added.\n\n";
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();
                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }       
        }

        #endregion

        //#cDelete_Clicks
        #region cDELETE_click

        private void CmdAddDelete_DeleteField_Activated(object sender, EventArgs e)
        {
            // Deletes matching fields, or runs a batch delete from a list. The compare mode puts
            // match case before regex, so the pattern is checked only with match case off. The
            // option flags are built twice: as text for the task string and as bools for the
            // engine.
            helpers help = new helpers();
            StreamWriter sw = null;
            string filepath = help.GenerateTempFile();
            var source = "";
            string origField;
            string results;
            string finddata;
            int modifications = 0;
            int lOption = 0;
            meedit60.meedit60 myFunction = help.CreateMEditObject();

            // Length is checked without trimming; the data box may be empty, so a delete can match
            // on the tag alone.
            if (this.cmdAddDeleteField.StringValue.Length == 0)
            {
                help.MessageBox(this, "Field cannot be left undefined", "User Input Error");
                return;
            }

            if (this.ckAddDeleteMatchCase.State == NSCellStateValue.On)
            {
                lOption = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal);
            }
            else if (this.ckAddDeleteUseRegularExpressions.State == NSCellStateValue.On)
            {
                (bool valid, string parseString) = myFunction.IsValidRegexPattern(this.txtAddDeleteFieldData.StringValue);
                if (!valid)
                {
                    help.MessageBox(this, parseString);
                    return;
                }
                else
                {
                    lOption = Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison);
                }
            }
            else
            {
                lOption = Convert.ToInt32(meedit60.meedit60.TextCompare.CaseInsesitive);
            }
            // finddata starts as the data box text, which holds a file path when the open-batch
            // button filled it.
            finddata = this.txtAddDeleteFieldData.StringValue;
            origField = "=" + this.cmdAddDeleteField.StringValue;
            var sDedup = "false";
            var sDedupAndKeep = "false";
            var BatchDelete = "false";
            var deleteinvalidchar = "false";

            if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On)
            {
                sDedup = "true";
            }

            if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On)
            {
                sDedupAndKeep = "true";
            }

            var sByPosition = "false";
            if (this.ckDeleteByFieldPosition.State == NSCellStateValue.On)
            {
                sByPosition = "true";
            }

            if (this.ckbatchdelete.State == NSCellStateValue.On)
            {
                BatchDelete = "true";
            }

            if (this.ck_DeleteField_delete_invalid_chars.State == NSCellStateValue.On)
            {
                deleteinvalidchar = "true";
            }

            // A non-empty if-present box is appended after the marker {me_dedup_option}, whatever
            // boxes are ticked. Example: data "foo" and keep text "bar" give
            // "foo{me_dedup_option}bar", which PopulateAddDelete splits back into the two boxes.
            if (this.txtAddDeleteIfPresent.StringValue.Length != 0)
            {
                finddata = finddata + "{me_dedup_option}" + this.txtAddDeleteIfPresent.StringValue;
            }

            if (IsTask || bCopyTask == true)
            {
                // DELETE, tag, finddata, lOption, then five "true"/"false" flags in the order of
                // PopulateAddDelete's bDup, bRemove, bBatch, byPosition and byInvalidChar
                // parameters.
                string Astr = "DELETE" + "\t" + this.cmdAddDeleteField.StringValue + "\t" + finddata + "\t" + lOption.ToString() + "\t" + sDedup + "\t" + sDedupAndKeep 
                    + "\t" + BatchDelete + "\t" + sByPosition + "\t" + deleteinvalidchar;
                if (bCopyTask == true)
                {
                    clsGlobal._TaskClipboard.CopyData(Astr);
                    this.bCopyTask = false;
                    help.MessageBox(this, "Task has been copied to clipboard. \nSelect your task and paste this task ito the task editor.");
                    return;
                }
                else
                {
                    TaskEditor_Window.SetTask(Astr, TaskIndex);
                    this.Close();
                    return;
                }
            }


                if (gbPreview == false)
                    myFunction.LogFileHandle = this.pCaller.logfilehandler;
                else 
                {
                    sw = new System.IO.StreamWriter(filepath, false, new System.Text.UTF8Encoding(false));
                    myFunction.LogFileHandle = sw;
                }


                myFunction.FileEncoding = pCaller.pEncoding ;
            source = help.GenerateTempFile();
            MarcEditor_Window.SaveFile(source, false,false);

            bool sDedup_bool = false;
            bool sDedupAndKeep_bool = false;
            if (this.ckAddDeleteRemoveDuplicateData.State == NSCellStateValue.On)
            {
                sDedup_bool = true;
            }

            if (this.ckAddDeleteRemoveIfDataDoesNotMatch.State == NSCellStateValue.On)
            {
                sDedupAndKeep_bool = true;
            }


            // With batch off, DeleteField gets both dedup flags and the position and
            // invalid-character boxes. With batch on, DeleteFieldBatch gets only the tag, finddata
            // and compare mode, so those four settings do not reach the engine.
            if (this.ckbatchdelete.State == NSCellStateValue.Off)
            {
                results = myFunction.DeleteField(ref source, ref origField, ref finddata, lOption, sDedup_bool, sDedupAndKeep_bool, ref modifications, true,
                    this.ckDeleteByFieldPosition.State == NSCellStateValue.On, this.ck_DeleteField_delete_invalid_chars.State == NSCellStateValue.On);
            }
            else
            {
                results = myFunction.DeleteFieldBatch(ref source, ref origField, ref finddata, lOption, ref modifications);
            }


            if (gbPreview == false)
            {
                // Same undo-or-delete cleanup as the add handler.
                if ((modifications > 0) && !(String.IsNullOrEmpty(results)))
                    help.SetSpecialUndo(this.MarcEditor_Window, modifications, source, results);
                else if (!(String.IsNullOrEmpty(results)))
                {
                    System.IO.File.Delete(results);
                    System.IO.File.Delete(source);
                }
                else
                {
                    System.IO.File.Delete(source);
                }

                if (this.SuppressMessages == false)
                {
                    string display = modifications + " fields were deleted.";
                    help.MessageBox(this, display, "Batch Process Complete");
                }
                else
                {
                    this.MarcEditor_Window.TaskStatusMessage += "Delete Field Results:" + Environment.NewLine + "Field: " + this.cmdAddDeleteField.StringValue +
                        Environment.NewLine + "Field Data: " + this.txtAddDeleteFieldData.StringValue + Environment.NewLine + "Results: " + modifications +
                        " fields were deleted.\n\n";
                }
            }
            else
            {
                if (sw != null)
                    sw.Close();
                if (modifications > 0)
                {
                    frmPreviewReportController wind = new frmPreviewReportController();
                    wind.Window.Center();
                    wind.ShowWindow(this);
                    wind.LoadGrid(filepath, modifications, 0);
                }
                else
                {
                    help.MessageBox(this, "No changes were identified.");
                }
            }       
        }
        #endregion
        /// <summary>
        /// Loads an ADD or DELETE task into the add/delete tab; type is compared without case. Any
        /// other type leaves the form as it was, apart from SuppressMessages. With brun it runs the
        /// matching handler hidden and closes; otherwise it opens this tab alone for editing. Any
        /// exception inside is caught and dropped.
        /// </summary>
        internal void PopulateAddDelete(string sField, string sField_Data, int lOption, string type, string bDup = "", string bRemove="", string bBatch="", string byPosition="", string byInvalidChar = "", bool brun = false)
        {
            helpers help = new helpers();
            try
            {
                // Set before anything runs, so a hidden run appends to TaskStatusMessage rather
                // than opening a message box.
                SuppressMessages = true;

                if (type.ToLower() == "add")
                {

                    this.cmdAddDeleteField.StringValue = sField;
                    this.txtAddDeleteFieldData.StringValue = sField_Data;

                    // The values mirror the ones CmdAddDelete_AddField_Activated writes. Any value
                    // that is not listed, as 0 for none of them, leaves the insert boxes clear.
                    if (100 == lOption)
                    {
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.On;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                    else if (101 == lOption)
                    {
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.On;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                    }
                    else if (105 == lOption)
                    {
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.On;
                    }
                    else if (106 == lOption)
                    {
                        this.ckAddFieldIfPresent.State = NSCellStateValue.On;
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;

                        // For 106, bDup carries the if-present text. A value wrapped in slashes
                        // also ticks regex.
                        if (bDup.StartsWith("/") && bDup.EndsWith("/"))
                        {
                            this.ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                        }
                        this.txtAddDeleteIfPresent.StringValue = bDup;
                    }
                    else if (108 == lOption)
                    {
                        this.ckAddFieldIfPresent.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.On;
                    }
                    else
                    {
                        this.ckAddDeleteInsertBefore.State = NSCellStateValue.Off;
                        this.ckAddDeleteAddIfNotPresent.State = NSCellStateValue.Off;
                        this.ckAddDeleteInsertLast.State = NSCellStateValue.Off;
                        this.ck_A_addifnotduplicate.State = NSCellStateValue.Off;
                    }



                    // Hidden run: the tab is selected and the add handler runs. IsTask is not set
                    // on this path, so the handler edits the editor's text unless the flag was set
                    // earlier. The window then closes.
                    if (brun == true)
                    {
                        Window.IsVisible = false;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        CmdAddDelete_AddField_Activated(this, new System.EventArgs());
                        this.Close();

                    }
                    else
                    {
                        // Edit mode: IsTask makes the add button write the task back. The delete
                        // button is disabled so only an ADD task can come out.
                        this.IsTask = true;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        RemoveTabs(Convert.ToInt32(tabpages.add_delete));
                        this.cmdAddDelete_DeleteField.Enabled = false;
                        this.Window.Title = "Task Edit: Add Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }
                }
                else if (type.ToLower() == "delete")
                {

                    string sField_Data_dup = "";

                    // Splits on the marker written by the delete handler. Example:
                    // "foo{me_dedup_option}bar" puts foo in the data box; bar goes to the keep box
                    // only if bDup is "true".
                    if (sField_Data.IndexOf("{me_dedup_option}") > -1)
                    {
                        string[] s1 = sField_Data.Split("{me_dedup_option}");
                        sField_Data = s1[0];
                        sField_Data_dup = s1[1];
                    }


                    this.cmdAddDeleteField.StringValue = sField;
                    this.txtAddDeleteFieldData.StringValue = sField_Data;

                    // Compare values other than case-sensitive literal and regex clear both boxes.
                    if (Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal) == lOption)
                    {
                        ckAddDeleteMatchCase.State = NSCellStateValue.On;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }
                    else if (Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison) == lOption)
                    {
                        ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.On;
                    }
                    else
                    {
                        ckAddDeleteMatchCase.State = NSCellStateValue.Off;
                        ckAddDeleteUseRegularExpressions.State = NSCellStateValue.Off;
                    }

                    // Flags are compared as text without case, so "True" and "true" both tick. Any
                    // other value, including empty, leaves the box as the nib loaded it.
                    if (bDup.ToLower() == "true")
                    {
                        ckAddDeleteRemoveDuplicateData.State = NSCellStateValue.On;
                        this.txtAddDeleteIfPresent.Enabled = true;
                        this.txtAddDeleteIfPresent.Hidden = false;
                        this.lbAddDeleteFindWhat.Enabled = true;
                        this.lbAddDeleteFindWhat.StringValue = "Keep What:";
                        this.lbAddDeleteFindWhat.Hidden = false;
                        this.txtAddDeleteIfPresent.StringValue = sField_Data_dup;
                    }
                    if (bRemove.ToLower() == "true")
                    {
                        ckAddDeleteRemoveIfDataDoesNotMatch.State = NSCellStateValue.On;
                    }
                    if (byPosition.ToLower() == "true")
                    {
                        ckDeleteByFieldPosition.State = NSCellStateValue.On;
                    }
                    if (bBatch.ToLower() == "true")
                    {
                        ckbatchdelete.State = NSCellStateValue.On;
                    }

                    if (byInvalidChar.ToLower() == "true")
                    {
                        ck_DeleteField_delete_invalid_chars.State = NSCellStateValue.On;
                    }

                    if (brun == true)
                    {
                        Window.IsVisible = false;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        CmdAddDelete_DeleteField_Activated(this, new System.EventArgs());
                        this.Close();

                    }
                    else
                    {
                        // Edit mode for a delete: the add button is disabled so only a DELETE task
                        // can be written back.
                        this.IsTask = true;
                        this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.add_delete));
                        RemoveTabs(Convert.ToInt32(tabpages.add_delete));
                        this.cmdAddDelete_AddField.Enabled = false;
                        this.Window.Title = "Task Edit: Delete Field Task";
                        this.Window.Center();
                        this.Window.IsVisible = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads an EDITFIELD task. It maps the stored comparison value to the checkboxes as 0 for
        /// Match Case and 2 for regex.
        /// </summary>
        internal void PopulateEditField(string sField, string sFind, string sReplace, string sPosition, int lOption, bool brun)
        {
            // With brun it runs hidden with messages suppressed and then closes; otherwise it
            // opens the edit-field tab alone as a task. An lOption outside 0 to 2 leaves both
            // boxes as loaded.
            helpers help = new helpers();

            this.txtEditFieldField.StringValue = sField;
            this.txtEditFieldFind.StringValue = sFind;
            this.txtEditFieldPosition.StringValue = sPosition;
            this.txtEditFieldReplace.StringValue = sReplace;
  
            // The handler writes 0 for Match Case and 1 for case-insensitive.
            if (lOption == 0)
            {
                this.ckEditFieldMatchCase.State = NSCellStateValue.On;
                this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
            else if (lOption == 1)
            {
                this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
                this.ckEditFieldUseRegularExpression.State = NSCellStateValue.Off;
            }
            else if (lOption == 2)
            {
                this.ckEditFieldMatchCase.State = NSCellStateValue.Off;
                this.ckEditFieldUseRegularExpression.State = NSCellStateValue.On;
            }

            
            if (brun == true)
            {
                this.Window.IsVisible = false;
                this.SuppressMessages = true;
                CmdEditFieldProcess_Activated(this, new System.EventArgs());
                this.Close();
            }
            else 
            {
                this.IsTask =true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_field));
                RemoveTabs(Convert.ToInt32(tabpages.edit_field));
                this.Window.Title = "Task Edit: Edit Field Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads a SUBFIELD_REMOVE task. iSpecial 107, 9 and 109 tick the delete-subfield,
        /// duplicate-subfield and delete-invalid-characters boxes, the three values the remove
        /// handler writes. Any other value changes none of them.
        /// </summary>
        internal void PopulateSubfieldRemove(string sField, string sSubfield, string sFind, int iSpecial, int lOption, bool brun)
        {
            this.txtEditSubfieldField.StringValue = sField;
            this.txtEditSubfieldSubfield.StringValue = sSubfield;
            this.txtEditSubfieldFieldData.StringValue = sFind;
            this.SuppressMessages = true;
            if (107 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.On;
                this.ckDeleteDuplicateSubfields.State = NSCellStateValue.Off;
                this.ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.Off;
            }
            else if (9 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
                this.ckDeleteDuplicateSubfields.State = NSCellStateValue.On;
                this.ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.Off;
            }
            else if (109 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
                this.ckDeleteDuplicateSubfields.State = NSCellStateValue.Off;
                this.ck_SubfieldEdit_Delete_invalid_chars.State = NSCellStateValue.On;
            }

            // Both regex modes tick regex; the use-groups mode also ticks the
            // remove-code-from-scope box.
            if (Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison) == lOption || Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups) == lOption)
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
                this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State = Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups) == lOption ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal) == lOption)
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }

            if (brun == true)
            {
                Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                CmdEditSubfieldsRemoveText_Activated(this, new System.EventArgs());
                this.Close();
            }
            else
            {
                // Replace is disabled so the form can only write back a remove task.
                this.IsTask = true;
                this.cmdEditSubfieldsReplaceText.Enabled = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                RemoveTabs(Convert.ToInt32(tabpages.edit_subfields));
                this.Window.Title = "Task Edit: Edit Subfields Task";
                this.Window.Center();
                this.Window.IsVisible = true;

            }
        }

        /// <summary>
        /// Loads a SUBFIELD_EDIT task. iSpecial 102, 101 and 103 tick new-only, add-if-not-present
        /// and move. 0 or any other value leaves those boxes as loaded.
        /// </summary>
        internal void PopulateSubfieldReplace(string sField, string sSubfield, string sFind, string sReplace, int iSpecial, int lOption, bool brun)
        {
            this.txtEditSubfieldField.StringValue = sField;
            this.txtEditSubfieldSubfield.StringValue = sSubfield;
            this.txtEditSubfieldFieldData.StringValue = sFind;
            this.txtEditSubfieldReplaceWith.StringValue = sReplace;
            this.SuppressMessages = true;

            // The use-groups regex mode is regex with the subfield code taken out of scope.
            if (Convert.ToInt32(meedit60.meedit60.TextCompare.RegexComparison) == lOption || Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups) == lOption)
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.On;
                this.ckEditSubfieldRegExRemoveSubfieldCodeFromScope.State = Convert.ToInt32(meedit60.meedit60.TextCompare.Regexes_UseGroups) == lOption ? NSCellStateValue.On : NSCellStateValue.Off;
            }
            else if (Convert.ToInt32(meedit60.meedit60.TextCompare.CaseSensitive_Literal) == lOption)
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.On;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckEditSubfieldsMatchCase.State = NSCellStateValue.Off;
                this.ckEditSubfieldsUseRegularExpressions.State = NSCellStateValue.Off;
            }

            // Each branch also clears the delete-subfield box, which belongs to the remove task.
            if (102 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.On;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }
            else if (101 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.On;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.Off;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }
            else if (103 == iSpecial)
            {
                this.ckEditSubfieldsNewSubfieldOnly.State = NSCellStateValue.Off;
                this.ckEditSubfieldsAddSubfieldIfNotPresent.State = NSCellStateValue.Off;
                this.ckEditSubfieldMoveSubfieldData.State = NSCellStateValue.On;
                this.ckEditSubfieldsDeleteSubfield.State = NSCellStateValue.Off;
            }

            if (brun == true)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                CmdEditSubfieldsReplaceText_Activated(this, new System.EventArgs());
                this.Close();
            }
            else
            {
                // Remove is disabled so the form can only write back a replace task.
                this.IsTask = true;
                this.cmdEditSubfieldsRemoveText.Enabled = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_subfields));
                RemoveTabs(Convert.ToInt32(tabpages.edit_subfields));
                this.Window.Title = "Task Edit: Edit Subfields Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Loads an INDICATOR task into the four indicator boxes in the order the handler writes
        /// them. It then runs hidden or opens for editing.
        /// </summary>
        internal void PopulateIndicator(string sField, string Ind1, string sFind, string Ind2, bool brun)
        {
            this.SuppressMessages = true;

            this.txtEditIndicatorsField.StringValue = sField;
            this.txtEditIndicatorsIndicator.StringValue = Ind1;
            this.txtEditIndicatorsFieldData.StringValue = sFind;
            this.txtEditIndicatorsReplaceIndicators.StringValue = Ind2;

            if (brun == true)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_indicators));
                CmdEditIndicatorsProcess_Activated(this, new System.EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.edit_indicators));
                RemoveTabs(Convert.ToInt32(tabpages.edit_indicators));
                this.Window.Title = "Task Edit: Edit Indicators Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }
        /// <summary>
        /// Loads a SWAP task. Opt1, Opt3, Opt4 and ck_m_expression tick their boxes when non-zero,
        /// and bMatchAll true ticks match-all. The swap handler writes swapall 0 for a ticked
        /// match-all, so swapall 0 corresponds to bMatchAll true.
        /// </summary>
        internal void PopulateSwapField(string sOField, string sOInd, string sOSubfield, string sOFind, string sMField, string sMInd,
            string sMSubfield, string sMFind, int Opt1, int Opt2, int Opt3, int Opt4, int ck_m_expression, bool brun, bool bMatchAll = false)
        {
            this.SuppressMessages = true;
            this.txtSwapFieldsOrigField.StringValue = sOField;
            this.txtSwapFieldsOrigIndicators.StringValue = sOInd;
            this.txtSwapFieldsOrigSubfields.StringValue = sOSubfield;
            this.txtSwapFieldOrigFind.StringValue = sOFind;


            if (bMatchAll == false)
            {
                this.ckSwapMatchAll.State = NSCellStateValue.Off;
            }
            else if (bMatchAll == true)
            {
                this.ckSwapMatchAll.State = NSCellStateValue.On;
            }



            // The modified-side boxes are filled as given; an empty sMInd stays empty, with no
            // "**" default applied.
            this.txtSwapFieldsModField.StringValue = sMField;
            this.txtSwapFieldsModIndicators.StringValue = sMInd;
            this.txtSwapFieldsModSubfields.StringValue = sMSubfield;
            this.txtSwapFieldsModFind.StringValue = sMFind;
            if (Opt1 == 0)
            {
                this.ckSwapFieldsCopySource.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckSwapFieldsCopySource.State = NSCellStateValue.On;
            }
            // Opt2 values other than 1 and 2 clear both add-to boxes.
            if (Opt2 != 1 && Opt2 != 2)
            {
                this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
                this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
            }
            else if (Opt2 == 1)
            {
                this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.On;
                this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.Off;
            }
            else if (Opt2 == 2)
            {
                this.ckSwapFieldsAdd2ExistingField.State = NSCellStateValue.Off;
                this.ckSwapFieldsAdd2ECNew.State = NSCellStateValue.On;
            }
            if (Opt3 == 0)
            {
                this.ckSwapFieldsSortModField.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckSwapFieldsSortModField.State = NSCellStateValue.On;
            }
            if (Opt4 == 0)
            {
                this.ckSwapFieldsPOnePerSwap.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckSwapFieldsPOnePerSwap.State = NSCellStateValue.On;
            }
            if (ck_m_expression == 0)
            {
                this.ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.Off;
            }
            else
            {
                this.ckSwapFieldsModTreatAsRegEx.State = NSCellStateValue.On;
            }
            if (brun == true)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.swap_fields));
                CmdSwapFieldsProcess_Activated(this, new System.EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.swap_fields));
                RemoveTabs(Convert.ToInt32(tabpages.swap_fields));
                this.Window.Title = "Task Edit: Swap Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }


        /// <summary>
        /// Loads a COPY task. A '$' in sDest splits it: the text before the first '$' becomes the
        /// destination, and the text after it goes to the field-data box, which is then shown.
        /// Example: "650$a" gives destination 650 and field data a.
        /// </summary>
        internal void PopulateCopy(string sField, string sDest, string ck_delete, string sFind,string reg_match="", 
            string ck_regex="", string ck_movestring="", bool brun = false)
        {

            string[] sCopyValue;
            this.SuppressMessages = true;

            this.txtCopySource.StringValue = sField;


            if (sDest.IndexOf("$") > -1)
            {
                sCopyValue = sDest.Split("$".ToCharArray());
                this.txtCopyFieldData.StringValue = sCopyValue[1];
                sDest = sCopyValue[0];
                this.lbCopyFieldFieldData.Hidden = false;
                this.txtCopyFieldData.Hidden = false;
            }

            this.txtCopyDestination.StringValue = sDest;


            // Text flags are compared without case; anything but "true" clears the box.
            if (ck_delete.ToLower() == "true")
            {
                this.ckCopyDeleteSource.State = NSCellStateValue.On;
            }
            else
            {
                this.ckCopyDeleteSource.State = NSCellStateValue.Off;
            }

            if (ck_regex.ToLower() == "true")
            {
                this.ckCopyUseRegularExpressions.State = NSCellStateValue.On;
            }
            else
            {
                this.ckCopyUseRegularExpressions.State = NSCellStateValue.Off;
            }

            // The copy handler writes the move option as "true:" and the position.
            string[] arrMove = ck_movestring.Split(':');
            // An empty ck_movestring splits into one empty piece, so move is cleared. "true" with
            // no position ticks move and leaves the position empty.
            if (arrMove[0].ToLower() == "true")
            {
                this.ckCopyMoveField.State = NSCellStateValue.On;
                this.txtCopyPreservePositionLocation.StringValue = arrMove.Length > 1 ? arrMove[1] : "";
            }
            else
            {
                this.ckCopyMoveField.State = NSCellStateValue.Off;
            }

            // An empty reg_match keeps any data taken from a "$" destination above.
            if (reg_match.Length > 0)
                this.txtCopyFieldData.StringValue = reg_match;
            // The find text is loaded as given; no pattern check runs until the handler does.
            this.txtCopyFindInField.StringValue = sFind;
            if (brun == true)
            {
                this.Window.IsVisible = false;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.copy_field));
                CmdCopyProcess_Activated(this, new System.EventArgs());
                this.Close();
            }
            else
            {
                this.IsTask = true;
                this.tbEditTools.SelectAt(Convert.ToInt32(tabpages.copy_field));
                RemoveTabs(Convert.ToInt32(tabpages.copy_field));
                this.Window.Title = "Task Edit: Copy Field Task";
                this.Window.Center();
                this.Window.IsVisible = true;
            }
        }

        /// <summary>
        /// Removes every tab except index toKeep. The Items array is taken before any removal, so
        /// the indices keep their original order as the tab view shrinks. Example: toKeep 2 removes
        /// items 0, 1, 3, 4 and 5 of six.
        /// </summary>
        private void RemoveTabs(int toKeep)
        {

            NSTabViewItem[] items = this.tbEditTools.Items;

            for (int i=0; i < items.Length; i++)
            {
                if (i != toKeep)
                    tbEditTools.Remove(items[i]);
            }
        }

        #region Outlets
        /// <summary>
        /// Outlet properties are set by the runtime when the nib loads. Each name must match its
        /// connection in the nib.
        /// </summary>
        [Outlet]
        AppKit.NSBox boxAdd { get; set; }

        [Outlet]
        AppKit.NSBox boxCopy { get; set; }

        [Outlet]
        AppKit.NSBox boxDelete { get; set; }

        [Outlet]
        AppKit.NSBox boxEditField { get; set; }

        [Outlet]
        AppKit.NSBox boxEditSubfields { get; set; }

        [Outlet]
        AppKit.NSBox boxOptions { get; set; }

        [Outlet]
        AppKit.NSButton ck_A_addifnotduplicate { get; set; }

        [Outlet]
        AppKit.NSButton ck_DeleteField_delete_invalid_chars { get; set; }

        [Outlet]
        AppKit.NSButton ck_SubfieldEdit_Delete_invalid_chars { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteAddIfNotPresent { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteInsertBefore { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteInsertLast { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteMatchCase { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteRemoveDuplicateData { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteRemoveIfDataDoesNotMatch { get; set; }

        [Outlet]
        AppKit.NSButton ckAddDeleteUseRegularExpressions { get; set; }

        [Outlet]
        AppKit.NSButton ckAddFieldIfPresent { get; set; }

        [Outlet]
        AppKit.NSButton ckbatchdelete { get; set; }

        [Outlet]
        AppKit.NSButton ckCopyDeleteSource { get; set; }

        [Outlet]
        AppKit.NSButton ckCopyMoveField { get; set; }

        [Outlet]
        AppKit.NSButton ckCopyUseRegularExpressions { get; set; }

        [Outlet]
        AppKit.NSButton ckDeleteByFieldPosition { get; set; }

        [Outlet]
        AppKit.NSButton ckDeleteDuplicateSubfields { get; set; }

        [Outlet]
        AppKit.NSButton ckEditFieldMatchCase { get; set; }

        [Outlet]
        AppKit.NSButton ckEditFieldUseRegularExpression { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldMoveSubfieldData { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldRegExRemoveSubfieldCodeFromScope { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldsAddSubfieldIfNotPresent { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldsDeleteSubfield { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldsMatchCase { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldsNewSubfieldOnly { get; set; }

        [Outlet]
        AppKit.NSButton ckEditSubfieldsUseRegularExpressions { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsAdd2ECNew { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsAdd2ExistingField { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsCopySource { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsModTreatAsRegEx { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsPOnePerSwap { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapFieldsSortModField { get; set; }

        [Outlet]
        AppKit.NSButton ckSwapMatchAll { get; set; }

        [Outlet]
        AppKit.NSButton cmdAddDelete_AddField { get; set; }

        [Outlet]
        AppKit.NSButton cmdAddDelete_Close { get; set; }

        [Outlet]
        AppKit.NSButton cmdAddDelete_DeleteField { get; set; }

        /// <summary>
        /// Text field holding the tag that the add and delete handlers read and PopulateAddDelete
        /// fills.
        /// </summary>
        [Outlet]
        AppKit.NSTextField cmdAddDeleteField { get; set; }

        /// <summary>
        /// The preview commands are menu items. AwakeFromNib wires each to a wrapper that sets
        /// gbPreview.
        /// </summary>
        [Outlet]
        AppKit.NSMenuItem cmdAddPreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyAddTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyCopyFieldTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyDeleteTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyEditFieldTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyIndicatorsTask { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdCopyPreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyProcess { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyRemoveTextTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopyReplaceTextTask { get; set; }

        [Outlet]
        AppKit.NSButton cmdCopySwapTask { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdDeletePreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditFieldClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditFieldProcess { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditIndicatorsClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditIndicatorsProcess { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdEditPreviewResults { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdEditSubfieldRemovePreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditSubfieldsClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditSubfieldsRemoveText { get; set; }

        [Outlet]
        AppKit.NSButton cmdEditSubfieldsReplaceText { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdIndicatorsPreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdOpenbatch { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdReplaceSubfieldPreviewResults { get; set; }

        [Outlet]
        AppKit.NSButton cmdSwapFieldsClose { get; set; }

        [Outlet]
        AppKit.NSButton cmdSwapFieldsProcess { get; set; }

        [Outlet]
        AppKit.NSMenuItem cmdSwapPreviewResults { get; set; }

        [Outlet]
        AppKit.NSTextField lbAddDeleteFindWhat { get; set; }

        [Outlet]
        AppKit.NSTextField lbCopyFieldFieldData { get; set; }

        [Outlet]
        AppKit.NSTextField lbCopyPreservePosition { get; set; }

        [Outlet]
        AppKit.NSTextField lbEditFieldPosition { get; set; }

        [Outlet]
        AppKit.NSTextField lbEditSubfieldSubfield { get; set; }

        /// <summary>
        /// Tab view whose indices match the tabpages values. RemoveTabs removes all tabs but one
        /// from it when a task is opened for editing.
        /// </summary>
        [Outlet]
        AppKit.NSTabView tbEditTools { get; set; }

        /// <summary>
        /// Holds the field data for add and delete, or a batch list path chosen through
        /// cmdOpenbatch.
        /// </summary>
        [Outlet]
        AppKit.NSTextField txtAddDeleteFieldData { get; set; }

        /// <summary>
        /// Holds the if-present text for adds or the keep text for deletes, depending on which
        /// checkbox showed it.
        /// </summary>
        [Outlet]
        AppKit.NSTextField txtAddDeleteIfPresent { get; set; }

        [Outlet]
        AppKit.NSTextField txtCopyDestination { get; set; }

        [Outlet]
        AppKit.NSTextField txtCopyFieldData { get; set; }

        [Outlet]
        AppKit.NSTextField txtCopyFindInField { get; set; }

        [Outlet]
        AppKit.NSTextField txtCopyPreservePositionLocation { get; set; }

        [Outlet]
        AppKit.NSTextField txtCopySource { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditFieldField { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditFieldFind { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditFieldPosition { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditFieldReplace { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditIndicatorsField { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditIndicatorsFieldData { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditIndicatorsIndicator { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditIndicatorsReplaceIndicators { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditSubfieldField { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditSubfieldFieldData { get; set; }

        [Outlet]
        AppKit.NSTextField txtEditSubfieldReplaceWith { get; set; }

        /// <summary>
        /// Holds a subfield code for data fields or a position for control fields. The replace
        /// handler strips '$' from it in place.
        /// </summary>
        [Outlet]
        AppKit.NSTextField txtEditSubfieldSubfield { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldOrigFind { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsModField { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsModFind { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsModIndicators { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsModSubfields { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsOrigField { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsOrigIndicators { get; set; }

        [Outlet]
        AppKit.NSTextField txtSwapFieldsOrigSubfields { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and then nulls it, so a second call finds them
        /// all null and skips them.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ckEditSubfieldRegExRemoveSubfieldCodeFromScope != null)
            {
                ckEditSubfieldRegExRemoveSubfieldCodeFromScope.Dispose();
                ckEditSubfieldRegExRemoveSubfieldCodeFromScope = null;
            }

            if (boxAdd != null)
            {
                boxAdd.Dispose();
                boxAdd = null;
            }

            if (boxCopy != null)
            {
                boxCopy.Dispose();
                boxCopy = null;
            }

            if (boxDelete != null)
            {
                boxDelete.Dispose();
                boxDelete = null;
            }

            if (boxEditField != null)
            {
                boxEditField.Dispose();
                boxEditField = null;
            }

            if (boxEditSubfields != null)
            {
                boxEditSubfields.Dispose();
                boxEditSubfields = null;
            }

            if (boxOptions != null)
            {
                boxOptions.Dispose();
                boxOptions = null;
            }

            if (ck_A_addifnotduplicate != null)
            {
                ck_A_addifnotduplicate.Dispose();
                ck_A_addifnotduplicate = null;
            }

            if (ck_DeleteField_delete_invalid_chars != null)
            {
                ck_DeleteField_delete_invalid_chars.Dispose();
                ck_DeleteField_delete_invalid_chars = null;
            }

            if (ck_SubfieldEdit_Delete_invalid_chars != null)
            {
                ck_SubfieldEdit_Delete_invalid_chars.Dispose();
                ck_SubfieldEdit_Delete_invalid_chars = null;
            }

            if (ckAddDeleteAddIfNotPresent != null)
            {
                ckAddDeleteAddIfNotPresent.Dispose();
                ckAddDeleteAddIfNotPresent = null;
            }

            if (ckAddDeleteInsertBefore != null)
            {
                ckAddDeleteInsertBefore.Dispose();
                ckAddDeleteInsertBefore = null;
            }

            if (ckAddDeleteInsertLast != null)
            {
                ckAddDeleteInsertLast.Dispose();
                ckAddDeleteInsertLast = null;
            }

            if (ckAddDeleteMatchCase != null)
            {
                ckAddDeleteMatchCase.Dispose();
                ckAddDeleteMatchCase = null;
            }

            if (ckAddDeleteRemoveDuplicateData != null)
            {
                ckAddDeleteRemoveDuplicateData.Dispose();
                ckAddDeleteRemoveDuplicateData = null;
            }

            if (ckAddDeleteRemoveIfDataDoesNotMatch != null)
            {
                ckAddDeleteRemoveIfDataDoesNotMatch.Dispose();
                ckAddDeleteRemoveIfDataDoesNotMatch = null;
            }

            if (ckAddDeleteUseRegularExpressions != null)
            {
                ckAddDeleteUseRegularExpressions.Dispose();
                ckAddDeleteUseRegularExpressions = null;
            }

            if (ckAddFieldIfPresent != null)
            {
                ckAddFieldIfPresent.Dispose();
                ckAddFieldIfPresent = null;
            }

            if (ckbatchdelete != null)
            {
                ckbatchdelete.Dispose();
                ckbatchdelete = null;
            }

            if (ckCopyDeleteSource != null)
            {
                ckCopyDeleteSource.Dispose();
                ckCopyDeleteSource = null;
            }

            if (ckCopyMoveField != null)
            {
                ckCopyMoveField.Dispose();
                ckCopyMoveField = null;
            }

            if (ckCopyUseRegularExpressions != null)
            {
                ckCopyUseRegularExpressions.Dispose();
                ckCopyUseRegularExpressions = null;
            }

            if (ckDeleteByFieldPosition != null)
            {
                ckDeleteByFieldPosition.Dispose();
                ckDeleteByFieldPosition = null;
            }

            if (ckDeleteDuplicateSubfields != null)
            {
                ckDeleteDuplicateSubfields.Dispose();
                ckDeleteDuplicateSubfields = null;
            }

            if (ckEditFieldMatchCase != null)
            {
                ckEditFieldMatchCase.Dispose();
                ckEditFieldMatchCase = null;
            }

            if (ckEditFieldUseRegularExpression != null)
            {
                ckEditFieldUseRegularExpression.Dispose();
                ckEditFieldUseRegularExpression = null;
            }

            if (ckEditSubfieldMoveSubfieldData != null)
            {
                ckEditSubfieldMoveSubfieldData.Dispose();
                ckEditSubfieldMoveSubfieldData = null;
            }

            if (ckEditSubfieldsAddSubfieldIfNotPresent != null)
            {
                ckEditSubfieldsAddSubfieldIfNotPresent.Dispose();
                ckEditSubfieldsAddSubfieldIfNotPresent = null;
            }

            if (ckEditSubfieldsDeleteSubfield != null)
            {
                ckEditSubfieldsDeleteSubfield.Dispose();
                ckEditSubfieldsDeleteSubfield = null;
            }

            if (ckEditSubfieldsMatchCase != null)
            {
                ckEditSubfieldsMatchCase.Dispose();
                ckEditSubfieldsMatchCase = null;
            }

            if (ckEditSubfieldsNewSubfieldOnly != null)
            {
                ckEditSubfieldsNewSubfieldOnly.Dispose();
                ckEditSubfieldsNewSubfieldOnly = null;
            }

            if (ckEditSubfieldsUseRegularExpressions != null)
            {
                ckEditSubfieldsUseRegularExpressions.Dispose();
                ckEditSubfieldsUseRegularExpressions = null;
            }

            if (ckSwapFieldsAdd2ECNew != null)
            {
                ckSwapFieldsAdd2ECNew.Dispose();
                ckSwapFieldsAdd2ECNew = null;
            }

            if (ckSwapFieldsAdd2ExistingField != null)
            {
                ckSwapFieldsAdd2ExistingField.Dispose();
                ckSwapFieldsAdd2ExistingField = null;
            }

            if (ckSwapFieldsCopySource != null)
            {
                ckSwapFieldsCopySource.Dispose();
                ckSwapFieldsCopySource = null;
            }

            if (ckSwapFieldsModTreatAsRegEx != null)
            {
                ckSwapFieldsModTreatAsRegEx.Dispose();
                ckSwapFieldsModTreatAsRegEx = null;
            }

            if (ckSwapFieldsPOnePerSwap != null)
            {
                ckSwapFieldsPOnePerSwap.Dispose();
                ckSwapFieldsPOnePerSwap = null;
            }

            if (ckSwapFieldsSortModField != null)
            {
                ckSwapFieldsSortModField.Dispose();
                ckSwapFieldsSortModField = null;
            }

            if (ckSwapMatchAll != null)
            {
                ckSwapMatchAll.Dispose();
                ckSwapMatchAll = null;
            }

            if (cmdAddDelete_AddField != null)
            {
                cmdAddDelete_AddField.Dispose();
                cmdAddDelete_AddField = null;
            }

            if (cmdAddDelete_Close != null)
            {
                cmdAddDelete_Close.Dispose();
                cmdAddDelete_Close = null;
            }

            if (cmdAddDelete_DeleteField != null)
            {
                cmdAddDelete_DeleteField.Dispose();
                cmdAddDelete_DeleteField = null;
            }

            if (cmdAddDeleteField != null)
            {
                cmdAddDeleteField.Dispose();
                cmdAddDeleteField = null;
            }

            if (cmdAddPreviewResults != null)
            {
                cmdAddPreviewResults.Dispose();
                cmdAddPreviewResults = null;
            }

            if (cmdCopyAddTask != null)
            {
                cmdCopyAddTask.Dispose();
                cmdCopyAddTask = null;
            }

            if (cmdCopyClose != null)
            {
                cmdCopyClose.Dispose();
                cmdCopyClose = null;
            }

            if (cmdCopyCopyFieldTask != null)
            {
                cmdCopyCopyFieldTask.Dispose();
                cmdCopyCopyFieldTask = null;
            }

            if (cmdCopyDeleteTask != null)
            {
                cmdCopyDeleteTask.Dispose();
                cmdCopyDeleteTask = null;
            }

            if (cmdCopyEditFieldTask != null)
            {
                cmdCopyEditFieldTask.Dispose();
                cmdCopyEditFieldTask = null;
            }

            if (cmdCopyIndicatorsTask != null)
            {
                cmdCopyIndicatorsTask.Dispose();
                cmdCopyIndicatorsTask = null;
            }

            if (cmdCopyPreviewResults != null)
            {
                cmdCopyPreviewResults.Dispose();
                cmdCopyPreviewResults = null;
            }

            if (cmdCopyProcess != null)
            {
                cmdCopyProcess.Dispose();
                cmdCopyProcess = null;
            }

            if (cmdCopyRemoveTextTask != null)
            {
                cmdCopyRemoveTextTask.Dispose();
                cmdCopyRemoveTextTask = null;
            }

            if (cmdCopyReplaceTextTask != null)
            {
                cmdCopyReplaceTextTask.Dispose();
                cmdCopyReplaceTextTask = null;
            }

            if (cmdCopySwapTask != null)
            {
                cmdCopySwapTask.Dispose();
                cmdCopySwapTask = null;
            }

            if (cmdDeletePreviewResults != null)
            {
                cmdDeletePreviewResults.Dispose();
                cmdDeletePreviewResults = null;
            }

            if (cmdEditFieldClose != null)
            {
                cmdEditFieldClose.Dispose();
                cmdEditFieldClose = null;
            }

            if (cmdEditFieldProcess != null)
            {
                cmdEditFieldProcess.Dispose();
                cmdEditFieldProcess = null;
            }

            if (cmdEditIndicatorsClose != null)
            {
                cmdEditIndicatorsClose.Dispose();
                cmdEditIndicatorsClose = null;
            }

            if (cmdEditIndicatorsProcess != null)
            {
                cmdEditIndicatorsProcess.Dispose();
                cmdEditIndicatorsProcess = null;
            }

            if (cmdEditPreviewResults != null)
            {
                cmdEditPreviewResults.Dispose();
                cmdEditPreviewResults = null;
            }

            if (cmdEditSubfieldRemovePreviewResults != null)
            {
                cmdEditSubfieldRemovePreviewResults.Dispose();
                cmdEditSubfieldRemovePreviewResults = null;
            }

            if (cmdEditSubfieldsClose != null)
            {
                cmdEditSubfieldsClose.Dispose();
                cmdEditSubfieldsClose = null;
            }

            if (cmdEditSubfieldsRemoveText != null)
            {
                cmdEditSubfieldsRemoveText.Dispose();
                cmdEditSubfieldsRemoveText = null;
            }

            if (cmdEditSubfieldsReplaceText != null)
            {
                cmdEditSubfieldsReplaceText.Dispose();
                cmdEditSubfieldsReplaceText = null;
            }

            if (cmdIndicatorsPreviewResults != null)
            {
                cmdIndicatorsPreviewResults.Dispose();
                cmdIndicatorsPreviewResults = null;
            }

            if (cmdOpenbatch != null)
            {
                cmdOpenbatch.Dispose();
                cmdOpenbatch = null;
            }

            if (cmdReplaceSubfieldPreviewResults != null)
            {
                cmdReplaceSubfieldPreviewResults.Dispose();
                cmdReplaceSubfieldPreviewResults = null;
            }

            if (cmdSwapFieldsClose != null)
            {
                cmdSwapFieldsClose.Dispose();
                cmdSwapFieldsClose = null;
            }

            if (cmdSwapFieldsProcess != null)
            {
                cmdSwapFieldsProcess.Dispose();
                cmdSwapFieldsProcess = null;
            }

            if (cmdSwapPreviewResults != null)
            {
                cmdSwapPreviewResults.Dispose();
                cmdSwapPreviewResults = null;
            }

            if (lbAddDeleteFindWhat != null)
            {
                lbAddDeleteFindWhat.Dispose();
                lbAddDeleteFindWhat = null;
            }

            if (lbCopyFieldFieldData != null)
            {
                lbCopyFieldFieldData.Dispose();
                lbCopyFieldFieldData = null;
            }

            if (lbCopyPreservePosition != null)
            {
                lbCopyPreservePosition.Dispose();
                lbCopyPreservePosition = null;
            }

            if (lbEditFieldPosition != null)
            {
                lbEditFieldPosition.Dispose();
                lbEditFieldPosition = null;
            }

            if (lbEditSubfieldSubfield != null)
            {
                lbEditSubfieldSubfield.Dispose();
                lbEditSubfieldSubfield = null;
            }

            if (tbEditTools != null)
            {
                tbEditTools.Dispose();
                tbEditTools = null;
            }

            if (txtAddDeleteFieldData != null)
            {
                txtAddDeleteFieldData.Dispose();
                txtAddDeleteFieldData = null;
            }

            if (txtAddDeleteIfPresent != null)
            {
                txtAddDeleteIfPresent.Dispose();
                txtAddDeleteIfPresent = null;
            }

            if (txtCopyDestination != null)
            {
                txtCopyDestination.Dispose();
                txtCopyDestination = null;
            }

            if (txtCopyFieldData != null)
            {
                txtCopyFieldData.Dispose();
                txtCopyFieldData = null;
            }

            if (txtCopyFindInField != null)
            {
                txtCopyFindInField.Dispose();
                txtCopyFindInField = null;
            }

            if (txtCopyPreservePositionLocation != null)
            {
                txtCopyPreservePositionLocation.Dispose();
                txtCopyPreservePositionLocation = null;
            }

            if (txtCopySource != null)
            {
                txtCopySource.Dispose();
                txtCopySource = null;
            }

            if (txtEditFieldField != null)
            {
                txtEditFieldField.Dispose();
                txtEditFieldField = null;
            }

            if (txtEditFieldFind != null)
            {
                txtEditFieldFind.Dispose();
                txtEditFieldFind = null;
            }

            if (txtEditFieldPosition != null)
            {
                txtEditFieldPosition.Dispose();
                txtEditFieldPosition = null;
            }

            if (txtEditFieldReplace != null)
            {
                txtEditFieldReplace.Dispose();
                txtEditFieldReplace = null;
            }

            if (txtEditIndicatorsField != null)
            {
                txtEditIndicatorsField.Dispose();
                txtEditIndicatorsField = null;
            }

            if (txtEditIndicatorsFieldData != null)
            {
                txtEditIndicatorsFieldData.Dispose();
                txtEditIndicatorsFieldData = null;
            }

            if (txtEditIndicatorsIndicator != null)
            {
                txtEditIndicatorsIndicator.Dispose();
                txtEditIndicatorsIndicator = null;
            }

            if (txtEditIndicatorsReplaceIndicators != null)
            {
                txtEditIndicatorsReplaceIndicators.Dispose();
                txtEditIndicatorsReplaceIndicators = null;
            }

            if (txtEditSubfieldField != null)
            {
                txtEditSubfieldField.Dispose();
                txtEditSubfieldField = null;
            }

            if (txtEditSubfieldFieldData != null)
            {
                txtEditSubfieldFieldData.Dispose();
                txtEditSubfieldFieldData = null;
            }

            if (txtEditSubfieldReplaceWith != null)
            {
                txtEditSubfieldReplaceWith.Dispose();
                txtEditSubfieldReplaceWith = null;
            }

            if (txtEditSubfieldSubfield != null)
            {
                txtEditSubfieldSubfield.Dispose();
                txtEditSubfieldSubfield = null;
            }

            if (txtSwapFieldOrigFind != null)
            {
                txtSwapFieldOrigFind.Dispose();
                txtSwapFieldOrigFind = null;
            }

            if (txtSwapFieldsModField != null)
            {
                txtSwapFieldsModField.Dispose();
                txtSwapFieldsModField = null;
            }

            if (txtSwapFieldsModFind != null)
            {
                txtSwapFieldsModFind.Dispose();
                txtSwapFieldsModFind = null;
            }

            if (txtSwapFieldsModIndicators != null)
            {
                txtSwapFieldsModIndicators.Dispose();
                txtSwapFieldsModIndicators = null;
            }

            if (txtSwapFieldsModSubfields != null)
            {
                txtSwapFieldsModSubfields.Dispose();
                txtSwapFieldsModSubfields = null;
            }

            if (txtSwapFieldsOrigField != null)
            {
                txtSwapFieldsOrigField.Dispose();
                txtSwapFieldsOrigField = null;
            }

            if (txtSwapFieldsOrigIndicators != null)
            {
                txtSwapFieldsOrigIndicators.Dispose();
                txtSwapFieldsOrigIndicators = null;
            }

            if (txtSwapFieldsOrigSubfields != null)
            {
                txtSwapFieldsOrigSubfields.Dispose();
                txtSwapFieldsOrigSubfields = null;
            }
        }
        #endregion
    }
}
