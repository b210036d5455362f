/*
 * Copies closed inventory batches that have not yet been polled from each store database into a
 * central warehouse database. Main takes a mutex and runs DoWork, which sends either the single
 * standalone store or every online chain store through ProcessSite. For each batch, ProcessSite
 * replaces any earlier warehouse copy, reads the store's rows, and inserts the header and items.
 * It then runs a price and cost procedure and stamps PolledDatetime back at the store. The Batch
 * and BatchItem classes carry rows between the two databases through Dapper.
 */
using CTS.Data;
using Dapper;
using InvBatchProc;
using NLog;
using CydeRex.Shared.Biz;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Shared.Dal.HelperClasses;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace CydeRex
{
    class InvBatchProcProgram
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns -1 when the mutex cannot be acquired or when any exception reaches this level,
        /// otherwise the value from DoWork.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                using (var app = new ConsoleApp(args))
                {
                    if (!app.AcquireMutex())
                        return -1;

                    return DoWork();
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.Handle(e, null);
                return -1;
            }
        }

        /// <summary>
        /// Sets a global Dapper command timeout of 300 seconds before any query runs, so every
        /// later Query and Execute call uses it.
        /// </summary>
        private static int DoWork()
        {
            //MAKE SURE TO DO THIS!!!
            SqlMapper.Settings.CommandTimeout = 300;

            if (Settings.Licensing.StoreType == StoreType.StandAlone)
            {
                ProcessStandAloneStore();
            }
            else
                ProcessChainStores();

            return 0;
        }
        private static void ProcessStandAloneStore()
        {
         
            // The site name is used only in log messages; the data comes from the default
            // connection string.
            ProcessSite(string.Format("{0:g0}", Settings.Shared.StoreNumber), DataController.DefaultConnection.ConnectString);

        }
        /// <summary>
        /// Collects every store's connection first and processes them afterwards. A missing connect
        /// string therefore aborts the whole run before any store is touched, and a repeated
        /// StoreId makes Dictionary.Add throw.
        /// </summary>
        private static void ProcessChainStores()
        {
            Dictionary<string, string> stores = new Dictionary<string, string>();
            StoreService storeSvc = new StoreService();

            EntityCollection<StoreConfigEntity> c = storeSvc.GetStoreEntities();
            foreach (StoreConfigEntity store in c)
            {
                // Stores whose ItemStatus is "1" are skipped with a warning rather than failing
                // the run.
                if (store.ItemStatus == "1")
                {
                    _log.Warn(string.Format("Store {0} is configured for OFFLINE", store.StoreId));
                    continue;
                }
                if (string.IsNullOrEmpty(store.ConnectString))
                    throw new ArgumentException(string.Format("Missing connect string: StoreConfig.ConnectString[StoreId={0}]", store.StoreId));

                stores.Add(string.Format("{0:g0}", store.StoreId), store.ConnectString);
            }

            // extract and aggregate each store
            foreach (var store in stores)
                ProcessSite(store.Key, store.Value);

        }
        private static void ProcessSite(string siteName, string connectString)
        {
            // Exceptions are caught here per site, so a failing store is logged and the chain loop
            // moves on to the next store.
            try
            {
                _log.Debug("checking {0} for un-polled batches", siteName);
                // Only siteCon is opened explicitly; dwCon is left closed, so Dapper opens and
                // closes it around each call.
                using (SqlConnection dwCon = new SqlConnection(App.Instance.Connection.DwConnectString))
                using (SqlConnection siteCon = new SqlConnection(connectString))
                {
                    siteCon.Open();

                    // Picks up batches that are closed but not yet marked as polled; the update at
                    // the end of the loop removes a batch from this set.
                    string query = "select * from Batch where ClosedDatetime is not null and PolledDatetime is null";
                    List<Batch> batches = siteCon.Query<Batch>(query, null,null,true,null,null).ToList();
                    if(batches.Count==0)
                    {
                        _log.Debug("no batches to process at {0}", siteName);
                        return;
                    }

                    int i = 0;
                    foreach(var batch in batches) {
                        i++;
                        _log.Debug("processing batch {0} of {1}:  BatchId:{2}, StoreId:{3}, Description:{4}, Comments:{5}", i, batches.Count, batch.BatchId, batch.StoreId, batch.ShortDescription, batch.Comments);
                        // SingleOrDefault throws if the warehouse holds more than one row for the
                        // same BatchId and StoreId.
                        var dwBatch = dwCon.Query<Batch>("select * from Batch where BatchId=@p1 and StoreId=@p2",new { p1=batch.BatchId, p2=batch.StoreId }).SingleOrDefault();
                        // There is no transaction, so an earlier run that failed midway can leave
                        // a partial warehouse copy. That copy is cleared here, items before the
                        // header, before the batch is inserted again.
                        if(dwBatch!=null) {
                            _log.Debug("  delete existing dw BatchItem for BatchId:{0}, StoreId:{1}", dwBatch.BatchId, dwBatch.StoreId);
                            int recordsAffected = dwCon.Execute("delete from BatchItem where BatchId=@p1 and StoreId=@p2",new { p1=dwBatch.BatchId, p2=dwBatch.StoreId });
                            _log.Debug("  {0} BatchItem rows deleted", recordsAffected);

                            _log.Debug("  delete existing dw Batch for BatchId:{0}, StoreId:{1}", dwBatch.BatchId, dwBatch.StoreId);
                            recordsAffected = dwCon.Execute("delete from Batch where BatchId=@p1 and StoreId=@p2", new { p1 = dwBatch.BatchId, p2 = dwBatch.StoreId });
                            _log.Debug("  {0} Batch rows deleted", recordsAffected);

                        }

                        _log.Debug("getting store details for BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);

                        var items = siteCon.Query<BatchItem>("select * from BatchItem where BatchId=@p1 and StoreId=@p2",new { p1=batch.BatchId, p2=batch.StoreId }, null, true,null,null).ToList();
                        _log.Debug("  {0} batch items found", items.Count);

                        _log.Debug("  insert dw Batch for  BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);
                        // The same timestamp goes into the warehouse row and, later, into the
                        // store's update, so both sides agree.
                        batch.PolledDatetime=DateTime.Now;
                        // The values list is positional, so the parameter order must match the
                        // warehouse Batch table's column order.
                        dwCon.Execute(
                            @"insert into Batch values (
	@BatchId
	,@StoreId
	,@BatchType
	,@ShortDescription
	,@CreateDatetime
	,@CreateLoginName
	,@ClosedDatetime
	,@PolledDatetime
	,@CertifyDatetime
	,@CertifyLoginName
	,@Comments
	,@HistoryDatetime
	,@HistoryLoginName
)",batch);

                        _log.Debug("  insert {0} Batchtems for  BatchId:{1}, StoreId:{2}",items.Count, batch.BatchId, batch.StoreId);

                        // Items are inserted one statement per row.
                        foreach(var item in items)
                            dwCon.Execute(
                                @"insert into BatchItem values (
	@BatchId
	,@StoreId
	,@RowId
	,@Upc
	,@DepartmentId
	,@Qty
	,@RegularUnitPrice
	,@RegularUnitCost
	,@PromotedUnitPrice
	,@PromotedUnitCost
	,@ReasonCode
	,@Comments
	,@Deposit
)",item);
                        _log.Debug("  {0} inserted", items.Count);

                        // Runs after all items are inserted, so the procedure sees the complete
                        // batch.
                        dwCon.Execute("InventoryBatch_SetPriceAndCost",new { BatchId = batch.BatchId, StoreId = batch.StoreId },null,null,CommandType.StoredProcedure);

                        _log.Debug("  set PolledDateTime at store for BatchId:{0}, StoreId:{1}", batch.BatchId, batch.StoreId);

                        // The store is marked polled only after every warehouse step has
                        // succeeded. If anything fails earlier, the batch stays unpolled and is
                        // copied again on the next run.
                        siteCon.Execute("update Batch set PolledDatetime=@p3 where BatchId=@p1 and StoreId=@p2", new { p1 = batch.BatchId, p2 = batch.StoreId,p3=batch.PolledDatetime });


                    }
                    // Reaching this line means the loop finished, so i equals batches.Count.
                    _log.Debug("{0} batches retrieved from {1}",i,siteName);

                }
            }
            catch (Exception ex)
            {
                // After logging, the exception is swallowed, so the caller still gets exit code 0.
                _log.Error("{0}: {1}", ex.GetType().Name, ex.Message);
                ExceptionHandler.Handle(ex, null);

                return;
            }
        }
    }
}

