/*
 * Maps a PosQueueItem row, one UPC of a queued batch, onto typed properties through the
 * PosQueueItemFieldIndex slots of a static _fields array. HeaderKey ties the item to its
 * PosQueueHeader row, and BatchId ties it to the price batch it came from. CreatePosUpdateBatch
 * inserts only HeaderKey, Upc and BatchId, so the process times, ProcessStatus and Successful are
 * not set when the item is queued.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of PosQueueItem: one item of a POS queue batch and the outcome of sending it.</summary>
    public class PosQueueItemEntity : EntityBase2
    {
        /// <summary>
        /// PosQueueItemKey has both extra arguments true, like HeaderKey on the header entity;
        /// HeaderKey here is a plain field that GetPosQueueHeaderByHeaderKey filters items on.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("PosQueueItemKey", typeof(int), true, true),
            new EntityField2("HeaderKey", typeof(int)),
            new EntityField2("Upc", typeof(string)),
            new EntityField2("BatchId", typeof(int)),
            new EntityField2("ProcessStartTime", typeof(DateTime)),
            new EntityField2("ProcessStopTime", typeof(DateTime)),
            new EntityField2("ProcessStatus", typeof(string)),
            new EntityField2("Successful", typeof(bool)),
        };

        public PosQueueItemEntity() : base("PosQueueItem", _fields)
        {
        }

        public int PosQueueItemKey { get { return GetValue<int>((int)PosQueueItemFieldIndex.PosQueueItemKey); } set { SetValue((int)PosQueueItemFieldIndex.PosQueueItemKey, value); } }
        /// <summary>
        /// Must equal the owning header's HeaderKey for GetPosQueueHeaderByHeaderKey to find this
        /// item, because items are selected on this column alone.
        /// </summary>
        public int HeaderKey { get { return GetValue<int>((int)PosQueueItemFieldIndex.HeaderKey); } set { SetValue((int)PosQueueItemFieldIndex.HeaderKey, value); } }
        public string Upc { get { return GetValue<string>((int)PosQueueItemFieldIndex.Upc); } set { SetValue((int)PosQueueItemFieldIndex.Upc, value); } }
        /// <summary>
        /// Named Batchid, but it reads and writes the BatchId slot.
        /// </summary>
        public int Batchid { get { return GetValue<int>((int)PosQueueItemFieldIndex.BatchId); } set { SetValue((int)PosQueueItemFieldIndex.BatchId, value); } }
        public DateTime ProcessStartTime { get { return GetValue<DateTime>((int)PosQueueItemFieldIndex.ProcessStartTime); } set { SetValue((int)PosQueueItemFieldIndex.ProcessStartTime, value); } }
        public DateTime ProcessStopTime { get { return GetValue<DateTime>((int)PosQueueItemFieldIndex.ProcessStopTime); } set { SetValue((int)PosQueueItemFieldIndex.ProcessStopTime, value); } }
        public string ProcessStatus { get { return GetValue<string>((int)PosQueueItemFieldIndex.ProcessStatus); } set { SetValue((int)PosQueueItemFieldIndex.ProcessStatus, value); } }
        public bool Successful { get { return GetValue<bool>((int)PosQueueItemFieldIndex.Successful); } set { SetValue((int)PosQueueItemFieldIndex.Successful, value); } }

        /// <summary>The item's batch, when fetched with it.</summary>
        public PosQueueHeaderEntity PosQueueHeader { get; set; }
    }
}
