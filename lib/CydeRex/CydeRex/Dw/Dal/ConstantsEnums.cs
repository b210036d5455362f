/*
 * Positions of the warehouse entities' fields, matching the order of each entity's _fields array.
 */
namespace CydeRex.Dw.Dal
{
    public enum StoreDimFieldIndex { StoreKey, TlogSalesDateOffset }
    public enum DateDimFieldIndex { DateKey, CalendarDate }
    public enum TlogHistoryFieldIndex
    {
        TlogFileKey, FileName, CalendarYear, FilePath, FileDate, FileLength, TlogDateKey, ProcessStartTime, ProcessStopTime, StoreKey,
    }
}
