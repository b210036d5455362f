/*
 * Maps a ProductBatchHeader row, the head of a price batch, onto typed properties, each reading or
 * writing its ProductBatchHeaderFieldIndex slot of the shared static _fields array. BatchId links
 * the row to the ProductBatchDetail rows that list the batch's UPCs, and to the BatchId stored on
 * queued PosQueueItem rows. The four AutoApply columns pair a time with a sent time, one pair for
 * switching the batch on and one for switching it off.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of ProductBatchHeader: a price batch; auto-applied on and off at its AutoApply times.</summary>
    public class ProductBatchHeaderEntity : EntityBase2
    {
        /// <summary>
        /// There are eleven fields, and only BatchId is marked true. The index enum lists them in
        /// this order, so UnifyDiscTracking is 9 and BatchTypeKey is 10.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("BatchId", typeof(int), true),
            new EntityField2("Description", typeof(string)),
            new EntityField2("StartDate", typeof(DateTime)),
            new EntityField2("EndDate", typeof(DateTime)),
            new EntityField2("ShowInProcessItemUpdates", typeof(short)),
            new EntityField2("AutoApplyOnTime", typeof(DateTime)),
            new EntityField2("AutoApplyOnSentTime", typeof(DateTime)),
            new EntityField2("AutoApplyOffTime", typeof(DateTime)),
            new EntityField2("AutoApplyOffSentTime", typeof(DateTime)),
            new EntityField2("UnifyDiscTracking", typeof(bool)),
            new EntityField2("BatchTypeKey", typeof(int)),
        };

        public ProductBatchHeaderEntity() : base("ProductBatchHeader", _fields)
        {
        }

        public int BatchId { get { return GetValue<int>((int)ProductBatchHeaderFieldIndex.BatchId); } set { SetValue((int)ProductBatchHeaderFieldIndex.BatchId, value); } }
        public string Description { get { return GetValue<string>((int)ProductBatchHeaderFieldIndex.Description); } set { SetValue((int)ProductBatchHeaderFieldIndex.Description, value); } }
        public DateTime StartDate { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.StartDate); } set { SetValue((int)ProductBatchHeaderFieldIndex.StartDate, value); } }
        public DateTime EndDate { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.EndDate); } set { SetValue((int)ProductBatchHeaderFieldIndex.EndDate, value); } }
        /// <summary>
        /// Declared as typeof(short) in _fields rather than bool, and the property reads and writes
        /// it through the same short type.
        /// </summary>
        public short ShowInProcessItemUpdates { get { return GetValue<short>((int)ProductBatchHeaderFieldIndex.ShowInProcessItemUpdates); } set { SetValue((int)ProductBatchHeaderFieldIndex.ShowInProcessItemUpdates, value); } }
        /// <summary>
        /// The On pair and the Off pair sit in adjacent slots 5 to 8, each as a time followed by
        /// its sent time.
        /// </summary>
        public DateTime AutoApplyOnTime { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.AutoApplyOnTime); } set { SetValue((int)ProductBatchHeaderFieldIndex.AutoApplyOnTime, value); } }
        public DateTime AutoApplyOnSentTime { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.AutoApplyOnSentTime); } set { SetValue((int)ProductBatchHeaderFieldIndex.AutoApplyOnSentTime, value); } }
        public DateTime AutoApplyOffTime { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.AutoApplyOffTime); } set { SetValue((int)ProductBatchHeaderFieldIndex.AutoApplyOffTime, value); } }
        public DateTime AutoApplyOffSentTime { get { return GetValue<DateTime>((int)ProductBatchHeaderFieldIndex.AutoApplyOffSentTime); } set { SetValue((int)ProductBatchHeaderFieldIndex.AutoApplyOffSentTime, value); } }
        public bool UnifyDiscTracking { get { return GetValue<bool>((int)ProductBatchHeaderFieldIndex.UnifyDiscTracking); } set { SetValue((int)ProductBatchHeaderFieldIndex.UnifyDiscTracking, value); } }
        public int BatchTypeKey { get { return GetValue<int>((int)ProductBatchHeaderFieldIndex.BatchTypeKey); } set { SetValue((int)ProductBatchHeaderFieldIndex.BatchTypeKey, value); } }
    }
}
