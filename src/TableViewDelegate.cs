using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public class TableViewDelegate : NSTableViewDelegate
    {
        private frmPreviewReportController pOwner;
        private TableControllerDataSource pSource;

        public TableViewDelegate(frmPreviewReportController objOwner, TableControllerDataSource objSource)
        {
            pOwner = objOwner;
            pSource = objSource;
        }
    }
}
