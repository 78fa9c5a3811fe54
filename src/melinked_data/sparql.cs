/*
 * Answers SPARQL queries either by sending them over HTTP to a remote endpoint or, when the
 * endpoint URI is a file, by parsing that file into an in-memory store and evaluating them locally
 * with dotNetRDF. SqarqlRequest is the entry point: for file URIs it reloads the store only when
 * the path differs from the last one loaded, then QueryLocal serializes the results in the
 * requested format. For remote URIs it chooses GET or POST by length and sets Accept through
 * AcceptType. objStore and sStoreFile are set together by LoadLocalTripleStore, and failures go
 * into LastError instead of propagating.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Query;
using VDS.RDF.Query.Datasets;
using VDS.RDF.Writing;

namespace melinked_data
{
    /// <summary>
    /// Runs SPARQL queries against a remote endpoint (SPARQL protocol over HTTP) or, when the
    /// endpoint is a local file, against that file loaded into an in-memory triple store.
    /// </summary>
    public class sparql
    {
        /// <summary>
        /// One value drives both the Accept header for remote calls and the writer chosen for local
        /// results.
        /// </summary>
        public enum RESULT_FORMATS
        {
            CSV,
            XML,
            JSON,
            RDF
        }

        /// <summary>
        /// Reset at the start of LoadLocalTripleStore and SqarqlRequest and filled only when they
        /// fail.
        /// </summary>
        public string LastError { get; set; } = "";

        /// <summary>
        /// Null until the first successful load, so TripleCount returns 0 until then.
        /// </summary>
        private TripleStore objStore = null;
        private string sStoreFile = null;

        /// <summary>
        /// Loads an RDF/XML, N-Triples or Turtle file (chosen by extension) into the local store,
        /// replacing what it held.
        /// </summary>
        public bool LoadLocalTripleStore(string sFile)
        {
            LastError = "";
            try
            {
                IRdfReader objParser;
                // The extension is lowercased, so ".TTL" matches. Any other extension, or none,
                // falls to the RDF/XML parser.
                switch (Path.GetExtension(sFile).ToLower())
                {
                    case ".nt":
                        objParser = new NTriplesParser();
                        break;
                    case ".ttl":
                    case ".n3":
                        objParser = new TurtleParser();
                        break;
                    default:
                        objParser = new RdfXmlParser();
                        break;
                }
                // The new graph and store are built completely before being swapped in, so a parse
                // failure leaves the previous store and path untouched.
                Graph objGraph = new Graph();
                objParser.Load(objGraph, sFile);
                TripleStore objNew = new TripleStore();
                objNew.Add(objGraph);
                objStore = objNew;
                // Stored as a full path so that relative and absolute names for the same file
                // compare equal at the reload check.
                sStoreFile = Path.GetFullPath(sFile);
                return true;
            }
            catch (Exception ex)
            {
                LastError = "Unable to load " + sFile + ": " + ex.Message;
                return false;
            }
        }

        public int TripleCount(string sFile = null)
        {
            if (objStore == null)
                return 0;
            // Counts every triple across all graphs in the current store.
            return objStore.Graphs.Sum(g => g.Triples.Count);
        }

        /// <summary>
        /// Item1: the results when the query ran on the local store; Item2: whether the query
        /// succeeded; Item3: the results the remote endpoint returned; Item4: the result format.
        /// On failure LastError says why.
        /// </summary>
        public Tuple<string, bool, string, RESULT_FORMATS> SqarqlRequest(Uri objEndpoint, string sQuery, RESULT_FORMATS eFormat)
        {
            LastError = "";
            try
            {
                if (objEndpoint.IsFile)
                {
                    // Loads only when the path differs from the cached one. If loading fails,
                    // LastError was already set by LoadLocalTripleStore.
                    if (sStoreFile != Path.GetFullPath(objEndpoint.LocalPath) && !LoadLocalTripleStore(objEndpoint.LocalPath))
                        return Tuple.Create("", false, "", eFormat);
                    // Local results go in Item1, and Item3 stays empty.
                    return Tuple.Create(QueryLocal(sQuery, eFormat), true, "", eFormat);
                }

                // A new client is created on every call. A request exceeding 120 seconds throws,
                // which the outer catch turns into a failed tuple.
                using (HttpClient objClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(120) })
                {
                    HttpRequestMessage objRequest;
                    string sEncoded = "query=" + Uri.EscapeDataString(sQuery);
                    // For a 40-character endpoint and a 1500-character encoded query, the total is
                    // 1540, which is under 2000, so the query rides in the URL. The separator is
                    // "&" when the endpoint already has a query string, otherwise "?". Longer
                    // queries go as a form-encoded POST body.
                    if (objEndpoint.AbsoluteUri.Length + sEncoded.Length < 2000)
                        objRequest = new HttpRequestMessage(HttpMethod.Get, objEndpoint.AbsoluteUri + (objEndpoint.Query.Length > 0 ? "&" : "?") + sEncoded);
                    else
                        objRequest = new HttpRequestMessage(HttpMethod.Post, objEndpoint) { Content = new StringContent(sEncoded, Encoding.UTF8, "application/x-www-form-urlencoded") };
                    objRequest.Headers.TryAddWithoutValidation("Accept", AcceptType(eFormat));
                    // Blocks on the async calls. The body is read before checking the status so an
                    // error response can be copied into LastError.
                    HttpResponseMessage objResponse = objClient.SendAsync(objRequest).GetAwaiter().GetResult();
                    string sBody = objResponse.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!objResponse.IsSuccessStatusCode)
                    {
                        LastError = "The endpoint answered " + (int)objResponse.StatusCode + " " + objResponse.ReasonPhrase + "\n" + sBody;
                        return Tuple.Create("", false, "", eFormat);
                    }
                    // Remote results go in Item3 with Item1 empty, so callers must read the item
                    // that matches the source.
                    return Tuple.Create("", true, sBody, eFormat);
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return Tuple.Create("", false, "", eFormat);
            }
        }

        private static string AcceptType(RESULT_FORMATS eFormat)
        {
            switch (eFormat)
            {
                case RESULT_FORMATS.CSV:
                    return "text/csv";
                case RESULT_FORMATS.XML:
                    // XML asks for either SPARQL result XML or RDF/XML, since graph-returning
                    // queries cannot produce a result table.
                    return "application/sparql-results+xml, application/rdf+xml";
                case RESULT_FORMATS.RDF:
                    return "application/rdf+xml";
                default:
                    return "application/sparql-results+json, application/json";
            }
        }

        private string QueryLocal(string sQuery, RESULT_FORMATS eFormat)
        {
            SparqlQuery objQuery = new SparqlQueryParser().ParseFromString(sQuery);
            // The result is a SparqlResultSet for table or boolean queries, and otherwise a graph.
            object objResults = new LeviathanQueryProcessor(new InMemoryDataset(objStore, true, false)).ProcessQuery(objQuery);
            Utf8Writer objOut = new Utf8Writer();
            if (objResults is SparqlResultSet)
            {
                ISparqlResultsWriter objWriter;
                switch (eFormat)
                {
                    case RESULT_FORMATS.CSV:
                        objWriter = new SparqlCsvWriter();
                        break;
                    case RESULT_FORMATS.JSON:
                        objWriter = new SparqlJsonWriter();
                        break;
                    case RESULT_FORMATS.RDF:
                        objWriter = new SparqlRdfWriter();
                        break;
                    default:
                        objWriter = new SparqlXmlWriter();
                        break;
                }
                objWriter.Save((SparqlResultSet)objResults, objOut);
            }
            else
            {
                // Graph results have no separate RDF writer, so RDF and XML both produce RDF/XML.
                IRdfWriter objWriter;
                switch (eFormat)
                {
                    case RESULT_FORMATS.CSV:
                        objWriter = new CsvWriter();
                        break;
                    case RESULT_FORMATS.JSON:
                        objWriter = new RdfJsonWriter();
                        break;
                    default:
                        objWriter = new RdfXmlWriter();
                        break;
                }
                objWriter.Save((IGraph)objResults, objOut);
            }
            return objOut.ToString();
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default. Overriding Encoding makes writers that take
        /// their encoding declaration from the TextWriter declare UTF-8 instead.
        /// </summary>
        private class Utf8Writer : System.IO.StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
