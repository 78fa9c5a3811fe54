using System;

using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so interface files can
    /// create it.
    /// </summary>
    [Register("frmOCLCClassify")]
    public class frmOCLCClassify : AppKit.NSWindow
    {
        public frmOCLCClassify(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Exported so the window can be unarchived from an interface file.
        /// </summary>
        [Export("initWithCoder:")]
        public frmOCLCClassify(NSCoder coder) : base(coder)
        {
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
