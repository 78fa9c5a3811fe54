/*
 * A window controller that loads its window from the frmFileCharacterizations nib and adds no
 * behavior of its own.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmFileCharacterizationsController")]
    public class frmFileCharacterizationsController : NSWindowController
    {

        public frmFileCharacterizationsController() : base("frmFileCharacterizations")
        {
        }
    }
}
