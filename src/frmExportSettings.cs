/*
 * Registers a window class with the Objective-C runtime, with only the constructors used to wrap
 * an existing native window or decode one from an archive.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmExportSettings")]
    public class frmExportSettings : NSWindow
    {
        public frmExportSettings(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmExportSettings(NSCoder coder) : base(coder)
        {
        }
    }
}
