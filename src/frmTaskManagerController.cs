using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmTaskManagerController")]
    public class frmTaskManagerController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmTaskManagerController() : base("frmTaskManager")
        {
        }
    }
}
