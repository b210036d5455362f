/*
 * Maps a tlog_history row to a typed entity. The static _fields array lists its ten columns in
 * TlogHistoryFieldIndex order, and every property gets or sets its field through that index. The
 * filter method turns the entity's current FileName and CalendarYear into a predicate, so both
 * must be set before it is called.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Dw.Dal.EntityClasses
{
    /// <summary>A row of tlog_history: one load of a transaction log file.</summary>
    public class TlogHistoryEntity : EntityBase2
    {
        /// <summary>
        /// Keep these in TlogHistoryFieldIndex order: a property reads the entry at its enum value,
        /// so inserting one here shifts every later property onto the wrong column.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("tlog_file_key", typeof(int), true, true),
            new EntityField2("file_name", typeof(string)),
            new EntityField2("calendar_year", typeof(int)),
            new EntityField2("file_path", typeof(string)),
            new EntityField2("file_date", typeof(DateTime)),
            new EntityField2("file_length", typeof(long)),
            new EntityField2("tlog_date_key", typeof(int)),
            new EntityField2("process_start_time", typeof(DateTime)),
            new EntityField2("process_stop_time", typeof(DateTime)),
            new EntityField2("store_key", typeof(short)),
        };

        public TlogHistoryEntity() : base("tlog_history", _fields)
        {
        }

        public int TlogFileKey { get { return GetValue<int>((int)TlogHistoryFieldIndex.TlogFileKey); } set { SetValue((int)TlogHistoryFieldIndex.TlogFileKey, value); } }
        public string FileName { get { return GetValue<string>((int)TlogHistoryFieldIndex.FileName); } set { SetValue((int)TlogHistoryFieldIndex.FileName, value); } }
        public int CalendarYear { get { return GetValue<int>((int)TlogHistoryFieldIndex.CalendarYear); } set { SetValue((int)TlogHistoryFieldIndex.CalendarYear, value); } }
        public string FilePath { get { return GetValue<string>((int)TlogHistoryFieldIndex.FilePath); } set { SetValue((int)TlogHistoryFieldIndex.FilePath, value); } }
        public DateTime FileDate { get { return GetValue<DateTime>((int)TlogHistoryFieldIndex.FileDate); } set { SetValue((int)TlogHistoryFieldIndex.FileDate, value); } }
        public long FileLength { get { return GetValue<long>((int)TlogHistoryFieldIndex.FileLength); } set { SetValue((int)TlogHistoryFieldIndex.FileLength, value); } }
        public int TlogDateKey { get { return GetValue<int>((int)TlogHistoryFieldIndex.TlogDateKey); } set { SetValue((int)TlogHistoryFieldIndex.TlogDateKey, value); } }
        public DateTime ProcessStartTime { get { return GetValue<DateTime>((int)TlogHistoryFieldIndex.ProcessStartTime); } set { SetValue((int)TlogHistoryFieldIndex.ProcessStartTime, value); } }
        /// <summary>When the load was committed; MinValue until then.</summary>
        public DateTime ProcessStopTime { get { return GetValue<DateTime>((int)TlogHistoryFieldIndex.ProcessStopTime); } set { SetValue((int)TlogHistoryFieldIndex.ProcessStopTime, value); } }
        /// <summary>
        /// store_key has the same short type as in store_dim.
        /// </summary>
        public short StoreKey { get { return GetValue<short>((int)TlogHistoryFieldIndex.StoreKey); } set { SetValue((int)TlogHistoryFieldIndex.StoreKey, value); } }

        /// <summary>The filter of the unique constraint on (file_name, calendar_year), for the values this entity holds.</summary>
        public IPredicateExpression ConstructFilterForUCFileNameCalendarYear()
        {
            // Add joins the second comparison with AND, so a match needs both values equal. The
            // values are read when this runs, and later changes to the entity don't alter the
            // filter.
            return new PredicateExpression(Fields[(int)TlogHistoryFieldIndex.FileName] == FileName)
                .Add(Fields[(int)TlogHistoryFieldIndex.CalendarYear] == CalendarYear);
        }
    }
}
