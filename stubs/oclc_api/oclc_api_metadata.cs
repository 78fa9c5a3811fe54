// Stands in for the OCLC WorldCat Metadata API client, whose service can't be had here. It keeps
// master records under <Host>/master and local bibliographic data under <Host>/local/<institution>
// (MARCXML, one <number>.xml file each) in the folder that Host names, and answers with the same
// kind of response the callers read: an <id> element on success, an oclc:error element otherwise.
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace oclc_api
{
    public class oclc_api_metadata
    {
        public string Host { get; set; } = "";
        public string Debug_Info { get; private set; } = "";
        public string LastResponseCode { get; private set; } = "";

        /// <summary>
        /// This stub ignores sInstCode, sSchema and sHoldingsCode for master records and makes no
        /// request to the WorldCat Metadata API, which is where the real client sends them.
        /// </summary>
        public void WorldCatAddRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Store("master", sXml, true, false);
        }

        public void WorldCatUpdateRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Store("master", sXml, false, false);
        }

        public void WorldCatAddLocalBibRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Store(Path.Combine("local", Safe(sInstCode)), sXml, true, false);
        }

        public void WorldCatUpdateLocalBibRecord(string sXml, string sInstCode, string sSchema, string sHoldingsCode)
        {
            Store(Path.Combine("local", Safe(sInstCode)), sXml, false, false);
        }

        public void WorldCatDeleteLocalBibRecord(string sXml, string sSchema, string sHoldingsCode, string sInstCode)
        {
            Store(Path.Combine("local", Safe(sInstCode)), sXml, false, true);
        }

        private void Store(string sArea, string sXml, bool bAdd, bool bDelete)
        {
            Debug_Info = (bDelete ? "DELETE " : bAdd ? "POST " : "PUT ") + sArea + "\n" + sXml + "\n";
            try
            {
                Uri objUri;
                string sPath = (Host ?? "").Trim();
                if (Uri.TryCreate(sPath, UriKind.Absolute, out objUri) && objUri.IsFile)
                    sPath = objUri.LocalPath;
                if (!Path.IsPathRooted(sPath))
                {
                    Respond(null, "503", "No local record folder is configured (Host); the WorldCat service can't be reached from here.");
                    return;
                }
                string sFolder = Path.Combine(sPath, sArea);
                Directory.CreateDirectory(sFolder);

                XmlDocument objDoc = new XmlDocument() { XmlResolver = null };
                objDoc.LoadXml(sXml);
                XmlElement objRecord = (XmlElement)objDoc.GetElementsByTagName("record", "*")[0];
                if (objRecord == null)
                {
                    Respond(null, "400", "The data sent is not a MARCXML record.");
                    return;
                }
                XmlElement obj001 = null;
                foreach (XmlElement objField in objRecord.GetElementsByTagName("controlfield", "*"))
                {
                    if (objField.GetAttribute("tag") == "001")
                        obj001 = objField;
                }
                string sId = obj001 == null ? "" : obj001.InnerText.Trim();

                // New ids here are one above the highest numbered file in the folder, whereas the
                // WorldCat service assigns the OCLC number itself.
                if (bAdd)
                {
                    long lId = 0;
                    foreach (string sFile in Directory.GetFiles(sFolder, "*.xml"))
                    {
                        long lValue;
                        if (long.TryParse(Path.GetFileNameWithoutExtension(sFile), out lValue) && lValue > lId)
                            lId = lValue;
                    }
                    sId = (lId + 1).ToString();
                    if (obj001 == null)
                    {
                        obj001 = objDoc.CreateElement(objRecord.Prefix, "controlfield", objRecord.NamespaceURI);
                        obj001.SetAttribute("tag", "001");
                        XmlNode objLeader = objRecord.GetElementsByTagName("leader", "*")[0];
                        objRecord.InsertAfter(obj001, objLeader);
                    }
                    obj001.InnerText = sId;
                }
                else
                {
                    sId = sId.Replace("ocm", "").Replace("ocn", "");
                    if (sId.Length == 0 || !File.Exists(Path.Combine(sFolder, Safe(sId) + ".xml")))
                    {
                        Respond(null, "404", "Record " + sId + " is not held.");
                        return;
                    }
                }

                string sTarget = Path.Combine(sFolder, Safe(sId) + ".xml");
                if (bDelete)
                    File.Delete(sTarget);
                else
                    objDoc.Save(sTarget);
                Respond(sId, "", "");
            }
            catch (Exception ex)
            {
                Respond(null, "400", ex.Message);
            }
        }

        private void Respond(string sId, string sCode, string sMessage)
        {
            if (sId != null)
                LastResponseCode = "<entry><id>" + SecurityElement.Escape(sId) + "</id></entry>";
            else
                LastResponseCode = "<oclc:error xmlns:oclc=\"http://worldcat.org/xmlschemas/response\"><oclc:code>" + sCode +
                    "</oclc:code><oclc:message>" + SecurityElement.Escape(sMessage) + "</oclc:message></oclc:error>";
            Debug_Info += LastResponseCode;
        }

        private static string Safe(string sName)
        {
            return string.Join("_", (sName ?? "").Trim().Split(Path.GetInvalidFileNameChars()));
        }
    }
}
