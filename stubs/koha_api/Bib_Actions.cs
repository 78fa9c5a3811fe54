// Stands in for the Koha ILS client, whose server can't be had here. It keeps the bibliographic
// records (MARCXML, one <id>.xml file each) in the folder that Host names (a folder path or a
// file:// path on this machine) and answers from what that folder holds.
using System;
using System.IO;
using System.Xml;

namespace koha_api
{
    public class Bib_Actions
    {
        public string Host { get; set; } = "";
        public bool Ignore_SSL_Errors { get; set; }
        public string Error_Message { get; set; } = "";

        public bool Authorize(string sUsername, string sPassword)
        {
            return Folder() != null;
        }

        /// <summary>
        /// Returns the id of the held record whose sField$sSubfield (a control field when sSubfield
        /// is empty) has the same value as the record passed, else "".
        /// </summary>
        public string GetRecordId(string sRecord, string sField, string sSubfield)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return "";
            try
            {
                string sKey = MatchKey(Load(sRecord), sField, sSubfield);
                if (sKey.Length == 0)
                    return "";
                foreach (string sFile in Directory.GetFiles(sFolder, "*.xml"))
                {
                    XmlDocument objDoc = new XmlDocument();
                    objDoc.Load(sFile);
                    if (MatchKey(objDoc, sField, sSubfield) == sKey)
                        return Path.GetFileNameWithoutExtension(sFile);
                }
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
            }
            return "";
        }

        public bool CreateRecord(string sRecord)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return false;
            try
            {
                int iId = 0;
                foreach (string sFile in Directory.GetFiles(sFolder, "*.xml"))
                {
                    int iValue;
                    if (int.TryParse(Path.GetFileNameWithoutExtension(sFile), out iValue) && iValue > iId)
                        iId = iValue;
                }
                Load(sRecord).Save(Path.Combine(sFolder, (iId + 1).ToString() + ".xml"));
                Error_Message = "";
                return true;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Replaces held record sId. Unless bOverride is set, the item fields (952) already held
        /// are kept and those in the new record are dropped.
        /// </summary>
        public bool UpdateRecord(string sRecord, string sId, bool bOverride)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return false;
            string sFile = Path.Combine(sFolder, Path.GetFileName(sId.Trim()) + ".xml");
            if (!File.Exists(sFile))
            {
                Error_Message = "Record " + sId + " is not held.";
                return false;
            }
            try
            {
                XmlDocument objDoc = Load(sRecord);
                if (!bOverride)
                {
                    XmlDocument objOld = new XmlDocument();
                    objOld.Load(sFile);
                    XmlElement objRecord = (XmlElement)objDoc.GetElementsByTagName("record", "*")[0] ?? objDoc.DocumentElement;
                    foreach (XmlElement objField in Items(objDoc))
                        objField.ParentNode.RemoveChild(objField);
                    foreach (XmlElement objField in Items(objOld))
                        objRecord.AppendChild(objDoc.ImportNode(objField, true));
                }
                objDoc.Save(sFile);
                Error_Message = "";
                return true;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return false;
            }
        }

        private static XmlElement[] Items(XmlDocument objDoc)
        {
            System.Collections.Generic.List<XmlElement> lItems = new System.Collections.Generic.List<XmlElement>();
            foreach (XmlElement objField in objDoc.GetElementsByTagName("datafield", "*"))
            {
                if (objField.GetAttribute("tag") == "952")
                    lItems.Add(objField);
            }
            return lItems.ToArray();
        }

        private static XmlDocument Load(string sRecord)
        {
            XmlDocument objDoc = new XmlDocument() { XmlResolver = null };
            objDoc.LoadXml(sRecord);
            return objDoc;
        }

        private static string MatchKey(XmlDocument objDoc, string sField, string sSubfield)
        {
            string sName = string.IsNullOrEmpty(sSubfield) ? "controlfield" : "datafield";
            foreach (XmlElement objField in objDoc.GetElementsByTagName(sName, "*"))
            {
                if (objField.GetAttribute("tag") != sField)
                    continue;
                if (string.IsNullOrEmpty(sSubfield))
                    return objField.InnerText.Trim();
                foreach (XmlElement objSub in objField.GetElementsByTagName("subfield", "*"))
                {
                    if (objSub.GetAttribute("code") == sSubfield)
                        return objSub.InnerText.Trim();
                }
            }
            return "";
        }

        private string Folder()
        {
            try
            {
                Uri objUri;
                string sPath = (Host ?? "").Trim();
                if (Uri.TryCreate(sPath, UriKind.Absolute, out objUri) && objUri.IsFile)
                    sPath = objUri.LocalPath;
                else if (!Path.IsPathRooted(sPath))
                    throw new Exception("'" + Host + "' is not a local folder; this stand-in keeps its records in a local folder.");
                Directory.CreateDirectory(sPath);
                Error_Message = "";
                return sPath;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return null;
            }
        }
    }
}
