/*
 * Gathers the utilities that the editor's windows rely on. These cover the per-user folder layout,
 * temp files and backups, AppKit dialogs, engine objects built from settings, plug-in loading, and
 * batch record exchange with the WorldCat metadata service. Most path methods build on
 * UserDataPath and ConfigPath, and many methods read or write config.xml through cxmlini, so
 * dialogs remember their last folder and engines pick up user options. Temp files from
 * GenerateTempFile are registered in the static TmpColl, and loaded plug-ins are recorded in the
 * static domains table, so both are shared by every helpers instance. The batch upload methods
 * stream a MARC file, cut it at record terminators, convert each record to MARCXML with an engine
 * from CreateMARCEngine, and choose add, update or delete by whether the record has an 001 field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using System.Text;
using System.IO;
using System.Reflection;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;
using System.CodeDom.Compiler;
using System.Data;
using ObjCRuntime;
using System.Security.Cryptography;
using System.Net;
using meedit60;
using mengine60;
using CoreGraphics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using oclc_api;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Holds no per-instance state except numberPattern; everything else is static or rebuilt on
    /// each call, so callers create throwaway instances freely, as ExportShareSettings does.
    /// </summary>
    public class helpers
    {
        #region Encryption
        /// <summary>
        /// Password passed to Decrypt when LoadCurrentOCLCProfile reads stored API keys; keys saved
        /// under one value cannot be decrypted with another.
        /// </summary>
        internal const string PASSWORD_CIPHER = "PASSWORD_CIPHER_PLACEHOLDER";
        /// <summary>
        /// Install folders probed by Check4Z3950; finding any one of them counts the YAZ library as
        /// installed.
        /// </summary>
        public const string YAZ_CELLAR = "/usr/local/Cellar/yaz";
        public const string YAZ_CELLAR_M1 = "/usr/local/Cellar/yaz";
        public const string YAZ_CELLAR_UNIVERSAL_TAP = "/usr/local/Cellar/yaz_universal";
        /// <summary>
        /// Format pattern that NextAvailableFilename inserts before the extension; {0} is filled
        /// with a counter, so export.mrc becomes export (1).mrc.
        /// </summary>
        private string numberPattern = " ({0})";

        /// <summary>
        /// Rijndael.Create uses a 16-byte block with CBC mode and PKCS7 padding by default; Key
        /// must be 16, 24 or 32 bytes and IV 16 bytes, or the setters throw.
        /// </summary>
        public byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream oMemStream = new MemoryStream();
            Rijndael RijndaelStream = Rijndael.Create();

            RijndaelStream.Key = Key;
            RijndaelStream.IV = IV;
            Stream oStream = new CryptoStream(oMemStream, RijndaelStream.CreateEncryptor(), CryptoStreamMode.Write);

            oStream.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream flushes the final padded block into oMemStream; reading the
            // array before Close would lose that block.
            oStream.Close();
            return oMemStream.ToArray();


        }

        /// <summary>
        /// String form: UTF-16 text in, Base64 out. Blank or whitespace-only input returns an empty
        /// string without encrypting, and Decrypt(string, string) mirrors that, so unset settings
        /// round-trip as empty.
        /// </summary>
        public string Encrypt(string clearText, string Password)
        {
            if (clearText.Trim().Length == 0)
                return "";

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            // Key and IV come from the password plus a fixed ASCII salt. The 32-byte key must be
            // drawn before the 16-byte IV because PasswordDeriveBytes continues one output stream,
            // and every Decrypt overload draws them in the same order.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));

            return Convert.ToBase64String(Encrypt(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16)));
        }


        /// <summary>
        /// Byte-array form of the password overload; there is no empty-input shortcut, so an empty
        /// array still encrypts to one 16-byte padded block.
        /// </summary>
        public byte[] Encrypt(byte[] clearData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        /// <summary>
        /// Inverse of the key/IV Encrypt. A wrong key or IV, or truncated data, makes the padding
        /// check fail when the stream is closed, which throws a CryptographicException.
        /// </summary>
        public byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream oMemStream = new MemoryStream();
            Rijndael RijndaelStream = Rijndael.Create();
            
            RijndaelStream.Key = Key;
            RijndaelStream.IV = IV;
            
            Stream oStream = new CryptoStream(oMemStream, RijndaelStream.CreateDecryptor(), CryptoStreamMode.Write);
            
            oStream.Write(cipherData, 0, cipherData.Length);
            
            oStream.Close();
            
            return oMemStream.ToArray();
        }

        /// <summary>
        /// Expects Base64 text produced by Encrypt(string, string); input that is not Base64 throws
        /// FormatException, and the decrypted bytes are read back as UTF-16.
        /// </summary>
        public string Decrypt(string cipherText, string Password)
        {
            if (cipherText.Trim().Length == 0)
                return "";

            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            
            byte[] deciphered = Decrypt(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));

            return Encoding.Unicode.GetString(deciphered);


        }

        /// <summary>
        /// Byte-array counterpart of Encrypt(byte[], string); the same password yields the same key
        /// and IV, so the two overloads round-trip.
        /// </summary>
        public byte[] Decrypt(byte[] cipherData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, Encoding.ASCII.GetBytes("SALT_PLACEHOLDER"));
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }

        #endregion

        /// <summary>
        /// Sends args as an application/x-www-form-urlencoded POST and returns the whole response
        /// body as text. Values are escaped with Uri.EscapeDataString but keys are not, so keys
        /// must already be URL-safe. HTTP error statuses surface as WebException to the caller.
        /// </summary>
        public string PostURL(string url, Dictionary<string, string> args)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            string[] keys = args.Keys.ToArray();

            string data = "";
            // Each pair is prefixed with '&' and the first '&' is cut afterwards; e.g. {q: "a b",
            // n: "1"} gives "q=a%20b&n=1". With no args the body stays empty.
            foreach (string s in keys)
            {
                data += "&" + s + "=" + Uri.EscapeDataString(args[s]);
            }
            if (data.Length > 1)
                data = data.Substring(1);

            var encodedData = Encoding.UTF8.GetBytes(data);

            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = encodedData.Length;
            using (var stream = req.GetRequestStream())
            {
                stream.Write(encodedData, 0, encodedData.Length);
            }
            var response = (HttpWebResponse)req.GetResponse();
            return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        /// <summary>
        /// Fetches a URL as text through clsHttpConnect, blocking on the async result. A failure
        /// becomes the string "Error Reading &lt;url&gt;" rather than an exception;
        /// PingLinkedDataServers tests for that prefix, and other callers receive it as if it were
        /// content.
        /// </summary>
        public string GetURL(string url)
        {
            try
            {
                clsHttpConnect pDownloader = new clsHttpConnect();
                return pDownloader.GetUrlString(url, "MarcEdit 3.5 Client").Result;
       
             }
            catch
            {
                return "Error Reading " + url;
            }
        }

        /// <summary>
        /// Keeps only the part of xurl after its last '/', so both a bare LCCN and a full permalink
        /// work. It requests that record as MARCXML from the LCCN service and converts it to
        /// mnemonic MARC text. A conversion exception yields an empty string.
        /// </summary>
        public string DownloadLCCN(string xurl)
        {
            string urlreq = "https://lccn.loc.gov/" + xurl.Substring(xurl.LastIndexOf("/") + 1) + "/marcxml";
            string response = GetURL(urlreq);
            mengine60.mengine60 eng = CreateMARCEngine();
            int iError = 0;
            string xsltPath = "";

            // A stylesheet set in clsGlobal.MARCXMLPath wins when it exists; otherwise the
            // MARC21slim2Mnemonic.xsl under XSLTPath is used.
            xsltPath = clsGlobal.MARCXMLPath;
            if (xsltPath.Trim() == "" || !File.Exists(xsltPath))
                xsltPath = XSLTPath() + "MARC21slim2Mnemonic.xsl";

            try
            {
                return eng.ReadMARCXMLStreamtoMARC(response, xsltPath, false, out iError, 2);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// System temp folder with a trailing separator guaranteed, so callers can append file
        /// names directly.
        /// </summary>
        public string GetTempPath()
        {
            string sFolder = Path.GetTempPath();
            if (!sFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sFolder += Path.DirectorySeparatorChar.ToString();
            return sFolder;
        }

        #region Directories
        /// <summary>
        /// Returns the full path to a temp file.
        /// </summary>
        /// <returns></returns>
        public string GenerateTempFile()
        {
            // GetTempPath already ends in a separator, so the two paths normally match and the
            // name is built in the system temp folder by the final branch.
            string main_tempPath = GetTempPath();
            string system_tempPath = Path.GetTempPath();
            string output = string.Empty;

            if (!main_tempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                main_tempPath += Path.DirectorySeparatorChar.ToString();

            if (!system_tempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                system_tempPath += Path.DirectorySeparatorChar.ToString();

            if (main_tempPath != system_tempPath)
            {
                if (!Directory.Exists(main_tempPath))
                {
                    // A name joins a random file name, the marker "marc" and a 32-digit GUID,
                    // which makes a collision with an existing file practically impossible.
                    output = system_tempPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".tmp";
                    main_tempPath = "";
                }
                else
                {
                    output = main_tempPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".tmp";
                }
            }
            else
            {
                output = system_tempPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".tmp";
            }

            // The file is created empty at once, so the name is reserved and callers can open it
            // for writing or appending.
            if (!File.Exists(output))
                File.Create(output).Close();

            try
            {
                // The file is registered with keepFile false, so TmpColl deletes it when the
                // collection is cleaned up. AddFile throws if the name is already registered,
                // which sends control to the retry below.
                TmpColl.AddFile(output, false);
            }
            catch
            {
                try
                {
                    File.Create(output).Close();
                }
                catch
                {
                    // Last resort: a fresh name is generated and registered; an exception here
                    // propagates to the caller.
                    output = main_tempPath + Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".tmp";
                    if (!File.Exists(output))
                        File.Create(output).Close();
                    TmpColl.AddFile(output, false);
                }
            }

            return output;
        }


        /// <summary>
        /// Returns the path to the config.xml file
        /// </summary>
        /// <returns></returns>
        public string XMLPath()
        {
            // config.xml is the settings store that nearly every method here reads or writes
            // through cxmlini.
            return ConfigPath() + "config.xml";
        }

        public string TaskListPath()
        {
            // Task lists live in a lists subfolder of whatever folder TaskDataPath resolves, so
            // they follow a network task folder too.
            return TaskDataPath(false) + "lists" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns the path to the macro directory
        /// </summary>
        /// <returns></returns>
        public string TaskDataPath(bool bforce_local = false)
        {
            string spath = "";

            if (bforce_local)
                return UserDataPath() + "macros" + Path.DirectorySeparatorChar;

            // The default is the local macros folder, so an unset setting resolves to the same
            // place as bforce_local.
            cxmlini.GetSettings(XMLPath(), "network", "task_folder", UserDataPath() + "macros" + Path.DirectorySeparatorChar, ref spath);

            // Only values containing '$' go through environment expansion; an expansion error
            // shows an alert and the raw value is kept.
            if (spath.IndexOf("$") > -1)
            {
                try
                {
                    spath = Environment.ExpandEnvironmentVariables(spath);
                }
                catch
                {
                    MessageBox(clsGlobal.global_main_window_object, "Task Data Path appears to include an invalid environmental variable.");
                }
            }

            //networks are a problem... if path is not to a local drive or network, anything at the root is on a network drive
            //check and see if user_data/macros/.network exists. If so, return it.  Otherwise, return the default config.
            if (IsNetworkDrive(spath))
            {
                // Local mirror of the network macros, kept inside the user's own macros folder.
                string local_macro_path = UserDataPath() + @"macros" + Path.DirectorySeparatorChar + ".network" + Path.DirectorySeparatorChar;

                // IsReady bounds the check with a timeout, so an unreachable mount does not freeze
                // the caller; after a timeout the cache path is returned even if it does not exist
                // yet.
                if (!IsReady(spath))
                    return local_macro_path;
                else
                {
                    if (Directory.Exists(spath))
                        return spath;
                    else
                    {
                        if (Directory.Exists(local_macro_path))
                            return local_macro_path;
                        else
                            return TaskDataPath(true);
                    }
                }
            }
            else
            {
                if (Directory.Exists(spath))
                    return spath;
                else
                    return TaskDataPath(true);
            }
        }


        /// <summary>
        /// Reads network_folder_timeout, in milliseconds with a default of 300, and checks the
        /// directory within that time. A non-numeric setting reverts to 300; a path that cannot
        /// form a Uri, or any other error, counts as not ready.
        /// </summary>
        internal bool IsReady(string sPath)
        {
            try
            {
                string sint = "";
                cxmlini.GetSettings(XMLPath(), "settings", "network_folder_timeout", "300", ref sint);
                if (!IsNumeric(sint, ""))
                    sint = "300";
                return VerifyDirectoryExists(new Uri(sPath), Convert.ToInt32(sint));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Classifies a path by the drive at its root; any failure, such as a relative path with no
        /// root, counts as not a network drive.
        /// </summary>
        internal bool IsNetworkDrive(string sPath)
        {
            try
            {
                var drive = new DriveInfo(Path.GetPathRoot(sPath));
                if (drive.DriveType == DriveType.Network)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same timeout pattern as VerifyDirectoryExists, applied to a file.
        /// </summary>
        private bool VerifyFileExists(Uri uri, int timeout)
        {
            var task = new Task<bool>(() =>
            {
                return new FileInfo(uri.LocalPath).Exists;
            });

            task.Start();

            bool bResult = false;

            if (!task.Wait(timeout))
            {
                bResult = false;
            }
            else
            {
                bResult = task.Result;
            }
            return bResult;
        }

        /// <summary>
        /// Runs the existence check on a pool task and waits at most timeout milliseconds. On
        /// timeout it returns false while the task keeps running in the background, so a hung mount
        /// ties up a thread but not the caller.
        /// </summary>
        private bool VerifyDirectoryExists(Uri uri, int timeout)
        {
            var task = new Task<bool>(() =>
            {
                return new DirectoryInfo(uri.LocalPath).Exists;
            });

            task.Start();

            bool bResult = false;

            if (!task.Wait(timeout))
            {
                bResult = false;
            }
            else
            {
                bResult = task.Result;
            }

            return bResult;
        }

        /// <summary>
        /// Mirrors the configured task folder into the local .network cache, so TaskDataPath has a
        /// copy when the share is offline. All errors are swallowed.
        /// </summary>
        internal void UpdateNetworkTasks()
        {
            try
            {
                if (Directory.Exists(TaskDataPath(false)))
                {
                    // No stoplist and bOverwrite false: only files missing from the cache are
                    // copied, and newer network versions of files already cached do not replace
                    // them.
                    CopyAllFolders(new DirectoryInfo(TaskDataPath(false)), new DirectoryInfo(TaskDataPath(true) + ".network" + Path.DirectorySeparatorChar));
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Returns the XSLT data path
        /// </summary>
        /// <returns></returns>
        public string XSLTPath()
        {
            // Stylesheets sit under the user data folder; DownloadLCCN and ProcessBibFrameRecord
            // append file names to this path.
            return this.UserDataPath() + @"xslt" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns the temp path from installing MarcEdit
        /// </summary>
        /// <returns></returns>
        public string TempInstallPath()
        {
            //string with the main temp path
            string tempPath = Path.GetTempPath();
            if (!tempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                tempPath += Path.DirectorySeparatorChar.ToString();
            return tempPath;
        }

        /// <summary>
        /// Returns the user's directory.  Used during the install process
        /// </summary>
        /// <returns></returns>
        public string InstallPath()
        {
            //Return user profile path
            string sFolder = string.Empty;
            sFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!sFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sFolder += Path.DirectorySeparatorChar.ToString();
            // Returned with a trailing separator so callers can append names directly.
            return sFolder;
        }

        /// <summary>
        /// Returns the path to the Integration configuration file
        /// </summary>
        /// <returns></returns>
        public string IntegrationConfigPath()
        {
            return ConfigPath() + "integrations.xml";
        }

        /// <summary>
        /// Returns the root data path of where MarcEdit.Mac stores all settings.
        /// </summary>
        /// <returns></returns>
        public string UserDataPath()
        {
            //Return user profile path
            string sFolder = string.Empty;
            // All per-user data lives under a marcedit35 folder in the home directory; ConfigPath,
            // XSLTPath, PluginPath and the others build on this.
            sFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!sFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sFolder += Path.DirectorySeparatorChar.ToString();

            sFolder += "marcedit35" + Path.DirectorySeparatorChar;
            return sFolder;
        }

        /// <summary>
        /// Return the old user directory name.  MarcEdit3
        /// </summary>
        /// <returns></returns>
        public string OldUserDataPath()
        {
            // Same layout as UserDataPath but under the marcedit3 folder name.
            string sFolder = string.Empty;
            sFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!sFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sFolder += Path.DirectorySeparatorChar.ToString();

            sFolder += "marcedit3" + Path.DirectorySeparatorChar;
            return sFolder;
        }

        /// <summary>
        /// Creates tmpPath if needed, ignoring failures, and returns a random .log path in it.
        /// Unlike GenerateTempFile, this does not create the file or register it for cleanup.
        /// </summary>
        public string GenerateLogFile(string tmpPath)
        {
            if (!Directory.Exists(tmpPath))
            {
                try
                {
                    Directory.CreateDirectory(tmpPath);
                }
                catch
                {
                }
            }
            return System.IO.Path.Combine(tmpPath, System.IO.Path.GetRandomFileName() + "marc" + Guid.NewGuid().ToString("N") + ".log");
        }

        /// <summary>
        /// Return the path to the Log Data directory
        /// </summary>
        /// <returns></returns>
        public string LogDataPath()
        {
            // The folder is created on demand; if creation fails the path is still returned, and
            // the caller's first write is what fails.
            string lpath = ConfigPath() + "logs" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(lpath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(lpath);
                }
                catch
                {
                }
            }

            return lpath;
        }

        public string AutoSavePath()
        {
            return ConfigPath() + "autosave" + Path.DirectorySeparatorChar;
        }

        public string ShadowPath()
        {
            return ConfigPath() + "master" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// When the configs copy of mebatch_db.xml is empty, it is restored from the copy under
        /// ShadowPath. FileInfo.Length throws FileNotFoundException if the file is absent, so the
        /// file must already exist.
        /// </summary>
        public string MEBatchPath()
        {

            FileInfo md = new FileInfo(ConfigPath() + "mebatch_db.xml");
            if (md.Length == 0)
            {
                try
                {
                    File.Copy(ShadowPath() + "mebatch_db.xml", ConfigPath() + "mebatch_db.xml", true);
                }
                catch
                {
                }
            }
            return ConfigPath() + "mebatch_db.xml";
        }

        /// <summary>
        /// Returns the path of the MarcEdit.Mac configuration files.
        /// </summary>
        /// <returns></returns>
        public string ConfigPath()
        {
            return UserDataPath() + "configs" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Writes one tab-separated line: record number, message, original, change. A blank
        /// original leaves that column empty so the line keeps four columns. A null writer does
        /// nothing, and write errors are ignored.
        /// </summary>
        public void LogString(StreamWriter loghandler, string rec_num, string original, string change, string sMessage)
        {
            if (loghandler != null)
            {
                try
                {
                    if (original.Trim().Length > 0)
                        loghandler.WriteLine(rec_num + "\t" + sMessage + "\t" + original + "\t" + change);
                    else
                        loghandler.WriteLine(rec_num + "\t" + sMessage + "\t\t" + change);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the path where MarcEdit stores its backup dates
        /// </summary>
        /// <returns></returns>
        public string BackUpDataPath()
        {
            // Creates setting_backup on first use; unlike RecoveryDataPath, a creation failure
            // here throws to the caller.
            if (!Directory.Exists(UserDataPath() + "setting_backup"))
                Directory.CreateDirectory(UserDataPath() + "setting_backup");
            return UserDataPath() + "setting_backup" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Returns the path to where MarcEdit.Net stores its recovery files.
        /// </summary>
        /// <returns></returns>
        public string RecoveryDataPath()
        {
            string rpath = UserDataPath() + "recoveryfiles" + Path.DirectorySeparatorChar;
            if (!Directory.Exists(rpath))
            {
                try
                {
                    Directory.CreateDirectory(rpath);
                }
                catch
                {
                }
            }
            return rpath;
        }


        /// <summary>
        /// Keeps the backup folder bounded, then writes today's zip of configs, XSLT, macros and
        /// templates. Only the single oldest file is deleted, and only when more than ten files
        /// exist; e.g. 12 files leave 11 before the new zip is added. The name carries only the
        /// date, so a second run on the same day replaces that day's zip.
        /// </summary>
        internal void CreateAutoBackup()
        {
            DateTime? dFirst = null;
            DateTime? dSecond = null;
            string sFile = "";
            string[] oldFiles = null;

            //go ahead and clean up the old backupfiles...we're only going to try and store 10 days worth of data in the backups folder
            if (Directory.Exists(BackUpDataPath()))
            {
                oldFiles = Directory.GetFiles(BackUpDataPath());

                if (oldFiles.Length > 0)
                {

                    // Linear scan for the smallest LastWriteTime; on a tie the first file found is
                    // kept as the candidate.
                    foreach (string s in oldFiles)
                    {
                        if (dFirst == null)
                        {
                            dFirst = new FileInfo(s).LastWriteTime;
                            sFile = s;
                        }
                        else
                        {
                            dSecond = new FileInfo(s).LastWriteTime;
                            if (dSecond < dFirst)
                            {
                                dFirst = dSecond;
                                sFile = s;
                            }
                        }
                    }
                }
            }

            if (dFirst != null && oldFiles != null)
            {
                if (oldFiles.Length > 10)
                {

                    //we'll delete this old file...then write the new file
                    try
                    {
                        if (File.Exists(sFile))
                            File.Delete(sFile);
                    }
                    catch
                    {
                    }
                }
            }

            string operationPath = BackUpDataPath() + "dailybackup" + DateTime.Now.ToString("yyyy_MM_dd") + ".zip";
            List<string> items = new List<string>();
            items.Add("config");
            items.Add("xslt");
            items.Add("macros");
            items.Add("templates");
            ExportShareSettings(operationPath, items.ToArray());
        }

        /// <summary>
        /// Stages the chosen folders in a fresh meconfig_export_temp folder under the system temp
        /// path, zips that folder into a GenerateTempFile file, and moves the zip over sourcefile.
        /// Recognised options are config, xslt, macros and templates; others are ignored. Every
        /// error is swallowed, so a failed export reports nothing.
        /// </summary>
        internal void ExportShareSettings(string sourcefile, string[] options)
        {
            helpers oHelpers = new helpers();
            if (sourcefile.Trim().Length == 0)
                return;

	        FastZip oZip = new FastZip();


            /* Step 1:  Collapse configurations into a temp directory */
            string sTempPath = Path.GetTempPath();

            if (!sTempPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sTempPath += Path.DirectorySeparatorChar.ToString();


            try
            {
                //Step 1a:  Configs folders

                var ConfigPath = oHelpers.ConfigPath();
                var XSLTPath = oHelpers.XSLTPath();
                var MacroPath = oHelpers.TaskDataPath();
                var TemplatePath = oHelpers.UserDataPath() + "Template" + System.IO.Path.DirectorySeparatorChar;

                sTempPath = sTempPath + "meconfig_export_temp" + Path.DirectorySeparatorChar;

                // The staging folder is wiped on every call, so files from an earlier export
                // cannot slip into this zip.
                if (!Directory.Exists(sTempPath))
                {
                    Directory.CreateDirectory(sTempPath);
                }
                else
                {
                    /* reset it */
                    Directory.Delete(sTempPath, true);
                    Directory.CreateDirectory(sTempPath);
                }

                foreach (String Option in options)
                {
                    switch (Option)
                    {
                        case "config":
                            oHelpers.CopyFolder(ConfigPath, sTempPath + "configs", true);
                            break;
                        case "xslt":
                            oHelpers.CopyFolder(XSLTPath, sTempPath + "xslt", true);
                            break;
                        case "macros":
                            oHelpers.CopyFolder(MacroPath, sTempPath + "macros", true);
                            break;
                        case "templates":
                            oHelpers.CopyFolder(TemplatePath, sTempPath + "Template", true);
                            break;
                    }
                }

                //then save the file.
                string tmpFile = oHelpers.GenerateTempFile();
                // Recursive zip with an empty file filter. Writing to a temp file first means a
                // half-written archive never replaces sourcefile.
                oZip.CreateZip(tmpFile, sTempPath, true, "");
                try
                {
                    if (File.Exists(sourcefile))
                        File.Delete(sourcefile);

                    File.Move(tmpFile, sourcefile);
                }
                catch (Exception)
                {
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Finds the newest last-write time in the backup folder and returns it as a short date,
        /// together with a flag that is true when that date is today. If there are no files, the
        /// 1970-01-01 sentinel is kept and a fixed message is returned in place of a date.
        /// </summary>
        internal Tuple<string, bool> GetLastBackup()
        {
            //get the backup file(s)
            DateTime dReference = DateTime.Parse("1970-01-01");
            DateTime d_last = dReference;
            DateTime d_curr = DateTime.Now;
            bool bFirstPass = false;

            if (Directory.Exists(BackUpDataPath()))
            {
                var files = Directory.GetFiles(BackUpDataPath());
                if (files.Length > 0)
                {
                    foreach (string s in files)
                    {
                        if (bFirstPass == false)
                        {
                            d_last = new FileInfo(s).LastWriteTime;
                            bFirstPass = true;
                        }
                        else
                        {
                            d_curr = new FileInfo(s).LastWriteTime;
                            if (d_curr > d_last)
                            {
                                d_last = d_curr;
                            }

                        }
                    }
                }
            }

            bool showAlert = false;

            if (d_last == dReference)
                return Tuple.Create("No backups have been created yet", showAlert);

            //need to figure out if the date is today or not
            if (DateTime.Parse(d_last.ToString("yyyy-MM-dd")) == DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd")))
            {
                showAlert = true;
            }

            return Tuple.Create(d_last.ToShortDateString(), showAlert);
        }

        #endregion

        #region Dialogs
        /// <summary>
        /// Message box options, yes/no or ok
        /// </summary>
        /// <param name="sMessage"></param>
        /// <param name="Title"></param>
        /// <param name="breturn"></param>
        /// <param name="bYesNo"></param>
        /// <returns></returns>
        public bool MessageBox(object sender, string sMessage, string Title = "", bool breturn = false, bool bYesNo = false)
        {
            NSAlert objA = new NSAlert() { AlertStyle = NSAlertStyle.Informational, MessageText = sMessage};
            objA.Window.Title = Title;
            if (!bYesNo) {
                objA.AddButton("OK");
                if (breturn)
                    objA.AddButton("Cancel");
            }
            else
            {
                objA.AddButton("Yes");
                if (breturn)
                    objA.AddButton("No");
            }
            // 1000 is AppKit's return code for an alert's first button; a sender that is not an
            // NSWindow is passed on as null.
            return (objA.RunSheetModal(sender as NSWindow) == 1000);
        }

        /// <summary>
        /// Lets the user pick a folder, starting at sPath or else at the folder saved under the
        /// settings "open" key, and saves the parent of the chosen folder back. The result always
        /// ends with a separator, so a cancelled dialog returns only the separator, not an empty
        /// string.
        /// </summary>
        public string OpenFolderDialog(object sender, string sTitle, string sPath)
        {
			if (string.IsNullOrEmpty(sPath))
			{
				cxmlini.GetSettings(this.XMLPath(), "settings", "open", "", ref sPath);
				if (!string.IsNullOrEmpty(sPath))
				{
					if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						sPath += Path.DirectorySeparatorChar.ToString();
				}
			}

            string sOutput = string.Empty;
            
            //First, verify whether the starting directory even exists, otherwise, start from the
            //shared documents folder
            try
            {
                NSUrl pUrl = new NSUrl(sPath);
                NSOpenPanel objOF = new NSOpenPanel();
                objOF.Title = sTitle;
                objOF.CanChooseFiles = false;
                objOF.CanChooseDirectories = true;
                objOF.CanCreateDirectories = true;
                objOF.DirectoryUrl = pUrl;
                if (objOF.RunModal() == 1) {
                    if (objOF.Url != null)
                        sOutput = objOF.Url.Path;
                    if (objOF.Url != null)
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", Path.GetDirectoryName(sOutput));
                }

            }
            catch {
                // If building or running the panel fails, the picker is retried once from the
                // shared documents folder with a generic title.
                NSUrl pUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                NSOpenPanel objOF = new NSOpenPanel();
                objOF.Title = "Open File";
                objOF.CanChooseFiles = false;
                objOF.CanChooseDirectories = true;
                objOF.DirectoryUrl = pUrl;
                objOF.CanCreateDirectories = true;

                if (objOF.RunModal() == 1)
                {
                    if (objOF.Url != null)
                        sOutput = objOF.Url.Path;
                    if (objOF.Url != null)
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", Path.GetDirectoryName(sOutput));
                }
            }

            if (!sOutput.EndsWith(Path.DirectorySeparatorChar.ToString()))
                sOutput += Path.DirectorySeparatorChar.ToString();

            return sOutput;
        }


        /// <summary>
        /// Single-file picker that shares the "open" folder memory with the other dialogs. The
        /// filter applies only when bAllowAll is false, and AllowsOtherFileTypes stays on, so the
        /// filter guides rather than restricts the choice. Cancel returns an empty string.
        /// </summary>
        public string OpenDialog(object sender, string sTitle, string sPath, string[] sfilter, bool bAllowAll = true)
        {
			if (string.IsNullOrEmpty(sPath))
			{
				cxmlini.GetSettings(this.XMLPath(), "settings", "open", "", ref sPath);
				if (!string.IsNullOrEmpty(sPath))
				{
					if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						sPath += Path.DirectorySeparatorChar.ToString();
				}
			}

			/* Because file types can be nil, this loop, and then copy takes the ref parameter
            * and generates a new array and passes that one in.
            */
			string[] myfilter = new string[sfilter.Length];
            sfilter.CopyTo(myfilter, 0);

            //ok...must setup this way to handle user privs
            string sOut = string.Empty;
			try
            {
                NSUrl pUrl = new NSUrl(sPath);
                NSOpenPanel objOp = new NSOpenPanel();
                objOp.Title = sTitle;
                if (bAllowAll == false)
                    objOp.AllowedFileTypes = myfilter;
                objOp.AllowsOtherFileTypes = true;
                objOp.CanChooseFiles = true;
                objOp.DirectoryUrl = pUrl;

                if (objOp.RunModal() == 1)
                {

                    if (objOp.Url != null)
                        sOut = objOp.Url.Path;
                    if (objOp.Url != null)
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", Path.GetDirectoryName(sOut));

                }
            }
            catch {
                // Fallback panel from the shared documents folder, used when the requested start
                // location causes an error.
                NSUrl pUrl = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
                NSOpenPanel objOp = new NSOpenPanel();
                objOp.Title = "Open File";
                if (bAllowAll == false)
                    objOp.AllowedFileTypes = myfilter;
                objOp.AllowsOtherFileTypes = true;
                objOp.CanChooseFiles = true;
                objOp.DirectoryUrl = pUrl;

                if (objOp.RunModal() == 1)
                {

                    if (objOp.Url != null)
                        sOut = objOp.Url.Path;
                    if (objOp.Url != null)
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", Path.GetDirectoryName(sOut));

                }
            }

            return sOut;
		}

        /// <summary>
        /// Returns every chosen path joined with '|', e.g. "/a.mrc|/b.mrc", or an empty string on
        /// cancel or error. The last filter entry is overwritten with *.*, so sfilter needs at
        /// least one element and its final slot is consumed by that.
        /// </summary>
        public string OpenDialogMultipleFiles(object sender, string sTitle, string sPath, string[] sfilter, bool bSelectAll = true)
        {
			if (string.IsNullOrEmpty(sPath))
			{
				cxmlini.GetSettings(this.XMLPath(), "settings", "open", "", ref sPath);
				if (!string.IsNullOrEmpty(sPath))
				{
					if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						sPath += Path.DirectorySeparatorChar.ToString();
				}
			}

			/* Because file types can be nil, this loop, and then copy takes the ref parameter
            * and generates a new array and passes that one in.
            */
			string[] myfilter = new string[sfilter.Length];
            sfilter.CopyTo(myfilter, 0);
            myfilter[myfilter.Length - 1] = @"*.*";

            NSUrl urlLocation = null;
            try
            {
                urlLocation = new NSUrl(sPath);
            }
            catch
            {
                urlLocation = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }

            //ok...must setup this way to handle user privs
            NSOpenPanel objOp = new NSOpenPanel();
            try
            {
                objOp.Title = sTitle;
                if (!bSelectAll)
                    objOp.AllowedFileTypes = myfilter;
                objOp.AllowsOtherFileTypes = true;                
                objOp.DirectoryUrl = urlLocation;
                objOp.CanChooseFiles = true;
                objOp.AllowsMultipleSelection = true;
                string strReturn = string.Empty;


                if (objOp.RunModal() == 1)
                {
                    //get the output.
                    if (objOp.Urls.Length > 0)
                    {
                        foreach (NSUrl o in objOp.Urls)
                        {
                            strReturn += o.Path + "|";
                        }
                    }

                    // The first chosen file's folder is saved as the next starting folder for
                    // every "open" dialog.
                    if (objOp.Urls.Length > 0 && objOp.Urls[0] != null)
                    {
                        string out_folder = objOp.Urls[0].Path;
                        out_folder = Path.GetDirectoryName(out_folder);
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", out_folder);
                    }
                }

                strReturn = strReturn.TrimEnd('|');
                return strReturn;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Folder picker whose result has no trailing separator, unlike OpenFolderDialog; cancel or
        /// any error returns an empty string.
        /// </summary>
        public string SelectFolder(object sender, string sTitle, string sPath)
        {
			if (string.IsNullOrEmpty(sPath))
			{
				cxmlini.GetSettings(this.XMLPath(), "settings", "open", "", ref sPath);
				if (!string.IsNullOrEmpty(sPath))
				{
					if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						sPath += Path.DirectorySeparatorChar.ToString();
				}
			}

			//ok...must setup this way to handle user privs

			NSUrl urlLocation = null;
            try
            {
                urlLocation = new NSUrl(sPath);
            }
            catch
            {
                urlLocation = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }

            try
            {
                NSOpenPanel objOp = new NSOpenPanel();
                objOp.Title = sTitle;
                objOp.DirectoryUrl = urlLocation;
                objOp.CanChooseDirectories = true;

                string sReturn = string.Empty;
                if (objOp.RunModal() == 1)
                {
                    //get the output.
                    if (objOp.Url != null)
                    {
                        sReturn = objOp.Url.Path;
                        string out_folder = objOp.Url.Path;
                        out_folder = Path.GetDirectoryName(out_folder);
                        cxmlini.SaveSettings(this.XMLPath(), "settings", "open", out_folder);
                    }
                }

                return sReturn;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Save panel that remembers its folder under a separate settings "save" key, so save and
        /// open locations are tracked independently. The name field starts empty; the chosen path
        /// is returned, or an empty string on cancel or error.
        /// </summary>
        public string SaveDialog(NSWindow sender, string sTitle, string sPath, string[] sfilter)
        {
			if (string.IsNullOrEmpty(sPath))
			{
				cxmlini.GetSettings(this.XMLPath(), "settings", "save", "", ref sPath);
				if (!string.IsNullOrEmpty(sPath))
				{
					if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
						sPath += Path.DirectorySeparatorChar.ToString();
				}
			}

			NSSavePanel objS = new NSSavePanel();
            
            //ok...must setup this way to handle user privs
            NSUrl urlLocation = null;
            try
            {
                urlLocation = new NSUrl(sPath);
            }
            catch
            {
                urlLocation = new NSUrl(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
            }

            try
            {

                objS.Title = sTitle;
                objS.AllowedFileTypes = sfilter;
                objS.DirectoryUrl = urlLocation;
                objS.ExtensionHidden = false;
                objS.NameFieldStringValue="";

                string sOut = "";
                if(objS.RunModal() == 1) {
                    if (objS.Url != null)
                        sOut = objS.Url.Path;
                }

                if (!string.IsNullOrEmpty(sOut))
                {
                    string out_folder = objS.Url.Path;
                    out_folder = Path.GetDirectoryName(out_folder);
                    cxmlini.SaveSettings(this.XMLPath(), "settings", "save", out_folder);
                }

                return sOut;
            }
            catch { return ""; }
        }

        public static bool BlankString(string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// True when every character is a Unicode number or appears in allowed; e.g. ("12-3", "-")
        /// is true and ("12-3") is false. Null or empty is false. char.IsNumber also accepts other
        /// numeric characters such as '½'.
        /// </summary>
        public bool IsNumeric(string s, string allowed = "")
        {
			if (string.IsNullOrEmpty(s))
				return false;

			//Added because this function can now validate whether a string is all numbers except for a specific set of characters
			for (int i = 0; i < s.Length; i++)
			{
				if (!char.IsNumber(s[i]))
				{
					if (allowed.Trim().Length != 0)
					{
						if (allowed.IndexOf(s[i]) == -1)
							return false;
					}
					else
						return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// A binary MARC record starts with a five-digit record length, so the first five
		/// characters must be digits. A non-empty string shorter than five characters throws
		/// IndexOutOfRangeException.
		/// </summary>
		public bool IsMARCString(string s)
		{
			if (string.IsNullOrEmpty(s))
				return false;

			for (int i = 0; i < 5; i++)
			{
				if (!char.IsNumber(s[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Applies the same five-digit test to the start of a file read as Windows-1252. A file
		/// shorter than five characters leaves '\0' in the buffer, which fails the test, so the
		/// result is false.
		/// </summary>
		public bool IsMARC(string sSource)
        {
			char[] buffer = new char[1024];
			StreamReader reader = new StreamReader(sSource, Encoding.GetEncoding(1252));
			reader.Read(buffer, 0, 1024);
			reader.Close();

			for (int i = 0; i < 5; i++)
			{
				if (!char.IsNumber(buffer[i]))
					return false;
			}
			return true;
		}

        /// <summary>
        /// Looks in the first 4096 characters for a mnemonic leader line: =LDR, =000 or =ldr
        /// followed by a space. An empty or whitespace-only file also returns true, so such files
        /// are treated as mnemonic.
        /// </summary>
        public bool IsMnemonicFile(string sSource)
		{
			char[] buffer = new char[4096];
			StreamReader reader = new StreamReader(sSource, Encoding.GetEncoding(1252));
			reader.Read(buffer, 0, 4096);
			reader.Close();

			string sData = new string(buffer);
			if (sData.IndexOf("=LDR ") > -1 || sData.IndexOf("=000 ") > -1 || sData.IndexOf("=ldr ") > -1)
				return true;

			if (sData.Trim().Length > 0)
				return false;

			return true;
		}

		/// <summary>
		/// Reads the linked-data profile named by the xmlrulesfile setting. For every collection
		/// with a uri element, it fetches that URI on a task with a ten-second limit and writes
		/// "online" or "appears unavailable" to a results window. A missing profile file skips
		/// straight to the completion alert.
		/// </summary>
		public void PingLinkedDataServers(NSWindow parent = null)
		{
			string sProfile = "";
			cxmlini.GetSettings(XMLPath(), "settings", "xmlrulesfile", ConfigPath() + "linked_data_profile.xml", ref sProfile);

			if (File.Exists(sProfile))
			{
				string sXml = File.ReadAllText(sProfile, Encoding.UTF8);
				XmlDocument objDoc = new XmlDocument();
				objDoc.XmlResolver = null;
				objDoc.LoadXml(sXml);
				XmlNodeList collections = objDoc.SelectNodes("/marcedit_linked_data_profile/collections/collection");

				frmResultsController objResults = new frmResultsController();
				objResults.Window.Center();
				objResults.ShowWindow(parent);
				objResults.AppendText("Service Checking beginning...sending pings...." + Environment.NewLine);

				foreach (XmlNode collection in collections)
				{
					XmlNode nameNode = collection.SelectSingleNode("name");
					XmlNode uriNode = collection.SelectSingleNode("uri");

					if (uriNode != null)
					{
						string url_to_check = uriNode.InnerText;
						// A collection that has a uri must also have a name element, or this line
						// throws.
						objResults.AppendText(nameNode.InnerText + ".....");

						var task = new Task<bool>(() =>
						{
							string sAnswer = GetURL(url_to_check);
							// GetURL reports failure through its "Error Reading" prefix rather
							// than by throwing, so the answer is tested as a string.
							if (!string.IsNullOrEmpty(sAnswer) && !sAnswer.StartsWith("Error Reading"))
								return true;
							return false;
						});

						task.Start();
						bool bFinished = task.Wait(10000);
						// A timed-out task is never read, because Result would block until the
						// request finishes.
						bool bOnline = bFinished && task.Result;

						if (bFinished && bOnline)
							objResults.AppendText("online." + Environment.NewLine);
						else
							objResults.AppendText("appears unavailable." + Environment.NewLine);

						// Lets the run loop redraw the results window between blocking pings.
						DoEvents();
					}
				}
			}

			MessageBox(parent, "Service Pings have been completed.");
		}

		/// <summary>
		/// Plain substring tests, so any text containing "marc:" counts, whether or not it is XML.
		/// </summary>
		public bool IsMARCXML(string s)
		{
			if (s.IndexOf("marc:") > -1)
				return true;
			if (s.IndexOf("http://www.loc.gov/standards/marcxml/schema/MARC21slim.xsd") > -1)
				return true;
			if (s.IndexOf("http://www.loc.gov/MARC21/slim") > -1)
				return true;
			return false;
		}

        public bool IsMODSRecord(string rec)
		{
			// A substring test for the MODS namespace path, accepting both http and https forms.
			if (rec.IndexOf("www.loc.gov/mods") > -1)
				return true;
			return false;
		}

        /// <summary>
        /// In-memory form of IsMnemonicFile. Here the markers need no trailing space, and blank
        /// input again counts as mnemonic.
        /// </summary>
        public bool IsMnemonicStream(string sSource)
		{
			string sData = sSource;
			if (sData.IndexOf("=LDR") > -1 || sData.IndexOf("=000") > -1 || sData.IndexOf("=ldr") > -1)
				return true;

			if (sData.Trim().Length > 0)
				return false;

			return true;
		}

		///<summary>
		///process marked up for execution in an external application
		///</summary>
		///<param name="s">filename</param>
		public void ExecuteExternalProgram(string s)
		{
			Process objProcess = new Process() { StartInfo = { Arguments = s, FileName = "mono" } };
			objProcess.Start();
			objProcess.Close();
		}

		/// <summary>
		/// Copies a directory and all its subdirectories to a given target.  Target directory does not need to exist when called.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		public void CopyAllFolders(DirectoryInfo source, DirectoryInfo target, string[] stoplist = null, bool bOverwrite = false)
		{
			try
			{
				if (!Directory.Exists(target.FullName))
					Directory.CreateDirectory(target.FullName);

				foreach (FileInfo fi in source.GetFiles())
				{
					if (stoplist != null)
					{
						if (!File.Exists(Path.Combine(target.ToString(), fi.Name)))
						{
							fi.CopyTo(Path.Combine(target.ToString(), fi.Name), bOverwrite);
						}
						else if (bOverwrite && Array.IndexOf(stoplist, Path.GetFileName(fi.Name)) <= -1)
						{
							fi.CopyTo(Path.Combine(target.ToString(), fi.Name), bOverwrite);
						}
					}
					else if (bOverwrite || !File.Exists(Path.Combine(target.ToString(), fi.Name)))
					{
						fi.CopyTo(Path.Combine(target.ToString(), fi.Name), bOverwrite);
					}
				}

				foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
				{
					// CreateSubdirectory returns the folder if it already exists, so repeated runs
					// merge into earlier copies.
					DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
					CopyAllFolders(diSourceSubDir, nextTargetSubDir, stoplist, bOverwrite);
				}
			}
			catch (IOException)
			{
			}
		}

        public bool CopyFolder(string spath, string starget)
        {
            return CopyFolder(spath, starget, false);
        }

        /// <summary>
        /// Copies only the top-level files of spath, never subfolders, and keeps existing targets
        /// unless overwrite is set. The target is created even when spath is missing, and true is
        /// still returned; only an exception returns false.
        /// </summary>
        public bool CopyFolder(string spath, string starget, bool overwrite)
        {
			try
			{
				string sFileName = string.Empty;
				string sDestFile = string.Empty;

				if (!Directory.Exists(starget))
					Directory.CreateDirectory(starget);

				if (Directory.Exists(spath))
				{
					foreach (string sFile in Directory.GetFiles(spath))
					{
						sFileName = Path.GetFileName(sFile);
						sDestFile = Path.Combine(starget, sFileName);
						if (!overwrite)
						{
							if (!File.Exists(sDestFile))
								File.Copy(sFile, sDestFile, overwrite);
						}
						else
						{
							File.Copy(sFile, sDestFile, overwrite);
						}
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

        /// <summary>
        /// Extracts Embedded Resources to disk.  Because MonoMac does not handle embedded resources, we embed our resources into a zip and then extract them 
        /// to a defined path
        /// </summary>
        /// <param name="outputDir"></param>
        /// <param name="resourceLocation"></param>
        /// <param name="files"></param>
        public void ExtractEmbeddedResource(string outputDir, string resourceLocation, string[] files)
        {
			foreach (string file in files)
			{
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceLocation + "." + file))
				{
					using (FileStream fileStream = new FileStream(Path.Combine(outputDir, file), FileMode.Create))
					{
						// Copies one byte at a time for the full stream length.
						for (int i = 0; i < stream.Length; i++)
						{
							fileStream.WriteByte((byte)stream.ReadByte());
						}
						fileStream.Close();
					}
				}
			}
		}

        

        /// <summary>
        /// This will set the default configs located in the xml file.  This function should be passed a dictionary
        /// that is a key of the main element or root element|element value.
        /// 
        /// Then store the key in the file.
        /// </summary>
        /// <param name="mySettings"></param>
        internal void SetDefaultConfigs(Dictionary<string, object> mySettings = null)
        {

            if (mySettings == null)
                return;

            foreach (string key in mySettings.Keys)
            {
                object value = mySettings[key];
                if (key.IndexOf("|") > -1)
                {
                    string[] parts = key.Split('|');
                    cxmlini.SaveSettings(XMLPath(), parts[0], parts[1], (string)value);
                }
                else
                {
                    cxmlini.SaveSettings(XMLPath(), "settings", key, (string)value);
                }
            }

            cxmlini.SaveSettings(XMLPath(), "default", "firstrun", "false");
		}

        /// <summary>
        /// Launches a second instance of this bundle with open -n -b and waits for open to return.
        /// It then activates the instance with the latest launch date and terminates the current
        /// one.
        /// </summary>
        public void RestartApplication()
        {
			string sAppPath = ObjCRuntime.Runtime.OriginalWorkingDirectory;
			if (!sAppPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				sAppPath += Path.DirectorySeparatorChar.ToString();
			sAppPath += "MarcEdit3.app";

			NSTask.LaunchFromPath("/usr/bin/open", new string[] { "-n", "-b", NSBundle.MainBundle.BundleIdentifier }).WaitUntilExit();

			NSRunningApplication newest = null;
			// The latest launch date identifies the instance just started, since the current one
			// launched earlier.
			foreach (NSRunningApplication app in NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier))
			{
				if (newest == null)
					newest = app;
				else if (newest.LaunchDate.Compare(app.LaunchDate) == NSComparisonResult.Ascending)
					newest = app;
			}

			if (newest != null)
				newest.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherWindows);

			NSApplication.SharedApplication.Terminate(NSObject.FromObject(this));
		}

        #endregion

        #region Extract MarcEdit Configurations
        /// <summary>
        /// Installs the default data tree: the embedded marcedit.zip is written to the home folder,
        /// unpacked into the temp folder, and its marcedit/marcedit3 subtree is merged into
        /// UserDataPath. Files named in the stoplist are never replaced once present, even when
        /// boverwrite is set. The zip is deleted afterwards, with failures ignored.
        /// </summary>
        public void ExtractProgramSettings(bool boverwrite = false)
        {
			string sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			if (!sHome.EndsWith(Path.DirectorySeparatorChar.ToString()))
				sHome += Path.DirectorySeparatorChar.ToString();

			if (!Directory.Exists(UserDataPath()))
			{
				try
				{
					Directory.CreateDirectory(UserDataPath());
				}
				catch
				{
				}
			}

			ExtractEmbeddedResource(sHome, "Mac_MarcEdit", new string[] { "marcedit.zip" });

			if (File.Exists(sHome + "marcedit.zip"))
			{
				new FastZip() { RestoreAttributesOnExtract = true }.ExtractZip(sHome + "marcedit.zip", TempInstallPath(), "");
				string sSource = TempInstallPath() + "marcedit" + Path.DirectorySeparatorChar + "marcedit3";
				Directory.GetDirectories(sSource);
				// These names, such as config.xml and mebatch_db.xml, hold the user's own settings
				// and lists, which a reinstall must keep.
				string[] stoplist = new string[] { "mebatch_db.xml", "harvester.txt", "function_list.dat", "rda_abbrev.txt", "rda_fields.txt", "smartlist.txt", "config.xml", "_tasks.txt", "_macros.txt" };
				Array.Sort(stoplist);
				CopyAllFolders(new DirectoryInfo(sSource), new DirectoryInfo(UserDataPath()), stoplist, boverwrite);
			}

			try
			{
				File.Delete(sHome + "marcedit.zip");
			}
			catch
			{
			}

			try
			{
				if (Directory.Exists(TempInstallPath() + "marcedit3"))
					Directory.Delete(TempInstallPath() + "marcedit3", true);
			}
			catch
			{
			}
		}

        /// <summary>
        /// Used in the main interface elements. 
        /// </summary>
        /// <param name="folder"></param>
        public void CopyInternalFolders(string folder)
        {
	    	int iPos = -1;
	    	string sMarker = "marcedit3" + Path.DirectorySeparatorChar;
	    	string[] folders = Directory.GetDirectories(folder);

	    	if (folders.Length == 0)
	    	{
	    		// The marker must occur in the path; without it iPos stays -1 and Substring
	    		// throws.
	    		iPos = folder.LastIndexOf(sMarker);
	    		if (iPos > 0)
	    			iPos += sMarker.Length;

	    		string sTarget = UserDataPath() + folder.Substring(iPos);
	    		if (!sTarget.EndsWith(Path.DirectorySeparatorChar.ToString()))
	    			sTarget += Path.DirectorySeparatorChar.ToString();

	    		CopyFolder(folder, sTarget, true);
	    		return;
	    	}

	    	foreach (string sFolder in folders)
	    	{
	    		iPos = sFolder.LastIndexOf(sMarker);
	    		if (iPos > 0)
	    			iPos += sMarker.Length;

	    		string sTarget = UserDataPath() + sFolder.Substring(iPos);
	    		if (!sTarget.EndsWith(Path.DirectorySeparatorChar.ToString()))
	    			sTarget += Path.DirectorySeparatorChar.ToString();

	    		CopyFolder(sFolder, sTarget, true);

	    		foreach (string sSubFolder in Directory.GetDirectories(sFolder))
	    		{
	    			CopyInternalFolders(sSubFolder);
	    		}
	    	}
        }

        #endregion


        #region Windows Loader
        /// <summary>
        /// Reports the YAZ library as installed when any known install folder exists or
        /// libyaz.dylib sits beside the app's base directory.
        /// </summary>
        public YAZ_STATUS Check4Z3950()
        {
			if (!Directory.Exists(YAZ_CELLAR_M1) && !Directory.Exists(YAZ_CELLAR) && !Directory.Exists(YAZ_CELLAR_UNIVERSAL_TAP) && !File.Exists(AppDomain.CurrentDomain.BaseDirectory + "libyaz.dylib"))
            {
                try
                {
                    // Last check is a copy shipped in the app bundle's resources; a lookup error
                    // counts as missing.
                    if (String.IsNullOrEmpty(NSBundle.MainBundle.PathForResource("libyaz.dylib", null)))
                        return YAZ_STATUS.missing;
                    else
                        return YAZ_STATUS.installed;
                }
                catch
                {
                    return YAZ_STATUS.missing;
                }
            }
            else
                return YAZ_STATUS.installed;
        }
        #endregion

        #region File Operations

        /// <summary>
        /// Moves a file over destFileName unless the destination's lowercased name is a protected
        /// user file. In that case the source is deleted and the destination left alone; e.g.
        /// moving a new config.xml discards the new copy. Otherwise an existing destination is
        /// deleted first, because File.Move will not overwrite.
        /// </summary>
        public void MoveWithReplace(string sourceFileName, string destFileName)
        {
			string[] protectedFiles = new string[] { "mebatch_db.xml", "harvester.txt", "function_list.dat", "rda_abbrev.txt", "rda_fields.txt", "smartlist.txt", "config.xml" };
			Array.Sort(protectedFiles);

			if (Array.IndexOf(protectedFiles, Path.GetFileName(destFileName).ToLower()) > -1)
			{
				try
				{
					File.Delete(sourceFileName);
				}
				catch
				{
				}
				return;
			}

			if (File.Exists(destFileName))
			{
				File.Delete(destFileName);
				File.Move(sourceFileName, destFileName);
			}
			else
			{
				File.Move(sourceFileName, destFileName);
			}
		}


        /// <summary>
        /// A missing file counts as success. On failure the exception is rethrown unless bSuppress
        /// is true, in which case false is returned.
        /// </summary>
        public bool DeleteFile(string s, bool bSuppress = false)
        {
			try
			{
				if (File.Exists(s))
					File.Delete(s);
			}
			catch (Exception)
			{
				if (!bSuppress)
					throw;
				return false;
			}
			return true;
		}
		#endregion


		/// <summary>
		/// Equivalent to the Window.DoEvents method
		/// </summary>
		public void DoEvents()
        {
			NSRunLoop.Current.RunUntil(new NSDate().AddSeconds(0.02));
		}

        /// <summary>
        /// Decodes only the listed percent escapes, in uppercase hex, e.g. "a%20b%2Fc" gives "a
        /// b/c"; lowercase forms such as %2f and any other codes are left as they are.
        /// </summary>
        public string UnEscapeString(string s)
        {
            //implement character replacements here
            s = s.Replace("%25", "%");
            s = s.Replace("%2F", "/");
            s = s.Replace("%3F", "?");
            s = s.Replace("%23", "#");
            s = s.Replace("%3D", "=");
            s = s.Replace("%26", "&");
            s = s.Replace("%3A", ":");
            s = s.Replace("%3B", ";");
            s = s.Replace("%20", " ");
            s = s.Replace("%2B", "+");
            return s;
        }

        /// <summary>
        /// Builds an editor object from the current global normalization and MARC21 flags;
        /// FileEncoding is set only when supplied, otherwise the object keeps its own default.
        /// </summary>
        public meedit60.meedit60 CreateMEditObject(System.Text.Encoding FileEncoding = null)
        {
            meedit60.meedit60 oEditor = new meedit60.meedit60("");
            oEditor.EnforceNormalization = clsGlobal.bForceNormalization;
            oEditor.UseNormalization = clsGlobal.UTF8Normalization;
            oEditor.g880SpecialRules = clsGlobal.b880SpecialRules;
            oEditor.MARC21Rules = clsGlobal.IsMARC21;
            oEditor.Ignore_4_Insert = clsGlobal.Ignore_4_InsertSort;
            if (FileEncoding != null)
                oEditor.FileEncoding = FileEncoding;
            return oEditor;
        }

        /// <summary>
        /// Builds a conversion engine from global flags and config.xml: XSLT engine, default
        /// encoding, smart-quote replacement and mnemonic brace correction. The settings are reread
        /// on each call, so changes apply to every engine created afterwards.
        /// </summary>
        public mengine60.mengine60 CreateMARCEngine()
        {
			mengine60.mengine60 oEngine = new mengine60.mengine60();
			oEngine.UTFNormalization = clsGlobal.UTF8Normalization;
			oEngine.IsMARC21 = clsGlobal.IsMARC21;
			oEngine.local_TempPath = GetTempPath();

			string sXsltEngine = "";
			cxmlini.GetSettings(XMLPath(), "settings", "xslt_engine", "msxml", ref sXsltEngine);
			// Only the value saxon, in any letter case, selects Saxon; anything else, including an
			// unset value, gives MSXML.
			if (sXsltEngine.ToLower() == "saxon")
				oEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.SAXON;
			else
				oEngine.Set_XSLT_Engine = mengine60.mengine60.XSLT_ENGINE.MSXML;

			string sDiacritics = "";
			string sEncoding = "";
			cxmlini.GetSettings(XMLPath(), "settings", "diacritics", "1", ref sDiacritics);
			cxmlini.GetSettings(XMLPath(), "settings", "defaultencoding", "marc8", ref sEncoding);

			// The combined marc8/utf8 choice is treated as plain marc8.
			if (sEncoding.ToLower() == "marc8/utf8")
				sEncoding = "marc8";

			if (sEncoding != "marc8" && sEncoding != "utf8")
			{
				try
				{
					// Non-numeric values are expected as "<code page> (<name>)"; e.g. "65001
					// (Unicode)" gives "65001", with the -1 dropping the space before the
					// parenthesis. Any parse or lookup failure leaves UserDefined_Encoding unset.
					if (!IsNumeric(sEncoding, ""))
						sEncoding = sEncoding.Substring(0, sEncoding.IndexOf("(") - 1).Trim();
					oEngine.UserDefined_Encoding = Encoding.GetEncoding(Convert.ToInt32(sEncoding));
				}
				catch
				{
				}
			}

			string sSmartQuotes = "1";
			cxmlini.GetSettings(XMLPath(), "settings", "engine_fix_smart_quotes", "1", ref sSmartQuotes);
			// Only the exact value "1" turns the option on; the same rule applies to
			// engine_fix_lcub_rcub below.
			if (sSmartQuotes == "1")
				oEngine.ReplaceSmartCharacters = true;
			else
				oEngine.ReplaceSmartCharacters = false;

			string sFixMnemonics = "1";
			cxmlini.GetSettings(XMLPath(), "settings", "engine_fix_lcub_rcub", "1", ref sFixMnemonics);
			if (sFixMnemonics == "1")
				oEngine.CorrectIncorrectMnemonics = true;
			else
				oEngine.CorrectIncorrectMnemonics = false;

			return oEngine;
		}
        /// <summary>
        /// Same download as GetURL, but a failure returns an empty string instead of an error
        /// message.
        /// </summary>
        public string GetWebContent(string uri)
        {
            try
            {
                clsHttpConnect pDownloader = new clsHttpConnect();
                return pDownloader.GetUrlString(uri, "MarcEdit 3.5 Client").Result;
      
            }
            catch { }

            return "";
        }

        /// <summary>
        /// Always drops the first three bytes of s, the length of a UTF-8 byte order mark. The rest
        /// is copied to a temp file, which is then copied back over s. It does not check that a
        /// mark is present, so call it only on files known to start with one.
        /// </summary>
        public bool FilterBom(string s)
        {
			string sTempFile = GenerateTempFile();
			FileStream objInput = new FileStream(s, FileMode.Open);
			FileStream objOutput = new FileStream(sTempFile, FileMode.Create);
			// A file shorter than three bytes leaves the position past its end, so the first read
			// returns 0 and s ends up empty.
			objInput.Seek(3, SeekOrigin.Begin);

			int iRead = 0;
			byte[] buffer = new byte[4096];
			iRead = objInput.Read(buffer, 0, buffer.Length);
			objOutput.Write(buffer, 0, iRead);
			// A read shorter than the buffer is taken as the end of the file.
			while (iRead == 4096)
			{
				iRead = objInput.Read(buffer, 0, buffer.Length);
				objOutput.Write(buffer, 0, iRead);
			}

			objInput.Close();
			objOutput.Close();
			File.Copy(sTempFile, s, true);
			return true;
		}

        /// <summary>
        /// Shows the input form modally and returns what the user typed once the form ends the
        /// modal session; the controller is disposed before returning.
        /// </summary>
        public string InputBox(NSWindow parent, string sTitle = "", string sMessage = "", string sDefaultValue = "")
        {
			frmInputboxController objInput = new frmInputboxController();
			objInput.WindowTitle = sTitle;
			objInput.WindowMessage = sMessage;
			objInput.DefaultValue = sDefaultValue;
			NSApplication.SharedApplication.RunModalForWindow(objInput.Window);
			string sResult = objInput.UserInput;
			objInput.Dispose();
			return sResult;
		}

        /// <summary>
        /// Updates the modified file...I don't know why this function was in here.  Put it back in anyway.
        /// </summary>
        /// <param name="objEditor"></param>
        /// <param name="modified_file"></param>
        /// <param name="source_file"></param>
        /// <returns></returns>
        public bool UpdateModFile(frmMarcEditorController objEditor, string modified_file, string source_file = null)
        {
			//set the current file so that it gets dumped. Also cleanup any dangling mods. 
			
			if (objEditor != null)
            {
                //first...only update the mod file if we have made a change
                if (objEditor.txt_change == false && objEditor.manual_change == false && objEditor.gTempSpecial == "")
                    return false;

                //If we're manipulating a file history state,
                if (!string.IsNullOrEmpty(source_file))
                {
                    //set the deleter field
                    objEditor.gTempSpecial = source_file;

                    //Cleanup the mod file
                    if (objEditor.gModFile != "" && File.Exists(objEditor.gModFile))
                        File.Delete(objEditor.gModFile);

                    //create the new and final mod file
                    objEditor.gModFile = modified_file;
                    return true;
                }

                //save the current loaded file (gmodfile) to the delete list (gTempSpecial)
                if (objEditor.gModFile != "" && File.Exists(objEditor.gModFile))
                    objEditor.gTempSpecial = objEditor.gModFile;

                //Set the new modfile.
                objEditor.gModFile = modified_file;
                return true;
            }
			return false;
		}

        /// <summary>
        /// After a batch operation that changed lCount records, loads tmp_returnfile into the
        /// editor and marks it changed. It makes tmp_filename the file for later cleanup, and
        /// deletes the previous gModFile before replacing it. Nothing happens when lCount is zero
        /// or no result file is given.
        /// </summary>
        public void SetSpecialUndo(frmMarcEditorController MarcEditor_Window, int lCount, string tmp_filename, string tmp_returnfile)
        {
			if (lCount > 0 && tmp_returnfile.Length > 0)
			{
				MarcEditor_Window.txt_change = true;
				MarcEditor_Window.LoadFile(tmp_returnfile, false, false, true);
				MarcEditor_Window.gTempSpecial = tmp_filename;

				if (!MarcEditor_Window.IsPreview || MarcEditor_Window.LoadOverride)
				{
					if (MarcEditor_Window.gModFile != "" && File.Exists(MarcEditor_Window.gModFile))
						File.Delete(MarcEditor_Window.gModFile);
					MarcEditor_Window.gModFile = tmp_returnfile;
				}
				else
				{
					if (MarcEditor_Window.gModFile != "" && File.Exists(MarcEditor_Window.gModFile))
						File.Delete(MarcEditor_Window.gModFile);
					MarcEditor_Window.gModFile = tmp_returnfile;
				}
			}
		}

        /// <summary>
        /// Argument order matters: updated_file becomes the loaded result and gModFile, and
        /// original_file becomes the cleanup file.
        /// </summary>
        public void UpdateEditor(frmMarcEditorController MarcEditor_Window, string updated_file, string original_file, int lCount)
        {
			SetSpecialUndo(MarcEditor_Window, lCount, original_file, updated_file);
		}

		private void AppendText(NSTextView objT, string s)
		{
			objT.Value += s;
		}

		/// <summary>
		/// Legacy string pasteboard type shared by both clipboard methods, so text set here is read
		/// back by GetClipboardText.
		/// </summary>
		private static string[] pboardTypes = { "NSStringPboardType" };
        public void SetClipboardText(string text)
        {
			// DeclareTypes clears the general pasteboard and claims it before the string is
			// written.
			NSPasteboard.GeneralPasteboard.DeclareTypes(pboardTypes, null);
			NSPasteboard.GeneralPasteboard.SetStringForType(text, pboardTypes[0]);
		}

        public string GetClipboardText()
        {
			return NSPasteboard.GeneralPasteboard.GetStringForType(pboardTypes[0]);
		}

        /// <summary>
        /// Opens a file or URL with the system's default handler.
        /// </summary>
        public void OpenInSystemViewer(string spath)
        {
			Process.Start(new ProcessStartInfo() { FileName = spath, UseShellExecute = true });
		}

        public void OpenHelp()
        {
			OpenInSystemViewer("http://help.example");
		}

        #region Mac Specific
        /// <summary>
        /// Reads the user's Mac font settings and builds the matching font.
        /// </summary>
        /// <param name="objW"></param>
        public void SizeLabels(NSWindow objW, NSControl custom_control = null)
        {
            /****** SIZE FORM ELEMENTS  ******/
            string sFontType = "";
            string sFontSize = "";
            
            //Get the defined values from config
            cxmlini.GetSettings(this.XMLPath(), "settings", "mac_font_name", "", ref sFontType);
            cxmlini.GetSettings(this.XMLPath(), "settings", "mac_font_size", "", ref sFontSize);

            //If both are empty...just return
            if (string.IsNullOrEmpty(sFontType) && string.IsNullOrEmpty(sFontSize))
                return;

            NSFont font = null;
            
            if (string.IsNullOrEmpty(sFontType))
                font = NSFont.UserFontOfSize(Convert.ToInt32(sFontSize));
            else if (string.IsNullOrEmpty(sFontSize))
            {
                sFontSize = "13";
                font = NSFont.FromFontName(sFontType, Convert.ToInt32(sFontSize));
            }
            else
                font = NSFont.FromFontName(sFontType, Convert.ToInt32(sFontSize));
        }

        /// <summary>
        /// Walks the view tree depth-first, setting the font on every NSControl; a control that
        /// rejects the font is skipped.
        /// </summary>
        private void LoopViews(NSWindow objW, NSView v, NSFont font)
        {
            foreach (NSView o in v.Subviews)
            {
                if (o.IsKindOfClass(new Class("NSControl")))
                {
                    NSControl c = (NSControl)o;
                    try
                    {
                        c.Font = font;
                    }
                    catch
                    { }

                    if (c.Subviews.Length > 0)
                    {
                        SizeLabels(objW, c);
                    }


                }

                if (o.Subviews.Length > 0)
                {
                    LoopViews(objW, o, font);
                }
                }
            }
        
        /// <summary>
        /// Resizes the window based on the point differential.
        /// </summary>
        /// <param name="orig"></param>
        /// <param name="new_size"></param>
        /// <param name="window_size"></param>
        /// <returns></returns>
        private CGSize ResizeWindow(CGSize orig, CGSize new_size, CGSize window_size)
        {
            nfloat width_perc = 0;
            nfloat height_perc = 0;

            /*****  NEW CALCULATIONS!! ******/
            //change needed in points divided by originally points to give percentage
            //Multiplied x orignally points to reset the new point value.
            width_perc = ((new_size.Width - orig.Width) / orig.Width) * orig.Width / orig.Width;
            height_perc = ((new_size.Height - orig.Height) / orig.Height) * orig.Height / orig.Height;

            //adds the change percentage and resets the value.
            nfloat new_height = window_size.Height * height_perc + window_size.Height;
            nfloat new_width = window_size.Width * width_perc + window_size.Width;
           
            return new CGSize() { Height = new_height, Width = new_width };
        }
        
        /// <summary>
        /// Starts a plug-in without an editor host; Startup is invoked with no arguments.
        /// </summary>
        public bool RunPlugin(Assembly a, NSWindowController parent_window)
        {
            return RunPlugin(a, null, parent_window);
        }
        /// <summary>
        /// Instantiates "&lt;assembly name&gt;.Connection" from the plug-in, sets its parent_window
        /// property and invokes Startup, passing editor only when one is given. The class needs a
        /// public parameterless constructor, that property, and a Startup overload matching the
        /// argument count. Any failure is shown in an alert and returns false.
        /// </summary>
        public bool RunPlugin(Assembly a, Interfaces.IHost editor, NSWindowController parent_window)
        {
			try
			{
				string sName = a.GetName().Name;
				Type objType = a.GetType(sName + ".Connection");
				object objPlugin = Activator.CreateInstance(objType);
				objType.GetProperty("parent_window").SetValue(objPlugin, parent_window, null);
				MethodInfo objStartup = objType.GetMethod("Startup");
				if (editor == null)
					objStartup.Invoke(objPlugin, BindingFlags.InvokeMethod, null, null, null);
				else
					objStartup.Invoke(objPlugin, BindingFlags.InvokeMethod, null, new object[] { editor }, null);
				return true;
			}
			catch (FileLoadException ex)
			{
				MessageBox(clsGlobal.global_main_window_object, "The MacroInterfaces library found in MarcEdit has been updated.  You will need to update this plug-in for it to function correctly.\nError Message:\n" + ex.Message);
				return false;
			}
			catch (Exception ex)
			{
				MessageBox(clsGlobal.global_main_window_object, ex.ToString());
				return false;
			}
		}

        /// <summary>
        /// Processes plugins/_remove.txt. Each non-blank line is tab-separated, and its second
        /// field is a file path to delete. The list itself is deleted only after every line
        /// succeeds; a line without a tab or a failed delete stops processing and keeps the list
        /// for the next run.
        /// </summary>
        public void UnInstallPlugins()
        {
			string sLine = "";
			string sRemoveList = UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "_remove.txt";
			if (File.Exists(sRemoveList))
			{
				try
				{
					StreamReader reader = new StreamReader(sRemoveList);
					while (reader.Peek() > -1)
					{
						sLine = reader.ReadLine();
						if (sLine.Trim().Length > 0)
							File.Delete(sLine.Split('\t')[1]);
					}
					reader.Close();
					File.Delete(sRemoveList);
				}
				catch
				{
				}
			}
		}

        /// <summary>
        /// Downloads the plug-in catalogue as text and normalizes all line endings to \n; network
        /// errors propagate to the caller.
        /// </summary>
        public string GetAvailablePlugins()
        {
			string sUrl = "http://help.example/software/plugins/mac_plugins.txt";
			string sList = "";
			StreamReader reader = new StreamReader(((HttpWebRequest)WebRequest.Create(sUrl)).GetResponse().GetResponseStream());
			sList = reader.ReadToEnd();
			reader.Close();
			sList = sList.Replace("\r\n", "\n").Replace("\r", "\n");
			return sList;
		}
        /// <summary>
        /// Unpacks every .zip in plugins/tmp into PluginPath and deletes it, so LoadPlugins picks
        /// the plug-in up on the next start. The activation alert is shown once per file in the
        /// folder, zip or not. Directory.GetFiles throws if plugins/tmp does not exist.
        /// </summary>
        public void InstallPlugins()
        {
			string sTmpPath = UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar;
			foreach (string sFile in Directory.GetFiles(sTmpPath))
			{
				if (sFile != "")
				{
					if (sFile.ToLower().EndsWith(".zip"))
					{
						try
						{
							new FastZip().ExtractZip(sFile, PluginPath(), "");
							File.Delete(sFile);
						}
						catch
						{
							MessageBox(clsGlobal.global_main_window_object, "Unable to install plugins");
						}
					}
					MessageBox(clsGlobal.global_main_window_object, "This plugin will be activated the next time MarcEdit restarts.");
				}
			}
		}


        /// <summary>
        /// Downloads s and saves it in plugins/tmp under the URL's last path segment, which is
        /// where InstallPlugins looks. The body is read and written as Windows-1252 text. Any error
        /// is shown in an alert and returns an empty string.
        /// </summary>
        public string DownloadPluginFile(string s)
        {
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(s);
				req.UserAgent = "MarcEdit Downloader";
				StreamReader reader = new StreamReader(req.GetResponse().GetResponseStream(), Encoding.GetEncoding(1252));
				string sContent = reader.ReadToEnd();
				reader.Close();

				string sTmpPath = UserDataPath() + "plugins" + Path.DirectorySeparatorChar + "tmp" + Path.DirectorySeparatorChar;
				if (!Directory.Exists(sTmpPath))
					Directory.CreateDirectory(sTmpPath);

				s = s.Substring(s.LastIndexOf("/") + 1);
				string sOutput = sTmpPath + s;
				StreamWriter writer = new StreamWriter(sOutput, false, Encoding.GetEncoding(1252));
				writer.Write(sContent);
				writer.Close();
				return sOutput;
			}
			catch (Exception ex)
			{
				MessageBox(clsGlobal.global_main_window_object, ex.ToString());
				return "";
			}
		}

        /// <summary>
        /// Used in plugin installation
        /// </summary>
        /// <returns></returns>
        public string PluginPath()
        {
            // Plug-in folder used by InstallPlugins and LoadPlugins; LoadPlugins_Old reads a
            // separate plugins folder.
            return UserDataPath() + "plugins35" + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Fills domains in two passes. First, plugins35.txt lists plug-in keys before a tab, and
        /// known keys map to assemblies built into the app. Second, every .dll in PluginPath is
        /// loaded and registered, reusing an already registered assembly of the same name. Entries
        /// are keyed by assembly name, the first registration wins, and problems are reported in
        /// one alert at the end.
        /// </summary>
        public void LoadPlugins()
        {
			string sPluginPath = PluginPath();
			string sMessage = "";
			string sPluginList = ConfigPath() + "plugins35.txt";

			if (!Directory.Exists(sPluginPath))
			{
				try
				{
					Directory.CreateDirectory(sPluginPath);
				}
				catch
				{
				}
			}

			// An empty list file is created, so the reader below always has a file to open.
			if (!File.Exists(sPluginList))
				File.Create(sPluginList).Close();

			using (StreamReader reader = new StreamReader(sPluginList, new UTF8Encoding(false), false))
			{
				Assembly objAssembly = null;
				while (reader.Peek() > -1)
				{
					string sLine = reader.ReadLine();
					string sKey = "";
					if (sLine.Trim().Length != 0)
					{
						try
						{
							sKey = sLine.Split('\t')[0];
						}
						catch
						{
							continue;
						}

						if (!string.IsNullOrEmpty(sKey))
						{
							switch (sKey)
							{
								case "ckInternetArchive":
									objAssembly = typeof(ia2hathitrust.Connection).Assembly;
									break;
								case "ckKbart":
									objAssembly = typeof(mac_kbart.Connection).Assembly;
									break;
							}

							if (objAssembly == null)
								continue;

							plugin_funct objFunct = new plugin_funct();
							string sName = "";
							// The display name is taken from the product attribute. A title
							// attribute that does not contain the key stops the scan, and that
							// title is used instead. Attribute order decides which one is seen
							// first.
							foreach (object attr in objAssembly.GetCustomAttributes(false))
							{
								if (attr.GetType() == typeof(AssemblyTitleAttribute))
								{
									sName = ((AssemblyTitleAttribute)attr).Title;
									if (sName.ToLower().Trim().IndexOf(sKey) == -1)
										break;
								}
								if (attr.GetType() == typeof(AssemblyProductAttribute))
								{
									sName = ((AssemblyProductAttribute)attr).Product;
									break;
								}
							}

							objFunct.name = sName;
							objFunct.obj_name = objAssembly.GetName().Name;
							objFunct.path = objAssembly.Location;
							objFunct.assembly = objAssembly;
							objFunct.version = objAssembly.GetName().Version.ToString();
							if (!domains.ContainsKey(objAssembly.GetName().Name))
								domains.Add(objAssembly.GetName().Name, objFunct);
						}
					}
				}
			}

			try
			{
				string[] files = Directory.GetFiles(sPluginPath);
				AssemblyName objReflection = null;
				Assembly objLoaded = null;
				foreach (string sFile in files)
				{
					if (sFile.EndsWith("dll"))
					{
						try
						{
							// GetAssemblyName reads the name without loading the assembly, so an
							// already registered plug-in is not loaded a second time.
							objReflection = AssemblyName.GetAssemblyName(sFile);
							objLoaded = null;
							if (domains.ContainsKey(objReflection.Name))
							{
								objLoaded = ((plugin_funct)domains[objReflection.Name]).assembly;
							}
							else
							{
								objLoaded = Assembly.LoadFile(sFile);
								// Registering with the Objective-C runtime makes the plug-in's
								// exported types, such as window controllers, available to AppKit.
								ObjCRuntime.Runtime.RegisterAssembly(objLoaded);
							}

							plugin_funct objFunct = new plugin_funct();
							string sName = "";
							foreach (object attr in objLoaded.GetCustomAttributes(false))
							{
								if (attr.GetType() == typeof(AssemblyTitleAttribute))
									sName = ((AssemblyTitleAttribute)attr).Title;
							}

							objFunct.name = sName;
							objFunct.obj_name = objLoaded.GetName().Name;
							objFunct.path = sFile;
							objFunct.assembly = objLoaded;
							objFunct.version = objLoaded.GetName().Version.ToString();
							if (!domains.ContainsKey(objLoaded.GetName().Name))
								domains.Add(objLoaded.GetName().Name, objFunct);
						}
						catch (BadImageFormatException)
						{
							// An invalid or incompatible assembly is deleted and a message is
							// queued; if it cannot be deleted, the message tells the user to
							// remove it through the plug-in manager.
							if (objLoaded != null)
							{
								AppDomain.Unload(AppDomain.CurrentDomain);
								objLoaded = null;
							}
							sMessage = "Some of the plug-ins need to be updated to load.  These plug-ins have been automatically removed.  Please use the plug-in manager to download new copies of the plug-ins.";
							try
							{
								File.Delete(sFile);
							}
							catch (Exception)
							{
								sMessage = "Some of the plug-ins need to be updated to load, however, they could not be automatically removed. Open the Plug-in Manager and remove the files from there.";
							}
						}
						catch (Exception ex)
						{
							MessageBox(clsGlobal.global_main_window_object, "An error occurred loading your plug-ins: \n" + ex.ToString());
						}
					}
				}
			}
			catch
			{
			}

			if (sMessage != "")
				MessageBox(clsGlobal.global_main_window_object, sMessage);
		}
        /// <summary>
        /// Entry stored in domains for each plug-in: display name, assembly name, file path, loaded
        /// assembly and version string.
        /// </summary>
        public struct plugin_funct
        {
            public string name;
            public string obj_name;
            public string path;
            public Assembly assembly;
            public string version;

            internal plugin_funct(string pname, string pobj_name, string ppath, Assembly passembly, string pversion = "")
            {
                this.name = pname;
                path = ppath;
                obj_name = pobj_name;
                assembly = passembly;
                version = pversion;
            }
        }

        /// <summary>
        /// Describes an XML conversion: a name, a stylesheet path, start and end formats as
        /// xml_type, two string options and an engine number.
        /// </summary>
        public struct xml_funct
        {
            public string sname;
            public string spath;
            public xml_type start;
            public xml_type end;
            public string toMarc8;
            public string getRemote;
            public int lEngine;

            internal xml_funct(string pname, string ppath, xml_type pstart, xml_type pend, string ptoMarc8, string pgetRemote, int pEngine)
            {
                sname = pname;
                spath = ppath;
                start = pstart;
                end = pend;
                toMarc8 = ptoMarc8;
                getRemote = pgetRemote;
                lEngine = pEngine;
            }
        }

        /// <summary>
        /// Static, so every helpers instance and the rest of the app share one plug-in table, keyed
        /// by assembly name with plugin_funct values.
        /// </summary>
        public static Hashtable domains = new Hashtable();

        /// <summary>
        /// Scans the older plugins folder instead of plugins35. It gets each assembly's name
        /// through a reflection-only load before loading it for real, and otherwise registers
        /// entries the same way LoadPlugins does.
        /// </summary>
        public void LoadPlugins_Old()
        {
			string sMessage = "";
			string sPluginPath = UserDataPath() + "plugins" + Path.DirectorySeparatorChar;
			try
			{
				string[] files = Directory.GetFiles(sPluginPath);
				Assembly objReflection = null;
				Assembly objLoaded = null;
				foreach (string sFile in files)
				{
					if (sFile.EndsWith("dll"))
					{
						try
						{
							objReflection = Assembly.ReflectionOnlyLoadFrom(sFile);
							objLoaded = null;
							if (domains.ContainsKey(objReflection.GetName().Name))
							{
								objLoaded = ((plugin_funct)domains[objReflection.GetName().Name]).assembly;
							}
							else
							{
								objLoaded = Assembly.LoadFile(sFile);
								ObjCRuntime.Runtime.RegisterAssembly(objLoaded);
							}

							plugin_funct objFunct = new plugin_funct();
							string sName = "";
							foreach (object attr in objLoaded.GetCustomAttributes(false))
							{
								if (attr.GetType() == typeof(AssemblyTitleAttribute))
									sName = ((AssemblyTitleAttribute)attr).Title;
							}

							objFunct.name = sName;
							objFunct.obj_name = objLoaded.GetName().Name;
							objFunct.path = sFile;
							objFunct.assembly = objLoaded;
							objFunct.version = objLoaded.GetName().Version.ToString();
							if (!domains.ContainsKey(objLoaded.GetName().Name))
								domains.Add(objLoaded.GetName().Name, objFunct);
						}
						catch (BadImageFormatException)
						{
							if (objLoaded != null)
							{
								AppDomain.Unload(AppDomain.CurrentDomain);
								objLoaded = null;
							}
							sMessage = "Some of the plug-ins need to be updated to load.  These plug-ins have been automatically removed.  Please use the plug-in manager to download new copies of the plug-ins.";
							try
							{
								File.Delete(sFile);
							}
							catch (Exception)
							{
								sMessage = "Some of the plug-ins need to be updated to load, however, they could not be automatically removed. Open the Plug-in Manager and remove the files from there.";
							}
						}
						catch (Exception ex)
						{
							MessageBox(clsGlobal.global_main_window_object, "An error occurred loading your plug-ins: \n" + ex.ToString());
						}
					}
				}
			}
			catch
			{
			}

			if (sMessage != "")
				MessageBox(clsGlobal.global_main_window_object, sMessage);
		}
		#endregion

		#region OCLC
		/// <summary>
		/// This function batch loads matching records...
		/// </summary>
		/// <param name="sSource"></param>
		/// <param name="objM"></param>
		/// <param name="instCode"></param>
		/// <param name="schema"></param>
		/// <param name="holdingsCode"></param>
		/// <param name="objS"></param>
		/// <returns></returns>
		public bool BatchUploadOCLCRecords(string sSource, oclc_api_metadata objM, string instCode, string schema, string holdingsCode, NSTextField objS, out string HTTPResponse, NSCellStateValue pIsDebug = NSCellStateValue.Off)
        {
			string sResponse = "";
			int iRecord = 1;
			int iBufferSize = 8256;
			char[] buffer = new char[iBufferSize];
			int iPos = 0;
			bool bDebug = false;
			frmResultsController objResults = null;

			// Debug mode opens a results window that collects objM.Debug_Info after each request.
			if (pIsDebug == NSCellStateValue.On)
			{
				bDebug = true;
				objResults = new frmResultsController();
				objResults.ShowWindow(clsGlobal.global_main_window_object);
			}

			int iProcessed = 0;
			HTTPResponse = "";
			// Capacity is capped at 150000 characters, so a single record longer than that cap
			// minus one chunk makes Append throw.
			StringBuilder sbData = new StringBuilder(3500, 150000);
			string sRecord = "";
			StreamReader reader = new StreamReader(sSource, Encoding.GetEncoding(1252));
			mengine60.mengine60 objEngine = CreateMARCEngine();
			int iRead = 0;
			int iError = 0;

			while (reader.Peek() > -1)
			{
				iRead = reader.Read(buffer, 0, iBufferSize);
				sbData.Append(buffer, 0, iRead);
				// All records completed by this chunk are handled before the next read; a partial
				// record stays in sbData until its terminator arrives.
				iPos = sbData.ToString().IndexOf('\u001D');
				while (iPos > -1)
				{
					sRecord = sbData.ToString().Substring(0, iPos + 1);
					sRecord = sRecord.Replace("\r\n", "  ");
					sRecord = sRecord.TrimEnd(new char[] { '\0', ' ', '\r', '\n' });
					iError = 0;
					string sXml = objEngine.SingleMARC2MARCXMLStream(sRecord, out iError);
					// An empty conversion result skips the record without counting it, so iRecord
					// counts converted records only.
					if (sXml.Trim().Length > 0)
					{
						iProcessed++;
						if (IsOCLC(sXml))
						{
							// Update path: the leader stays as it is, and the 001 prefix is
							// stripped before sending.
							sXml = FixLDR(sXml, false);
							sXml = RemoveOCLCPrefix(sXml);
							objM.WorldCatUpdateRecord(sXml, instCode, schema, holdingsCode);
							if (bDebug && objResults != null)
								objResults.AppendText(objM.Debug_Info + "\n");
							sResponse = ProcessResponse(objM.LastResponseCode);
							if (!string.IsNullOrEmpty(sResponse))
								HTTPResponse += iRecord.ToString() + "\t" + sResponse + "\n";
						}
						else
						{
							sXml = FixLDR(sXml, true);
							objM.WorldCatAddRecord(sXml, instCode, schema, holdingsCode);
							if (bDebug && objResults != null)
								objResults.AppendText(objM.Debug_Info + "\n");
							sResponse = ProcessResponse(objM.LastResponseCode);
							if (!string.IsNullOrEmpty(sResponse))
								HTTPResponse += iRecord.ToString() + "\t" + sResponse + "\n";
						}
						iRecord++;
						objS.StringValue = "Record #" + iProcessed.ToString() + " has been processed.";
						DoEvents();
					}
					sbData.Remove(0, sRecord.Length);
					iPos = sbData.ToString().IndexOf('\u001D');
				}
			}
			reader.Close();
			return true;
		}

		/// <summary>
		/// This function batch loads non-matching records
		/// </summary>
		/// <param name="sSource"></param>
		/// <param name="objM"></param>
		/// <param name="instCode"></param>
		/// <param name="schema"></param>
		/// <param name="holdingsCode"></param>
		/// <param name="objS"></param>
		/// <returns></returns>
		internal bool BatchUploadLocalOCLCRecords(string sSource, oclc_api_metadata objM, string instCode, string schema, string holdingsCode, NSTextField objS, out string HTTPResponse, NSCellStateValue pIsDebug = NSCellStateValue.Off)
		{
			string sResponse = "";
			int iRecord = 1;
			int iBufferSize = 8256;
			char[] buffer = new char[iBufferSize];
			int iPos = 0;
			bool bDebug = false;

			if (pIsDebug == NSCellStateValue.On)
				bDebug = true;

			frmResultsController objResults = null;
			if (bDebug)
			{
				objResults = new frmResultsController();
				objResults.ShowWindow(clsGlobal.global_main_window_object);
			}

			int iProcessed = 0;
			HTTPResponse = "";
			StringBuilder sbData = new StringBuilder(3500, 150000);
			string sRecord = "";
			StreamReader reader = new StreamReader(sSource, Encoding.GetEncoding(1252));
			mengine60.mengine60 objEngine = CreateMARCEngine();
			int iRead = 0;
			int iError = 0;

			while (reader.Peek() > -1)
			{
				iRead = reader.Read(buffer, 0, iBufferSize);
				sbData.Append(buffer, 0, iRead);
				iPos = sbData.ToString().IndexOf('\u001D');
				while (iPos > -1)
				{
					sRecord = sbData.ToString().Substring(0, iPos + 1);
					sRecord = sRecord.Replace("\r\n", "  ");
					sRecord = sRecord.TrimEnd(new char[] { '\0', ' ', '\r', '\n' });
					iError = 0;
					string sXml = objEngine.SingleMARC2MARCXMLStream(sRecord, out iError);
					if (sXml.Trim().Length > 0)
					{
						iProcessed++;
						if (IsOCLC(sXml))
						{
							sXml = FixLDR(sXml, false);
							sXml = RemoveOCLCPrefix(sXml);
							objM.WorldCatUpdateLocalBibRecord(sXml, instCode, schema, holdingsCode);
							if (bDebug && objResults != null)
								objResults.AppendText(objM.Debug_Info + "\n");
							sResponse = ProcessResponse(objM.LastResponseCode);
							HTTPResponse += iRecord.ToString() + "\t" + sResponse + "\n";
						}
						else
						{
							sXml = FixLDR(sXml, true);
							objM.WorldCatAddLocalBibRecord(sXml, instCode, schema, holdingsCode);
							if (bDebug && objResults != null)
								objResults.AppendText(objM.Debug_Info + "\n");
							sResponse = ProcessResponse(objM.LastResponseCode);
							HTTPResponse += iRecord.ToString() + "\t" + sResponse + "\n";
						}
						iRecord++;
						objS.StringValue = "Record #" + iProcessed.ToString() + " has been processed.";
						DoEvents();
					}
					sbData.Remove(0, sRecord.Length);
					iPos = sbData.ToString().IndexOf('\u001D');
				}
			}
			reader.Close();
			return true;
		}

		/// <summary>
		/// Same record loop. Only records with an 001 field are sent for deletion; other converted
		/// records are counted but sent nowhere. The ocm or ocn prefix is stripped from any element
		/// text that starts with it, not only from the 001.
		/// </summary>
		internal bool BatchDeleteLocalOCLCRecords(string sSource, oclc_api_metadata objM, string instCode, string schema, string holdingsCode, NSTextField objS, out string HTTPResponse)
        {
			string sResponse = "";
			int iRecord = 1;
			int iBufferSize = 8256;
			char[] buffer = new char[iBufferSize];
			int iPos = 0;
			int iProcessed = 0;
			HTTPResponse = "";
			StringBuilder sbData = new StringBuilder(3500, 150000);
			string sRecord = "";
			StreamReader reader = new StreamReader(sSource, Encoding.GetEncoding(1252));
			mengine60.mengine60 objEngine = CreateMARCEngine();
			int iRead = 0;
			int iError = 0;

			while (reader.Peek() > -1)
			{
				iRead = reader.Read(buffer, 0, iBufferSize);
				sbData.Append(buffer, 0, iRead);
				iPos = sbData.ToString().IndexOf('\u001D');
				while (iPos > -1)
				{
					sRecord = sbData.ToString().Substring(0, iPos + 1);
					sRecord = sRecord.Replace("\r\n", "  ");
					sRecord = sRecord.TrimEnd(new char[] { '\0', ' ', '\r', '\n' });
					iError = 0;
					string sXml = objEngine.SingleMARC2MARCXMLStream(sRecord, out iError);
					if (sXml.Trim().Length > 0)
					{
						iProcessed++;
						if (IsOCLC(sXml))
						{
							sXml = FixLDR(sXml, false);
							sXml = sXml.Replace(">ocm", ">").Replace(">ocn", ">");
							objM.WorldCatDeleteLocalBibRecord(sXml, schema, holdingsCode, instCode);
							sResponse = ProcessResponse(objM.LastResponseCode);
							HTTPResponse += iRecord.ToString() + "\t" + sResponse + "\n";
						}
						iRecord++;
						objS.StringValue = "Record #" + iProcessed.ToString() + " has been processed.";
						DoEvents();
					}
					sbData.Remove(0, sRecord.Length);
					iPos = sbData.ToString().IndexOf('\u001D');
				}
			}
			reader.Close();
			return true;
		}


		/// <summary>
		/// Used in OCLC integration to decode the MARC.
		/// </summary>
		/// <param name="sRecord"></param>
		/// <returns></returns>
		public void ProcessBibFrameRecord(string sRecord, StreamWriter writer, bool ck_Marc8, out int lError)
        {
			mengine60.mengine60 objEngine = CreateMARCEngine();
			string sXslt = XSLTPath() + "bibframe2marc.xsl";
			bool bFlag = false;
			string sMarcXml = "";
			cxmlini.GetSettings(XMLPath(), "xslt", "marcxml", "", ref sMarcXml);

			int iResult = 0;
			string sInputFile = GenerateTempFile();
			string sOutputFile = GenerateTempFile();
			File.WriteAllText(sInputFile, sRecord, new UTF8Encoding(false));

			if (ck_Marc8)
				iResult = objEngine.ReadXMLtoMARC(ref sInputFile, ref sOutputFile, ref sXslt, ref sMarcXml, bFlag, out lError, 3, null);
			else
				iResult = objEngine.ReadXMLtoMARC(ref sInputFile, ref sOutputFile, ref sXslt, ref sMarcXml, bFlag, out lError, 1, null);

			if (iResult >= 0)
			{
				// The converted output is read as Windows-1252 text before being written on.
				string sMarc = File.ReadAllText(sOutputFile, Encoding.GetEncoding(1252));
				writer.Write(sMarc);
			}

			try
			{
				if (File.Exists(sInputFile))
					File.Delete(sInputFile);
			}
			catch
			{
			}

			try
			{
				if (File.Exists(sOutputFile))
					File.Delete(sOutputFile);
			}
			catch
			{
			}
		}

		//     Uses a string reader to process the XML for the response code.  This gives us all the data possible out of
		//     OCLC, which has a habit of adding new response codes to their processes that aren't documented.
		// Parameters:
		//   p: OCLC's response data
		//
		// Returns:
		//     Any identified response code or message.
		private string ProcessResponse(string p)
		{
			try
			{
				XmlTextReader reader = new XmlTextReader(new StringReader(p));
				reader.XmlResolver = null;
				string sResponse = "";
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.LocalName == "id")
						{
							sResponse = reader.ReadString().Trim();
							break;
						}

						if (reader.Name == "oclc:error")
						{
							while (reader.Read())
							{
								if (reader.Name == "oclc:code")
									sResponse = reader.ReadString().Trim();
								else if (reader.Name == "oclc:message")
									sResponse = sResponse + ": " + reader.ReadString().Trim();
								else if (reader.Name == "message")
									sResponse = sResponse + ": " + reader.ReadString().Trim();

								if (reader.LocalName == "id")
									break;
							}
						}
						else
						{
							if (reader.LocalName == "oclc:message")
							{
								sResponse = reader.ReadString().Trim();
								break;
							}
							if (reader.LocalName == "message")
							{
								sResponse = reader.ReadString().Trim();
								break;
							}
						}
					}
				}
				reader.Close();
				return sResponse;
			}
			catch (Exception ex)
			{
				if (p.Trim().Length == 0)
					return "Response code returned was empty...ensure the resource uploaded";

				MessageBox(clsGlobal.global_main_window_object, "For Debugging -- OCLC Response Data attempting to process: \n" + p + "\n\nXML Processing Error Info if Available: \n" + ex.ToString());
				return "";
			}
		}


		//     There are some instances of OCLC records that are marked as inappropriate because
		//     they think they should have an OCLC number in the 001.  In order to upload some
		//     of these records, we need to remove the ocm/ocn/ones, etc. in order to get the
		//     correct response code.
		// Parameters:
		//   sxml_record:
		//     OCLCRecord that needs to be checked
		//
		// Returns:
		//     remove OCLC prefix
		private string RemoveOCLCPrefix(string sxml_record)
		{
			try
			{
				XmlDocument objDoc = new XmlDocument();
				objDoc.XmlResolver = null;
				XmlNamespaceManager nsManager = new XmlNamespaceManager(objDoc.NameTable);
				nsManager.AddNamespace("marc", "http://www.loc.gov/MARC21/slim");
				objDoc.LoadXml(sxml_record);

				XmlNode node = objDoc.SelectSingleNode("marc:record/marc:controlfield[@tag='001']", nsManager);
				if (node == null)
					return sxml_record;

				node.InnerText = node.InnerText.Replace("ocm", "").Replace("ocn", "").Replace("on", "");
				return objDoc.InnerXml;
			}
			catch
			{
				return sxml_record;
			}
		}


		/// <summary>
		/// When bnew is true, sets leader position 5, the record status, to n; e.g. 00714cam
		/// a2200205 a 4500 becomes 00714nam a2200205 a 4500. With bnew false the record is only
		/// parsed and reserialized. A leader shorter than six characters throws and the input is
		/// returned.
		/// </summary>
		private string FixLDR(string sxml_record, bool bnew)
		{
			try
			{
				XmlDocument objDoc = new XmlDocument();
				objDoc.XmlResolver = null;
				XmlNamespaceManager nsManager = new XmlNamespaceManager(objDoc.NameTable);
				nsManager.AddNamespace("marc", "http://www.loc.gov/MARC21/slim");
				objDoc.LoadXml(sxml_record);

				XmlNode node = objDoc.SelectSingleNode("marc:record/marc:leader", nsManager);
				if (node == null)
					return sxml_record;

				if (bnew)
					node.InnerText = node.InnerText.Substring(0, 5) + "n" + node.InnerText.Substring(6);

				return objDoc.InnerXml;
			}
			catch
			{
				return sxml_record;
			}
		}

		//     See if the record contains an OCLC number.
		// Parameters:
		//   sxml_record:
		//
		// Returns:
		//     True if it does, false if it doesn't.
		private bool IsOCLC(string sxml_record)
		{
			try
			{
				XmlDocument objDoc = new XmlDocument() { XmlResolver = null };
				XmlNamespaceManager nsManager = new XmlNamespaceManager(objDoc.NameTable);
				nsManager.AddNamespace("marc", "http://www.loc.gov/MARC21/slim");
				objDoc.LoadXml(sxml_record);

				if (objDoc.SelectSingleNode("marc:record/marc:controlfield[@tag = '001']", nsManager) == null)
					return false;

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}


		/// <summary>
		/// Function that loads the current OCLC profile.
		/// </summary>
		/// <param name="objMain"></param>
		/// <returns></returns>
		public oclc_profile LoadCurrentOCLCProfile(string sprofile = "")
		{
			oclc_profile objProfile = new oclc_profile();
			string sValue = "";

			if (string.IsNullOrEmpty(sprofile))
				cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", "default_profile", "default", ref sprofile);

			objProfile.current_profile = sprofile;

			string sPrefix = "";
			if (sprofile != "default")
				sPrefix = sprofile + "_";

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "searchkey", "", ref sValue);
			objProfile.search_key = Decrypt(sValue, PASSWORD_CIPHER);

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "metadatakey", "", ref sValue);
			objProfile.metadata_key = Decrypt(sValue, PASSWORD_CIPHER);

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "secretkey", "", ref sValue);
			objProfile.secret_key = Decrypt(sValue, PASSWORD_CIPHER);

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "principalID", "", ref sValue);
			objProfile.principalID = Decrypt(sValue, PASSWORD_CIPHER);

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "principalIDNS", "", ref sValue);
			objProfile.principalDNS = Decrypt(sValue, PASSWORD_CIPHER);

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "instcode", "", ref sValue);
			objProfile.inst_code = sValue;

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "holdingscode", "", ref sValue);
			objProfile.holdings_code = sValue;

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "affil_inst_code", "", ref sValue);
			// The affiliate code falls back to the institution code when unset.
			if (!string.IsNullOrEmpty(sValue))
				objProfile.affiliate_code = sValue;
			else
				objProfile.affiliate_code = objProfile.inst_code;

			cxmlini.GetSettings(IntegrationConfigPath(), "oclcapi", sPrefix + "schema", "Library Of Congress", ref sValue);
			// Removes each space before a letter and uppercases that letter, so the default
			// "Library Of Congress" becomes "LibraryOfCongress".
			objProfile.schema = Regex.Replace(sValue, " ([a-zA-Z])", m => m.ToString().ToUpper().TrimStart());

			return objProfile;
		}

		/// <summary>
		/// Settings returned by LoadCurrentOCLCProfile; the key, secret and principal fields hold
		/// already-decrypted values.
		/// </summary>
		public struct oclc_profile
		{
			public string current_profile;
			public string search_key;
			public string metadata_key;
			public string secret_key;
			public string principalID;
			public string principalDNS;
			public string inst_code;
			public string affiliate_code;
			public string schema;
			public string holdings_code;
		}
		#endregion


		#region Engine
		/// <summary>
		/// Determines whether a file exists...if it does, creates a numbered
		/// file until a non-used number is used (i.e., export.mrc => export(1).mrc).
		/// 
		/// 6/7/16 Updated because the original approach failed to deliver updated file
		/// states causing file not found errors.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public string NextAvailableFilename(string path)
        {
			if (!File.Exists(path))
				return path;

			if (Path.HasExtension(path))
				return GetNextFilename(path.Insert(path.LastIndexOf(Path.GetExtension(path)), numberPattern));

			return GetNextFilename(path + numberPattern);
		}

		/// <summary>
		/// Finds a free index by doubling, then bisecting, in about 2·log2(n) existence checks,
		/// assuming used indices run contiguously from 1. E.g. with export (1) to (5) existing, max
		/// grows 2, 4, 8, bisection checks 6 then 5, and export (6).mrc is returned.
		/// </summary>
		private string GetNextFilename(string pattern)
		{
			string tmp = string.Format(pattern, 1);
			// A pattern without {0} formats to itself and the search could never find a free name,
			// so it is rejected up front.
			if (tmp == pattern)
				throw new ArgumentException("The pattern must include an index place-holder", "pattern");

			if (!File.Exists(tmp))
				return tmp;

			int min = 1;
			int max = 2;

			while (File.Exists(string.Format(pattern, max)))
			{
				min = max;
				max *= 2;
			}

			while (max != min + 1)
			{
				int pivot = (max + min) / 2;
				if (File.Exists(string.Format(pattern, pivot)))
					min = pivot;
				else
					max = pivot;
			}

			return string.Format(pattern, max);
		}


		#endregion


		#region TempFileCleaningUp
		/// <summary>
		/// Shared by all instances; GenerateTempFile registers every temp file here so that one
		/// cleanup call can remove them all.
		/// </summary>
		public static TempFileCollection TmpColl = new TempFileCollection();
		#endregion

		public enum XMLTYPES
		{
			none = 0,
			mods3 = 1,
			dc = 2,
			marc21xml = 3,
			unknown = 4
		}

		/// <summary>
		/// Result returned by Check4Z3950.
		/// </summary>
		public enum YAZ_STATUS
		{
			installed = 0,
			missing = 1,
			not_universal = 2
		}

		/// <summary>
		/// Format kinds used for the start and end fields of xml_funct.
		/// </summary>
		public enum xml_type
		{
			marc = 0,
			xmlmarc = 1,
			other = 2,
			json = 3
		}

    }
}
