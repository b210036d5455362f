using System;
using System.IO;

namespace CTS.Common
{
    public static class PathUtils
    {
        /// <summary>
        /// The company's folder under the machine's common application data (%ProgramData%).
        /// </summary>
        public static string GetCommonAppDataPath()
        {
            string common = Environment.GetEnvironmentVariable("ProgramData");
            if (string.IsNullOrEmpty(common))
                common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(common, "CydeRex");
        }
    }
}
