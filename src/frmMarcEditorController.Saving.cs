/*
 * Writes the editor's records back to disk, either as mnemonic text or converted through the MARC
 * engine into MARC, MARCXML, MODS or RDF. When a file is paged (File_Positions is non-empty),
 * Consolidate_TempFiles rebuilds the whole file. It takes pages that were loaded and edited from
 * the temp files named in Page_Table, and copies every other page's range from the source file.
 * SaveAsLogic and SaveFile share paging state: Page_Table, MaxPage, TotalRecords, CurrentPage, the
 * pback_ counters, gModFile, Loaded_File, txt_change and manual_change. Both call CheckChanges
 * first when edits are pending and reset that state after writing. RecordCount_Legacy builds the
 * page ranges in File_Positions, and small stream helpers open readers and writers by encoding
 * name.
 */
using AppKit;
using System;
using Foundation;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MarcEdit.Essentials;
using System.Collections;
using Interfaces;
using FormatHandler;

namespace Mac_MarcEdit {
	public partial class frmMarcEditorController : NSWindowController, IHost {
		#region Form Controls/Methods

		#region Private Functions
		/// <summary>
		/// Builds the merged output in a fresh temp file and then puts it in place of sfilename.
		/// When AutoSave is true, page temp files and Page_Table are left intact.
		/// </summary>
		private void Consolidate_TempFiles(string ssource, string sfilename, int recs_per_page, bool AutoSave = false) {
			helpers help = new helpers();
			string enableMode = "";
			// The setting defaults to "0", so the legacy byte-offset path runs only when it is
			// explicitly set to "1".
			cxmlini.GetSettings(help.XMLPath(), "settings", "enable_legacy_paging", "0",ref enableMode);
			if (enableMode == "1")
			{
				Consolidate_TempFiles_Legacy(ssource, sfilename, recs_per_page);
				return;
			}

			// The line separator as code page 1252 bytes; on macOS Environment.NewLine is "\n", so
			// this is a single byte.
			byte[] newline = System.Text.Encoding.GetEncoding(1252).GetBytes(Environment.NewLine);
			int start_line = -1;
			int end_line = -1;
			bool found_line = false;
			int last_page;
			int line_pos = -1;

			// With no page loaded there is nothing to merge, and the whole source is normalized
			// straight into the target.
			if (Page_Table.Count > 0) {
				string target_file = help.GenerateTempFile();

				FileStream fs = new System.IO.FileStream(ssource, System.IO.FileMode.Open, FileAccess.Read);
				FileStream fsWriter = new System.IO.FileStream(target_file, System.IO.FileMode.Create, FileAccess.ReadWrite);
				byte[] bfr;
				int bytesRead = 0;

				last_page = File_Positions.Count - 1;
				// One reader is shared by every GetLines call and only moves forward, so pages
				// must be visited in File_Positions order; line_pos carries the reader's position
				// between calls.
				StreamReader sr = new StreamReader(fs, this.pEncoding, false);

				for (int i = 0; i < File_Positions.Count; i++) {
					Page_Positions p = (Page_Positions)File_Positions[i];

					// A range of unloaded lines starts at the first page seen since the last
					// write.
					if (start_line == -1) {
						start_line = (int)p.start_position;
					}


					// Page_Table is keyed by the page index as a string, and a null entry means
					// that page has no temp file.
					if (Page_Table[(i + 1).ToString()] == null && i != last_page) {
						
						//If file processing is steady, we can get large with our chunks to improve performance
						//null means that it was unloaded - so we probably can load give me more records
						end_line = (int)p.end_position;
						if (end_line - start_line >= 50000000)
							found_line = true;

					} else if (i == last_page) {
						end_line = (int)p.end_position;
						found_line = true;
					}

					// Because end_line and found_line are set here for every page, an unloaded
					// page is copied on the same iteration it is visited.
					end_line = (int)p.end_position;
					found_line = true;

					
					// A loaded page's temp file holds its current text and is read whole into
					// memory. Clearing start_line and end_line keeps the source reader's range
					// from covering it.
					if (Page_Table[(i).ToString()] != null) {
						//This means the page is loaded - so we can just write this to the file
						//Kill start and end positions - this is being handled in the loaded file now!
						start_line = -1;
						end_line = -1;
						FileStream fsm = new System.IO.FileStream(Page_Table[i.ToString()].ToString(), System.IO.FileMode.Open, FileAccess.Read);
						bfr = new byte[fsm.Length];
						bytesRead = fsm.Read(bfr, 0, (int)fsm.Length);
						fsm.Close();
						try {
							// The page file is kept on autosave because Page_Table is not cleared
							// in that case; failure to delete it is ignored.
							if (!AutoSave)
								File.Delete(Page_Table[i.ToString()].ToString());
						} catch {}

						byte[] dataToWrite = StringNormalizations.WrapNormalization(bfr, pEncoding, bytesRead);
						fsWriter.Write(dataToWrite, 0, dataToWrite.Length);
						
						try {
							// With NewLine "\n", the last two bytes are compared with "\n\n". A
							// page ending "...\n" gets one more "\n" so that a blank line
							// separates it from the next page.
							if (dataToWrite.Length > newline.Length + 1) {
								// This tail check reads newline.Length + 1 bytes; a page that
								// already ends with a blank line gets no second separator.
								string tail = System.Text.Encoding.GetEncoding(1252).GetString(dataToWrite, dataToWrite.Length - (newline.Length + 1), newline.Length + 1);
								if (tail != "\n" + Environment.NewLine)
									fsWriter.Write(newline, 0, newline.Length);
							}
						} catch {}
						fsWriter.Flush();
					} else if (found_line) {
						//If not, we need to cross reference the page table
						//to see where we are at.
						Tuple<string, int> result = GetLines(sr, start_line, end_line, line_pos);
						line_pos = result.Item2;
						bfr = pEncoding.GetBytes(result.Item1);
						
						byte[] dataToWrite = StringNormalizations.WrapNormalization(bfr, pEncoding, bfr.Length);
						fsWriter.Write(dataToWrite, 0, dataToWrite.Length);
						try {
							if (dataToWrite.Length > newline.Length + 1)
							{
								// Only one trailing NewLine is checked here, so text that already
								// ends a line gets no extra separator.
								string tail = System.Text.Encoding.GetEncoding(1252).GetString(dataToWrite, dataToWrite.Length - (newline.Length), newline.Length);
								if (tail != Environment.NewLine)
									fsWriter.Write(newline, 0, newline.Length);
							}

						} catch {}
						fsWriter.Flush();

						// Reset so the next unloaded page opens a new range.
						start_line = -1;
						end_line = -1;
					}
					found_line = false;

				}
				fsWriter.Close();
				sr.Close();
				fs.Close();

				// Delete-then-move is tried first; if either step throws, the temp file is copied
				// over the target with overwrite and removal of the temp file is attempted.
				if (File.Exists(sfilename)) {
					try {
						File.Delete(sfilename);
						File.Move(target_file, sfilename);
					} catch {
						File.Copy(target_file, sfilename, true);
						try {
							File.Delete(target_file);
						} catch {}
					}
				} else {
					try {
						File.Move(target_file, sfilename);
					} catch {
						File.Copy(target_file, sfilename, true);
						try {
							File.Delete(target_file);
						} catch {}
					}
				}

				//clear the page table
				if (AutoSave == false) {
					Page_Table.Clear();
				}

			} else {
				// Nothing is written when source and target are the same path, since the file
				// already holds every record.
				if (ssource != sfilename) {
					StringNormalizations.NormalizeFile(ssource, sfilename, pEncoding);
				}
			}
		}

