/*
 * Window controller that loads the frmPreferences nib and adds no behaviour beyond that.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmPreferencesController")]
    public class frmPreferencesController : NSWindowController
    {

        public frmPreferencesController() : base("frmPreferences")
        {
        }
    }
}
