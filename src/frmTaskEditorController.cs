using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Edits the lines of one task file. The edit windows opened in task mode hand their line
    /// back through SetTask; lines copied to the task clipboard are added with cmdPaste.
    /// </summary>
    [Register("frmTaskEditorController")]
    public class frmTaskEditorController : NSWindowController
    {
        [Outlet]
        NSTableView tblTaskLines { get; set; }

        [Outlet]
        NSButton cmdPaste { get; set; }

        [Outlet]
        NSButton cmdDelete { get; set; }

        [Outlet]
        NSButton cmdSave { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        private List<string> lLines = new List<string>();
        private TableController oTable;

        public string TaskFile { get; set; }

        public frmTaskEditorController() : base("frmTaskEditor")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            if (File.Exists(TaskFile))
                lLines.AddRange(Array.FindAll(File.ReadAllLines(TaskFile, Encoding.UTF8), s => s.Trim().Length > 0));
            Window.Title = "Task Editor: " + Path.GetFileName(TaskFile);
            oTable = new TableController(tblTaskLines);
            cmdPaste.Activated += (s, e) =>
            {
                lLines.AddRange(clsGlobal._TaskClipboard.TaskLines);
                clsGlobal._TaskClipboard.TaskLines.Clear();
                Fill();
            };
            cmdDelete.Activated += (s, e) =>
            {
                if (tblTaskLines.SelectedRow >= 0)
                    lLines.RemoveAt((int)tblTaskLines.SelectedRow);
                Fill();
            };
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
            if (lType >= 0 && lType < lLines.Count)
                lLines[lType] = sTask;
            else
                lLines.Add(sTask);
            Fill();
        }

        private void Fill()
        {
            if (oTable == null)
                return;
            oTable.ClearItems();
            foreach (string s in lLines)
                oTable.Add(new TObject(s.Replace("\t", " | "), null, null, null, null, null, null, null, null, null));
        }
    }
}
