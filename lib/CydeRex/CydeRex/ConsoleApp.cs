/*
 * Every step after App.Init reads App.Instance, so the constructor's order matters:
 * SetupConnection needs InstanceData and InstanceType, and LoadStaticSettings needs the Connection
 * that SetupConnection sets. Two static holders come out of start-up, App.Instance.Connection and
 * DataController.ConnectionProfile. The single-instance lock is taken only when the caller asks
 * through AcquireMutex, by a named mutex or, on Unix, a locked file, and Dispose releases
 * whichever was taken.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CTS.Data;
using CydeRex.Data.AppDb;
using NLog;
using ServiceStack.Text;

namespace CydeRex
{
    /// <summary>
    /// The start-up every console program shares, as Global.asax does it for the web: App.Init,
    /// the connection profile from InstanceData/connections.json, then the settings from the app
    /// database. Disposing it releases the program's mutex and flushes the log.
    /// </summary>
    public class ConsoleApp : IDisposable
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Started at construction, so LogElapsedTime reports the time since the ConsoleApp was
        /// created, start-up included.
        /// </summary>
        readonly Stopwatch _elapsed = Stopwatch.StartNew();
        Mutex _mutex;
        /// <summary>
        /// -1 means no lock file is open; only the Unix branch of AcquireMutex sets it, and a
        /// failed open leaves it at -1.
        /// </summary>
        int _lockFile = -1;

        public ConsoleApp() : this(new string[0])
        {
        }

        public ConsoleApp(string[] args)
        {
            Assembly = Assembly.GetEntryAssembly();
            CommandLineParser = new CommandLineParser(args);
            // A null base directory puts InstanceData under the common application data folder.
            App.Init(Assembly, true, null);
            SetupConnection();
            LoadStaticSettings();
            _log.Debug("{0} started, StoreId:{1}, InstanceType:{2}, StoreType:{3}", App.Instance.EntryAssemblyName,
                Settings.Shared.StoreNumber, App.Instance.InstanceType, Settings.Licensing.StoreType);
        }

        public Assembly Assembly { get; private set; }
        public CommandLineParser CommandLineParser { get; private set; }

        /// <summary>
        /// One instance per program: false when another instance of this program holds it.
        /// </summary>
        public bool AcquireMutex()
        {
            string name = App.Instance.EntryAssemblyName;
            bool acquired;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Mono's named mutexes don't reach other processes: a lock on a file does.
                _lockFile = open(Path.Combine(Path.GetTempPath(), name + ".lock"), 0x42 /* O_RDWR|O_CREAT */, 0x1B6);
                // LOCK_NB makes flock fail at once rather than wait when another process holds the
                // lock; a failed open (-1) counts as not acquired.
                acquired = _lockFile >= 0 && flock(_lockFile, 6 /* LOCK_EX|LOCK_NB */) == 0;
            }
            else
            {
                // The Global\ prefix makes the name visible across Windows sessions; WaitOne(0)
                // tests the mutex without waiting.
                _mutex = new Mutex(false, "Global\\" + name);
                acquired = _mutex.WaitOne(0);
                // A mutex not acquired is dropped so Dispose won't call ReleaseMutex on one this
                // process doesn't own.
                if (!acquired) { _mutex.Dispose(); _mutex = null; }
            }
            if (!acquired) _log.Warn("{0} is already running", name);
            return acquired;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int open(string path, int flags, int mode);
        [DllImport("libc")]
        static extern int flock(int fd, int operation);
        [DllImport("libc")]
        static extern int close(int fd);

        public void HandleException(Exception ex)
        {
            ExceptionHandler.Handle(ex);
        }

        public void LogElapsedTime()
        {
            _log.Info("elapsed time {0}", _elapsed.Elapsed);
        }

        void SetupConnection()
        {
            string fileName = Path.Combine(App.Instance.Directories.InstanceData, "connections.json");
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Connection file missing", fileName);
            var connections = JsonSerializer.DeserializeFromString<List<Connection>>(File.ReadAllText(fileName));

            // The profile name falls back to ServerApps when the appSetting is absent or empty;
            // the Name match is case-sensitive and the first match wins.
            string connName = ConfigurationManager.AppSettings["serverAppConnectionProfile"];
            if (string.IsNullOrEmpty(connName))
                connName = "ServerApps";
            App.Instance.Connection = connections.FirstOrDefault(x => x.Name == connName);
            if (App.Instance.Connection == null)
                throw new ArgumentException("No connection named '" + connName + "' was found");

            var profile = new ConnectionProfile(App.Instance.Connection.Name);
            // The app connection is keyed "Hq" on a Headquarters install and "Store" otherwise and
            // made the default, so DataController.DefaultConnection resolves to it.
            string app = App.Instance.InstanceType == InstanceType.Headquarters ? "Hq" : "Store";
            profile.Connections.Add(app, new DataConnection(app, App.Instance.Connection.AppConnectString));
            profile.Connections.Add("Dw", new DataConnection("Dw", App.Instance.Connection.DwConnectString));
            profile.DefaultConnectionName = app;
            DataController.ConnectionProfile = profile;
        }

        /// <summary>
        /// Fills the settings classes ([PropertySet] of System scope, stored serialized) from the
        /// app database's SystemPropertySet rows, as the web's Global does.
        /// </summary>
        public void LoadStaticSettings()
        {
            // AppDb opens this new connection and disposes it when the loop ends.
            using (var db = new AppDb(new SqlConnection(App.Instance.Connection.AppConnectString)))
            {
                foreach (Type t in typeof(Settings.Shared).Assembly.GetTypes())
                {
                    var pro = (WELVANIX.Framework.PropertySetAttribute)Attribute.GetCustomAttribute(t, typeof(WELVANIX.Framework.PropertySetAttribute), false);
                    // Only types marked System scope with Serialize storage are read; any other
                    // type, or one with no stored row, is skipped.
                    if (pro == null || pro.Scope != WELVANIX.Framework.PropertySetScope.System || pro.StorageType != WELVANIX.Framework.PropertySetStorageType.Serialize)
                        continue;
                    SystemPropertySet set = db.SystemPropertySet.Get(t.FullName);
                    if (set == null) continue;
                    using (var xd = new WELVANIX.Common.Serialization.XmlDeserializer())
                    {
                        xd.IgnoreCreationErrors = true;
                        xd.Deserialize(set.prop_set_value);
                    }
                }
            }
        }

        public void Dispose()
        {
            // ReleaseMutex must run on the owning thread, so Dispose belongs on the thread that
            // called AcquireMutex.
            if (_mutex != null) { _mutex.ReleaseMutex(); _mutex.Dispose(); }
            if (_lockFile >= 0) close(_lockFile);
            LogManager.Flush();
        }
    }
}
