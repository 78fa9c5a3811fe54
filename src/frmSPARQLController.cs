/*
 * Runs a SPARQL query window. The user gives an endpoint (a web address or, with the local-file
 * box ticked, a path to an rdf, nt or ttl file), a query and an output format. The search button
 * passes these to a melinked_data.sparql object that is created on first use and then kept in
 * objS. The open-local-file handler loads its file through that same object. The examples list
 * fills in endpoint, query and format together, the references list opens reading pages, and the
 * save button writes whatever text the results view holds.
 */
using System;
using System.IO;
using AppKit;
using Foundation;


namespace Mac_MarcEdit
{
    public partial class frmSPARQLController : NSWindowController
    {
        /// <summary>
        /// Both the search and the local-file handlers create this lazily and reuse it afterwards,
        /// so they work on one instance and read its LastError after failures.
        /// </summary>
        private melinked_data.sparql objS;
        #region Constructors

        // Called when created from unmanaged code
        public frmSPARQLController(IntPtr handle) : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public frmSPARQLController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public frmSPARQLController() : base("frmSPARQL")
        {
        }

        #endregion

        //strongly typed window accessor
        public new frmSPARQL Window
        {
            get
            {
                // Casts the base window; an InvalidCastException follows if the nib supplies a
                // window of another class.
                return (frmSPARQL)base.Window;
            }
        }

        /// <summary>
        /// Colours the window and the samples box, hooks every button, combo box and checkbox to
        /// its handler, then sizes labels through helpers. Handlers are attached here and nowhere
        /// else, so a control added to the nib does nothing until it is wired in this method.
        /// </summary>
        public override void AwakeFromNib()
        {
            this.Window.BackgroundColor = NSColor.White;
            boxSamples.FillColor = NSColor.FromRgb(255, 250, 205);
            base.AwakeFromNib();
            cmdClose.Activated += CmdClose_Activated;
            cmdSearch.Activated += CmdSearch_Activated;
            cmdSave.Activated += CmdSave_Activated;
            cmbExamples.SelectionChanged += CmbExamples_SelectionChanged;
            cmbSparqlReferences.SelectionChanged += CmbSparqlReferences_SelectionChanged;
            cmbOutput.SelectionChanged += CmbOutput_SelectionChanged;
            cmdOpenLocalFile.Activated += CmdOpenLocalFile_Activated;
            ckUseLocalFile.Activated += CkUseLocalFile_Activated;
            var h = new helpers();
            h.SizeLabels(this.Window, null);
        }

        /// <summary>
        /// Acts only while the second example (index 1) is selected. Picking an output format then
        /// swaps the endpoint to that example's address for the matching format; output index 2,
        /// for example, gives the address ending in .csv. Any other example, or an output index
        /// above 3, leaves the endpoint untouched.
        /// </summary>
        private void CmbOutput_SelectionChanged(object sender, EventArgs e)
        {
            if (cmbExamples.SelectedIndex != 1)
                return;

            switch(cmbOutput.SelectedIndex)
            {
                case 0:
                    this.txtEndpoint.StringValue = "http://vocab.getty.edu/sparql.json";
                    break;
                case 1:
                    this.txtEndpoint.StringValue = "http://vocab.getty.edu/sparql.xml";
                    break;
                case 2:
                    this.txtEndpoint.StringValue = "http://vocab.getty.edu/sparql.csv";
                    break;
                case 3:
                    this.txtEndpoint.StringValue = "http://vocab.getty.edu/sparql.rdf";
                    break;
            }

        }

        /// <summary>
        /// Lets the user pick an rdf, nt or ttl file, puts its path in the endpoint field, and
        /// loads it into the shared sparql object while a status window is shown. On success the
        /// label shows the triple count for that path, e.g. "1200 Triples Loaded."; on failure the
        /// object's LastError goes to the results view. The status window is closed in both cases.
        /// </summary>
        private void CmdOpenLocalFile_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            string[] f = null;
            f = new string[3] { "rdf", "nt", "ttl" };
            string sFile = h.OpenDialog((NSObject)sender, "Open File", "", f, true);
            // A cancelled dialog leaves the endpoint and the loaded store as they were.
            if (sFile.Trim().Length == 0)
            {
                return;
            }
            // The status label is cleared only after a file is chosen, so the previous count
            // disappears just before the new load.
            lbLocalStatus.StringValue = "";
            this.txtEndpoint.StringValue = sFile;
            var frm = new frmStatusController();

