/*
 * Loads its window from the frmOCLCClassify nib and carries MarcEditor_Window, a settable
 * reference to an editor controller.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmOCLCClassifyController")]
    public class frmOCLCClassifyController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmOCLCClassifyController() : base("frmOCLCClassify")
        {
        }
    }
}
