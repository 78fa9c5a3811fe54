/*
 * Window class for the frmSQLExplorer nib; both native constructors and AwakeFromNib simply pass
 * through to NSWindow.
 */
using System;

using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
	[Register ("frmSQLExplorer")]
	public partial class frmSQLExplorer : NSWindow
	{
		public frmSQLExplorer (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmSQLExplorer (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