namespace InvBatchProc
{
    /// <summary>
    /// Row shape shared by the store and warehouse Batch tables. Property names must match the
    /// column and parameter names that Dapper maps. BatchId together with StoreId identifies a
    /// batch in both databases.
    /// </summary>
    public class Batch
    {
        public int BatchId { get; set; }
        public short StoreId { get; set; }
        public string BatchType { get; set; }
        public string ShortDescription { get; set; }
        public DateTime CreateDatetime { get; set; }
        public string CreateLoginName { get; set; }
        public DateTime? ClosedDatetime { get; set; }
        /// <summary>
        /// Stays null at the store until this program stamps it, which is the filter used to find
        /// pending batches.
        /// </summary>
        public DateTime? PolledDatetime { get; set; }
        public DateTime? CertifyDatetime { get; set; }
        public string CertifyLoginName { get; set; }
        public string Comments { get; set; }
        public DateTime? HistoryDateTime { get; set; }
        public String HistoryLoginName { get; set; }
    }
    /// <summary>
    /// Item row for a batch, linked to its Batch through BatchId and StoreId and copied field for
    /// field into the warehouse.
    /// </summary>
    public class BatchItem
    {
        public int BatchId { get; set; }
        public short StoreId { get; set; }
        public Guid RowId { get; set; }
        public string Upc { get; set; }
        public short? DepartmentId { get; set; }
        public decimal Qty { get; set; }
        public decimal? RegularUnitPrice { get; set; }
        public decimal? RegularUnitCost { get; set; }
        public decimal? PromotedUnitPrice { get; set; }
        public decimal? PromotedUnitCost { get; set; }
        public string ReasonCode { get; set; }
        public string Comments { get; set; }
        public decimal? Deposit { get; set; }
    }
}
