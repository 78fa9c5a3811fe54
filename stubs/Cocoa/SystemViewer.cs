// Stands in for Apple's Cocoa bindings (the desktop's part): on macOS a file or an address that the
// program hands to the system opens in its viewer. Here the program's Process.Start calls find
// this `xdg-open`, which prints `open: <target>` instead.
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace AppKit
{
    static class SystemViewer
    {
        [ModuleInitializer]
        internal static void Install()
        {
            try
            {
                string sDir = Path.Combine(Path.GetTempPath(), "cocoa-standin-" + Environment.UserName);
                string sFile = Path.Combine(sDir, "xdg-open");
                Directory.CreateDirectory(sDir);
                File.WriteAllText(sFile, "#!/bin/sh\necho \"open: $1\"\n");
                File.SetUnixFileMode(sFile, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                string sPath = Environment.GetEnvironmentVariable("PATH") ?? "";
                if (!sPath.StartsWith(sDir + Path.PathSeparator))
                    Environment.SetEnvironmentVariable("PATH", sDir + Path.PathSeparator + sPath);
            }
            catch
            {
            }
        }
    }
}
