// Stands in for the Koha ILS client, whose server can't be had here. It keeps the bibliographic
// records in the folder that Host names (ils_records.HeldRecords) and answers from what that
// folder holds.
using System;
using System.Collections.Generic;
using System.Xml;

namespace koha_api
{
    public class Bib_Actions : ils_records.HeldRecords
    {
        public bool Authorize(string sUsername, string sPassword)
        {
            return Folder() != null;
        }

        public bool CreateRecord(string sRecord)
        {
            return Create(sRecord) != null;
        }

        /// <summary>
        /// Replaces held record sId. Unless bOverride is set, the item fields (952) already held
        /// are kept and those in the new record are dropped.
        /// </summary>
        public bool UpdateRecord(string sRecord, string sId, bool bOverride)
        {
            return Replace(sRecord, sId, "Record", (objDoc, sFile) =>
            {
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
                return objDoc;
            });
        }

        private static XmlElement[] Items(XmlDocument objDoc)
        {
            List<XmlElement> lItems = new List<XmlElement>();
            foreach (XmlElement objField in objDoc.GetElementsByTagName("datafield", "*"))
            {
                if (objField.GetAttribute("tag") == "952")
                    lItems.Add(objField);
            }
            return lItems.ToArray();
        }
    }
}
