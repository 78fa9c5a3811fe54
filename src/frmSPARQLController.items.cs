using System;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    public partial class frmSPARQLController
    {
        /// <summary>
        /// The items the window's layout holds, in the order the handlers expect: the three
        /// samples, the output formats (0 json, 1 xml, 2 csv, 3 rdf) and the four references.
        /// </summary>
        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            foreach (string s in new string[] { "MESH: Influenza, Human", "Getty: copper sulfate", "NDL: 軍事基地" })
            {
                cmbExamples.Add(NSObject.FromObject(s));
            }
            foreach (string s in new string[] { "json", "xml", "csv", "rdf" })
            {
                cmbOutput.Add(NSObject.FromObject(s));
            }
            foreach (string s in new string[] { "SPARQL Query Language", "SPARQL Endpoints", "SPARQL Wiki", "Semantic University" })
            {
                cmbSparqlReferences.Add(NSObject.FromObject(s));
            }
            cmbOutput.SelectItem(0);
            cmdOpenLocalFile.Hidden = ckUseLocalFile.State != NSCellStateValue.On;
        }
    }
}
