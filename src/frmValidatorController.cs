/*
 * Window controller for the frmValidator nib that only holds a reference to an editor window.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmValidatorController")]
    public class frmValidatorController : NSWindowController
    {
        public frmMarcEditorController MarcEditor_Window { get; set; }

        public frmValidatorController() : base("frmValidator")
        {
        }
    }
}
