/*
 * Loads and saves products and their related price, register and store rows through the LLBLGen
 * DataAccessAdapter, using one adapter per call. Lookups build an entity from its key and fetch
 * it, so a missing row comes back as an entity that IsNew, not as null. The overloads that take a
 * ProductEntity search only collections already fetched, as GetProductByUpcWithAllDetails fills
 * them, and return an unsaved new entity when nothing matches. CopyProductPriceRecord combines the
 * store-level price lookup with SaveEntity to copy one price type onto another.
 */
using System.Linq;
using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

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

        /// <summary>The product with its prices, register records and store rows of every store.</summary>
        public ProductEntity GetProductByUpcWithAllDetails(string upc)
        {
            var product = new ProductEntity(upc);
            using (var adapter = new DataAccessAdapter())
            {
                // The three collections are fetched on the same adapter after the product, each
                // filtered only by upc. ProductPrice and ProductStore therefore hold the rows of
                // every store.
                adapter.FetchEntity(product);
                adapter.FetchEntityCollection(product.ProductPrice, new PredicateExpression(product.ProductPrice.NewEntity().Fields[(int)ProductPriceFieldIndex.Upc] == upc));
                adapter.FetchEntityCollection(product.Register4680, new PredicateExpression(product.Register4680.NewEntity().Fields[(int)Register4680FieldIndex.Upc] == upc));
                adapter.FetchEntityCollection(product.ProductStore, new PredicateExpression(product.ProductStore.NewEntity().Fields[(int)ProductStoreFieldIndex.Upc] == upc));
            }
            return product;
        }

        public ProductTypeEntity GetProductTypeEntity(string productType)
        {
            var type = new ProductTypeEntity(productType);
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(type);
            return type;
        }

        /// <summary>The product's row of that store (from its fetched rows), new when it has none.</summary>
        public ProductStoreEntity GetProductStoreEntity(ProductEntity product, int storeId)
        {
            // Only rows already in product.ProductStore are searched. The new entity is not saved
            // here, and the int store id is narrowed to short.
            return product.ProductStore.FirstOrDefault(s => s.StoreId == storeId)
                ?? new ProductStoreEntity { Upc = product.Upc, StoreId = (short)storeId };
        }

        public ProductPriceEntity GetProductPriceEntity(ProductEntity product, string priceType, int storeId)
        {
            // Matches on both price type and store among the fetched prices.
            return product.ProductPrice.FirstOrDefault(p => p.PriceType == priceType && p.StoreId == storeId)
                ?? new ProductPriceEntity(priceType, storeId, product.Upc);
        }

        /// <summary>The price of that type at this store.</summary>
        public ProductPriceEntity GetProductPriceEntity(string upc, string priceType)
        {
            // Keyed by this install's store number, so prices of other stores are never read here.
            var price = new ProductPriceEntity(priceType, Settings.Shared.StoreNumber, upc);
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(price);
            return price;
        }

        /// <summary>The product's register record at this store.</summary>
        public Register4680Entity GetRegister4680Entity(string upc)
        {
            var register = new Register4680Entity { Upc = upc, StoreId = Settings.Shared.StoreNumber };
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(register);
            return register;
        }

        /// <summary>Makes the price of type toType at this store a copy of the one of type fromType; false when there is none.</summary>
        public bool CopyProductPriceRecord(string upc, string fromType, string toType)
        {
            var from = GetProductPriceEntity(upc, fromType);
            if (from.IsNew) return false;
            // When no price of toType exists, this entity is new and SaveEntity inserts it.
            // Otherwise the existing row is updated with the copied fields.
            var to = GetProductPriceEntity(upc, toType);
            to.PriceMethod = from.PriceMethod;
            to.Price = from.Price;
            to.DealQty = from.DealQty;
            to.DealPrice = from.DealPrice;
            to.MultiPriceGroup = from.MultiPriceGroup;
            to.AuditSource = App.Instance.EntryAssemblyName;
            SaveEntity(to);
            return true;
        }

        public void SaveEntity(IEntity2 entity, bool refetchAfterSave = false)
        {
            using (var adapter = new DataAccessAdapter())
                adapter.SaveEntity(entity, refetchAfterSave);
        }
    }
}