            frm.Window.Center();
            frm.LoadWindow();
            frm.ShowWindow(this);
            frm.SetStatus("Loading Local File...Please wait.");
            // The load below runs synchronously on this thread, so DoEvents is called first, after
            // the status text has been set.
            h.DoEvents();
            if (this.objS == null)
            {
                this.objS = new melinked_data.sparql();
            }

            if (this.objS.LoadLocalTripleStore(txtEndpoint.StringValue) == false)
            {
                this.txtResults.Value = objS.LastError;
            }
            else
            {
                lbLocalStatus.StringValue = objS.TripleCount(txtEndpoint.StringValue).ToString() + " Triples Loaded.";
            }
            frm.Close();
        }

        /// <summary>
        /// Writes the results view's text to a chosen file, overwriting it; the dialog starts in
        /// the folder stored under the "save" setting. A cancelled dialog (blank name) writes
        /// nothing, and a write error is shown in a message box instead of propagating.
        /// </summary>
        private void CmdSave_Activated(object sender, EventArgs e)
        {
            var h = new helpers();
            string f = "";
            string m = "";
            cxmlini.GetSettings(h.XMLPath(), "settings", "save", "", ref m);
            f = h.SaveDialog(this.Window, "Save File", m, new string[] { "xml", "json", "csv" });
            if (f.Trim().Length > 0)
            {
                try
                {
                    StreamWriter objSW = new StreamWriter(f, false);
                    objSW.Write(this.txtResults.Value);
                    objSW.Close();
                }
                catch (Exception ex)
                {
                    h.MessageBox(this, ex.Message, "", false, false);
                    return; 
                }
            }
        }

        /// <summary>
        /// Shows the open-local-file button only while the checkbox is on; unticking hides it but
        /// leaves the endpoint text and objS as they are.
        /// </summary>
        private void CkUseLocalFile_Activated(object sender, EventArgs e)
        {
            if (this.ckUseLocalFile.State == NSCellStateValue.On)
            {
                cmdOpenLocalFile.Hidden = false;
                return;
            }
            this.cmdOpenLocalFile.Hidden = true;
        }

        /// <summary>
        /// Opens one of four reference pages in the system viewer, chosen by list index; any other
        /// index does nothing.
        /// </summary>
        private void CmbSparqlReferences_SelectionChanged(object sender, EventArgs e)
        {

            switch(this.cmbSparqlReferences.SelectedIndex)
            {
                case 0:
                    new helpers().OpenInSystemViewer("http://www.w3.org/TR/rdf-sparql-query");
                    break;
                case 1:
                    new helpers().OpenInSystemViewer("http://www.w3.org/wiki/SparqlEndpoints");
                    break;
                case 2:
                    new helpers().OpenInSystemViewer("http://www.w3.org/wiki/SPARQL");
                    break;
                case 3:
                    new helpers().OpenInSystemViewer("https://www.cambridgesemantics.com/blog/semantic-university/");
                    break;
            }

        }

