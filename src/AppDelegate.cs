/*
 * Acts as the Cocoa application delegate. At launch it creates the main window controller and
 * publishes it through clsGlobal.global_main_window_object and the static MarcEdit_Global, then
 * attaches a handler to every shared menu outlet. Most handlers open a dialog controller with that
 * global window as parent, or pass a path or address to helpers.OpenInSystemViewer. The heavier
 * handlers move configuration between machines. One merges an integration package into the
 * integration config and the batch service database. Another unpacks a settings export into the
 * user folders and then runs the Fix*Paths methods, which rewrite stored paths for this machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using AppKit;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;

namespace Mac_MarcEdit
{
	/// <summary>
	/// Register exposes the class to the Objective-C runtime under "AppDelegate", the name Cocoa
	/// uses to find this delegate and fill the [Outlet] properties below.
	/// </summary>
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate 
	{
		/// <summary>
		/// Created in DidFinishLaunching. The Preferences and About handlers use it directly as the
		/// parent window; the other handlers use clsGlobal.global_main_window_object, which holds
		/// the same object.
		/// </summary>
		MainWindowController mainWindowController;
		/// <summary>
		/// Downloads the linked data profile. When its length differs from the local copy's, the
		/// handler backs up the local file to .bak and replaces it. When the download text begins
		/// with "error", nothing is written and nothing is shown.
		/// </summary>
		void MnuSharedUpdateLinkedDataRulesFile_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			// GetURL's result is tested below for a leading "error" in any case before anything on
			// disk is touched.
			string sFileContent = clsHelper.GetURL("https://marcedit.example/software/linked_data_profile.xml");
			FileInfo fiConfigFile = new FileInfo(clsHelper.ConfigPath() + "linked_data_profile.xml");
			// The download is written only when its character count differs from the local file's
			// length in bytes. When the two numbers match, the handler ends without a message.
			if (!sFileContent.ToLower().StartsWith("error") && fiConfigFile.Length != sFileContent.Length)
			{
				try
				{
					// The backup is taken first and overwrites any earlier .bak, so the previous
					// rules can still be recovered if the write below fails.
					File.Copy(clsHelper.ConfigPath() + "linked_data_profile.xml", clsHelper.ConfigPath() + "linked_data_profile.bak", true);
					// The false append flag truncates the existing file. UTF8Encoding(false)
					// writes the text without a byte-order mark.
					StreamWriter sw = new StreamWriter(clsHelper.ConfigPath() + "linked_data_profile.xml", false, new UTF8Encoding(false));
					sw.Write(sFileContent);
					sw.Close();
					clsHelper.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file has been updated.");
				}
                catch
                {
				    // Any exception from the copy or the write lands here and is reported with
				    // this message instead of the exception text.
				    clsHelper.MessageBox(clsGlobal.global_main_window_object, "Linked Data Rules file appears to be up to date.");
                }
                
            }
        }

		void MnuSharedPluginManager_Activated(object sender, EventArgs e)
		{
            frmPluginManagerController pm = new frmPluginManagerController();
            pm.Window.Center();
            pm.ShowWindow(clsGlobal.global_main_window_object);

        }

		/// <summary>
		/// Opens the guide to editing the rules file in the system's default viewer.
		/// </summary>
		void MnuSharedAddNewEndpoints_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
            clsHelper.OpenInSystemViewer("http://marcedit.example/editing-marcedits-linked-data-rules-file");
		}

		void MnuSharedEditLinkedDataRules_Activated(object sender, EventArgs e)
		{
			// If the operating system cannot open the XML file, the exception is caught and the
			// message below is shown instead.
			helpers clsHelper = new helpers();
			//open the file for editing
			try { clsHelper.OpenInSystemViewer(clsHelper.ConfigPath() + "linked_data_profile.xml"); }
			catch { clsHelper.MessageBox(clsGlobal.global_main_window_object, "The Operating System is unable to determine the default program for working with XML data.  The path to the linked data rules file has been copied to the clipboard.  Please find your default application for editing XML data files, and navigate to the path."); }
		}

		/// <summary>
		/// Set once in DidFinishLaunching from the main controller's window. StartMarcEdit,
		/// LinkedDataService and the reopen handler read it, so they rely on launch having
		/// finished.
		/// </summary>
		public static MainWindow MarcEdit_Global {
			get;
			set;
		}

		public AppDelegate ()
		{
		}


		/// <summary>
		/// Runs before the first window appears, so the appearance set here applies to every
		/// window. When the reported OS major version is 18 or above and the user's
		/// AppleInterfaceStyle default is "dark", the app is forced to the Aqua appearance. Any
		/// failure while reading or setting this is swallowed, and the system appearance stays.
		/// </summary>
		public override void WillFinishLaunching(NSNotification notification)
		{
            try
            {
                if (Environment.OSVersion.Version.Major >= 18)
                {
                    string systemMode = NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle");
                    if (!string.IsNullOrEmpty(systemMode) && systemMode.ToLower() == "dark")
                        NSApplication.SharedApplication.SetAppearance(NSAppearance.GetAppearance(NSAppearance.NameAqua));
                }
            }
            catch { }
		}


		public override void DidFinishLaunching (NSNotification notification)
		{
			
			// The controller is created and published globally before any handler is attached,
			// because every handler that shows a dialog passes clsGlobal.global_main_window_object
			// as its parent.
			mainWindowController = new MainWindowController();
			clsGlobal.global_main_window_object = mainWindowController;
			mainWindowController.Window.MakeKeyAndOrderFront(this);


			// The cast requires the controller's window to be a MainWindow. An
			// InvalidCastException here would stop all the menu wiring below.
			MarcEdit_Global = (MainWindow)mainWindowController.Window;

			// Handlers are attached once per launch. An outlet that the interface never connected
			// would be null, and subscribing to it would throw.
			this.mnuSharedStartMarcEdit.Activated += MnuSharedStartMarcEdit_Activated;
			this.mnuSharedAboutMarcEdit.Activated += MnuSharedAboutMarcEdit_Activated;
			this.mnuSharedStartPreferences.Activated += MnuSharedStartPreferences_Activated;
			this.mnuSharedAboutPrivolin.Activated += MnuSharedAboutPrivolin_Activated;
			this.mnuSharedHelpReportError.Activated += MnuSharedHelpReportError_Activated;
			this.mnuSharedHelpMarcEditHelp.Activated += MnuSharedHelpMarcEditHelp_Activated;
			this.mnuSharedHelpApplicationData.Activated += MnuSharedHelpApplicationData_Activated;
			 
			this.mnuSharedXSLTData.Activated += MnuSharedXSLTData_Activated;

            this.mnuSharedEditLinkedDataRules.Activated += MnuSharedEditLinkedDataRules_Activated;
            this.mnuSharedAddNewEndpoints.Activated += MnuSharedAddNewEndpoints_Activated;
            this.mnuSharedUpdateLinkedDataRulesFile.Activated += MnuSharedUpdateLinkedDataRulesFile_Activated;
			this.mnuSharedLinkedDataService.Activated += MnuSharedLinkedDataService_Activated;
            this.mnuSharedPluginManager.Activated += MnuSharedPluginManager_Activated;		
			
			this.mnuShareMainExport.Activated += MnuShareMainExport_Activated;
			this.mnuSharedMainImportSettings.Activated += MnuSharedMainImportSettings_Activated;
			this.mnuSharedExportIntegration.Activated += MnuSharedExportIntegration_Activated;
			this.mnuSharedImportIntegrated.Activated += MnuSharedImportIntegrated_Activated;
			this.mnuSharedClearTemp.Activated += MnuSharedClearTemp_Activated;
			this.mnuShareResetConfigData.Activated += MnuShareResetConfigData_Activated;
			this.mnuHelpRestoreConfigFromBackup.Activated += MnuHelpRestoreConfigFromBackup_Activated;
			this.mnuHelpSystemInfo.Activated += MnuHelpSystemInfo_Activated;

			this.mnuHelpApplicationDataTaskData.Activated += MnuHelpApplicationDataTaskData_Activated;
			this.mnuHelpApplicationDataTempData.Activated += MnuHelpApplicationDataTempData_Activated;


        }

		/// <summary>
		/// Opens helpers' temp folder in the system viewer. The task data item below does the same
		/// with TaskDataPath(false).
		/// </summary>
		void MnuHelpApplicationDataTempData_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer(clsHelper.GetTempPath());		}

		void MnuHelpApplicationDataTaskData_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer(clsHelper.TaskDataPath(false));
		}

		/// <summary>
		/// Builds a plain-text diagnostic report and shows it in a results window. The report holds
		/// the OS string, process bitness, target framework, user data path and bundle version,
		/// followed by the full name of every assembly loaded in the app domain and every assembly
		/// this one references.
		/// </summary>
		void MnuHelpSystemInfo_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			string sOut = "";

			sOut = "Operating System: " + Environment.OSVersion.ToString();
			sOut += "System Type: ";
			// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. Any other size adds
			// nothing after "System Type: ".
			if (IntPtr.Size == 4) 
				sOut += "32-Bit\n"; 
			else if (IntPtr.Size == 8) 
				sOut += "64-Bit\n";
			
			sOut += ".NET Framework Version Compiled Against (Targeted):\n" +
				System.AppContext.TargetFrameworkName + "\n";

			sOut += ".NET Framework Versions Installed: \n" + "Mono Runtime Framework\n";

			sOut += "UserDataPath: \n" + clsHelper.UserDataPath() + "\n";
            // Both keys are read from the bundle's Info.plist. A missing key gives null, and the
            // ToString calls below would then throw.
            NSObject currentBuild = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];
            NSObject currentRelease = NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"];

			// The release string comes first and the build number follows, joined by a dot.
			sOut += "AutoUpdate Version : " + currentRelease.ToString() + "." + currentBuild.ToString() + "\n";
			string loaded_assemblies = "Loaded Assemblies:\n\n";
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				loaded_assemblies += a.FullName + "\n\n";
			}
			loaded_assemblies += "\n*******************************************\n" +
				"Referenced Assemblies: \n\n";

			foreach (System.Reflection.AssemblyName a in System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies())
			{
				loaded_assemblies += a.FullName + "\n\n";
			}

			loaded_assemblies += "\n";

			frmResultsController results_display = new frmResultsController();
			results_display.Window.Center();
			results_display.ShowWindow(this);
			// The window is centred and shown before the report text is loaded into it.
			results_display.LoadResultsScreen(sOut + "\n" + loaded_assemblies, frmResultsController.LOAD_TYPE.message_type);
		}

		/// <Summary> 
		/// Used when the metadata has been changed, and for whatever reason
		/// the backup needs to be redone.  This will restore the backup files
		/// back onto the users config data.  This should be a rare occurance.
		/// </Summary>
		void MnuHelpRestoreConfigFromBackup_Activated(object sender, EventArgs e)
		{
			frmRestoreFromBackupController restore_config = new frmRestoreFromBackupController();
			restore_config.Window.Center();
			restore_config.ShowWindow(clsGlobal.global_main_window_object);
		}

		void MnuShareResetConfigData_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.ExtractProgramSettings(true);
		}

		/// <summary>
		/// Imports an integration package. The integrations and oclcapi blocks replace the matching
		/// nodes in IntegrationConfigPath, and each service element is appended to MEBatchPath.
		/// Both files are backed up first and restored if parsing fails partway.
		/// </summary>
		void MnuSharedImportIntegrated_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			string sPath = "";
			// The dialog starts in the folder stored under settings/open in XMLPath, or in the
			// user's Personal folder when that setting is unset.
			cxmlini.GetSettings(clsHelper.XMLPath(), "settings", "open", Environment.GetFolderPath(Environment.SpecialFolder.Personal), ref sPath);
			string sFilename = clsHelper.OpenDialog(clsGlobal.global_main_window_object, "Integration Profile Package", sPath, new string[] { "xml", "*.*" }, true);
			if (String.IsNullOrEmpty(sFilename)) return;

			if (!File.Exists(sFilename))
			{
				clsHelper.MessageBox(clsGlobal.global_main_window_object, "Import package does not appear to exist.");
				return;
			}

			// The whole package is read as UTF-8 text. The reader below parses this string, not
			// the file.
			string sXMLContent = File.ReadAllText(sFilename, new UTF8Encoding(false));
			// Maps a z3950 id from the package to the new id assigned here when the batch database
			// already has a service with that id. Service elements read later use it to rewrite
			// their ids.
			Dictionary<string, string> metadataID = new Dictionary<string, string>();

			//Create the backup info here
			string text = "";
			string sContent = "";
			string sIntegrationBackup = clsHelper.NextAvailableFilename(clsHelper.IntegrationConfigPath() + ".bak");
			string sBatchBackup = clsHelper.NextAvailableFilename(clsHelper.MEBatchPath() + ".bak");

			// A failed backup is ignored and the import still runs. The restore step later skips
			// any backup file that does not exist.
			try
			{
				//Copy the backup folders to backup and save the log... just in case.

				File.Copy(clsHelper.IntegrationConfigPath(), sIntegrationBackup, true);
				File.Copy(clsHelper.MEBatchPath(), sBatchBackup, true);
			}
			catch {  }
			 //check, so if this fails, nothing really negative going to happen

				XmlTextReader reader;

				try
				{
					// The string constructor with XmlNodeType.Document parses sXMLContent itself
					// as the document. Setting XmlResolver to null stops the reader from fetching
					// external entities or DTDs.
					reader = new XmlTextReader(sXMLContent, XmlNodeType.Document, null);
					reader.XmlResolver = null;
				}

				catch (Exception er) 
				{
					clsHelper.MessageBox(clsGlobal.global_main_window_object,"Error Processing Config file.  If this continues, please review the xml file for errors.",
						"",false,false);
					return;
				}

				try
				{
					// ReadOuterXml leaves the reader on the next node, so a section it lands on is
					// taken without another Read.
					while ((reader.NodeType == XmlNodeType.Element && (reader.LocalName == "integrations" || reader.LocalName == "oclcapi" || reader.LocalName == "service")) || reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							string name = reader.LocalName;
							// The imported integrations block replaces the existing node
							// wholesale. Each ils* child is then saved again through SaveSettings,
							// so a remapped id overrides the value copied in by AppendNode.
							if (reader.LocalName == "integrations")
							{
								text = reader.ReadOuterXml();
								cxmlini.DeleteConfigNode(clsHelper.IntegrationConfigPath(), "integrations");
								cxmlini.AppendNode(clsHelper.IntegrationConfigPath(), "/appsettings", text);
								XmlReader nodeReader = new XmlTextReader(text, XmlNodeType.Element, null);
								// This is the same read-or-stay pattern as the outer loop:
								// ReadInnerXml moves past the element, so an ils element it lands
								// on is handled without another Read. ils_service never enters the
								// body.
								while ((nodeReader.NodeType == XmlNodeType.Element && nodeReader.LocalName.StartsWith("ils") && nodeReader.LocalName != "ils_service") || nodeReader.Read())
								{
									string sName = nodeReader.LocalName;
									//Check... we check the ils names as ils is somewhat unique... but we have get the inner text
									if (sName.StartsWith("ils") && sName != "ils_service")
									{
										string val = nodeReader.ReadInnerXml();
										// Worked case: the package holds an ils…z3950_id of 5 and
										// mebatch_db already has service id 5.
										// BatchGetNextAvailableId returns some free id, say 12, so
										// metadataID records 5→12 and 12 is saved. An id already
										// in metadataID makes Add throw, and the outer catch then
										// restores the backups.
										if (sName.EndsWith("z3950_id") && cxmlini.BatchIdExists(clsHelper.MEBatchPath(), "service[@id='" + val + "']"))
										{
											int newValue = cxmlini.BatchGetNextAvailableId(clsHelper.MEBatchPath(), false);
											metadataID.Add(val, newValue.ToString());
											val = newValue.ToString();
										}
										cxmlini.SaveSettings(clsHelper.IntegrationConfigPath(), "integrations", sName, val);
									}
								}
							}
							else if (reader.LocalName == "oclcapi")
							{
								// oclcapi is replaced wholesale, like integrations, with no
								// per-field step.
								sContent = reader.ReadOuterXml();
								cxmlini.DeleteConfigNode(clsHelper.IntegrationConfigPath(), "oclcapi");
								cxmlini.AppendNode(clsHelper.IntegrationConfigPath(), "/appsettings", sContent);
							}
							
					
							else if (reader.LocalName == "service")
							{
								// The id is read before ReadOuterXml moves the reader on. Existing
								// services stay in mebatch_db, and each imported service is
								// appended. Only ids remapped by an integrations block earlier in
								// the package are rewritten, so a service placed before its
								// integrations block keeps its original id.
								string id = reader.GetAttribute("id");
								sContent = reader.ReadOuterXml();
								if (metadataID.ContainsKey(id))
									sContent = sContent.Replace("\"" + id + "\"", "\"" + metadataID[id] + "\"");

								cxmlini.AppendNode(clsHelper.MEBatchPath(), "/mebatch_db", sContent);
							}
						}
					}

					reader.Close();
				}
				catch (Exception er)
				{
					// Put back the files the import had begun to rewrite, and say why it stopped.
					if (File.Exists(sIntegrationBackup))
						File.Copy(sIntegrationBackup, clsHelper.IntegrationConfigPath(), true);
					if (File.Exists(sBatchBackup))
						File.Copy(sBatchBackup, clsHelper.MEBatchPath(), true);
					clsHelper.MessageBox(clsGlobal.global_main_window_object, "Error Processing Config file.  If this continues, please review the xml file for errors." + Environment.NewLine + er.Message,
						"", false, false);
					return;
				}


			// Reached only when the whole package was parsed without an exception.
			clsHelper.MessageBox(clsGlobal.global_main_window_object,"Import has completed.");
		}

		void MnuSharedExportIntegration_Activated(object sender, EventArgs e)
		{			
			frmIntegratedSettingsController integrated_prefs = new frmIntegratedSettingsController();
			integrated_prefs.Window.Center();
			integrated_prefs.ShowWindow(clsGlobal.global_main_window_object);
		}

		/// <summary>
		/// Lists the temp folder's files before asking for confirmation. After confirmation it
		/// shows a status window and deletes each listed file whose path contains "marc" or ends in
		/// ".tmp". Subfolders are never entered. A file that cannot be deleted is skipped silently
		/// and is not counted.
		/// </summary>
		void MnuSharedClearTemp_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			string tempPath = clsHelper.GetTempPath();
			string[] tempFiles = Directory.GetFiles(tempPath);
			// MessageBox returns a bool here, and only true goes on to delete anything.
			if (clsHelper.MessageBox(clsGlobal.global_main_window_object, "Are you sure you want to remove MarcEdit's temporary files from \n" + tempPath + "?  \nThis cannot be undone.", "Temporary File Cleanup", true, true) == true)
			{
				//Launch... 
				frmStatusController status = new frmStatusController();
				status.Window.Center();
				status.ShowWindow(clsGlobal.global_main_window_object);
				status.SetStatus("Cleaning files...please wait.");
				// The loop runs on the main thread, so DoEvents lets the status window repaint
				// between deletions.
				clsHelper.DoEvents();
				int i = 0;
				foreach (string tempFile in tempFiles)
				{
					try
					{
						// IndexOf is case-sensitive, so "MARC" in a name does not match.
						if (tempFile.IndexOf("marc") > -1 || tempFile.EndsWith(".tmp"))
						{
							File.Delete(tempFile);
							i++;
							status.SetStatus("Clean files..." + i.ToString() + " deleted.");
							clsHelper.DoEvents();
						}
					}
					catch (Exception er)
					{
						//Possible we can't delete one of the files;
					}
				}

				//Destroy the form
				status.Close();
				
			}
		}

		void MnuSharedLinkedDataService_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.PingLinkedDataServers(MarcEdit_Global);
		}

		void MnuSharedXSLTData_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer(clsHelper.XSLTPath());
		}

		void MnuSharedHelpApplicationData_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer(clsHelper.UserDataPath());
		}

		/// <summary>
		/// The help, bug report and author items each open a fixed web address in the default
		/// viewer.
		/// </summary>
		void MnuSharedHelpMarcEditHelp_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer("http://marcedit.example/help");
		}

		void MnuSharedHelpReportError_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer("http://marcedit.example/bug-report");
		}

		void MnuSharedAboutPrivolin_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			clsHelper.OpenInSystemViewer("http://marcedit.example/about-the-author");
		}

		

		void MnuShareMainExport_Activated(object sender, EventArgs e)
		{
			frmExportSettingsController export_prefs = new frmExportSettingsController();
			export_prefs.Window.Center();
			export_prefs.ShowWindow(clsGlobal.global_main_window_object);
		}

		/// <summary>
		/// Imports a settings export, which is a zip archive. The archive is unpacked to a scratch
		/// folder, its known top-level folders are copied over the matching user folders, the
		/// scratch folder is removed, and stored paths are then rewritten for this machine.
		/// </summary>
		void MnuSharedMainImportSettings_Activated(object sender, EventArgs e)
		{
			helpers clsHelper = new helpers();
			string sFilename = clsHelper.OpenDialog(clsGlobal.global_main_window_object, "Open Export File", "", new string[] { "export", "*.*" }, true);
			//now check to see if the file exist
			if (sFilename != "")
			{
				FastZip zp = new FastZip();
				// GetTempPath is given a trailing separator so the folder name appended below
				// forms a valid path.
				string tempPath = System.IO.Path.GetTempPath();
				if (tempPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
				{
					tempPath = tempPath + System.IO.Path.DirectorySeparatorChar.ToString();
				}

				//We put the config data in a temp directory
				try
				{
					// An existing scratch folder is deleted and recreated, so files from an
					// earlier import are not copied again. Failures here are ignored.
					tempPath = tempPath + "meconfig_export_temp" + System.IO.Path.DirectorySeparatorChar.ToString();
					if (Directory.Exists(tempPath) == false)
					{
						Directory.CreateDirectory(tempPath);
					}
					else
					{
						Directory.Delete(tempPath, true);
						Directory.CreateDirectory(tempPath);
					}
				}
				catch { }

				try
				{
					// An empty filter makes FastZip extract every entry. Any exception ends the
					// import with the format message before anything is copied.
					zp.ExtractZip(sFilename, tempPath, "");
				}
				catch
				{
					clsHelper.MessageBox(clsGlobal.global_main_window_object,"Unable to import export file.  Please ensure that this file is in the correct format.");
					return;
				}

				// Only top-level folders are matched. configs goes to ConfigPath, xslt to XSLTPath
				// (copy errors ignored), template (any case) to UserDataPath plus the folder name,
				// and macros to TaskDataPath. Other entries are ignored.
				string[] tempFolders = Directory.GetDirectories(tempPath);
				DirectoryInfo di;
				foreach (string tempFolder in tempFolders)
				{
					di = new DirectoryInfo(tempFolder);
					if (di.Name == "configs")
					{
						clsHelper.CopyAllFolders(new DirectoryInfo(tempFolder), new DirectoryInfo(clsHelper.ConfigPath()),null, true);
					}
					else if (di.Name == "xslt")
					{
						try
						{
							clsHelper.CopyAllFolders(new DirectoryInfo(tempFolder), new DirectoryInfo(clsHelper.XSLTPath()), null, true);
						}
						catch { }
					}
					else if (di.Name.ToLower() == "template")
					{
						clsHelper.CopyFolder(tempFolder, clsHelper.UserDataPath() + di.Name, true);
					}
					else if (di.Name == "macros")
					{
						clsHelper.CopyAllFolders(new DirectoryInfo(tempFolder), new DirectoryInfo(clsHelper.TaskDataPath(false)), null, true);
					}

				}

				//Delete the folders we unzipped
				try { Directory.Delete(tempPath, true); }
				catch (Exception er) { clsHelper.MessageBox(clsGlobal.global_main_window_object, er.ToString()); }

				// Path repair must run after the copy because it edits the files just copied. Each
				// Fix method catches and shows its own exceptions, so one failing does not stop
				// the others.
				FixConfigPaths();
				FixMacrosPaths();
				FixXSLTPaths();
				FixHarvesterPaths();
				clsHelper.MessageBox(clsGlobal.global_main_window_object, "Your settings have been imported.");
			}	
		}

		/// <summary>
		/// Rewrites path settings in XMLPath so they point into this machine's folders, keeping
		/// only the file name from each stored value. The open and save folders, the recent list,
		/// and the main and tool window geometry are cleared instead.
		/// </summary>
		private void FixConfigPaths()
		{
			string sValue = "";
			string sFilename = "";
			helpers clsHelper = new helpers();
			string pathDelim = Path.DirectorySeparatorChar.ToString();

			cxmlini.GetSettings(clsHelper.XMLPath(), "mebrowser", "local", "", ref sValue);
			// If the stored mebrowser/local path lacks this system's separator, whichever of "/"
			// or "\" it contains is used for every value below. If it contains neither, the local
			// separator stays.
			if (sValue.IndexOf(pathDelim) == -1)
			{
				//Then we may have gone from a *nix environment to a windows environment or vice versa.  Let's test the path separator
				if (sValue.IndexOf("/") > -1)
				{
					pathDelim = "/";
				}
				else if (sValue.IndexOf("\\") > -1)
				{
					pathDelim = "\\";
				}
			}

			try
			{
				// Worked case: "C:\data\template\t.mrk" read on a "/" system gives pathDelim "\"
				// and file name "t.mrk". With no delimiter at all, LastIndexOf gives -1, +1 makes
				// 0, and the whole value is kept as the file name.
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				// mebrowser/local is always set to configs/c_tut.dat under the user data folder,
				// whatever file name was stored.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "mebrowser", "local", clsHelper.UserDataPath() + "configs" + Path.DirectorySeparatorChar.ToString() + "c_tut.dat");

				// The open and save folders are emptied so dialogs do not start in folders taken
				// from the exported settings.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "settings", "open", "");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "settings", "save", "");


				cxmlini.GetSettings(clsHelper.XMLPath(), "settings", "template", "", ref sValue);
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				// The template setting gets the template folder under UserDataPath, the same
				// folder the import copies template files into.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "settings", "template", clsHelper.UserDataPath() + "template" + Path.DirectorySeparatorChar.ToString() + sFilename);

				cxmlini.SaveSettings(clsHelper.XMLPath(), "settings", "recentlist", "");

				cxmlini.GetSettings(clsHelper.XMLPath(), "xslt", "marcxml", "", ref sValue);
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				// The XSLT settings are moved into XSLTPath by file name. Unlike FixXSLTPaths,
				// this does not check that the file exists.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "xslt", "marcxml", clsHelper.XSLTPath() + sFilename);

				cxmlini.GetSettings(clsHelper.XMLPath(), "xslt", "translations/mods/tomarc", "", ref sValue);
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				cxmlini.SaveSettings(clsHelper.XMLPath(), "xslt", "translations/mods/tomarc", clsHelper.XSLTPath() + sFilename);

				cxmlini.GetSettings(clsHelper.XMLPath(), "xslt", "translations/mods/toxml", "", ref sValue);
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				cxmlini.SaveSettings(clsHelper.XMLPath(), "xslt", "translations/mods/toxml", clsHelper.XSLTPath() + sFilename);

				cxmlini.GetSettings(clsHelper.XMLPath(), "MARCValidator", "Rules", "", ref sValue);
				sFilename = sValue.Substring(sValue.LastIndexOf(pathDelim) + 1);
				// The validator rules file is expected in ConfigPath, where the configs folder was
				// copied.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "MARCValidator", "Rules", clsHelper.ConfigPath() + sFilename);

				// Window geometry is blanked so sizes and positions from the exporting machine are
				// not reused.
				cxmlini.SaveSettings(clsHelper.XMLPath(), "windowmetrics", "height","");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "windowmetrics", "width","");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "windowmetrics", "x","");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "windowmetrics", "y","");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "toolwindowmetrics", "toolheight", "");				
				cxmlini.SaveSettings(clsHelper.XMLPath(), "toolwindowmetrics", "toolwidth","");				
				cxmlini.SaveSettings(clsHelper.XMLPath(), "toolwindowmetrics", "x","");
				cxmlini.SaveSettings(clsHelper.XMLPath(), "toolwindowmetrics", "y","");

			}
			catch (Exception er)
			{
				// An exception stops the remaining updates; settings already saved stay as
				// written.
				clsHelper.MessageBox(clsGlobal.global_main_window_object, er.ToString());
			}
		}


		/// <summary>
		/// We need to fix the XSLT paths.  This code ensures that the function_list is updated with the proper path details
		/// and that each file exists.
		/// </summary>
		private void FixXSLTPaths()
		{
			StreamReader sr;
			helpers clsHelper = new helpers();
			try
			{
				string strLine = "";
				string[] strSplit;
				string strOut = "";
				string strFilename = "";
				String n = System.IO.Path.DirectorySeparatorChar.ToString();


				// function_list.dat is read in full and rewritten only after every line has been
				// processed. A non-blank line with fewer than two tab-separated fields throws, the
				// message is shown, and the file is left unchanged.
				sr = new StreamReader(clsHelper.ConfigPath() + "function_list.dat");
				while (sr.Peek() > -1)
				{
					strLine = sr.ReadLine();
					if (strLine.Trim().Length > 0)
					{
						strSplit = strLine.Split("\t".ToCharArray());
						// n is shared across lines: once a line switches it to "/" or "\", later
						// lines are split on that delimiter until another line lacking it switches
						// it again.
						if (strSplit[1].IndexOf(n) == -1)
						{
							//Then we may have gone from a *nix environment to a mac or visa versa
							if (strSplit[1].IndexOf("/") > -1)
							{
								n = "/";
							}
							else if (strSplit[1].IndexOf("\\") > -1)
							{
								n = "\\";
							}
						}
						strFilename = strSplit[1].Substring(strSplit[1].LastIndexOf(n) + 1);
						// The path is replaced only when a file with that name exists in XSLTPath;
						// otherwise the stored path is kept as it was.
						if (File.Exists(clsHelper.XSLTPath() + strFilename))
						{
							strSplit[1] = clsHelper.XSLTPath() + strFilename;
						}
						
						// Blank lines are dropped. Every other line is written back with its
						// fields joined by tabs and ended with the platform newline.
						strOut += string.Join("\t", strSplit) + Environment.NewLine;
					}
				}
				sr.Close();

				StreamWriter sw = new StreamWriter(clsHelper.ConfigPath() + "function_list.dat", false);
				sw.Write(strOut);
				sw.Close();
			}
			catch (Exception er)
			{
				clsHelper.MessageBox(clsGlobal.global_main_window_object, er.ToString());
			}
		}

		/// <summary>
		/// This method changes the paths within the harvester profile.  This is required because of differing systems
		/// </summary>
		private void FixHarvesterPaths()
		{
			StreamReader sr;
			helpers clsHelper = new helpers();
			try
			{

				string strLine = "";
				string[] strSplit;
				string strOut = "";
				string strFilename = "";
				String n = System.IO.Path.DirectorySeparatorChar.ToString();

				// Same pass as FixXSLTPaths, but on the third tab-separated field of
				// harvester.txt. A non-blank line with fewer than three fields throws, and the
				// file is then left unchanged.
				sr = new StreamReader(clsHelper.ConfigPath() + "harvester.txt");
				while (sr.Peek() > -1)
				{
					strLine = sr.ReadLine();
					if (strLine.Trim().Length > 0)
					{
						strSplit = strLine.Split("\t".ToCharArray());
						if (strSplit[2].IndexOf(n) == -1)
						{
							//Then we may have gone from a *nix environment to a mac or visa versa
							if (strSplit[2].IndexOf("/") > -1)
							{
								n = "/";
							}
							else if (strSplit[2].IndexOf("\\") > -1)
							{
								n = "\\";
							}
						}
						strFilename = strSplit[2].Substring(strSplit[2].LastIndexOf(n) + 1);
						// As with function_list.dat, the path changes only if the file exists in
						// XSLTPath.
						if (File.Exists(clsHelper.XSLTPath() + strFilename))
						{
							strSplit[2] = clsHelper.XSLTPath() + strFilename;
						}					

						strOut += string.Join("\t", strSplit) + Environment.NewLine;
					}
				}
				sr.Close();

				StreamWriter sw = new StreamWriter(clsHelper.ConfigPath() + "harvester.txt", false);
				sw.Write(strOut);
				sw.Close();
			}
			catch (Exception er)
			{
				clsHelper.MessageBox(clsGlobal.global_main_window_object, er.ToString());
			}

		}

		/// <summary>
		/// This method updates the Macro Filename and task macro paths.  
		/// It takes the filename, appends it to the tasks path, and then 
		/// verifies that the file exists there.
		/// </summary>
		private void FixMacrosPaths()
		{
			StreamReader sr;
			helpers clsHelper = new helpers();

			try
			{
				string strLine = "";
				string[] strSplit;
				string strOut = "";
				string strFilename = "";
				string strNewValue = "";
				String n = System.IO.Path.DirectorySeparatorChar.ToString();

				// _macros.txt is processed first. An exception there skips _tasks.txt entirely,
				// and neither file is rewritten.
				sr = new StreamReader(clsHelper.TaskDataPath(false) + "_macros.txt");
				while (sr.Peek() > -1)
				{
					strLine = sr.ReadLine();
					if (strLine.Trim().Length > 0)
					{
						strSplit = strLine.Split("\t".ToCharArray());
						if (strSplit[1].IndexOf(n) == -1)
						{
							//Then we may have gone from a *nix environment to a mac or visa versa
							if (strSplit[1].IndexOf("/") > -1)
							{
								n = "/";
							}
							else if (strSplit[1].IndexOf("\\") > -1)
							{
								n = "\\";
							}
						}
						strFilename = strSplit[1].Substring(strSplit[1].LastIndexOf(n) + 1);
						// The second field is always pointed into TaskDataPath, with no check that
						// the file is there.
						strSplit[1] = clsHelper.TaskDataPath(false) + strFilename;
						strNewValue = string.Join("\t", strSplit);
						strOut += strNewValue + Environment.NewLine;
					}
				}
				sr.Close();

				StreamWriter sw = new StreamWriter(clsHelper.TaskDataPath(false) + "_macros.txt", false);
				sw.Write(strOut);
				sw.Close();

				//Replace the file path for macro filenames in the GUI
				strOut = "";
				sr = new StreamReader(clsHelper.TaskDataPath(false) + "_tasks.txt");
				while (sr.Peek() > -1)
				{
					strLine = sr.ReadLine();
					if (strLine.Trim().Length > 0)
					{
						strSplit = strLine.Split("\t".ToCharArray());
						if (strSplit[1].IndexOf(n) == -1)
						{
							//Then we may have gone from a *nix environment to a mac or visa versa
							if (strSplit[1].IndexOf("/") > -1)
							{
								n = "/";
							}
							else if (strSplit[1].IndexOf("\\") > -1)
							{
								n = "\\";
							}
						}
						strFilename = strSplit[1].Substring(strSplit[1].LastIndexOf(n) + 1);
						strSplit[1] = clsHelper.TaskDataPath(false) + strFilename;
						strNewValue = string.Join("\t", strSplit);
						strOut += strNewValue + Environment.NewLine;
					}
				}
				sr.Close();

				sw = new StreamWriter(clsHelper.TaskDataPath(false) + "_tasks.txt", false);
				sw.Write(strOut);
				sw.Close();
			}
			catch (Exception er)
			{
				clsHelper.MessageBox(clsGlobal.global_main_window_object, er.ToString());
			}

		}

		/// <summary>
		/// The extension test is case-sensitive and checks only the end of the name. "x.mrc" opens
		/// the MARC tools window with the file set, and "x.mrk" or "x.mrk8" opens the editor with
		/// the file loaded.
		/// </summary>
		public override bool OpenFile(NSApplication sender, string filename)
        {
            //If it is a mrk file... then open that
            if (filename.EndsWith("mrc"))
            {
                MarcToolsController tools = new MarcToolsController();
                tools.Window.Center();
                // The window is loaded before the document is set and shown only afterwards.
                tools.LoadWindow();
                tools.SetDocument(filename);
                tools.ShowWindow(clsGlobal.global_main_window_object);
                return true;

            }
            else if ((filename.EndsWith("mrk")) || (filename.EndsWith("mrk8")))
            {
                frmMarcEditorController me = new frmMarcEditorController();
                me.LoadWindow();
                me.LoadFile(filename, true, true, false);
                me.Window.Center();
                me.ShowWindow(clsGlobal.global_main_window_object);
                return true;
            }
            return true;
        }

		#region "Actions"


		void MnuSharedStartPreferences_Activated(object sender, EventArgs e)
		{
            frmPreferencesController prefs = new frmPreferencesController();
            prefs.Window.Center();
            prefs.ShowWindow(mainWindowController);
		}
		
		void MnuSharedAboutMarcEdit_Activated(object sender, EventArgs e)
		{
			frmAboutController aboutwin = new frmAboutController();
            aboutwin.Window.Center();
            aboutwin.ShowWindow(mainWindowController);
		}

		/// <summary>
		/// Shows the main window again if it was hidden; a visible window is left alone.
		/// </summary>
		void MnuSharedStartMarcEdit_Activated(object sender, EventArgs e)
		{
            if (MarcEdit_Global.IsVisible == false)
            {
                MarcEdit_Global.IsVisible = true;
            }
        }

		#endregion

		/// <summary>
		/// Called when the app is reactivated, for example from the Dock. Returns true only after
		/// making the hidden main window visible, and false when it was already visible.
		/// </summary>
		public override bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
		{
            if (MarcEdit_Global.IsVisible == false)
            {
                MarcEdit_Global.IsVisible = true;
                return true;
            }
            return false;
		}

		/// <summary>
		/// Cocoa fills each outlet from the interface by property name. Every one is given its
		/// handler in DidFinishLaunching.
		/// </summary>
		[Outlet]
		NSMenuItem mnuHelpApplicationDataTaskData { get; set; }

		[Outlet]
		NSMenuItem mnuHelpApplicationDataTempData { get; set; }

		[Outlet]
		NSMenuItem mnuHelpRestoreConfigFromBackup { get; set; }

		[Outlet]
		NSMenuItem mnuHelpSystemInfo { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAboutMarcEdit { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAboutPrivolin { get; set; }

		[Outlet]
		NSMenuItem mnuSharedAddNewEndpoints { get; set; }

		[Outlet]
		NSMenuItem mnuSharedClearTemp { get; set; }

		[Outlet]
		NSMenuItem mnuSharedEditLinkedDataRules { get; set; }

		[Outlet]
		NSMenuItem mnuSharedExportIntegration { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpApplicationData { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpMarcEditHelp { get; set; }

		[Outlet]
		NSMenuItem mnuSharedHelpReportError { get; set; }

		[Outlet]
		NSMenuItem mnuSharedImportIntegrated { get; set; }

		[Outlet]
		NSMenuItem mnuSharedLinkedDataService { get; set; }

		[Outlet]
		NSMenuItem mnuSharedMainImportSettings { get; set; }

		[Outlet]
		NSMenuItem mnuSharedPluginManager { get; set; }

		[Outlet]
		NSMenuItem mnuSharedStartMarcEdit { get; set; }

		[Outlet]
		NSMenuItem mnuSharedStartPreferences { get; set; }

		[Outlet]
		NSMenuItem mnuSharedUpdateLinkedDataRulesFile { get; set; }

		[Outlet]
		NSMenuItem mnuSharedXSLTData { get; set; }

		[Outlet]
		NSMenuItem mnuShareMainExport { get; set; }

		[Outlet]
		NSMenuItem mnuShareResetConfigData { get; set; }

		/// <summary>
		/// Disposes each menu outlet and clears the reference. The null checks let this run even
		/// when an outlet was never connected or was already released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (mnuHelpApplicationDataTaskData != null)
			{
				mnuHelpApplicationDataTaskData.Dispose();
				mnuHelpApplicationDataTaskData = null;
			}

			if (mnuHelpApplicationDataTempData != null)
			{
				mnuHelpApplicationDataTempData.Dispose();
				mnuHelpApplicationDataTempData = null;
			}

			if (mnuHelpRestoreConfigFromBackup != null)
			{
				mnuHelpRestoreConfigFromBackup.Dispose();
				mnuHelpRestoreConfigFromBackup = null;
			}

			if (mnuHelpSystemInfo != null)
			{
				mnuHelpSystemInfo.Dispose();
				mnuHelpSystemInfo = null;
			}

			if (mnuSharedAboutMarcEdit != null)
			{
				mnuSharedAboutMarcEdit.Dispose();
				mnuSharedAboutMarcEdit = null;
			}

			if (mnuSharedAboutPrivolin != null)
			{
				mnuSharedAboutPrivolin.Dispose();
				mnuSharedAboutPrivolin = null;
			}

			if (mnuSharedAddNewEndpoints != null)
			{
				mnuSharedAddNewEndpoints.Dispose();
				mnuSharedAddNewEndpoints = null;
			}

			if (mnuSharedClearTemp != null)
			{
				mnuSharedClearTemp.Dispose();
				mnuSharedClearTemp = null;
			}

			if (mnuSharedEditLinkedDataRules != null)
			{
				mnuSharedEditLinkedDataRules.Dispose();
				mnuSharedEditLinkedDataRules = null;
			}

			if (mnuSharedExportIntegration != null)
			{
				mnuSharedExportIntegration.Dispose();
				mnuSharedExportIntegration = null;
			}

			if (mnuSharedHelpApplicationData != null)
			{
				mnuSharedHelpApplicationData.Dispose();
				mnuSharedHelpApplicationData = null;
			}

			if (mnuSharedHelpMarcEditHelp != null)
			{
				mnuSharedHelpMarcEditHelp.Dispose();
				mnuSharedHelpMarcEditHelp = null;
			}

			if (mnuSharedHelpReportError != null)
			{
				mnuSharedHelpReportError.Dispose();
				mnuSharedHelpReportError = null;
			}

			if (mnuSharedImportIntegrated != null)
			{
				mnuSharedImportIntegrated.Dispose();
				mnuSharedImportIntegrated = null;
			}

			if (mnuSharedLinkedDataService != null)
			{
				mnuSharedLinkedDataService.Dispose();
				mnuSharedLinkedDataService = null;
			}

			if (mnuSharedMainImportSettings != null)
			{
				mnuSharedMainImportSettings.Dispose();
				mnuSharedMainImportSettings = null;
			}

			if (mnuSharedPluginManager != null)
			{
				mnuSharedPluginManager.Dispose();
				mnuSharedPluginManager = null;
			}

			if (mnuSharedStartMarcEdit != null)
			{
				mnuSharedStartMarcEdit.Dispose();
				mnuSharedStartMarcEdit = null;
			}

			if (mnuSharedStartPreferences != null)
			{
				mnuSharedStartPreferences.Dispose();
				mnuSharedStartPreferences = null;
			}

			if (mnuSharedUpdateLinkedDataRulesFile != null)
			{
				mnuSharedUpdateLinkedDataRulesFile.Dispose();
				mnuSharedUpdateLinkedDataRulesFile = null;
			}

			if (mnuSharedXSLTData != null)
			{
				mnuSharedXSLTData.Dispose();
				mnuSharedXSLTData = null;
			}

			if (mnuShareMainExport != null)
			{
				mnuShareMainExport.Dispose();
				mnuShareMainExport = null;
			}

			if (mnuShareResetConfigData != null)
			{
				mnuShareResetConfigData.Dispose();
				mnuShareResetConfigData = null;
			}
		}
	}
}
