/*
 * Window controller for the delimited text window, loaded from the frmDelimitedText nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmDelimitedTextController")]
    public class frmDelimitedTextController : NSWindowController
    {

        public frmDelimitedTextController() : base("frmDelimitedText")
        {
        }
    }
}
