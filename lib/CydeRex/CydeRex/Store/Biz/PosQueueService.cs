/*
 * Reads and writes the POS send queue and the monitor message table on the connection profile's
 * default connection. CreatePosUpdateBatch copies a price batch's UPCs into a new header row and
 * item rows inside one transaction. GetNextUnprocessedPosQueueHeaderKey finds the oldest header
 * whose ProcessStopTime is null, GetPosQueueHeaderByHeaderKey loads it with its items, and
 * SaveEntity writes changes back. Each method opens and disposes its own connection or adapter, so
 * calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using CydeRex.Pos;
using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Dal.EntityClasses;
using Dapper;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Store.Biz
{
    /// <summary>
    /// The queue of items to send to the POS (PosQueueHeader, PosQueueItem) and the POS
    /// monitor's messages (table pos_monitor_message, newest last).
    /// </summary>
    public class PosQueueService
    {
        static SqlConnection Open()
        {
            var cn = new SqlConnection(CTS.Data.DataController.DefaultConnection.ConnectString);
            cn.Open();
            return cn;
        }

        /// <summary>The oldest batch not yet sent, or 0.</summary>
        public int GetNextUnprocessedPosQueueHeaderKey()
        {
            // min over no rows gives NULL, which is read as a null int? and turned into 0; with
            // headers 7 and 9 unsent, the result is 7.
            using (var cn = Open())
                return cn.ExecuteScalar<int?>("select min(HeaderKey) from PosQueueHeader where ProcessStopTime is null") ?? 0;
        }

        /// <summary>The batch, with its items (each pointing back at it) when withItems is set.</summary>
        public PosQueueHeaderEntity GetPosQueueHeaderByHeaderKey(int headerKey, bool withItems)
        {
            var header = new PosQueueHeaderEntity { HeaderKey = headerKey };
            using (var adapter = new DataAccessAdapter())
            {
                adapter.FetchEntity(header);
                if (withItems)
                {
                    // Items are selected on their HeaderKey column alone, and a throwaway entity
                    // serves only to reach the field object. The items are appended to the
                    // header's collection, which is empty for a freshly built header.
                    adapter.FetchEntityCollection(header.PosQueueItem, new PredicateExpression(header.PosQueueItem.NewEntity().Fields[(int)PosQueueItemFieldIndex.HeaderKey] == headerKey));
                    // Points every item at this same header instance, so code holding an item
                    // reaches its batch without another fetch.
                    foreach (var item in header.PosQueueItem) item.PosQueueHeader = header;
                }
            }
            return header;
        }

        public void SaveEntity(IEntity2 entity, bool refetchAfterSave = false)
        {
            using (var adapter = new DataAccessAdapter())
                adapter.SaveEntity(entity, refetchAfterSave);
        }

        public void LogToMonitor(PosMonitorMessage message)
        {
            // Colours are stored by Color.Name, so Color.Red is stored as "Red" and an ARGB colour
            // as its hex name, such as "ff008000".
            using (var cn = Open())
                cn.Execute(@"insert into pos_monitor_message (message_time, message_text, fore_color, back_color, is_error, signal_refresh)
                    values (@time, @text, @fore, @back, @error, @refresh)", new
                {
                    time = DateTime.Now, text = message.Text, fore = message.ForeColor.Name, back = message.BackColor.Name,
                    error = message.IsError, refresh = message.SignalRefresh,
                });
        }

        public void LogToMonitor(string text, Color foreColor, Color backColor)
        {
            LogToMonitor(new PosMonitorMessage(text, foreColor, backColor));
        }

        /// <summary>
        /// Queues the items of a price batch (all of them, or those of upcs) for the POS, in a new
        /// batch of the queue.
        /// </summary>
        public ServiceResult CreatePosUpdateBatch(int batchId, List<string> upcs, string user, string workstation, string source,
            object progressReporter, string application)
        {
            var result = new ServiceResult();
            using (var cn = Open())
            using (var tx = cn.BeginTransaction())
            {
                // Keeps only UPCs found in upcs, or all of them when upcs is null; batch 12
                // holding A, B and C with upcs [B, X] keeps only B.
                var items = cn.Query<string>("select Upc from ProductBatchDetail where BatchId=@batchId order by Upc", new { batchId }, tx)
                    .Where(u => upcs == null || upcs.Contains(u)).ToList();
                // scope_identity returns the key created by this insert. Every command gets tx
                // because SqlClient rejects a command that is not enlisted in the connection's
                // open transaction.
                int header = cn.ExecuteScalar<int>(@"insert into PosQueueHeader (CreateTime, Source, LoginName, Workstation, Application)
                    values (@now, @source, @user, @workstation, @application); select cast(scope_identity() as int)",
                    new { now = DateTime.Now, source, user, workstation, application }, tx);
                foreach (var upc in items)
                    cn.Execute("insert into PosQueueItem (HeaderKey, Upc, BatchId) values (@header, @upc, @batchId)", new { header, upc, batchId }, tx);
                // Nothing is kept until this commit; if any insert throws, disposing tx rolls back
                // the header and all items together.
                tx.Commit();
                result.Messages.Add(string.Format("{0} items of batch {1} queued", items.Count, batchId));
            }
            return result;
        }
    }
}
