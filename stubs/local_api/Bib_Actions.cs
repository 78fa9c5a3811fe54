// Stands in for the local ILS client, whose database server can't be had here. It keeps the
// records as mnemonic text, one <key>.mrk file each, in the folder that Database_Host names (a
// folder path or a file:// path on this machine).
using System;
using System.IO;
using System.Text;

namespace local_api
{
    public class Bib_Actions
    {
        public string Database_Host { get; set; } = "";

        /// <summary>
        /// Writes sRecord (mnemonic lines without its key field) as the record keyed sKey,
        /// replacing the one held, and puts the key back as 901$a.
        /// </summary>
        public bool UpdateRecord(string sRecord, string sKey)
        {
            try
            {
                Uri objUri;
                string sPath = (Database_Host ?? "").Trim();
                if (Uri.TryCreate(sPath, UriKind.Absolute, out objUri) && objUri.IsFile)
                    sPath = objUri.LocalPath;
                if (string.IsNullOrEmpty(sKey) || !Path.IsPathRooted(sPath))
                    return false;
                Directory.CreateDirectory(sPath);
                string sName = string.Join("_", sKey.Trim().Split(Path.GetInvalidFileNameChars()));
                File.WriteAllText(Path.Combine(sPath, sName + ".mrk"), sRecord.TrimEnd() + "\n=901  \\\\$a" + sKey.Trim() + "\n", new UTF8Encoding(false));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