		private Tuple<string, int> GetLines(StreamReader SR, int start_line, int end_line, int current_line) {
			int curr_loc = current_line;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string line = "";
			do {
				line = SR.ReadLine();
				curr_loc += 1;

				if (curr_loc >= start_line && curr_loc <= end_line)
					sb.Append(line + Environment.NewLine);
			} while (curr_loc < end_line);

			return Tuple.Create(sb.ToString(), curr_loc);
		}

		/// <summary>
		/// Writes the editor's current text to sfilename and marks the edit stream as mnemonic.
		/// </summary>
		private void SavePageFile(string sfilename) {
			WriteRichTextStream(rEdit, sfilename, false);
			edit_stream = file_types.mrk;
		}

		/// <summary>
		/// Merges edited records back into a full file. dest_file is walked record by record, with
		/// records split by blank lines, and each record whose index is listed in array_Extract is
		/// replaced by the next record read from load_file. The result goes to a temp file that is
		/// copied over dest_file.
		/// </summary>
		private void SaveExtracted(string load_file, string dest_file) {
			helpers help = new helpers();
			string temp_file = help.GenerateTempFile();
			StreamReader srdest = new StreamReader(dest_file, System.Text.Encoding.GetEncoding(1252));
			StreamReader srload = new StreamReader(load_file, System.Text.Encoding.GetEncoding(1252));
			StreamWriter sw = new StreamWriter(temp_file, false, System.Text.Encoding.GetEncoding(1252));
			array_Extract.Sort();
			int iRec = -1;
			string sbuffer = "";
			string stemp = "";
			// The loop runs once more with stemp null so the final record is flushed.
			while (stemp != null) {
				stemp = srdest.ReadLine();
				// A blank line or the end of the file (null) ends a record.
				if (stemp == null || stemp.Trim().Length == 0) {
					if (sbuffer != "") {
						//Check to see if the record is flagged for editing:
						if (array_Extract.IndexOf(iRec.ToString()) > -1) {
							// Leading blank lines in load_file are skipped, then lines are
							// gathered until a blank line or the last line. If load_file has
							// nothing left, the flagged record is written as an empty line.
							string append_buffer = "";
							string append_temp = "";
							while (srload.Peek() > -1) {
								append_temp = srload.ReadLine();
								if (append_temp.Trim().Length == 0 || srload.Peek() == -1) {
									if (append_temp.Trim().Length > 0) {
										append_buffer = append_buffer + append_temp + Environment.NewLine;
									}
									if (append_buffer != "") {
										sbuffer = append_buffer + Environment.NewLine;
										break;
									}
									if (srload.Peek() != -1) {
										continue;
									} else {
										sbuffer = "";
										break;
									}
								}
								append_buffer = append_buffer + append_temp + Environment.NewLine;
							}
						}
						sw.WriteLine(sbuffer);
						sbuffer = "";
					}
				} else {
					// The check is case-insensitive. iRec starts at -1, so the first leader line
					// makes it 0, matching indices stored as strings in array_Extract.
					if (stemp.ToLower().StartsWith("=ldr") || stemp.ToLower().StartsWith("=000")) {
						iRec++;
					}
					sbuffer = sbuffer + stemp + Environment.NewLine;
				}
			}
			srdest.Close();
			srload.Close();
			sw.Close();

			// array_Extract is cleared only when the copy succeeds; on failure the list stays and
			// a message is shown.
			try {
				System.IO.File.Copy(temp_file, dest_file, true);
				array_Extract = null;
			} catch (Exception) {
				help.MessageBox(this, "An error occurred while saving data back to the original file. Process has been terminated and no data has been modified.", "Save File Error");
			}
		}
		#endregion

