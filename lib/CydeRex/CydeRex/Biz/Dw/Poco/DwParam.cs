namespace CydeRex.Biz.Dw.Poco
{
    /// <summary>A row of the warehouse's dw_param: a named setting of the warehouse loads.</summary>
    public class DwParam
    {
        public string param_name { get; set; }
        public string param_value { get; set; }
    }
}
