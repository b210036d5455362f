/*
 * Maps a ProductStore row, the per-store settings of one UPC, onto typed properties through the
 * ProductStoreFieldIndex slots of a shared static _fields array. Upc and StoreId are the two
 * fields marked true, so each row is one product at one store. ProductEntity.ProductStore collects
 * these rows for all stores of a product.
 */
using System;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of ProductStore: the product at a store.</summary>
    public class ProductStoreEntity : EntityBase2
    {
        /// <summary>
        /// Upc comes before StoreId here, as in Register4680, while ProductPrice puts StoreId
        /// before Upc; each index enum follows its own array.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("Upc", typeof(string), true),
            new EntityField2("StoreId", typeof(short), true),
            new EntityField2("PosValid", typeof(bool)),
            new EntityField2("TaxA", typeof(bool)),
            new EntityField2("TaxF", typeof(bool)),
            new EntityField2("FoodStamp", typeof(bool)),
            new EntityField2("Wic", typeof(bool)),
            new EntityField2("CouponUpc", typeof(string)),
            new EntityField2("AuditSource", typeof(string)),
        };

        public ProductStoreEntity() : base("ProductStore", _fields)
        {
        }

        public string Upc { get { return GetValue<string>((int)ProductStoreFieldIndex.Upc); } set { SetValue((int)ProductStoreFieldIndex.Upc, value); } }
        public short StoreId { get { return GetValue<short>((int)ProductStoreFieldIndex.StoreId); } set { SetValue((int)ProductStoreFieldIndex.StoreId, value); } }
        /// <summary>
        /// Named Posvalid, but it reads and writes the PosValid slot.
        /// </summary>
        public bool Posvalid { get { return GetValue<bool>((int)ProductStoreFieldIndex.PosValid); } set { SetValue((int)ProductStoreFieldIndex.PosValid, value); } }
        /// <summary>
        /// The tax, food-stamp and WIC settings are four separate bool fields in slots 3 to 6.
        /// </summary>
        public bool TaxA { get { return GetValue<bool>((int)ProductStoreFieldIndex.TaxA); } set { SetValue((int)ProductStoreFieldIndex.TaxA, value); } }
        public bool TaxF { get { return GetValue<bool>((int)ProductStoreFieldIndex.TaxF); } set { SetValue((int)ProductStoreFieldIndex.TaxF, value); } }
        public bool FoodStamp { get { return GetValue<bool>((int)ProductStoreFieldIndex.FoodStamp); } set { SetValue((int)ProductStoreFieldIndex.FoodStamp, value); } }
        public bool Wic { get { return GetValue<bool>((int)ProductStoreFieldIndex.Wic); } set { SetValue((int)ProductStoreFieldIndex.Wic, value); } }
        public string CouponUpc { get { return GetValue<string>((int)ProductStoreFieldIndex.CouponUpc); } set { SetValue((int)ProductStoreFieldIndex.CouponUpc, value); } }
        public string AuditSource { get { return GetValue<string>((int)ProductStoreFieldIndex.AuditSource); } set { SetValue((int)ProductStoreFieldIndex.AuditSource, value); } }
    }
}
