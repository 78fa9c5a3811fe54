/*
 * A Cocoa window bound to the preview report nib; its constructors and AwakeFromNib only defer to
 * NSWindow.
 */
using System;
using Foundation;
using AppKit;

namespace Mac_MarcEdit {
	[Register ("frmPreviewReport")]
	public class frmPreviewReport : NSWindow {
		public frmPreviewReport (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmPreviewReport (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
