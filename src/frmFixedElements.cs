using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Register exposes this class to the Objective-C runtime under this name, so the interface
	/// design file can bind its window to it.
	/// </summary>
	[Register ("frmFixedElements")]
	public class frmFixedElements : NSWindow
	{
        #region Constructors

        // Called when created from unmanaged code
        public frmFixedElements(IntPtr handle) : base(handle)
		{
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmFixedElements(NSCoder coder) : base(coder)
		{
		}

		#endregion

        /// <summary>
        /// Keep the base call, since AppKit's own setup runs there once outlets are connected.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
