/*
 * Builds a new PriceType field object on each read, for predicates that filter ProductPrice by
 * price type.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.HelperClasses
{
    /// <summary>The fields of ProductPriceEntity, for filters.</summary>
    public static class ProductPriceFields
    {
        public static EntityField2 PriceType { get { return new EntityField2("PriceType", typeof(string), true); } }
    }
}
