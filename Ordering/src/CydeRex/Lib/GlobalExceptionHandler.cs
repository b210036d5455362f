using System;
using System.Reflection;
using NLog;

namespace CydeRex.Lib
{
    /// <summary>
    /// Logs an exception that nothing else caught, with the application it ended.
    /// </summary>
    public static class GlobalExceptionHandler
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        public static Assembly EntryAssembly { get; set; }

        public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string application = EntryAssembly == null ? "" : EntryAssembly.GetName().Name;
            _log.Fatal("unhandled exception in {0}: {1}", application, e.ExceptionObject);
            LogManager.Flush();
        }
    }
}
