/*
 * A typed list of entities that adapter fetches fill.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.HelperClasses
{
    public class EntityCollection<TEntity> : EntityCollectionBase2<TEntity>
        where TEntity : EntityBase2, new()
    {
    }
}
