namespace CydeRex.Data.AppDb
{
    /// <summary>A row of system_property_set: one serialized settings class.</summary>
    public class SystemPropertySet
    {
        public string prop_set_name { get; set; }
        public string prop_set_value { get; set; }
    }
}
