/*
 * Runs the conversion tool window: the user picks a function, a source file and a save file, and
 * the chosen conversion runs through a MARC engine, with its outcome written to txtResults.
 * BuildList fills cmbFunctionList with nine built-in functions at fixed positions, followed by
 * user functions read from function_list.dat into sortedList, keyed by the name shown in the
 * combo. cmdExecute_Activated checks the paths and the selection before calling ExecuteProcess,
 * which dispatches on the lower-cased combo text. Any name that is not a built-in is looked up in
 * sortedList and routed by its start and end types. AwakeFromNib has to run BuildList before it
 * selects item 0.
 */
using System;
using System.Collections;
using AppKit;
using CoreGraphics;
using Foundation;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace Mac_MarcEdit
{
	public partial class MarcToolsController : NSWindowController
	{
		internal MainWindowController gMain;

		/// <summary>
		/// Holds the results field's background as the layout first set it, so each ExecuteProcess
		/// run can clear the red warning color a previous run may have left.
		/// </summary>
		internal NSColor pStartResultColor;

		/// <summary>
		/// Both collections are rebuilt together by BuildList. ExecuteProcess reads sortedList by
		/// combo text, so a key must match a combo entry exactly, including any "_n" suffix added
		/// for duplicate names.
		/// </summary>
		private ArrayList xmllist = new ArrayList();
		private SortedList sortedList = new SortedList();

		#region Constructors

		// Called when created from unmanaged code
		public MarcToolsController(IntPtr handle) : base(handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public MarcToolsController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public MarcToolsController() : base("MarcTools")
		{
		}
		#endregion

		//strongly typed window accessor
		public new MarcTools Window
		{
			get
			{
				return (MarcTools)base.Window;
			}
		}

		/// <summary>
		/// The background color is captured first, before any run can change it. BuildList then
		/// fills the function list before SelectItem(0) needs an entry, and the handlers are
		/// attached once per window load.
		/// </summary>
		public override void AwakeFromNib()
		{
			pStartResultColor = txtResults.BackgroundColor;
			this.Window.BackgroundColor = NSColor.White;
			boxQuickLinks.FillColor = NSColor.FromRgb(255, 250, 205);
			base.AwakeFromNib();
			// Fills cmbFunctionList. The built-ins come first, so index 0 is MarcBreaker when
			// SelectItem(0) runs below.
			BuildList();

			cmdClose.Activated += cmdClose_Activated;
			cmdExecute.Activated += cmdExecute_Activated;
			cmdOpen.Activated += cmdOpen_Activated;
			cmdSave.Activated += cmdSave_Activated;
			ToolBarHelpButton.Activated += ToolBarHelpButton_Activated;
			cmdEditRecords.Activated += cmdEditRecords_Activated;
			cmbFunctionList.Activated += cmbFunctionList_Activated;

			cmdEnableEncodings.Activated += cmdEnableEncodings_Activated;
			cmdValidateFile.Activated += cmdValidateFile_Activated;

			lnkQuickValidateFile.Activated += lnkQuickValidateFile_Activated;
			lnkQuickCharacterEncodings.Activated += lnkQuickCharacterEncodings_Activated;
			lnkQuickXMLTransformations.Activated += lnkQuickXMLTransformations_Activated;


			mnuToolsBatch.Activated += this.MnuToolsBatch_Activated;
			mnuToolsMARCJoin.Activated += this.MnuToolsMARCJoin_Activated;
			mnuToolsMARCSplit.Activated += this.MnuToolsMARCSplit_Activated;
			mnuToolsCharacterConversions.Activated += this.MnuToolsCharacterConversions_Activated;
			mnuToolsEditXMLFunctions.Activated += this.MnuToolsEditXMLFunctions_Activated;
			mnuToolsMerge.Activated += this.MnuToolsMerge_Activated;
			mnuToolsUnimarc.Activated += this.MnuToolsUnimarc_Activated;

			// Starts on the first built-in entry, MarcBreaker, whose extension filters and
			// save-name rules are used by cmdOpen_Activated and cmdSave_Activated.
			cmbFunctionList.SelectItem(0);
			// The encoding choices the window's layout held; ExecuteProcess reads "marc8", "utf8"
			// or "codepage (label)".
			foreach (string sItem in new string[] { "marc8", "utf8", "1252 (Western European)", "1251 (Cyrillic)", "28591 (ISO-8859-1)" })
			{
				cmb_file_encoding.Add(NSObject.FromObject(sItem));
			}
			cmb_file_encoding.SelectItem(0);

			helpers h = new helpers();
			h.SizeLabels(Window, null);
		}

		/// <summary>
		/// Both quick links reuse the menu handlers, so a link and its menu item open the same
		/// window.
		/// </summary>
		private void lnkQuickXMLTransformations_Activated(object sender, EventArgs e)
		{
			this.MnuToolsEditXMLFunctions_Activated(this, new EventArgs());
		}

		private void lnkQuickCharacterEncodings_Activated(object sender, EventArgs e)
		{
			this.MnuToolsCharacterConversions_Activated(this, new EventArgs());
		}

		/// <summary>
		/// Opens the validator window centered, with this controller as the ShowWindow argument.
		/// </summary>
		private void lnkQuickValidateFile_Activated(object sender, EventArgs e)
		{
			frmValidatorController v = new frmValidatorController();
			v.Window.Center();
			v.ShowWindow(this);
		}
		#region Control Events
		private void cmdValidateFile_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			h.MessageBox(this, "Not implemented", "", false, false);
		}

		/// <summary>
		/// Turns back on the three encoding controls that cmbFunctionList_Activated disables for
		/// the JSON functions.
		/// </summary>
		private void cmdEnableEncodings_Activated(object sender, EventArgs e)
		{
			cmb_file_encoding.Enabled = true;
			ckUTF8.Enabled = true;
			ckMARC8.Enabled = true;
		}

		/// <summary>
		/// Sets the source field and derives a save path in the same folder with the extension
		/// replaced: "/data/books.mrc" becomes "/data/books.mrk". Path.GetDirectoryName throws on
		/// an empty string.
		/// </summary>
		internal void SetDocument(string filename)
		{
			txtSource.StringValue = filename;
			txtSave.StringValue = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename) + ".mrk");
		}

		private void MnuToolsUnimarc_Activated(object sender, EventArgs e)
		{
			frmUnimarcController c = new frmUnimarcController();
			c.Window.Center();
			c.ShowWindow(this);
		}


		private void MnuToolsMerge_Activated(object sender, EventArgs e)
		{
			frmMergeController c = new frmMergeController();
			c.Window.Center();
			c.ShowWindow(this);
		}


		/// <summary>
		/// Opens the editor on the save file, which MarcBreaker has just written. ExecuteProcess
		/// enables this button only after a MarcBreaker run that reports records.
		/// </summary>
		private void cmdEditRecords_Activated(object sender, EventArgs e)
		{
			frmMarcEditorController c = new frmMarcEditorController();
			c.LoadWindow();

			string sEncoding = cmb_file_encoding.StringValue;
			// An encoding is passed only when the combo holds neither "marc8" nor "utf8". It is
			// "utf8" when ckUTF8 is checked, and otherwise the raw combo text with its label, such
			// as "1251 (Cyrillic)", which is not parsed here.
			if (sEncoding.ToLower() != "marc8" && sEncoding.ToLower() != "utf8") 
            {
				if (ckUTF8.State == NSCellStateValue.On) 
				{
					c.SetEncoding("utf8", true);
				}else 
				{
					c.SetEncoding(sEncoding, true);
				}
			}
			c.LoadFile(txtSave.StringValue, true, true, false);
			c.Window.Center();
			c.ShowWindow(clsGlobal.global_main_window_object);
			// This window closes once the editor is shown with the main window object as the
			// ShowWindow argument.
			this.Close();
		}


		private void MnuToolsCharacterConversions_Activated(object sender, EventArgs e)
		{
			// Each utilities menu handler opens the same controller type, centered and opened on a
			// different tab.
			frmMARCUtilitiesController p = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.character_conversion);
			p.Window.Center();
			p.ShowWindow(this);
		}

		private void MnuToolsMARCSplit_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController split_controller = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.split);
			split_controller.Window.Center();
			split_controller.ShowWindow(this);
		}

		private void MnuToolsMARCJoin_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController join_controller = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.join);
			join_controller.Window.Center();
			join_controller.ShowWindow(this);

		}

		private void MnuToolsBatch_Activated(object sender, EventArgs e)
		{
			frmMARCUtilitiesController batch_controller = new frmMARCUtilitiesController(frmMARCUtilitiesController.tabpages.batch);
			batch_controller.Window.Center();
			batch_controller.ShowWindow(this);
		}

		private void ToolBarHelpButton_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			h.OpenHelp();
		}

		/// <summary>
		/// Indices 4 and 5 are MARC=&gt;JSON and JSON=&gt;MARC in BuildList's fixed order, and
		/// those two disable the encoding controls. Every other index enables them. With no
		/// selection (-1), bAvailable stays true.
		/// </summary>
		private void cmbFunctionList_Activated(object sender, EventArgs e)
		{
			bool bAvailable = true;
			if (cmbFunctionList.SelectedIndex > -1)
			{
				if (cmbFunctionList.SelectedIndex == 4 || cmbFunctionList.SelectedIndex == 5)
				{
					bAvailable = false;
				}
				else
				{
					bAvailable = true;
				}
			}

			cmb_file_encoding.Enabled = bAvailable;
			ckMARC8.Enabled = bAvailable;
			ckUTF8.Enabled = bAvailable;
		}

		private void MnuToolsEditXMLFunctions_Activated(object sender, EventArgs e)
		{
			frmEditXMLFunctionsController c = new frmEditXMLFunctionsController();
			// Gives the XML functions editor a reference back to this controller.
			c.objParent = this;
			c.Window.Center();
			c.ShowWindow(this);
		}

		/// <summary>
		/// Picks the save dialog's extension filter from the selected function. The match compares
		/// the lower-cased combo text, so "MarcBreaker" hits "marcbreaker". Any other function,
		/// including a user-defined one, gets the full list.
		/// </summary>
		private void cmdSave_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sFunctionNode = string.Empty;
			if (cmbFunctionList.SelectedIndex >= 0)
			{
				sFunctionNode = cmbFunctionList.SelectedValue.ToString();
			}

			string[] exten = null;
			switch (sFunctionNode.ToLower())
			{
				case "marcbreaker":
					exten = new string[] { "mrk", "mrk8", "txt" };
					break;
				case "marcmaker":
					exten = new string[] { "mrc", "txt" };
					break;
				case "marc=>marcxml":
					exten = new string[] { "xml", "txt" };
					break;
				case "marcxml=>marc":
					exten = new string[] { "mrc", "txt" };
					break;
				case "xml=>json":
					exten = new string[] { "json", "txt" };
					break;
				default:
					exten = new string[] { "mrc", "mrk", "mrk8", "txt", "xml", "json" };
					break;
			}

			// The path returned by the dialog replaces the save field as it is.
			string sReturn = h.SaveDialog(this.Window, "Save File", "", exten);
			txtSave.StringValue = sReturn;
		}

		/// <summary>
		/// The open filters mirror the save filters: MarcBreaker opens .mrc and saves .mrk, while
		/// MarcMaker opens .mrk and saves .mrc.
		/// </summary>
		private void cmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string sFunctionNode = string.Empty;
			if (cmbFunctionList.SelectedIndex >= 0)
			{
				sFunctionNode = cmbFunctionList.SelectedValue.ToString();
			}
			string[] exten = null;
			switch (sFunctionNode.ToLower())
			{
				case "marcbreaker":
					exten = new string[] { "mrc", "txt" };
					break;
				case "marcmaker":
					exten = new string[] { "mrk", "mrk8", "txt" };
					break;
				case "marc=>marcxml":
					exten = new string[] { "mrc", "txt" };
					break;
				case "marcxml=>marc":
					exten = new string[] { "xml", "txt" };
					break;
				default:
					exten = new string[] { "mrc", "mrk", "mrk8", "txt", "xml", "json", "rdf"};
					break;
			}

			txtSource.StringValue = h.OpenDialog(sender, "Open File", "", exten, true);

			// The new extension is the opposite of the source's, swapping .mrk and .mrc. Any other
			// source extension leaves newExt empty, so the derived save name has no extension.
			string newExt = "";
			if (txtSource.StringValue.EndsWith(".mrk"))
			{
				newExt = ".mrc";
			}
			else if (txtSource.StringValue.EndsWith(".mrc"))
			{
				newExt = ".mrk";
			}

			if (txtSource.StringValue.Trim().Length > 0)
			{
				// Only the two mnemonic functions rewrite the save path. For example, "/x/a.mrc"
				// with MarcBreaker gives "/x/a.mrk", and any other function leaves the save field
				// untouched.
				if (sFunctionNode.ToLower() == "marcbreaker" || sFunctionNode.ToLower() == "marcmaker")
				{
					txtSave.StringValue = Path.Combine(Path.GetDirectoryName(txtSource.StringValue), Path.GetFileNameWithoutExtension(txtSource.StringValue) + newExt);
				}
			}
		}

		/// <summary>
		/// Checks run in order and each one stops at its first failure: source not blank, source
		/// exists or downloads, save not blank, save differs from source, and a function is
		/// selected. Only then does ExecuteProcess run.
		/// </summary>
		private void cmdExecute_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			if (string.IsNullOrEmpty(txtSource.StringValue))
			{
				h.MessageBox(sender, "Source file cannot be left blank.", "", false, false);
				return;
			}
			else if (!File.Exists(txtSource.StringValue))
			{
				// A missing path that starts with "http" is fetched instead. The download blocks
				// on task.Result, and its returned string replaces the source field, so later
				// steps and ExecuteProcess read that value. Any exception shows one download
				// message and stops.
				if (txtSource.StringValue.StartsWith("http"))
				{
                    try
                    {
                        Dictionary<string, string> headers = new Dictionary<string, string>();
                        headers.Add("Accept", "*/*");
                        var remote = new clsHttpConnect();
                        var task = remote.DownloadFile(txtSource.StringValue, "MarcEdit Mac 3.5", "", headers);
                        string resp = task.Result;
                        txtSource.StringValue = resp;
                    }
                    catch
                    {
                        h.MessageBox(sender, "Unable to download data to process.", "", false, false);
                        return;
                    } 
				}
				else
				{
					h.MessageBox(sender, "Source file cannot be found.", "", false, false);
					return;
				}
			}
			if (string.IsNullOrEmpty(txtSave.StringValue))
			{
				h.MessageBox(sender, "Save file cannot be left blank.", "", false, false);
				return;
			}
			// Compares the two field texts exactly as typed.
			if (txtSource.StringValue == txtSave.StringValue)
			{
				h.MessageBox(sender, "Source file and save file cannot point to the same file.", "", false, false);
				return;
			}
			if (cmbFunctionList.SelectedIndex < 0)
			{
				h.MessageBox(sender, "A Processing operation must be selected.", "Action not Selected", false, false);
				return;
			}

			ExecuteProcess();
		}

		/// <summary>
		/// The while loop runs once in the normal case. Its only continue is the MarcBreaker retry
		/// on -5000, which first sets bReadStrict, so a second pass cannot retry again. Every other
		/// path ends at the final break or at a return, and an early return leaves txtResults as it
		/// was.
		/// </summary>
		private void ExecuteProcess()
		{
			helpers h = new helpers();
			txtResults.BackgroundColor = pStartResultColor;
			string sFunctionNode = string.Empty;
			if (cmbFunctionList.SelectedIndex >= 0)
			{
				sFunctionNode = cmbFunctionList.SelectedValue.ToString();
			}


			// Declared outside the loop so that the retry pass sees true.
			bool bReadStrict = false;
			while (true)
			{
				int nReturn = 0;
				int nResult = 0;
				int nCount = 0;
				string sXSLErrorMessage = string.Empty;
				string sSource = txtSource.StringValue;
				string sDest = txtSave.StringValue;
				bool bUseRemote = false;
				string sEncoding = "";
				// A fresh engine is made on each pass, so the retry starts clean apart from the
				// READMARC_UNSAFE flag set below.
				mengine60.mengine60 objengine = h.CreateMARCEngine();
				DateTime dtStart = new DateTime();
				DateTime dtEnd = new DateTime();
				TimeSpan tsProcess = new TimeSpan();
				sEncoding = cmb_file_encoding.StringValue.ToLower();
				// Combo entries other than "marc8", "utf8" or a bare number that carry a label
				// before a parenthesis keep only the text before the character that precedes "(",
				// trimmed. For "abc (x)", IndexOf("(") is 4 and Substring(0, 3) gives "abc".
				if (sEncoding != "marc8" && sEncoding != "utf8" && !h.IsNumeric(sEncoding, "") && sEncoding.IndexOf("(") > 0)
				{
					// With the combo's own entries, "1252 (western european)" has "(" at index 5,
					// and Substring(0, 4) gives "1252".
					sEncoding = sEncoding.Substring(0, sEncoding.IndexOf("(") - 1).Trim();
				}


				//process the file
				switch (sFunctionNode.ToLower())
				{
					case "marcbreaker":
						if (bReadStrict)
						{
							objengine.READMARC_UNSAFE = bReadStrict;
						}
						dtStart = DateTime.Now;
						var nTransFlag = string.Empty;
						// The diacritics setting defaults to "1", and any codepage encoding forces
						// it to "0". It decides the ReadMarc mode only when neither checkbox is
						// on.
						cxmlini.GetSettings(h.XMLPath(), "settings", "diacritics", "1", ref nTransFlag);
						if (sEncoding != "marc8" && sEncoding != "utf8")
						{
							nTransFlag = "0";
						}
						// ckMARC8 wins over ckUTF8 when both are checked. The last argument picks
						// the engine's mode.
						if (ckMARC8.State == NSCellStateValue.On)
						{
							nResult = objengine.ReadMarc(ref sSource, ref sDest, out nReturn, 5);
						}
						else if (ckUTF8.State == NSCellStateValue.On)
						{
							if (sEncoding != "marc8" && sEncoding != "utf8")
							{
								try
								{
									// If the text is not a number or not a known codepage, the
									// exception is swallowed and the engine keeps its default
									// encoding.
									objengine.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(sEncoding));
								}
								catch { }
							}
							nResult = objengine.ReadMarc(ref sSource, ref sDest, out nReturn, 4);
						}
						else if (nTransFlag == "0")
						{
							nResult = objengine.ReadMarc(ref sSource, ref sDest, out nReturn, 2);
						}
						else
						{
							nResult = objengine.ReadMarc(ref sSource, ref sDest, out nReturn);
						}
						// -5000 makes one retry with READMARC_UNSAFE set on a new engine. nResult
						// is reset so nothing from the failed pass is reported.
						if (nReturn == -5000 && bReadStrict == false)
						{
							bReadStrict = true;
							nResult = 0;
							continue;
						}
						// ReadMarc's return value is the record count shown in the result message.
						nCount = nResult;
						dtEnd = DateTime.Now;
						break;
					case "marcmaker":
						dtStart = DateTime.Now;
						if (ckMARC8.State == NSCellStateValue.On)
						{
							// Same checkbox order as MarcBreaker: MARC8 first, then UTF8, then the
							// engine default.
							nResult = objengine.ReadMnemonic(ref sSource, ref sDest, out nReturn, 3);
						}
						else if (ckUTF8.State == NSCellStateValue.On)
						{
							nResult = objengine.ReadMnemonic(ref sSource, ref sDest, out nReturn, 2);
						}
						else
						{

							nResult = objengine.ReadMnemonic(ref sSource, ref sDest, out nReturn);
						}

						nCount = nResult;
						dtEnd = DateTime.Now;
						break;
					case "marc=>marcxml":
						dtStart = DateTime.Now;
						nResult = ProcessMARCXML(sSource, sDest, out nReturn, sEncoding);
						dtEnd = DateTime.Now;
						nCount = nResult;
						break;
					case "marcxml=>marc":
						dtStart = DateTime.Now;
						nResult = ProcessXMLMARC(sSource, sDest, out nReturn);
						dtEnd = DateTime.Now;
						// -1000 is this method's marker for "count unknown". The report then says
						// records were processed without giving a number.
						nCount = -1000;
						break;
					case "marc=>json":
						dtStart = DateTime.Now;
						nResult = objengine.ReadMARCtoJSON(ref sSource, ref sDest, out nReturn);
						dtEnd = DateTime.Now;
						nCount = nResult;
						break;
					case "json=>marc":
						dtStart = DateTime.Now;
						nResult = objengine.ReadJSONtoMARC(ref sSource, ref sDest, out nReturn);
						dtEnd = DateTime.Now;
						nCount = nResult;
						break;
					case "xml=>json":
						dtStart = DateTime.Now;
						// The return value is not kept. Only nReturn decides between error and
						// success.
						objengine.ReadXMLtoJSON(ref sSource, ref sDest, out nReturn);
						dtEnd = DateTime.Now;
						nCount = -1000;
						break;
					case "json=>xml":
						dtStart = DateTime.Now;
						objengine.ReadJSONtoXML(ref sSource, ref sDest, out nReturn);
						dtEnd = DateTime.Now;
						nCount = -1000;
						break;
					// Pairs each Work element with the Instance that shares its rdf:about once the
					// suffix is stripped, so "abc#Work" and "abc#Instance" both key to "abc".
					// Whichever arrives first waits in its dictionary until its partner arrives,
					// then the pair is wrapped and written, and the entry is removed. Unpaired
					// elements are never written.
					case "bibframe rdf=>marc":
						dtStart = DateTime.Now;
						System.IO.StreamWriter sw = null;
						try
						{
							// The output is overwritten, not appended, and written with codepage
							// 1252.
							sw = new System.IO.StreamWriter(sDest, false, System.Text.Encoding.GetEncoding(1252));
							Dictionary<string, string> works = new Dictionary<string, string>();
							Dictionary<string, string> instances = new Dictionary<string, string>();
							// Opening tag with the namespaces each record needs. The closing tag
							// is added per record.
							string rdf_struct = "<rdf:RDF xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\" xmlns:bflc=\"http://id.loc.gov/ontologies/bflc/\" xmlns:madsrdf=\"http://www.loc.gov/mads/rdf/v1#\" xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:rdfs=\"http://www.w3.org/2000/01/rdf-schema#\">";
							XmlTextReader reader = null;
							try
							{
								reader = new XmlTextReader(sSource);
								// With XmlResolver null, the reader fetches no external DTDs or
								// entities.
								reader.XmlResolver = null;
							}
							catch (Exception ex)
							{
								// A reader that cannot be created closes the writer and returns
								// before any result text is written.
								sw.Close();
								h.MessageBox(this, ex.ToString(), "", false, false);
								return;
							}
							bool ucs = false;
							// ucs is true only when ckMARC8 is checked, and it is passed to every
							// ProcessBibFrameRecord call.
							if (ckMARC8.State == NSCellStateValue.On)
							{
								ucs = true;
							}
							// ReadOuterXml leaves the reader on the next node, so a Work or
							// Instance it lands on is taken without another Read.
							while ((reader.NodeType == XmlNodeType.Element && (reader.LocalName == "Work" || reader.LocalName == "Instance")) || reader.Read())
							{
								if (reader.NodeType == XmlNodeType.Element)
								{
									if (reader.LocalName == "Work")
									{
										string about = reader.GetAttribute("rdf:about");
										about = about.Replace("#Work", "");
										string xml = reader.ReadOuterXml();

										if (instances.ContainsKey(about))
										{
											//process this record
											string record = rdf_struct + "\n" + xml + "\n" + instances[about] + "</rdf:RDF>";
											h.ProcessBibFrameRecord(record, sw, ucs, out nReturn);
											instances.Remove(about);
										}
										else
											works.Add(about, xml);
									}
									if (reader.LocalName == "Instance")
									{
										string about = reader.GetAttribute("rdf:about");
										about = about.Replace("#Instance", "");
										string xml = reader.ReadOuterXml();

										if (works.ContainsKey(about))
										{
											//process this record
											string record = rdf_struct + "\n" + works[about] + "\n" + xml + "</rdf:RDF>";
											h.ProcessBibFrameRecord(record, sw, ucs, out nReturn);
											works.Remove(about);
										}
										else
											instances.Add(about, xml);
									}
								}
							}

							sw.Close();
							reader.Close();
							dtEnd = DateTime.Now;
							tsProcess = dtEnd.Subtract(dtStart);
							// nReturn holds the status of the last ProcessBibFrameRecord call, or
							// 0 if no pair was written.
							nCount = -1000;
						}
						catch (Exception ex)
						{
							if (sw != null)
							{
								sw.Close();
							}
							// After the message, the case falls through to the normal report,
							// using whatever nReturn holds.
							h.MessageBox(this, ex.ToString(), "", false, false);
						}

						dtEnd = DateTime.Now;
						break;
					default:
						helpers.xml_funct myfunct = new helpers.xml_funct();
						// User functions are found by the exact combo text, which is the
						// sortedList key BuildList added.
						myfunct = (helpers.xml_funct)sortedList[cmbFunctionList.SelectedValue.ToString()];
						if (myfunct.getRemote.ToLower() == "yes")
						{
							bUseRemote = true;
						}
						// A .xprofile path runs the profile wizard. Every other function is routed
						// by its start and end types.
						if (myfunct.spath.ToLower().EndsWith(".xprofile"))
						{
							dtStart = DateTime.Now;
							nResult = ProcessProfileWizard(myfunct);
							// A failed profile has shown its error in the results field.
							if (nResult < 0)
							{
								// Returning here keeps the wizard's red error text, which the
								// report below would otherwise overwrite.
								return;
							}
							dtEnd = DateTime.Now;
							// The wizard gives no error code out, so nReturn stays 0 and the count
							// is reported.
							nCount = nResult;
						}
						else if (myfunct.start == helpers.xml_type.marc && myfunct.end == helpers.xml_type.xmlmarc)
						{
							dtStart = DateTime.Now;
							nResult = ProcessMARCXML(sSource, sDest, out nReturn, sEncoding);
							dtEnd = DateTime.Now;
							nCount = nResult;
						}
						else if (myfunct.start == helpers.xml_type.xmlmarc && myfunct.end == helpers.xml_type.marc)
						{
							dtStart = DateTime.Now;
							nResult = ProcessXMLMARC(sSource, sDest, out nReturn);
							dtEnd = DateTime.Now;
							nCount = -1000;
						}
						else
						{
							// An lEngine of 0 defers to the xslt_engine setting (default "msxml"),
							// where only "saxon" picks SAXON. An lEngine of 1 picks MSXML, and any
							// other value picks SAXON.
							string nFlag = "";
							if (myfunct.lEngine == 0)
							{
								cxmlini.GetSettings(h.XMLPath(), "settings", "xslt_engine", "msxml", ref nFlag);
								if (nFlag.ToLower() == "saxon")
								{
									objengine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
								}
								else
								{
									objengine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
								}
							}
							else
							{
								if (myfunct.lEngine == 1)
								{
									objengine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;
								}
								else
								{
									objengine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
								}
							}
							if (myfunct.start == helpers.xml_type.marc && myfunct.end == helpers.xml_type.other)
							{
								string spath = myfunct.spath;
								// If the stored stylesheet path is gone, the same file name is
								// tried under XSLTPath(). For example, "/old/t.xsl" becomes
								// XSLTPath() + "t.xsl". If neither exists, the run stops with a
								// message.
								if (!File.Exists(spath))
								{
									string sLocalPath = Path.GetFileName(spath);
									sLocalPath = h.XSLTPath() + sLocalPath;
									if (File.Exists(sLocalPath))
									{
										spath = sLocalPath;
									}
									else
									{
										h.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xml function list", "XSLT Processing Error", false, false);
										return;
									}
								}
								// The status text is set before the long engine call, which
								// replaces it in the report.
								txtResults.StringValue = "Processing file...please wait.";

								dtStart = DateTime.Now;
								if (sEncoding != "marc8" && sEncoding != "utf8")
								{
									try
									{
										objengine.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(sEncoding));
									}
									catch { }
								}
								nResult = objengine.ReadMARCtoXML(ref sSource, ref sDest, ref spath, bUseRemote, out nReturn);

								dtEnd = DateTime.Now;
								// On failure, the engine's XSLT error text is kept and is shown in
								// place of the TranslateError text.
								if (nReturn < 0)
								{
									sXSLErrorMessage = objengine.XSLTError;
								}
								else
								{
									nCount = -1000;
								}
							}
							else
							{
								// Handles MARCXML or other XML in and other XML or MARCXML out, as
								// a single stylesheet pass.
								if ((myfunct.start == helpers.xml_type.xmlmarc || myfunct.start == helpers.xml_type.other) && (myfunct.end == helpers.xml_type.other || myfunct.end == helpers.xml_type.xmlmarc))
								{
									string spath = myfunct.spath;
									if (!File.Exists(spath))
									{
										string sLocalPath = Path.GetFileName(spath);
										sLocalPath = h.XSLTPath() + sLocalPath;
										if (File.Exists(sLocalPath))
										{
											spath = sLocalPath;
										}
										else
										{
											h.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error", false, false);
											return;
										}
									}
									txtResults.StringValue = "Processing file...please wait.";
									h.DoEvents();

									dtStart = DateTime.Now;
									nResult = objengine.ReadXMLtoXML(ref sSource, ref sDest, ref spath, bUseRemote, out nReturn, null, null);
									dtEnd = DateTime.Now;
									tsProcess = dtEnd.Subtract(dtStart);
									nCount = -1000;
								}
								else
								{
									// JSON to XML runs as two steps: JSON to a temp XML file, then
									// the stylesheet from that file to the save file.
									if (myfunct.start == helpers.xml_type.json && (myfunct.end == helpers.xml_type.xmlmarc || myfunct.end == helpers.xml_type.other))
									{
										string spath = myfunct.spath;
										if (!File.Exists(spath))
										{
											string sLocalPath = Path.GetFileName(spath);
											sLocalPath = h.XSLTPath() + sLocalPath;
											if (File.Exists(sLocalPath))
											{
												spath = sLocalPath;
											}
											else
											{
												h.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error", false, false);
												return;
											}
										}
										txtResults.StringValue = "Processing file...please wait.";


										dtStart = DateTime.Now;
										string spath1 = h.GenerateTempFile();
										// A false return shows the error number right away and
										// skips the common report.
										if (!objengine.ReadJSONtoXML(ref sSource, ref spath1, out nReturn))
										{
											var dtEnd1 = DateTime.Now;
											tsProcess = dtEnd1.Subtract(dtStart);
											txtResults.StringValue = "Error processing file: Error number: " + nReturn.ToString();
											return;
										}
										else
										{
											h.GenerateTempFile();

											nResult = objengine.ReadXMLtoXML(ref spath1, ref sDest, ref spath, out nReturn, null);
											dtEnd = DateTime.Now;
											if (nReturn < 0)
											{
												sXSLErrorMessage = objengine.XSLTError;
											}
											else
											{
												nCount = -1000;
											}
										}
									}
									else if (myfunct.start == helpers.xml_type.json && myfunct.end == helpers.xml_type.marc)
									{
                                        string spath = myfunct.spath;
                                        if (!File.Exists(spath))
                                        {
                                            string sLocalPath = Path.GetFileName(spath);
                                            sLocalPath = h.XSLTPath() + sLocalPath;
                                            if (File.Exists(sLocalPath))
                                            {
                                                spath = sLocalPath;
                                            }
                                            else
                                            {
                                                h.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error", false, false);
                                                return;
                                            }
                                        }
                                        txtResults.StringValue = "Processing file...please wait.";

                                        dtStart = DateTime.Now;
                                        string tmp1 = h.GenerateTempFile();
                                        if (!objengine.ReadJSONtoXML(ref sSource, ref tmp1, out nReturn))
                                        {
                                            var dtEnd1 = DateTime.Now;
                                            tsProcess = dtEnd1.Subtract(dtStart);
                                            txtResults.StringValue = "Error processing file: Error number: " + nReturn.ToString();
                                            return;
                                        }
                                        else
                                        {
                                            string tmp2 = h.GenerateTempFile();

                                            nResult = objengine.ReadXMLtoXML(ref tmp1, ref tmp2, ref spath, out nReturn, null);
                                            // The stylesheet stage is judged by its return value.
                                            // A negative one stops with the error number from
                                            // nReturn.
                                            if (nResult < 0)
                                            {
                                                dtEnd = DateTime.Now;
                                                tsProcess = dtEnd.Subtract(dtStart);
                                                txtResults.StringValue = "Error processing file: Error number: " + nReturn.ToString();
                                                return;
                                            }

                                            //Now we need to process this file to MARCXML

                                            if (myfunct.toMarc8.ToLower() == "yes")
                                            {
                                                ckMARC8.State = NSCellStateValue.On;
                                                ckMARC8.Enabled = true;
                                            }

                                            ProcessXMLMARC(tmp2, sDest, out nReturn);

                                            if (myfunct.toMarc8.ToLower() == "yes")
                                            {
                                                ckMARC8.State = NSCellStateValue.Off;
                                                ckMARC8.Enabled = false;
                                            }

                                            dtEnd = DateTime.Now;
                                            if (nReturn < 0)
                                            {
                                                sXSLErrorMessage = objengine.XSLTError;
                                            }
                                            else
                                            {
                                                nCount = -1000;
                                            }
                                        }
                                    }
									else if (myfunct.start == helpers.xml_type.other && myfunct.end == helpers.xml_type.marc)
									{
										string sMARCXMLXslt = "";
										cxmlini.GetSettings(h.XMLPath(), "xslt", "marcxml", "", ref sMARCXMLXslt);
										sMARCXMLXslt = sMARCXMLXslt.Replace("{XSLT}", h.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));

										string spath = myfunct.spath;
										if (!File.Exists(spath))
										{
											string sLocalPath = Path.GetFileName(spath);
											sLocalPath = h.XSLTPath() + sLocalPath;
											if (File.Exists(sLocalPath))
											{
												spath = sLocalPath;
											}
											else
											{
												h.MessageBox(this, "Unable to locate the XSLT function path set to: " + spath + "\nYou can reset the XSLT path by modifying the xsml function list", "XSLT Processing Error", false, false);
												return;
											}
										}

										txtResults.StringValue = "Processing file...please wait.";

										dtStart = DateTime.Now;
										// toMarc8 "yes" passes mode 3 and anything else passes
										// mode 1.
										if (myfunct.toMarc8.ToLower() == "yes")
										{
											nResult = objengine.ReadXMLtoMARC(ref sSource, ref sDest, ref spath, ref sMARCXMLXslt, bUseRemote, out nReturn, 3, null);
										}
										else
										{
											nResult = objengine.ReadXMLtoMARC(ref sSource, ref sDest, ref spath, ref sMARCXMLXslt, bUseRemote, out nReturn, 1, null);
										}
										dtEnd = DateTime.Now;
										if (nReturn < 0)
										{
											sXSLErrorMessage = objengine.XSLTError;
										}
										else
										{
											nCount = -1000;
										}
									}
								}
							}
						}
						break;
				}


				string retValue = string.Empty;

				// A negative nReturn from any branch is an error. The XSLT message is used when
				// one was kept, otherwise the code and its TranslateError text.
				if (nReturn < 0)
				{
					if (!string.IsNullOrEmpty(sXSLErrorMessage))
					{
						retValue = sXSLErrorMessage;
					}
					else
					{
						retValue = "Error Number: " + nReturn.ToString() + "  " + TranslateError(nReturn);
					}
				}
				else
				{
					tsProcess = dtEnd.Subtract(dtStart);
					// When the engine used its error handler, the count is still reported, but the
					// field turns red until the next run restores pStartResultColor.
					if (objengine.UsedErrorHander)
					{
						retValue = nCount.ToString() + " processed in " + tsProcess.TotalSeconds.ToString("0.000000") + " seconds.  Some records appear to be invalid and were processed using MarcEdit's loose breaking algorithm.  It's recommended that you use the MarcValidator to identify the invalid records.";
						txtResults.BackgroundColor = NSColor.Red;
					}
					else
					{
						// With nCount 120 and 1.5 seconds, this gives "120 processed in 1.500000
						// seconds." A count of 0 leaves retValue empty, which clears the field.
						if (nCount > 0)
						{
							retValue = nCount.ToString() + " processed in " + tsProcess.TotalSeconds.ToString("0.000000") + " seconds.";
						}
						else if (nCount == -1000)
						{
							retValue = "Records have been processed in " + tsProcess.TotalSeconds.ToString("0.000000") + " seconds.";
						}
					}
				}

				// Edit Records is turned on only after MarcBreaker reports records, and it is
				// turned off after every other run.
				if (nCount > 0 && sFunctionNode.ToLower() == "marcbreaker")
				{
					cmdEditRecords.Enabled = true;
				}
				else
				{
					cmdEditRecords.Enabled = false;
				}

				txtResults.StringValue = retValue;
				break;

			}
		}


		/// <summary>
		/// Runs a profile: it finds the delimiter file, writes the profile's mnemonic output to a
		/// temp file, and converts that file according to the function's end type. It returns the
		/// converted count, 0 when the end type is neither MARC nor MARCXML, or -1 after showing
		/// the profile error.
		/// </summary>
		private int ProcessProfileWizard(helpers.xml_funct myfunct)
		{
			var h = new helpers();
			string sLimiters = h.ConfigPath() + "delimited_filing_chars.txt";
			string sDestination = txtSave.StringValue;
			string sSource = txtSource.StringValue;
			int lError = 0;

			// The config folder is tried first, then the shadow folder. If neither has the file,
			// null is passed to ProcessProfile.
			if (!File.Exists(sLimiters))
			{
				sLimiters = h.ShadowPath() + "delimited_filing_chars.txt";
				if (!File.Exists(sLimiters))
				{
					sLimiters = null;
				}
			}

			meparsemarkup.delimitedText objParse = new meparsemarkup.delimitedText();
			// The status event is subscribed to, but the handler does nothing.
			objParse.UpdateStatus += new meparsemarkup.ProcessedRecord(this.ObjParse_UpdateStatus);

			DateTime timea = DateTime.Now;
			DateTime timeb = DateTime.Now;
			int Result = 0;

			string sTempFile = h.GenerateTempFile();
			// A profile failure shows LastError on one line in red, and -1 is returned.
			if (!objParse.ProcessProfile(sSource, sTempFile, myfunct.spath, sLimiters))
			{
				txtResults.TextColor = NSColor.Red;
				txtResults.StringValue = "Error: " + objParse.LastError.Replace("\n", " ");
				Result = -1;
			}
			else
			{
				var objDelimitedEngine = h.CreateMARCEngine();

				// end marc writes MARC directly from the generated mnemonic file. xmlmarc goes
				// mnemonic to MARC in a temp file and then to MARCXML. Any other end type leaves
				// Result at 0.
				if (myfunct.end == helpers.xml_type.marc)
				{
					Result = objDelimitedEngine.ReadMnemonic(ref sTempFile, ref sDestination, out lError);
				}
				if (myfunct.end == helpers.xml_type.xmlmarc)
				{
					string tempFile = h.GenerateTempFile();
					Result = objDelimitedEngine.ReadMnemonic(ref sTempFile, ref tempFile, out lError);
					// The first call's count is overwritten, so Result and lError reflect the
					// MARCXML step only.
					Result = objDelimitedEngine.ReadMARCXML(ref tempFile, ref sDestination, clsGlobal.UseNamespace, out lError);
				}
				timeb = DateTime.Now;
			}
			return Result;
		}

		private void ObjParse_UpdateStatus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Turns engine error codes into text, and returns an empty string for any code not listed.
		/// Code -7 also unhides ckTruncateRecords as a side effect.
		/// </summary>
		private string TranslateError(int err)
		{
			switch (err)
			{
				case -1:
					return "Dependency or object could not be initialized.";
				case -2:
					return "File permissions error related to the source or dest. file.";
				case -3:
					return "Undefined Filetype.";
				case -4:
					return "File cannot be located.";
				case -5:
					return "Source or Dest. file is marked as readonly.";
				case -6:
					return "XSLT processing error.";
				case -7:
					ckTruncateRecords.Hidden = false;
					return "Record too large error (larger than 99,999 bytes).";
				case -8:
					return "Directory is not valid.";
				case -9:
					return "Cannot create a directory.";
				case -10:
					return "XSLT file/variable not defined.";
				case -11:
					return "Invalid File format.";
				case -500:
					return "Generic Error (unknown)";
				case -100:
					return "Malformed process.  Format or object undefined.";
				case -99:
					return "Undefined error reported.";
				default:
					return "";
			}
		}
		#endregion

		#region Processing
		/// <summary>
		/// With the default "marc8", or "utf8", no codepage is set. Any other value is taken as a
		/// codepage number, and one that is not is ignored.
		/// </summary>
		private int ProcessMARCXML(string sSource, string sDest, out int lError, string sEncoding = "marc8")
		{
			var h = new helpers();
			// A new engine is made per call, so a codepage set here does not carry over to other
			// conversions.
			var objMARCXML = h.CreateMARCEngine();
			if (sEncoding != "marc8" && sEncoding != "utf8")
			{
				try
				{
					objMARCXML.UserDefined_Encoding = System.Text.Encoding.GetEncoding(Convert.ToInt32(sEncoding));
				}
				catch { }
			}
			return objMARCXML.ReadMARCXML(ref sSource, ref sDest, true, out lError);
		}
		/// <summary>
		/// Only ckMARC8's checked state selects mode 3, which is why the JSON to MARC branch
		/// toggles that box around its call.
		/// </summary>
		private int ProcessXMLMARC(string sSource, string sDest, out int lError)
		{
			var h = new helpers();
			int transResult = 0;

			var objMARCXML = h.CreateMARCEngine();

			if (ckMARC8.State == NSCellStateValue.On)
			{
				transResult = objMARCXML.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError, 3);
			}
			else
			{
				transResult = objMARCXML.ReadMARCXMLtoMARC(ref sSource, ref sDest, out lError);
			}

			return transResult;
		}
		#endregion

		//Events
		private void cmdClose_Activated(object sender, EventArgs e)
		{
            
			Close();
		}

		/// <summary>
		/// Rebuilds the function list from scratch. The nine built-ins always take indices 0 to 8,
		/// which the index checks in cmbFunctionList_Activated depend on. User functions from
		/// function_list.dat follow in sortedList key order. If the file is absent, only the
		/// built-ins appear.
		/// </summary>
		internal void BuildList()
		{
			helpers h = new helpers();
			string[] nodes = new string[8];
			string sFunctionList = h.ConfigPath() + "function_list.dat";

			string node = string.Empty;
			int i = 0;
			helpers.xml_funct xmlfunct = new helpers.xml_funct();
			xmllist.Clear();
			sortedList.Clear();

            //Clear the list, build the list.
			cmbFunctionList.RemoveAll();
            cmbFunctionList.Add(NSObject.FromObject("MarcBreaker"));
            cmbFunctionList.Add(NSObject.FromObject("MarcMaker"));
            cmbFunctionList.Add(NSObject.FromObject("MARC=>MARCXML"));
            cmbFunctionList.Add(NSObject.FromObject("MARCXML=>MARC"));
            cmbFunctionList.Add(NSObject.FromObject("MARC=>JSON"));
            cmbFunctionList.Add(NSObject.FromObject("JSON=>MARC"));
            cmbFunctionList.Add(NSObject.FromObject("XML=>JSON"));
            cmbFunctionList.Add(NSObject.FromObject("JSON=>XML"));
            cmbFunctionList.Add(NSObject.FromObject("BIBFrame RDF=>MARC"));

			if (File.Exists(sFunctionList))
			{
				// The file is read as UTF-8, one function per non-blank line.
				StreamReader oRead = new StreamReader(sFunctionList, System.Text.Encoding.UTF8);
				while (oRead.Peek() > -1)
				{
					node = oRead.ReadLine();
					if (node.Trim().Length > 0)
					{
						// Each line is tab-separated: name, path, start type, end type, toMarc8,
						// getRemote, engine. Each line starts from empty slots, so the null checks
						// cover the columns a short line does not reach.
						nodes = new string[8];
						// A line with more than eight tab fields makes CopyTo throw.
						node.Split('\t').CopyTo(nodes, 0);
						xmlfunct.sname = nodes[0];
						// The {XSLT} token expands to XSLTPath() without its trailing separator.
						xmlfunct.spath = nodes[1].Replace("{XSLT}", h.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
                        // Convert.ToInt32 gives 0 for a null (missing) column and throws on text
                        // that is not numeric.
                        xmlfunct.start = (helpers.xml_type)Convert.ToInt32(nodes[2]);
                        xmlfunct.end = (helpers.xml_type)Convert.ToInt32(nodes[3]);

						if (nodes[4] == null) { nodes[4] = string.Empty; }
						if (nodes[5] == null) { nodes[5] = string.Empty; }
						// A missing engine column becomes 0, which makes ExecuteProcess follow the
						// xslt_engine setting.
						if (nodes[6] == null) { nodes[6] = "0"; }


						xmlfunct.toMarc8 = nodes[4];
						xmlfunct.getRemote = nodes[5];
						xmlfunct.lEngine = Convert.ToInt32(nodes[6]);

                        // A duplicate name gets "_" and the count of lines added so far. The third
                        // line named "A", when "A" already exists, becomes "A_2". If that name is
                        // also taken, Add throws.
                        if (this.sortedList.IndexOfKey(xmlfunct.sname) > -1)
						{
							xmlfunct.sname = xmlfunct.sname + "_" + i.ToString();
						}
						sortedList.Add(xmlfunct.sname, xmlfunct);
						xmllist.Add(xmlfunct);
						i++;
					}
				}

				if (sortedList.Count > 0)
				{
					// Keys are copied out so the combo gets them in the SortedList's key order.
					string[] keys = new string[sortedList.Count];
					sortedList.Keys.CopyTo(keys, 0);
					foreach (string key in keys)
					{
						cmbFunctionList.Add(NSObject.FromObject(key));
					}
				}
				oRead.Close();
			}
		}
	}
}
