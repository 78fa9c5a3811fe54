/*
 * Keeps the rows in a list and answers the table view's requests for row count and cell values
 * from it. Rows are zero-based, and an index outside the list throws.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public class TableControllerDataSource : NSTableViewDataSource
    {
        private List<TObject> pRows = new List<TObject>();
        private NSTableView pTable;

        public TableControllerDataSource(NSTableView objTable)
        {
            pTable = objTable;
        }

        public void AddRow(TObject objRow, bool bReload)
        {
            pRows.Add(objRow);
            // Reloading is optional so that many rows can be added before a single redraw.
            if (bReload && pTable != null)
                pTable.ReloadData();
        }

        public void SetRow(TObject objRow, int lRow)
        {
            pRows[lRow] = objRow;
        }

        public void DeleteRow(int lRow)
        {
            pRows.RemoveAt(lRow);
        }

        public void ClearAllItems()
        {
            pRows.Clear();
        }

        public string GetItem(int lRow, int lColumn)
        {
            return pRows[lRow].Columns[lColumn];
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return pRows.Count;
        }

        /// <summary>
        /// A column's identifier must be its numeric index into the row's Columns, for example "2"
        /// for the third column; a null value gives an empty cell.
        /// </summary>
        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            int lColumn = Convert.ToInt32(tableColumn.Identifier);
            string sValue = pRows[(int)row].Columns[lColumn];
            return sValue == null ? null : NSObject.FromObject(sValue);
        }
    }
}
