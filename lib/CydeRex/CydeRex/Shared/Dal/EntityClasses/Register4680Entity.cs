/*
 * Maps a Register4680 row, one UPC's item record for one store, onto typed properties, each
 * reading or writing its Register4680FieldIndex slot of the shared static _fields array. Upc and
 * StoreId are the pair marked true that identifies the row. ProductEntity.Register4680 collects
 * these rows for every store of a product.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of Register4680: the product's item record on the store's POS controller.</summary>
    public class Register4680Entity : EntityBase2
    {
        /// <summary>
        /// There are eight fields: WeightPriceRequired and Discountable are bools, LinkCode is an
        /// int and the two UserData values are shorts, each matching the property type that reads
        /// it.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("Upc", typeof(string), true),
            new EntityField2("StoreId", typeof(short), true),
            new EntityField2("WeightPriceRequired", typeof(bool)),
            new EntityField2("Discountable", typeof(bool)),
            new EntityField2("LinkCode", typeof(int)),
            new EntityField2("UserData1", typeof(short)),
            new EntityField2("UserData2", typeof(short)),
            new EntityField2("AuditSource", typeof(string)),
        };

        public Register4680Entity() : base("Register4680", _fields)
        {
        }

        public string Upc { get { return GetValue<string>((int)Register4680FieldIndex.Upc); } set { SetValue((int)Register4680FieldIndex.Upc, value); } }
        public short StoreId { get { return GetValue<short>((int)Register4680FieldIndex.StoreId); } set { SetValue((int)Register4680FieldIndex.StoreId, value); } }
        public bool WeightPriceRequired { get { return GetValue<bool>((int)Register4680FieldIndex.WeightPriceRequired); } set { SetValue((int)Register4680FieldIndex.WeightPriceRequired, value); } }
        public bool Discountable { get { return GetValue<bool>((int)Register4680FieldIndex.Discountable); } set { SetValue((int)Register4680FieldIndex.Discountable, value); } }
        /// <summary>
        /// LinkCode is a full int, while UserData1 and UserData2 are shorts limited to -32768
        /// through 32767.
        /// </summary>
        public int LinkCode { get { return GetValue<int>((int)Register4680FieldIndex.LinkCode); } set { SetValue((int)Register4680FieldIndex.LinkCode, value); } }
        public short UserData1 { get { return GetValue<short>((int)Register4680FieldIndex.UserData1); } set { SetValue((int)Register4680FieldIndex.UserData1, value); } }
        public short UserData2 { get { return GetValue<short>((int)Register4680FieldIndex.UserData2); } set { SetValue((int)Register4680FieldIndex.UserData2, value); } }
        public string AuditSource { get { return GetValue<string>((int)Register4680FieldIndex.AuditSource); } set { SetValue((int)Register4680FieldIndex.AuditSource, value); } }
    }
}
