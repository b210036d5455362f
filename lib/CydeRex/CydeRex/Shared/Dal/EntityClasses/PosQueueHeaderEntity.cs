/*
 * Maps a PosQueueHeader row onto typed properties, each reading or writing the slot of the shared
 * static _fields array that PosQueueHeaderFieldIndex picks. PosQueueItem holds the child items
 * that PosQueueService.GetPosQueueHeaderByHeaderKey loads for it. PosQueueService finds unsent
 * batches by a null ProcessStopTime and loads one by HeaderKey.
 */
using System;
using CydeRex.Shared.Dal.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of PosQueueHeader: a batch of items to send to the POS controller; unsent while ProcessStopTime is NULL.</summary>
    public class PosQueueHeaderEntity : EntityBase2
    {
        /// <summary>
        /// HeaderKey is the only field here with both extra arguments true, and it is the one field
        /// GetPosQueueHeaderByHeaderKey sets before fetching the row.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("HeaderKey", typeof(int), true, true),
            new EntityField2("Source", typeof(string)),
            new EntityField2("LoginName", typeof(string)),
            new EntityField2("ProcessStartTime", typeof(DateTime)),
            new EntityField2("ProcessStopTime", typeof(DateTime)),
        };

        public PosQueueHeaderEntity() : base("PosQueueHeader", _fields)
        {
        }

        /// <summary>
        /// Setting this on a fresh entity is all GetPosQueueHeaderByHeaderKey does before
        /// FetchEntity, so this value selects the row that is loaded.
        /// </summary>
        public int HeaderKey { get { return GetValue<int>((int)PosQueueHeaderFieldIndex.HeaderKey); } set { SetValue((int)PosQueueHeaderFieldIndex.HeaderKey, value); } }
        public string Source { get { return GetValue<string>((int)PosQueueHeaderFieldIndex.Source); } set { SetValue((int)PosQueueHeaderFieldIndex.Source, value); } }
        public string LoginName { get { return GetValue<string>((int)PosQueueHeaderFieldIndex.LoginName); } set { SetValue((int)PosQueueHeaderFieldIndex.LoginName, value); } }
        public DateTime ProcessStartTime { get { return GetValue<DateTime>((int)PosQueueHeaderFieldIndex.ProcessStartTime); } set { SetValue((int)PosQueueHeaderFieldIndex.ProcessStartTime, value); } }
        public DateTime ProcessStopTime { get { return GetValue<DateTime>((int)PosQueueHeaderFieldIndex.ProcessStopTime); } set { SetValue((int)PosQueueHeaderFieldIndex.ProcessStopTime, value); } }

        /// <summary>The batch's items, when fetched with it.</summary>
        public EntityCollection<PosQueueItemEntity> PosQueueItem { get; } = new EntityCollection<PosQueueItemEntity>();
    }
}
