/*
 * The task is kept as a list of tab-separated lines in lLines; every button edits that list, and
 * Fill redraws it. Nothing reaches disk until Save, which rewrites TaskFile in full. AwakeFromNib
 * loads the file and fills the function picker from arrFunctions' titles in order, so picker index
 * i is row i of arrFunctions. Editor functions run a hidden editor's menu handler, REPLACE opens
 * find/replace, and the remaining codes open a batch-edit tab, each marked as a task and given the
 * target index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Edits the lines of one task file. Add opens the window of the function picked in
    /// cmbFunctions in task mode, Edit the window of the selected line loaded with its columns;
    /// either hands its line back through SetTask. Lines copied to the task clipboard are added
    /// with cmdPaste.
    /// </summary>
    [Register("frmTaskEditorController")]
    public class frmTaskEditorController : NSWindowController
    {
        [Outlet]
        NSTableView tblTaskLines { get; set; }

        [Outlet]
        NSPopUpButton cmbFunctions { get; set; }

        [Outlet]
        NSButton cmdAdd { get; set; }

        [Outlet]
        NSButton cmdEdit { get; set; }

        [Outlet]
        NSButton cmdPaste { get; set; }

        [Outlet]
        NSButton cmdDelete { get; set; }

        [Outlet]
        NSButton cmdSave { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        /// <summary>
        /// One entry per task line; after Fill, table row i shows lLines[i], which Edit and Delete
        /// rely on.
        /// </summary>
        private List<string> lLines = new List<string>();
        private TableController oTable;

        // The functions Add offers: title, then the first column of the lines its window writes.
        private static readonly string[,] arrFunctions = {
            { "Add/Delete Field", "ADD" }, { "Copy Field", "COPY" }, { "Edit Field Data", "EDITFIELD" }, { "Edit Indicators", "INDICATOR" },
            { "Edit Subfield Data", "SUBFIELD_EDIT" }, { "Swap Field Data", "SWAP" }, { "Replace All", "REPLACE" },
            { "Upper Case", "UPPERCASE" }, { "Lower Case", "LOWERCASE" }, { "Title Case", "TITLECASE" }, { "Initial Case", "INITIALCASE" },
            { "Capitalize Initial Characters", "INITIALCHARACTERCASE" }, { "Replace HTML Entities", "REPLACEHTMLENTITIES" },
            { "Clean ISBD Punctuation", "CLEANISBDCHARACTERS" }, { "Clean Smart Characters", "CLEANSMARTCHARACTERS" },
            { "Remove Blank Lines", "REMOVEBLANKLINES" }, { "Degrees to Decimal Degrees", "CONVERTTODECIMAL" } };

        // The editor's menu handlers that write the lines of the editor functions.
        private static readonly Dictionary<string, Action<frmMarcEditorController>> dictEditorItems = new Dictionary<string, Action<frmMarcEditorController>> {
            { "UPPERCASE", o => o.MnuEditChangeCasetoUpper_Activated(o, EventArgs.Empty) },
            { "LOWERCASE", o => o.MnuEditChangeCasetoLower_Activated(o, EventArgs.Empty) },
            { "TITLECASE", o => o.MnuEditChangeCaseTitle_Activated(o, EventArgs.Empty) },
            { "INITIALCASE", o => o.MnuEditChangeCaseInitial_Activated(o, EventArgs.Empty) },
            { "INITIALCHARACTERCASE", o => o.MnuEditChangeCaseCapitalizeInitial_Activated(o, EventArgs.Empty) },
            { "REPLACEHTMLENTITIES", o => o.MnuEditShortCutsReplaceHTMLEntities_Activated(o, EventArgs.Empty) },
            { "CLEANISBDCHARACTERS", o => o.MnuEditShortcutCleanISBD_Activated(o, EventArgs.Empty) },
            { "CLEANSMARTCHARACTERS", o => o.MnuEditShortCutsClearSmartCharacters_Activated(o, EventArgs.Empty) },
            { "REMOVEBLANKLINES", o => o.MnuToolsRemoveBlankLines_Activated(o, EventArgs.Empty) },
            { "CONVERTTODECIMAL", o => o.MnuEditEditShortCutsMathToDecimalDegrees_Activated(o, EventArgs.Empty) } };

        /// <summary>
        /// Must be set before the window loads: AwakeFromNib reads it and puts it in the title, and
        /// Save writes back to it.
        /// </summary>
        public string TaskFile { get; set; }

        public frmTaskEditorController() : base("frmTaskEditor")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // Blank or whitespace-only lines are dropped, so they are gone from the file after the
            // next Save.
            if (File.Exists(TaskFile))
                lLines.AddRange(Array.FindAll(File.ReadAllLines(TaskFile, Encoding.UTF8), s => s.Trim().Length > 0));
            Window.Title = "Task Editor: " + Path.GetFileName(TaskFile);
            oTable = new TableController(tblTaskLines);
            string[] arrTitles = new string[arrFunctions.GetLength(0)];
            for (int i = 0; i < arrTitles.Length; i++)
                arrTitles[i] = arrFunctions[i, 0];
            cmbFunctions.AddItems(arrTitles);
            // Passes only the function code with index -1, which OpenLine opens as an empty window
            // for a new line.
            cmdAdd.Activated += (s, e) =>
            {
                if (cmbFunctions.IndexOfSelectedItem >= 0)
                    OpenLine(new string[] { arrFunctions[(int)cmbFunctions.IndexOfSelectedItem, 1] }, -1);
            };
            // Passes the selected line split on tabs, together with its row, so the result
            // replaces that line.
            cmdEdit.Activated += (s, e) =>
            {
                if (tblTaskLines.SelectedRow >= 0)
                    OpenLine(lLines[(int)tblTaskLines.SelectedRow].Split('\t'), (int)tblTaskLines.SelectedRow);
            };
            // Appends the clipboard's lines and then empties the clipboard, so each copied set is
            // pasted once.
            cmdPaste.Activated += (s, e) =>
            {
                lLines.AddRange(clsGlobal._TaskClipboard.TaskLines);
                clsGlobal._TaskClipboard.TaskLines.Clear();
                Fill();
            };
            // With no row selected, only redraws the table.
            cmdDelete.Activated += (s, e) =>
            {
                if (tblTaskLines.SelectedRow >= 0)
                    lLines.RemoveAt((int)tblTaskLines.SelectedRow);
                Fill();
            };
            // Overwrites the file with the current lines as UTF-8 without a byte-order mark;
            // closing without Save discards the changes.
            cmdSave.Activated += (s, e) => File.WriteAllLines(TaskFile, lLines, new UTF8Encoding(false));
            cmdClose.Activated += (s, e) => Close();
            Fill();
        }

        /// <summary>
        /// Puts sTask at line lType (a new line when lType is not a line of the task); an empty
        /// sTask (a cancelled edit) changes nothing.
        /// </summary>
        public void SetTask(string sTask, int lType)
        {
            if (string.IsNullOrEmpty(sTask))
                return;
            // With 3 lines, index 1 replaces the second line, while 3 or -1 (from Add) appends a
            // fourth.
            if (lType >= 0 && lType < lLines.Count)
                lLines[lType] = sTask;
            else
                lLines.Add(sTask);
            Fill();
        }

        /// <summary>
        /// Opens the window that writes lines like t in task mode, its line going to iIndex (-1: a
        /// new line). A line of only its name opens the window empty; a longer one is loaded into
        /// it, its columns in the order the window writes them and the task broker reads them.
        /// </summary>
        private void OpenLine(string[] t, int iIndex)
        {
            // Trimmed and upper-cased for matching; the raw t[0] is still what PopulateAddDelete
            // receives.
            string sName = t[0].Trim().ToUpper();
            if (dictEditorItems.ContainsKey(sName))
            {
                // a hidden editor of its own, so the user's editor and its text are left alone
                dictEditorItems[sName](new frmMarcEditorController() { bTask = true, pTEditor = this, pTaskIndex = iIndex });
                return;
            }
            if (sName == "REPLACE")
            {
                frmFindReplaceController oReplace = new frmFindReplaceController(1) { TaskEditor_Window = this, TaskIndex = iIndex, IsTask = true };
                oReplace.Window.Center();
                if (t.Length == 1)
                    oReplace.ShowWindow(this);
                else
                    oReplace.PopulateReplaceTask(Col(t, 1), Col(t, 2), Int(Col(t, 3)), Col(t, 4), Int(Col(t, 5)));
                return;
            }
            // DELETE and SUBFIELD_REMOVE are not offered by the picker, so they arrive only from
            // existing lines through Edit; any unknown code opens nothing.
            frmMarcEditorBatchEditsController.tabpages lTab;
            switch (sName)
            {
                case "ADD":
                case "DELETE": lTab = frmMarcEditorBatchEditsController.tabpages.add_delete; break;
                case "COPY": lTab = frmMarcEditorBatchEditsController.tabpages.copy_field; break;
                case "EDITFIELD": lTab = frmMarcEditorBatchEditsController.tabpages.edit_field; break;
                case "INDICATOR": lTab = frmMarcEditorBatchEditsController.tabpages.edit_indicators; break;
                case "SUBFIELD_EDIT":
                case "SUBFIELD_REMOVE": lTab = frmMarcEditorBatchEditsController.tabpages.edit_subfields; break;
                case "SWAP": lTab = frmMarcEditorBatchEditsController.tabpages.swap_fields; break;
                default: return;
            }
            frmMarcEditorBatchEditsController oBatch = new frmMarcEditorBatchEditsController(lTab) { TaskEditor_Window = this, TaskIndex = iIndex, IsTask = true };
            oBatch.Window.Center();
            // A code-only line, as Add produces, shows the tab empty.
            if (t.Length == 1)
            {
                oBatch.ShowWindow(this);
                return;
            }
            // SUBFIELD_EDIT and SUBFIELD_REMOVE keep "special|compare" in their last column
            string[] arrSpecial = (Col(t, sName == "SUBFIELD_EDIT" ? 5 : 4) + "|").Split('|');
            switch (sName)
            {
                case "ADD":
                case "DELETE":
                    // The code as written (ADD or DELETE) goes in as the fourth argument.
                    oBatch.PopulateAddDelete(Col(t, 1), Col(t, 2), Int(Col(t, 3)), t[0], Col(t, 4), Col(t, 5), Col(t, 6), Col(t, 7), Col(t, 8));
                    break;
                case "COPY":
                    oBatch.PopulateCopy(Col(t, 1), Col(t, 2), Col(t, 3), Col(t, 4), Col(t, 5), Col(t, 6), Col(t, 7));
                    break;
                case "EDITFIELD":
                    // Column 3 is the integer and is passed after columns 4 and 5.
                    oBatch.PopulateEditField(Col(t, 1), Col(t, 2), Col(t, 4), Col(t, 5), Int(Col(t, 3)), false);
                    break;
                case "INDICATOR":
                    oBatch.PopulateIndicator(Col(t, 1), Col(t, 2), Col(t, 3), Col(t, 4), false);
                    break;
                case "SUBFIELD_EDIT":
                    oBatch.PopulateSubfieldReplace(Col(t, 1), Col(t, 2), Col(t, 3), Col(t, 4), Int(arrSpecial[0]), Int(arrSpecial[1]), false);
                    break;
                case "SUBFIELD_REMOVE":
                    oBatch.PopulateSubfieldRemove(Col(t, 1), Col(t, 2), Col(t, 3), Int(arrSpecial[0]), Int(arrSpecial[1]), false);
                    break;
                case "SWAP":
                    // Reads columns 1 to 14, with column 11 passed before 8 to 10; the last flag
                    // is true only when column 14 is exactly "0".
                    oBatch.PopulateSwapField(Col(t, 1), Col(t, 2), Col(t, 3), Col(t, 4), Col(t, 5), Col(t, 6), Col(t, 7), Col(t, 11), Int(Col(t, 8)), Int(Col(t, 9)),
                        Int(Col(t, 10)), Int(Col(t, 12)), Int(Col(t, 13)), false, Col(t, 14) == "0");
                    break;
            }
        }

        private static string Col(string[] t, int i)
        {
            // Missing trailing columns read as empty, so a line shorter than its window expects
            // still loads.
            return i < t.Length ? t[i] : "";
        }

        private static int Int(string s)
        {
            int i;
            // TryParse leaves 0 in its out value on failure, so empty or non-numeric text gives 0.
            int.TryParse(s, out i);
            return i;
        }

        private void Fill()
        {
            // oTable is null until AwakeFromNib, which calls Fill itself, so earlier calls only
            // change lLines.
            if (oTable == null)
                return;
            oTable.ClearItems();
            foreach (string s in lLines)
                oTable.Add(new TObject(s.Replace("\t", " | "), null, null, null, null, null, null, null, null, null));
        }
    }
}
