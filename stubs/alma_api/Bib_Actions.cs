// Stands in for the Alma ILS client, whose server can't be had here. It keeps the bibliographic
// records in the folder that Host names (ils_records.HeldRecords), holdings under
// holdings/<bib id>/, and answers from what that folder holds.
using System;
using System.IO;
using System.Xml;

namespace alma_api
{
    public class Bib_Actions : ils_records.HeldRecords
    {
        public string Alma_Response { get; set; } = "";

        public bool Authorize(string sHost, string sPassword)
        {
            if (!string.IsNullOrEmpty(sHost))
                Host = sHost;
            return Folder() != null;
        }

        public bool CreateRecord(string sRecord)
        {
            string sId = Create(sRecord);
            if (sId == null)
                return false;
            Alma_Response = "Bib " + sId + " created";
            return true;
        }

        /// <summary>
        /// Replaces held record sId. bOverride (the service's override of its own warnings) has
        /// nothing to act on here.
        /// </summary>
        public bool UpdateRecord(string sRecord, string sId, bool bOverride)
        {
            if (!Replace(sRecord, sId, "Bib", (objDoc, sFile) => objDoc))
                return false;
            Alma_Response = "Bib " + sId.Trim() + " updated";
            return true;
        }

        /// <summary>
        /// Adds a holdings record to the held bib named in the field that carries
        /// ALMA_BIB_NUMBER (the token followed by the bib id).
        /// </summary>
        public bool UpdateHoldingsRecord(string sRecord)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return false;
            try
            {
                XmlDocument objDoc = Load(sRecord);
                string sBib = "";
                foreach (XmlNode objNode in objDoc.SelectNodes("//text()"))
                {
                    int iPos = objNode.Value.IndexOf("ALMA_BIB_NUMBER");
                    if (iPos > -1)
                        sBib = objNode.Value.Substring(iPos + 15).Trim(' ', ':', '=', '#');
                }
                if (sBib.Length == 0 || !File.Exists(Path.Combine(sFolder, Path.GetFileName(sBib) + ".xml")))
                {
                    Error_Message = "Bib '" + sBib + "' named by ALMA_BIB_NUMBER is not held.";
                    return false;
                }
                string sHoldings = Path.Combine(sFolder, "holdings", Path.GetFileName(sBib));
                Directory.CreateDirectory(sHoldings);
                int iId = Directory.GetFiles(sHoldings, "*.xml").Length + 1;
                objDoc.Save(Path.Combine(sHoldings, iId.ToString() + ".xml"));
                Error_Message = "";
                Alma_Response = "Holding " + iId.ToString() + " added to bib " + sBib;
                return true;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return false;
            }
        }
    }
}
