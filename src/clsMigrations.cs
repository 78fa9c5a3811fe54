using System;
using System.IO;
using System.Xml;

namespace Mac_MarcEdit
{
    /// <summary>
    /// Settings moves between versions, run at start before the options load.
    /// </summary>
    public class clsMigrations
    {
        /// <summary>
        /// Older settings kept the integration sections in config.xml; they move to integrations.xml
        /// unless that file already holds them.
        /// </summary>
        public void MigrateIntegrations()
        {
            helpers objH = new helpers();
            if (!File.Exists(objH.XMLPath()))
                return;

            XmlDocument objConfig = new XmlDocument();
            objConfig.Load(objH.XMLPath());
            foreach (string sSection in new string[] { "integrations", "oclcapi" })
            {
                XmlNode objNode = objConfig.DocumentElement.SelectSingleNode(sSection);
                if (objNode == null)
                    continue;

                bool bHeld = false;
                if (File.Exists(objH.IntegrationConfigPath()))
                {
                    XmlDocument objIntegrations = new XmlDocument();
                    objIntegrations.Load(objH.IntegrationConfigPath());
                    bHeld = objIntegrations.DocumentElement.SelectSingleNode(sSection) != null;
                }
                if (!bHeld)
                    cxmlini.AppendNode(objH.IntegrationConfigPath(), "/appsettings", objNode.OuterXml);
                cxmlini.DeleteConfigNode(objH.XMLPath(), sSection);
            }
        }

        /// <summary>
        /// The linked-data rules file is the settings file kept up to date online; a missing one is
        /// restored from the shipped copy.
        /// </summary>
        public void CheckOnlineSettingsFile()
        {
            helpers objH = new helpers();
            string sFile = objH.ConfigPath() + "linked_data_profile.xml";
            if (!File.Exists(sFile) && File.Exists(objH.ShadowPath() + "linked_data_profile.xml"))
                File.Copy(objH.ShadowPath() + "linked_data_profile.xml", sFile);
        }
    }
}
