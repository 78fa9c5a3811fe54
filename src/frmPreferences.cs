/*
 * Preferences window registered with the Objective-C runtime, with the handle and coder
 * constructors it needs for wrapping and nib loading, and no behaviour beyond the base class.
 */
using System;
using Foundation;
using AppKit;

using MarcEdit.Essentials;
using ObjCRuntime;

namespace Mac_MarcEdit
{
    [Register("frmPreferences")]
    public class frmPreferences : NSWindow
    {
        public frmPreferences (IntPtr handle) : base (handle)
        {
        }

        [Export("initWithCoder:")]
        public frmPreferences (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib() {
            base.AwakeFromNib();
        }
    }
}
