/*
 * A window controller that loads its window from the frmGenerateLCSH nib and adds no behavior.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmGenerateLCSHController")]
    public class frmGenerateLCSHController : NSWindowController
    {

        public frmGenerateLCSHController() : base("frmGenerateLCSH")
        {
        }
    }
}
