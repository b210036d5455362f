using System;

namespace CydeRex.Data.AppDb
{
    /// <summary>A row of ProductBatchDetail: an item of a price batch; SentTime when it went to the POS.</summary>
    public class ProductBatchDetail
    {
        public int BatchId { get; set; }
        public string Upc { get; set; }
        public string BatchPriceMethod { get; set; }
        public short BatchDealQty { get; set; }
        public decimal BatchSpecialPrice { get; set; }
        public DateTime? SentTime { get; set; }
    }
}
