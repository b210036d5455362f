using System;

namespace CydeRex.Pos.Ibm.Rco
{
    /// <summary>A file on the store controller.</summary>
    public class RcoFileInfo
    {
        public string Name { get; set; }
        /// <summary>The controller folder holding the file, ending with '/'.</summary>
        public string Directory { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
    }
}
