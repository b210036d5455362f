namespace CydeRex.Data.AppDb
{
    /// <summary>A row of ProductBatchDetail: an item of a price batch.</summary>
    public class ProductBatchDetail
    {
    }
}
