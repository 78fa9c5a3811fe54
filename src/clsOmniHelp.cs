/*
 * Loads help topics for a search combo box, filters them as the user types and opens the chosen
 * one. Initialize_Help fills the shared dictionary and list that the other two methods read, so it
 * must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using Foundation;

namespace Mac_MarcEdit
{
    /// <summary>
    /// The help topics of the main window's search box: configs/help_topics.txt holds one topic a
    /// line, its name and its address separated by a tab.
    /// </summary>
    public class clsOmniHelp
    {
        public void Initialize_Help(NSToolbar objToolbar, ref Dictionary<string, object> pContext_Hash, ref List<string> pContext_Collection)
        {
            helpers objH = new helpers();
            string sFile = objH.ConfigPath() + "help_topics.txt";
            if (!File.Exists(sFile))
                return;

            foreach (string sLine in File.ReadAllLines(sFile))
            {
                string[] parts = sLine.Split('\t');
                // Lines without a tab are skipped, the first entry of a repeated name wins, and
                // any fields after the second are ignored.
                if (parts.Length < 2 || pContext_Hash.ContainsKey(parts[0]))
                    continue;
                pContext_Hash.Add(parts[0], parts[1]);
                pContext_Collection.Add(parts[0]);
            }
        }

        public void Help_TextChanged(ref NSComboBox objCombo, ref List<string> pContext_Collection)
        {
            string sText = objCombo.StringValue.Trim();
            objCombo.RemoveAll();
            foreach (string sTopic in pContext_Collection)
            {
                // Matching is a case-insensitive substring test in file order, and empty text
                // matches every topic.
                if (sTopic.IndexOf(sText, StringComparison.OrdinalIgnoreCase) > -1)
                    objCombo.Add(NSObject.FromObject(sTopic));
            }
        }

        public void OpenOmniHelpTopic(NSWindow objWindow, Dictionary<string, object> pContext_Hash, string sTopic)
        {
            helpers objH = new helpers();
            // A name that is not in the dictionary opens the general help instead.
            if (pContext_Hash.ContainsKey(sTopic))
                objH.OpenInSystemViewer((string)pContext_Hash[sTopic]);
            else
                objH.OpenHelp();
        }
    }
}
