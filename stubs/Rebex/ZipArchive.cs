// stubs/Rebex: a replacement for Rebex ZIP's ZipArchive (see Rebex.csproj), over
// System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace Rebex.IO
{
    public enum TraversalMode { NonRecursive }
}

namespace Rebex.IO.Compression
{
    /// <summary>A zip file, created when it doesn't exist; written when disposed.</summary>
    public class ZipArchive : IDisposable
    {
        readonly System.IO.Compression.ZipArchive _zip;

        public ZipArchive(string path)
        {
            _zip = ZipFile.Open(path, File.Exists(path) ? ZipArchiveMode.Update : ZipArchiveMode.Create);
        }

        /// <summary>Adds a file into the archive folder target ("\" or "/" for the root).</summary>
        public void Add(string sourcePath, string targetPath, Rebex.IO.TraversalMode mode)
        {
            string folder = targetPath.Replace('\\', '/').Trim('/');
            string name = Path.GetFileName(sourcePath);
            _zip.CreateEntryFromFile(sourcePath, folder.Length == 0 ? name : folder + "/" + name);
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
