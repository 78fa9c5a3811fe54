/*
 * Window class that AppKit creates from a handle or an archive, with no behaviour beyond the two
 * base constructors.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmTransliterate")]
    public class frmTransliterate : NSWindow
    {
        public frmTransliterate(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmTransliterate(NSCoder coder) : base(coder)
        {
        }
    }
}
