// Stands in for the bundled Internet Archive to HathiTrust plug-in, which can't be had here.
// helpers.LoadPlugins lists it and helpers.RunPlugin creates Connection, sets parent_window and
// calls Startup.
using System;

namespace ia2hathitrust
{
    public class Connection
    {
        public object parent_window { get; set; }

        public void Startup()
        {
            Console.WriteLine("plug-in: Internet Archive to HathiTrust ran (stand-in; it has no tools of its own)");
        }
    }
}
