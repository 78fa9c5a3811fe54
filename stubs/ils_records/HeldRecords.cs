// The shared part of the ILS client stand-ins (koha_api, alma_api), whose servers can't be had
// here: the bibliographic records (MARCXML, one <id>.xml file each) are kept in the folder that
// Host names (a folder path or a file:// path on this machine), and answers come from what that
// folder holds.
using System;
using System.IO;
using System.Xml;

namespace ils_records
{
    public class HeldRecords
    {
        public string Host { get; set; } = "";
        public bool Ignore_SSL_Errors { get; set; }
        public string Error_Message { get; set; } = "";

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

        /// <summary>
        /// Keeps the record under the next free number and returns that id, else null.
        /// </summary>
        protected string Create(string sRecord)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return null;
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
                return (iId + 1).ToString();
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces held record sId with the record that fnMerge makes of the new one and the held
        /// one's file.
        /// </summary>
        protected bool Replace(string sRecord, string sId, string sNoun, Func<XmlDocument, string, XmlDocument> fnMerge)
        {
            string sFolder = Folder();
            if (sFolder == null)
                return false;
            string sFile = Path.Combine(sFolder, Path.GetFileName(sId.Trim()) + ".xml");
            if (!File.Exists(sFile))
            {
                Error_Message = sNoun + " " + sId + " is not held.";
                return false;
            }
            try
            {
                fnMerge(Load(sRecord), sFile).Save(sFile);
                Error_Message = "";
                return true;
            }
            catch (Exception ex)
            {
                Error_Message = ex.Message;
                return false;
            }
        }

        protected static XmlDocument Load(string sRecord)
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

        protected string Folder()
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
