/*
 * A four-page wizard that builds a profile mapping the columns of a sample XML or JSON file to
 * MARC fields, saves it as a text file and appends a line for it to the function list config. Page
 * 1 checks the name, sample file and save path, stores them in the p* fields and lists the first
 * children of the XML document element. Page 2 fixes the record node and asks
 * meparsemarkup.delimitedText for a preview whose header and sample rows fill cmb_list. On page 3
 * BuildArgument, join and delete edit arr_args and arguments_table together. The last button
 * writes the profile and registers it, so each page's state must be set before the next runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
using Foundation;
using AppKit;
using System.Xml;
using System.IO;
using System.Text;
using meparsemarkup;


namespace Mac_MarcEdit
{
	/// <summary>
	/// The Register attribute exposes the class to the Objective-C runtime under this name, so the
	/// nib can create it.
	/// </summary>
	[Register("frmXMLProfilerWizardController")]
	public class frmXMLProfilerWizardController : NSWindowController
	{
		
		/// <summary>
		/// Holds one meparsemarkup.delimitedText.T_Fields per mapping; entry i always matches row i
		/// of arguments_table, and the delete, join and edit paths depend on that.
		/// </summary>
		ArrayList	arr_args = new ArrayList();
		/// <summary>
		/// Set to 0, 1 or 2 from the radio buttons in Click_Page1 and written as the last column of
		/// the registration line.
		/// </summary>
		int		pFinalOutputFormat;
		/// <summary>
		/// Function alias, set from txt_name in Click_Page1 and written first on the registration
		/// line.
		/// </summary>
		string	pFunctionAlias = "";
		/// <summary>
		/// Path of the sample file, set in Click_Page1 and read again by the page 2 preview.
		/// </summary>
		string	pXMLFile2Profile = "";
		/// <summary>
		/// Target path of the profile; Cmd_next_page3 overwrites this file and records the path in
		/// the config.
		/// </summary>
		string	pSaveNewProfile = "";
		/// <summary>
		/// Record node path, set on page 2 or from a loaded profile's #RECORD_NODE line, and
		/// written back into the saved profile.
		/// </summary>
		string pRecordNode2Parse = "";
		/// <summary>
		/// Number of document-element children that LoadXmlFile lists; CONSTLIMIT is also the row
		/// limit passed to the preview parsers.
		/// </summary>
		int		pRecordLimit = CONSTLIMIT;
        private const int CONSTLIMIT = 5;
		/// <summary>
		/// When above -1, BuildArgument replaces this row instead of appending; BuildArgument sets
		/// it back to -1 after every build.
		/// </summary>
		int internal_pointer = -1;

		/// <summary>
		/// Name of the XML root element, used as the record node when ck_document_element is on.
		/// </summary>
		string document_node_name = "";
		/// <summary>
		/// Either "xml" or "json", chosen from the sample file's extension in Click_Page1; it picks
		/// the parser on page 2.
		/// </summary>
		string record_type = "xml";
		TableController table_parent_node_table;
		TableController arguments_table;

        /// <summary>
        /// Key is the row index in table_node_parents, value is that child's indented text tree; it
        /// is rebuilt on each LoadXmlFile.
        /// </summary>
        Dictionary<int, string> record_data = new Dictionary<int, string>();
		/// <summary>
		/// Grows by one on each join click, so each later join prefixes one more asterisk than the
		/// join before it.
		/// </summary>
		int join_level = 0;

        #region Init and Awake
        /// <summary>
        /// Used by the runtime when it wraps an existing native object.
        /// </summary>
        public frmXMLProfilerWizardController (IntPtr handle) : base (handle)
		{
		}
		
		[Export ("initWithCoder:")]
		public frmXMLProfilerWizardController (NSCoder coder) : base (coder)
		{
		}
		
		/// <summary>
		/// Loads the nib named "frmXMLProfilerWizard".
		/// </summary>
		public frmXMLProfilerWizardController () : base ("frmXMLProfilerWizard")
		{
		}
		/// <summary>
		/// Outlets are only connected at this point, so the handlers and the two TableController
		/// wrappers are set up here; the wizard then starts on page 1.
		/// </summary>
		public override void AwakeFromNib ()
		{
			this.Window.BackgroundColor = NSColor.White;
			base.AwakeFromNib ();
			
			cmdOpen.Activated += CmdOpen_Activated;
			cmdSave.Activated += CmdSave_Activated;
			
			cmd_page1_next.Activated += Cmd_page1_next_Activated;
			cmd_page2_next.Activated += Cmd_page2_next_Activated;
			cmd_next_page3.Activated += Cmd_next_page3_Activated;
			cmd_Close.Activated += Cmd_Close_Activated;
			cmd_delete.Activated += Cmd_delete_Activated;
			cmd_join.Activated += Cmd_join_Activated;
			cmd_load_profile.Activated += Cmd_load_profile_Activated;
			cmd_add_arg.Activated += Cmd_add_arg_Activated;
			ckLoadAttributes.Activated += CkLoadAttributes_Activated;

			ck_calc.Activated += Ck_calc_Activated;
			ck_const.Activated += Ck_const_Activated;
			ck_document_element.Activated += Ck_document_element_Activated;
			ck_repeated.Activated += Ck_repeated_Activated;
			ck_sort.Activated += Ck_sort_Activated;
			ck_trim.Activated += Ck_trim_Activated;
			
			rd_marc.Activated += Rd_marc_Activated;
			rd_marcxml.Activated += Rd_marcxml_Activated;
			rd_other.Activated += Rd_other_Activated;

			table_node_parents.DoubleClick += Table_node_parents_DoubleClick;

			table_parent_node_table = new TableController(table_node_parents);
			arguments_table = new TableController(table_view);

			ShowPage(pages.page1);
		}

        /// <summary>
        /// Toggling the checkbox reruns the whole page 1 step, so the tree is rebuilt with or
        /// without attributes and the wizard moves on to page 2 once validation passes.
        /// </summary>
        void CkLoadAttributes_Activated(object sender, EventArgs e)
        {
			Click_Page1(ckLoadAttributes.State == NSCellStateValue.On);
        }

        #endregion
        #region table control events
		/// <summary>
		/// A double-click shows that child's tree and copies its name into txt_selected_element,
		/// which page 2 uses as the record node.
		/// </summary>
		void Table_node_parents_DoubleClick(object sender, EventArgs e)
		{
			int x = (int)this.table_node_parents.SelectedRow;
			if (x > -1)
			{
				// Rows and record_data keys are added together in LoadXmlFile, so the selected row
				// number is also the dictionary key.
				this.txt_tree_preview.Value = this.record_data[x];
			}
			this.txt_selected_element.StringValue = this.table_parent_node_table.GetItem(x, 0);
		}
        #endregion
        #region Page buttons
        /// <summary>
        /// The values match the tab indexes that ShowPage passes to tabContainer.SelectAt.
        /// </summary>
        enum pages
        {
            page1 = 0,
            page2 = 1,
            page3 = 2,
            page4 = 3
        }
		/// <summary>
		/// Page 1 hides the other boxes; later pages only unhide their own box and select their
		/// tab, so earlier boxes keep their Hidden state.
		/// </summary>
		void ShowPage(pages pg)
		{
			switch(pg)
			{
                case pages.page1:
				{
					Page1.Hidden = false;
					Page2.Hidden = true;
					Page3.Hidden = true;
                        Page4.Hidden = true;
					break;
				}
                case pages.page2:
                    {
                        Page2.Hidden = false;
                        this.tabContainer.SelectAt(1);
			         break;
			        }
                case pages.page3:
				{
						this.Page3.Hidden = false;
						this.tabContainer.SelectAt(2);
				      break;
			    }
                case pages.page4:
                        {
                            Page4.Hidden = false;
                            this.tabContainer.SelectAt(3);
                            break;
                        }
            }
		}
		#endregion

		#region radio boxes
		/// <summary>
		/// The radio states are read directly in Click_Page1, so these handlers have nothing to do.
		/// </summary>
		void Rd_other_Activated(object sender, EventArgs e)
		{
			
		}

		void Rd_marcxml_Activated(object sender, EventArgs e)
		{
			
		}

		void Rd_marc_Activated(object sender, EventArgs e)
		{
			
		}
		#endregion

		#region checkboxes 
		/// <summary>
		/// Checkbox states are read when a mapping is built or a profile is saved, so the click
		/// handlers are empty.
		/// </summary>
		void Ck_trim_Activated(object sender, EventArgs e)
		{
			
		}

		void Ck_sort_Activated(object sender, EventArgs e)
		{
			
		}

		void Ck_repeated_Activated(object sender, EventArgs e)
		{
			
		}

		void Ck_document_element_Activated(object sender, EventArgs e)
		{
			
		}

		void Ck_const_Activated(object sender, EventArgs e)
		{
			
		}

		void Ck_calc_Activated(object sender, EventArgs e)
		{
			
		}
		#endregion
		#region args
		/// <summary>
		/// Passes false, so the field/subfield prompt in BuildArgument can appear on this add.
		/// </summary>
		void Cmd_add_arg_Activated(object sender, EventArgs e)
		{
				BuildArgument(false);
		}
		/// <summary>
		/// Lets the user pick a .xprofile file and load its mappings; the dialog opens at the
		/// "open" value read from the settings section.
		/// </summary>
		void Cmd_load_profile_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string str_open;
			string initial = ""; 
			cxmlini.GetSettings(h.XMLPath(), "settings", "open", h.XSLTPath(), ref initial);
			str_open = h.OpenDialog(this, "Open Profile File", initial, new string[] { ".xprofile" }, true);
			
			// A result of "untitled" counts as no file, and the method returns before anything is
			// cleared.
			if (str_open.Trim().ToLower() == "untitled")
				str_open = "";
			
			if (str_open.Trim().Length == 0) {	return;	}

			// The mappings table and arr_args are cleared together, once a profile is picked.
			arr_args.Clear();
			arguments_table.ClearItems();
			LoadTemplate(str_open);
		}

		/// <summary>
		/// Reads the format Cmd_next_page3 writes: "***Repeatable", #RECORD_NODE=, #CALC_NONFILING
		/// and #SORT set state, other '#' lines are skipped, and each remaining nonblank line
		/// becomes one mapping. A line with fewer than four parts or a non-numeric column number
		/// throws, and nothing here catches it.
		/// </summary>
		internal void LoadTemplate(string str_OpenFile)
		{
			helpers h = new helpers();
			int x = 0;
			string strLine;
			string[] arrLine;
			FileStream fs;
			StreamReader sr;
			meparsemarkup.delimitedText.T_Fields field;

			fs = new FileStream(str_OpenFile, FileMode.Open, FileAccess.Read);
			sr = new StreamReader(fs, System.Text.Encoding.UTF8);
		
			field = new meparsemarkup.delimitedText.T_Fields();
		
			while(sr.Peek() > -1)
			{
				strLine = sr.ReadLine();
				if (strLine.Trim().Length != 0)
				{
					if (strLine == "***Repeatable")
					{
						ck_repeated.State = NSCellStateValue.On;
					}
					else if (strLine.StartsWith("#RECORD_NODE"))
					{
						// Cuts the "#RECORD_NODE=" prefix by its length, so
						// "#RECORD_NODE=/root/rec " gives "/root/rec".
						pRecordNode2Parse = strLine.Substring((@"#RECORD_NODE=").Length).TrimEnd();
					}
					else if (strLine.StartsWith("#CALC_NONFILING"))
					{
						ck_calc.State = NSCellStateValue.On;
					}
					else if (strLine.StartsWith("#SORT"))
					{
						ck_sort.State = NSCellStateValue.On;
					}
					else if (strLine.StartsWith("#") == false)
					{
						if (strLine.IndexOf(Convert.ToChar(30)) > -1)
						{ arrLine = strLine.Split(Convert.ToChar(30).ToString().ToCharArray()); }
						else if (strLine.IndexOf("\\v") > -1)
						{ arrLine = strLine.Split(Convert.ToChar(30).ToString().ToCharArray()); }
						else
						{ arrLine = strLine.Split(Convert.ToChar(30).ToString().ToCharArray()); }
			
						// Parts 0 to 3 are the column number, indicators, target field and
						// punctuation.
						field.lng_Tab = Convert.ToInt32(arrLine[0]);
						field.str_Indicators = arrLine[1];
						field.str_MARC_Field = arrLine[2];
						field.str_Punc = arrLine[3];

						// Lines with only four parts give 0 for both the constant and the
						// repeatable flag.
						if (arrLine.Length > 4)
						{
							field.lng_Constant = Convert.ToInt32(arrLine[4]);
						}
						else
						{
							field.lng_Constant = 0;
						}
			
						if (arrLine.Length > 5)
						{
							field.lng_Repeatable = Convert.ToInt32(arrLine[5]);
						}
						else
						{
							field.lng_Repeatable = 0;
						}

						this.arr_args.Add(field);


						// The row text is "column  field  constant" with two spaces; Cmd_join
						// relies on the first double space to place its asterisks.
						this.arguments_table.Add(new TObject(field.lng_Tab + "  " + field.str_MARC_Field + "  " + field.lng_Constant, "", "", "", "", "", "", "", "", ""));


					}
					x++;
					h.DoEvents();
				}
			}
			sr.Close();
			fs.Close();
		}

        /// <summary>
        /// Marks the selected rows as joined by prefixing asterisks to the target field in both
        /// arr_args and the table row. On the first join, join_level is 1 and "245$a" becomes
        /// "*245$a"; the display "3  245$a  0" becomes "3  *245$a  0", inserted just after the
        /// first double space.
        /// </summary>
        void Cmd_join_Activated(object sender, EventArgs e)
		{
			join_level += 1;
          for (int x = (int)(this.arguments_table.GetRowCount()) - 1; x > -1; x--)
			{
			 if (table_view.IsRowSelected(x))
				{
					meparsemarkup.delimitedText.T_Fields fld = (meparsemarkup.delimitedText.T_Fields)arr_args[x];
					// "*".PadRight(join_level, '*') yields join_level asterisks, for example 2
					// gives "**".
					fld.str_MARC_Field = "*".PadRight(join_level, '*') + fld.str_MARC_Field;
					// The changed copy is stored back at the same index so the list and the row
					// stay matched.
					arr_args[x] = fld;
					string tmp = this.arguments_table.GetItem(x, 0);
					tmp = tmp.Insert(tmp.IndexOf("  ") + 2, "*".PadRight(join_level, '*'));
					this.arguments_table.SetItem(new TObject(tmp, "", "", "", "", "", "", "", "", ""), x);
				}

			}
			
		}

		void Cmd_delete_Activated(object sender, EventArgs e)
		{
			// Each selected row is removed from the table and from arr_args at the same index, so
			// the two lists stay in step.
			for (int x = (int)(this.arguments_table.GetRowCount()) - 1; x > -1; x--)
			{
				if (table_view.IsRowSelected(x))
				{
					// Walking from the last row down means removing row x never shifts the rows
					// still to be checked.
					arguments_table.DeleteItem(x);
					arr_args.RemoveAt(x);
				}
			}
		}
		#endregion
		#region page controls
		void Cmd_Close_Activated(object sender, EventArgs e)
		{
			
			this.Close();
		}

		/// <summary>
		/// Writes the profile (the flags, then the record node, then one separator-joined line per
		/// mapping), then appends a registration line to the function list. The config is copied to
		/// a .bak file first and restored from it if the append fails. The profile write happens
		/// before that try block.
		/// </summary>
		void Cmd_next_page3_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			meparsemarkup.delimitedText.T_Fields field;
			field = new meparsemarkup.delimitedText.T_Fields();
			ArrayList arr_fields = new ArrayList();

			// false overwrites any existing file; UTF8Encoding(false) writes no byte-order mark,
			// so the first line stays a plain '#' line for LoadTemplate.
			StreamWriter sw = new StreamWriter(pSaveNewProfile, false, new UTF8Encoding(false));

			string write_data = "";
            if (ck_sort.State == NSCellStateValue.On)
			{
				sw.WriteLine(@"#SORT");
			}
			if (ck_calc.State == NSCellStateValue.On)
			{
				sw.WriteLine(@"#CALC_NONFILING");
			}

			// Written on every save, even when pRecordNode2Parse is empty.
			sw.WriteLine("#RECORD_NODE=" + pRecordNode2Parse);

			for (int x = 0; x < arr_args.Count; x++)
			{
				field = (meparsemarkup.delimitedText.T_Fields)arr_args[x];

				// The six parts follow the order LoadTemplate reads them back.
				write_data = field.lng_Tab + "\u001E";
				write_data = write_data + field.str_Indicators + "\u001E";
				write_data = write_data + field.str_MARC_Field + "\u001E";
				write_data = write_data + field.str_Punc + "\u001E";
				write_data = write_data + field.lng_Constant.ToString() + "\u001E";
				write_data = write_data + field.lng_Repeatable.ToString();

				sw.WriteLine(write_data);
		}
			sw.Close();

			//Now I need to register it.
			string configFile = "";
			string backupPath;
				// The config file name comes from settings, with "function_list.dat" passed as the
				// default, and is joined to the config path.
				cxmlini.GetSettings(h.XMLPath(), "configs", "xml_function_list", "function_list.dat", ref configFile);
			configFile = h.ConfigPath() + configFile;

			backupPath = configFile + ".bak";
			// The backup is taken before the append so the catch block can restore the file
			// exactly.
			System.IO.File.Copy(configFile, backupPath, true);
			try
			{
				// Tab-separated fields: alias, profile path, the literal 2, and the output format
				// number.
				string write = pFunctionAlias + "\t" + pSaveNewProfile + "\t2\t" + pFinalOutputFormat.ToString();
				// true opens the config for appending, so existing entries are kept.
				sw = new StreamWriter(configFile, true, new UTF8Encoding(false));
				sw.WriteLine(write);
				sw.Close();
				lb_final_status.StringValue = lb_final_status.StringValue + Environment.NewLine + Environment.NewLine
					+ "Congratulations, your profile has registered with MarcEdit and saved to: " + pSaveNewProfile;
			}
			catch
			{
				System.IO.File.Copy(backupPath, configFile, true);
				h.MessageBox(this, "An error occurred while resaving the list.  Last change was not made.", "", false, false);
			}
			// Page 4 is shown whether registration succeeded or not.
			ShowPage(pages.page4);
		}
		
		/// <summary>
		/// Picks the record node, asks the parser for a preview limited to CONSTLIMIT, and fills
		/// cmb_list. Row 0 of the preview is treated as tab-separated column names, and each later
		/// row's values are paired with those names.
		/// </summary>
		void Cmd_page2_next_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string selected_item = this.txt_selected_element.StringValue;
			string xpath = "";
			if (ck_document_element.State == NSCellStateValue.On)
			{
				if (record_type == "xml")
				{
					xpath = document_node_name;
					pRecordNode2Parse = document_node_name;
				}
				else
				{
					// For JSON with the document-element option on, xpath is empty and
					// pRecordNode2Parse keeps its previous value.
					xpath = "";
				}

			}
			else
			{
				if (!string.IsNullOrEmpty(selected_item))
				{
					xpath = selected_item;
					pRecordNode2Parse = xpath;
				}
				else
				{
					h.MessageBox(this, "You must select the record node.", "", false, false);
					return;
				}
			}

			meparsemarkup.delimitedText dlm = new meparsemarkup.delimitedText();
			string[] columns;
			try
			{
				if (record_type == "xml")
					columns = dlm.parseXMLAsDelimitedPreview(pXMLFile2Profile, xpath, CONSTLIMIT);
				else if (record_type == "json")
				{
					// For the JSON path, I need to tweak the starting record element a bit before submitting to the processor. 
					if (Regex.IsMatch(xpath, @"\[\d*\]"))
					{
						// Strips every bracketed index, so "data.items[12]" becomes "data.items",
						// and that becomes the stored record node as well.
						xpath = Regex.Replace(xpath, @"\[\d*\]", "").TrimEnd();
						pRecordNode2Parse = xpath;
					}
					columns = dlm.parseJsonAsDelimitedPreview(pXMLFile2Profile, xpath, CONSTLIMIT);
				}
				else
					columns = dlm.parseXMLAsDelimitedPreview(pXMLFile2Profile, xpath, CONSTLIMIT);

			}
			catch
			{
				// Any parser exception ends the step and leaves the user on page 2.
				h.MessageBox(this, "Unable to process document using the defined record node.", "", false, false);
				return;
			}

			string tmp = "";
			int cnt = 1;

			if (columns == null)
			{
				h.MessageBox(this, "Unable to process this item using the defined noted.", "", false, false);
				return;
			}

			// For an empty result tmp stays "", the split yields one empty name, and the row loop
			// below adds nothing.
			if (columns.Count() >= 1)
			{
				tmp = columns[0];
			}
			string[] fields = tmp.Split("\t".ToCharArray());

			int y = 0;

			List<string> fieldlist = new List<string>();

			foreach (string fld in fields)
			{
                // Labels read "Field: 0:title"; BuildArgument splits on ':' and parses part 1, "
                // 0", so colons inside the name do not matter.
                fieldlist.Add("Field: " + y.ToString() + ":" + fld);
				y++;
			}

			cmb_list.RemoveAll();
			// cnt is 1 so the header row is skipped; each sample row adds one entry per value, so
			// a column can show up once per row.
			for (int x = cnt; x < columns.Length; x++)
			{
				if (!string.IsNullOrEmpty(columns[x]))
				{
					string[] fields2 = columns[x].Split("\t".ToCharArray());
					for (int i = 0; i < fields2.Length; i++)
					{
						string f1 = "";
						string f2 = "";

						// A value in a column past the header's count gets the label "[not set]".
						if (fieldlist.Count - 1 >= i)
						{
							try
							{
								f1 = fieldlist[i];
							}
							catch
							{
								f1 = "[null]";
							}
						}
						else
						{
							f1 = "[not set]";
						}

						if (fields2.Length - 1 >= i)
						{
							try
							{
								f2 = fields2[i];
							}
							catch
							{
								f2 = "[not set]";
							}
						}
						else
						{
							f2 = "[not set]";
						}

						string full = f1 + " : " + f2;
						cmb_list.Add(NSObject.FromObject(full));
					}
				}
			}
			ShowPage(pages.page3);

		}

		/// <summary>
		/// Checks the page 3 inputs and builds one T_Fields mapping, then appends it or replaces
		/// row internal_pointer. On success it clears the inputs; each failed check shows a message
		/// and returns with nothing changed.
		/// </summary>
		void BuildArgument(bool gSuppress)
		{
			helpers h = new helpers();
			bool suppress = gSuppress;
			int fieldpointer = 0;
			string field = "";
			string indicator = "";
			string str_mapto = "";
			string subfield = "";
			string punct = "";
            meparsemarkup.delimitedText.T_Fields fld;
			fld = new meparsemarkup.delimitedText.T_Fields();


			// With no combo selection only a constant mapping is allowed; its column number is the
			// combo count plus 100, for example 12 entries gives 112.
			if (this.cmb_list.SelectedIndex == -1)
			{
				if (ck_const.State == NSCellStateValue.On)
				{
					fieldpointer = (int)cmb_list.Count + 100;
				}
				else
				{
					h.MessageBox(this, "Field cannot be left undefined", "", false, false);
					return;
				}
			}
			else
			{
				// An entry reads "Field: N:name : value"; N is the column's own number.
				fieldpointer = Convert.ToInt32(cmb_list.SelectedValue.ToString().Split(':')[1]);
			}

			if (txt_map_to.StringValue.Trim().Length == 0)
			{
				h.MessageBox(this, "Map to field cannot be left undefined.", "", false, false);
				return;
			}

			// Splits the target at the first '$', so "245$a" gives field "245" and subfield "a";
			// asterisks are removed from the field so joined entries still pass the numeric test.
			if (txt_map_to.StringValue.IndexOf(@"$") > -1)
			{
				field = txt_map_to.StringValue.Substring(0, txt_map_to.StringValue.IndexOf(@"$"));
				field = field.Replace("*", "");
				subfield = txt_map_to.StringValue.Substring(field.Length + 1);

			}
			else
			{
				field = txt_map_to.StringValue;
				field = field.Replace("*", "");
			}

			// The stored target keeps the user's full text, including any subfield and asterisks.
			str_mapto = txt_map_to.StringValue;
			// Numeric fields of 10 and up need a subfield and two indicator characters, padded
			// with backslashes, so "1" becomes "1\" and an empty entry becomes two backslashes;
			// fields below 10 get none.
			if (meparsemarkup.helpers.IsNumeric(field))
            {
				if (Convert.ToInt32(field) >= 10)
				{
					if (subfield.Length == 0)
					{
						h.MessageBox(this, "MARC fields greater than 10 must define a subfield code.", "", false, false);
						return;
					}
					indicator = txt_indicator.StringValue;

					indicator = indicator.PadRight(2, '\\');
				}
				else
				{
					indicator = "";
				}
			}
			else if (field.ToUpper() == "LDR")
			{
				indicator = "";
			}
			else if (field.Length > 3 && suppress == false)
			{
				if (h.MessageBox(this, "Field/Subfield combinations must be defined at: 245$a" + "\n" + "It appears that your intention is to create such a pair.  If that's the case,please click Yes, and update the mapping.  If your data is not a field/subfield pair, click No to ignore this, as well as future messages.", "Mapping Error", true, true) == true)
				{
					return;
				}
				else
				{
					suppress = true;
				}
			}

			punct = txt_punc.StringValue;

			// lng_Tab holds the source column number taken from the combo label, or the constant
			// value computed above.
			fld.lng_Tab = fieldpointer;
			fld.str_MARC_Field = str_mapto;
			fld.str_Indicators = indicator;
			fld.str_Punc = punct;
			
			if (ck_const.State == NSCellStateValue.On)
			{
				fld.lng_Constant = 1;
			}
			else
			{
				fld.lng_Constant = 0;
			}
			if (ck_repeated.State == NSCellStateValue.On)
			{
				fld.lng_Repeatable = 1;
			}
			else
			{
				fld.lng_Repeatable = 0;
			}

			// Both lists change at the same index, or both append, which keeps rows and entries
			// matched.
			if (internal_pointer > -1)
			{
				arr_args[internal_pointer] = fld;
				arguments_table.SetItem(new TObject(fld.lng_Tab + "  " + fld.str_MARC_Field + "  " + fld.lng_Constant,  
				                                    "", "", "", "", "", "", "", "", ""), internal_pointer);
			}
			else
			{
				arr_args.Add(fld);

				arguments_table.Add(new TObject(fld.lng_Tab + "  " + fld.str_MARC_Field + "  " + fld.lng_Constant,
				                                "", "", "", "", "", "", "", "", ""));
			}
			
			// Inputs are cleared so the next mapping starts blank.
			txt_map_to.StringValue = "";
			txt_indicator.StringValue = "";
			txt_punc.StringValue = "";
			ck_const.State = NSCellStateValue.Off;
			ck_repeated.State = NSCellStateValue.Off;

			internal_pointer = -1; 

		}

		void Cmd_page1_next_Activated(object sender, EventArgs e)
		{
			Click_Page1(ckLoadAttributes.State == NSCellStateValue.On);
		}

        /// <summary>
        /// Requires the name, sample file and save path, copies them into the p* fields and reads
        /// the output format. .xml and .mrcx files get a tree preview using the attribute option,
        /// .json gets none, and any other extension is loaded as XML without attributes. Page 2 is
        /// shown even when LoadXmlFile reported an error.
        /// </summary>
        void Click_Page1(bool LoadAttributes = false)
        {
            helpers h = new helpers();

            if (txt_name.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "Function Name needs to be set.", "", false, false);
                return;

            }

            if (txt_sample_file.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "You need to select an XML file to profile.", "", false, false);
                return;
            }

            if (txt_SaveFile.StringValue.Trim().Length == 0)
            {
                h.MessageBox(this, "Save file must be set.", "", false, false);
                return;
            }

            pFunctionAlias = txt_name.StringValue;

            pXMLFile2Profile = txt_sample_file.StringValue;
            pSaveNewProfile = txt_SaveFile.StringValue;

            // If no radio is on, pFinalOutputFormat keeps its earlier value, 0 at first.
            if (rd_marc.State == NSCellStateValue.On)
                pFinalOutputFormat = 0;
            if (rd_marcxml.State == NSCellStateValue.On)
                pFinalOutputFormat = 1;
            if (rd_other.State == NSCellStateValue.On)
                pFinalOutputFormat = 2;

            // The extension test is case-insensitive because of ToLower.
            if (pXMLFile2Profile.ToLower().EndsWith(".xml") == true || pXMLFile2Profile.ToLower().EndsWith(".mrcx") == true)
            {
                LoadXmlFile(pXMLFile2Profile, LoadAttributes);
                record_type = "xml";
            }
            else if (pXMLFile2Profile.ToLower().EndsWith(".json") == true)
            {
                record_type = "json";
            }
            else
            {
                LoadXmlFile(pXMLFile2Profile, false);
                record_type = "xml";
            }
            ShowPage(pages.page2);
        }
        #endregion
		#region file menu options
		/// <summary>
		/// Only fills the save path box; Click_Page1 reads it later.
		/// </summary>
		void CmdSave_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string out_file = h.SaveDialog(this.Window, "Save File", "", new string[] {"xprofile"});
			txt_SaveFile.StringValue = out_file;
		}
		/// <summary>
		/// The dialog is limited to xml and json files, the two types the wizard can preview.
		/// </summary>
		void CmdOpen_Activated(object sender, EventArgs e)
		{
			helpers h = new helpers();
			string source_file = h.OpenDialog(this.Window, "Open File", "", new string[] {"xml", "json"}, true);
			txt_sample_file.StringValue = source_file;
		}
		#endregion
		#region Window class
		/// <summary>
		/// Gives the base window as the nib's frmXMLProfilerWizard type.
		/// </summary>
		public new frmXMLProfilerWizard Window {  get { return (frmXMLProfilerWizard)base.Window; } }
		#endregion
		#region XML Parser
		/// <summary>
		/// Loads the sample XML and lists up to pRecordLimit children of the document element, each
		/// with a text tree in record_data. A load failure shows the exception and returns before
		/// the table or record_data are touched.
		/// </summary>
		private void LoadXmlFile(string pUserFile1, bool bLoadAttributes = false)
		{
            helpers h = new helpers();
            XmlDocument xmlDoc = new XmlDocument();
            try
			{
				xmlDoc.Load(pUserFile1);
			}
			catch (Exception Xe)
			{
				h.MessageBox(this, "XML Loading Error.\n\nFull Exception:\n" + Xe.ToString(), "", false, false);
				return;
			}

			try
			{
				int xx = 0;

                // The preview and table are cleared before refilling, and record_data is replaced
                // below, so no rows from an earlier file remain.
                txt_tree_preview.Value = "";
				table_parent_node_table.ClearItems();
                lb_document_element.StringValue = "Document Element: " + xmlDoc.DocumentElement.Name;
				h.DoEvents();

                document_node_name = xmlDoc.DocumentElement.Name;
				int kount = 0;
				record_data = new Dictionary<int, string>();
				foreach(XmlNode xmlNode2 in xmlDoc.DocumentElement.ChildNodes)
				{
					// handle namespace.
					if (xmlNode2.Name == "namespace" && xmlNode2.ChildNodes.Count == 0 && string.IsNullOrEmpty(GetAttributeText(xmlNode2, "name")))
						continue;


					string nName = xmlNode2.Name;
					table_parent_node_table.Add(new TObject(nName, "", "", "", "", "", "", "", "", "")); 
					if (xmlNode2 != null)
					{
						string value = AddNode(xmlNode2, 0, bLoadAttributes);
						// kount counts only added nodes, so its value matches the row just added.
						record_data.Add(kount, value);
						kount++;
					}

					// The limit is checked after the node is added, so pRecordLimit children
					// are listed.
					if (xx >= pRecordLimit - 1)
					{
						break;
					}
					xx++;
				}
			}
			catch (Exception se)
			{
				h.MessageBox(this, se.Message, "", false, false);
			}
		}

		/// <summary>
		/// Returns the named attribute's value, or null when the node has no attribute collection
		/// (text nodes, for example) or lacks that attribute.
		/// </summary>
		private static string GetAttributeText(XmlNode inXmlNode, string name)
		{
				var att = inXmlNode.Attributes == null ? null : inXmlNode.Attributes[name];
			if (att != null)
			{
				return att.Value;
			}
			return null;
		}
		
		/// <summary>
		/// Builds an indented outline of a node, one tab per level. Nodes with children print a
		/// label and recurse; leaves print their "name" attribute or trimmed OuterXml. For
		/// &lt;rec&gt;&lt;title&gt;A&lt;/title&gt;&lt;/rec&gt; at level 0 the result is "rec",
		/// "\ttitle", "\t\tA", one per line.
		/// </summary>
		private string AddNode(XmlNode inXmlNode, int level, bool bLoadAttributes = false)
		{
			string spaces = "";
			string text = "";
			for (int i = 0; i < level; i++)
			{
				spaces += "\t";
			}
			
			if (inXmlNode.HasChildNodes)
			{
				if (inXmlNode.Attributes.Count > 0 && bLoadAttributes != false)
				{
					string nName = inXmlNode.Name;
					text += spaces + nName + Environment.NewLine;

					foreach (XmlAttribute att in inXmlNode.Attributes)
					{
						// Looking up by att.Name returns the value, so these lines show attribute
						// values; empty values are skipped.
						nName = GetAttributeText(inXmlNode, att.Name);
						if (!string.IsNullOrEmpty(nName))
						{
							text += spaces + ":@ " + nName + Environment.NewLine;
						}
					}
					XmlNodeList xnl2 = inXmlNode.ChildNodes;
					for (int i = 0; i <= xnl2.Count - 1; i++)
					{
						XmlNode xnd2 = inXmlNode.ChildNodes[i];
						if (xnd2 != null)
						{
							text += AddNode(xnd2, level + 1, bLoadAttributes);
						}
					}
				}
				else
				{	
					// A "name" attribute, when present, is shown in place of the element name.
					string nName = GetAttributeText(inXmlNode, "name");
					if (string.IsNullOrEmpty(nName))
					{
						nName = inXmlNode.Name;
					}
					text = spaces + nName + Environment.NewLine;
					XmlNodeList xnl = inXmlNode.ChildNodes;
					for (int i = 0; i <= xnl.Count - 1; i++)
					{
						XmlNode xnd = inXmlNode.ChildNodes[i];
						if (xnd != null)
						{
								text += AddNode(xnd, level + 1, bLoadAttributes);
						}
					}
				}
			}
			else
			{
				string nName = GetAttributeText(inXmlNode, "name");
				if (string.IsNullOrEmpty(nName))
				{
					// For a text node OuterXml is its text, so leaf lines show the data values.
					nName = inXmlNode.OuterXml.Trim();
				}
				
				text = spaces + nName + Environment.NewLine;


			}

			return text;


		}
		#endregion

        #region From Designer
        /// <summary>
        /// Outlets are bound from the nib by name; all are null until the nib loads.
        /// </summary>
        [Outlet]
        AppKit.NSButton ck_calc { get; set; }


        [Outlet]
        AppKit.NSButton ck_const { get; set; }


        [Outlet]
        AppKit.NSButton ck_document_element { get; set; }


        [Outlet]
        AppKit.NSButton ckLoadAttributes { get; set; }


        [Outlet]
        AppKit.NSButton ck_repeated { get; set; }


        [Outlet]
        AppKit.NSButton ck_sort { get; set; }


        [Outlet]
        AppKit.NSButton ck_trim { get; set; }


        [Outlet]
        AppKit.NSTabView tabContainer { get; set; }


        [Outlet]
        AppKit.NSComboBox cmb_list { get; set; }


        [Outlet]
        AppKit.NSButton cmd_add_arg { get; set; }


        [Outlet]
        AppKit.NSButton cmd_Close { get; set; }


        [Outlet]
        AppKit.NSButton cmd_delete { get; set; }


        [Outlet]
        AppKit.NSButton cmd_join { get; set; }


        [Outlet]
        AppKit.NSButton cmd_load_profile { get; set; }


        [Outlet]
        AppKit.NSButton cmd_next_page3 { get; set; }


        [Outlet]
        AppKit.NSButton cmd_page1_next { get; set; }


        [Outlet]
        AppKit.NSButton cmd_page2_next { get; set; }


        [Outlet]
        AppKit.NSButton cmdOpen { get; set; }


        [Outlet]
        AppKit.NSButton cmdSave { get; set; }


        [Outlet]
        AppKit.NSTextField lb_document_element { get; set; }


        [Outlet]
        AppKit.NSTextField lb_final_status { get; set; }


        [Outlet]
        AppKit.NSBox Page1 { get; set; }


        [Outlet]
        AppKit.NSBox Page2 { get; set; }


        [Outlet]
        AppKit.NSBox Page3 { get; set; }


        [Outlet]
        AppKit.NSBox Page4 { get; set; }


        [Outlet]
        AppKit.NSButton rd_marc { get; set; }


        [Outlet]
        AppKit.NSButton rd_marcxml { get; set; }


        [Outlet]
        AppKit.NSButton rd_other { get; set; }


        [Outlet]
        AppKit.NSTableView table_node_parents { get; set; }


        [Outlet]
        AppKit.NSTableView table_view { get; set; }


        [Outlet]
        AppKit.NSTextField txt_indicator { get; set; }


        [Outlet]
        AppKit.NSTextField txt_map_to { get; set; }


        [Outlet]
        AppKit.NSTextField txt_name { get; set; }


        [Outlet]
        AppKit.NSTextField txt_punc { get; set; }


        [Outlet]
        AppKit.NSTextField txt_sample_file { get; set; }


        [Outlet]
        AppKit.NSTextField txt_SaveFile { get; set; }


        [Outlet]
        AppKit.NSTextField txt_selected_element { get; set; }


        [Outlet]
        AppKit.NSTextView txt_tree_preview { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets it to null; the null checks let it run when some
        /// outlets were never bound.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ck_calc != null) {
                ck_calc.Dispose ();
                ck_calc = null;
            }

            if (ck_const != null) {
                ck_const.Dispose ();
                ck_const = null;
            }

            if (ck_document_element != null) {
                ck_document_element.Dispose ();
                ck_document_element = null;
            }

            if (ckLoadAttributes != null) {
                ckLoadAttributes.Dispose ();
                ckLoadAttributes = null;
            }

            if (ck_repeated != null) {
                ck_repeated.Dispose ();
                ck_repeated = null;
            }

            if (ck_sort != null) {
                ck_sort.Dispose ();
                ck_sort = null;
            }

            if (ck_trim != null) {
                ck_trim.Dispose ();
                ck_trim = null;
            }

            if (tabContainer != null) {
                tabContainer.Dispose ();
                tabContainer = null;
            }

            if (cmb_list != null) {
                cmb_list.Dispose ();
                cmb_list = null;
            }

            if (cmd_add_arg != null) {
                cmd_add_arg.Dispose ();
                cmd_add_arg = null;
            }

            if (cmd_Close != null) {
                cmd_Close.Dispose ();
                cmd_Close = null;
            }

            if (cmd_delete != null) {
                cmd_delete.Dispose ();
                cmd_delete = null;
            }

            if (cmd_join != null) {
                cmd_join.Dispose ();
                cmd_join = null;
            }

            if (cmd_load_profile != null) {
                cmd_load_profile.Dispose ();
                cmd_load_profile = null;
            }

            if (cmd_next_page3 != null) {
                cmd_next_page3.Dispose ();
                cmd_next_page3 = null;
            }

            if (cmd_page1_next != null) {
                cmd_page1_next.Dispose ();
                cmd_page1_next = null;
            }

            if (cmd_page2_next != null) {
                cmd_page2_next.Dispose ();
                cmd_page2_next = null;
            }

            if (cmdOpen != null) {
                cmdOpen.Dispose ();
                cmdOpen = null;
            }

            if (cmdSave != null) {
                cmdSave.Dispose ();
                cmdSave = null;
            }

            if (lb_document_element != null) {
                lb_document_element.Dispose ();
                lb_document_element = null;
            }

            if (lb_final_status != null) {
                lb_final_status.Dispose ();
                lb_final_status = null;
            }

            if (Page1 != null) {
                Page1.Dispose ();
                Page1 = null;
            }

            if (Page2 != null) {
                Page2.Dispose ();
                Page2 = null;
            }

            if (Page3 != null) {
                Page3.Dispose ();
                Page3 = null;
            }

            if (Page4 != null) {
                Page4.Dispose ();
                Page4 = null;
            }

            if (rd_marc != null) {
                rd_marc.Dispose ();
                rd_marc = null;
            }

            if (rd_marcxml != null) {
                rd_marcxml.Dispose ();
                rd_marcxml = null;
            }

            if (rd_other != null) {
                rd_other.Dispose ();
                rd_other = null;
            }

            if (table_node_parents != null) {
                table_node_parents.Dispose ();
                table_node_parents = null;
            }

            if (table_view != null) {
                table_view.Dispose ();
                table_view = null;
            }

            if (txt_indicator != null) {
                txt_indicator.Dispose ();
                txt_indicator = null;
            }

            if (txt_map_to != null) {
                txt_map_to.Dispose ();
                txt_map_to = null;
            }

            if (txt_name != null) {
                txt_name.Dispose ();
                txt_name = null;
            }

            if (txt_punc != null) {
                txt_punc.Dispose ();
                txt_punc = null;
            }

            if (txt_sample_file != null) {
                txt_sample_file.Dispose ();
                txt_sample_file = null;
            }

            if (txt_SaveFile != null) {
                txt_SaveFile.Dispose ();
                txt_SaveFile = null;
            }

            if (txt_selected_element != null) {
                txt_selected_element.Dispose ();
                txt_selected_element = null;
            }

            if (txt_tree_preview != null) {
                txt_tree_preview.Dispose ();
                txt_tree_preview = null;
            }
        }
        #endregion
    }
}
