using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMARCNextController")]
    public class frmMARCNextController : NSWindowController
    {

        public frmMARCNextController() : base("frmMARCNext")
        {
        }
    }
}
