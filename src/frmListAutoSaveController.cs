/*
 * Lists autosaved files for recovery. LoadList rebuilds the table and lFiles together from the
 * autosave directory, and AwakeFromNib calls it, so Editor_Window must be set before the window
 * loads. Open copies the chosen file to a new temporary file, hands the copy to the editor,
 * deletes the autosaved file and closes this window. Delete removes the file and rebuilds the
 * list. Both go through SelectedFile, which shows a message and returns null when no valid row is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Lists the autosaved files of editor windows; one can be recovered into the editor (as an
    /// unsaved document) or deleted.
    /// </summary>
    [Register("frmListAutoSaveController")]
    public class frmListAutoSaveController : NSWindowController
    {
        [Outlet]
        NSTableView tblAutoSave { get; set; }

        [Outlet]
        NSButton cmdOpen { get; set; }

        [Outlet]
        NSButton cmdDelete { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        public frmMarcEditorController Editor_Window { get; set; }

        private TableController objTable;
        /// <summary>
        /// Holds paths in the same order as the table rows, so a selected row index is also an
        /// index into this list.
        /// </summary>
        private List<string> lFiles = new List<string>();

        public frmListAutoSaveController() : base("frmListAutoSave")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            objTable = new TableController(tblAutoSave);
            cmdOpen.Activated += CmdOpen_Activated;
            cmdDelete.Activated += CmdDelete_Activated;
            cmdClose.Activated += CmdClose_Activated;
            LoadList();
        }

        private void LoadList()
        {
            helpers oHelper = new helpers();
            objTable.ClearItems();
            lFiles.Clear();
            if (Directory.Exists(oHelper.AutoSavePath()))
            {
                foreach (string sFile in Directory.GetFiles(oHelper.AutoSavePath()))
                {
                    // Leaves out hidden files and the autosave file of the editor that opened this
                    // window.
                    if (Path.GetFileName(sFile).StartsWith(".") || sFile == Editor_Window.pAutoSaveFile)
                    {
                        continue;
                    }
                    FileInfo objInfo = new FileInfo(sFile);
                    lFiles.Add(sFile);
                    // The columns are last write time, size in bytes and file name.
                    objTable.Add(new TObject(objInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss"), objInfo.Length.ToString(), objInfo.Name, "", "", "", "", "", "", ""));
                }
            }
            if (lFiles.Count == 0)
            {
                // Runs on every reload, so deleting or recovering the last file also calls
                // HideAutoSave.
                Editor_Window.HideAutoSave();
            }
        }

        private string SelectedFile()
        {
            int lRow = (int)tblAutoSave.SelectedRow;
            // Guards against no selection (-1) and against a row beyond the list.
            if (lRow < 0 || lRow >= lFiles.Count)
            {
                new helpers().MessageBox(this, "Please select an autosaved file.", "Autosave");
                return null;
            }
            return lFiles[lRow];
        }

        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            string sFile = SelectedFile();
            if (sFile == null)
            {
                return;
            }
            // The file is copied and loaded before it is deleted, so if the copy or the load
            // throws, the autosaved file stays in place.
            string sTemp = new helpers().GenerateTempFile();
            File.Copy(sFile, sTemp, true);
            Editor_Window.LoadFile(sTemp, true, true, true);
            File.Delete(sFile);
            // Reloading before closing lets HideAutoSave run when this was the last file.
            LoadList();
            Window.Close();
        }

        private void CmdDelete_Activated(object sender, EventArgs e)
        {
            string sFile = SelectedFile();
            if (sFile == null)
            {
                return;
            }
            File.Delete(sFile);
            LoadList();
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            Window.Close();
        }
    }
}
