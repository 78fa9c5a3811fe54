/*
 * Loads its window from the frmSearchOCLC nib and carries FrmG, a settable editor controller
 * reference.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSearchOCLCController")]
    public class frmSearchOCLCController : NSWindowController
    {
        public frmMarcEditorController FrmG { get; set; }

        public frmSearchOCLCController() : base("frmSearchOCLC")
        {
        }
    }
}
