using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmStatus : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmStatus (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmStatus (NSCoder coder) : base (coder)
		{
		}

		/// <summary>
		/// No setup of its own; labels are sized by frmStatusController.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

		}
		#endregion
	}
}
