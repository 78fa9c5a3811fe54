/*
 * Binds a Cocoa window to this managed type; beyond the native-handle and coder constructors, it
 * only runs the base nib wake-up.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmClustering")]
	public class frmClustering : NSWindow
	{
		public frmClustering(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public frmClustering(NSCoder coder) : base(coder)
		{
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
		}
	}
}
