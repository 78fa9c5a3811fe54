/*
 * Loads its window from the frmPluginManager nib and carries pCaller, a settable reference to the
 * main window controller.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmPluginManagerController")]
    public class frmPluginManagerController : NSWindowController
    {
        public MainWindowController pCaller { get; set; }

        public frmPluginManagerController() : base("frmPluginManager")
        {
        }
    }
}
