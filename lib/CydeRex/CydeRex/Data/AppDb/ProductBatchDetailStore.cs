namespace CydeRex.Data.AppDb
{
    /// <summary>
    /// A row of ProductBatchDetailStore: an item whose discountable flag a running batch turned
    /// off at a store, and whether to turn it on again when the batch ends.
    /// </summary>
    public class ProductBatchDetailStore
    {
        public int BatchId { get; set; }
        public int StoreId { get; set; }
        public string Upc { get; set; }
        public bool EnableDiscountableAtBatchEnd { get; set; }
    }
}
