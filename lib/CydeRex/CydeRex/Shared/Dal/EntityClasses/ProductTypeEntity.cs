/*
 * Maps a ProductType row onto typed properties: the type code, which is marked true in _fields and
 * set by the string constructor, and IncludeInSales. ProductEntity.ProductType holds the same
 * code.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of ProductType: whether its products' sales count as sales.</summary>
    public class ProductTypeEntity : EntityBase2
    {
        static readonly EntityField2[] _fields =
        {
            new EntityField2("ProductType", typeof(string), true),
            new EntityField2("ProductTypeDescription", typeof(string)),
            new EntityField2("IncludeInSales", typeof(bool)),
        };

        public ProductTypeEntity() : base("ProductType", _fields)
        {
        }

        /// <summary>
        /// Sets only the code, leaving the description and IncludeInSales unset.
        /// </summary>
        public ProductTypeEntity(string productType) : this()
        {
            ProductType = productType;
        }

        public string ProductType { get { return GetValue<string>((int)ProductTypeFieldIndex.ProductType); } set { SetValue((int)ProductTypeFieldIndex.ProductType, value); } }
        public bool IncludeInSales { get { return GetValue<bool>((int)ProductTypeFieldIndex.IncludeInSales); } set { SetValue((int)ProductTypeFieldIndex.IncludeInSales, value); } }
    }
}
