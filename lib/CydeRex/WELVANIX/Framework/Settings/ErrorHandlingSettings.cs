namespace WELVANIX.Framework.Settings
{
    /// <summary>Where error reports go, loaded from the app database with the other settings.</summary>
    [PropertySet(Scope = PropertySetScope.System, StorageType = PropertySetStorageType.Serialize)]
    public static class ErrorHandlingSettings
    {
        public static string ErrorReportsPath { get; set; } = "";
    }
}
