/*
 * Converts a MARC file record by record, using a stylesheet chosen by name from a list read at
 * load time from marcflavors.txt. Processing first has ReadMARCXML write the source into a
 * temporary file, which is then read as XML. Each record element is wrapped as a one-record
 * collection, transformed with the chosen stylesheet, and appended to the destination. A
 * destination ending in .mrc also goes through ReadMARCXMLtoMARC. The open and save buttons only
 * fill the source and destination paths that processing later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AppKit;
using Foundation;
using System.Xml;

namespace Mac_MarcEdit
{
    public partial class frmUnimarcController : NSWindowController
    {
        /// <summary>
        /// Maps each format name shown in cmbSelectFormat to a stylesheet file name that is
        /// appended to the XSLT folder path. It is filled only in AwakeFromNib, and the first line
        /// for a given name wins.
        /// </summary>
        Dictionary<string, string> transform_rules = new Dictionary<string, string>();

        public frmUnimarcController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public frmUnimarcController(NSCoder coder) : base(coder) { }

        public frmUnimarcController() : base("frmUnimarc") {}

        /// <summary>
        /// Styles the window, wires the handlers, then fills the format list. When the config
        /// folder has no marcflavors.txt, the copy in the configs folder under ShadowPath is copied
        /// there first; an existing copy is never replaced. Any error while reading the list is
        /// swallowed, leaving the dropdown with whatever was read up to that point.
        /// </summary>
        public override void AwakeFromNib()
        {
            this.Window.BackgroundColor = NSColor.White;
            base.AwakeFromNib();
            boxOptions.FillColor = NSColor.FromRgb(255, 250, 205);
            this.cmdClose.Activated += CmdClose_Activated;
            this.cmdProcess.Activated += CmdProcess_Activated;
            this.cmdOpen.Activated += CmdOpen_Activated;
            this.cmdSave.Activated += CmdSave_Activated;
            this.cmbSelectFormat.Activated += CmbSelectFormat_Activated;

            //GetData
            var h = new helpers();
            if(!File.Exists(h.ConfigPath() + "marcflavors.txt"))
            {
                File.Copy(h.ShadowPath() 
                          + "configs" 
                          + Path.DirectorySeparatorChar
                          + "marcflavors.txt", 
                          h.ConfigPath() + "marcflavors.txt", true);
            }

            try
            {
                using(var sr = new StreamReader(h.ConfigPath() + "marcflavors.txt", new UTF8Encoding(false), true))
                {
                    // Each non-blank line is "name<TAB>stylesheet"; a line without a tab is
                    // skipped.
                    while (sr.Peek() > -1)
                    {
                        string strLine = sr.ReadLine();
                        if (strLine.Trim().Length > 0)
                        {
                            string[] s = strLine.Split("\t".ToCharArray());
                            // For "A<TAB>a.xsl<TAB>x" only the first two fields are used; a
                            // repeated name keeps its first stylesheet and is not listed twice.
                            if (s.Length > 1 && !this.transform_rules.ContainsKey(s[0]))
                            {
                                this.cmbSelectFormat.Add(NSObject.FromObject(s[0]));
                                this.transform_rules.Add(s[0], s[1]);
                            }
                        }
                    }
                }
            }
            catch 
            {
            }
            h.SizeLabels(this.Window, null);
        }

        private void CmbSelectFormat_Activated(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Asks for a destination file, starting in the folder saved under "save" (the shared
        /// documents folder by default), and puts the chosen path into txtDest; nothing is written
        /// until processing runs.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            string f = "";
            string m = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref m);
            f = h.SaveDialog(this.Window, "Save File", m, new string[] { "mrc", "*.*" });
            txtDest.StringValue = f;
        }

        /// <summary>
        /// Asks for a source file, starting in the folder saved under "open", and puts the returned
        /// path into txtSource, which processing later checks with File.Exists.
        /// </summary>
        private void CmdOpen_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            string f = "";
            string m = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "open", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref m);
            f = h.OpenDialog(this, "Open File", m, new string[] { "mrc", "*.*" }, true);
            txtSource.StringValue = f;
        }

        /// <summary>
        /// Requires a format name that is a key in transform_rules, then checks that the source
        /// file exists. ReadMARCXML must report a positive count for any record work to happen;
        /// otherwise nothing is written and the final message reports 0 records.
        /// </summary>
        private void CmdProcess_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            if (this.cmbSelectFormat.StringValue.Trim().Length <= 0 || !this.transform_rules.ContainsKey(this.cmbSelectFormat.StringValue))
            {
                h.MessageBox(this, "Translation must be selected from the dropdown box.", "", false, false);
                return;
            }
            var objMarc = h.CreateMARCEngine();
            int outInt;
            int cnt = 0;
            string strSource = this.txtSource.StringValue;
            string strDest = this.txtDest.StringValue;
            string strTempFile = h.GenerateTempFile();
            lbStatus.Hidden = false;

            if (!File.Exists(strSource))
            {
                h.MessageBox(this, "Source File doesn't exists", "", false, false);
                return;
            }

            if (objMarc.ReadMARCXML(ref strSource, ref strTempFile, true, out outInt) > 0)
            {
                var tmpEncoder = new UTF8Encoding(false);
                StreamWriter objSW;
                XmlTextReader objReader;
                // If either the writer or the reader fails to open, the full exception text is
                // shown and the run ends without the final count message.
                try
                {
                    objSW = new StreamWriter(strDest, false, tmpEncoder);
                    objReader = new XmlTextReader(strTempFile);
                    objReader.XmlResolver = null;
                }
                catch (Exception ex)
                { 
                    h.MessageBox(this, ex.ToString(), "", false, false);
                    return;
                }

                try
                {
                    while (objReader.Read())
                    {
                        if (objReader.NodeType == XmlNodeType.Element && objReader.LocalName == "record")
                        {
                            // ReadOuterXml returns the whole record element, nested fields
                            // included, and moves the reader past it.
                            var o = objReader.ReadOuterXml();
                            // The record's own marc namespace declaration is removed and declared
                            // once on the wrapping collection, so each transform sees a one-record
                            // document with a single declaration.
                            o = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><marc:collection xmlns:marc=\"http://www.loc.gov/MARC21/slim\">" + 
                                o.Replace("xmlns:marc=\"http://www.loc.gov/MARC21/slim\"","") + 
                                " </marc:collection> "; 
                            string strConverted = "";
                            // A ".mrc" destination is run through the stylesheet and then
                            // converted to binary MARC; any other extension gets a plain XML-to-XML
                            // stylesheet transform.
                            if (strDest.ToLower().EndsWith(".mrc"))
                            {
                                // The record is transformed by ReadMARCXMLStreamtoMnemonic with
                                // the chosen stylesheet and written to one temp file.
                                // ReadMARCXMLtoMARC turns that into a second temp file, and the
                                // second file's text is what gets appended to the destination.
                                strConverted = objMarc.ReadMARCXMLStreamtoMnemonic(o, h.XSLTPath() + this.transform_rules[this.cmbSelectFormat.StringValue], false, out outInt, 2);
                                string strTempFile1 = h.GenerateTempFile();
                                var tmpStream = new StreamWriter(strTempFile1, false, new UTF8Encoding(false));
                                tmpStream.Write(strConverted);
                                tmpStream.Close();

                                string strTempFile2 = h.GenerateTempFile();
                                objMarc.ReadMARCXMLtoMARC(ref strTempFile1, ref strTempFile2, out outInt);

                                StreamReader tmpReader = new StreamReader(strTempFile2, new UTF8Encoding(false), false);
                                string strWrite = tmpReader.ReadToEnd();
                                tmpReader.Close();

                                // Temporary files are deleted with errors ignored, so a failed
                                // delete does not stop the run.
                                try
                                {
                                    File.Delete(strTempFile1);
                                }
                                catch
                                { }

                                try
                                {
                                    File.Delete(strTempFile2);
                                }
                                catch
                                { }
                                objSW.Write(strWrite);
                            }
                            else
                            {
                                string strTemp1 = h.GenerateTempFile();
                                var tmpStream = new StreamWriter(strTemp1, false, new UTF8Encoding(false));
                                tmpStream.Write(o);
                                tmpStream.Close();

                                // ReadXMLtoXML works file to file, so the record is written to
                                // strTemp1 and the output is read back from strTemp2 before being
                                // appended.
                                string strTemp2 = h.GenerateTempFile();
                                string strXSLTPath = h.XSLTPath() + this.transform_rules[this.cmbSelectFormat.StringValue];
                                int i = 0;
                                objMarc.ReadXMLtoXML(ref strTemp1, ref strTemp2, ref strXSLTPath, out i, null);


                                StreamReader tmpReader = new StreamReader(strTemp2, new UTF8Encoding(false), false);
                                string strWrite = tmpReader.ReadToEnd();
                                tmpReader.Close();

                                try
                                {
                                    File.Delete(strTemp1);
                                }
                                catch { }

                                try
                                {
                                    File.Delete(strTemp2);
                                }
                                catch { }

                                objSW.Write(strWrite);

                            }
                            // The counter and status label update once per record, e.g.
                            // "Processing Record #3" after the third, and DoEvents follows each
                            // update.
                            cnt += 1;
                            lbStatus.StringValue = "Processing Record #" + cnt.ToString();
                            h.DoEvents();
                        }
                    }
                    objSW.Close();
                    objReader.Close();
                }

                catch (Exception ex)
                {
                    // On an exception both streams are closed, each with its own errors ignored,
                    // and the exception text is shown; records written before the failure remain
                    // in the destination.
                    if (objSW != null)
                    {
                        try
                        {
                            objSW.Close();
                        }
                        catch { }
                    }
                    if (objReader != null)
                    {
                        try
                        {
                            objReader.Close();
                        }
                        catch { }
                    }

                    h.MessageBox(this, ex.ToString(), "", false, false);
                    
                }
            }

            // Runs after every path through processing except the early returns, removing the
            // intermediate file written by ReadMARCXML.
            try
            {
                File.Delete(strTempFile);
            }
            catch
            { }
            lbStatus.StringValue = "Finished";
            // The final message reports cnt, so three converted records give "3 records have been
            // processed."; the status label is then hidden and cleared.
            h.MessageBox(this, cnt.ToString() + " records have been processed.", "", false, false);
            this.lbStatus.Hidden = true;
            lbStatus.StringValue = "";
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Strongly typed window accessor
        /// <summary>
        /// Casts base.Window to frmUnimarc; the nib loaded by the parameterless constructor has to
        /// supply a window of that class, or the cast throws.
        /// </summary>
        public new frmUnimarc Window
        {
            get
            {
                return (frmUnimarc)base.Window;
            }
        }
        #endregion

    }
}
