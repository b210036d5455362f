// stubs/Hostproc: a plain stand-in for WELVANIX_Hostproc.exe, the framework's import program for
// host feeds, which HostprocFilter (007) runs from its own folder after filtering. It imports
// nothing: it names each filtered feed it finds in FeedDir (its App.config) and exits 0.
using System;
using System.Configuration;
using System.IO;

namespace Hostproc
{
    static class Program
    {
        static int Main()
        {
            string dir = ConfigurationManager.AppSettings["FeedDir"];
            foreach (var feed in Directory.GetFiles(dir, "*.zip"))
                Console.WriteLine("WELVANIX_Hostproc: host feed {0} found", Path.GetFileName(feed));
            return 0;
        }
    }
}
