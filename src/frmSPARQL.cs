/*
 * NSWindow subclass registered as frmSPARQL, with the two constructors the runtime uses to build
 * it from a native handle or from a nib coder.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmSPARQL")]
    public class frmSPARQL : NSWindow
    {
        public frmSPARQL(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmSPARQL(NSCoder coder) : base(coder)
        {
        }
    }
}
