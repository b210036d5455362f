// stubs/LLBLGen: collections of entities (stand-in for the LLBLGen Pro runtime; see LLBLGen.csproj).
using System;
using System.Collections.Generic;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    public interface IEntityCollection2
    {
        IEntity2 NewEntity();
        void AddEntity(IEntity2 entity);
    }

    public class EntityCollectionBase2<TEntity> : List<TEntity>, IEntityCollection2, IDisposable
        where TEntity : EntityBase2, new()
    {
        /// <summary>The indexes of the entities the filter matches.</summary>
        public List<int> FindMatches(IPredicate filter)
        {
            var result = new List<int>();
            for (int i = 0; i < Count; i++)
                if (filter.Matches(this[i])) result.Add(i);
            return result;
        }

        public IEntity2 NewEntity() { return new TEntity(); }
        public void AddEntity(IEntity2 entity) { Add((TEntity)entity); }
        public void Dispose() { }
    }
}