        /// <summary>
        /// Fills endpoint, query, output format and summary label for one of three canned examples;
        /// other indexes change nothing. Each query literal has its '+' signs turned into spaces
        /// first and is then percent-decoded, so "a+b%20c" becomes "a b c"; a literal plus sign
        /// would have to be written as %2B to survive.
        /// </summary>
        private void CmbExamples_SelectionChanged(object sender, EventArgs e)
        {

            switch(this.cmbExamples.SelectedIndex)
            {
                case 0:
                    txtEndpoint.StringValue = "http://id.nlm.nih.gov/mesh/sparql?inference=true";
                    txtQuery.Value = Uri.UnescapeDataString("PREFIX+rdf%3A+%3Chttp%3A%2F%2Fwww.w3.org%2F1999%2F02%2F22-rdf-syntax-ns%23%3E%0D%0APREFIX+rdfs%3A+%3Chttp%3A%2F%2Fwww.w3.org%2F2000%2F01%2Frdf-schema%23%3E%0D%0APREFIX+meshv%3A+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%2Fvocab%23%3E%0D%0APREFIX+mesh%3A+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%2F%3E%0D%0A%0D%0ASELECT+*%0D%0AFROM+%3Chttp%3A%2F%2Fid.nlm.nih.gov%2Fmesh%3E%0D%0AWHERE+%7B%0D%0A++%3Fd+a+meshv%3ADescriptor+.%0D%0A++%3Fd+rdfs%3Alabel+%22Influenza,+Human%22%40en%0D%0A+++++%0D%0A%7D+%0D%0A".Replace("+", " "));
                    this.cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "MESH query for Influenza, Human";
                    break;
                case 1:
                    this.txtEndpoint.StringValue = "http://vocab.getty.edu/sparql.json";
                    this.txtQuery.Value = Uri.UnescapeDataString("select%20%3FSubject%20%3FTerm%20%3FParents%20%3FScopeNote%20%7B%0A%20%20%3FSubject%20a%20skos%3AConcept%3B%20luc%3Aterm%20%27%20%22copper%20sulfate%22%20%27%3B%0A%20%20%20%20%20gvp%3AprefLabelGVP%20%5Bxl%3AliteralForm%20%3FTerm%5D.%0A%20%20optional%20%7B%3FSubject%20gvp%3AparentStringAbbrev%20%3FParents%7D%0A%20%20optional%20%7B%3FSubject%20skos%3AscopeNote%20%5Bdct%3Alanguage%20gvp_lang%3Aen%3B%20rdf%3Avalue%20%3FScopeNote%5D%7D%7D".Replace("+", " "));
                    this.cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "Getty query for copper sulfate";
                    break;
                case 2:
                    this.txtEndpoint.StringValue = "http://id.ndl.go.jp/auth/ndla";
                    txtQuery.Value = Uri.UnescapeDataString("PREFIX%20rdfs%3A%20%3Chttp%3A%2F%2Fwww.w3.org%2F2000%2F01%2Frdf-schema%23%3E%20%0APREFIX%20xl%3A%20%3Chttp%3A%2F%2Fwww.w3.org%2F2008%2F05%2Fskos-xl%23%3E%0ASELECT%20%3Fsubj%20WHERE%20%7B%20%0A%20%7B%3Fsubj%20rdfs%3Alabel%20%3Fheading%7D%20UNION%0A%20%7B%3Fsubj%20xl%3AaltLabel%20%5B%20xl%3AliteralForm%20%3Fheading%5D%7D%0A%20filter%20(%3Fheading%20%3D%20%22%E8%BB%8D%E4%BA%8B%E5%9F%BA%E5%9C%B0%22)%0A%20%7D".Replace("+", " "));
                    this.cmbOutput.SelectItem(0);
                    lbSummary.StringValue = "Query for: 軍事基地";
                    break;
            }
        }

        /// <summary>
        /// Validates input in a fixed order (non-blank endpoint, non-blank query, an existing file
        /// when the local box is on, then a parsable absolute Uri) and stops at the first failure
        /// with a message box. It then maps the output list's text to a result format, sends the
        /// request through the shared object, and fills the results view from the returned tuple.
        /// </summary>
        private void CmdSearch_Activated(object sender, EventArgs e)
        {
            // Clears the local triple count so it does not sit beside the results of this search.
            lbLocalStatus.StringValue = "";
            helpers objHelp = new helpers();
            if (this.txtEndpoint.StringValue.Trim().Length == 0)
            {
                objHelp.MessageBox(this, "You must define a valid SPARQL Endpoint.  Quitting.", "", false, false);
                return;
            }

            if (String.IsNullOrWhiteSpace(this.txtQuery.Value))
            {
                objHelp.MessageBox(this, "You must define a valid SPARQL Query. Quitting.", "", false, false);
                return;
            }


            // With the box ticked the endpoint field is treated as a file path, and File.Exists is
            // checked before the Uri test so a missing file gets its own message.
            if (this.ckUseLocalFile.State == NSCellStateValue.On && !File.Exists(this.txtEndpoint.StringValue))
            {
                objHelp.MessageBox(this, "The specified local file does not appear to exist.", "", false, false);
                return;
            }

            // A relative path or other text that is not an absolute Uri is refused.
            Uri objUri;
            if (!Uri.TryCreate(this.txtEndpoint.StringValue, UriKind.Absolute, out objUri))
            {
                objHelp.MessageBox(this, "You must define a valid SPARQL Endpoint.  Quitting.", "", false, false);
                return;
            }
            string SparqlQuery = this.txtQuery.Value;
            txtResults.Value = "";
            melinked_data.sparql.RESULT_FORMATS out_format;

            // The match ignores case, so "CSV" and "csv" both select CSV; any text not listed,
            // including an empty box, falls back to JSON.
            switch(this.cmbOutput.StringValue.ToLower())
            {
                case "csv":
                    out_format = melinked_data.sparql.RESULT_FORMATS.CSV;
                    break;
                case "xml":
                    out_format = melinked_data.sparql.RESULT_FORMATS.XML;
                    break;
                case "json":
                    out_format = melinked_data.sparql.RESULT_FORMATS.JSON;
                    break;
                case "rdf":
                    out_format = melinked_data.sparql.RESULT_FORMATS.RDF;
                    break;
                default:
                    out_format = melinked_data.sparql.RESULT_FORMATS.JSON;
                    break;
            }
            // The local-file handler may already have created this object, in which case the same
            // instance is used for the request.
            if (this.objS == null)
            {
                this.objS = new melinked_data.sparql();
            }

            // The result is chosen in this order: a non-empty Item1 is shown as is; otherwise
            // Item3 is shown when Item2 is true; otherwise the object's LastError is shown.
            Tuple<string, bool,string, melinked_data.sparql.RESULT_FORMATS > objT = this.objS.SqarqlRequest(objUri, SparqlQuery, out_format);
            if (!String.IsNullOrEmpty(objT.Item1))
            {
                this.txtResults.Value = objT.Item1;

                return;
            }

            if (objT.Item2 == true)
            {
                this.txtResults.Value = objT.Item3;
                
                return;
            }
            this.txtResults.Value = this.objS.LastError;
        }

