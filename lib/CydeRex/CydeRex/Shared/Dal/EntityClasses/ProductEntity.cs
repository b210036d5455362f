/*
 * Maps a Product row, keyed by Upc, onto typed properties. It also holds three child collections:
 * the product's prices, its register records and its per-store rows across all stores. The
 * collections start empty, and only code that fetches into them fills them; the entity loads
 * nothing itself.
 */
using CydeRex.Shared.Dal.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of Product.</summary>
    public class ProductEntity : EntityBase2
    {
        static readonly EntityField2[] _fields =
        {
            new EntityField2("Upc", typeof(string), true),
            new EntityField2("BrandId", typeof(int)),
            new EntityField2("BrandItemDescription", typeof(string)),
            new EntityField2("ProductSize", typeof(decimal)),
            new EntityField2("ProductUom", typeof(string)),
            new EntityField2("DepartmentId", typeof(short)),
            new EntityField2("ProductType", typeof(string)),
            new EntityField2("SectionId", typeof(int)),
        };

        public ProductEntity() : base("Product", _fields)
        {
        }

        /// <summary>
        /// Sets only Upc, the one field marked true in _fields, and leaves every other field unset.
        /// </summary>
        public ProductEntity(string upc) : this()
        {
            Upc = upc;
        }

        /// <summary>
        /// Only four of the eight fields have typed properties; BrandId, ProductSize, ProductUom
        /// and SectionId are reached through Fields with ProductFieldIndex.
        /// </summary>
        public string Upc { get { return GetValue<string>((int)ProductFieldIndex.Upc); } set { SetValue((int)ProductFieldIndex.Upc, value); } }
        public string BrandItemDescription { get { return GetValue<string>((int)ProductFieldIndex.BrandItemDescription); } set { SetValue((int)ProductFieldIndex.BrandItemDescription, value); } }
        public short DepartmentId { get { return GetValue<short>((int)ProductFieldIndex.DepartmentId); } set { SetValue((int)ProductFieldIndex.DepartmentId, value); } }
        public string ProductType { get { return GetValue<string>((int)ProductFieldIndex.ProductType); } set { SetValue((int)ProductFieldIndex.ProductType, value); } }

        /// <summary>The product's prices, register records and store rows (of every store), when fetched with it.</summary>
        public EntityCollection<ProductPriceEntity> ProductPrice { get; } = new EntityCollection<ProductPriceEntity>();
        public EntityCollection<Register4680Entity> Register4680 { get; } = new EntityCollection<Register4680Entity>();
        public EntityCollection<ProductStoreEntity> ProductStore { get; } = new EntityCollection<ProductStoreEntity>();
    }
}
