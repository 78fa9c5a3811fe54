using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    [Register("frmEditXMLFunctionsController")]
    public class frmEditXMLFunctionsController : NSWindowController
    {
        public MarcToolsController objParent { get; set; }

        public frmEditXMLFunctionsController() : base("frmEditXMLFunctions")
        {
        }
    }
}
