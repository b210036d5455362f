/*
 * Reads and writes price batch data in the app database in two ways. FindBatchesToAutoApply,
 * CheckActiveControlDiscountableBatchExists and Audit run SQL through Dapper on a connection
 * opened for each call from the default connection string. GetByBatchId and GetDetailByBatchIdUpc
 * fetch entities through the LLBLGen DataAccessAdapter. No state is kept between calls, since each
 * method opens and disposes its own connection or adapter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using Dapper;

namespace CydeRex.Shared.Biz
{
    /// <summary>Price batches (ProductBatchHeader, ProductBatchDetail).</summary>
    public class ProductBatchService
    {
        /// <summary>
        /// The caller owns the returned open connection and must dispose it, as every method here
        /// does with using.
        /// </summary>
        static SqlConnection Open()
        {
            var cn = new SqlConnection(CTS.Data.DataController.DefaultConnection.ConnectString);
            cn.Open();
            return cn;
        }

        /// <summary>
        /// The batches due to go on (AutoApplyOnTime passed, not yet sent) or off (AutoApplyOffTime
        /// passed, not yet sent): BatchId, Description, direction "ON"/"OFF".
        /// </summary>
        public DataSet FindBatchesToAutoApply()
        {
            var ds = new DataSet();
            // Both halves of the union compare against the same @now. A batch whose on and off
            // times have both passed, with neither sent, therefore appears twice, once per
            // direction. "order by 1" sorts the combined rows by BatchId.
            using (var cn = Open())
            using (var r = cn.ExecuteReader(@"select BatchId, Description, 'ON' as direction from ProductBatchHeader
                where AutoApplyOnTime <= @now and AutoApplyOnSentTime is null
                union all
                select BatchId, Description, 'OFF' from ProductBatchHeader
                where AutoApplyOffTime <= @now and AutoApplyOffSentTime is null
                order by 1", new { now = DateTime.Now }))
            {
                var table = new DataTable("batches");
                table.Load(r);
                ds.Tables.Add(table);
            }
            return ds;
        }

        public ProductBatchHeaderEntity GetByBatchId(int batchId)
        {
            var header = new ProductBatchHeaderEntity { BatchId = batchId };
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(header);
            return header;
        }

        public ProductBatchDetailEntity GetDetailByBatchIdUpc(int batchId, string upc)
        {
            var detail = new ProductBatchDetailEntity { BatchId = batchId, Upc = upc };
            using (var adapter = new DataAccessAdapter())
                adapter.FetchEntity(detail);
            return detail;
        }

        /// <summary>Whether a running batch that controls the item's discountable flag holds the item.</summary>
        public bool CheckActiveControlDiscountableBatchExists(string upc)
        {
            // The query counts joined rows, so an upc held by several running batches still gives
            // true. Dates are compared with today at midnight.
            using (var cn = Open())
                return cn.ExecuteScalar<int>(@"select count(*) from ProductBatchHeader h join ProductBatchDetail d on d.BatchId = h.BatchId
                    where d.Upc = @upc and h.UnifyDiscTracking is not null and h.BatchTypeKey is not null
                    and h.StartDate <= @today and h.EndDate >= @today", new { upc, today = DateTime.Today }) > 0;
        }

        /// <summary>An audit row of what was done to the batch.</summary>
        public void Audit(int batchId, string action, string description, string user, string workstation, string application)
        {
            // The batch id is stored as text in Key1, and the store comes from
            // Settings.Shared.StoreNumber.
            using (var cn = Open())
                cn.Execute(@"insert into Audit (AuditTime, AuditType, AuditAction, Key1, RowDescr, AppUser, HostName, ApplicationName, StoreId)
                    values (@now, 'Batch', @action, @batchId, @description, @user, @workstation, @application, @store)",
                    new { now = DateTime.Now, action, batchId = batchId.ToString(), description, user, workstation, application, store = Settings.Shared.StoreNumber });
        }
    }
}
