/*
 * Maps a ProductBatchDetail row, one UPC in a price batch, onto two typed properties;
 * CreatePosUpdateBatch reads this table directly by BatchId, ordered by Upc, to choose the items
 * it queues.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of ProductBatchDetail: an item of a price batch.</summary>
    public class ProductBatchDetailEntity : EntityBase2
    {
        /// <summary>
        /// Order must match ProductBatchDetailFieldIndex: BatchId is 0 and Upc is 1, and both are
        /// marked true.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("BatchId", typeof(int), true),
            new EntityField2("Upc", typeof(string), true),
        };

        public ProductBatchDetailEntity() : base("ProductBatchDetail", _fields)
        {
        }

        public int BatchId { get { return GetValue<int>((int)ProductBatchDetailFieldIndex.BatchId); } set { SetValue((int)ProductBatchDetailFieldIndex.BatchId, value); } }
        public string Upc { get { return GetValue<string>((int)ProductBatchDetailFieldIndex.Upc); } set { SetValue((int)ProductBatchDetailFieldIndex.Upc, value); } }
    }
}
