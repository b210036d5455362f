using NLog;

namespace CydeRex.Lib
{
    public static class LogUtils
    {
        /// <summary>
        /// Makes the application's version available to the layouts (${gdc:item=version}) and
        /// logs the start.
        /// </summary>
        public static void SetupLogging(Logger logger, string version)
        {
            GlobalDiagnosticsContext.Set("version", version);
            logger.Info("{0} {1} starting", logger.Name, version);
        }
    }
}
