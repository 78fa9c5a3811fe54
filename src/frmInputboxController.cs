/*
 * A modal prompt. The caller sets WindowTitle, WindowMessage and DefaultValue before the window
 * loads, because AwakeFromNib copies them into the controls, then runs the window modally and
 * reads UserInput afterwards. OK stores the typed text and Cancel stores "", so an empty result
 * means either a cancel or an empty entry.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmInputboxController")]
    public class frmInputboxController : NSWindowController
    {
        [Outlet]
        NSTextField lbMessage { get; set; }

        [Outlet]
        NSTextField txtInput { get; set; }

        [Outlet]
        NSButton cmdOK { get; set; }

        [Outlet]
        NSButton cmdCancel { get; set; }

        public string WindowTitle { get; set; }
        public string WindowMessage { get; set; }
        public string DefaultValue { get; set; }
        public string UserInput { get; set; }

        public frmInputboxController() : base("frmInputbox")
        {
            // Starts as "", so reading it before either button is pressed gives an empty string,
            // not null.
            UserInput = "";
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Window.Title = WindowTitle ?? "";
            lbMessage.StringValue = WindowMessage ?? "";
            txtInput.StringValue = DefaultValue ?? "";
            cmdOK.Activated += CmdOK_Activated;
            cmdCancel.Activated += CmdCancel_Activated;
        }

        void CmdOK_Activated(object sender, EventArgs e)
        {
            UserInput = txtInput.StringValue;
            // Ends the modal session the caller started, before the window closes.
            NSApplication.SharedApplication.StopModal();
            Close();
        }

        void CmdCancel_Activated(object sender, EventArgs e)
        {
            UserInput = "";
            NSApplication.SharedApplication.StopModal();
            Close();
        }
    }
}
