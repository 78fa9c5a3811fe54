/*
 * Runs saved task lists against the editor's contents and loads files of several formats into the
 * editor view. RunTask saves the current text to a temp file, expands the task file through
 * ParseTaskList and hands the tab-split task rows to the task broker. The broker's StartedRecord
 * and CompletedRecord events update a status window through the shared _pStatus, _pTaskObject and
 * step counters. LoadFile converts binary MARC, MARCXML, MODS or BIBFRAME RDF into mnemonic text
 * through temp files before showing it, and reads other files as they are. LoadFile then sets the
 * editor's editable and preview state.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using AppKit;
using Foundation;
using Mac_MarcEdit;
using MarcEdit.Essentials;

namespace Mac_MarcEdit {

	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost {

		#region Methods

		/// <summary>
		/// suppress picks the outcome: false shows a results window or a message box, true only
		/// writes the status text to tmplog when a path is given. bSilent skips showing the status
		/// window, but status text is still set on it.
		/// </summary>
		internal void RunTask(string lpath, bool suppress, string tmplog = null, bool bSilent = false)
		{
			helpers oHelper = new helpers();
			// Both counters are reset on each run because the broker's record events only ever add
			// to them.
			_pTaskCount = 0;
			_pTaskSteps = 0;

			frmStatusController status_window = new frmStatusController();
			_pStatus = status_window;

			me_taskbroker.TaskManager taskadmin = new me_taskbroker.TaskManager();
			taskadmin.FileEncoding = pEncoding;
			taskadmin.EnforceNormalization = clsGlobal.bForceNormalization;
			taskadmin.UseNormalization = clsGlobal.UseNormalization;
			taskadmin.MARC21Rules = clsGlobal.IsMARC21;
			taskadmin.g880SpecialRules = clsGlobal.b880SpecialRules;

			DateTime startDT = new DateTime();
			DateTime endDT = new DateTime();
			TimeSpan TS = new TimeSpan();

			// The broker is kept in _pTaskObject so the event handlers can read its mode and
			// current task name.
			_pTaskObject = taskadmin;
			taskadmin.StartedRecord += new me_taskbroker.ProcessedRecord(TaskBroker_StartedRecord);
			taskadmin.CompletedRecord += new me_taskbroker.ProcessedRecord(TaskBroker_CompletedRecord);

			List<string> tasks = new List<string>();
			// Pending edits are captured before the editor text is saved to the temp file the
			// broker works on.
			CaptureMods();
			oHelper.LogString(logfilehandler,"-1", "", "", "Run Task: Start");

			if (!bSilent)
			{
				_pStatus.LoadWindow();
				_pStatus.SetStatus("Prepping Tasks...");
				_pStatus.Window.Center();
				_pStatus.ShowWindow(this);
				oHelper.DoEvents();

			}

			// Nested task lists and replace lists are already expanded here, so the broker gets a
			// flat list of lines.
			tasks.AddRange(ParseTaskList(lpath, taskadmin));

			if (tasks.Count > 0)
			{
				string tempfile = oHelper.GenerateTempFile();
				string mergefile = "";
				// The broker runs on this temp copy rather than on the editor text; tempfile and
				// mergefile are later passed on for undo.
				SaveFile(tempfile, false, false);
				int change_count = 0;
				string errormessage = "";
				ArrayList TaskList = new ArrayList();

				foreach (string task in tasks)
				{
					// Each line becomes an array of its tab-separated columns, which is the row
					// form RunTaskBroker takes.
					TaskList.Add(task.Split("\t".ToCharArray()));
				}
				// The total step count is read by TaskBroker_CompletedRecord to build titles such
				// as "3 of 7 have been completed."
				_pTaskSteps = TaskList.Count;
				_pTaskSteps_Finished = 0;
				_pStatus.SetStatus("Initiating Task Broker...Processing beginning");
				oHelper.DoEvents();

				startDT = System.DateTime.Now;
				taskadmin.LogFileHandle = logfilehandler;
				bool haschanged = taskadmin.RunTaskBroker(tempfile, TaskList, ref mergefile, ref errormessage,ref change_count);
				endDT = System.DateTime.Now;
				TaskStatusMessage = errormessage;

				// Something has changed, so the run can be undone.
				if ((haschanged) && (change_count > 0))
				{
					oHelper.SetSpecialUndo(this, change_count, tempfile, mergefile);
				}
			}

			if (!bSilent)
				status_window.Close();

			oHelper.LogString(logfilehandler,"-1", "", "", "Run Task: End");

			if (!suppress)
			{
				if (!String.IsNullOrEmpty(TaskStatusMessage))
				{
					// The elapsed time is shown in minutes, so a 30-second run reads as 0.5.
					TS = endDT.Subtract(startDT);
					TaskStatusMessage = "Your Task has completed in " + TS.TotalMinutes.ToString() + " minutes.  Information about changes from the task are as follows:" + "\n\n" + TaskStatusMessage;

					frmResultsController resultswindow = new frmResultsController();
					resultswindow.LoadWindow();
					resultswindow.AppendText(TaskStatusMessage);
					resultswindow.Window.Center();
					resultswindow.ShowWindow(this);
					resultswindow.logfilehandle = logfilehandler;
					resultswindow.ShowButton(frmResultsController.BUTTON_TYPE.save);

				}
				else
				{
					oHelper.MessageBox(this, "Task has completed.");
				}

			}
			else
			{
				if (!String.IsNullOrEmpty(tmplog))
				{
					// The log file is overwritten, not appended to, on each suppressed run.
					System.IO.StreamWriter sw = new System.IO.StreamWriter(tmplog, false);
					sw.WriteLine(TaskStatusMessage);
					sw.Close();
				}
			}
		}

		/// <summary>
		/// In by-file mode the status text names the task that has begun, and it is skipped when no
		/// task name is set. In by-record mode only the window title changes.
		/// </summary>
		private void TaskBroker_StartedRecord(object sender, EventArgs e) {
			helpers oHelper = new helpers();
			if (_pTaskObject.ProcessByFile)
			{
				if (_pTaskObject.CurrentTaskProcess.Length > 0)
				{
					_pStatus.SetStatus(_pTaskObject.CurrentTaskProcess + " started processing.");
					_pStatus.ShowWindow(this);
					oHelper.DoEvents();
				}
			}
			else
			{
				_pStatus.Window.Title = "Processing by Record";
				oHelper.DoEvents();
			}

		}

		/// <summary>
		/// Each event adds one to both counters. In by-record mode the shown record number is the
		/// event count times TaskManager.RECORDS_TO_BUFFER, so after 3 events it shows three times
		/// that constant.
		/// </summary>
		private void TaskBroker_CompletedRecord(object sender, EventArgs e) {
			helpers oHelper = new helpers();
			_pTaskCount += 1;
			_pTaskSteps_Finished += 1;
			if (_pTaskObject.ProcessByFile)
			{
				_pStatus.Window.Title = _pTaskSteps_Finished.ToString() + " of " + _pTaskSteps.ToString() + " have been completed.";
				if (_pTaskObject.CurrentTaskProcess.Length > 0)
				{
					_pStatus.SetStatus(_pTaskObject.CurrentTaskProcess + " has been completed.");
					_pStatus.ShowWindow(this);
					oHelper.DoEvents();
				}
			}
			else
			{
				_pStatus.Window.Title = "Processing by Record";
				_pStatus.SetStatus("Record #: " + (_pTaskCount * me_taskbroker.TaskManager.RECORDS_TO_BUFFER).ToString() + " has been completed.");
				_pStatus.ShowWindow(this);
				oHelper.DoEvents();
			}
		}

		/// <summary>
		/// Reads a task file and returns its lines with placeholders filled in and nested lists
		/// expanded. Any exception is swallowed and the lines gathered so far are returned.
		/// tasks_in_process guards against a task list including itself.
		/// </summary>
		internal List<string> ParseTaskList(string lpath, me_taskbroker.TaskManager taskBroker)
		{
			helpers oHelper = new helpers();
			List<string> tasks = new List<string>();
			try
			{
				string tempstr = "";
				ArrayList task_lines = new ArrayList();
				// Task files are always looked up in the task data folder, so a rooted path keeps
				// only its file name.
				if (Path.IsPathRooted(lpath))
				{
					lpath = oHelper.TaskDataPath(false) + Path.GetFileName(lpath);
				}
				else
				{
					lpath = oHelper.TaskDataPath(false) + lpath;
				}

				StreamReader sr = new StreamReader(lpath);

				// Blank and whitespace-only lines are dropped before parsing.
				while (sr.Peek() > -1)
				{
					tempstr = sr.ReadLine();
					if (tempstr.Trim().Length > 0)
					{
						task_lines.Add(tempstr);
					}
				}

				sr.Close();

				for (int i = 0; i < task_lines.Count; i++)
				{
					string task = (string)task_lines[i];
					// Comment lines are skipped unless they are the override marker or a loop or
					// start/end marker. Those lines are kept as tasks and pass through the rest of
					// the loop.
					if (task.StartsWith("#"))
					{
						if (task == "#OVERRIDE#") {
							taskBroker.OverrideBroker = true;
						}
						else if (!(task.StartsWith("#STARTLOOP:r") || task.StartsWith("#STARTLOOP:x") || task.StartsWith("#ENDLOOP") || task.StartsWith("#START") || task.StartsWith("#END")))
						{
							continue;
						}
					}

					// Each {inputbox_name} token prompts the user once. Blank or cancelled input
					// empties the whole line, which also ends this loop.
					while (Regex.IsMatch(task, "\\{inputbox_[^}]*"))
					{
						string inputbox = Regex.Match(task, "\\{inputbox_[^}]*\\}").ToString();
						string textdata = "";
						textdata = oHelper.InputBox(this.Window, "User Data", "Enter data for " + inputbox.Replace("{inputbox_","").Replace("}",""), "");
						if (textdata == null || textdata.Trim().Length == 0)
							task = "";
						else
							task = task.Replace(inputbox, textdata);
					}

					while (task.IndexOf("{current_file}") > -1)
					{
						task = task.Replace("{current_file}", Loaded_File);
					}

					// The finally clause clears any token still left, so a missing loaded file
					// leaves an empty string and the loop ends.
					while (task.IndexOf("{current_filename}") > -1)
					{
						try
						{
							if ((Loaded_File != null) && (Loaded_File.Trim().Length > 0))
							{
								task = task.Replace("{current_filename}", System.IO.Path.GetFileName(Loaded_File));
							}
						}
						catch { }
						finally
						{
							task = task.Replace("{current_filename}", "");
						}
					}
					task = StringNormalizations.WrapNormalization(task, this.EditorEncoding);

					// Column 0 names the task type. Columns used by the switch cases are
					// positional, so a short line can throw and stop the whole parse through the
					// outer catch.
					var mtask = task.Split("\t".ToCharArray());

					
					switch (mtask[0].ToLower().Trim())
					{
						case "replace":
							// A replace task with a true seventh column is expanded into one task
							// line per replace pair. Column 1 names a file holding tab-separated
							// names of the list files.
							if ((mtask.Length >=7) && (Convert.ToBoolean(mtask[6])))
							{
								//Preload replace task..
								try
								{
									if (Convert.ToBoolean(mtask[6]) == true)
									{
										// The task list folder is tried first, with the name given
										// in column 1 as the fallback path.
										string filename = oHelper.TaskListPath() + new System.IO.FileInfo(mtask[1]).Name;
										if (File.Exists(filename) == false)
										{
											filename = mtask[1];
										}

										if (File.Exists(filename))
										{
											//Read file
											string[] list_files = System.IO.File.ReadAllText(filename).Split("\t");
											bool b1_disabled = false;

											// When the first list file is not found in the task
											// list folder, b1_disabled is set. The later files
											// then use their names as given, and the pairs are
											// read straight from the column-1 file.
											string file1 = oHelper.TaskListPath() + new System.IO.FileInfo(list_files[0]).Name;
											if (System.IO.File.Exists(file1) == false)
											{
												file1 = list_files[0];
												b1_disabled = true;
											}

											string file2 = oHelper.TaskListPath() + new System.IO.FileInfo(list_files[1]).Name;
											if (System.IO.File.Exists(file2) == false)
											{
												if (b1_disabled == true)
												{
													file2 = list_files[1];
												}
											}

											// Columns 3 and 5 are passed to BuildReplaceList as
											// integers, with column 3 first.
											int i1 = Convert.ToInt32(mtask[3]);
											string file3 = "";
											if (list_files.Length >= 3)
											{
												file3 = oHelper.TaskListPath() + new System.IO.FileInfo(list_files[2]).Name;
												if (System.IO.File.Exists(file3) == false)
												{
													if (b1_disabled == true)
													{
														file3 = list_files[2];
													}
												}
											}
											int i2 = Convert.ToInt32(mtask[5]);
											Tuple<string, string, string>[] results = null;
											
											if (b1_disabled == false)
											{
												results = new meedit60.meedit60("").BuildReplaceList(file1, file2, file3, i1, i2);
											} else {
												List<Tuple<string, string, string>> replacer = new List<Tuple<string, string, string>>();
												using (var reader = new System.IO.StreamReader(filename, new UTF8Encoding(false), false))
												{
													string line = "";
													while (reader.Peek() > -1)
													{
														line = reader.ReadLine();
														if (line.Trim().Length == 0)
															continue;
														// In the fallback path each non-blank line is find,
														// replace and an optional third value. With only two
														// columns the third value is an empty string.
														string[] data = line.Split("\t");
														string t1 = data[0];
														string t2 = data[1];
														string t3 = "";
														if (data.Length >= 3)
														{t3 = data[2];}
														replacer.Add(new Tuple<string, string, string>(t1, t2, t3));
													}
												}

												results = replacer.ToArray();
											}
											
											
											foreach (Tuple<string, string, string> res in results) {
												// mtask itself is reused, so each row
												// overwrites columns 2, 3 and 5 in place; the line
												// is joined before the next row overwrites it.
												mtask[1] = res.Item1;
												mtask[2] = res.Item2;
												mtask[4] = res.Item3;

												tasks.Add(string.Join("\t", mtask));
											}

											// The expanded lines stand in for the replace line
											// itself, so it is not added again after the switch.
											continue;
										}
									}
								}catch
								{}
							}

							//For now, we'll just do normal processing of the file -- but if they are toggled, we can preprocess them
							break;
						case "task_list":
							// For task_list lines, column 2 holds the nested file and column 1 its
							// display name. The nested file is looked up in the task data folder
							// like the top-level file.
							string task_list_file = mtask[2];
							if (Path.IsPathRooted(task_list_file))
								task_list_file = Path.GetFileName(task_list_file);

							task_list_file = oHelper.TaskDataPath(false) + task_list_file;
							// A nested list already on the current chain is refused with a
							// message. The task_list line itself is still appended after the
							// switch.
							if (tasks_in_process.ContainsKey(task_list_file))
							{
								oHelper.MessageBox(this, "You are attempting to run a task that is already running.\nTask: " + mtask[1] + "\nThis task will not be run.  Click OK to continue.");
								break;
							}
							else {
								tasks_in_process.Add(task_list_file, mtask[0]);	
							}
							

							if (File.Exists(task_list_file))
							{
								
								oHelper.LogString(logfilehandler,"-1", "", "", "Run Task: Parse TaskList Start");
								// Recursion: the nested call removes its own path from
								// tasks_in_process when it returns. The guard therefore blocks
								// only cycles, not a list used twice in a row.
								tasks.AddRange(ParseTaskList(task_list_file, taskBroker));
								
								
								
								oHelper.LogString(logfilehandler, "-1", "", "", "Run Task: ParseTaskList End");
								
							}
							else
								tasks_in_process.Remove(task_list_file);
							break;
						case "linkeddata":
							string lfile = "";
							// The linked data rules path comes from settings, with the profile in
							// the config folder as the default.
							cxmlini.GetSettings(oHelper.XMLPath(), "settings", "xmlrulesfile", oHelper.ConfigPath() + "linked_data_profile.xml", ref lfile);

							taskBroker.LinkedDataRulesFilePath = lfile;
							break;
						case "rdahelper":
							taskBroker.AbbrevFieldFile = oHelper.ConfigPath() + "rda_fields.txt";
							taskBroker.AbbrevFile = oHelper.ConfigPath() + "rda_abbrev.txt";
							break;
						case "cleansmartcharacters":
							// Column 1 names the smart-character file, which is resolved against
							// the config folder.
							taskBroker.SmartCharactersFile = oHelper.ConfigPath() + mtask[1];
							break;
					}
					tasks.Add(String.Join("\t", mtask));
				}
			}
			catch
			{
				//Suppressed for the moment
			}
			// The top-level call removes its own entry as well, so the set is empty again after a
			// full parse.
			tasks_in_process.Remove(lpath);
			return tasks;
		}

		private void MnuFileExit_Activated(object sender, EventArgs e)
		{
			this.Window.PerformClose(this);
		}
		#endregion

		#region Public Interfaces
		/// <summary>
		/// Hides the base Window with a cast to the editor's window type, so callers get its
		/// members directly.
		/// </summary>
		public new frmMarcEditor Window
		{
			get { return (frmMarcEditor)base.Window; }
		}

		public NSTextView EditForm
		{
			get { return this.rEdit; }
		}
		public Encoding EditorEncoding
		{
			get { return this.pEncoding; }
		}

		public file_types edit_stream
		{
			get { return this.pedit_stream; }
			set { this.pedit_stream = value; }
		}

		public bool txt_change
		{
			get { return this.ptxt_change; }
			set { this.ptxt_change = value; }
		}

		public bool manual_change
		{
			get { return this.pmanual_change; }
			set { this.pmanual_change = value; }
		}

		public string Loaded_File
		{
			get { return this.pLoaded_File; }
			set { this.pLoaded_File = value; }
		}

		public long CurrentPage
		{
			get { return this.pcurrentpage; }
			set { this.pcurrentpage = value; }
		}

		public long MaxPage
		{
			get { return this.pMaxPage; }
			set { this.pMaxPage = value; }
		}

		public long TotalRecords
		{
			get { return this.ptotalrecords; }
			set { this.ptotalrecords = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Page count is the ceiling of length over recsperpage. For 250 records at 100 per page,
		/// 250/100 is 2 and the remainder of 50 adds one, giving 3. The first-page box shows
		/// CurrentPage plus one because pages are zero-based.
		/// </summary>
		private void SetMaxPage(long recsperpage, long length)
		{
			MaxPage = length / recsperpage;
			if ((length % (recsperpage) != 0))
				MaxPage += 1;

			if ((CurrentPage == 0))
			{
				this.txtFirstPage.StringValue = (CurrentPage + 1).ToString();
				this.txtLastPage.StringValue = MaxPage.ToString();
			}
			else
			{
				this.txtFirstPage.StringValue = (CurrentPage + 1).ToString();
				this.txtLastPage.StringValue = MaxPage.ToString();
			}
		}


		internal bool IsChanged(Object sender)
		{
			return true;
		}

		/// <summary>
		/// Loads the whole file into the editor with the editor encoding, then recomputes paging
		/// from the configured records per page and TotalRecords.
		/// </summary>
		private void LoadPage(string sfilename)
		{
			Stream filein = new FileStream(sfilename, FileMode.Open, FileAccess.Read);
			StreamReader srLoad = new StreamReader(filein, pEncoding);
			string everything = srLoad.ReadToEnd();
			rEdit.Value = everything;

			string recsPerPage = clsGlobal.RECORDS_PER_PAGE;
			SetMaxPage(Convert.ToInt32(recsPerPage), this.TotalRecords);
			srLoad.Close();
			filein.Close();
		}

		public string ModFile
		{
			get { return this.gModFile; }
			set { gModFile = value; }
		}

		/// <summary>
		/// setFileName true resets paging and preview state and later records the loaded file name
		/// and window title. btext_changed becomes the editor's changed flag after loading.
		/// </summary>
		public void LoadFile(string sfilename, bool showstatus = true, bool setFileName =  true, bool btext_changed = false)
		{
			helpers oHelper = new helpers();
			records_keys = null;
			string status = "";
			if ((!this.loadSilent))
			{
				if ((!IsChanged(this)))
				{
					return;
				}
			}
			if (!File.Exists(sfilename))
			{
				oHelper.MessageBox(this, sfilename + " cannot be found.", "File Not Found");
				return;
			}
			if (setFileName == true)
			{
				previewed_mrc_file_name = "";
				CurrentPage = 0;
				MaxPage = 0;
				gModFile = "";
				gTempSpecial = "";
			}

			// The preview prompt is offered only when the evaluate4preview setting is "1", the
			// file is at least 200,000,000 bytes, and no preview decision exists yet. bdecision
			// stops it from being asked again.
			string runPreview = "1";
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "evaluate4preview", "1", ref runPreview);

			if ((runPreview == "1") && ((new System.IO.FileInfo(sfilename).Length >= 200000000) && ((!this.IsPreview) && (!this.bdecision))))
			{
				if ((oHelper.MessageBox(this, "Loading large files in paging mode can take time.  Would you like to edit this file in preview mode?", "Loading large files", true, true)))
				{
					this.IsPreview = true;
				}

				bdecision = true;
			}

			rEdit.Value = "";
			// Mnemonic files are read straight into the editor, with no conversion.
			if (sfilename.ToLower().EndsWith(".mrk") | sfilename.ToLower().EndsWith(".mrk8"))
			{
				var startDT = new DateTime();
				var endDT = new DateTime();
				var diff = new TimeSpan();
				startDT = DateTime.Now;
				ReadRichTextStream(rEdit, sfilename);
				endDT = DateTime.Now;
				diff = endDT.Subtract(startDT);
				if ((showstatus))
				{
					status = System.IO.Path.GetFileName(sfilename) + " loaded in " + diff.TotalSeconds.ToString("0.00000") + " seconds.";
					this.lbStatus.StringValue = status;
				}
				this.edit_stream = file_types.mrk;
			}
			else if (sfilename.ToLower().EndsWith(".mrc") )
			{
				int errorcode = 0;
				int numberrecords = 0;
				string tempfilename = "";
				tempfilename = oHelper.GenerateTempFile();
				mengine60.mengine60 meInst = oHelper.CreateMARCEngine();
				var startDT = new DateTime();
				var endDT = new DateTime();
				var diff = new TimeSpan();
				startDT = DateTime.Now;
				if (System.IO.File.Exists(sfilename))
				{
					previewed_mrc_file_name = sfilename;

					string diacritics = "1";
					cxmlini.GetSettings(oHelper.XMLPath(), "settings", "diacritics", "1", ref diacritics);

					if (diacritics == "0")
					{
						// With the diacritics setting at "0", ReadMarc gets an extra argument of
						// 2. Otherwise the default form is called.
						errorcode = meInst.ReadMarc(ref sfilename, ref tempfilename, out numberrecords,2);
					}
					else
					{
						errorcode = meInst.ReadMarc(ref sfilename, ref tempfilename, out numberrecords);
					}

					// Here zero or a negative code is a failure, unlike the XML paths, where any
					// non-zero code is a failure.
					if (errorcode <= 0)
					{
						status = "Undefined error.  Please make certain that this file is valid MARC.";
						oHelper.MessageBox(this, status, "Undefined Error");
						return;
					}

					ReadRichTextStream(rEdit, tempfilename);
					endDT = DateTime.Now;
					diff = endDT.Subtract(startDT);
					// The editor now holds the converted temp file. setFileName is forced to true
					// so Loaded_File and the title point at that mnemonic file, not the binary
					// source.
					sfilename = tempfilename;
					
					if (showstatus)
					{
						status = System.IO.Path.GetFileName(sfilename) + " loaded in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
						this.lbStatus.StringValue = status;
					}
					this.edit_stream = file_types.mrk;
					setFileName = true;
				}
			}
			else if (sfilename.ToLower().EndsWith(".xml") || sfilename.ToLower().EndsWith(".mrcx"))
			{
				mengine60.mengine60 meInst = oHelper.CreateMARCEngine();
				string tempfilename = "";
				string MARCfile = "";
				string MARCfile_utf8 = "";
				string MARCXMLfile = "";
				MARCXMLfile = Mac_MarcEdit.clsGlobal.MARCXMLPath;
				var startDT = new DateTime();
				var endDT = new DateTime();
				var diff = new TimeSpan();
				startDT = DateTime.Now;
				int errorcode = 0;
				g_enumXML = GetXMLTypes(sfilename);

				string xmlsax = "1";
				cxmlini.GetSettings(oHelper.XMLPath(), "settings", "marcxml_sax", "1", ref xmlsax);

				// With the SAX setting on, a null stylesheet path is passed to the MARCXML reader
				// instead of the configured MARCXML file.
				if (xmlsax == "1")
					MARCXMLfile = null;

				// MARC21 XML takes two steps: XML to binary MARC in tempfilename, then binary MARC
				// to mnemonic text in MARCfile. MARCfile becomes sfilename and so is not deleted.
				if ((g_enumXML == helpers.XMLTYPES.marc21xml))
				{
					tempfilename = oHelper.GenerateTempFile();
					meInst.ReadMARCXMLtoMARC(ref sfilename, ref tempfilename, ref MARCXMLfile, out errorcode);
					if (errorcode != 0)
					{
						status = "Error Number: " + errorcode.ToString();
						oHelper.MessageBox(this, status,"Processing Error");
						return;
					}
					MARCfile = oHelper.GenerateTempFile();
					errorcode = 0;
					meInst.ReadMarc(ref tempfilename, ref MARCfile, out errorcode);
					if (errorcode != 0)
					{
						status = "Error Number: " + errorcode.ToString();
						oHelper.MessageBox(this, status,"Processing Error");
						return;
					}
					g_enumXML = helpers.XMLTYPES.none;
					if (MARCfile_utf8.Length != 0)
					{
						sfilename = MARCfile_utf8;
						ReadRichTextStream(rEdit, MARCfile_utf8);
					}
					else
					{
						sfilename = MARCfile;
						ReadRichTextStream(rEdit, MARCfile);
					}
					endDT = DateTime.Now;
					diff = endDT.Subtract(startDT);
					if ((showstatus))
					{
						status = System.IO.Path.GetFileName(sfilename) + " loaded in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
						this.lbStatus.StringValue = status;
					}

					if ((File.Exists(tempfilename)))
					{
						File.Delete(tempfilename);
					}

					if ((File.Exists(MARCfile_utf8)))
					{
						File.Delete(MARCfile_utf8);
					}
					gboolIsXML = true;
				}
				else
				{
					if ((g_enumXML == helpers.XMLTYPES.mods3))
					{
						string xslt = "";
						// MODS takes three steps: XSLT to MARCXML, MARCXML to binary MARC, and
						// binary MARC to mnemonic text. The {XSLT} placeholder is replaced by the
						// XSLT folder without its trailing separator.
						cxmlini.GetSettings(oHelper.XMLPath(), "xslt", "translations/mods/tomarc", "", ref xslt);
						xslt = xslt.Replace("{XSLT}", oHelper.XSLTPath().TrimEnd(Path.DirectorySeparatorChar));
						tempfilename = oHelper.GenerateTempFile();
						MARCfile = oHelper.GenerateTempFile();
						meInst.ReadXMLtoXML(ref sfilename, ref tempfilename, ref xslt, out errorcode);
						if (errorcode != 0)
						{
							status = "Error Number: " + errorcode.ToString();
							oHelper.MessageBox(this, status,"Processing Error");
							return;
						}
						meInst.ReadMARCXMLtoMARC(ref tempfilename, ref MARCfile, ref MARCXMLfile, out errorcode);
						if (errorcode != 0)
						{
							status = "Error Number: " + errorcode.ToString();
							oHelper.MessageBox(this,status,"Processing Error");
							return;
						}
						MARCfile_utf8 = oHelper.GenerateTempFile();
						errorcode = 0;
						meInst.ReadMarc(ref MARCfile, ref MARCfile_utf8, out errorcode);
						if (errorcode != 0)
						{
							status = "Error Number: " + errorcode.ToString();
							oHelper.MessageBox(this,status,"Processing Error");
							return;
						}
					}
					g_enumXML = helpers.XMLTYPES.none;
					// The most converted file wins. MODS shows MARCfile_utf8, and any other XML
					// type is shown as the raw source file.
					if (MARCfile_utf8.Length != 0)
					{
						ReadRichTextStream(rEdit, MARCfile_utf8);
					}
					else if (MARCfile.Length != 0)
					{
						ReadRichTextStream(rEdit, MARCfile);
					}
					else
					{
						ReadRichTextStream(rEdit, sfilename);
					}
				
				endDT = DateTime.Now;
				diff = endDT.Subtract(startDT);
				if ((showstatus))
				{
					status = System.IO.Path.GetFileName(sfilename) + " loaded in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
					this.lbStatus.StringValue = status;
				}
				if ((File.Exists(tempfilename)))
				{
					File.Delete(tempfilename);
				}

				// The converted files are removed once loaded, so in this branch sfilename still
				// names the original XML file.
				if ((File.Exists(MARCfile)))
				{
					File.Delete(MARCfile);
				}

				if ((File.Exists(MARCfile_utf8)))
				{
					File.Delete(MARCfile_utf8);
				}

				gboolIsXML = true;
				}
			}
			else if (sfilename.ToLower().EndsWith(".rdf")) {
				mengine60.mengine60 meInst = oHelper.CreateMARCEngine();
				string tempFileName = oHelper.GenerateTempFile();
				string inputfile = oHelper.GenerateTempFile();
				string pathOut = oHelper.GenerateTempFile();
				int errorCode = 0;
				XmlTextReader tr;
				Dictionary<string, string> WorkDictionary = new Dictionary<string, string>();
				Dictionary<string, string> InstanceDictionary = new Dictionary<string, string>();
				// Each matched Work/Instance pair is wrapped in this root element so it can be
				// processed as a standalone document.
				string RDFheader = "<rdf:RDF xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\" xmlns:bflc=\"http://id.loc.gov/ontologies/bflc/\" xmlns:madsrdf=\"http://www.loc.gov/mads/rdf/v1#\" xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:rdfs=\"http://www.w3.org/2000/01/rdf-schema#\">";

				try
				{
					StreamWriter sw = new StreamWriter(pathOut, false,System.Text.Encoding.GetEncoding(1252));
					try {
						tr = new XmlTextReader(sfilename);
						// Setting XmlResolver to null stops the reader from fetching external
						// resources such as DTDs.
						tr.XmlResolver = null;
					} catch (Exception e) {
						oHelper.MessageBox(this, e.ToString(), "");
						return;
					}
					// After ReadOuterXml the reader already stands on the next Work or Instance,
					// which is taken without reading on.
					while ((tr.NodeType == XmlNodeType.Element && (tr.LocalName == "Work" || tr.LocalName == "Instance")) || tr.Read())
					{
						if ((tr.NodeType == XmlNodeType.Element)) {	
							if (tr.LocalName == "Work") {

								// Work and Instance share a key, made by stripping "#Work" or
								// "#Instance" from rdf:about. Whichever arrives first waits in its
								// dictionary until its partner appears, and unmatched leftovers
								// are never converted. A repeated key makes Dictionary.Add throw,
								// which ends in the generic failure message.
								string instanceId = tr.GetAttribute("rdf:about");
								instanceId = instanceId.Replace("#Work","");
								string ReadOuterRDF = tr.ReadOuterXml();
								
								//if there's already an instance record stored in the instance dictionary -- process the work record and combine it with the instance
								//file.  Otherwise add the record to the Work dictionary and await the matching Instance

								if (InstanceDictionary.ContainsKey(instanceId)) {
									string inputDataSet = RDFheader + "\n" + ReadOuterRDF + "\n" + InstanceDictionary[instanceId] + "</rdf:RDF>";
										oHelper.ProcessBibFrameRecord(inputDataSet, sw, false, out errorCode);
									InstanceDictionary.Remove(instanceId);
								} else {
									WorkDictionary.Add(instanceId, ReadOuterRDF);	
								}
								


							}

							if (tr.LocalName == "Instance") {
								string instanceId = tr.GetAttribute("rdf:about");
								instanceId = instanceId.Replace("#Instance","");
								string ReadOuterRDF = tr.ReadOuterXml();
								if (WorkDictionary.ContainsKey(instanceId)) {
									string inputDataSet = RDFheader + "\n" + WorkDictionary[instanceId] + "\n" + ReadOuterRDF + "</rdf:RDF>";
									oHelper.ProcessBibFrameRecord(inputDataSet, sw, false, out errorCode);
									WorkDictionary.Remove(instanceId);
								} else {
									InstanceDictionary.Add(instanceId, ReadOuterRDF);	
								}
								
							}

								
						}
					}
					sw.Close();

					// The paired records written to pathOut are then turned into mnemonic text in
					// tempFileName, which becomes the loaded file.
					meInst.ReadMarc(ref pathOut, ref tempFileName, out errorCode);
					if (errorCode != 0) {
						oHelper.MessageBox(this, "Error Number:" + errorCode.ToString() , "");
						return;
					}
					

					ReadRichTextStream(rEdit, tempFileName);
					sfilename = tempFileName;
				} catch {
					oHelper.MessageBox(this, "Unable to process file for edit and view", "");
					return;
				}
			}
			else
			{
				var startDT = new DateTime();
				var endDT = new DateTime();
				var diff = new TimeSpan();
				startDT = DateTime.Now;
				ReadRichTextStream(rEdit, sfilename);
				endDT = DateTime.Now;
				diff = endDT.Subtract(startDT);
				if ((showstatus))
				{
					status = System.IO.Path.GetFileName(sfilename) + " loaded in " + diff.TotalSeconds.ToString("0.000000") + " seconds.";
					this.lbStatus.StringValue = status;
				}
				this.edit_stream = file_types.txt;
			}
			if ((setFileName == true))
			{
				Loaded_File = sfilename;
				this.Window.Title = "MarcEditor: " + System.IO.Path.GetFileName(sfilename);
			}
			this.txt_change = btext_changed;
			// LoadOverride keeps the editor editable even in preview mode. Preview mode makes the
			// text read-only and disables Find and page navigation.
			if ((this.IsPreview == false) | (this.LoadOverride))
			{
				this.rEdit.Editable = true;
				this.mnuEditFind.Enabled = true;

				this.cmdLast.Enabled = true;
				this.cmdNext.Enabled = true;
				this.cmdPrevious.Enabled = true;
				this.cmdFirst.Enabled = true;
			}
			else
			{
				this.rEdit.Editable = false;
				// Any existing prefix is stripped first, so repeated loads never stack "Preview
				// Mode Enabled:".
				this.Window.Title = "Preview Mode Enabled: " + this.Window.Title.Replace("Preview Mode Enabled:","");

				this.mnuEditFind.Enabled = false;

				this.cmdLast.Enabled = false;
				this.cmdNext.Enabled = false;
				this.cmdPrevious.Enabled = false;
				this.cmdFirst.Enabled = false;
			}

			// The caret and selection are reset to the start of the text after each load.
			rEdit.SetSelectedRange(new NSRange(0, 0));
			if ((showstatus))
			{
				SetLabelTimer();
			}

			txt_change = btext_changed;
			GC.Collect();
		}
		#endregion

		#region Properties
		public string GetText
		{
			get { return this.rEdit.Value; }
			set { this.rEdit.Value = value; }
		}

		public string SetText
		{
			set { this.rEdit.Value = value; }
		}

		public NSTextView MarcEditor
		{
			get { return this.EditForm; }
		}
		#endregion
	}
}
