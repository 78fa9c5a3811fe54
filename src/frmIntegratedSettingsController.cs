/*
 * A window controller that loads its window from the frmIntegratedSettings nib and adds no
 * behavior.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmIntegratedSettingsController")]
    public class frmIntegratedSettingsController : NSWindowController
    {

        public frmIntegratedSettingsController() : base("frmIntegratedSettings")
        {
        }
    }
}
