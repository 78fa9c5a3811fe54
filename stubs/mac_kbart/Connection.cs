// Stands in for the bundled KBART plug-in, which can't be had here. helpers.LoadPlugins lists it
// and helpers.RunPlugin creates Connection, sets parent_window and calls Startup.
using System;

namespace mac_kbart
{
    public class Connection
    {
        public object parent_window { get; set; }

        public void Startup()
        {
            Console.WriteLine("plug-in: KBART Tools ran (stand-in; it has no tools of its own)");
        }
    }
}
