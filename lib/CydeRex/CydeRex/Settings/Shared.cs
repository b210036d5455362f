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
    }
}
