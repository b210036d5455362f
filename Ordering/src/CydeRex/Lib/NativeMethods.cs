using System;
using System.Runtime.InteropServices;
using NLog;

namespace CydeRex.Lib
{
    /// <summary>
    /// Calls into the handheld's operating system (coredll).
    /// </summary>
    public static class NativeMethods
    {
        private static Logger _log = LogManager.GetCurrentClassLogger();

        public const uint KEYEVENTF_KEYUP = 0x0002;

        /// <summary>Presses (or with KEYEVENTF_KEYUP releases) a key, as the keyboard would.</summary>
        [DllImport("coredll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);

        /// <summary>
        /// Ends a process with exitCode, logging the reason first. processId 0 is this process.
        /// </summary>
        public static void TerminateProcess(uint exitCode, int processId, string reason)
        {
            _log.Error("terminating with exit code {0}: {1}", exitCode, reason);
            LogManager.Flush();
            Environment.Exit((int)exitCode);
        }
    }
}
