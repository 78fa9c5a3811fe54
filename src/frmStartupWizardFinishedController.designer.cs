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
	[Register ("frmStartupWizardFinishedController")]
	partial class frmStartupWizardFinishedController
	{
		[Outlet]
		AppKit.NSButton cmdFinished { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (cmdFinished != null) {
				cmdFinished.Dispose ();
				cmdFinished = null;
			}
		}
	}
}
