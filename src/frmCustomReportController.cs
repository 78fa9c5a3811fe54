/*
 * Window controller loaded from the frmCustomReport nib, holding an editor controller in pCaller.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmCustomReportController")]
    public class frmCustomReportController : NSWindowController
    {
        public frmMarcEditorController pCaller { get; set; }

        public frmCustomReportController() : base("frmCustomReport")
        {
        }
    }
}
