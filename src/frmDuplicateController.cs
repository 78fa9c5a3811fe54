/*
 * Window controller for the duplicate window, loaded from the frmDuplicate nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmDuplicateController")]
    public class frmDuplicateController : NSWindowController
    {

        public frmDuplicateController() : base("frmDuplicate")
        {
        }
    }
}
