/*
 * Writes Audit rows through the AppDb's connection with Dapper. Insert fills in the time and, when
 * missing, the application name, so callers set only the rest.
 */
using System;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class AuditTable
    {
        readonly AppDb _db;

        public AuditTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>Adds the row, stamped with the time and the AppDb's application name.</summary>
        public void Insert(Audit audit)
        {
            // Any time the caller set is overwritten with the local clock time at insert.
            audit.AuditTime = DateTime.Now;
            // A name the caller gave is kept; only a null one falls back to the AppDb's.
            audit.ApplicationName = audit.ApplicationName ?? _db.ApplicationName;
            // AuditType is stored as its enum name, e.g. "DataFix", through the anonymous member
            // Type that @Type binds to.
            _db.Cn.Execute(@"insert into Audit (AuditTime, AuditType, AuditAction, Key1, RowDescr, AppUser, ColName, NewVal, OldVal, HostName, ApplicationName, StoreId)
                values (@AuditTime, @Type, @AuditAction, @Key1, @RowDescr, @AppUser, @ColName, @NewVal, @OldVal, @HostName, @ApplicationName, @StoreId)",
                new
                {
                    audit.AuditTime, Type = audit.AuditType.ToString(), audit.AuditAction, audit.Key1, audit.RowDescr, audit.AppUser,
                    audit.ColName, audit.NewVal, audit.OldVal, audit.HostName, audit.ApplicationName, audit.StoreId,
                });
        }
    }
}
