/*
 * Shows a table of tag counts passed in through FieldCount, and lets the user look more closely at
 * one tag or save a tab-separated report. Both actions ask the owning editor window, set through
 * MarcEditor_Window, to write its records to a temporary file. They then read that file line by
 * line as "=TAG" lines with "$"-separated subfields, and delete it afterward. Double-clicking a
 * row counts the indicators and subfield codes for that row's tag and shows them in a message box.
 * The report button tallies every tag, writes the totals to a chosen text file, then closes the
 * window.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

using Foundation;

using AppKit;

namespace Mac_MarcEdit
{
	[Register("frmFieldCountController")]
	public partial class frmFieldCountController : NSWindowController
	{
		/// <summary>
		/// Wraps the table view; its rows are read back by their column 0 text, both when a row is
		/// activated and when the report is built.
		/// </summary>
		TableController tableController;
		/// <summary>
		/// Strings shown one per row; each needs a tag before a colon and, for the report, a count
		/// after "Found in ".
		/// </summary>
		private ArrayList pCount;

		// The workbench process that instantiated this window...
		private frmMarcEditorController pCaller;

		#region Properties
		/// <summary>
		/// Must be assigned before the nib loads, because AwakeFromNib reads its Count and fills
		/// the table from it.
		/// </summary>
		public ArrayList FieldCount
		{
			get { return pCount; }
			set { pCount = value; }
		}

		// Get access to the Main Window...
		public frmMarcEditorController MarcEditor_Window
		{
			get { return pCaller; }
			set { pCaller = value; }
		}
		#endregion
		// Called when created from unmanaged code
		public frmFieldCountController(IntPtr handle) : base (handle)
		{
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFieldCountController(NSCoder coder) : base (coder)
		{
		}
		// Call to load from the XIB/NIB file
		public frmFieldCountController() : base ("frmFieldCount")
		{
		}

		public override void AwakeFromNib(){
			base.AwakeFromNib();

			Window.BackgroundColor = NSColor.White;

			// Handlers are attached here because the nib outlets are connected by the time
			// AwakeFromNib runs.
			cmdClose.Activated += CmdClose_Activated;
			cmdGenerateReport.Activated += CmdGenerateReport_Activated ;
			tableView.Activated += TableView_Activated ;

			//Build the listview
			tableController = new TableController(tableView);
			tableController.ClearItems();

			//Build the listview
			if (FieldCount.Count > 0){
				// Each entry fills only the first column; the other nine columns are left blank.
				foreach (String strTemp in FieldCount) {
					tableController.Add (new TObject(strTemp,"","","","","","","","",""));
				}
			}

			helpers helper = new helpers();
			helper.SizeLabels(this.Window, null);
		}

		/// <summary>
		/// Counts how often the selected row's tag occurs and how often each first indicator,
		/// second indicator and subfield code appears under it, then shows the tally; any
		/// exception, such as a tag that is not a number, is shown as a Processing Error message
		/// instead.
		/// </summary>
		void TableView_Activated (object sender, EventArgs e)
		{
			helpers help = new helpers();
			if (tableView.SelectedRowCount <=0){return;}

			try{
				string tempFile = "";
				IDictionaryEnumerator enumerator;
				  string SelectedTag = tableController.GetItem((int) tableView.SelectedRow, 0);
				  SelectedTag = SelectedTag.Replace("Field","").Trim();
				  // For a row such as "Field 245: Found in 12 records", removing "Field" and
				  // keeping the text before the colon leaves "245"; a row with no colon makes
				  // Substring throw, and the catch reports it.
				  SelectedTag = SelectedTag.Substring(0,SelectedTag.IndexOf(":")).TrimEnd(':');

				  // These arrays of 1000 are indexed by the tag's numeric value, so tags 000
				  // through 999 each have their own slot; only the selected tag's slot is filled.
				  int[] FieldCounter = new int[1000];
				  int i = 0; 
				  string[] TempArray;
				  Hashtable[] Ind1 = new Hashtable[1000];
				  Hashtable[] Ind2 = new Hashtable[1000];
				  Hashtable[] SFlds = new Hashtable[1000];

  				  for (i = 0; i < Ind1.Length; i++){ 
					  Ind1[i] = new Hashtable(); 
					  Ind2[i] = new Hashtable(); 
					  SFlds[i] = new Hashtable(); 
				  }	

				  string temp = "";
				  tempFile = help.GenerateTempFile();
				  // The owning editor writes its records to the temporary file, so
				  // MarcEditor_Window must be set before a row is activated.
				  pCaller.SaveFile(tempFile,false,false);

				  StreamReader sr = new StreamReader(tempFile,Encoding.UTF8);
				  while (sr.Peek() > -1){
					  temp = sr.ReadLine();
					  // A line of fewer than four characters holds no tag and is not counted.
					  if (temp.Trim().Length >3){
						  // The leader line reads "=LDR", which the report lists as 000.
						  if (temp.Substring(0,4).ToLower() == "=ldr"){
							  temp = "=000" + temp.Substring(4);
						  }
						  // Characters 1 to 3, after the leading "=", are the tag, so only lines
						  // with the selected tag are counted.
						  if (temp.Substring(1,3) == SelectedTag){
							  if (temp.IndexOf("$") > -1){
								  //Count Ind1
								  string TempString = temp.Substring(6,2);
									  if(Ind1[Convert.ToInt32(SelectedTag)].ContainsKey(TempString[0].ToString())){
										  // Hashtable values come back as objects, so each count
										  // is turned into a string and parsed before one is
										  // added.
										  Ind1[Convert.ToInt32(SelectedTag)][TempString[0].ToString()] = Convert.ToInt32(Ind1[(Convert.ToInt32(temp.Substring(1,3)))][TempString[0].ToString()].ToString()) + 1;
									  }else{
										  Ind1[Convert.ToInt32(SelectedTag)].Add(TempString[0].ToString(),1);
									  }

									  //Count Ind2
									  if(Ind2[Convert.ToInt32(SelectedTag)].ContainsKey(TempString[1].ToString())){
										  Ind2[Convert.ToInt32(SelectedTag)][TempString[1].ToString()] = Convert.ToInt32(Ind2[(Convert.ToInt32(temp.Substring(1,3)))][TempString[1].ToString()].ToString()) + 1;
									  }else{
										  Ind2[Convert.ToInt32(SelectedTag)].Add(TempString[1].ToString(),1);
									  }
								  // get the subfields
								  TempArray = temp.Split("$".ToCharArray());
								  // Piece 0 is the text before the first "$", and each later piece
								  // starts with its subfield code, so "$aTitle$cName" adds one
								  // each to "a" and "c".
								  for (i = 1; i < TempArray.Length; i++){
									  // An empty piece (a field ending in "$") has no code.
									  if (TempArray[i].Length == 0){continue;}
									  if (SFlds[Convert.ToInt32(SelectedTag)].ContainsKey(TempArray[i].Substring(0,1))){
										  SFlds[Convert.ToInt32(SelectedTag)][TempArray[i].Substring(0,1)] = Convert.ToInt32(SFlds[(Convert.ToInt32(temp.Substring(1,3)))][TempArray[i].Substring(0,1)].ToString()) + 1;
									  }else{
										  SFlds[Convert.ToInt32(SelectedTag)].Add(TempArray[i].Substring(0,1),1);
									  }
								  }
							  }
							  // Every matching line counts as one occurrence, including lines
							  // without "$", which add nothing to the indicator and subfield
							  // tallies.
							  FieldCounter[Convert.ToInt32(temp.Substring(1,3))] = FieldCounter[Convert.ToInt32(temp.Substring(1,3))] + 1;
						  }
					  }
				  }
				  sr.Close();
				  File.Delete(tempFile);
				  string tmpOut;
		 		  // Hashtable enumeration follows no sort order, so indicators and codes appear in
		 		  // no fixed sequence.
		 		  enumerator = Ind1[Convert.ToInt32(SelectedTag)].GetEnumerator();
				  tmpOut = "Field " + SelectedTag + ": " + FieldCounter[Convert.ToInt32(SelectedTag)] + Environment.NewLine;
				  while (enumerator.MoveNext()){
					  tmpOut = tmpOut + "\t" + "Ind1 -- " + " " + enumerator.Key +  ": " + enumerator.Value + Environment.NewLine;
				  }
  				  enumerator = Ind2[Convert.ToInt32(SelectedTag)].GetEnumerator();
				  while (enumerator.MoveNext()){
					  tmpOut = tmpOut + "\t" + "Ind2 -- " + " " + enumerator.Key +  ": " + enumerator.Value + Environment.NewLine;
				  }
  				  enumerator = SFlds[Convert.ToInt32(SelectedTag)].GetEnumerator();
				  while (enumerator.MoveNext()){
					  tmpOut = tmpOut + "\t" + "$" + enumerator.Key +  ": " + enumerator.Value + Environment.NewLine;
				  }
				  help.MessageBox(this,tmpOut,"Count Results",false,false);
			} 
			catch(Exception ex) 
			{
			  help.MessageBox(this,ex.ToString(),"Processing Error",false,false);
			}
		}

		/// <summary>
		/// Builds a report of every tag in the editor's records: how many lines carry it, the
		/// record count taken from the matching table row, and how often each subfield code appears
		/// under it.
		/// </summary>
		void CmdGenerateReport_Activated (object sender, EventArgs e)
		{
			helpers help = new helpers();

			string currentPath = "";
			string fileName = "";
			string FIELD = "Field";
			string SUBFIELD = "Subfield";
			string TOTAL = "Total";
			string RECORDTOTAL = "In Records";
			
			// The saved directory setting becomes the starting folder of the save dialog.
			cxmlini.GetSettings(help.XMLPath(),"settings","save",help.UserDataPath(),ref currentPath);
			
			fileName = help.SaveDialog(this.Window,"Save File",currentPath,new string[]{"txt"});
			// An empty file name ends the method before any file is created.
			if (fileName.Length ==0){return;}

			UTF8Encoding utf8WithoutBom = new UTF8Encoding(false);
			FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);

			IDictionaryEnumerator enumerator;
			Hashtable RecsHash = new Hashtable();
			int i = 0;
			string temp = "";
			string[] tempArray;
			Hashtable FieldSub = new Hashtable();
			string tempFile = "";
			string outString = "";

		    tempFile = help.GenerateTempFile();
		    MarcEditor_Window.SaveFile(tempFile,false,false);

		    StreamReader sr = new StreamReader(tempFile, Encoding.UTF8);
		    while (sr.Peek() > -1){
			    outString = sr.ReadLine();
			    // As in the count, a line of fewer than four characters holds no tag.
			    if (outString.Trim().Length >3){
			        if (outString.Substring(0,4).ToLower() == "=ldr"){
			            outString = "=000" + outString.Substring(4);
			        }
				    temp = outString.Substring(1,3);
				    tempArray = outString.Split("$".ToCharArray());
				    // Each tag gets its own table of subfield code counts, created the first time
				    // the tag is seen, even for a line without "$".
				    if(!FieldSub.ContainsKey(temp)){FieldSub.Add(temp,new Hashtable());}
				    for (i = 1; i < tempArray.Length;i++){
						// An empty piece (a field ending in "$") has no code.
						if (tempArray[i].Length == 0){continue;}
						Hashtable tagSubfields = (Hashtable) FieldSub[temp];
					    if (tagSubfields.ContainsKey(tempArray[i].Substring(0,1))){
					    	tagSubfields[tempArray[i].Substring(0,1)] = Convert.ToInt32(tagSubfields[tempArray[i].Substring(0,1)].ToString()) + 1;
							FieldSub[temp] = tagSubfields;
					    }else{
					    	tagSubfields.Add(tempArray[i].Substring(0,1),1);
							FieldSub[temp] = tagSubfields;
					    }

				    }
				    // Counts lines per tag, so a tag repeated within one record is counted each
				    // time it appears.
				    if (RecsHash.ContainsKey(outString.Substring(1,3))){
				        RecsHash[outString.Substring(1,3)] = Convert.ToInt32(RecsHash[outString.Substring(1,3)].ToString()) + 1;
				    }
				    else{
				        RecsHash.Add(outString.Substring(1,3),1);
				    }
			    }
		    }
		    sr.Close();
		    File.Delete(tempFile);

			string[] strArray = new string[RecsHash.Keys.Count];
		    RecsHash.Keys.CopyTo(strArray,0);
		    // Sorting puts the tags in ascending order, such as 000, 008, 245.
		    Array.Sort(strArray);
		    i = 0;

			outString = FIELD + "\t" + SUBFIELD + "\t" + RECORDTOTAL + "\t" + TOTAL  + Environment.NewLine;
		    foreach(string strTemp in strArray){
				if (Convert.ToInt32(RecsHash[strTemp].ToString()) > 0){
					// The i-th table row is paired with the i-th sorted tag, so FieldCount must
					// list the same tags in the same sorted order for the In Records column to
					// line up.
					temp = tableController.GetItem(i,0);
	                // From text such as "... Found in 12 records", this keeps what follows "Found
	                // in " up to the next space, giving "12".
	                temp = temp.Substring(temp.IndexOf("Found in ") + ("Found in ").Length);
	                temp = temp.Trim();
	                temp = temp.Substring(0,temp.IndexOf(" ")).Trim();
					i++;

				    enumerator = ((Hashtable) FieldSub[strTemp]).GetEnumerator();
				    // The tag's line leaves the Subfield column empty, and each subfield code then
				    // gets its own line beneath it.
				    outString = outString + strTemp.PadRight(3,'0') + "\t\t"  + temp + "\t" + RecsHash[strTemp].ToString() + Environment.NewLine;
				    while (enumerator.MoveNext()){
					    outString = outString + "\t" + "$" + enumerator.Key + "\t\t" + enumerator.Value + Environment.NewLine;
				    }
				}
		    }
		    // Writes UTF-8 without a byte order mark; closing the writer also closes the file
		    // stream opened earlier.
		    StreamWriter sw = new StreamWriter(fs,utf8WithoutBom);
		    sw.Write(outString);
		    sw.Close();
			help.MessageBox(this,"Your report has been generated","Report Generate Completed",false,false);
			// The window closes after the confirmation message.
			this.Close();
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			this.Close();
		}

		//strongly typed window accessor
		public new frmFieldCount Window
		{
			// Casts the base window to the nib's frmFieldCount class, so callers get the typed
			// window.
			get { return (frmFieldCount)base.Window; }
		}
	}
}
