/*
 * Shows parsed preview-log results in a two-column table, adding them in pages of 500 rows.
 * LoadGrid parses the log into pre_results and fills the first page. Load More appends further
 * pages from next_load_start. Find searches forward from the selected row, and Save writes the
 * loaded rows to a tab-separated file.
 */
using System;
using System.IO;
using System.Text;
using AppKit;
using Foundation;

namespace Mac_MarcEdit {
	[Register ("frmPreviewReportController")]
	public partial class frmPreviewReportController : NSWindowController {
		TableControllerDataSource DataSource = new TableControllerDataSource(null);
		private int total_records;
		/// <summary>
		/// This is the index in pre_results.list_results of the first result not yet shown.
		/// LoadGrid sets it when a page is cut short, and Load More advances it.
		/// </summary>
		private int next_load_start = 0;
		/// <summary>
		/// This is set only by LoadGrid when start_load is 0, and must be set before Load More or a
		/// later page load reads it.
		/// </summary>
		private meedit60.meedit60.Preview_Results pre_results;

		public frmPreviewReportController (IntPtr handle) : base (handle)
		{
		}

		[Export ("initWithCoder:")]
		public frmPreviewReportController (NSCoder coder) : base (coder)
		{
		}

		public frmPreviewReportController () : base("frmPreviewReport")
		{
		}

		public override void AwakeFromNib ()
		{
            Window.BackgroundColor = NSColor.White;
			listresults.DataSource = DataSource;
			listresults.Delegate = new TableViewDelegate(this, DataSource);
		
			cmdSaveResults.Activated += CmdSaveResults_Activated;
			cmdLoadMore.Activated += CmdLoadMore_Activated;
			cmdSearchData.Activated += CmdSearchData_Activated;
			base.AwakeFromNib ();
		}

		void CmdSearchData_Activated (object sender, EventArgs e)
		{
			int iStart = 0;
			int iCount = (int)DataSource.GetRowCount(listresults);
			// Starting one row past the selection lets repeated clicks step to the next match.
			// With no selection, SelectedRow is -1 and the search starts at row 0. The search does
			// not wrap around.
			if (listresults.SelectedRow > -1) {
				iStart = ((int)listresults.SelectedRow) + 1;
			}

			for (int i = iStart; i < iCount; i++) {
				// Matches only column 1 (the data text), case-sensitive by the culture rules of
				// IndexOf.
				if (DataSource.GetItem(i, 1).IndexOf(txtSearchData.StringValue) > -1){
					listresults.SelectRow(i,true);
					return;
				}
			}
		}

		void CmdLoadMore_Activated (object sender, EventArgs e)
		{
            helpers hp = new helpers();

			int ictr = next_load_start;
			int iEnd = 0;
			// A full page of 500 is added while at least 500 results remain; otherwise the rest
			// are added and the button is disabled. With 1200 results and next_load_start 500,
			// rows 500 to 999 load, and the next click loads 1000 to 1199.
			if (pre_results.list_results.Count - (499 + next_load_start) > 0 ){
				iEnd = next_load_start + 500;
                next_load_start += 500;
			} else {
				iEnd = pre_results.list_results.Count;
				cmdLoadMore.Enabled = false;
				
			}
			
			for (int i = ictr; i < iEnd; i++){
                meedit60.meedit60.Preview_Results_Type item = pre_results.list_results[i];
                TObject o = new TObject(item.id.ToString(), item.data, "","","","","","","","");
				DataSource.AddRow(o, false);
				// Every hundredth index updates the status and pumps pending UI events, so the
				// window keeps redrawing.
				if (i % 100 == 0) {
					lbStatus.StringValue = "Status: " + (i + 1).ToString() + " of " + this.pre_results.iPotentialChanges.ToString() + " processed." ;
					hp.DoEvents();
				}
			}

			listresults.ReloadData();
			lbStatus.StringValue = "Status: " + this.listresults.RowCount.ToString() + " of " + this.pre_results.iPotentialChanges.ToString() + " have been loaded.";

		}

