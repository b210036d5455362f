using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;

namespace CydeRex.Shared.Biz
{
    /// <summary>Products of the app database; an entity that IsNew was not found.</summary>
    public class ProductService
    {
        public ProductEntity GetProductByUpc(string upc)
        {
            var product = new ProductEntity(upc);
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(product);
            return product;
        }

        public ProductTypeEntity GetProductTypeEntity(string productType)
        {
            var type = new ProductTypeEntity(productType);
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(type);
            return type;
        }
    }
}
