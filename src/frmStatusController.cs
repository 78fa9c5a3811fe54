using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmStatusController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmStatusController (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmStatusController (NSCoder coder) : base (coder)
		{
		}
		
		// Call to load from the XIB/NIB file
		public frmStatusController () : base ("frmStatus")
		{
		}

		/// <summary>
		/// Labels are sized only after the nib is loaded, since Window is null before then.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			helpers h = new helpers();
			h.SizeLabels(Window, null);
		}

		/// <summary>
		/// The label is set first, then DoEvents runs so the new message is drawn while the caller
		/// keeps working on the main thread.
		/// </summary>
		public void SetStatus(string s)
		{
			helpers h = new helpers();
			lbStatus.StringValue = s;
			h.DoEvents();
		}

		#endregion

		//strongly typed window accessor
		public new frmStatus Window
		{
			get
			{
				return (frmStatus)base.Window;
			}
		}
	}
}
