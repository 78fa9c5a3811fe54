/*
 * Native window class registered as MainWindow, with constructors for an existing native handle
 * and for decoding from a nib.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("MainWindow")]
    public class MainWindow : NSWindow
    {
        public MainWindow(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public MainWindow(NSCoder coder) : base(coder)
        {
        }
    }
}
