/*
 * Shows a log path and the current log file in two fields, which LoadValues fills once the window
 * has loaded. When the window closes, a non-empty current_log_file is handed back to the editor
 * through ReSetHandle, so MarcEditor_Window must be set before then.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmLogManagerController")]
    public class frmLogManagerController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }
        public string current_log_file { get; set; }
        public string masked_file { get; set; }

        [Outlet]
        NSTextField txtLogPath { get; set; }

        [Outlet]
        NSTextField txtCurrentLog { get; set; }

        public void LoadValues(string sLogPath, string sCurrentLog)
        {
            txtLogPath.StringValue = sLogPath;
            txtCurrentLog.StringValue = sCurrentLog;
        }

        public frmLogManagerController() : base("frmLogManager")
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // The editor closed its session log before opening this window.
            Window.WillClose += (sender, e) =>
            {
                // A null or empty value skips the call entirely.
                if (!string.IsNullOrEmpty(current_log_file))
                    MarcEditor_Window.ReSetHandle(current_log_file);
            };
        }
    }
}
