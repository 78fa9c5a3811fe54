using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using Foundation;
using AppKit;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using meedit60;
using static meedit60.meedit60;
using static System.Convert;

namespace Mac_MarcEdit
{
	public partial class frmMarcEditorController : NSWindowController, Interfaces.IHost
	{
		/// <summary>
		/// Closes the live session log so the log manager can work on it; ReSetHandle later reopens
		/// it in append mode. With no open log, an empty path is passed as the current file.
		/// </summary>
		private void MnuReportsAdvancedLogManagement_Activated (object sender, EventArgs e)
		{
			frmLogManagerController logController = new frmLogManagerController();
            string logfile = "";
            logController.MarcEditor_Window = this;
			helpers oHelper = new helpers();

            if(logfilehandler != null)
            {
                logfile = ((FileStream)logfilehandler.BaseStream).Name;

                logController.current_log_file = logfile;
				logfilehandler.Close();
            }

            logController.Window.Center();
            logController.LoadWindow();
            logController.LoadValues(logfile, "[Current File]");
            string tmpFile = oHelper.GenerateTempFile();
            // Gives the log manager a snapshot of the current editor contents in a temp file.
            SaveFile(tmpFile, false, false);
            logController.masked_file = tmpFile;
            logController.ShowWindow(this);
		}

		private void MnuFilePackage4Debugging_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();

			// This function will create a debugging package.

			if (!oHelper.MessageBox(this, "This function will package all application temporary files and save files.  If you are working with large data files, this could take a while.  Would you like to proceed?", "Generate Debug Package",true, true))
			{
				return;
			}

			// Every copied file goes flat into this one folder, so the zip holds no subfolders.
			string debug_directory = oHelper.GetTempPath() + "debug_data" + Path.DirectorySeparatorChar;

			// The folder is emptied and recreated so files from an earlier package are not zipped
			// again.
			if (Directory.Exists(debug_directory))
			{
				try
				{
					Directory.Delete(debug_directory, true);
					Directory.CreateDirectory(debug_directory);
				}
				catch
				{
					oHelper.MessageBox(this, "Unable to generate the debugging package");
					return;
				}
			}
			else
			{
				try
				{
					Directory.CreateDirectory(debug_directory);
				}
				catch
				{
					oHelper.MessageBox(this, "Unable to generate the debugging package");
					return;
				}
			}

			try
			{
				// Makes the desktop folder when it is missing.
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory, System.Environment.SpecialFolderOption.Create);
				// copy over the file of interest - that is, the last file worked with
				if (System.IO.File.Exists(gModFile))
				{
					// Copy2DebugPackage never overwrites, so when two sources share a file name
					// only the first one copied is packaged.
					Copy2DebugPackage(gModFile, debug_directory + (new FileInfo(gModFile).Name));
				}

				// copy over our special files
				if (System.IO.File.Exists(gTempSpecial))
				{
					Copy2DebugPackage(gTempSpecial, debug_directory + (new FileInfo(gTempSpecial).Name));
				}


				// Copy Temp Files - we need to copy the track temp files and move them, because
				// they may have been deleted on save.  Easiest is to copy them - because we
				// don't know when they were deleted. 
				foreach (string entry in helpers.TmpColl)
				{
					if (File.Exists(entry))
					{
						Copy2DebugPackage(entry, debug_directory + (new FileInfo(entry).Name));
					}
				}

				// Copy over the backup file - if it exists
				if (File.Exists(pAutoSaveFile))
				{
					Copy2DebugPackage(pAutoSaveFile, debug_directory + (new FileInfo(pAutoSaveFile).Name));
				}

