/*
 * A window controller that loads its window from the frmExpressionStore nib and adds no behavior
 * of its own.
 */
using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmExpressionStoreController")]
    public class frmExpressionStoreController : NSWindowController
    {

        public frmExpressionStoreController() : base("frmExpressionStore")
        {
        }
    }
}
