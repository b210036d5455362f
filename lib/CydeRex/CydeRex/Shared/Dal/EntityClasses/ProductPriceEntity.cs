/*
 * Maps a ProductPrice row onto typed properties, one row per price type, store and UPC. The
 * three-argument constructor sets exactly the three fields marked true in _fields, namely
 * PriceType, StoreId and Upc. ProductPriceFields.PriceType gives a standalone field for filtering
 * on the type.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of ProductPrice: PriceType 'N' normal, 'C' the current register price.</summary>
    public class ProductPriceEntity : EntityBase2
    {
        static readonly EntityField2[] _fields =
        {
            new EntityField2("PriceType", typeof(string), true),
            new EntityField2("StoreId", typeof(short), true),
            new EntityField2("Upc", typeof(string), true),
            new EntityField2("PriceMethod", typeof(string)),
            new EntityField2("DealQty", typeof(short)),
            new EntityField2("Price", typeof(decimal)),
            new EntityField2("DealPrice", typeof(decimal)),
            new EntityField2("MultiPriceGroup", typeof(byte)),
            new EntityField2("AuditSource", typeof(string)),
        };

        public ProductPriceEntity() : base("ProductPrice", _fields)
        {
        }

        /// <summary>
        /// storeId arrives as an int and is cast to short, so in an unchecked context a value above
        /// 32767 wraps around: 32768 becomes -32768.
        /// </summary>
        public ProductPriceEntity(string priceType, int storeId, string upc) : this()
        {
            PriceType = priceType;
            StoreId = (short)storeId;
            Upc = upc;
        }

        public string PriceType { get { return GetValue<string>((int)ProductPriceFieldIndex.PriceType); } set { SetValue((int)ProductPriceFieldIndex.PriceType, value); } }
        public short StoreId { get { return GetValue<short>((int)ProductPriceFieldIndex.StoreId); } set { SetValue((int)ProductPriceFieldIndex.StoreId, value); } }
        public string Upc { get { return GetValue<string>((int)ProductPriceFieldIndex.Upc); } set { SetValue((int)ProductPriceFieldIndex.Upc, value); } }
        public string PriceMethod { get { return GetValue<string>((int)ProductPriceFieldIndex.PriceMethod); } set { SetValue((int)ProductPriceFieldIndex.PriceMethod, value); } }
        public short DealQty { get { return GetValue<short>((int)ProductPriceFieldIndex.DealQty); } set { SetValue((int)ProductPriceFieldIndex.DealQty, value); } }
        public decimal Price { get { return GetValue<decimal>((int)ProductPriceFieldIndex.Price); } set { SetValue((int)ProductPriceFieldIndex.Price, value); } }
        public decimal DealPrice { get { return GetValue<decimal>((int)ProductPriceFieldIndex.DealPrice); } set { SetValue((int)ProductPriceFieldIndex.DealPrice, value); } }
        /// <summary>
        /// A byte, so the group number runs from 0 to 255.
        /// </summary>
        public byte MultiPriceGroup { get { return GetValue<byte>((int)ProductPriceFieldIndex.MultiPriceGroup); } set { SetValue((int)ProductPriceFieldIndex.MultiPriceGroup, value); } }
        /// <summary>
        /// An AuditSource string column also appears on the ProductStore and Register4680 rows.
        /// </summary>
        public string AuditSource { get { return GetValue<string>((int)ProductPriceFieldIndex.AuditSource); } set { SetValue((int)ProductPriceFieldIndex.AuditSource, value); } }
    }
}
