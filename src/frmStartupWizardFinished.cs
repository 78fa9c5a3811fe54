/*
 * NSWindow subclass registered as frmStartupWizardFinished, with the constructors the runtime
 * needs to create it from a native handle or a nib coder.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmStartupWizardFinished")]
    public class frmStartupWizardFinished : NSWindow
    {
        public frmStartupWizardFinished(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmStartupWizardFinished(NSCoder coder) : base(coder)
        {
        }
    }
}
