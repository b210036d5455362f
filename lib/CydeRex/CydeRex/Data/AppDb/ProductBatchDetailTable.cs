/*
 * Looks up a price batch's item and stamps it as sent, reporting the stamp as a ServiceResult.
 */
using System;
using System.Linq;
using CydeRex.Pos;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class ProductBatchDetailTable
    {
        readonly AppDb _db;

        public ProductBatchDetailTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>The item of the batch, or null.</summary>
        public ProductBatchDetail Get(int batchId, string upc)
        {
            return _db.Cn.Query<ProductBatchDetail>("select BatchId, Upc from ProductBatchDetail where BatchId=@batchId and Upc=@upc",
                new { batchId, upc }).SingleOrDefault();
        }

        /// <summary>Stamps the item of the batch as sent to the POS.</summary>
        public ServiceResult MarkSent(int batchId, string upc)
        {
            var result = new ServiceResult();
            // Execute returns the count of rows updated; the stamp is the local clock time.
            int n = _db.Cn.Execute("update ProductBatchDetail set SentTime=@now where BatchId=@batchId and Upc=@upc",
                new { now = DateTime.Now, batchId, upc });
            // Success needs exactly one updated row; zero means the UPC is not in that batch.
            result.Successful = n == 1;
            // The message begins with ", " and reads as a tail to another text, e.g. ", batch 42
            // marked sent" or ", not in batch 42".
            result.Messages.Add(n == 1 ? string.Format(", batch {0} marked sent", batchId) : string.Format(", not in batch {0}", batchId));
            return result;
        }
    }
}
