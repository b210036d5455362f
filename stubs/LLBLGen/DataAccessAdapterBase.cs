// stubs/LLBLGen: fetching and saving entities through SqlClient (stand-in for the LLBLGen Pro
// runtime; see LLBLGen.csproj).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SD.LLBLGen.Pro.ORMSupportClasses
{
    /// <summary>A query the adapter sent failed; the database's exception is the inner one.</summary>
    public class ORMQueryExecutionException : Exception
    {
        public ORMQueryExecutionException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public abstract class DataAccessAdapterBase : IDisposable
    {
        readonly SqlConnection _cn;

        protected DataAccessAdapterBase(string connectionString)
        {
            _cn = new SqlConnection(connectionString);
        }

        public void OpenConnection()
        {
            // The connection stays open from the first command until Dispose, unlike LLBLGen's
            // adapter, which by default closes it after each operation unless KeepConnectionOpen
            // is set.
            if (_cn.State != ConnectionState.Open) _cn.Open();
        }

        SqlCommand Command(string sql)
        {
            OpenConnection();
            return new SqlCommand(sql, _cn);
        }

        /// <summary>Runs the command; a SqlException reaches the caller as ORMQueryExecutionException.</summary>
        static T Run<T>(SqlCommand cmd, Func<SqlCommand, T> run)
        {
            try { return run(cmd); }
            catch (SqlException ex) { throw new ORMQueryExecutionException("Query failed: " + ex.Message, ex); }
        }

        static string Columns(IEntity2 e)
        {
            return string.Join(", ", e.Fields.All.Select(f => f.Name));
        }

        static void Read(IEntity2 e, IDataRecord r)
        {
            foreach (var f in e.Fields.All)
            {
                object v = r[f.Name];
                v = v == DBNull.Value ? null : Convert.ChangeType(v, Nullable.GetUnderlyingType(f.DataType) ?? f.DataType);
                f.DbValue = f.CurrentValue = v;
                f.IsChanged = false;
            }
            e.IsNew = false;
            e.Fields.State = EntityState.Fetched;
        }

        /// <summary>Fetches the entity by the primary key values it holds; false when no row has them.</summary>
        public bool FetchEntity(IEntity2 entity)
        {
            var filter = new PredicateExpression();
            foreach (var f in entity.Fields.All.Where(f => f.IsPrimaryKey)) filter.Add(f == f.CurrentValue);
            return FetchEntityUsingUniqueConstraint(entity, filter);
        }

        public bool FetchEntityUsingUniqueConstraint(IEntity2 entity, IPredicateExpression filter)
        {
            using (var cmd = Command(""))
            {
                cmd.CommandText = "select " + Columns(entity) + " from " + entity.TableName + " where " + filter.ToSql(cmd);
                using (var r = Run(cmd, c => c.ExecuteReader()))
                {
                    if (!r.Read()) return false;
                    Read(entity, r);
                    return true;
                }
            }
        }

        /// <summary>Fills the collection with the rows the filter matches (all rows when it is null), in primary key order.</summary>
        public void FetchEntityCollection(IEntityCollection2 collection, IPredicate filter)
        {
            var template = collection.NewEntity();
            using (var cmd = Command(""))
            {
                // Sorting by primary key is this stub's own; LLBLGen's FetchEntityCollection
                // leaves the order to the database unless a sort expression is passed.
                string order = string.Join(", ", template.Fields.All.Where(f => f.IsPrimaryKey).Select(f => f.Name));
                cmd.CommandText = "select " + Columns(template) + " from " + template.TableName
                    + (filter == null ? "" : " where " + filter.ToSql(cmd)) + (order == "" ? "" : " order by " + order);
                using (var r = Run(cmd, c => c.ExecuteReader()))
                {
                    while (r.Read())
                    {
                        var e = collection.NewEntity();
                        Read(e, r);
                        collection.AddEntity(e);
                    }
                }
            }
        }

        public bool SaveEntity(IEntity2 entity)
        {
            return SaveEntity(entity, false);
        }

        /// <summary>
        /// Inserts a new entity (its changed fields; an identity field gets the new value) or
        /// updates the changed fields of a fetched one. refetchAfterSave reads the row back.
        /// </summary>
        public bool SaveEntity(IEntity2 entity, bool refetchAfterSave)
        {
            using (var cmd = Command(""))
            {
                var changed = entity.Fields.All.Where(f => f.IsChanged && !f.IsIdentity).ToList();
                var identity = entity.Fields.All.FirstOrDefault(f => f.IsIdentity);
                int i = 0;
                foreach (var f in changed) cmd.Parameters.AddWithValue("@v" + i++, f.CurrentValue ?? DBNull.Value);
                if (entity.IsNew)
                {
                    cmd.CommandText = "insert into " + entity.TableName + " (" + string.Join(", ", changed.Select(f => f.Name))
                        + ") values (" + string.Join(", ", changed.Select((f, n) => "@v" + n)) + ")";
                    if (!ReferenceEquals(identity, null))
                    {
                        cmd.CommandText += "; select scope_identity()";
                        identity.CurrentValue = Convert.ChangeType(Run(cmd, c => c.ExecuteScalar()), identity.DataType);
                    }
                    else Run(cmd, c => c.ExecuteNonQuery());
                }
                else if (changed.Count > 0)
                {
                    var keys = new PredicateExpression();
                    foreach (var f in entity.Fields.All.Where(f => f.IsPrimaryKey)) keys.Add(f == (f.DbValue ?? f.CurrentValue));
                    cmd.CommandText = "update " + entity.TableName + " set " + string.Join(", ", changed.Select((f, n) => f.Name + "=@v" + n))
                        + " where " + keys.ToSql(cmd);
                    Run(cmd, c => c.ExecuteNonQuery());
                }
            }
            foreach (var f in entity.Fields.All) { f.IsChanged = false; f.DbValue = f.CurrentValue; }
            entity.IsNew = false;
            // Nothing here checks OutOfSync, so fields stay readable after a save without refetch,
            // unlike LLBLGen's adapter, which throws ORMEntityOutOfSyncException when such an
            // entity's fields are read.
            entity.Fields.State = refetchAfterSave ? EntityState.Fetched : EntityState.OutOfSync;
            if (refetchAfterSave) FetchEntity(entity);
            return true;
        }

        public void Dispose()
        {
            _cn.Dispose();
        }
    }
}
