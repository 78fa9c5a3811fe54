/*
 * Reads and writes small XML settings files under one shared lock, so calls from different threads
 * in this process never overlap. Each call loads the whole file through LoadDocument, changes it
 * in memory and writes it all back through SaveDocument. The settings calls use a root named
 * appsettings and the batch calls use mebatch_db; these names matter only when the file has to be
 * created.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The XML settings store: each file holds a root element with one element per section and one
    /// child per key (root/section/key).  A missing file, section or key gives the default.
    /// </summary>
    public static class cxmlini
    {
        private static readonly object objLock = new object();

        private static XmlDocument LoadDocument(string sFile, string sRoot)
        {
            XmlDocument objDoc = new XmlDocument();
            // A missing or empty file gives a document holding only the named root, so callers can
            // always use DocumentElement.
            if (File.Exists(sFile) && new FileInfo(sFile).Length > 0)
                objDoc.Load(sFile);
            else
                objDoc.AppendChild(objDoc.CreateElement(sRoot));
            return objDoc;
        }

        private static void SaveDocument(XmlDocument objDoc, string sFile)
        {
            string sDir = Path.GetDirectoryName(sFile);
            // The folder is created first so that the first save into a new settings folder does
            // not fail.
            if (!string.IsNullOrEmpty(sDir) && !Directory.Exists(sDir))
                Directory.CreateDirectory(sDir);
            XmlWriterSettings objSettings = new XmlWriterSettings() { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter objWriter = XmlWriter.Create(sFile, objSettings))
                objDoc.Save(objWriter);
        }

        public static void GetSettings(string sFile, string sSection, string sKey, string sDefault, ref string sValue)
        {
            // The default is set before anything else, and any failure, such as malformed XML,
            // also ends with the default.
            sValue = sDefault;
            try
            {
                lock (objLock)
                {
                    if (!File.Exists(sFile))
                        return;
                    XmlNode objNode = LoadDocument(sFile, "appsettings").DocumentElement.SelectSingleNode(sSection + "/" + sKey);
                    if (objNode != null)
                        sValue = objNode.InnerText;
                }
            }
            catch
            {
                sValue = sDefault;
            }
        }

        // The out form some callers use; C# can't overload on ref and out alone, hence the unused flag.
        public static void GetSettings(string sFile, string sSection, string sKey, string sDefault, out string sValue, bool bUnused = false)
        {
            // The out value must be assigned before it can be passed on by reference.
            sValue = null;
            GetSettings(sFile, sSection, sKey, sDefault, ref sValue);
        }

        public static void SaveSettings(string sFile, string sSection, string sKey, string sValue)
        {
            lock (objLock)
            {
                XmlDocument objDoc = LoadDocument(sFile, "appsettings");
                // The section and each part of the key are looked up as XPath steps and created
                // when missing, so key "a/b" becomes section/a/b. An existing node is overwritten,
                // and a null value is stored as empty text.
                XmlNode objSection = objDoc.DocumentElement.SelectSingleNode(sSection);
                if (objSection == null)
                    objSection = objDoc.DocumentElement.AppendChild(objDoc.CreateElement(sSection));
                XmlNode objKey = objSection;
                foreach (string sPart in sKey.Split('/'))
                {
                    XmlNode objNext = objKey.SelectSingleNode(sPart);
                    objKey = objNext ?? objKey.AppendChild(objDoc.CreateElement(sPart));
                }
                objKey.InnerText = sValue ?? "";
                SaveDocument(objDoc, sFile);
            }
        }

        public static void DeleteConfigNode(string sFile, string sNode)
        {
            lock (objLock)
            {
                XmlDocument objDoc = LoadDocument(sFile, "appsettings");
                // Every node matching the path is removed, and the file is rewritten even when
                // nothing matches.
                foreach (XmlNode objNode in objDoc.DocumentElement.SelectNodes(sNode))
                    objNode.ParentNode.RemoveChild(objNode);
                SaveDocument(objDoc, sFile);
            }
        }

        public static void AppendNode(string sFile, string sParent, string sXml)
        {
            lock (objLock)
            {
                // When the file is created, its root is named after sParent with the slashes
                // removed, so "/mebatch_db" gives a mebatch_db root that the path then finds.
                XmlDocument objDoc = LoadDocument(sFile, sParent.Trim('/'));
                XmlNode objParent = objDoc.SelectSingleNode(sParent);
                XmlDocumentFragment objFragment = objDoc.CreateDocumentFragment();
                objFragment.InnerXml = sXml;
                objParent.AppendChild(objFragment);
                SaveDocument(objDoc, sFile);
            }
        }

        public static bool BatchIdExists(string sFile, string sXPath)
        {
            lock (objLock)
            {
                return LoadDocument(sFile, "mebatch_db").DocumentElement.SelectSingleNode(sXPath) != null;
            }
        }

        public static int BatchGetNextAvailableId(string sFile, bool bUnused)
        {
            int lMax = 0;
            lock (objLock)
            {
                foreach (XmlNode objNode in LoadDocument(sFile, "mebatch_db").DocumentElement.SelectNodes("service[@id]"))
                {
                    int lId;
                    // Ids that are not whole numbers are ignored: ids 3, 7 and "x" give 8, and no
                    // services at all give 1.
                    if (int.TryParse(objNode.Attributes["id"].Value, out lId) && lId > lMax)
                        lMax = lId;
                }
            }
            return lMax + 1;
        }
    }
}
