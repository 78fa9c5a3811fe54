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

        public void LoadValues(string sLogPath, string sCurrentLog)
        {
            throw new NotImplementedException();
        }

        public frmLogManagerController() : base("frmLogManager")
        {
        }
    }
}
