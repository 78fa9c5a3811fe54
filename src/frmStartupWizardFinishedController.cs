using System;

using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmStartupWizardFinishedController : NSWindowController
	{
		#region Constructors

		// Called when created from unmanaged code
		public frmStartupWizardFinishedController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public frmStartupWizardFinishedController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public frmStartupWizardFinishedController() : base("frmStartupWizardFinished")
		{
		}
		#endregion

		/// <summary>
		/// The window background is set before the base call, and the Finish handler is attached
		/// only once the nib has loaded, when the cmdFinished outlet is connected.
		/// </summary>
		public override void AwakeFromNib()
		{
			this.Window.BackgroundColor = NSColor.White;
			base.AwakeFromNib();

			cmdFinished.Activated += CmdFinished_Activated;
		}

		/// <summary>
		/// StopModal ends the modal session that the wizard runs, and only then does Close hide
		/// this page.
		/// </summary>
		void CmdFinished_Activated(object sender, EventArgs e)
		{
			NSApplication.SharedApplication.StopModal();
			this.Close();
		}

		//strongly typed window accessor
		public new frmStartupWizardFinished Window
		{
			get
			{
				return (frmStartupWizardFinished)base.Window;
			}
		}
	}
}
