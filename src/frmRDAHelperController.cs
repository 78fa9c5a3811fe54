/*
 * Loads its window from the frmRDAHelper nib and carries MarcEditor_Window, a settable editor
 * controller reference.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmRDAHelperController")]
    public class frmRDAHelperController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmRDAHelperController() : base("frmRDAHelper")
        {
        }
    }
}
