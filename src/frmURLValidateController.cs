/*
 * Window controller that loads the frmURLValidate nib and adds nothing else to it.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmURLValidateController")]
    public class frmURLValidateController : NSWindowController
    {

        public frmURLValidateController() : base("frmURLValidate")
        {
        }
    }
}
