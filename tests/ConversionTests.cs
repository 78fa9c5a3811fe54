/*
 * Checks format conversions end to end by scripting the app through Harness: MARC21 to UNIMARC and
 * back, XML to MARC through a profile built in the wizard, BIBFRAME RDF and MODS through the
 * editor and MARC Tools, and SPARQL over a local Turtle file or a live HTTP endpoint. Each test
 * gets its own home folder, writes its inputs there, runs a command script and then reads the
 * output files or the text the script printed. The wizard tests share ToFirstPage and
 * ToMappingPage, which write the sample XML and build the command prefix, so the list indexes they
 * pick refer to that sample.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class ConversionTests
    {
        [Fact]
        public void Marc21RecordToUnimarcAndBackKeepsItsTitle()
        {
            string sHome = Harness.NewHome();
            string sUni = Path.Combine(sHome, "uni.mrc"), sBack = Path.Combine(sHome, "back.xml");
            string sSource = Harness.MarcFile("in.mrc", "001rec1\n008991231s1999    nyu           000 0 eng d\n1001 \u001faSmith, John,\u001fd1950-\n"
                + "24510\u001faA history of Rome /\u001fcJohn Smith.\n260  \u001faNew York :\u001fbPress,\u001fc1999.");
            // cmdProcess is clicked three times before the reverse run. The first click comes
            // before any format is picked, and the asserts expect it to be refused. The second
            // comes before a destination is chosen, and the last after cmdSave names uni.mrc. The
            // reverse run takes its paths from the text boxes instead of from file dialogs.
            string sOut = Harness.Run(Harness.Wizard + "click mnuToolsUnimarcTools\nclick cmdProcess\nfile " + sSource + "\nclick cmdOpen\npick cmbSelectFormat MARC21=>UNIMARC\nclick cmdProcess\n"
                + "file " + sUni + "\nclick cmdSave\nclick cmdProcess\n"
                + "set txtSource " + sUni + "\nset txtDest " + sBack + "\npick cmbSelectFormat UNIMARC=>MARC21\nclick cmdProcess\nquit\n");

            Assert.Contains("alert: : Translation must be selected from the dropdown box.", sOut);
            Assert.Contains("alert: : System.ArgumentException", sOut);
            string sUnimarc = File.ReadAllText(sUni);
            Assert.Contains("200003", sUnimarc);
            // The title keeps indicator 1, loses the trailing / from $a, and the statement of
            // responsibility moves from $c to $f.
            Assert.Contains("1 \u001faA history of Rome\u001ffJohn Smith.\u001e", sUnimarc);
            // The personal name is split at the comma into $a and $b, the dates move from $d to
            // $f, and the indicators become blank then 1.
            Assert.Contains(" 1\u001faSmith\u001fbJohn\u001ff1950-\u001e", sUnimarc);
            string sXml = File.ReadAllText(sBack);
            Assert.Contains("<marc:subfield code=\"a\">A history of Rome /</marc:subfield>", sXml);
            // $a comes back as Smith, John, without the comma that preceded $d in the source.
            Assert.Contains("<marc:subfield code=\"a\">Smith, John</marc:subfield>", sXml);
            // The round trip does not keep every 008 position: the place code nyu returns as xx
            // and the positions between come back blank, while the dates and language survive.
            Assert.Contains("<marc:controlfield tag=\"008\">991231s1999    xx                  eng d</marc:controlfield>", sXml);
        }

        [Fact]
        public void ProfileMadeInTheWizardTurnsXmlIntoRecordsInMarcTools()
        {
            string sHome = Harness.NewHome();
            string sProfile = Path.Combine(sHome, "p.xprofile"), sMarc = Path.Combine(sHome, "s.mrc");
            File.WriteAllText(Path.Combine(sHome, "n.xml"), "not XML\n");
            // Following the list described above ToMappingPage, item 1 is the first record's title
            // and item 2 its author. The third mapping is a constant, so txt_punc holds its text
            // instead of a source column. MARC Tools then runs the profile by its name, From XML,
            // first on the sample and then on n.xml, which is not XML.
            string sOut = Harness.Run(ToMappingPage(sHome) + "pick cmb_list 1\nset txt_map_to 245$a\nset txt_indicator 10\nclick cmd_add_arg\npick cmb_list 2\nset txt_map_to 100$a\nset txt_indicator 1\nclick cmd_add_arg\n"
                + "check ck_const on\nset txt_map_to 500$a\nset txt_punc Made from XML.\nclick cmd_add_arg\nclick cmd_next_page3\nclose\nclick cmdClose\n"
                + "set cmb_file_encoding utf8\nset txtSource " + sHome + "/s.xml\nset txtSave " + sMarc + "\npick cmbFunctionList From XML\nclick cmdExecute\nshow\n"
                + "set txtSource " + sHome + "/n.xml\nclick cmdExecute\nshow\nquit\n");

            // Finishing the wizard registers the profile in function_list.dat of the config
            // folder, as name, path and two further columns that the test pins as 2 and 0.
            Assert.Contains("From XML\t" + sProfile + "\t2\t0", File.ReadAllText(new Mac_MarcEdit.helpers().ConfigPath() + "function_list.dat"));
            Assert.Contains("txtResults (NSTextField): \"2 processed", sOut);
            // a source that is not XML
            Assert.Contains("txtResults (NSTextField): \"Error: ", sOut);
            string sRecords = File.ReadAllText(sMarc);
            // The data area follows the order in which the mappings were added, 245 before 100. A
            // one-character indicator 1 comes out as 1 and a blank. Record 2 has no author, so it
            // gets only the 245 and the constant 500.
            Assert.Contains("10\u001faA history of Rome\u001e1 \u001faSmith, John\u001e  \u001faMade from XML.\u001e\u001d", sRecords);
            Assert.Contains("10\u001faRoman roads\u001e  \u001faMade from XML.\u001e\u001d", sRecords);
        }

        [Fact]
        public void EditorSavesRdfThatMarcToolsTurnsBackIntoTitlesAndAuthors()
        {
            string sHome = Harness.Started();
            string sRdf = Path.Combine(sHome, "x.rdf"), sBack = Path.Combine(sHome, "back.mrc");
            // Save As to x.rdf writes BIBFRAME RDF; MARC Tools then turns that file back into MARC
            // in back.mrc.
            Harness.Edit("in.mrk", "=LDR  00000nam a2200000 a 4500\n=001  rec1\n=100  1\\$aSmith, John.\n=245  10$aA history of Rome.\n\n"
                + "=LDR  00000nam a2200000 a 4500\n=001  rec2\n=100  1\\$aJones, Ann.\n=245  10$aRoman roads.\n", "file " + sRdf + "\nclick mnuFileSaveAs\n");
            Harness.Run("click MarcToolsButton\nset txtSource " + sRdf + "\nset txtSave " + sBack + "\npick cmbFunctionList BIBFrame RDF=>MARC\nclick cmdExecute\nquit\n");

            string sXml = File.ReadAllText(sRdf);
            Assert.Contains("<rdfs:label>Jones, Ann.</rdfs:label>", sXml);
            Assert.Contains("<bf:mainTitle>A history of Rome.</bf:mainTitle>", sXml);
            string sMarc = File.ReadAllText(sBack);
            // Each record comes back with a 100 (indicators 1 and blank) and a 245 (10), in that
            // order, ended by the record terminator.
            Assert.Contains("1 \u001faSmith, John.\u001e10\u001faA history of Rome.\u001e\u001d", sMarc);
            Assert.Contains("1 \u001faJones, Ann.\u001e10\u001faRoman roads.\u001e\u001d", sMarc);
        }

        [Fact]
        public void RdfWithItsPairsOnOneLineGivesARecordForEachPair()
        {
            string sHome = Harness.Started();
            string sRdf = Path.Combine(sHome, "c.rdf"), sBack = Path.Combine(sHome, "c.mrc");
            string sPairs = "";
            // All three Work and Instance pairs end up on one line with nothing between the
            // elements, yet each pair must still become its own record.
            foreach (string s in new string[] { "b1", "b2", "b3" })
                sPairs += "<bf:Work rdf:about=\"" + s + "#Work\"><bf:title><bf:Title><bf:mainTitle>Title " + s + "</bf:mainTitle></bf:Title></bf:title></bf:Work><bf:Instance rdf:about=\"" + s + "#Instance\"/>";
            File.WriteAllText(sRdf, "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\">" + sPairs + "</rdf:RDF>");
            Harness.Run("click MarcToolsButton\nset txtSource " + sRdf + "\nset txtSave " + sBack + "\npick cmbFunctionList BIBFrame RDF=>MARC\nclick cmdExecute\nquit\n");

            string sMarc = File.ReadAllText(sBack);
            Assert.Contains("\u001faTitle b1\u001e", sMarc);
            Assert.Contains("\u001faTitle b2\u001e", sMarc);
            Assert.Contains("\u001faTitle b3\u001e", sMarc);

            File.WriteAllText(sRdf, "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\"><bf:Work/></rdf:RDF>");
            Assert.Contains("alert: : System.NullReferenceException", Harness.Run("click MarcToolsButton\nset txtSource " + sRdf + "\nset txtSave " + sBack + "\npick cmbFunctionList BIBFrame RDF=>MARC\nclick cmdExecute\nquit\n"));
        }

        // Opens the profile wizard from MARC Tools on a two-record sample and goes to the mapping
        // page, whose field list holds "Field: 0:@id : r1" .. "Field: 2:author : Smith, John", then
        // the same three columns of the second record.
        private static string ToMappingPage(string sHome)
        {
            // Picks and clicks the first row of table_node_parents on the second page before
            // moving to the mapping page.
            return ToFirstPage(sHome) + "click cmd_page1_next\npick table_node_parents 0\nclick table_node_parents\nclick cmd_page2_next\n";
        }

        // The same sample, the wizard's first page filled in.
        private static string ToFirstPage(string sHome)
        {
            // Record r2 has no author, so the two sample records offer different columns.
            File.WriteAllText(Path.Combine(sHome, "s.xml"), "<records><record id=\"r1\"><title>A history of Rome</title><author>Smith, John</author></record>"
                + "<record id=\"r2\"><title>Roman roads</title></record></records>");
            // The first page fixes the profile's path as p.xprofile; the tests read that file only
            // after clicking cmd_next_page3.
            return Harness.Wizard + "click MarcToolsButton\nclick mnuToolsEditXMLFunctions\nclick cmdProfileWizard\nset txt_name From XML\nfile " + sHome + "/s.xml\nclick cmdOpen\n"
                + "file " + sHome + "/p.xprofile\nclick cmdSave\n";
        }

        [Fact]
        public void WizardLoadKeepsTheMappingsWhenCancelledAndReplacesThemWhenAProfileIsPicked()
        {
            string sHome = Harness.NewHome();
            // The first load gets an empty file answer, so the one mapping must stay for
            // cmd_next_page3 to save. Loading that saved profile must then replace the current
            // mapping rather than add to it: the table shows 1 row where appending would give 2.
            string sOut = Harness.Run(ToMappingPage(sHome) + "pick cmb_list 1\nset txt_map_to 245$a\nclick cmd_add_arg\nfile\nclick cmd_load_profile\nclick cmd_next_page3\n"
                + "file " + sHome + "/p.xprofile\nclick cmd_load_profile\nshow\nquit\n");

            Assert.Contains("\u001E245$a\u001E", File.ReadAllText(Path.Combine(sHome, "p.xprofile")));
            Assert.Contains("table_view (NSTableView): 1 rows", sOut);
        }

        [Fact]
        public void WizardSampleShowsAttributesAsTheLoadAttributesBoxIsSet()
        {
            string sHome = Harness.NewHome();
            // The same sample row is picked twice, once with ckLoadAttributes checked and once
            // after unchecking and clicking it, and each show prints txt_tree_preview.
            string sOut = Harness.Run(ToFirstPage(sHome) + "check ckLoadAttributes on\nclick cmd_page1_next\npick table_node_parents 0\nclick table_node_parents\nshow\n"
                + "check ckLoadAttributes off\nclick ckLoadAttributes\npick table_node_parents 0\nclick table_node_parents\nshow\nquit\n");

            // Splitting on the control name puts the first show's preview in arrShows[1] and the
            // second's in arrShows[2]. The id attribute, printed as :@ r1, must appear only in the
            // first.
            string[] arrShows = sOut.Split("txt_tree_preview");
            Assert.Contains(":@ r1", arrShows[1]);
            Assert.DoesNotContain(":@ r1", arrShows[2]);
        }

        [Fact]
        public void WizardListsAsManySampleRecordsAsItsLimit()
        {
            string sHome = Harness.NewHome();
            string sCommands = ToFirstPage(sHome);
            // This overwrites the sample that ToFirstPage wrote, which works because ToFirstPage
            // only returns commands and the file is opened when Run executes them. Seven records
            // must be listed as 5 rows.
            File.WriteAllText(Path.Combine(sHome, "s.xml"), "<records><r>1</r><r>2</r><r>3</r><r>4</r><r>5</r><r>6</r><r>7</r></records>");
            string sOut = Harness.Run(sCommands + "click cmd_page1_next\nshow\nquit\n");

            Assert.Contains("table_node_parents (NSTableView): 5 rows", sOut);
        }

        [Fact]
        public void WizardProfileLoadedAgainKeepsAnAccentedConstant()
        {
            string sHome = Harness.NewHome();
            Harness.Run(ToMappingPage(sHome) + "check ck_const on\nset txt_map_to 500$a\nset txt_punc Catalogu\u00E9\nclick cmd_add_arg\nclick cmd_next_page3\n"
                + "file " + sHome + "/p.xprofile\nclick cmd_load_profile\nclick cmd_next_page3\nquit\n");

            Assert.Contains("\u001E500$a\u001ECatalogu\u00E9\u001E", File.ReadAllText(Path.Combine(sHome, "p.xprofile")));
        }

        [Fact]
        public void WizardListsOnlyTheColumnsOfTheRecordNodeLastPicked()
        {
            string sHome = Harness.NewHome();
            // Picking tab 1 and typing title into txt_selected_element makes title the record
            // node, so cmb_list must hold the title column of each sample record and nothing else.
            string sOut = Harness.Run(ToMappingPage(sHome) + "pick tabContainer 1\nset txt_selected_element title\nclick cmd_page2_next\nshow\nquit\n");

            Assert.Contains("cmb_list (NSComboBox): \"\" items [Field: 0:title : A history of Rome | Field: 0:title : Roman roads]", sOut);
        }

        [Fact]
        public void WizardDeletesOnlyTheSelectedMapping()
        {
            string sHome = Harness.NewHome();
            // Rows count from 0, so pick table_view 1 selects the 100$a mapping, the second of
            // three. Deleting it must leave 245$a and the 500 constant in both the table and the
            // saved profile.
            string sOut = Harness.Run(ToMappingPage(sHome) + "pick cmb_list 1\nset txt_map_to 245$a\nclick cmd_add_arg\npick cmb_list 2\nset txt_map_to 100$a\nclick cmd_add_arg\n"
                + "check ck_const on\nset txt_map_to 500$a\nset txt_punc Note.\nclick cmd_add_arg\npick table_view 1\nclick cmd_delete\nshow\nclick cmd_next_page3\nquit\n");

            Assert.Contains("table_view (NSTableView): 2 rows", sOut);
            string sProfile = File.ReadAllText(Path.Combine(sHome, "p.xprofile"));
            Assert.Contains("\u001E245$a\u001E", sProfile);
            Assert.Contains("\u001E500$a\u001E", sProfile);
            Assert.DoesNotContain("100$a", sProfile);
        }

        [Fact]
        public void WizardColumnPickedFromTheSecondSampleRowMakesRecordsWithIt()
        {
            string sHome = Harness.NewHome();
            // Item 4 of cmb_list belongs to the second sample record (items 0 to 2 are r1's, 3 is
            // r2's @id). Mapping it must still take the title from every record, r1 included.
            Harness.Run(ToMappingPage(sHome) + "pick cmb_list 4\nset txt_map_to 245$a\nset txt_indicator 10\nclick cmd_add_arg\nclick cmd_next_page3\nclose\nclick cmdClose\n"
                + "set cmb_file_encoding utf8\nset txtSource " + sHome + "/s.xml\nset txtSave " + sHome + "/s.mrc\npick cmbFunctionList From XML\nclick cmdExecute\nquit\n");

            string sRecords = File.ReadAllText(Path.Combine(sHome, "s.mrc"));
            Assert.Contains("10\u001faA history of Rome\u001e\u001d", sRecords);
            Assert.Contains("10\u001faRoman roads\u001e\u001d", sRecords);
        }

        private const string Sparql = "click MARCNextButton\nclick cmdSPARQL\n";

        [Fact]
        public void SparqlSelectRunsOverALocalTurtleFile()
        {
            string sTurtle = Path.Combine(Harness.NewHome(), "b.ttl");
            File.WriteAllText(sTurtle, "@prefix dc: <http://purl.org/dc/elements/1.1/> .\n<http://ex.org/b1> dc:title \"A history of Rome\" .\n<http://ex.org/b2> dc:title \"Roman roads\" .\n");
            // Loads the two-triple Turtle file and runs a SELECT ordered by ?t with CSV output. It
            // then saves into b.ttl.none, a folder that does not exist, so the save must fail with
            // an alert.
            string sOut = Harness.Run(Harness.Wizard + Sparql + "check ckUseLocalFile on\nclick ckUseLocalFile\nfile " + sTurtle + "\nclick cmdOpenLocalFile\nshow\n"
                + "set txtQuery SELECT ?t WHERE { ?s <http://purl.org/dc/elements/1.1/title> ?t } ORDER BY ?t\npick cmbOutput csv\nclick cmdSearch\nshow\n"
                + "file " + sTurtle + ".none/r.csv\nclick cmdSave\nquit\n");

            Assert.Contains("lbLocalStatus (NSTextField): \"2 Triples Loaded.\"", sOut);
            // The results print as | rows under the t header, in sorted order. Carriage returns
            // are stripped so that CRLF line ends in the CSV still match.
            Assert.Contains("  | t\n  | A history of Rome\n  | Roman roads\n", sOut.Replace("\r", ""));
            Assert.Contains("alert: : Could not find a part of the path", sOut);
        }

        [Fact]
        public void SparqlQueryGoesToAnHttpEndpointAndItsRefusalIsShown()
        {
            Harness.NewHome();
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so that HttpListener can take that port.
            TcpListener objFree = new TcpListener(IPAddress.Loopback, 0);
            objFree.Start();
            int iPort = ((IPEndPoint)objFree.LocalEndpoint).Port;
            objFree.Stop();
            string sSeen = "";
            using (HttpListener objServer = new HttpListener())
            {
                objServer.Prefixes.Add("http://127.0.0.1:" + iPort + "/");
                objServer.Start();
                // Answers exactly two requests: the first with status 200 and a JSON body, the
                // second with status 400. The query parameter and Accept header of each are
                // recorded in sSeen.
                Thread objThread = new Thread(delegate ()
                {
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext ctx = objServer.GetContext();
                        sSeen += ctx.Request.QueryString["query"] + "|" + ctx.Request.Headers["Accept"] + "\n";
                        ctx.Response.StatusCode = i == 0 ? 200 : 400;
                        byte[] b = Encoding.UTF8.GetBytes(i == 0 ? "{\"results\":{\"bindings\":[{\"t\":{\"value\":\"Rome\"}}]}}" : "bad query");
                        ctx.Response.OutputStream.Write(b, 0, b.Length);
                        ctx.Response.Close();
                    }
                });
                // A background thread still blocked in GetContext does not keep the test process
                // alive.
                objThread.IsBackground = true;
                objThread.Start();
                string sOut = Harness.Run(Harness.Wizard + Sparql + "set txtQuery SELECT ?t WHERE { ?s ?p ?t }\nset txtEndpoint 127.0.0.1:" + iPort + "/sparql\nclick cmdSearch\n"
                    + "set txtEndpoint http://127.0.0.1:" + iPort + "/sparql\nset txtQuery SELECT ?t WHERE { ?s ?p ?t }\npick cmbOutput json\nclick cmdSearch\nshow\n"
                    + "set txtQuery SELEC\nclick cmdSearch\nshow\nquit\n");
                // Joining within 10 seconds shows that both requests arrived, and it makes sSeen's
                // writes visible before sSeen is read.
                Assert.True(objThread.Join(10000));

                Assert.Contains("alert: : You must define a valid SPARQL Endpoint.", sOut);
                Assert.Contains("SELECT ?t WHERE { ?s ?p ?t }|application/sparql-results+json", sSeen);
                Assert.Contains("  | {\"results\":{\"bindings\":[{\"t\":{\"value\":\"Rome\"}}]}}", sOut);
                Assert.Contains("  | The endpoint answered 400", sOut);
            }
        }

        [Fact]
        public void CompactRdfOpensInTheEditorWithEveryWork()
        {
            string sHome = Harness.Started();
            string sRdf = "<rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:bf=\"http://id.loc.gov/ontologies/bibframe/\">";
            // Three Works with nothing inside, each followed by an Instance that holds the title.
            for (int i = 1; i <= 3; i++)
                sRdf += "<bf:Work rdf:about=\"http://x/" + i + "#Work\"/><bf:Instance rdf:about=\"http://x/" + i + "#Instance\"><bf:title><bf:Title><bf:mainTitle>Title " + i
                    + "</bf:mainTitle></bf:Title></bf:title></bf:Instance>";
            string sOut = Harness.Edit("c.rdf", sRdf + "</rdf:RDF>", "show\n");

            // Counting =LDR occurrences in the only show gives the number of records, which must
            // equal the number of Works.
            Assert.Equal(3, Harness.Texts(sOut)[0].Split("=LDR").Length - 1);
        }

        [Fact]
        public void ModsOpensInTheEditorAsRecordsAndIsSavedBackAsModsWithTheEdit()
        {
            string sHome = Harness.Started();
            string sMods = "<modsCollection xmlns=\"http://www.loc.gov/mods/v3\"><mods><titleInfo><title>A history of Rome</title></titleInfo><name><namePart>Smith, John</namePart></name></mods>"
                + "<mods><titleInfo><title>Roman roads</title></titleInfo><name><namePart>Jones, Ann</namePart></name></mods></modsCollection>";
            // Opens the MODS file as records, replaces Roman roads with Roman walls throughout,
            // closes the replace window, answers 1 to the next prompt and saves back to m.xml.
            string sOut = Harness.Edit("m.xml", sMods, "show\nclick mnuEditReplace\nset txtReplaceFind Roman roads\nset txtReplaceReplace Roman walls\nclick cmdReplaceAll\nclose\nanswer 1\nclick mnuFileSave\n");

            // Texts[0] comes from the show before the edit, so it still holds Roman roads.
            string sText = Harness.Texts(sOut)[0];
            Assert.Contains("=100  1\\$aSmith, John\n=245  10$aA history of Rome", sText);
            Assert.Contains("=100  1\\$aJones, Ann\n=245  10$aRoman roads", sText);
            // The saved file must be MODS again, not mnemonic text, with the edited title and the
            // untouched second name.
            string sSaved = File.ReadAllText(Path.Combine(sHome, "m.xml"));
            Assert.Contains("http://www.loc.gov/mods/v3", sSaved);
            Assert.Contains("<title>Roman walls</title>", sSaved);
            Assert.Contains("<namePart>Jones, Ann</namePart>", sSaved);
        }
    }
}
