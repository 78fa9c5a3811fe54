/*
 * An NSWindow subclass registered with the Objective-C runtime, with just the two constructors the
 * runtime uses to create it.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmMarcEditor")]
    public class frmMarcEditor : NSWindow
    {
        public frmMarcEditor(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// The runtime calls this when decoding an archived window, such as one loaded from a nib.
        /// </summary>
        [Export("initWithCoder:")]
        public frmMarcEditor(NSCoder coder) : base(coder)
        {
        }
    }
}
