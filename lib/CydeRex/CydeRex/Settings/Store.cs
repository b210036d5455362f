using WELVANIX.Framework;

namespace CydeRex.Settings
{
    /// <summary>Settings of a store install, loaded from the app database at start-up.</summary>
    [PropertySet(Scope = PropertySetScope.System, StorageType = PropertySetStorageType.Serialize)]
    public static class Store
    {
        /// <summary>The controller folder of the transaction logs, e.g. /ADX_IDT1.</summary>
        public static string Pos_Ibm_ControllerTlogPath { get; set; } = "";
        /// <summary>ReportProc: how long to wait for a print request (ms), on which loopback UDP port, and for how long to run.</summary>
        public static int ReportProc_PollingInterval { get; set; } = 60000;
        public static int ReportProc_Port { get; set; }
        public static double ReportProc_MaxRunMinutes { get; set; }
    }
}
