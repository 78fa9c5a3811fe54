/*
 * Window class registered as frmUnimarc; its two constructors and AwakeFromNib just pass through
 * to NSWindow, and frmUnimarcController casts its window to it.
 */
using System;

using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmUnimarc")]
    public partial class frmUnimarc : NSWindow
    {
        public frmUnimarc(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmUnimarc(NSCoder coder) : base(coder) {}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
