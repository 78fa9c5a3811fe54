/*
 * Window class that AppKit creates from a handle or an archive, with nothing added beyond the two
 * base constructors.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmXMLProfilerWizard")]
    public class frmXMLProfilerWizard : NSWindow
    {
        public frmXMLProfilerWizard(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmXMLProfilerWizard(NSCoder coder) : base(coder)
        {
        }
    }
}
