using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using CTS.Common;

namespace CydeRex
{
    /// <summary>
    /// The running program: its name, its install's folders and type, and the connection profile
    /// it works on. Init is called once by each start-up (ConsoleApp, the web's Global) and may be
    /// called again.
    /// </summary>
    public class App
    {
        public static App Instance { get; private set; }

        /// <summary>
        /// baseDirectory is the folder holding InstanceData; null means the common application
        /// data folder. The instance type comes from appSetting instanceType (default Store).
        /// </summary>
        public static void Init(Assembly entryAssembly, bool console, string baseDirectory)
        {
            var app = new App();
            app.EntryAssemblyName = entryAssembly.GetName().Name;
            app.Directories = new AppDirectories(baseDirectory ?? PathUtils.GetCommonAppDataPath());
            string instanceType = ConfigurationManager.AppSettings["instanceType"];
            app.InstanceType = string.IsNullOrEmpty(instanceType) ? InstanceType.Store : (InstanceType)Enum.Parse(typeof(InstanceType), instanceType, true);
            Instance = app;
        }

        public string EntryAssemblyName { get; private set; }
        public InstanceType InstanceType { get; private set; }
        public AppDirectories Directories { get; private set; }
        public Connection Connection { get; set; }
    }

    public class AppDirectories
    {
        public AppDirectories(string baseDirectory)
        {
            Base = baseDirectory;
        }

        public string Base { get; private set; }
        public string InstanceData { get { return Path.Combine(Base, "InstanceData"); } }
    }
}
