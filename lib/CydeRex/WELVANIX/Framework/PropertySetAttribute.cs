using System;

namespace WELVANIX.Framework
{
    /// <summary>
    /// Marks a settings class: where its values live (Scope) and how they are stored
    /// (StorageType). System-scope, serialized sets are rows of the app database's
    /// SystemPropertySet, keyed by the class's full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class PropertySetAttribute : Attribute
    {
        public PropertySetScope Scope { get; set; }
        public PropertySetStorageType StorageType { get; set; }
    }

    public enum PropertySetScope
    {
        System,
    }

    public enum PropertySetStorageType
    {
        Serialize,
    }
}
