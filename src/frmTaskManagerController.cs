/*
 * Keeps the task list file in the task data folder and a table in step. LoadTasks fills both
 * lTasks and the table from that file. The New button writes an empty task file, appends its line
 * to the list and reloads. Both New and Edit end in OpenEditor, which opens the task editor and
 * then asks the attached editor window, when there is one, to reload its tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Lists the saved tasks (the task data folder's _tasks.txt: name, tab, task file), makes new
    /// ones and opens one in the task editor.
    /// </summary>
    [Register("frmTaskManagerController")]
    public class frmTaskManagerController : NSWindowController
    {
        [Outlet]
        NSTableView tblTasks { get; set; }

        [Outlet]
        NSTextField txtTaskName { get; set; }

        [Outlet]
        NSButton cmdNew { get; set; }

        [Outlet]
        NSButton cmdEdit { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        private TableController oTable;
        /// <summary>
        /// lTasks[n] holds the split line behind table row n; the Edit button relies on this to
        /// turn the selected row into a task file.
        /// </summary>
        private List<string[]> lTasks = new List<string[]>();

        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmTaskManagerController() : base("frmTaskManager")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.Title = "Task Manager";
            oTable = new TableController(tblTasks);
            cmdNew.Activated += CmdNew_Activated;
            cmdEdit.Activated += (s, e) =>
            {
                if (tblTasks.SelectedRow >= 0)
                    OpenEditor(lTasks[(int)tblTasks.SelectedRow][1]);
            };
            cmdClose.Activated += (s, e) => Close();
            LoadTasks();
        }

        private string TaskList()
        {
            return new helpers().TaskDataPath(false) + "_tasks.txt";
        }

        private void LoadTasks()
        {
            lTasks.Clear();
            oTable.ClearItems();
            if (!File.Exists(TaskList()))
                return;
            foreach (string sLine in File.ReadAllLines(TaskList(), Encoding.UTF8))
            {
                string[] s = sLine.Split('\t');
                // Lines without a tab are skipped in both lists, which keeps their indexes
                // aligned.
                if (s.Length < 2)
                    continue;
                lTasks.Add(s);
                oTable.Add(new TObject(s[0], Path.GetFileName(s[1]), null, null, null, null, null, null, null, null));
            }
        }

        private void CmdNew_Activated(object sender, EventArgs e)
        {
            helpers h = new helpers();
            string sName = txtTaskName.StringValue.Trim();
            if (sName.Length == 0)
            {
                h.MessageBox(this, "Task name cannot be left blank.", "User Input Error");
                return;
            }
            Directory.CreateDirectory(h.TaskDataPath(false));
            // Characters other than letters, digits, underscore and hyphen become underscores, so
            // "My Task!" gives My_Task_.txt; the path then goes through NextAvailableFilename.
            string sFile = h.NextAvailableFilename(h.TaskDataPath(false) + Regex.Replace(sName, "[^A-Za-z0-9_-]", "_") + ".txt");
            File.WriteAllText(sFile, "");
            // Only the bare file name is recorded; OpenEditor rebuilds the full path under the
            // task data folder whether it gets a full path or a bare name.
            File.AppendAllText(TaskList(), sName + "\t" + Path.GetFileName(sFile) + "\n", new UTF8Encoding(false));
            LoadTasks();
            OpenEditor(sFile);
        }

        private void OpenEditor(string sFile)
        {
            frmTaskEditorController oEditor = new frmTaskEditorController();
            oEditor.TaskFile = new helpers().TaskDataPath(false) + Path.GetFileName(sFile);
            oEditor.Window.Center();
            oEditor.ShowWindow(this);
            if (MarcEditor_Window != null)
                MarcEditor_Window.ReloadTasks();
        }
    }
}
