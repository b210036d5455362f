using WELVANIX.Framework;

namespace CydeRex.Settings
{
    /// <summary>
    /// The install's licensed type, loaded from the app database like every other setting.
    /// </summary>
    [PropertySet(Scope = PropertySetScope.System, StorageType = PropertySetStorageType.Serialize)]
    public static class Licensing
    {
        public static StoreType StoreType { get; set; }
    }
}
