/*
 * Presents a window of checkboxes and packs the chosen settings folders into one zip archive. On
 * export, the target comes from pSaveFile or a save dialog. Each checked category is then copied
 * into a freshly emptied temp staging folder, which is zipped to a temp file with FastZip and
 * moved over the target. MigrateData rewrites the source paths from marcedit3 to marcedit and
 * suppresses the success message. isModal decides whether closing also ends the application's
 * modal session.
 */
using System;
using System.IO;
using AppKit;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;

namespace Mac_MarcEdit
{
	[Register("frmExportSettingsController")]
	public class frmExportSettingsController : NSWindowController
	{
        /// <summary>
        /// When non-empty, this is the export target and the save dialog is skipped.
        /// </summary>
        internal string pSaveFile;
        internal bool pMigrate = false;
        /// <summary>
        /// Set when the window runs modally; both close paths then call StopModal before Close so
        /// the modal loop ends with the window.
        /// </summary>
        internal bool isModal = false;

        public bool MigrateData{
            get{
                return pMigrate;
            }
            set{
                pMigrate = value;
            }
        }

        public frmExportSettingsController(IntPtr handle) : base(handle)
		{
		}

	    [Export("initWithCoder:")]
		public frmExportSettingsController(NSCoder coder) : base(coder)
		{
		}

		public frmExportSettingsController() : base("frmExportSettings")
		{
		}

		public override void AwakeFromNib()
		{
            //Used so we can resize the labels...
            helpers helper = new helpers();

			base.AwakeFromNib();
			Window.BackgroundColor = NSColor.White;

			//Events
			this.cmdClose.Activated += CmdClose_Activated;
			// Only Close and Export buttons are wired; the checkboxes are read when Export runs,
			// not tracked as they change.
			this.cmdExport.Activated += CmdExport_Activated;

			//Resize
            helper.SizeLabels(this.Window, null);
		}


		void CmdClose_Activated(object sender, EventArgs e)
		{
            // StopModal must precede Close in a modal session, otherwise the application's modal
            // run loop would keep running after the window is gone.
            if (isModal)
            {
                NSApplication.SharedApplication.StopModal();
                this.Close();
            }
            else
            {
                this.Close();
            }
		}

		void CmdExport_Activated(object sender, EventArgs e)
		{
            helpers helper = new helpers();
            var sFile = "";
            if (string.IsNullOrEmpty(pSaveFile))
            {
                sFile = helper.SaveDialog(this.Window, "Select Save File", "", new string[] { "export", "zip" });
            }
            else{
                //Save file passed
                sFile = pSaveFile;
            }

            // An empty or whitespace-only path ends the export without writing anything or showing
            // a message.
            if (sFile.Trim().Length == 0)
            {
                //Error
                return;
            }

            FastZip fz = new FastZip();

            String tempDir = Path.GetTempPath();
            // Guarantees a trailing separator so the staging folder name appended below forms a
            // subfolder rather than a sibling file name.
            if (!tempDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                tempDir += Path.DirectorySeparatorChar.ToString();
            }

            try
            {
                String configPath = helper.ConfigPath();
                String xsltPath = helper.XSLTPath();
                String macroPath = helper.TaskDataPath(false);
                String templatePath = helper.UserDataPath() + "Template" + Path.DirectorySeparatorChar;

                // Every occurrence of marcedit3 in the four source paths becomes marcedit, so the
                // export reads those folders instead.
                if (MigrateData == true)
                {
                    configPath = configPath.Replace("marcedit3", "marcedit");
                    xsltPath = xsltPath.Replace("marcedit3", "marcedit");
                    macroPath = macroPath.Replace("marcedit3", "marcedit");
                    templatePath = templatePath.Replace("marcedit3", "marcedit");
                }


                tempDir += "meconfig_export_temp" + Path.DirectorySeparatorChar;

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                else
                {
                    // An existing staging folder is deleted recursively and recreated so files
                    // from an earlier export cannot end up in this archive.
                    Directory.Delete(tempDir, true);
                    Directory.CreateDirectory(tempDir);
                }

                // Each checked box adds one named subfolder to the staging area; with none
                // checked, the archive is built from an empty folder.
                if (ckConfig.State == NSCellStateValue.On)
                    helper.CopyAllFolders(new DirectoryInfo(configPath), new DirectoryInfo(tempDir + "configs"), null, false);

                if (ckXSLT.State == NSCellStateValue.On)
                    helper.CopyAllFolders(new DirectoryInfo(xsltPath), new DirectoryInfo(tempDir + "xslt"), null, false);

                if (ckTasks.State == NSCellStateValue.On)
                    helper.CopyAllFolders(new DirectoryInfo(macroPath), new DirectoryInfo(tempDir + "macros"), null, false);

                if (ckTemplates.State == NSCellStateValue.On)
                    helper.CopyFolder(templatePath, tempDir + "Template", true);

                var tempFileForSave = helper.GenerateTempFile();

                // Recursion is on so the category subfolders and their contents are included.
                fz.CreateZip(tempFileForSave, tempDir, true, "");

                // This inner handler reports failures in replacing the target file, while the
                // outer one covers path lookup, staging and zipping.
                try
                {
                    //Copy file over
                    if (File.Exists(sFile))
                        File.Delete(sFile);

                    File.Move(tempFileForSave, sFile);

                    // The confirmation is shown only for a normal export, not during migration.
                    if (MigrateData == false)
                        helper.MessageBox(this, "Files have been generated", "", false, false);

                    if (isModal)
                    {
                        NSApplication.SharedApplication.StopModal();
                        Close();
                    }
                    else
                    {
                        Close();
                    }
                }
                catch (Exception ex)
                {
                    helper.MessageBox(this, ex.ToString(), "", false, false);
                }

            }
            catch (Exception ex)
            {
                helper.MessageBox(this, ex.ToString(), "", false, false);
            }
		}

        /// <summary>
        /// Exposes the controller's window as the typed frmExportSettings instead of a plain
        /// NSWindow.
        /// </summary>
        public new frmExportSettings Window
		{
			get
			{
				return (frmExportSettings)base.Window;
			}
		}

		[Outlet]
		NSButton ckConfig { get; set; }

		[Outlet]
		NSButton ckTasks { get; set; }

		[Outlet]
		NSButton ckTemplates { get; set; }

		[Outlet]
		NSButton ckXSLT { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdExport { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and clears the reference, so a later access sees
		/// null rather than a disposed object.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (cmdClose != null)
			{
				cmdClose.Dispose();
				cmdClose = null;
			}

			if (ckConfig != null)
			{
				ckConfig.Dispose();
				ckConfig = null;
			}

			if (ckXSLT != null)
			{
				ckXSLT.Dispose();
				ckXSLT = null;
			}

			if (ckTasks != null)
			{
				ckTasks.Dispose();
				ckTasks = null;
			}

			if (ckTemplates != null)
			{
				ckTemplates.Dispose();
				ckTemplates = null;
			}

			if (cmdExport != null)
			{
				cmdExport.Dispose();
				cmdExport = null;
			}
		}
	}
}
