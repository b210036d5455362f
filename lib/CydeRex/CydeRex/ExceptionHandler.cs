using System;
using NLog;

namespace CydeRex
{
    /// <summary>
    /// Reports an exception that a program could not handle: the full exception goes to the log.
    /// </summary>
    public static class ExceptionHandler
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();

        public static void Handle(Exception ex, object context = null)
        {
            _log.Error(ex, "Unhandled exception");
        }
    }
}