		#region Events and Event handlers
		/// <summary>
		/// The timer is paused for the whole save and restarted afterwards, and the automatic
		/// backup is removed once the save has run.
		/// </summary>
		private void MnuFileSaveAs_Activated(object sender, System.EventArgs e)
		{
			this.StopTimer();
			this.SaveAsLogic();
			this.DeleteAutoBackup();
			this.StartTimer();
		}

		/// <summary>
		/// The target comes from user_filename or from the save dialog. An empty name skips
		/// everything and returns true. false is returned only when a MARC engine conversion
		/// reports a non-zero code.
		/// </summary>
		private bool SaveAsLogic(string user_filename = null)
		{
			helpers help = new helpers();
			string defaultDirectory = "";
			string sfilename = "";
			string orgfilename = "";
			string[] file_extensions = new string[] { "mrk", "mrk8", "mrc", "xml", "rdf" };

			if (user_filename == null)
			{
				user_filename = "";
			}

			array_Extract = null;

			if (user_filename != "")
			{
				sfilename = user_filename;
			}
			else
			{
				cxmlini.GetSettings(help.XMLPath(), "settings", "save", help.UserDataPath(), ref defaultDirectory);
				sfilename = help.SaveDialog(this.Window, "Save File", defaultDirectory, file_extensions);
			}

			orgfilename = sfilename;

			//get the file extension to see if we need toprocess the file at all
			if (sfilename.Length != 0)
			{
				//File is being saved as mrc,mrk, or marc8, or rdf - none of these
				//formats save as xml - so we need to treat those scenarios different.
				//the system will save the file as xml, copy that file to savefile for
				//processing, then convert.

				if (sfilename.ToLower().EndsWith("xml") || sfilename.ToLower().EndsWith("mrc") || sfilename.ToLower().EndsWith("rdf")) {
					// For these targets the mnemonic text is first written to a temp file.
					// orgfilename keeps the real destination, which the conversion below writes.
					sfilename = help.GenerateTempFile();
				}

				//Save logic really is a subset of the saving tools, but we need to handle the saving
				//with conversions as well.
				if (File_Positions.Count > 0) {
					//PAGING!!!!!!!
					if (this.txt_change || this.manual_change) {
						// Pending edits are folded into the page files before consolidation reads
						// them.
						CheckChanges();
					}
					string records_per_page = clsGlobal.RECORDS_PER_PAGE;
					string source = Loaded_File;

					// gModFile, when it exists, replaces Loaded_File as the consolidation source.
					// It is deleted and cleared after the save.
					if (this.gModFile != "" && File.Exists(gModFile))
					{
						source = gModFile;
					}
					// Source and target can match only for a mnemonic target. Consolidation then
					// goes through another temp file that is copied onto orgfilename.
					if (source == sfilename)
					{
						sfilename = help.GenerateTempFile();
						Consolidate_TempFiles(source, sfilename, Convert.ToInt32(records_per_page));
						File.Copy(sfilename, orgfilename, true);

						sfilename = orgfilename;
					}
					else
					{
						Consolidate_TempFiles(source, sfilename, Convert.ToInt32(records_per_page));
					}

					//Now delete the old gModFile
					if (gModFile != "" && File.Exists(gModFile))
					{
						File.Delete(gModFile);
						this.gModFile = "";
					}

					this.txt_change = false;
					this.manual_change = false;

					// Paging state is reset and Loaded_File points at the consolidated mnemonic
					// file, which is a temp file for converted formats.
					Page_Table.Clear();
					this.MaxPage = 0;
					this.TotalRecords = 0;
					this.CurrentPage = 0;
					this.gTempSpecial = "";
					this.pback_totalrecords = 0;
					this.pback_maxpage = 0;
					this.pback_currentpage = 0;
					this.Loaded_File = sfilename;
				}
				else
				{
					//NON-PAGING!!!!!
					this.SaveFile(sfilename, false, true);
					// showstatus is false and setFileName is true, so SaveFile itself sets
					// Loaded_File to sfilename.
					Page_Table.Clear();
					this.gTempSpecial = "";
					txt_change = false;
					manual_change = false;
					this.pback_totalrecords = 0;
					this.pback_maxpage = 0;
					this.pback_currentpage = 0;

				}

				// The next Save compiles to the new name only when it is a MARC file.
				previewed_mrc_file_name = orgfilename.ToLower().EndsWith("mrc") ? orgfilename : "";
				//Convert file as needed.
				if (orgfilename.ToLower().EndsWith("mrc"))
				{
					//we need to load the file as mrk, set the file to the new name and make the call
					//to save as mrc
					mengine60.mengine60 marcEngine = help.CreateMARCEngine();
					// ReadMnemonic turns the mnemonic file into MARC at orgfilename. A non-zero
					// code is shown and false returned, skipping the title, status and directory
					// updates.
					int retVal = 0;
					marcEngine.ReadMnemonic(ref sfilename, ref orgfilename, out retVal);
					if (retVal != 0)
					{
						help.MessageBox(this, "Error Number: " + retVal, "");
						return false;
					}

				}
				else if (orgfilename.ToLower().EndsWith("rdf"))
				{
					string err;
					// RDF is produced in three stages: mnemonic to MARC (mfilename), MARC to
					// MARCXML (xfilename), then an XSLT transform into orgfilename.
					string rdfTemp = help.GenerateTempFile();
					File.Copy(sfilename, rdfTemp, true);
					string mfilename = help.GenerateTempFile();
					string xfilename = help.GenerateTempFile();
					string XSLFile = "";

					Int32 retVal = 0;
					mengine60.mengine60 marcEngine = help.CreateMARCEngine();

					marcEngine.ReadMnemonic(ref rdfTemp, ref mfilename, out retVal);
					if (retVal != 0)
					{
						err = "Error Number: " + retVal;
						help.MessageBox(this, err, "");
						return false;
					}
					retVal = 0;


					cxmlini.GetSettings(help.XMLPath(), "xslt", "marcxml", "", ref XSLFile);
					marcEngine.ReadMARCXML(ref mfilename, ref xfilename, clsGlobal.UseNamespace, out retVal);

					if (retVal != 0)
					{
						err = "Error Number: " + retVal;
						help.MessageBox(this, err, "");
						return false;
					}


					Hashtable oParms = new Hashtable();
					// Defaults for the stylesheet, base URI and ID field are passed in as
					// fallbacks, and each can be replaced by the matching bibframe_ setting.
					string XslToSave = string.Concat(help.XSLTPath(), "bibframe2", System.IO.Path.DirectorySeparatorChar.ToString(), "marc2bibframe2.xsl");
					string serializationMode = "rdfxml"; //rdfxml,turtle,ntriples are valid option
					string idField = "001";
					string uri = "http://www.example.com/";
					cxmlini.GetSettings(help.XMLPath(), "settings", "bibframe_xslt", XslToSave, ref XslToSave);
					cxmlini.GetSettings(help.XMLPath(), "settings", "bibframe_baseuri", uri, ref uri);
					cxmlini.GetSettings(help.XMLPath(), "settings", "bibframe_idfield", idField, ref idField);

					oParms["baseuri"] = uri;
					oParms["serialization"] = serializationMode;
					oParms["idfield"] = idField;
					// Lets the UI process pending events before the long transform starts.
					help.DoEvents();

					Int32 iRetVal = 0;
					marcEngine.ReadXMLtoXML(ref xfilename, ref orgfilename, ref XslToSave, false, out iRetVal, oParms);
					if (iRetVal != 0)
					{
						err = "Error Number: " + iRetVal;
						help.MessageBox(this, err, "");
						return false;
					}
				}
				else if (orgfilename.ToLower().EndsWith("xml") || orgfilename.ToLower().EndsWith("mrcx"))
				{
					//convert file to xml then move to final destination
					string err;
					// For XML the mnemonic copy is converted to MARC and then to MARCXML, which is
					// written straight to orgfilename.
					string mfilename_SaveXML = help.GenerateTempFile();
					System.IO.File.Copy(sfilename, mfilename_SaveXML, true);
					string mfilename_XML = help.GenerateTempFile();
					string temp_outputfile = help.GenerateTempFile();

					Int32 retVal = 0;
					mengine60.mengine60 marcEngine = help.CreateMARCEngine();

					//Convert saved file back to original format
					marcEngine.ReadMnemonic(ref mfilename_SaveXML,ref mfilename_XML,out retVal);
			
					if (retVal != 0)
					{
						err = "Error Number: " + retVal;
						help.MessageBox(this, err, "Processing Error");
						return false;
					}
					retVal = 0;
					marcEngine.ReadMARCXML(ref mfilename_XML, ref orgfilename, true, out retVal);

					if (retVal != 0)
					{
						err = "Error Number: " + retVal;
						help.MessageBox(this, err, "Processing Error");
						return false;
					}
				} else {
					// Mnemonic and other targets are reloaded into the editor from the saved file.
					LoadFile(sfilename, false, false, false);
				}

				// No name can end with both "xml" and "mrc", so the title and status are updated
				// after every save that reaches here.
				if (!orgfilename.ToLower().EndsWith("xml") || !orgfilename.ToLower().EndsWith("mrc")) {
					this.Window.Title = "MarcEditor: " + Path.GetFileName(orgfilename);
					this.lbStatus.StringValue = Path.GetFileName(orgfilename) + " has been saved.";
				}
				txt_change = false;
				manual_change = false;
				// The save directory becomes the default folder for the next save dialog.
				cxmlini.SaveSettings(help.XMLPath(), "settings", "save", System.IO.Path.GetDirectoryName(orgfilename));
			}
			return true;
		}

