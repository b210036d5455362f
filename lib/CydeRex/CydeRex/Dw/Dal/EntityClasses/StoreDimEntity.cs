/*
 * Maps a store_dim row to a typed entity: the static field list names its columns, and each
 * property reads or writes the field at its StoreDimFieldIndex position.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Dw.Dal.EntityClasses
{
    /// <summary>A row of store_dim. TlogSalesDateOffset: 1 the store closes after midnight, 0 before, -1 before noon.</summary>
    public class StoreDimEntity : EntityBase2
    {
        /// <summary>
        /// Keep this order equal to StoreDimFieldIndex, since the properties index the array by
        /// that enum.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("store_key", typeof(short), true),
            new EntityField2("tlog_sales_date_offset", typeof(short)),
        };

        public StoreDimEntity() : base("store_dim", _fields)
        {
        }

        /// <summary>
        /// Sets only the key; TlogSalesDateOffset is left unset.
        /// </summary>
        public StoreDimEntity(short storeKey) : this()
        {
            StoreKey = storeKey;
        }

        public short StoreKey { get { return GetValue<short>((int)StoreDimFieldIndex.StoreKey); } set { SetValue((int)StoreDimFieldIndex.StoreKey, value); } }
        public short TlogSalesDateOffset { get { return GetValue<short>((int)StoreDimFieldIndex.TlogSalesDateOffset); } set { SetValue((int)StoreDimFieldIndex.TlogSalesDateOffset, value); } }
    }
}
