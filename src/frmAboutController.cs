/*
 * Window controller for the About window, loaded from the frmAbout nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmAboutController")]
    public class frmAboutController : NSWindowController
    {

        public frmAboutController() : base("frmAbout")
        {
        }
    }
}
