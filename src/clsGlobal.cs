/*
 * Holds application-wide settings as static state and mirrors several of them into the static
 * flags of MarcEdit.Essentials.StringNormalizations. Each mirrored property keeps a backing field
 * here. Its setter writes both places, and its getter copies the backing field back into the
 * library before returning, so every read resynchronizes the library. Other settings are plain
 * fields that callers read and write directly.
 */
using System;
using MarcEdit.Essentials;
using System.Xml.XPath;
using AppKit;

namespace Mac_MarcEdit {
    public static class clsGlobal {
        #region Constants
        public const string MARCEDIT_WEBSITE = "https://marcedit.example/";
        public const string DEFAULT_GROUP = "[DEFAULT]";
        #endregion

        /// <summary>
        /// One shared instance, created when the class is initialized.
        /// </summary>
        internal static clsTaskClipboard _TaskClipboard = new clsTaskClipboard();

        public static bool pIsMARC21 = true;
        /// <summary>
        /// Backing value for UTF8Normalization and UseNormalization; starts as FormD.
        /// </summary>
        public static System.Text.NormalizationForm pUTF8Normalization = System.Text.NormalizationForm.FormD;

        /// <summary>
        /// Writing pb880SpecialRules directly bypasses the library, which catches up at the next
        /// read of this property.
        /// </summary>
        public static bool b880SpecialRules
        {
            set {
                MarcEdit.Essentials.StringNormalizations.g880SpecialRules = value;
                pb880SpecialRules = value;
            }
            get { 
                MarcEdit.Essentials.StringNormalizations.g880SpecialRules = pb880SpecialRules;
                return pb880SpecialRules;}
        }

        public static bool IsMARC21
        {
            set {
                MarcEdit.Essentials.StringNormalizations.IsMARC21Format = value;
                pIsMARC21 = value; 
            }
            get { 
                MarcEdit.Essentials.StringNormalizations.IsMARC21Format = pIsMARC21;
                return pIsMARC21; 
            }
        }

        public static bool bForceNormalization
        {
            set
            {
                MarcEdit.Essentials.StringNormalizations.bForceNormalization = value;
                pbForceNormalization = value;
            }
            get
            {
                MarcEdit.Essentials.StringNormalizations.bForceNormalization = pbForceNormalization;
                return pbForceNormalization;
            }
        }
     
        /// <summary>
        /// The setter first pushes the old UTF8Normalization, then assigns through
        /// UTF8Normalization, whose setter pushes the new value. Setting FormC therefore leaves
        /// both pUTF8Normalization and the library at FormC.
        /// </summary>
        internal static System.Text.NormalizationForm UseNormalization
        {
            set {
                MarcEdit.Essentials.StringNormalizations.UseNormalization = UTF8Normalization;
                UTF8Normalization = value;
            }
            get {
                MarcEdit.Essentials.StringNormalizations.UseNormalization = UTF8Normalization;
                return UTF8Normalization;
            }
        }

        
        internal static System.Text.NormalizationForm UTF8Normalization
        {
            set
            {
                MarcEdit.Essentials.StringNormalizations.UseNormalization = value;
                pUTF8Normalization = value;
                
            }
            get
            {
                MarcEdit.Essentials.StringNormalizations.UseNormalization = pUTF8Normalization;
                return pUTF8Normalization;
            }
        }


        public static bool UseDiacritics = true; 
        public static bool UseNativeMARCXML = true;
        public static string MARCXMLPath = String.Empty; 
        public static bool UseNamespace = true;
        public static bool AutoUpdate = true;
        public static string Ignore_4_InsertSort = "";
        public static string XSLTENGINE = "msxml";
        public static string MacDownloadURI = "https://marcedit.example/software/marcedit75/MarcEdit3_5.pkg.zip";
        public static string MacNotificationURI = "https://marcedit.example/software/mac3_5.txt";
        public static string RDA_REMOTE_PATH = "https://marcedit.example/rda_abbrev.txt";
        public static int PREVIEW_BUFFER_SIZE = 500000;
        public static int BUFFER_SIZE = 8192;
        /// <summary>
        /// Starts null, so readers must allow for null until it is assigned.
        /// </summary>
        public static MainWindowController global_main_window_object = null;

        //Default values
        public static string RECORDS_PER_PAGE = "100";
        public static string VERSION_NUMBER = "3.5.81";
        public static string Z3950_DEDUP_DEFAULT_CONTROL_FIELDS = "001,010$a,035$a,245$ab,856$u";

        /// <summary>
        /// Returns true if "=880" appears anywhere in the text, so "=880  10$6245-01" gives true
        /// and "=245  10$aTitle" gives false; a null argument throws NullReferenceException.
        /// </summary>
        public static bool DoStupid880(string s)
        {
            if (s.IndexOf("=880") > -1)
                return true;
            return false;
        }

        /// <summary>
        /// Backing fields for b880SpecialRules and bForceNormalization; both start false.
        /// </summary>
        public static bool pb880SpecialRules = false;
        internal static bool pbForceNormalization = false;
    }
}
