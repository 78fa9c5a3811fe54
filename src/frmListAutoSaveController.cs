using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmListAutoSaveController")]
    public class frmListAutoSaveController : NSWindowController
    {
        public frmMarcEditorController Editor_Window { get; set; }

        public frmListAutoSaveController() : base("frmListAutoSave")
        {
        }
    }
}
