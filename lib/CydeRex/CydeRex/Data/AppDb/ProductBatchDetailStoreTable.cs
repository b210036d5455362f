/*
 * Reads, adds and removes ProductBatchDetailStore rows over the AppDb's connection with Dapper,
 * each row picked by batch, store and UPC.
 */
using System.Linq;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class ProductBatchDetailStoreTable
    {
        readonly AppDb _db;

        public ProductBatchDetailStoreTable(AppDb db)
        {
            _db = db;
        }

        public ProductBatchDetailStore Get(int batchId, int storeId, string upc)
        {
            // SingleOrDefault gives null when no row matches and throws if more than one does.
            return _db.Cn.Query<ProductBatchDetailStore>("select BatchId, StoreId, Upc, EnableDiscountableAtBatchEnd from ProductBatchDetailStore where BatchId=@batchId and StoreId=@storeId and Upc=@upc",
                new { batchId, storeId, upc }).SingleOrDefault();
        }

        public void Insert(ProductBatchDetailStore row)
        {
            // Dapper binds the row's properties by name to the @ parameters.
            _db.Cn.Execute("insert into ProductBatchDetailStore (BatchId, StoreId, Upc, EnableDiscountableAtBatchEnd) values (@BatchId, @StoreId, @Upc, @EnableDiscountableAtBatchEnd)",
                row);
        }

        public void Delete(ProductBatchDetailStore row)
        {
            // Only the three key columns select the row; EnableDiscountableAtBatchEnd plays no
            // part, and a missing row deletes nothing without error.
            _db.Cn.Execute("delete from ProductBatchDetailStore where BatchId=@BatchId and StoreId=@StoreId and Upc=@Upc", row);
        }
    }
}
