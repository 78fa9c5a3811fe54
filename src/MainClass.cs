/*
 * Starts the macOS app. It sets library search variables, creates or upgrades the per-user data
 * folder from bundled defaults, runs migrations, and loads saved settings into clsGlobal statics.
 * It then applies pending plugin removals and installs, and hands control to either the console
 * entry point or the Cocoa event loop. Order matters: the settings XML must exist before
 * LoadOptions reads it, and the firstrun flag written during setup decides whether the online
 * settings check runs. Most setup failures are swallowed so launch continues.
 */
using System;
using AppKit;
using System.IO;
using Foundation;
using _OS = System.Runtime.InteropServices.RuntimeInformation;
using _Plt = System.Runtime.InteropServices.OSPlatform;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Mac_MarcEdit {
  static class MainClass {
    /// <summary>
    /// On runtimes that honor this attribute, the catch blocks in Main can also catch
    /// corrupted-state exceptions.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    static void Main(string[] args) {
      AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

      try {
        // The search path is set only when the variable is empty or whitespace, so a value the
        // user supplied is kept; any failure here is ignored by the empty catch.
        if ((Environment.GetEnvironmentVariable("DYLD_FALLBACK_LIBRARY_PATH") ?? string.Empty).Trim().Length == 0) {
          Environment.SetEnvironmentVariable("DYLD_FALLBACK_LIBRARY_PATH", "$MONO_FRAMEWORK_PATH/lib:$DYLD_FALLBACK_LIBRARY_PATH:$(HOME)/lib:/usr/local/lib:/lib:/usr/lib:$HOMEBREW_CELLAR");
        }

        // With LD_LIBRARY_PATH empty, DYLD_LIBRARY_PATH gets the full list led by the Mono
        // framework lib folder; otherwise it gets the shorter list without it.
        if ((Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? string.Empty).Trim().Length == 0) {
          Environment.SetEnvironmentVariable("DYLD_LIBRARY_PATH", "$MONO_FRAMEWORK_PATH/lib:$DYLD_LIBRARY_PATH:$(HOME)/lib:/usr/local/lib:/lib:/usr/lib:$HOMEBREW_CELLAR");
        } else {
          Environment.SetEnvironmentVariable("DYLD_LIBRARY_PATH", "$DYLD_LIBRARY_PATH:$(HOME)/lib:/usr/local/lib:/lib:/usr/lib:$HOMEBREW_CELLAR");
        }
      } catch { }

      helpers _helper = new helpers();
      //1.) Check for the user data directory -- if it doesn't exist, create
      // the directory and then copy the files.
      // On osx there are a couple of paths we need to watch.

      //This prevents writing in the same directory that the application is stored.
      if (!Directory.Exists(_helper.UserDataPath())) {

        // On first launch the old folder, when present, is copied before default settings are
        // extracted, so the extraction overwrites the copied files but for its stop list's.
        string old_path = _helper.OldUserDataPath();
        string new_path = _helper.UserDataPath();
        if (Directory.Exists(old_path)) {
          _helper.CopyAllFolders(new DirectoryInfo(old_path), new DirectoryInfo(new_path), null);
          // Copying an old folder marks this as a first run before defaults are extracted.
          cxmlini.SaveSettings(_helper.XMLPath(), "default", "firstrun", "true");
        }
        // The flag tells the extraction whether an older user folder was just copied in.
        _helper.ExtractProgramSettings(Directory.Exists(old_path));
        cxmlini.SaveSettings(_helper.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
        cxmlini.SaveSettings(_helper.XMLPath(), "default", "firstrun", "true");
      } else {
        /* As part of the OSX update, the XML files store on disk **
        ** are updated if the new version is greater than the old **
        ** the version is stored on disk */
        string version_string = "";
        // A missing version reads as "0.0.0", which compares lower than any current version with a
        // nonzero part, so the upgrade branch runs.
        cxmlini.GetSettings(_helper.XMLPath(), "settings", "mac_version", "0.0.0", ref version_string);
        try {
          // Version.Parse throws on a malformed stored string; the empty catch then skips the
          // upgrade, but firstrun is still set to false below.
          if (Version.Parse(version_string) < Version.Parse(clsGlobal.VERSION_NUMBER)) {
                
            _helper.ExtractProgramSettings(true);

            // An empty batch database is replaced with the shadow copy; copy errors are ignored.
            if (new FileInfo(_helper.MEBatchPath()).Length == 0) {
              try {
                File.Copy($"{_helper.ShadowPath()}mebatch_db.xml", _helper.MEBatchPath(), true);
              } catch { }
            }

            // The new version is saved only after extraction, so a failure above leaves the old
            // number and the upgrade is retried on the next launch.
            cxmlini.SaveSettings(_helper.XMLPath(), "settings", "mac_version", clsGlobal.VERSION_NUMBER);
          }
        } catch { }
        cxmlini.SaveSettings(_helper.XMLPath(), "default", "firstrun", "false");
      }
      

      //Before we load options, we should allow any migratation or data updates to  
      //occur.
      clsMigrations migrate = new clsMigrations();
      // A failed migration does not stop option loading. If LoadOptions itself throws, it runs
      // once more, and a second failure is not caught here.
      try {
        try { migrate.MigrateIntegrations(); } catch { }
        LoadOptions();
      } catch {
        LoadOptions();
      }

      // The integrations file is copied only when absent, so existing user edits are kept.
      if (!File.Exists(_helper.IntegrationConfigPath())) {
        try { File.Copy(_helper.ShadowPath() + "integrations.xml", _helper.IntegrationConfigPath()); } catch { }
      }

      string firstrun = "";
      cxmlini.GetSettings(_helper.XMLPath(), "default", "firstrun", "false", ref firstrun);
      // A first launch wrote "true" above, so the online settings check runs only on later
      // launches.
      if (firstrun == "false") {
        try { migrate.CheckOnlineSettingsFile(); } catch {

        };
      }

      //Work with uninstalled plugins --
      if (File.Exists($"{_helper.UserDataPath()}plugins{Path.DirectorySeparatorChar}_remove.txt")) {
        try {
          _helper.UnInstallPlugins();
        } catch { };
      }

      if (Directory.Exists($"{_helper.UserDataPath()}plugins{Path.DirectorySeparatorChar}tmp{Path.DirectorySeparatorChar}")) {
        // Installation runs only when the tmp folder holds at least one file.
        if (Directory.GetFiles($"{_helper.UserDataPath()}plugins{Path.DirectorySeparatorChar}tmp{Path.DirectorySeparatorChar}").Length > 0) {
          try {
            _helper.InstallPlugins();
          } catch { }
        }
      }

      try {
        //Initialize Xamarin
        NSApplication.Init();



        if (args.Length > 0) {
          //Process Command line stuff
          string[] edited = new string[args.Length];
          args.CopyTo(edited, 0);

          foreach (string arg in args) {
            // Any one of these switches, matched case-insensitively, sends the whole argument list
            // to the console entry point and returns without starting the GUI event loop.
            if (arg.ToLower() == "-s"
                || arg.ToLower() == "-d"
                || arg.ToLower() == "-h"
                || arg.ToLower() == "-help"
                || arg.ToLower() == "-console") {
              cmarcedit.Main(edited);
              return;
            }
          }

          NSApplication.Main(edited);
        } else {
          NSApplication.Main(args);
        }
      } catch (Exception e) {
        // The error is shown only when a main window exists; otherwise it is dropped and Main
        // ends.
        if (clsGlobal.global_main_window_object != null) {
          _helper.MessageBox(clsGlobal.global_main_window_object, e.ToString(), "Unhandled Error -- Closing", false, false);
        }
      }
    }

    static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
      // Returning null declines every resolution request, so the runtime's normal failure for that
      // assembly applies.
      return null;
    }


    static void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      helpers _help = new helpers();
      // With no main window yet, the exception is not shown at all.
      if (clsGlobal.global_main_window_object != null) {
        _help.MessageBox(clsGlobal.global_main_window_object, e.ExceptionObject.ToString(), "Unhandled Error -- Closing", false, false);
      }
    }

    /// <summary>
    /// Copies saved settings into clsGlobal statics, each read with a default. The same value
    /// variable is reused for every read, so each read must overwrite it before its test.
    /// </summary>
    internal static void LoadOptions() {
      helpers _help = new helpers();


      string value = string.Empty;
      //In v3, we had to worry about the save state...on OSX, basically we're ignoring it

      cxmlini.GetSettings(_help.XMLPath(), "settings", "ignore_fields_4_insert", "", ref value);
      clsGlobal.Ignore_4_InsertSort = value;

      /* Standard -- there shouldn't be anything platform specific here -- these should be shared */
      cxmlini.GetSettings(_help.XMLPath(), "settings", "utfnotation", "kd", ref value);
      // Only "kd" selects decomposed form D; any other value selects composed form C.
      if (value == "kd")
        clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormD;
      else
        clsGlobal.UTF8Normalization = System.Text.NormalizationForm.FormC;


      cxmlini.GetSettings(_help.XMLPath(), "settings", "diacritics", "1", ref value);
      if (value == "1")
        clsGlobal.UseDiacritics = true;
      else
        clsGlobal.UseDiacritics = false;

      //covered up in v4 for stabilization purposes
      cxmlini.GetSettings(_help.XMLPath(), "settings", "marc21_format", "1", ref value);
        // IsMARC21 ends up true whichever branch runs. Only "1" reads the 880 rule flag, so
        // otherwise b880SpecialRules keeps its earlier value.
        if (value == "1") {
          clsGlobal.IsMARC21 = true;
          cxmlini.GetSettings(_help.XMLPath(), "settings", "b880NormalizationSpecialRulesEx", "0", ref value);

          if (value == "0")
            clsGlobal.b880SpecialRules = false;
          else
            clsGlobal.b880SpecialRules = true;
         } else {
          clsGlobal.IsMARC21 = true;
        }

      cxmlini.GetSettings(_help.XMLPath(), "settings", "forceNormalization", "false", ref value);
      // Only the exact string "false" turns this off; any other value turns it on.
      if (value == "false")
        clsGlobal.bForceNormalization = false;
      else
        clsGlobal.bForceNormalization = true;

      /* END Standard calls */


      cxmlini.GetSettings(_help.XMLPath(), "xslt", "marcxml", "", ref value);
      // Expands the {XSLT} placeholder, e.g. "{XSLT}/x.xsl" becomes XSLTPath() plus "x.xsl". If
      // that file is missing, the bundled mnemonic stylesheet is used when present; otherwise the
      // missing path is kept.
      value = value.Replace("{XSLT}" + Path.DirectorySeparatorChar.ToString(), _help.XSLTPath());
      if (!File.Exists(value))
        if (File.Exists(_help.XSLTPath() + "MARC21slimMnemonic.xsl"))
          value = _help.XSLTPath() + "MARC21slimMnemonic.xsl";
      clsGlobal.MARCXMLPath = value;

      cxmlini.GetSettings(_help.XMLPath(), "settings", "marcxml_sax", "1", ref value);
      if (value == "1")
        clsGlobal.UseNativeMARCXML = true;
      else
        clsGlobal.UseNativeMARCXML = false;


      cxmlini.GetSettings(_help.XMLPath(), "xslt", "namespace", "0", ref value);
      if (value == "0")
        clsGlobal.UseNamespace = false;
      else
        clsGlobal.UseNamespace = true;

      /*==================================================END=============================*/

      cxmlini.GetSettings(_help.XMLPath(), "settings", "xslt_engine", "msxml", ref value);
      clsGlobal.XSLTENGINE = value;


      cxmlini.GetSettings(_help.XMLPath(), "settings", "autoupdate", "1", ref value);
        if (value == "1") {
          clsGlobal.AutoUpdate = true;
        } else {
          clsGlobal.AutoUpdate = false;
        }

      cxmlini.GetSettings(_help.XMLPath(), "settings", "recordsperpage", "100", ref value);
      // Stored as the raw string, unparsed, default "100".
      clsGlobal.RECORDS_PER_PAGE = value;
    }
  }
}
