/*
 * Handles the MARC editor window's menu commands: field-count reports, batch-edit tools, case
 * conversion, record searches and field limits, compiling to binary, special undo, and moving
 * between records and pages. Most commands that touch data first call SaveFile to write the editor
 * text to a temp file. They then read that file line by line, treating a line starting "=LDR" or
 * "=000" as a record start and a blank line or end of file as a record end. Results go either to a
 * child window or through SetSpecialUndo, which receives the original and modified file paths;
 * MnuEditSpecialUndo_Activated later reloads gTempSpecial to reverse that. When bTask is set, the
 * case commands store a tab-separated task string on pTEditor and close the window instead of
 * editing. The jump, open and undo methods share the paging state: File_Positions, Page_Table,
 * CurrentPage, txt_change and manual_change.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController:AppKit.NSWindowController,Interfaces.IHost
	{
		#region  Menu Bar Operations 

		/// <summary>
		/// Counts, for each tag, its total occurrences and the number of records that contain it,
		/// then shows the sorted lines in a field count window. The tag is taken as characters 1 to
		/// 3 of a line, just after the leading "=". Example: one record with two 650 lines and
		/// another with one gives field_track["650"] = 3 and field_record_count["650"] = 2, which
		/// is reported as "Field 650: 3 occurrences.  Found in 2 records."
		/// </summary>
		void MnuReportsFieldCount_Activated(object sender, EventArgs e)
		{
			helpers my_Help = new helpers();
			string lf = "";
			Hashtable field_track = new Hashtable();
			Hashtable record_track = new Hashtable();
			Hashtable field_record_count = new Hashtable();
			ArrayList report_lines = new ArrayList();

			int record_count = - 1;
            string temp_marc = "";
            string line = "";

            temp_marc = my_Help.GenerateTempFile();
            // The current document is written to the temp file, and that file is the one read
            // below.
            SaveFile(temp_marc, false, false, false, true);

            // When UpdateModFile returns true, the document is repaged from the temp file. After
            // that the temp file may be gModFile, which is why the delete near the end compares
            // the two paths.
            if (my_Help.UpdateModFile(this, temp_marc, null))
            {
                RePageDocument(temp_marc);
            }

            StreamReader sr = new StreamReader(temp_marc, System.Text.Encoding.UTF8);

			while (sr.Peek() > - 1)
			{
				line = sr.ReadLine();
				// A line of fewer than four characters holds no tag and is not counted.
				if (line.Trim().Length > 3 || (line.Trim().Length > 3 && sr.Peek() ==- 1))
				{
					// Leader lines, with "ldr" in any case, are renamed to "=000" so they are
					// counted under the tag "000". Example: "=LDR  00000nam" becomes "=000
					// 00000nam".
					if (line.Substring(0, 4).ToLower() == "=ldr" || line.Substring(0, 4).ToLower() == "=000")
					{
						line = "=000" + line.Substring(4);
					}
					// field_track holds totals for the whole file. record_track holds counts for
					// the current record only and is emptied at each record end.
					if (field_track[line.Substring(1, 3)] == null)
					{
						field_track.Add(line.Substring(1, 3), 1);
						record_track.Add(line.Substring(1, 3), 1);
					}
					else
					{
						field_track[line.Substring(1, 3)] = (int) (field_track[line.Substring(1, 3)] ) + 1;
						if (record_track[line.Substring(1, 3)] == null)
						{
							record_track.Add(line.Substring(1, 3), 1);
						}
						else
						{
							record_track[line.Substring(1, 3)] = (int) (record_track[line.Substring(1, 3)] ) + 1;
						}
					}
				}
				// The second test closes the last record when the file has no trailing blank line.
				// Each tag seen in the finished record adds one to field_record_count, so a tag
				// repeated within a record still counts that record only once.
				if ((line.Trim().Length == 0 && record_track.Count > 0) || (sr.Peek() ==- 1 && record_track.Count > 0))
				{
					foreach (DictionaryEntry item in record_track)
					{
						if (item.Value != null && (int) item.Value > 0)
						{
							if (field_record_count[item.Key.ToString()] == null)
							{
								field_record_count.Add(item.Key.ToString(), 1);
							}
							else
							{
								field_record_count[item.Key.ToString()] = Convert.ToInt32(field_record_count[item.Key.ToString()]) + 1;
							}
						}
					}
					record_track.Clear();
					record_count += 1;
				}
			}
			
			// Only tags with a positive total are reported. The number of records is appended only
			// when field_record_count has an entry for the tag.
			foreach (DictionaryEntry item2 in field_track)
			{
				if (item2.Value != null && (int) item2.Value > 0)
				{
					lf = "Field {field_num}: {record_number} occurrences.";
					lf = lf.Replace("{field_num}", item2.Key.ToString()).Replace("{record_number}", item2.Value.ToString());
					if (field_record_count[item2.Key.ToString()] != null)
					{
						lf = lf + "  Found in " + field_record_count[item2.Key.ToString()].ToString() + " records.";
					}
					report_lines.Add(lf);
				}
			}
			sr.Close();
			// The temp copy is deleted once read, unless it became the working file; the report
			// keeps only the strings.
			if (temp_marc != gModFile)
				System.IO.File.Delete(temp_marc);
			// The lines are sorted as plain strings. Because each starts with "Field " and a
			// three-character tag, the order follows the tag text, so "Field 020" comes before
			// "Field 245".
			report_lines.Sort();
			
			// The report is handed over through FieldCount before the window is shown.
			frmFieldCountController m_frmFC = new frmFieldCountController() { MarcEditor_Window = this, FieldCount = report_lines };
			m_frmFC.Window.Center();
			m_frmFC.ShowWindow(this);
	    }
	    /// <summary>
	    /// Each batch-edit menu handler opens the same batch-edit window, differing only in the
	    /// tabpages value given to the constructor. Each one sets MarcEditor_Window before calling
	    /// ShowWindow.
	    /// </summary>
	    void MnuToolsSwapFields_Activated(object sender, EventArgs e)
	    {
	        frmMarcEditorBatchEditsController m_frmBatchEdits = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.swap_fields);
	        m_frmBatchEdits.Window.Center();
	        m_frmBatchEdits.MarcEditor_Window = this;
	        m_frmBatchEdits.ShowWindow(this);
	    }
	    void MnuToolsEditSubfields_Activated(object sender, EventArgs e)
	    {
	        frmMarcEditorBatchEditsController m_frmBatchEdits = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_subfields);
            m_frmBatchEdits.Window.Center();
            m_frmBatchEdits.MarcEditor_Window = this;
            m_frmBatchEdits.ShowWindow(this);
	    }
	    void MnuToolsEditFields_Activated(object sender, EventArgs e)
	    {
	        frmMarcEditorBatchEditsController m_frmBatchEdits = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.edit_field);
            m_frmBatchEdits.Window.Center();
            m_frmBatchEdits.MarcEditor_Window = this;
            m_frmBatchEdits.ShowWindow(this);
	    }
	    void MnuToolsValidateRecords_Activated(object sender, EventArgs e)
	    {
            frmValidatorController m_frmValidate = new frmValidatorController { MarcEditor_Window = this };
            m_frmValidate.Window.Center();
            m_frmValidate.ShowWindow(this);
	    }
	    void MnuToolsCopyField_Activated(object sender, EventArgs e)
	    {
	        frmMarcEditorBatchEditsController m_frmBatchEdits = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.copy_field);
            m_frmBatchEdits.Window.Center();
            m_frmBatchEdits.MarcEditor_Window = this;
            m_frmBatchEdits.ShowWindow(this);
		}
		#region  Tools Menu 

		void MnuToolsAddDeleteField_Activated(object sender, EventArgs e)
		{
		    frmMarcEditorBatchEditsController m_frmBatchEdits = new frmMarcEditorBatchEditsController(frmMarcEditorBatchEditsController.tabpages.add_delete);
            m_frmBatchEdits.Window.Center();
            m_frmBatchEdits.MarcEditor_Window = this;
            m_frmBatchEdits.ShowWindow(this);
		}
		
	    void MnuToolsCatalogingCalculator_Activated(object sender, System.EventArgs e)
	    {
	        // Opens an external web page in the system viewer; no document data is involved.
	        new helpers().OpenInSystemViewer("http://calculate.alptown.com/");
	    }
		
		void MnuToolsGenerateCutters_Activated(object sender, EventArgs e)
		{
		    // Opens the cutter window with Cutter_Type.lc already selected.
		    frmGenerateCuttersController m_frmGenCutter = new frmGenerateCuttersController() { MarcEditor_Window = this, myCutter = frmGenerateCuttersController.Cutter_Type.lc };
            m_frmGenCutter.Window.Center();
            m_frmGenCutter.ShowWindow(this);
        }
		#endregion 

		/// <summary>
		/// Prompts for a tag or a tag$subfield and lists the matching records in a jump list.
		/// Without the limiter, a record is listed when none of its lines starts with "=" plus the
		/// tag. With the limiter, a record is listed only when it has the tag but no line with that
		/// tag contains "$" plus the subfield. Each entry carries the record's title line, or its
		/// leader line when no title line was found.
		/// </summary>
		void MnuEditFieldEditsFindRecords_Activated(object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Find Records Missing Fields", "Find Records Missing Field or Field/Subfield Combination: e.g. 245$h", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field data cannot be left blank", "User Input Error");
				return ;
			}

			string wfield = "";
			string wsf = "";
			string[] temps;
			bool filter = false;
			// Splitting "245$h" gives wfield "245" and wsf "h", while plain "245" gives an empty
			// wsf. Any parts after the second are ignored.
			temps = field.Split("$".ToCharArray());

			if (temps.Length > 1)
			{
				wfield = temps[0];
				wsf = temps[1];
			}
			else
			{
				wfield = temps[0];
				wsf = "";
			}

			// The limiter question is asked only when the input contains "$". With a plain tag,
			// filter stays false.
			if (field.IndexOf("$") > - 1 && my_Help.MessageBox(this, "Should this operation limit the results to just records that have a field: " + wfield + " but are missing a subfield: " + wsf, "Find Missing Field Limiter", true, true) == true)
			{
				filter = true;
			}

			bool filter_has_been_found = false;
			// field is reused as the ref target, so from here on it holds the configured title tag
			// (default "245$a") rather than the user's input. wfield and wsf already hold the
			// search terms.
			cxmlini.GetSettings(my_Help.XMLPath(), "settings", "title_tag", "245$a", ref field);
			string title_tag = field;
			// A setting with "$" keeps only its first three characters, so "245$a" becomes "245".
			// A value shorter than three characters throws in Substring and falls back to "245". A
			// setting without "$" is used as it stands.
			if (title_tag.IndexOf("$") > - 1)
			{
				try
				{
					title_tag = title_tag.Substring(0, 3);
				}
				catch
				{
					title_tag = "245";
				}
				
			}

			string temp_file = my_Help.GenerateTempFile();
			string mod_file = my_Help.GenerateTempFile();

			SaveFile(temp_file, false, false, false, true);

			StreamReader sr = new StreamReader(temp_file, pEncoding, false);

			StreamWriter sw = new StreamWriter(mod_file, false, pEncoding);

			string temp_line = "";
			string found_line = "";
			string lf = "";
			int found_record_num = 0;
			bool hasfound = false;
			bool found_it = false;
			ArrayList found_items = new ArrayList();


			// The loop runs until ReadLine returns null. That final null pass goes through the
			// delimiter branch, so the last record is judged even without a trailing blank line.
			while (temp_line != null)
			{
				temp_line = sr.ReadLine();

				// A blank line or the end of the file (null) ends a record, and the per-record
				// state is reset below.
				if (temp_line == null || temp_line.Length == 0)
				{
					//this is a record delimiter
					if (lf.Length > 0)
					{
						// found_it is false when the record had no line with the tag; such a
						// record is listed only without the limiter. found_line falls back to the
						// leader line so every entry has a label.
						if (found_it == false)
						{
							if (found_line.Length == 0)
							{
								found_line = lf;
							}
							if (filter == false)
							{
								meedit60.meedit60.Find_Enum obj;
								obj = new meedit60.meedit60.Find_Enum();
								obj.found_line = found_line;
								obj.record_number = found_record_num;
								found_items.Add(obj);
								hasfound = true;
							}
						}
						else if (found_it == true)
						{
							// In limiter mode, a record that has the tag is listed only when none
							// of its occurrences contained the subfield.
							if (filter == true && filter_has_been_found == false)
							{
								if (found_line.Length == 0)
								{
									found_line = lf;
								}
								meedit60.meedit60.Find_Enum obj;
								obj = new meedit60.meedit60.Find_Enum();
								obj.found_line = found_line;
								obj.record_number = found_record_num;
								found_items.Add(obj);
								hasfound = true;
							}
						}
						
						// The per-record state is reset so the next record starts clean.
						// found_record_num is kept, because it numbers records across the whole
						// file.
						lf = "";
						found_it = false;
						filter_has_been_found = false;
						found_line = "";

					}
				}
				else
				{
					// A leader line opens a record. It is stored in lf, which makes the delimiter
					// branch act, and it advances the record number, so the first record is 1.
					// "=LDR" is matched in any case, "=000" only as written.
					if (temp_line.ToLower().StartsWith("=ldr") || temp_line.StartsWith("=000"))
					{
						lf = temp_line;
						found_record_num += 1;
					}

					if (temp_line.StartsWith("=" + title_tag))
					{
						found_line = temp_line;
					}
					// This is a prefix match, so a wfield of "24" also matches "=245" and "=246".
					// The subfield test looks for "$" plus wsf anywhere in the line.
					if (temp_line.StartsWith("=" + wfield))
					{
						if (wsf != "")
						{
							found_it = true;
							if (temp_line.IndexOf("$" + wsf) > - 1)
							{
								filter_has_been_found = true;
							}
						}
						else
						{
							found_it = true;
						}
					}
				}
			}


			//** Clean up
			sr.Close();
			sw.Close();
			// The jump list opens only when at least one entry was added; otherwise a message box
			// reports that nothing was found.
			if (hasfound == true)
			{
                frmJumpListController m_frmJump = new frmJumpListController(){MarcEditor_Window = this, enums = found_items};
			    m_frmJump.Window.Center();
			    m_frmJump.ShowWindow(this);
			}
			else
			{
				my_Help.MessageBox(this, "No items found.", "Search Result");
			}

		}

        /// <summary>
        /// When the clipboard has text, it is passed through the engine's Replace_Diacritics with
        /// mode 1 and then ConvertMARC8String, and the result replaces the clipboard text. An empty
        /// clipboard is left as it is.
        /// </summary>
        void MnuEditConvertClipboard2UTF8_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();
            string text = my_Help.GetClipboardText();
            string replaced_text = "";

            if (!String.IsNullOrEmpty(text))
            {
                mengine60.mengine60 mng = my_Help.CreateMARCEngine();
                replaced_text = mng.Replace_Diacritics(text, 1);
                string new_text = mng.ConvertMARC8String(replaced_text);
                my_Help.SetClipboardText(new_text);
            }
        }

        /// <summary>
        /// Runs the clipboard text through ConvertUTF8String and getMnemonics, then turns
        /// "{dollar}" placeholders back into "$" before writing the clipboard. An empty clipboard
        /// is left as it is.
        /// </summary>
        void MnuEditConvertClipboard2Marc8_Activated(object sender, EventArgs e)
        {
            helpers my_Help = new helpers();

            string text = my_Help.GetClipboardText();

            if (!String.IsNullOrEmpty(text))
            {
                mengine60.mengine60 mng = my_Help.CreateMARCEngine();

                string m_utf8 = mng.ConvertUTF8String(text);
                m_utf8 = mng.getMnemonics(m_utf8);
                m_utf8 = m_utf8.Replace("{dollar}", "$");
                my_Help.SetClipboardText(m_utf8);
            }
        }
        /// <summary>
        /// Drops occurrences of a field beyond a per-record limit given as "tag=limit", for example
        /// "945=100". Each record's kept lines are gathered in lf and written to mod_file. Example
        /// with "945=2" and three 945 lines: field_track is 0 and then 1 for the first two, so they
        /// are kept. The third sees 2 &gt;= 2, is blanked and adds one to record_changes.
        /// </summary>
        void MnuEditFieldEditsLimitFieldNumber_Activated(object sender, EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Set maximum field per record", "Set the maximum number of a field per record: e.g. 945=100", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/limit data cannot be left blank", "User Input Error");
				return ;
			}

			string field_str = "";
			int limit_int = 0;
			string[] temps = null;
			// An input without "=" has no temps[1], and a non-numeric limit fails in
			// Convert.ToInt32; neither case is caught here.
			temps = field.Split("=".ToCharArray());
			field_str = temps[0];
			limit_int = Convert.ToInt32(temps[1]);

			string temp_file = my_Help.GenerateTempFile();
			string mod_file = my_Help.GenerateTempFile();


			SaveFile(temp_file, false, false);
			StreamReader sr = new StreamReader(temp_file, pEncoding, false);

			StreamWriter sw = new StreamWriter(mod_file, false, pEncoding);

			string temp_line = "";
			string lf = "";
			int field_track = 0;
			int record_changes = 0;


			while (temp_line != null)
			{
				temp_line = sr.ReadLine();

				if (temp_line == null || temp_line.Length == 0)
				{
					//this is a record delimiter
					if (lf.Length > 0)
					{
						// lf already ends with a newline, so WriteLine adds a second one, which
						// leaves a blank line between records in mod_file.
						sw.WriteLine(lf);
						lf = "";
						field_track = 0;
					}
				}
				else
				{
					// A leader line restarts the record buffer, so any lines gathered since the
					// last blank line are dropped. field_track is reset only at the blank line.
					if (temp_line.ToLower().StartsWith("=ldr") || temp_line.StartsWith("=000"))
					{
						lf = "";
					}

					if (temp_line.StartsWith("=" + field_str))
					{
						if (field_track >= limit_int)
						{
							temp_line = "";
							record_changes++;
						}
						field_track++;
					}

					// Lines blanked by the limit fail this test and are left out of the record.
					if (temp_line.Trim().Length > 0)
					{
						lf += temp_line + Environment.NewLine;
					}
				}
			}


			//** Clean up
			sr.Close();
			sw.Close();

			// The number of removed fields is passed along with both files, so Special Undo can
			// restore temp_file.
			my_Help.SetSpecialUndo(this, record_changes, temp_file, mod_file);
		}

		/// <summary>
		/// Each case menu handler follows the same pattern. It prompts, rejects blank input, and
		/// then either converts at once or, when bTask is set, stores "INITIALCHARACTERCASE", a tab
		/// and the input as the task at pTaskIndex before closing.
		/// </summary>
		internal void MnuEditChangeCaseCapitalizeInitial_Activated(Object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Capitalize the initial characters (perform no other conversions)", "Field/Subfield to process: e.g. 245$a", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
				return ;
			}

			if (bTask == false)
			{
				ProcessCapitalInitialCase(field);
			}
			else
			{
				string sValue = "INITIALCHARACTERCASE" + "\t" + field;
				pTEditor.SetTask(sValue, pTaskIndex);
				this.Close();
			}
		}


		/// <summary>
		/// Each Process*Case method splits the input on "$" and needs both a field and a subfield.
		/// Without a "$" it returns false, and it shows a message only when IsTask is false.
		/// Otherwise it hands a regex and a replacement template to SetCase and returns true.
		/// </summary>
		private bool ProcessCapitalInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers my_Help = new helpers();
			string field = "";
			string subfield = "";
			string[] temp = null;
			temp = sValue.Split("$".ToCharArray());
			if (temp.Length > 1)
			{
				field = temp[0];
				subfield = temp[1];
			}
			else
			{
				if (IsTask == false)
				{
					my_Help.MessageBox(this , "Function requires a field/subfield pair.", "User Input Error");
				}
				return false;
			}

			// "(^.)(.)" captures the first two characters. The template keeps the first as is and
			// wraps the second in ucase.
			string regex = "(^.)(.)";
			string Replace = "$1ucase($2)";

			SetCase(regex, Replace, field, subfield);

			return true;

		}

		internal void MnuEditChangeCaseTitle_Activated(Object sender, System.EventArgs e)
		{
            helpers my_Help = new helpers();
            string field = my_Help.InputBox(Window, "Convert data to Sentence Case", "Field/Subfield to process: e.g. 245$a", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
				return ;
			}

			if (! bTask)
			{
				ProcessTitleCase(field);
			}
			else
			{
				string sValue = "TITLECASE" + "\t" + field;
				pTEditor.SetTask(sValue, pTaskIndex);
				Close();
			}
		}

		private bool ProcessTitleCase(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers my_Help = new helpers();
			string field = "";
			string subfield = "";
			string[] temp = null;
			temp = sValue.Split("$".ToCharArray());
			if (temp.Length > 1)
			{
				field = temp[0];
				subfield = temp[1];
			}
			else
			{
				if (IsTask == false)
				{
                    my_Help.MessageBox(this , "Function requires a field/subfield pair.", "User Input Error");
				}
				return false;
			}

			// Captures the first character as $1 and the rest as $2, and wraps $2 in titlecase.
			string regex = "(.)(.*)";
			string Replace = "$1titlecase($2)";

			SetCase(regex, Replace, field, subfield);

			return true;

		}

		#region "File Compilation"

		private void MnuFileCompile_Activated(object sender, System.EventArgs e)
		{
			// The menu command compiles with cOptions 0, so the encoding comes only from the
			// settings read in CompileFile.
			CompileFile();
		}

		/// <summary>
		/// Compiles the editor's mnemonic text into a binary file chosen in a save dialog. Without
		/// a loaded file the text goes through a temp file. Otherwise it is first written over the
		/// loaded file, except for XML, which gets a temp file instead. A non-zero error number
		/// shows a message and stops before the status line is set.
		/// </summary>
		private void CompileFile(int cOptions = 0)
		{
			helpers my_Help = new helpers();
			string lPathDefaultDir = "";
			string temp_file = "";
			string save_file = "";
			string sResults = "";
			string sFFile = "";

			if (Loaded_File.Length == 0)
			{
				cxmlini.GetSettings(my_Help.XMLPath(), "settings", "save", my_Help.UserDataPath(), ref lPathDefaultDir);
				temp_file = my_Help.GenerateTempFile();

				if (temp_file.Length > 0)
				{
					//Save the document
					SaveFile(temp_file, false, false);
					txt_change = true;

					int iEncodingValue = 0;
					string lFlag = "";
					cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref lFlag);
					// The UTF-8 setting wins: iEncodingValue becomes 3 when it is "1". The MARC-8
					// setting is checked only otherwise and gives 2; with neither set the value
					// stays 0.
					if (lFlag == "1")
					{
						iEncodingValue=3;
					}
					else
					{
						cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref lFlag);
						if (lFlag == "1")
						{
							iEncodingValue=2;
						}
					}
		
							save_file = my_Help.SaveDialog(Window, "Save File", lPathDefaultDir, new string[] { "mrc" }); 


					// A non-zero cOptions from the caller overrides the value taken from the
					// settings.
					if (cOptions != 0)
					{
						iEncodingValue = cOptions;
					}

					if (save_file.Length == 0)
					{
						return ;
					}
					

                    var mng = my_Help.CreateMARCEngine();
					int record_count = 0;
					int error_num = 0;

					DateTime start_time = DateTime.Now;
					DateTime end_time;
					TimeSpan elapsed;


					start_time = DateTime.Now;
					// iEncodingValue 2 passes 3 to ReadMnemonic and 3 passes 2. Values 0, 1 and
					// any other use the three-argument call.
					switch (iEncodingValue)
					{
						case 0:
						case 1:
							record_count = mng.ReadMnemonic(ref temp_file, ref save_file, out error_num);
							break;
                        case 2:
							record_count = mng.ReadMnemonic(ref temp_file, ref save_file, out error_num, 3);
							break;
                        case 3:
							record_count = mng.ReadMnemonic(ref temp_file, ref save_file, out error_num, 2);
							break;
						default:
							record_count = mng.ReadMnemonic(ref temp_file, ref save_file, out error_num);
							break;
					}
					if (error_num != 0)
					{
                        my_Help.MessageBox(this , "Error Number: " + error_num, "Processing Error");
                        return;
					}

					end_time = DateTime.Now;
					elapsed = end_time.Subtract(start_time);
					// Example status: "12 records processed in 0.250000 seconds."
					sResults = record_count + " records processed in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
					lbStatus.StringValue = sResults;
				}
				//Clean up
				if (System.IO.File.Exists(temp_file))
				{
					System.IO.File.Delete(temp_file);
				}
			}
			else
			{
				sFFile = Loaded_File;
				// A document loaded from a file ending in "xml" is saved to a temp file, so the
				// XML file itself is not overwritten with mnemonic text.
				if (Loaded_File.ToLower().EndsWith("xml"))
				{
					sFFile = my_Help.GenerateTempFile();
				}
				SaveFile(sFFile, false, false);


				int iEncodingValue = 0;
				string lFlag = "";
				cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssaveutf8", "0", ref lFlag);
				if (lFlag == "1")
				{
					iEncodingValue=3;
				}
				else
				{
					cxmlini.GetSettings(my_Help.XMLPath(), "settings", "marceditoralwayssavemarc8", "0", ref lFlag);
					if (lFlag == "1")
					{
						iEncodingValue=2;
					}
				}
				save_file = my_Help.SaveDialog(Window, "Save File", lPathDefaultDir, new string[] {"mrc"}); 
				
				if (save_file.Length == 0)
				{
					return ;
				}

				if (cOptions != 0)
				{
					iEncodingValue = cOptions;
				}

                var mng = my_Help.CreateMARCEngine();
				int record_count = 0;
				int error_num = 0;

				DateTime start_time = DateTime.Now;
				DateTime end_time;
				TimeSpan elapsed;

				
				start_time = DateTime.Now;
				// Uses the same encoding mapping as the branch without a loaded file: 2 passes 3,
				// 3 passes 2, and anything else uses the three-argument call.
				switch (iEncodingValue)
				{
					case 0:
					case 1:
						record_count = mng.ReadMnemonic(ref sFFile, ref save_file, out error_num);
						break;
					case 2:
						record_count = mng.ReadMnemonic(ref sFFile, ref save_file, out error_num, 3);
						break;
					case 3:
						record_count = mng.ReadMnemonic(ref sFFile, ref save_file, out error_num, 2);
						break;
					default:
						record_count = mng.ReadMnemonic(ref sFFile, ref save_file, out error_num);
						break;
				}
				if (error_num != 0)
				{		
                    sResults = "Error Number: " + error_num;
                    my_Help.MessageBox(this , sResults, "Processing Error");
					return ;
				}
				
				end_time = DateTime.Now;
				elapsed = end_time.Subtract(start_time);
				sResults = record_count + " records processed in " + elapsed.TotalSeconds.ToString("0.000000") + " seconds.";
				lbStatus.StringValue = sResults;
			}
		}
		#endregion



		internal void MnuEditChangeCasetoUpper_Activated(Object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Convert data to UPPER CASE", "Field/Subfield to process: e.g. 245$a", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
				return ;
			}

			if (bTask == false)
			{
				ProcessUpperCase(field);
			}
			else
			{
				string sValue = "UPPERCASE" + "\t" + field;
				pTEditor.SetTask(sValue, pTaskIndex);
				this.Close();
			}
		}


		private bool ProcessUpperCase(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers my_Help = new helpers();
			string field = "";
			string subfield = "";
			string[] temp = null;
			temp = sValue.Split("$".ToCharArray());
			if (temp.Length > 1)
			{
				field = temp[0];
				subfield = temp[1];
			}
			else
			{
				if (IsTask == false)
				{
					my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
				}
				return false;
			}

			// "$+" refers to the last captured group, here (.*), which is everything after the
			// first character.
			string regex = "(.)(.*)";
			string Replace = "$1ucase($+)";
			SetCase(regex, Replace, field, subfield);
			return true;
		}


		internal void MnuEditChangeCaseInitial_Activated(Object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Convert data to Initial case", "Field/Subfield to process: e.g. 245$a", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
				return ;
			}

			if (bTask == false)
			{
				ProcessInitialCase(field);
			}
			else
			{
				string sValue = "INITIALCASE" + "\t" + field;
				pTEditor.SetTask(sValue, pTaskIndex);
				Close();
			}
		}

		private bool ProcessInitialCase(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers my_Help = new helpers();
			string field = "";
			string subfield = "";
			string[] temp = null;
			temp = sValue.Split("$".ToCharArray());
			if (temp.Length > 1)
			{
				field = temp[0];
				subfield = temp[1];
			}
			else
			{
				if (IsTask == false)
				{
					my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
				}
				return false;
			}

			// Three groups: the first character is kept, the second is wrapped in ucase and the
			// rest in lcase.
			string regex = "(.)(.)(.*)";
			string Replace = "$1ucase($2)lcase($3)";

			SetCase(regex, Replace, field, subfield);

			return true;

		}

		internal void MnuEditChangeCasetoLower_Activated(Object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string field = my_Help.InputBox(Window, "Convert data to lower case", "Field/Subfield to process: e.g. 245$a", "");

			if (field.Trim().Length == 0)
			{
				my_Help.MessageBox(this, "Field/Subfield cannot be left blank", "User Input Error");
				return ;
			}

			if (bTask == false)
			{
				ProcessLowerCase(field);
			}
			else
			{
				string sValue = "LOWERCASE" + "\t" + field;
				pTEditor.SetTask(sValue, pTaskIndex);
				this.Close();
			}
		}

		private bool ProcessLowerCase(string sValue, bool IsTask = false, bool bSilent = false)
		{
			helpers my_Help = new helpers();
			string field = "";
			string subfield = "";
			string[] temp = null;
			temp = sValue.Split("$".ToCharArray());
			if (temp.Length > 1)
			{
				field = temp[0];
				subfield = temp[1];
			}
			else
			{
				if (IsTask == false)
				{
					my_Help.MessageBox(this, "Function requires a field/subfield pair.", "User Input Error");
				}
				return false;
			}

			string regex = "(.)(.*)";
			string Replace = "$1lcase($+)";

			SetCase(regex, Replace, field, subfield);

			return true;
		}
		/// <summary>
		/// Saves the document to a temp file and builds Params as the tag with a leading "=", the
		/// subfield, the regex and the replacement after fixRegEx. Edit_Subfield gets these with
		/// binary and text comparison modes, returns the output path and sets Count by ref. Undo is
		/// registered only when Count &gt; 0, so a pass that changes nothing leaves the editor as
		/// it was.
		/// </summary>
		private void SetCase(string regex, string replace, string field, string subfield)
		{
			helpers my_Help = new helpers();

			string temp_file = my_Help.GenerateTempFile();
			
			meedit60.meedit60 meprc = new meedit60.meedit60("");
			SaveFile(temp_file, false, false, false);
			
			string[] Params = new string[4];
			Params[0] = "=" + field;
			Params[1] = subfield;
			Params[2] = regex;
			Params[3] = meprc.fixRegEx(replace);

			int[] comparison = new int[2];
			int Count = 0;
			comparison[0] = (int) meedit60.meedit60.TextCompare.vbBinaryCompare;
			comparison[1] = (int) meedit60.meedit60.TextCompare.vbTextCompare;

            string sfile = meprc.Edit_Subfield(ref temp_file, ref Params, ref comparison, ref Count, true);
			
			if (Count > 0)
			{
                my_Help.SetSpecialUndo(this, Count, temp_file, sfile);
			}
		}

		/// <summary>
		/// Reloads gTempSpecial after clearing the paging tables, ignoring any errors from
		/// clearing, and resetting the counters. If a mod file exists, it is deleted and
		/// gTempSpecial becomes the new gModFile; otherwise gTempSpecial is deleted after loading.
		/// gTempSpecial is then emptied, so a second undo does nothing.
		/// </summary>
		private void MnuEditSpecialUndo_Activated(System.Object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();
			txt_change = false;
			if (gTempSpecial.Length > 0 && System.IO.File.Exists(gTempSpecial))
			{
				try
				{
					File_Positions.Clear();
					Page_Table.Clear();
				}
				catch
				{
				}

				TotalRecords = 0;
				MaxPage = 0;
				CurrentPage = 0;

                LoadFile(gTempSpecial, false, false, true);

				if (gModFile.Length > 0 && System.IO.File.Exists(gModFile))
				{
					System.IO.File.Delete(gModFile);
					gModFile = gTempSpecial;
				}
				else
				{
					System.IO.File.Delete(gTempSpecial);
				}

				gTempSpecial = "";

				my_Help.LogString(logfilehandler, "-1", "", "", "Special Undo");

			}
		}
		
		private void MnuEditReplace_Activated(object sender, System.EventArgs e)
		{
		    // The constructor argument selects the mode: 1 opens the window for replace, 0 (in
		    // MnuEditFind_Activated) for find.
		    frmFindReplaceController m_frmFindReplace = new frmFindReplaceController(1) {MarcEditor_Window = this};
            m_frmFindReplace.Window.Center();
            m_frmFindReplace.ShowWindow(this);
		}

		private void MnuEditFind_Activated(object sender, System.EventArgs e)
		{
		    frmFindReplaceController m_frmFindReplace = new frmFindReplaceController(0){MarcEditor_Window = this};
            m_frmFindReplace.Window.Center();
            m_frmFindReplace.ShowWindow(this);
		}

		private void MnuEditJump2Record_Activated(object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string msg = "Jump to Record:";

			string record = my_Help.InputBox(Window, "Jump to Record Number...", msg, "");
			// Empty or non-numeric input is ignored without a message.
			if (!String.IsNullOrEmpty(record) && my_Help.IsNumeric(record, ""))
			{
				JumpToRecord(Convert.ToInt32(record));
			}
		}

		private void MnuEditJump2Page_Activated(object sender, System.EventArgs e)
		{
			helpers my_Help = new helpers();

			string record = my_Help.InputBox(Window, "Enter Page Number", "Jump to Page...", "");

			if (! String.IsNullOrEmpty(record) && my_Help.IsNumeric(record, ""))
			{
                // Any exception from the conversion or from JumpToPage is shown in a message box
                // instead of being raised.
                try
                {
                    int page_num = Convert.ToInt32(record);
                    JumpToPage(page_num);
                }
                catch (Exception ex)
                {
                    my_Help.MessageBox(this, ex.ToString(), "Jump Error");
                }
			}
		}

		/// <summary>
		/// Finds the page by ceiling division. With 100 records per page, record 250 gives 250 /
		/// 100 = 2 with a remainder of 50, so page 3, while record 200 gives page 2. CurrentPage is
		/// zero-based, hence page_num - 1 in the comparison. The record's position on the page is
		/// (recordnum - 1) % per-page: record 250 is the 50th leader line, at index 49. Exceptions
		/// are swallowed.
		/// </summary>
		public void JumpToRecord(int recordnum)
		{
			string records_per_page = clsGlobal.RECORDS_PER_PAGE;

			try
			{
				int page_num = (recordnum / Convert.ToInt32(records_per_page));
                if (recordnum % Convert.ToInt32(records_per_page) != 0)
                    page_num++;
            
                if (page_num - 1 != CurrentPage)
				{
					JumpToPage(page_num);
				}
				
				string text = rEdit.Value;
				string[] stext = text.Split(Environment.NewLine, System.StringSplitOptions.None);

				int location = 0;
				int start_pos = 0;

				foreach (string line in stext)
				{
					if (line.StartsWith("=LDR") || line.StartsWith("=000"))
					{
						if ((recordnum - 1) % Convert.ToInt32(records_per_page) == location)
						{
							rEdit.ScrollRangeToVisible(new Foundation.NSRange(start_pos + 1, 1));
							break;
						}
						location += 1;
					}


					// start_pos adds each line's length plus the newline length, so it holds the
					// character offset of the next line's start.
					start_pos += line.Length + Environment.NewLine.Length;
				}
			}
			catch
			{
			}

		}


		/// <summary>
		/// Takes a one-based page number and sets CurrentPage to page - 1. It acts only when
		/// File_Positions has entries. If Page_Table has a value keyed by that page, LoadPage uses
		/// it; otherwise the whole source is reloaded, from gModFile when that file exists, else
		/// from Loaded_File. Both change flags are cleared during the load and restored afterwards,
		/// so the caller's change state survives it.
		/// </summary>
		public void JumpToPage(int page)
		{
			//initialize
			helpers my_Help = new helpers();
			
			bool saved_txt_change = txt_change;
			bool saved_manual_change = manual_change;
			
			// CheckChanges runs before the source file is chosen and before CurrentPage changes.
			CheckChanges();
			
			string temp_file = Loaded_File;
			if (gModFile != "" && System.IO.File.Exists(gModFile))
			{
				temp_file = gModFile;
			}

			if (File_Positions.Count > 0)
			{
				CurrentPage = page - 1;

				if (Page_Table[CurrentPage.ToString()] != null)
				{
					txt_change = false;
					manual_change = false;
                    LoadPage((string)Page_Table[CurrentPage.ToString()]);
					txt_change = saved_txt_change;
					manual_change = saved_manual_change;
				}
				else
				{

					txt_change = false;
					manual_change = false;
					LoadFile(temp_file, false, false, saved_txt_change);
					txt_change = saved_txt_change;
					manual_change = saved_manual_change;
				}
			}

			txt_change = saved_txt_change;
		}

		#endregion

		#region  Menubar Actions 

		void MnuFileNew_Activated(object sender, EventArgs e)
		{
			frmMarcEditorController m_frmME = new frmMarcEditorController();
			m_frmME.ShowWindow(clsGlobal.global_main_window_object);
		}
		void MnuFileReturn2Main_Activated(object sender, EventArgs e)
		{
			// Shows the main window first and then closes this editor window.
			clsGlobal.global_main_window_object.ShowWindow(this);
			this.Window.Close();
		}
		
		/// <summary>
		/// If the editor already holds text and the "new_window" setting is "1", a new editor
		/// window runs this same handler, its change flags are cleared, and this window returns.
		/// Otherwise the open dialog starts in the last used folder, which is saved before loading.
		/// SaveOpenRecent runs after the try, so the file is added to the recent list even when
		/// LoadFile threw.
		/// </summary>
		public void MnuFileOpen_Activated(object sender, EventArgs e)
		{
			helpers my_Help = new helpers();
			if (rEdit.Value.Length > 0)
			{
				string lFlag = "";
				cxmlini.GetSettings(my_Help.XMLPath(), "settings", "new_window", "0", ref lFlag);
				if (lFlag == "1")
				{
                    frmMarcEditorController edit = new frmMarcEditorController();
                    edit.Window.Center();
                    
                    edit.MnuFileOpen_Activated(sender, new EventArgs());
                    edit.ShowWindow(clsGlobal.global_main_window_object);
                    edit.txt_change = false;
                    edit.manual_change = false;
                    return;
				}
			}
			

			string lPathDefaultDir = "";
			string sFile = "";
			CurrentPage = 0;

			LoadOverride = false;

			cxmlini.GetSettings(my_Help.XMLPath(), "settings", "open", my_Help.UserDataPath(), ref lPathDefaultDir);

			sFile = my_Help.OpenDialog(this, "Open File", lPathDefaultDir, new string[]{ "mrk" , "mrk8" , "mrc" , "xml" , "rdf" }, true); 



            if (!string.IsNullOrEmpty(sFile))
            {
                try
                {
                    cxmlini.SaveSettings(my_Help.XMLPath(), "settings", "open", System.IO.Path.GetDirectoryName(sFile));
                    LoadFile(sFile, true, true, false);
                }
                catch (Exception ex2)
                {
                    my_Help.MessageBox(this, ex2.ToString(), "Error Message");
                }
                SaveOpenRecent(sFile);
            }
		}
		
		#endregion

		#region  Helpers 

		/// <summary>
		/// When a special undo or a mod file is present, gModFile is copied into
		/// tmp_task_special_file, but only if that file does not exist yet; copy errors are
		/// ignored. Otherwise the current document is saved to a fresh temp file.
		/// </summary>
		private void CaptureMods()
		{
			helpers my_Help = new helpers();
			if (gTempSpecial != "" || gModFile != "")
			{
				if (!System.IO.File.Exists(tmp_task_special_file))
				{
					tmp_task_special_file = my_Help.GenerateTempFile();
					try
					{
						System.IO.File.Copy(gModFile, tmp_task_special_file);
					}
					catch
					{
					}
				}
			}
			else
			{
				tmp_task_special_file = my_Help.GenerateTempFile();
				SaveFile(tmp_task_special_file, false, false);
			}
		}
		
		private void RunTask(string lpath)
		{
			// Forwards to the four-argument overload with false, null and false.
			RunTask(lpath, false, null, false);
		}
		
		#endregion
    }
}