		void CmdSaveResults_Activated (object sender, EventArgs e)
		{
            helpers hp = new helpers();
            string start_folder = "";
			cxmlini.GetSettings(hp.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref start_folder);
            string save_path = hp.SaveDialog(Window, "Save File", start_folder, new string[] { "txt", "*.*" });
            // A cancelled dialog gives no path, and nothing is written.
            if (string.IsNullOrEmpty(save_path)) { return; }
            // The file is UTF-8 without a byte order mark, one line per row: column 0, a tab, then
            // column 1. Only rows already loaded into the table are saved.
            using (StreamWriter write = new StreamWriter(save_path, false, new UTF8Encoding(false)))
            {
                for (int i = 0; i < (int)DataSource.GetRowCount(listresults); i++) {
                    string line = DataSource.GetItem(i, 0) + "\t" + DataSource.GetItem(i, 1);
                    write.WriteLine(line);
                }
            }
            hp.MessageBox(this, "Data has been saved to: " + save_path, "", false, false);
		}

		public new frmPreviewReport Window {
			get { return (frmPreviewReport)base.Window; }
		}

		public void LoadGrid(string tmp_previewlog, int lCount, int start_load = 0)
		{
            
            helpers hp = new helpers();

			DataSource.ClearAllItems();

            meedit60.meedit60 mObj = hp.CreateMEditObject(null);
            // A nonzero start_load reuses the results already parsed and leaves the summary labels
            // unchanged.
            if (start_load == 0) {
                this.pre_results = mObj.ProcessPreviewLog(tmp_previewlog, lCount);
                lbAnalyze.StringValue = pre_results.iPercentAnalyzed.ToString();
                lbPotentialChanges.StringValue = pre_results.iPotentialChanges.ToString();
            }
			

			lbStatus.StringValue = "Status: Loading Results to Grid...Please Wait.";
			hp.DoEvents();

			// This is the index of the last result; for an empty list it is -1 and no rows are
			// added.
			int iCount = pre_results.list_results.Count - 1;

			int iEnd = start_load + 499;

			// This caps the call at 500 rows. With 1200 results and start_load 0, iEnd 499 is
			// below 1199, so rows 0 to 499 load, Load More is shown and next_load_start becomes
			// 500. With exactly 500 results, all of them load.
			if (iEnd < iCount) {
				cmdLoadMore.Hidden = false;
				next_load_start = iEnd + 1;
				iCount = iEnd;
			}

			for (int i = start_load; i <= iCount; i++){
				meedit60.meedit60.Preview_Results_Type item = pre_results.list_results[i];
                
                TObject o = new TObject(item.id.ToString(), item.data, "", "", "", "", "", "", "", "");
				DataSource.AddRow(o, false);
				if (i % 100 == 0) {
					lbStatus.StringValue = "Status: " + (i + 1).ToString() + " of " + this.pre_results.iPotentialChanges.ToString() + " processed.";
					hp.DoEvents();
				}
			}

			listresults.ReloadData();
            lbStatus.StringValue = "Status: " + this.listresults.RowCount.ToString() + " of " + this.pre_results.iPotentialChanges.ToString() + " have been loaded.";
		}

		[Outlet]
		AppKit.NSButton cmdLoadMore { get; set; }

		[Outlet]
		AppKit.NSButton cmdSaveResults { get; set; }

		[Outlet]
		AppKit.NSButton cmdSearchData { get; set; }

		[Outlet]
		AppKit.NSTextField lbAnalyze { get; set; }

		[Outlet]
		AppKit.NSTextField lbPotentialChanges { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSTableView listresults { get; set; }

		[Outlet]
		AppKit.NSTextField txtSearchData { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and clears its reference.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdLoadMore != null) {
				cmdLoadMore.Dispose ();
				cmdLoadMore = null;
			}

			if (cmdSaveResults != null) {
				cmdSaveResults.Dispose ();
				cmdSaveResults = null;
			}

			if (cmdSearchData != null) {
				cmdSearchData.Dispose ();
				cmdSearchData = null;
			}

			if (lbAnalyze != null) {
				lbAnalyze.Dispose ();
				lbAnalyze = null;
			}

			if (lbPotentialChanges != null) {
				lbPotentialChanges.Dispose ();
				lbPotentialChanges = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (listresults != null) {
				listresults.Dispose ();
				listresults = null;
			}

			if (txtSearchData != null) {
				txtSearchData.Dispose ();
				txtSearchData = null;
			}
		}
	}
}
