using System;
using WELVANIX.Framework;

namespace CydeRex.Settings
{
    /// <summary>
    /// Settings every install shares, loaded from the app database at start-up.
    /// </summary>
    [PropertySet(Scope = PropertySetScope.System, StorageType = PropertySetStorageType.Serialize)]
    public static class Shared
    {
        public static short StoreNumber { get; set; }
        /// <summary>The folder of the closed transaction logs the warehouse loads.</summary>
        public static string Dw_TlogPath { get; set; } = "";
        /// <summary>The product that sales without items are booked to.</summary>
        public static string Dw_IbmTlogStandaloneTransactionUpc { get; set; } = "";
        /// <summary>Logs of days before this date are archived without loading.</summary>
        public static string Dw_TlogStartDate { get; set; } = "";
        /// <summary>Comma list of TLOG string types not to warn about.</summary>
        public static string Dw_SuppressWarningStringTypes { get; set; } = "";
        /// <summary>The times of day a closed log is expected, by the store's close (before or after midnight).</summary>
        public static DateTime Dw_StoreClose_BeforeMidnightStartTime { get; set; }
        public static DateTime Dw_StoreClose_BeforeMidnightEndTime { get; set; }
        public static DateTime Dw_StoreClose_AfterMidnightStartTime { get; set; }
        public static DateTime Dw_StoreClose_AfterMidnightEndTime { get; set; }
        public static string Email_FromAddr { get; set; } = "";
        public static string Email_SystemAdministratorEmailAddress { get; set; } = "";
        public static string Email_SmtpServer { get; set; } = "";
        public static int Email_SmtpPort { get; set; } = 25;
        public static bool Email_EnableSSL { get; set; }
        public static string Email_SmtpUid { get; set; } = "";
        public static string Email_SmtpPwd { get; set; } = "";
    }
}
