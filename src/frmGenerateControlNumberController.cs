/*
 * A window controller that loads the frmGenerateControlNumber nib and holds an editor window
 * reference set by its caller.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmGenerateControlNumberController")]
    public class frmGenerateControlNumberController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmGenerateControlNumberController() : base("frmGenerateControlNumber")
        {
        }
    }
}
