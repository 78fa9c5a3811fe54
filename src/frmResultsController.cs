/*
 * Shows a read-only block of text in a results window, which can be replaced or appended to, with
 * a Save button that stays hidden until ShowButton is called. Saving writes the shown text and,
 * when logfilehandle writes to a file, that file's contents after it.
 */
using System;
using System.IO;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmResultsController")]
    public class frmResultsController : NSWindowController
    {
        public enum LOAD_TYPE
        {
            message_type
        }

        public enum BUTTON_TYPE
        {
            save
        }

        [Outlet]
        NSTextView txtResults { get; set; }

        [Outlet]
        NSButton cmdSave { get; set; }

        [Outlet]
        NSButton cmdClose { get; set; }

        public StreamWriter logfilehandle { get; set; }

        public frmResultsController() : base("frmResults")
        {
        }

        /// <summary>
        /// Runs once the nib is loaded, so the outlets can be set up here: the text is read-only,
        /// Save starts hidden, and Close is wired to the close button.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.Title = "Results";
            txtResults.Editable = false;
            cmdSave.Hidden = true;
            cmdSave.Activated += CmdSave_Activated;
            cmdClose.Activated += (sender, e) => Close();
        }

        public void LoadResultsScreen(string sText, LOAD_TYPE lType)
        {
            txtResults.Value = sText;
        }

        public void AppendText(string sText)
        {
            // Reads and rewrites the whole Value, so each call copies all the text shown so far.
            txtResults.Value += sText;
        }

        public void ShowButton(BUTTON_TYPE lType)
        {
            cmdSave.Hidden = false;
        }

        /// <summary>
        /// A cancelled dialog (empty path) saves nothing; otherwise the output is UTF-8 without a
        /// byte-order mark.
        /// </summary>
        void CmdSave_Activated(object sender, EventArgs e)
        {
            helpers objH = new helpers();
            string sFile = objH.SaveDialog(this.Window, "Save Results", "", new string[] { "txt" });
            if (string.IsNullOrEmpty(sFile))
                return;

            StringBuilder sb = new StringBuilder(txtResults.Value);
            if (logfilehandle != null && logfilehandle.BaseStream is FileStream)
            {
                // Flushes first so the log's buffered lines are on disk before the file is read
                // back.
                logfilehandle.Flush();
                // Opens the file read-only with FileShare.ReadWrite, so it can be read while
                // logfilehandle still holds it open for writing.
                using (StreamReader reader = new StreamReader(new FileStream(((FileStream)logfilehandle.BaseStream).Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    sb.Append("\n\n" + reader.ReadToEnd());
            }
            File.WriteAllText(sFile, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