		/// <summary>
		/// Saves without showing a status message and without changing Loaded_File. AutoSave keeps
		/// page files and Page_Table, and txt_change is left as it was.
		/// </summary>
		public void AutoSaveFile(string sfilename)
		{
			this.SaveFile(sfilename, false, false, false, true);
		}

		public void SaveFile(string sfilename) {
			SaveFile(sfilename, true, true);
		}

		public void SaveFile(string sfilename, bool showstatus, bool setFileName) {
			this.SaveFile(sfilename, showstatus, setFileName, false, false);
		}

		public void SaveFile(string sfilename, bool showstatus, bool setFileName, bool bSetPages) {
			this.SaveFile(sfilename, showstatus, setFileName, bSetPages, false);
		}

		/// <summary>
		/// Chooses a branch by extension, with case-sensitive matching, so ".MRK" falls to the
		/// final branch. Paged text is consolidated from its source; otherwise the editor's text is
		/// written directly. Afterwards the pending-change flags are settled.
		/// </summary>
		public void SaveFile(string sfilename, bool showstatus = true, bool setFileName = true, bool bSetPages = false, bool AutoSave = false)
		{
			string stemp = "";
			string records_per_page = clsGlobal.RECORDS_PER_PAGE;
			helpers help = new helpers();
			if (sfilename.EndsWith(".mrk") || sfilename.EndsWith(".mrk8")) {
				DateTime start = new DateTime();
				DateTime end = new DateTime();
				TimeSpan ts = new TimeSpan();
				start = DateTime.Now;
				if (File_Positions.Count > 0) {
					string mod_source = sfilename;
					// Both branches overwrite the initial value, so the source is gModFile when
					// present and Loaded_File otherwise.
					if (gModFile != "" && File.Exists(gModFile)) {
						mod_source = gModFile;
					} else {
						mod_source = Loaded_File;
					}

					if (txt_change || manual_change) {
						this.CheckChanges();
					}
					Consolidate_TempFiles(mod_source, sfilename, Convert.ToInt32(records_per_page), AutoSave);
					// Page counts are copied into the pback_ fields before they are zeroed and the
					// page table cleared.
					if (AutoSave == false)
					{

						pback_maxpage = MaxPage;
						pback_currentpage = CurrentPage;
						pback_totalrecords = TotalRecords;
						MaxPage = 0;
						TotalRecords = 0;
						Page_Table.Clear();
					}
				} else {
					WriteRichTextStream(rEdit, sfilename);
				}
				end = DateTime.Now;
				ts = end.Subtract(start);
				if (showstatus == true) {
					stemp = Path.GetFileName(sfilename) + " saved in " + ts.TotalSeconds.ToString("0.000000") + " seconds.";
					lbStatus.StringValue = stemp;
				}
				edit_stream = file_types.mrk;
			}

			else if (sfilename.EndsWith(".xml") || sfilename.EndsWith(".mrcx")) {
				string temp_work_in = help.GenerateTempFile();
				string temp_intermediate = help.GenerateTempFile();
				string temp_marcxml = help.GenerateTempFile();

				int retVal = 0;
				mengine60.mengine60 marcEngine = help.CreateMARCEngine();
				DateTime start = new DateTime();
				DateTime end = new DateTime();
				TimeSpan ts = new TimeSpan();


				// The XML branch writes only what rEdit holds, and the chosen XML type decides
				// whether one or two conversion steps follow the mnemonic step.
				g_enumXML = GetXMLTypes(sfilename);

				if (g_enumXML == helpers.XMLTYPES.marc21xml) {
					//do standard
					start = DateTime.Now;
					WriteRichTextStream(rEdit, temp_work_in);
					marcEngine.ReadMnemonic(ref temp_work_in, ref temp_intermediate, out retVal);
					if (retVal != 0) {
						stemp = "Error Number: " + retVal;
						help.MessageBox(this, stemp, "Processing Error");
						return;
					}
					retVal = 0;
					marcEngine.ReadMARCXML(ref temp_intermediate, ref sfilename, true, out retVal);
					if (retVal != 0) {
						stemp = "Error Number: " + retVal;
						help.MessageBox(this, stemp, "Processing Error");
						return;
					}
				}
				else if (g_enumXML == helpers.XMLTYPES.mods3) {
					//standard - then xslt
					start = DateTime.Now;
					WriteRichTextStream(rEdit, temp_work_in);

					marcEngine.ReadMnemonic(ref temp_work_in, ref temp_intermediate, out retVal);
					if (retVal != 0) {
						stemp = "Error Number: " + retVal;
						help.MessageBox(this, stemp, "Processing Error");
						return;
					}
					retVal = 0;
					marcEngine.ReadMARCXML(ref temp_intermediate, ref temp_marcxml, true, out retVal);
					if (retVal != 0) {
						stemp = "Error Number: " + retVal;
						help.MessageBox(this, stemp, "Processing Error");
						return;
					}

					//now translate
					string custom_transform = "";
					// The {XSLT} placeholder is replaced by the XSLT folder without its trailing
					// separator, so "{XSLT}/x.xsl" becomes "<folder>/x.xsl".
					cxmlini.GetSettings(help.XMLPath(), "xslt", "translations/mods/toxml", "", ref custom_transform);
					custom_transform = custom_transform.Replace("{XSLT}", help.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
					marcEngine.ReadXMLtoXML(ref temp_marcxml, ref sfilename, ref custom_transform, out retVal);

					if (retVal != 0) {
						stemp = "Error Number: " + retVal;
						help.MessageBox(this, stemp, "Processing Error");
						return;
					}
				}
				else {
					//Send to the editor save files
					start = DateTime.Now;
					WriteRichTextStream(rEdit, sfilename);
				}
				//Clean up temp directories
				if (File.Exists(temp_work_in)) {
					File.Delete(temp_work_in);
				}
				if (File.Exists(temp_intermediate)) {
					File.Delete(temp_intermediate);
				}
				if (File.Exists(temp_marcxml)) {
					File.Delete(temp_marcxml);
				}
				end = DateTime.Now;
				ts = end.Subtract(start);
				if (showstatus == true) {
					stemp = Path.GetFileName(sfilename) + " saved in " + ts.TotalSeconds.ToString("0.000000") + " seconds.";
					lbStatus.StringValue = stemp;
				}
			} else {
				DateTime start = new DateTime();
				DateTime end = new DateTime();
				TimeSpan ts = new TimeSpan();
				start = DateTime.Now;

				if (File_Positions.Count > 0) {
					string mod_source = sfilename;
					if (gModFile != "" && File.Exists(gModFile)) {
						mod_source = gModFile;
					} else {
						mod_source = Loaded_File;
					}


					if (txt_change || manual_change) {
						CheckChanges();
					}
					Consolidate_TempFiles(mod_source, sfilename, Convert.ToInt32(records_per_page), AutoSave);

					// bSetPages true keeps the current page counts and page table after the save.
					if (bSetPages == false && AutoSave == false)
					{
						pback_maxpage = MaxPage;
						pback_currentpage = CurrentPage;
						pback_totalrecords = TotalRecords;
						MaxPage = 0;
						TotalRecords = 0;
						Page_Table.Clear();
					}

				} else {
					WriteRichTextStream(rEdit, sfilename);
				}
				end = DateTime.Now;
				ts = end.Subtract(start);
				if (showstatus == true) {
					stemp = Path.GetFileName(sfilename) + " saved in " + ts.TotalSeconds.ToString("0.000000") + " seconds.";
					lbStatus.StringValue = stemp;
				}

				edit_stream = file_types.txt;
			}

			if (setFileName == true) {
				this.Loaded_File = sfilename;
			}

			// After a manual change the saved file is copied to a temp file, registered as the mod
			// file and repaged, so the editor reloads from the merged result.
			if (this.manual_change == true && AutoSave == false) {
				string temp = help.GenerateTempFile();
				System.IO.File.Copy(sfilename, temp, true);
				help.UpdateModFile(this, temp);
				RePageDocument(temp);
				manual_change = false;
			}

			// Autosave with setFileName false is the only combination that leaves txt_change set.
			if (setFileName == true) {
				this.txt_change = false;
			}

			if (AutoSave == false) {
				this.txt_change = false;
			}
			GC.Collect();
		}

		#region When saving files
		public string GetTempFile() {
			helpers help = new helpers();
			return help.GenerateTempFile();
		}

		/// <summary>
		/// Any failure to delete is rethrown as a plain IOException without the original exception.
		/// </summary>
		public void DeleteFile(string sfilename) {
			if (File.Exists(sfilename)) {
				try {
					File.Delete(sfilename);
				} catch {
					throw new System.IO.IOException();
				}
			}
		}

		/// <summary>
		/// Accepts "utf8" (the default, without a byte order mark), "ansi" for code page 1252, or a
		/// numeric code page. Any other name, or a code page that cannot be created, returns null.
		/// </summary>
		public System.IO.StreamReader ReadFile(string sfilename, string encoding = "utf8") {
			helpers help = new helpers();
			var fStream = new System.IO.FileStream(sfilename, System.IO.FileMode.Open, FileAccess.Read);
			switch (encoding.ToLower()) {
				case "utf8":
					var utf8Temp = new UTF8Encoding(false);
					return new System.IO.StreamReader(fStream, utf8Temp);
				case "ansi":
					return new System.IO.StreamReader(fStream, Encoding.GetEncoding(1252));
				default:
					if (help.IsNumeric(encoding)) {
						try {
							return new System.IO.StreamReader(fStream, Encoding.GetEncoding(Convert.ToInt32(encoding)));
						} catch {
							return null;
						}
					}
					break;
			}
			return null;
		}

		public System.IO.StreamWriter WriteFile(string sfilename, string encoding = "utf8") {
			helpers help = new helpers();
			// FileMode.Create truncates an existing file before the writer is returned.
			var fStream = new System.IO.FileStream(sfilename, System.IO.FileMode.Create, FileAccess.Write);
			switch (encoding.ToLower()) {
				case "utf8":
					var utf8Temp = new UTF8Encoding(false);
					return new System.IO.StreamWriter(fStream, utf8Temp);
				case "ansi":
					return new System.IO.StreamWriter(fStream, Encoding.GetEncoding(1252));
				default:
					if (help.IsNumeric(encoding)) {
						try {
							return new System.IO.StreamWriter(fStream, Encoding.GetEncoding(Convert.ToInt32(encoding)));
						} catch {
							return null;
						}
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// These wrappers pair with ReadFile and WriteFile; the caller closes each stream through
		/// CloseFile.
		/// </summary>
		public string ReadLine(System.IO.StreamReader reader) {
			return reader.ReadLine();
		}

		public void WriteLine(System.IO.StreamWriter writer, string s) {
			writer.WriteLine(s);
		}

		public void CloseFile(System.IO.StreamReader reader) {
			reader.Close();
		}

		public void CloseFile(System.IO.StreamWriter writer) {
			writer.Close();
		}
		#endregion

		#region When updating file pages or trees
		/// <summary>
		/// Pages a file and reloads from scratch
		/// </summary>
		/// <param name="sfilename">Source file</param>
		internal void RePageDocument(string sfilename) {
			helpers help = new helpers();
			// A manual change is promoted to txt_change and saved before the reset, so the flag
			// survives a reload that runs silently with txt_change cleared.
			if (manual_change == true)
				txt_change = true;
			var saved_txt_change = txt_change;
			loadSilent = true;
			Page_Table.Clear();
			MaxPage = 0;
			TotalRecords = 0;
			CurrentPage = 0;
			pback_totalrecords = 0;
			pback_maxpage = 0;
			pback_currentpage = 0;
			txt_change = false;
			this.LoadFile(sfilename, false, false, false);
			txt_change = saved_txt_change;
			manual_change = false;
			loadSilent = false;
		}
		#endregion
		#endregion

		#region Legacy Paging
		/// <summary>
		/// Unlike the line-based path, page positions are byte offsets into the source here. Each
		/// page is copied either from its temp file or by seeking to its byte range, with no
		/// separator added. Delete and move errors are not caught.
		/// </summary>
		private void Consolidate_TempFiles_Legacy(string ssource, string sfilename, int recs_per_page) {
			helpers help = new helpers();
			if (Page_Table.Count > 0) {
				string temp_file = help.GenerateTempFile();
				System.IO.FileStream fsReader = new System.IO.FileStream(ssource, System.IO.FileMode.Open, FileAccess.Read);
				System.IO.FileStream fsWriter = new System.IO.FileStream(temp_file, System.IO.FileMode.Create, FileAccess.ReadWrite);
				byte[] bfr;
				int page_number = 0;
				int bytesRead = 0;

				//Process the file
				foreach (Page_Positions pp in File_Positions) {
					if (Page_Table[page_number.ToString()] != null)  //check to see if there is a file related to the page in page table
					{
						FileStream fsm = new System.IO.FileStream(Page_Table[page_number.ToString()].ToString(), System.IO.FileMode.Open, FileAccess.Read);
						bfr = new byte[fsm.Length];
						bytesRead = fsm.Read(bfr, 0, (Int32)fsm.Length);
						fsm.Close();
						byte[] dataToWrite = StringNormalizations.WrapNormalization(bfr, pEncoding, bytesRead);
						fsWriter.Write(dataToWrite, 0, dataToWrite.Length);
						fsWriter.Flush();
					} else {
						fsReader.Seek(pp.start_position, System.IO.SeekOrigin.Begin);
						// The range length is end minus start; a page at 100..350 reads 250 bytes.
						bfr = new byte[pp.end_position - pp.start_position];
						bytesRead = fsReader.Read(bfr, 0, bfr.Length);
						byte[] dataToWrite = StringNormalizations.WrapNormalization(bfr, pEncoding, bytesRead);
						fsWriter.Write(dataToWrite, 0, dataToWrite.Length);
						fsWriter.Flush();
					}
					page_number++;
				}
				fsWriter.Close();
				fsReader.Close();

				if (System.IO.File.Exists(sfilename)) {
					System.IO.File.Delete(sfilename);
					System.IO.File.Move(temp_file, sfilename);
					return;
				} else {
					System.IO.File.Move(temp_file, sfilename);
					return;
				}

			} else {
				if (ssource != sfilename) {
					StringNormalizations.NormalizeFile(ssource, sfilename, pEncoding);
				}
			}
		}
		#endregion

		#region RecordCount
		/// <summary>
		/// For a file name, this counts records and fills File_Positions with byte ranges of lpages
		/// records each, after clearing File_Positions and Page_Table. Otherwise the source is
		/// treated as text and its lines are counted, and a null source returns 0. lpages must be
		/// non-zero, because record_count % lpages is taken.
		/// </summary>
		private long RecordCount_Legacy(string source, bool isFileName, long lpages, Encoding read_encoding) {
			helpers help = new helpers();
			if (source != null) {
				StreamReader sr;
				string newline = "";
				string tnewline = "";
				byte[] newlinebyte = new byte[2];
				string s_prev = "";
				long lstart = 0;
				long lend = 0;
				string s = "";
				File_Positions.Clear();
				Page_Table.Clear();

				string sValue = source;
				long record_count = 0;

				if (isFileName == true) {
					string epl = "";
					cxmlini.GetSettings(help.XMLPath(), "settings", "marceditor_enhanced_loading", "1", ref epl);
					// Both branches below treat lineTerminator as the byte length of the
					// terminator named by newline.
					int lineTerminator = DetermineNewLine(source, out newline);
					int field_counter = 0;
					FileStream fs = new System.IO.FileStream(source, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
					sr = new StreamReader(source, System.Text.Encoding.GetEncoding(1252));
					BinaryReader br = new BinaryReader(fs);
					Page_Positions page = new Page_Positions(-1, -1);

					// Files up to 19660800 bytes, with enhanced loading set to "1" (the default),
					// are read whole. Offsets are rebuilt by adding each line's byte count and
					// then checking the two bytes that follow.
					if (fs.Length <= 19660800 && epl == "1") {
						//handle processing smaller files in a more efficient manner.
						string[] lines = System.IO.File.ReadAllLines(source, System.Text.Encoding.GetEncoding(1252));
						int line_counter = 0;
						for (int line_pos = 0; line_pos < lines.Length; line_pos++) {
							line_counter++;

							s = lines[line_pos];
							lstart = lend;
							lend = lend + System.Text.Encoding.GetEncoding(1252).GetByteCount(s);

							//position readers at the end of the string
							br.BaseStream.Seek(lend, SeekOrigin.Begin);

							//get two bytes from buffer
							newlinebyte = br.ReadBytes(2);
							tnewline = System.Text.Encoding.GetEncoding(1252).GetString(newlinebyte);
							// Example: with "\r\n" expected and a 30-byte line at offset 0, lend
							// becomes 30, then 32; if only "\n" follows, it becomes 31 instead.
							if (lineTerminator == 2) {
								if (tnewline != newline && newline.Length == 2) {
									lend = lend + (lineTerminator - 1);
								} else {
									lend = lend + lineTerminator;
								}
							} else {
								if (tnewline == "\r\n") {
									lend = lend + lineTerminator + 1;
								} else {
									lend = lend + lineTerminator;
								}
							}
							// A blank line closes the open page when the record count is a
							// multiple of lpages: with 100, pages close after records 100, 200 and
							// so on. Otherwise a page closes only at the last line.
							if (s.Trim().Length == 0 && page.start_position > -1) {
								if (record_count % lpages == 0) {
									page.end_position = lend;
									File_Positions.Add(page);
									page = new Page_Positions(-1, -1);
								} else {
									if (line_counter == lines.Length && page.start_position > -1) {
										page.end_position = lend;
										File_Positions.Add(page);
										page = new Page_Positions(-1, -1);
									}
								}
							} else if (s.Trim().Length > 0 && line_counter == lines.Length && page.start_position > -1) {
								page.end_position = lend;
								File_Positions.Add(page);
								page = new Page_Positions(-1, -1);
							} else if (s.Trim().Length == 0 && page.start_position == -1) {
								//Discard -> 	When there are multiple newline
								//				characters, it will actually result in 
								//				a record where the value comes back
								//				an empty value.  This is a problem in
								//				the positioning logic where end position
								//				is then reverted and is a lthough
								//				relatively inconsequential (won't impact)
								//				functionality.  This will ensure that 
								//				empty records don't screw up the offset.
							} else {
								// A record starts only at an uppercase "=LDR" or "=000" after a
								// blank line. s_prev starts empty, so a leader on the first line
								// counts, and the page start is set by the first record in each
								// page.
								if (s.Length >= 4) {
									if (s.Substring(0, 4) == "=LDR" || s.Substring(0, 4) == "=000") {
										if (s_prev.Trim().Length == 0) {
											field_counter++;
											if (page.start_position == -1) {
												page.start_position = lstart;
											}
											record_count++;
										}
									}
								}
							}
							s_prev = s;
						}
					} else {
						// Larger files are streamed line by line, with offsets taken from
						// GetCharpos before and after each ReadLine, and Peek() == -1 marks the
						// last line.
						while (sr.Peek() > -1) {
							lstart = GetCharpos(sr);
							s = sr.ReadLine();
							lend = GetCharpos(sr);

							//With the three if statements, we can hadle each record level in a different way.
							//This is the logic to handle spaces
							//Second:: Is logic to process paging correctly
							if (s.Trim().Length == 0 && page.start_position > -1) {
								//As we pass through the file we should create a stepping value
								//that we can use to set the stop value and subsequent start posistion.
								if (record_count % lpages == 0) {
									page.end_position = lend;
									File_Positions.Add(page);
									page = new Page_Positions(-1, -1);
								} else {
									if (sr.Peek() == -1 && page.start_position > -1) {
										page.end_position = lend;
										File_Positions.Add(page);
										page = new Page_Positions(-1, -1);
									}
								}
							}
							//Third:: Logic to allow for processing data with missing breaks at the end
							else if (s.Trim().Length > 0 && sr.Peek() == -1 && page.start_position > -1) {
								page.end_position = lend;
								File_Positions.Add(page);
								page = new Page_Positions(-1, -1);
							} else if (s.Trim().Length == 0 && page.start_position == -1) {
								//Discard -> 	This is actually a problem with UNIX code on OSX.
								//				When there are multiple newline
								//				characters, it will actually result in 
								//				a record where the value comes back
								//				an empty value.  This is a problem in
								//				the positioning logic where end position
								//				is then reverted and is a lthough
								//				relatively inconsequential (won't impact)
								//				functionality.  This will ensure that 
								//				empty records don't screw up the offset.
							} else {
								if (s.Length >= 4) {
									if (s.Substring(0, 4) == "=LDR" || s.Substring(0, 4) == "=000") {
										if (s_prev.Trim().Length == 0) {
											field_counter++;
											if (page.start_position == -1) {
												page.start_position = lstart;
											}
											record_count++;
										}
									}
								}
							}
							s_prev = s;

						}
					}
					sr.Close();
					br.Close();
					fs.Close();
					return record_count;

				} else {
					// Counts "\n" matches plus one: "a\nb" gives 2 and an empty string gives 1.
					Regex exp = new Regex("\n", RegexOptions.Multiline);
					return exp.Matches(sValue).Count + 1;
				}
			}
			return 0;
		}
		#endregion
		#endregion
	}
}
