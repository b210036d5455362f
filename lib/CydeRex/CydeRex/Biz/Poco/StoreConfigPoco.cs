namespace CydeRex.Biz.Poco
{
    /// <summary>A row of StoreConfig, as Dapper reads it.</summary>
    public class StoreConfigPoco
    {
        public short StoreId { get; set; }
        public string StoreName { get; set; }
        public string SoftwareVersion { get; set; }
        public string ItemStatus { get; set; }
        public string ConnectString { get; set; }
        public string IbmPosIpAddr { get; set; }
        public string IbmPosFtpUid { get; set; }
        public string IbmPosFtpPwd { get; set; }
        public string IbmPosFtpTlogPath { get; set; }
        public string IbmPosFtpTlogFilespec { get; set; }
    }
}
