// WARNING
//
// This file has been generated automatically by MonoDevelop to store outlets and
// actions made in the Xcode designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmStatusController")]
	partial class frmStatusController
	{
		[Outlet]
		AppKit.NSTextFieldCell lbStatus { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}
		}
	}
}
