/*
 * Handles ASP.NET application events to bring the service up: it initialises the app, picks a
 * database connection profile from a JSON file, loads system settings stored in the database and
 * records crash reports. Startup and Application_Start run the same steps in the same order. That
 * order matters because SetupConnection reads App.Instance.Directories, set by App.Init, and
 * assigns App.Instance.Connection, whose connect string LoadStaticSettings then uses. A shared
 * HttpRuntime.Cache entry limits how often settings reload, and each catch block logs the
 * exception and tries to save a report to disk and database.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Collections.Generic;
using NLog;
using CydeRex;
using CydeRex.Data;
using ServiceStack.Text;
using Settings = CydeRex.Settings;

namespace ElteNia
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Per-instance flag. ASP.NET pools several HttpApplication objects and Application_Start
        /// never sets this flag, so the first request each instance handles runs Startup.
        /// </summary>
        bool _startupCalled;

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            if (!_startupCalled)
            {
                _log.Debug("Calling Startup from BeginRequest");
                Startup();
            }
            // Runs on every request, and the cache check inside makes it return at once between
            // reloads.
            CheckReloadSettings();
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            Exception ex = Server.GetLastError();
            _log.ErrorException("Application_Error", ex);

            // Any failure while building or saving the report is logged rather than raised again
            // from the error handler.
            try
            {
                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                WELVANIX.Common.ExceptionReport report = new WELVANIX.Common.ExceptionReport(ex, asm);
                report.ContextInfo = new Dictionary<string, string>();
                report.ContextInfo.Add("store-number", string.Format("{0:g0}", Settings.Shared.StoreNumber));
                report.SaveToDisk(WELVANIX.Framework.Settings.ErrorHandlingSettings.ErrorReportsPath, asm);
                report.SaveToDb(App.Instance.Connection.AppConnectString);
            }
            catch (Exception reportEx)
            {
                _log.ErrorException("Application_Error", reportEx);
            }
        }

        protected void Application_Start(Object sender, EventArgs e)
        {
            // App.Init gets null for its directory argument here, while Startup passes the parent
            // of the base directory.
            try
            {
                // Store App initialisation
                CydeRex.App.Init(System.Reflection.Assembly.GetExecutingAssembly(), false, null);

                // Setup connection
                SetupConnection();

                // Load settings
                CheckReloadSettings();

                // Log Start
                _log.Info(string.Format("Store Number: {0}", Settings.Shared.StoreNumber));
                _log.Info(string.Format("Install Type: {0}", Settings.Licensing.StoreType));
                _log.Info(string.Format("Error Path: {0}", WELVANIX.Framework.Settings.ErrorHandlingSettings.ErrorReportsPath));
            }
            catch (Exception ex)
            {
                _log.Error("Application_Start", ex);

                // catch it here, its sometimes a problem with WELVANIX Data Framework
                // when the original exception occurs
                try
                {
                    System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
                        
                    WELVANIX.Common.ExceptionReport report = new WELVANIX.Common.ExceptionReport(ex, asm);
                    report.ContextInfo = new Dictionary<string, string>();
                    report.ContextInfo.Add("store-number", string.Format("{0:g0}", Settings.Shared.StoreNumber));
                    report.SaveToDisk(WELVANIX.Framework.Settings.ErrorHandlingSettings.ErrorReportsPath, asm);
                    // This report goes to the data controller's default connection rather than
                    // App.Instance.Connection, which SetupConnection only assigns partway through.
                    report.SaveToDb(CTS.Data.DataController.DefaultConnection.ConnectString);
                }
                catch (Exception reportEx)
                {
                    _log.Error("Application_Start: unable to create crash report", reportEx);
                }
            }
        }

        /// <summary>
        /// reload the latest system settings if the cache has expired
        /// </summary>
        protected void CheckReloadSettings()
        {
            const string SETTINGS_LOAD_TIME = "settingsLoadTime";

            // Settings reload only when the entry is missing. Suppose they load at minute 0 with
            // the 15-minute absolute expiry: requests before minute 15 skip the reload, and the
            // first request after it reloads and inserts the entry again. The cache is shared by
            // all application instances, so one reload serves them all, though concurrent requests
            // that both find the entry missing each reload.
            var loadTime = System.Web.HttpRuntime.Cache.Get(SETTINGS_LOAD_TIME);
            if (loadTime != null) return;

            LoadStaticSettings();

            // The stored value is the load time as text, but only the entry's presence is checked.
            System.Web.HttpRuntime.Cache.Insert(SETTINGS_LOAD_TIME, string.Format("{0}", DateTime.Now), null, DateTime.Now.AddMinutes(15), System.Web.Caching.Cache.NoSlidingExpiration);
        }

        private void LoadStaticSettings()
        {
            /* dyanmically load the latest dlls from bin folder in case they have changed since application start
             * this would mean that if settings or infrastructure get re-base, the service doesnt need to be recycled 
             * to get such updates.
             */

            // load assemblies below this line
            var imports = System.IO.Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin"), "CydeRex*.dll");
            // GetFiles returns full paths, and Path.Combine returns its second argument unchanged
            // when that argument is rooted, so LoadFile receives each file's full path. A file
            // that fails to load is skipped.
            for (var x = 0; x < imports.Length; x += 1)
            {
                try { System.Reflection.Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imports[x])); }
                catch (Exception) { /* intentional no-op */ }
            }

            // One database context serves every lookup below, built from the connection that
            // SetupConnection chose, so SetupConnection must run first.
            using (CydeRex.Data.AppDb.AppDb db = new CydeRex.Data.AppDb.AppDb(new System.Data.SqlClient.SqlConnection(CydeRex.App.Instance.Connection.AppConnectString)))
            {
                foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type t in asm.GetTypes())
                    {
                        // Only an attribute declared directly on the type counts (inherit is
                        // false), and only system-scoped property sets stored as serialized values
                        // are read.
                        WELVANIX.Framework.PropertySetAttribute pro = (WELVANIX.Framework.PropertySetAttribute)Attribute.GetCustomAttribute(t, typeof(WELVANIX.Framework.PropertySetAttribute), false);
                        if (pro == null) { continue; }
                        if (pro.Scope != WELVANIX.Framework.PropertySetScope.System) { continue; }
                        if (pro.StorageType != WELVANIX.Framework.PropertySetStorageType.Serialize) { continue; }

                        // Rows are keyed by the type's full name, and a type with no stored row is
                        // skipped.
                        CydeRex.Data.AppDb.SystemPropertySet set = db.SystemPropertySet.Get(t.FullName);
                        if (set != null)
                        {
                            using (WELVANIX.Common.Serialization.XmlDeserializer xd = new WELVANIX.Common.Serialization.XmlDeserializer())
                            {
                                xd.IgnoreCreationErrors = true;
                                xd.Deserialize(set.prop_set_value);
                            }
                        }
                    }
                }
            }
        }

        private void SetupConnection()
        {
            // Load JSON connection file
            string fileName = Path.Combine(CydeRex.App.Instance.Directories.InstanceData, "connections.json");

            // A missing file or an empty list aborts with an exception that the calling method
            // logs and reports.
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Connection file missing", fileName);

            string json = File.ReadAllText(fileName);
            var connections = JsonSerializer.DeserializeFromString<List<Connection>>(json);
            if (connections.Count == 0)
                throw new ArgumentException("No connections defined in " + fileName);

            // The profile name comes from this appSettings key and falls back to ServerApps when
            // absent or empty. The first entry whose Name matches exactly, case included, becomes
            // App.Instance.Connection.
            string connName = System.Configuration.ConfigurationManager.AppSettings["serverAppConnectionProfile"];
            if (string.IsNullOrEmpty(connName))
                connName = "ServerApps";

            CydeRex.App.Instance.Connection = connections.Where(x => x.Name == connName).FirstOrDefault();
            if (CydeRex.App.Instance.Connection == null)
                throw new ArgumentException("No connection named '" + connName + "' was found");

            // Create connection profile
            CTS.Data.ConnectionProfile profile = new CTS.Data.ConnectionProfile(CydeRex.App.Instance.Connection.Name);
            // Store and Hybrid instances get Store and Dw connections with Store as default, and
            // Headquarters gets Hq and Dw with Hq as default. In both cases the default uses the
            // app connect string and Dw uses the Dw connect string. Any other instance type leaves
            // the profile with no connections.
            switch (CydeRex.App.Instance.InstanceType)
            {
                case InstanceType.Store:
                case InstanceType.Hybrid:
                    profile.Connections.Add("Store", new CTS.Data.DataConnection("Store", CydeRex.App.Instance.Connection.AppConnectString));
                    profile.Connections.Add("Dw", new CTS.Data.DataConnection("Dw", CydeRex.App.Instance.Connection.DwConnectString));
                    profile.DefaultConnectionName = "Store";
                    break;
                case InstanceType.Headquarters:
                    profile.Connections.Add("Hq", new CTS.Data.DataConnection("Hq", CydeRex.App.Instance.Connection.AppConnectString));
                    profile.Connections.Add("Dw", new CTS.Data.DataConnection("Dw", CydeRex.App.Instance.Connection.DwConnectString));
                    profile.DefaultConnectionName = "Hq";
                    break;
            }
  
            // The profile is assigned to the static DataController, so it is shared across the
            // application domain.
            CTS.Data.DataController.ConnectionProfile = profile;
        }

        private void Startup()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                // The base directory is the application root, and its parent is what App.Init
                // receives below.
                _log.Debug("Starting in base directory: {0}", di.FullName);

                // Store App initialisation
                CydeRex.App.Init(System.Reflection.Assembly.GetExecutingAssembly(), false, di.Parent.FullName);

                // Setup connection
                SetupConnection();

                // Load settings
                CheckReloadSettings();

                // Startup Logging
                _log.Debug("StoreId:{0}, InstanceType:{1}, StoreType:{2}", Settings.Shared.StoreNumber, CydeRex.App.Instance.InstanceType, Settings.Licensing.StoreType);

                // Set last, so any exception above leaves the flag false and the next BeginRequest
                // on this instance calls Startup again.
                _startupCalled = true;
            }
            catch (Exception ex)
            {
                _log.ErrorException("Startup", ex);

                try
                {
                    System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                    WELVANIX.Common.ExceptionReport report = new WELVANIX.Common.ExceptionReport(ex, asm);
                    report.ContextInfo = new Dictionary<string, string>();
                    report.ContextInfo.Add("store-number", string.Format("{0:g0}", Settings.Shared.StoreNumber));
                    report.SaveToDisk(WELVANIX.Framework.Settings.ErrorHandlingSettings.ErrorReportsPath, asm);
                    report.SaveToDb(CydeRex.App.Instance.Connection.AppConnectString);
                }
                catch (Exception reportEx)
                {
                    _log.ErrorException("Startup Error", reportEx);
                }
            }
        }

        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
    }
}
