/*
 * Window controller for the character detection window, loaded from the frmCharacterDetection nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmCharacterDetectionController")]
    public class frmCharacterDetectionController : NSWindowController
    {

        public frmCharacterDetectionController() : base("frmCharacterDetection")
        {
        }
    }
}
