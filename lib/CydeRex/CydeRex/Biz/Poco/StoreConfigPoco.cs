namespace CydeRex.Biz.Poco
{
    /// <summary>A row of StoreConfig, as Dapper reads it.</summary>
    public class StoreConfigPoco
    {
        public short StoreId { get; set; }
    }
}
