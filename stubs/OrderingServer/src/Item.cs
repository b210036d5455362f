// stubs/OrderingServer: the Item web service: shelf label requests, the item's PosValid flag and
// its queueing for the registers (PosQueueHeader/PosQueueItem, which PosUpdate sends), item
// search, and the item's sales (from the warehouse), allowances and price batches.
using System;
using System.Linq;
using System.Web.Services;
using Dapper;
using CydeRex.Biz.Item;

namespace OrderingServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class Item : WebService
    {
        private const string SalesQuery = @"select coalesce(sum(f.sales_quantity), 0) as Units, coalesce(sum(f.sales_dollar_amount), 0) as Sales
            from daily_sales_fact f join product_dim p on p.product_key = f.product_key join date_dim d on d.date_key = f.trans_date_key
            join store_dim s on s.store_key = f.store_key
            where p.upc = @upc and s.store_id = @StoreId and d.calendar_date between @StartDate and @EndDate";

        private const string BatchQuery = @"select h.BatchId, coalesce(h.Description, '') as Description, h.StartDate, h.EndDate,
            d.BatchDealQty as DealQty, d.BatchSpecialPrice as Price
            from ProductBatchDetail d join ProductBatchHeader h on h.BatchId = d.BatchId
            join ProductBatchStore s on s.BatchId = d.BatchId and s.StoreId = @StoreId where d.Upc = @upc ";

        /// <summary>Queues a shelf label of the item for the store's label printing (LabelRequest).</summary>
        [WebMethod]
        public LabelRequestResponse RequestLabel(LabelRequestRequest request)
        {
            using (var db = Db.App())
            {
                if (db.ExecuteScalar<int>("select count(*) from Product where Upc = @Upc", request) == 0)
                    return new LabelRequestResponse { Successful = false, Message = string.Format("{0} is not on file.", request.Upc) };
                db.Execute("insert into LabelRequest (StoreId, Upc, UserId, RequestTime) values (@StoreId, @Upc, @UserId, getdate())",
                    new { Db.StoreId, request.Upc, request.UserId });
                return new LabelRequestResponse { Successful = true };
            }
        }

        /// <summary>The items whose UPC starts with text, or whose brand and description hold it.</summary>
        [WebMethod]
        public ItemSearchRow[] SearchItems(string text)
        {
            using (var db = Db.App())
                return db.Query<ItemSearchRow>(@"select top 50 p.Upc, ltrim(coalesce(b.BrandName, '') + ' ' + coalesce(p.BrandItemDescription, '')) as Description,
                    cast(p.ProductSize as varchar(12)) + coalesce(p.ProductUom, '') as Size
                    from Product p left join Brand b on b.BrandId = p.BrandId
                    where p.Upc like @start or upper(coalesce(b.BrandName, '') + ' ' + coalesce(p.BrandItemDescription, '')) like @word
                    order by 2", new { start = text + "%", word = "%" + text.ToUpper() + "%" }).ToArray();
        }

        /// <summary>Sets the item's PosValid flag at the store.</summary>
        [WebMethod]
        public PosValidResponse ChangePosValid(ChangePosValidRequest request)
        {
            using (var db = Db.App())
            {
                if (db.Execute("update ProductStore set PosValid = @PosValid, AuditSource = @Source where Upc = @Upc and StoreId = @StoreId",
                    new { PosValid = request.PosValid ? 1 : 0, request.Source, request.Upc, Db.StoreId }) == 0)
                    return NotAtStore(request.Upc);
                return new PosValidResponse { Successful = true, PosValid = request.PosValid };
            }
        }

        /// <summary>Queues the item for the store's registers, in a queue batch of its own.</summary>
        [WebMethod]
        public PosValidResponse SendItemToPos(SendItemToPosRequest request)
        {
            using (var db = Db.App())
            {
                bool? posValid = db.ExecuteScalar<bool?>("select PosValid from ProductStore where Upc = @Upc and StoreId = @StoreId", new { request.Upc, Db.StoreId });
                if (posValid == null)
                    return NotAtStore(request.Upc);
                int header = db.ExecuteScalar<int>(@"insert into PosQueueHeader (CreateTime, Source, LoginName, Workstation, Application)
                    values (getdate(), @Source, @UserId, @Workstation, 'Ordering'); select cast(scope_identity() as int)",
                    new { request.Source, request.UserId, Workstation = Context.Request.UserHostAddress });
                db.Execute("insert into PosQueueItem (HeaderKey, Upc) values (@header, @Upc)", new { header, request.Upc });
                return new PosValidResponse { Successful = true, PosValid = posValid.Value };
            }
        }

        /// <summary>The item's sales at the store in each of the last 13 weeks (Sunday to Saturday), the current week first.</summary>
        [WebMethod]
        public WeeklyItemSales[] GetWeeklyItemSales(string upc)
        {
            DateTime weekEnding = DateTime.Today.AddDays(6 - (int)DateTime.Today.DayOfWeek);
            using (var dw = Db.Dw())
                return Enumerable.Range(0, 13).Select(week =>
                {
                    DateTime end = weekEnding.AddDays(-7 * week);
                    WeeklyItemSales sales = dw.QuerySingle<WeeklyItemSales>(SalesQuery, new { upc, Db.StoreId, StartDate = end.AddDays(-6), EndDate = end });
                    sales.WeekEnding = end;
                    return sales;
                }).ToArray();
        }

        /// <summary>The item's sales at the store during each of its last ten price batches there that have started, newest first.</summary>
        [WebMethod]
        public ItemSales[] GetItemSales(string upc)
        {
            ItemSales[] batches;
            using (var db = Db.App())
                batches = db.Query<ItemSales>(BatchQuery.Replace("select", "select top 10") + "and h.StartDate <= getdate() order by h.StartDate desc",
                    new { upc, Db.StoreId }).ToArray();
            using (var dw = Db.Dw())
                foreach (ItemSales batch in batches)
                {
                    ItemSales sales = dw.QuerySingle<ItemSales>(SalesQuery, new { upc, Db.StoreId, batch.StartDate, batch.EndDate });
                    batch.Units = sales.Units;
                    batch.Sales = sales.Sales;
                }
            return batches;
        }

        /// <summary>The supplier's allowances on the item that have not ended.</summary>
        [WebMethod]
        public ItemAllowance[] GetItemAllowances(string supplierId, string upc)
        {
            using (var db = Db.App())
                return db.Query<ItemAllowance>(@"select coalesce(h.Description, '') as Description, h.StartDate, h.EndDate, d.AllowanceAmount
                    from AllowanceBatchDetail d join AllowanceBatchHeader h on h.AllowanceBatchId = d.AllowanceBatchId
                    where h.SupplierId = @supplierId and d.Upc = @upc and h.EndDate >= getdate() order by h.StartDate",
                    new { supplierId = int.Parse(supplierId), upc }).ToArray();
        }

        /// <summary>The item's price batches running at the store.</summary>
        [WebMethod]
        public ActiveBatch[] GetActiveBatches(string upc)
        {
            using (var db = Db.App())
                return db.Query<ActiveBatch>(BatchQuery + "and getdate() between h.StartDate and h.EndDate order by h.StartDate", new { upc, Db.StoreId }).ToArray();
        }

        private static PosValidResponse NotAtStore(string upc)
        {
            return new PosValidResponse { Successful = false, Message = string.Format("{0} is not carried at store {1}.", upc, Db.StoreId) };
        }
    }
}
