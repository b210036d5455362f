using WELVANIX.Framework;

namespace CydeRex.Settings
{
    /// <summary>Settings of a chain-store install, loaded from the app database at start-up.</summary>
    [PropertySet(Scope = PropertySetScope.System, StorageType = PropertySetStorageType.Serialize)]
    public static class ChainStore
    {
        /// <summary>The folder where a chain store stages its closed transaction logs.</summary>
        public static string Cs_TlogPath { get; set; } = "";
    }
}
