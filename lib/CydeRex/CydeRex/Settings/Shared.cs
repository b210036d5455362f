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
    }
}
