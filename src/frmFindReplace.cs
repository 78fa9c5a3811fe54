/*
 * A window class registered with the Objective-C runtime, with just the constructors for wrapping
 * a native window or decoding one from a nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmFindReplace")]
    public class frmFindReplace : NSWindow
    {
        public frmFindReplace(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmFindReplace(NSCoder coder) : base(coder)
        {
        }
    }
}