				// Deleting an existing zip first keeps earlier contents out of the new package. A
				// failed delete is ignored, and any error from CreateZip then falls through to the
				// outer catch.
				if (System.IO.File.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "debugging.zip")))
				{
					try
					{
						System.IO.File.Delete(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "debugging.zip"));
					}
					catch
					{
					}
				}

				FastZip objZip = new FastZip();

				objZip.CreateZip(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "debugging.zip"), debug_directory, true, "");

				try
				{
					// Empties the staging folder after zipping so the copies do not stay in the
					// temp path.
					Directory.Delete(debug_directory, true);
					Directory.CreateDirectory(debug_directory);
				}
				catch
				{
				}

				oHelper.MessageBox(this, "Debug file created at: " + Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "debugging.zip"));

			}
			catch (Exception ex)
			{
				oHelper.MessageBox(this, ("Unable to generate the debugging package" + ("\n\n" + ex.ToString())));
				try
				{
					// Leaves an empty staging folder after a failure, the same as after success.
					Directory.Delete(debug_directory, true);
					Directory.CreateDirectory(debug_directory);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Copies source to destination only if source exists and destination does not. Copy
		/// errors are swallowed, so a missing file only leaves a gap in the package.
		/// </summary>
		private void Copy2DebugPackage(string source, string destination)
		{
			try
			{
				if (System.IO.File.Exists(source) && !System.IO.File.Exists(destination))
				{
					System.IO.File.Copy(source, destination, false);
				}
			}
			catch
			{
			}
		}

		internal void ReSetHandle(string tmpf)
		{
			// The second argument opens in append mode, so entries written before the handle was
			// closed are kept.
			logfilehandler = new StreamWriter(tmpf, true, pEncoding);
		}

		private void MnuReportsLogViewCurrent_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();

			if(logfilehandler != null)
			{
				try
				{
					// Flushing first makes buffered entries appear in the text read below.
					logfilehandler.Flush();

					String tmpf = ((FileStream)logfilehandler.BaseStream).Name;

					if (System.IO.File.Exists(tmpf))
					{
						// show the log
						frmResultsController results = new frmResultsController();
						results.Window.Center();
						
						string text = "";
						// FileShare.ReadWrite is needed because logfilehandler still has the file
						// open for writing.
						using (FileStream fs = System.IO.File.Open(tmpf, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) 
						using (StreamReader sr = new StreamReader(fs, pEncoding)) 
						{
							text = sr.ReadToEnd();

							results.Window.Title = "Log File: " + System.IO.Path.GetFileName(tmpf);
							results.ShowWindow(this);
							results.LoadResultsScreen(text, frmResultsController.LOAD_TYPE.message_type);
						}
					}
					else
					{
						oHelper.MessageBox(this, "Log file not located.");
					}
				}
				catch
				{
					oHelper.MessageBox(this, "Logging stream handle has been lost.  You can access the log file via the log folder.");
				}
			}
		}

		private void MnuReportsLogsViewAll_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			oHelper.OpenInSystemViewer(oHelper.LogDataPath());
		}

		private void MnuReportsDeleteLogs_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string sInUse = (logfilehandler != null && logfilehandler.BaseStream != null) ? ((FileStream)logfilehandler.BaseStream).Name : "";
			foreach (string strFile in Directory.GetFiles(oHelper.LogDataPath()))
			{
				// The session log in use is kept, as the closing message says.
				if (System.IO.File.Exists(strFile) && strFile != sInUse)
				{
					try
					{
						// Delete failures are ignored, so any file that cannot be removed stays.
						System.IO.File.Delete(strFile);
					}
					catch
					{
					}
				}
			}

			oHelper.MessageBox(this, "Log files not in use at: " + oHelper.LogDataPath() + " have been deleted.");
		}

        private void OpenRecentItem_Activated(Object sender, EventArgs e)
        {
            helpers oHelper = new helpers();
            // Recent-file menu items are keyed by their native handle as a string; an unknown
            // handle does nothing.
            if (objRecentList.ContainsKey(((NSMenuItem)sender).Handle.ToString()))
            {
                LoadFile(objRecentList[((NSMenuItem)sender).Handle.ToString()].ToString(), true, true);
            }
        }
		
		// Timer Elapsed for our autosave function 
		private void HandleTimerCallback(Object state)
		{
			// Timer callbacks run off the main thread. AutoBackup is marshalled back because it
			// saves editor content and may show a message box.
			new Thread(() => InvokeOnMainThread(() => { AutoBackup();})).Start();
		}

		private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
		{
			new Thread(() => InvokeOnMainThread(() => { AutoBackup(); })).Start();
		}

		internal void AutoBackup()
		{
			try
			{
				helpers oHelper = new helpers();

				// The autosave folder is created on demand so the first save after it was removed
				// still succeeds.
				if (!System.IO.Directory.Exists(oHelper.AutoSavePath()))
				{
					System.IO.Directory.CreateDirectory(oHelper.AutoSavePath());
				}

				AutoSaveFile(this.pAutoSaveFile);
			}
			catch (Exception e)
			{
				// This shouldn't ever happen...
				helpers oHelper = new helpers();
				oHelper.MessageBox(this, e.Message, "error", false, false);
			}
		}

		internal void CleanupSessionLog()
		{
			//Used to delete the log file when the program quits...
			if (bRunLogging == true)
			{
				//To reduce the number of log files that get created, we test if the log file contains any data and
				//if not, we delete it.
				try
				{
                    if (logfilehandler != null)
					{
						string logFile = ((FileStream)logfilehandler.BaseStream).Name;
						// Closing flushes pending writes, so the length check sees the real size
						// and an empty log is deleted rather than kept.
						logfilehandler.Close();

						FileInfo f = new FileInfo(logFile);
						if (f.Length == 0)
						{
							File.Delete(logFile);
						}
					}
				}
				catch
				{
				}
			}
		}

		internal void DeleteAutoBackup()
		{
			// This function is used to clean up the orphaned backup file.

			if (System.IO.File.Exists(this.pAutoSaveFile))
			{
				try
				{
					System.IO.File.Delete(pAutoSaveFile);
				}
				catch
				{
				}
			}
		}

		private void MnuOCLCSearch_Activated (object sender, EventArgs e)
		{
			frmSearchOCLCController oclc = new frmSearchOCLCController();
            oclc.FrmG = this;
			oclc.Window.Center();
			oclc.ShowWindow(this);
		}

		internal void MnuEditShortCutsClearSmartCharacters_Activated(object sender, EventArgs e)
		{

			helpers oHelper = new helpers();

			// See first if the smartlist file exists -- if it doesn't...attempt to create it.
			try
			{
				if (!System.IO.File.Exists(oHelper.ConfigPath() + "smartlist.txt"))
				{
					try
					{
						oHelper.ExtractEmbeddedResource(oHelper.ConfigPath(), "Mac_MarcEdit", new string[] { "smartlist.txt" });
					}
					catch
					{
					}
				}
			}
			catch
			{
			}

			// Opens the list with its default handler, which returns at once, and waits on an alert
			// until the user has saved the edits, before the existence check and the parse.
			if (oHelper.MessageBox(this, "Would you like to Update the Character List before Processing?", "Character Clean-up", true, true))
			{
				string current_path = oHelper.ConfigPath() + "smartlist.txt";
				Process p = new Process
				{
					StartInfo = { FileName = current_path, UseShellExecute = true }
				};

				p.Start();
				oHelper.MessageBox(this, "Save your changes to the Character List, then click OK to continue Processing.", "Character Clean-up");
			}

			if (System.IO.File.Exists(oHelper.ConfigPath() + "smartlist.txt") == false)
			{
				oHelper.MessageBox(this, "Config file: " + oHelper.ConfigPath() + "smartlist.txt" + "\nwas not found...stopping");
				return;
			}

			// In task mode the action is recorded as a tab-separated task string and the window
			// closes without cleaning.
			if (bTask == false)
			{
				ProcessCleanSmartCharacters("smartlist.txt");
			}
			else
			{
				string tmpValue = "CLEANSMARTCHARACTERS\tsmartlist.txt";
				pTEditor.SetTask(tmpValue, pTaskIndex);
				this.Close();
			}
		}

		internal bool ProcessCleanSmartCharacters(string sValue, bool IsTask = false, bool bSilent = false)
		{
			// The process function of called save
			helpers oHelper = new helpers();
			Hashtable cleaningList = new Hashtable();
			string SmartFile = oHelper.ConfigPath() + sValue;

			StreamReader sread = new StreamReader(SmartFile, Encoding.UTF8, false);
			//Load found items into our array...
			string tmpS = "";
			string tmpExp = "";
			while (sread.Peek() > -1)
			{
				tmpS = sread.ReadLine();
				if (tmpS.Trim().Length > 0)
				{
					// Once a "#" line containing both "basic" and "regex" is read, tmpExp stays
					// "#regex_", so every later key carries that prefix.
					if (tmpS.StartsWith("#") == false || (tmpS.ToLower().IndexOf("basic") > -1))
					{
						if (tmpS.StartsWith("#") && tmpS.ToLower().IndexOf("regex") > -1)
						{
							// this will set the control value as a regex expression.
							tmpExp = "#regex_";
						}
					}

					if (tmpS.IndexOf("\t") > -1)
					{
						// Column one is the key and column two the replacement; later columns are
						// ignored. A repeated key keeps its first replacement.
						var tmpK = tmpS.Split("\t".ToCharArray());
						if (!cleaningList.ContainsKey(tmpExp + tmpK[0]))
						{
							cleaningList.Add(tmpExp + tmpK[0], tmpK[1]);
						}
					}
				}
			}
			sread.Close();

			// Now we can process our actual file...

			string TempFile = "";
			TempFile = oHelper.GenerateTempFile();
            SaveFile(TempFile, false, false);

			// Load the Object...
			meedit60.meedit60 objMe = oHelper.CreateMEditObject(null);
			objMe.FileEncoding = pEncoding;

			string oFile = "";
			int recCount = 0;
			bool bFoundAny = false;

			oFile = objMe.CleanSmartCharaters(TempFile, cleaningList, out bFoundAny, out recCount, true);

			// The undo entry is set only when something changed. Otherwise, if a backup file was
			// produced, both it and the temp copy are deleted.
			if (bFoundAny &&  !string.IsNullOrEmpty(oFile))
			{
				//Loading data into the special undo function. oFile is the custom backup file
				//for this...
				oHelper.SetSpecialUndo(this, 1, oFile, TempFile);
			}
            else
            {
                if (!string.IsNullOrEmpty(oFile))
                {
                    File.Delete(oFile);
                    File.Delete(TempFile);
                }
            }

			if (bFoundAny)
			{
				oHelper.MessageBox(this, "Defined special characters have been cleaned. Characters Changed: " + recCount.ToString(), "", false, false);
			}
			else
			{
				oHelper.MessageBox(this, "No special characters were identified in the file.", "", false, false);
			}
			return true;
		}

		private void MnuToolsHarvestOAI_Activated (object sender, EventArgs e)
		{
			frmOAIHarvesterController oaiCaller = new frmOAIHarvesterController();
			oaiCaller.pCaller = this;
			oaiCaller.Window.Center();
			oaiCaller.ShowWindow(this);
			return;
		}

		internal void MnuToolsRemoveBlankLines_Activated(object sender, EventArgs e)
		{
			if (bTask == false)
			{
				ProcessRemoveBlankLine();
			}
			else
			{
				string tmpValue = "REMOVEBLANKLINES";
				pTEditor.SetTask(tmpValue, pTaskIndex);
				this.Close();
			}
		}

		private void MnuToolsZ3950Client_Activated (object sender, EventArgs e)
		{
			frmZ3950Controller zWindow = new frmZ3950Controller();
            zWindow.MarcEditor_Window = this;
			zWindow.IsAlma = false;
			zWindow.Window.Center();
			zWindow.ShowWindow(this);
		}

		internal bool ProcessRemoveBlankLine(bool bIsTask = false)
		{
			try
			{
				helpers oHelper = new helpers();
				string tmpOutFile = "";
				int iChanged = 0;
				tmpOutFile = oHelper.GenerateTempFile();
                SaveFile(tmpOutFile, false, false);

				// Load the Object...
				meedit60.meedit60 objME = oHelper.CreateMEditObject(null);
				objME.FileEncoding = pEncoding;
				string specialUndo = "";

				// tmpOutFile is passed by ref, so after the call it may name a different file than
				// the one just saved.
				specialUndo = objME.RemoveBlankLines(ref tmpOutFile, ref iChanged, true);

				// Undo is only set when lines were removed and a backup path came back; otherwise
				// the temp files are deleted and errors ignored.
				if (iChanged > 0 && !string.IsNullOrEmpty(specialUndo))
					oHelper.SetSpecialUndo(this, iChanged, tmpOutFile, specialUndo);
                else
                {
					if (!string.IsNullOrEmpty(specialUndo))
                    {
                        try
                        {
                            File.Delete(specialUndo);
							File.Delete(tmpOutFile);
                        }
                        catch
                        {
                        }
					}
                    else
                    {
						try
						{
							File.Delete(tmpOutFile);
						}
						catch
						{
						}
					}
                }

				if (bIsTask == false)
				{
					oHelper.MessageBox(this, "Remove Blank Lines has completed.");
				}

				return true;
			}
			catch
			{
				return false;
			}
		}

		private void CmdShowAutoSave_Activated (object sender, EventArgs e)
		{
			frmListAutoSaveController objAutoSave = new frmListAutoSaveController();
            objAutoSave.Editor_Window = this;
			objAutoSave.Window.Center();
			objAutoSave.ShowWindow(this);
		}

		internal void MnuEditEditShortCutsMathToDecimalDegrees_Activated(object sender, EventArgs e)
		{
			helpers oHelper = new helpers();

			// We need to get the parameters we wish to convert...
			string strInput = "";
			strInput = oHelper.InputBox(this.Window, "Degrees/Minutes/Seconds to Degree Conversion", "Format: field number:east long:west long:north lat:south lat: e.g. 034:d:e:f:g", "034:d:e:f:g");

			if (!string.IsNullOrEmpty(strInput))
			{
				// Whitespace-only input counts as a cancel. In task mode it also clears the task
				// entry, while null or empty input does nothing at all.
				if (strInput.Trim().Length == 0)
				{
					// We are going to assume the user cancelled...
					if (bTask == true)
					{
						//We are working in a task screen
						pTEditor.SetTask("", pTaskIndex);
						return;
					}
					return;
				}

				if (!bTask)
				{
					ProcessConvertToDecimalDegrees(strInput);
				}
				else
				{
					string tmpValue = "CONVERTTODECIMAL\t" + strInput;
					pTEditor.SetTask(tmpValue, pTaskIndex);
					this.Close();
					return;
				}
			}
		}

		private bool ProcessConvertToDecimalDegrees(string sValue, bool IsTask=false, bool bSilent=false)
		{
			helpers oHelper = new helpers();
			string fld = "";
			string[] DirChars = new string[4];

			string[] sDataElements = sValue.Split((":").ToCharArray());
			// At least five colon-separated parts are required: the field and four direction
			// codes. Extra parts are ignored.
			if ((sDataElements.Length > 4))
			{
				fld = sDataElements[0];
				DirChars[0] = sDataElements[1];
				DirChars[1] = sDataElements[2];
				DirChars[2] = sDataElements[3];
				DirChars[3] = sDataElements[4];
			}
			else
			{
				if (!IsTask)
				{
					oHelper.MessageBox(this, "Function requires the definition of a field and four coordinates.");
				}
				return false;
			}
			const string sFld = "=";

			//Create our temp file...
			string sTemp = "";
			string TempFile = "";
			int iCount = 0;
			bool bCounted = false;

			TempFile = oHelper.GenerateTempFile();
			SaveFile(TempFile, false, false);
			StreamReader tmpRead = new StreamReader(TempFile, pEncoding, false);
			sTemp = oHelper.GenerateTempFile();
			StreamWriter tmpWrite = new StreamWriter(sTemp, false, pEncoding);

			string strData = "";
			string sMData = "";

			// Lines build up in sMData until a blank line, then the record is written with
			// WriteLine. Since sMData already ends in a newline, this leaves one blank separator
			// line.
			while (strData != null)
			{
				strData = tmpRead.ReadLine();
				if (strData == null || strData.Length == 0)
				{
					if (sMData.Length > 0)
					{
						tmpWrite.WriteLine(sMData);
						sMData = "";
					}
					bCounted = false;
				}
				else
				{
					// Tag match is by prefix, so "03" would also match 030–039.
					if (strData.StartsWith(sFld + fld))
					{
						//This is the field we need to reparse...
						//If there is a match...
						try{
							// Each "$"-split piece whose first character is one of the four codes
							// is rewritten. Any exception leaves the whole line unchanged and
							// uncounted.
							var tmpD = strData.Split("$".ToCharArray());
							for (int i = 0; i < tmpD.Length; i++)
							{
								if (Array.IndexOf(DirChars, tmpD[i].Substring(0, 1)) > -1)
								{
									// These coords are the ones we need to convert...

									// raw value = tmpD(i).Substring(1)
									tmpD[i] = tmpD[i].Substring(0, 1) + Convert2Decimals(tmpD[i].Substring(1));
								}
							}
							// Counts each record once, at its first rewritten field.
							if (!bCounted) { iCount += 1; }
							bCounted = true;
							strData = string.Join("$", tmpD);
						}
						catch
						{
						}
					}
					sMData += strData + Environment.NewLine;
				}
			}

			tmpRead.Close();
			tmpWrite.Close();

			if (iCount > 0)
			{
				// We have processed one or more items...store it off...
				oHelper.SetSpecialUndo(this, iCount, TempFile, sTemp);
			}

			if (!IsTask)
			{
				oHelper.MessageBox(this, iCount.ToString() + " records have been processed.", "Conversion Complete", false, false);
			}

			return true;
		}

		/// <summary>
		/// Expects a direction letter then digits ending in MMSS. W and S give "-", any other
		/// letter "+".
		/// </summary>
		private string Convert2Decimals(string p)
		{
			//The structure of the data is:
			//N[DDD.DD][MMSS]
			//W[DDD.DD][MMSS]
			//north dir symbol is either N for north or S for south

			string strDir = "+";

			if (p.ToLower().StartsWith("w") || p.ToLower().StartsWith("s"))
			{
				//Strip it off...
				p = p.Substring(1);
				strDir = "-";
			}
			else
			{
				p = p.Substring(1);
			}

			//If we haven't exited...we are starting to process...
			string minSec = p.Substring((p.Length) - 4);
			string Degrees = p.Substring(0, p.Length - minSec.Length);
			decimal Minutes = new decimal();
			decimal Seconds = new decimal();

			Minutes = System.Convert.ToDecimal(minSec.Substring(0, 2)) / 60;
			Seconds = System.Convert.ToDecimal(minSec.Substring(2)) / 3600;

			// Degrees plus the minutes and seconds as fractions of a degree, to four places.
			return strDir + (System.Convert.ToDecimal(Degrees) + Minutes + Seconds).ToString("000.0000", System.Globalization.CultureInfo.InvariantCulture);
		}

		private void MnuEditEditShortcutsFindDuplicateTags_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string inVal = oHelper.InputBox(this.Window, "Find Duplicate Tags", "Find records that contain duplicate field/field+subfield (evaluation is just of the field/field+subfield value, not the field/field+subfield data): e.g. 245 or 245$a", "");

			// Blank input is rejected before any file work starts.
			if (inVal.Trim().Length == 0)
			{
				oHelper.MessageBox(this, "Field data cannot be left blank", "User Input Error", false, false);
				return;
			}

			//So we split things up a bit...
			string fldVal = "";
			string subField = "";

			// "245$a" gives field "245" and subfield "a". Text after a second "$" is ignored.
			var tmpInVal = inVal.Split("$".ToCharArray());
			if (tmpInVal.Length > 1)
			{
				fldVal = tmpInVal[0];
				subField = tmpInVal[1];

			}
			else
			{
				fldVal =  tmpInVal[0];
				subField = "";
			}

			//If we find the tag...figure out what it should be..
			cxmlini.GetSettings(oHelper.XMLPath(), "settings", "title_tag", "245$a", out inVal);
			string title = inVal;

			// A setting like "245$a" is cut to its tag, "245". A value with "$" that is shorter
			// than three characters falls back to "245".
			if (title.IndexOf("$") > -1)
			{
				try
				{
					title = title.Substring(0, 3);
				}
				catch
				{
					title = "245";
				}
			}

			bool TargetsFound = false;
			
			string TempFile = oHelper.GenerateTempFile();
			SaveFile(TempFile, false, false, false, true);

			StreamReader sRead = new StreamReader(TempFile, pEncoding, false);
			string outFile = oHelper.GenerateTempFile();
			StreamWriter sWrite = new StreamWriter(outFile, false, pEncoding);

			string strData = "";
			string PrevData = "";
			string FirstRecordData = "";
			int Record = 0;
			bool bFirstTime = false;
			bool bHandled = false;
			
			List<Find_Enum> foundRecords = new List<Find_Enum>();

			while (strData != null)
			{
				strData = sRead.ReadLine();
				// A blank line or the end of the file (null) ends a record. A record is listed when
				// the target matched twice or more, shown by its title line or, failing that, its
				// leader line.
				if (strData == null || strData.Length == 0)
				{
					// We've got the end of the record...
					if (PrevData.Length > 0)
					{
						if (bFirstTime == true )
						{
							if (bHandled == true)
							{
								if (System.String.IsNullOrEmpty(FirstRecordData))
									FirstRecordData = PrevData;
								Find_Enum tmpFind = new Find_Enum();
								tmpFind.found_line = FirstRecordData;
								tmpFind.record_number = Record;
								foundRecords.Add(tmpFind);
								TargetsFound = true;
							}
						}
					}

					//Reset...
					bHandled = false;
					PrevData = "";
					bFirstTime = false;
					FirstRecordData = "";
					continue;
				}

				//Peak for our line marker...
				if (strData.ToLower().StartsWith("=ldr") || strData.StartsWith("=000"))
				{
					//it is the place of no return...
					PrevData = strData;
					Record++;
				}

				//Peak for our title...
				if (strData.StartsWith("=" + title))
				{
					FirstRecordData = strData;
				}
				
				// Peak 4 our actual field
				if (strData.StartsWith("=" + fldVal))
				{
					// With a subfield, a line counts only if "$" plus the subfield appears
					// anywhere in it. The first match sets bFirstTime and the second sets
					// bHandled.
					if (!System.String.IsNullOrEmpty(subField))
					{
						if (strData.IndexOf("$" + subField) > -1)
						{
							if (bFirstTime)
								bHandled = true;
							bFirstTime = true;
						}
					}
					else
					{
						if (bFirstTime)
							bHandled = true;
						bFirstTime = true;
					}
				}
			}

			sRead.Close();
			sWrite.Close();
        
		if (TargetsFound)
		{
			frmJumpListController screen = new frmJumpListController();
			screen.MarcEditor_Window = this;
			screen.enums = new ArrayList(foundRecords);
			screen.Window.Center();
			screen.ShowWindow(this);
		}
		else
		{
			oHelper.MessageBox(this, "No items found.", "Search Result", false, false);
		}
    }

		private void MnuFileExportOpenRefine_Activated (object sender, EventArgs e)
		{
			helpers oHelper = new helpers();
			string strFileName = System.String.Empty;
			string strOutput = System.String.Empty;
			helpers oMisc = new helpers();

			string[] ExportArray = { "json", "tsv", "txt" };
			strOutput = oMisc.SaveDialog(this.Window, "Save File", "", ExportArray);

			if (strOutput.Trim().Length == 0)
			{
				oHelper.MessageBox(this, strOutput);
				return;
			}

			string tmpOutMain = oHelper.GenerateTempFile();
			SaveFile(tmpOutMain,  false, false);

			//We're going to start the process..first thing we're going to do...
			//Generate the handler...
			export_count = 0;
			string tmpStatus = lbStatus.StringValue;

			try
			{
				FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
				//We'll create our delegate function
				objF.UpdateStatus += ObjF_UpdateStatus;
				Exception err = null;
				lbStatus.StringValue = "Prepping for Export";
				oHelper.DoEvents();

				FormatHandler.OpenRefine.ExportFormats exportForm = FormatHandler.OpenRefine.ExportFormats.json;
				// ".tsv" or any name ending in "txt" exports TSV; every other name exports JSON.
				if (strOutput.EndsWith(".tsv") || strOutput.EndsWith("txt"))
				{
					exportForm = FormatHandler.OpenRefine.ExportFormats.tsv;
				}
				objF.ExportData(tmpOutMain, strOutput, out err, exportForm);
				// Restores the status text shown before the export.
				lbStatus.StringValue = tmpStatus;
				oHelper.MessageBox(this, "Export has completed.", "OpenRefine Export Has Completed",false, false);
			}
			catch
			{
				lbStatus.StringValue = tmpStatus;
				oHelper.MessageBox(this, "Error has occurred on export", "OpenRefine Export Incomplete", false, false);
			}
		}

		private void ObjF_UpdateStatus(object sender, System.EventArgs e)
		{
			helpers objHelper = new helpers();

			export_count += 1;
			lbStatus.StringValue = "Processing Record #: " + export_count.ToString();
			objHelper.DoEvents();
		}

		private void MnuFileImportOpenRefine_Activated (object sender, EventArgs e)
		{
			string strFileName = System.String.Empty;
			string strInput = System.String.Empty;
			helpers oMisc = new helpers();

			string[] ExportArray = {"tsv", "txt", "."};

			strInput = oMisc.OpenDialog(sender, "Open File", "", ExportArray);

			if (strInput.Trim().Length == 0)
			{
				return;
			}

			helpers oHelper = new helpers();

			string tmpOutFile = oHelper.GenerateTempFile();
			string tmpUndoFile = oHelper.GenerateTempFile();
			SaveFile(tmpUndoFile, false, false);

			//We're going to start the process..first thing we're going to do...
			//Generate the handler...
			export_count = 0;
			string tmpStatus = lbStatus.StringValue;

			try
			{
				FormatHandler.OpenRefine objF = new FormatHandler.OpenRefine();
				//We'll create our delegate function
				objF.UpdateStatus += ObjF_UpdateStatus;
				Exception err = null;
				lbStatus.StringValue = "Prepping for Import";
				oHelper.DoEvents();

				objF.ImportData(strInput, tmpOutFile, out err);
				oHelper.MessageBox(this, "Records have been Imported.", "OpenRefine Import Has Completed", false, false);
				// The imported file is loaded before the undo entry is set, and the entry refers
				// back to the editor's content saved before the import.
				LoadFile(tmpOutFile, false, false, true);
				oHelper.SetSpecialUndo(this, 1, tmpUndoFile, tmpOutFile);
			}
			catch
			{
				lbStatus.StringValue = "";
				oHelper.MessageBox(this, "Records were unable to be imported.", "OpenRefine Import Failed");
			}
		}

		private void MnuToolsCuttersSanborn3_Activated(object sender, EventArgs e)
		{
			frmGenerateCuttersController calcCutters = new frmGenerateCuttersController();
			calcCutters.MarcEditor_Window = this;
			calcCutters.myCutter = frmGenerateCuttersController.Cutter_Type.sanborn;
			calcCutters.Window.Center();
			calcCutters.ShowWindow(this);
		}
	}
}
