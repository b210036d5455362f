using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Dw.Dal.EntityClasses
{
    /// <summary>A row of date_dim: a day and its key (yyyyMMdd).</summary>
    public class DateDimEntity : EntityBase2
    {
        static readonly EntityField2[] _fields =
        {
            new EntityField2("date_key", typeof(int), true),
            new EntityField2("calendar_date", typeof(DateTime)),
        };

        public DateDimEntity() : base("date_dim", _fields)
        {
        }

        public DateDimEntity(int dateKey) : this()
        {
            DateKey = dateKey;
        }

        public int DateKey { get { return GetValue<int>((int)DateDimFieldIndex.DateKey); } set { SetValue((int)DateDimFieldIndex.DateKey, value); } }
        public DateTime CalendarDate { get { return GetValue<DateTime>((int)DateDimFieldIndex.CalendarDate); } set { SetValue((int)DateDimFieldIndex.CalendarDate, value); } }

        /// <summary>The filter of the unique constraint on calendar_date, for the date this entity holds.</summary>
        public IPredicateExpression ConstructFilterForUCCalendarDate()
        {
            return new PredicateExpression(Fields[(int)DateDimFieldIndex.CalendarDate] == CalendarDate);
        }
    }
}
