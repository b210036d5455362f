using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Biz
{
    /// <summary>The stores of the chain (StoreConfig).</summary>
    public class StoreService
    {
        /// <summary>Every store, the headquarters row (SoftwareVersion 'HQ') left out, by StoreId.</summary>
        public EntityCollection<StoreConfigEntity> GetStoreEntities()
        {
            var stores = new EntityCollection<StoreConfigEntity>();
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntityCollection(stores, new PredicateExpression(new StoreConfigEntity().Fields[(int)StoreConfigFieldIndex.SoftwareVersion] != "HQ"));
            return stores;
        }

        /// <summary>The store's row; IsNew when there is none.</summary>
        public StoreConfigEntity GetById(short storeId)
        {
            var store = new StoreConfigEntity(storeId);
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(store);
            return store;
        }
    }
}