        /// <summary>
        /// Uses reflection on non-public UriParser members to change how http and https addresses
        /// are parsed, then calls SetUpdatableFlags with 0 on the http parser. It returns without
        /// changes when GetSyntax cannot be found, and skips the flag loop when m_Flags is missing,
        /// so it does nothing where the runtime lacks those members.
        /// </summary>
        private void LeaveDotsAndSlashesEscaped()
        {
            var m_Syntax = typeof(UriParser).GetMethod("GetSyntax", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (m_Syntax == null)
            {
                return;
            }
            // find out if installed sheme override of the http/https procesing toggle it to donot un-escape the "/" character 0x2F \ %2F
            var getSyntaxMethod = typeof(UriParser).GetMethod("GetSyntax", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var fieldInfo = typeof(UriParser).GetField("m_Flags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (getSyntaxMethod != null && fieldInfo != null)
            {
                foreach (var schemeName in new string[] { "http", "https" })
                {
                    UriParser parser = (UriParser)getSyntaxMethod.Invoke(null, new object[] { schemeName });
                    if (parser != null)
                    {
                        int flagValue = (int)fieldInfo.GetValue(parser);
                        // Auto unescap is found
                        if ((flagValue & 0x1000000) != 0)
                            fieldInfo.SetValue(parser, flagValue & ~0x1000000);
                    }
                }
            }
            // This second step runs even when m_Flags was not found; only a missing
            // SetUpdatableFlags method ends it early.
            var uriParser = m_Syntax.Invoke(null, new object[] { "http" });
            var m_SetUpdatableFlags = uriParser.GetType().GetMethod("SetUpdatableFlags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (m_SetUpdatableFlags == null)
            {
                return;
            }
            m_SetUpdatableFlags.Invoke(uriParser, new object[] { 0 });
        }

        /// <summary>
        /// Fetches the address and returns the trimmed response body decoded as code page 1252. Any
        /// exception, including a timeout or an address whose request is not an HttpWebRequest,
        /// returns an empty string instead.
        /// </summary>
        private string ReadUri(string uri)
        {
            try
            {
                // The parser change runs before WebRequest.Create so that it is in effect when the
                // address is parsed.
                LeaveDotsAndSlashesEscaped(); 
                // Both the process-wide default proxy and this request's proxy are set to null, so
                // the request connects directly.
                System.Net.WebRequest.DefaultWebProxy = null;
                System.Net.HttpWebRequest request = System.Net.WebRequest.Create(uri) as System.Net.HttpWebRequest;
                request.Proxy = null;
                request.UserAgent = "MarcEdit 6.2 Headings Retrieval (caching)";
                request.Proxy = null;
                request.Accept = "*/*";
                // Timeout is in milliseconds, so 30000 allows the response 30 seconds.
                request.Timeout = 30000;

                System.Net.WebResponse response = request.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding(1252));

                string content = sr.ReadToEnd().Trim();

                sr.Close();
                response.Close();

                return content;
            }
            catch 
            {
                return "";
            }
        }

        private void CmdClose_Activated(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
