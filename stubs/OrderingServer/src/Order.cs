// stubs/OrderingServer: the Order web service: the store's supplier orders (OrdHeader) and their
// lines (OrdDetail) over the supplier's products. An order is open (in progress) while it is
// built, closed when it is ready, and sent by SendOrder, a plain stand-in for the transmission to
// the supplier that answers with a confirmation number.
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Services;
using Dapper;
using CydeRex.Biz.Order;

namespace OrderingServer
{
    /// <summary>
    /// Keeps supplier orders in OrdHeader with lines in OrdDetail, status 4 meaning open, 7 closed
    /// and 14 sent, each web method on its own App connection. CreateOrder starts an open order
    /// delivered tomorrow; the line methods change OrdDetail only while ReadHeader finds the order
    /// open, and each answers totals ReadHeader sums afresh (cases, lines, quantity times cost).
    /// FindLine resolves an order code or UPC to a supplier product, a cross-referenced one or a
    /// not-on-file line. UpdateOrdHeader may set any unsent order's status; SendOrder turns a
    /// closed order into sent, with a confirmation number of the time and order id.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class Order : WebService
    {
        public const string NotUpdatableMessage = "Order must be in 'Open' status to be updated.";

        private const string HeaderQuery = @"select h.OrdId as OrderId, cast(h.SupplierId as varchar(10)) as SupplierId, s.SupplierName,
            h.DelivDt as DeliveryDate, h.PoNmbr as Ponumber, (select coalesce(sum(d.OrderQty), 0) from OrdDetail d where d.OrdId = h.OrdId) as CaseCount,
            cast(case when h.AbsFlg = 'Y' then 1 else 0 end as bit) as AdvancedBuy, cast(case when h.CustomMixFlg = 'Y' then 1 else 0 end as bit) as CustomMix
            from OrdHeader h join Supplier s on s.SupplierId = h.SupplierId ";

        private const string RowQuery = @"select d.OrderCd, d.OrderQty, d.LineType, d.Upc, b.BrandName, p.BrandItemDescription, sp.PackSize as PackageSize,
            sp.Fac, sp.ShipType, d.ProductCost, coalesce(a.Amount, 0) * coalesce(sp.PackSize, 0) as AllowAmt, a.AllowCnt
            from OrdDetail d
            join OrdHeader h on h.OrdId = d.OrdId
            left join SupplierProduct sp on sp.SupplierId = h.SupplierId and sp.SupplierSku = d.OrderCd
            left join Product p on p.Upc = d.Upc
            left join Brand b on b.BrandId = p.BrandId
            left join (select ah.SupplierId, ad.Upc, sum(ad.AllowanceAmount) as Amount, count(*) as AllowCnt
                from AllowanceBatchDetail ad join AllowanceBatchHeader ah on ah.AllowanceBatchId = ad.AllowanceBatchId
                where getdate() between ah.StartDate and ah.EndDate group by ah.SupplierId, ad.Upc) a on a.SupplierId = h.SupplierId and a.Upc = d.Upc
            where d.OrdId = @OrdId ";

        [WebMethod]
        public GetOrderListResponse GetOpenOrderList()
        {
            using (var db = Db.App())
                return new GetOrderListResponse { Orders = db.Query<OrderHeader>(HeaderQuery + "where h.OrderStatus = 4 order by h.DelivDt, h.OrdId").ToArray() };
        }

        /// <summary>The orders closed for transmission and those sent.</summary>
        [WebMethod]
        public GetOrderListResponse GetClosedOrderList()
        {
            using (var db = Db.App())
                return new GetOrderListResponse { Orders = db.Query<OrderHeader>(HeaderQuery + "where h.OrderStatus in (7, 14) order by h.DelivDt, h.OrdId").ToArray() };
        }

        /// <summary>A supplier's orders of one status delivered from StartDate; an EndDate past 9000 is no bound.</summary>
        [WebMethod]
        public GetOrderListResponse GetOrders(GetOrderListRequest request)
        {
            string query = HeaderQuery + "where h.SupplierId = @SupplierId and h.OrderStatus = @OrderStatus and h.DelivDt >= @StartDate";
            if (request.EndDate.Year < 9000)
                query += " and h.DelivDt <= @EndDate";
            using (var db = Db.App())
                return new GetOrderListResponse
                {
                    Orders = db.Query<OrderHeader>(query + " order by h.DelivDt desc, h.OrdId desc",
                        new { SupplierId = int.Parse(request.SupplierId), OrderStatus = int.Parse(request.OrderStatus), request.StartDate, request.EndDate }).ToArray()
                };
        }

        /// <summary>A new open order of the supplier, delivered tomorrow.</summary>
        [WebMethod]
        public CreateOrderResponse CreateOrder(CreateOrderRequest request)
        {
            using (var db = Db.App())
            {
                int supplierId = int.Parse(request.OrderHeader.SupplierId);
                if (db.ExecuteScalar<int>("select count(*) from Supplier where SupplierId = @supplierId and IsAuthorizedForOrdering = 1", new { supplierId }) == 0)
                    return new CreateOrderResponse { Status = Failure(string.Format("Supplier {0} is not authorized for ordering.", supplierId)) };
                int ordId = db.ExecuteScalar<int>(@"insert into OrdHeader (SupplierId, DelivDt, PoNmbr, AbsFlg, CustomMixFlg, OrderStatus)
                    values (@supplierId, @delivDt, '', 'N', 'N', 4); select cast(scope_identity() as int)", new { supplierId, delivDt = DateTime.Today.AddDays(1) });
                return new CreateOrderResponse
                {
                    Status = Success(),
                    OrderHeader = db.QuerySingle<OrderHeader>(HeaderQuery + "where h.OrdId = @ordId", new { ordId })
                };
            }
        }

        [WebMethod]
        public GetOrdHeaderResponse GetOrdHeader(GetOrdHeaderRequest request)
        {
            using (var db = Db.App())
            {
                OrdHeaderExt header = ReadHeader(db, request.OrdId);
                if (header == null)
                    return new GetOrdHeaderResponse { Status = Failure(string.Format("Order {0} not found.", request.OrdId)) };
                return new GetOrdHeaderResponse { Status = Success(), Header = header };
            }
        }

        /// <summary>Writes the header's fields and status (open or closed); a sent order is not changed.</summary>
        [WebMethod]
        public ResponseStatus UpdateOrdHeader(OrdHeaderExt header)
        {
            using (var db = Db.App())
            {
                OrdHeaderExt stored = ReadHeader(db, header.OrdId);
                if (stored == null || stored.OrderStatus == OrderStatus.Sent)
                    return Failure(NotUpdatableMessage);
                db.Execute(@"update OrdHeader set DelivDt = @DelivDt, PoNmbr = @PoNmbr, AbsFlg = @AbsFlg, CustomMixFlg = @CustomMixFlg,
                    OrderStatus = @Status where OrdId = @OrdId",
                    new { header.DelivDt, header.PoNmbr, header.AbsFlg, header.CustomMixFlg, Status = (int)header.OrderStatus, header.OrdId });
                return Success();
            }
        }

        /// <summary>Transmits a closed order: it becomes sent, with the supplier's confirmation number.</summary>
        [WebMethod]
        public ResponseStatus SendOrder(int orderId)
        {
            using (var db = Db.App())
            {
                OrdHeaderExt header = ReadHeader(db, orderId);
                if (header == null || header.OrderStatus != OrderStatus.Closed)
                    return Failure(string.Format("Order {0} is not closed and cannot be transmitted.", orderId));
                string confNmbr = string.Format("{0:yyMMddHHmm}-{1}", DateTime.Now, orderId);
                db.Execute("update OrdHeader set OrderStatus = 14, ConfNmbr = @confNmbr, SentTime = getdate() where OrdId = @orderId", new { confNmbr, orderId });
                ResponseStatus status = Success();
                status.Message = string.Format("Order {0} sent to {1}-{2}: {3:n0} cases.\r\nConf #:{4}", orderId, header.SupplierId, header.SupplierName, header.CaseCount, confNmbr);
                return status;
            }
        }

        /// <summary>The supplier's order quantity limits; -1 where it sets none, null for a supplier with none.</summary>
        [WebMethod]
        public GetSupplierOrderParamsResponse GetSupplierOrderParams(GetSupplierOrderParamsRequest request)
        {
            using (var db = Db.App())
                return db.QuerySingleOrDefault<GetSupplierOrderParamsResponse>(@"select coalesce(MinOrdQty, -1) as MinOrdQty,
                    coalesce(MaxOrdQty, -1) as MaxOrdQty, coalesce(WarnOrdQty, -1) as WarnOrdQty from SupplierOrderParams where SupplierId = @SupplierId",
                    new { SupplierId = int.Parse(request.SupplierId) });
        }

        /// <summary>
        /// Puts the item of the order code or UPC on the order with one case, unless it is there
        /// already, and answers the line and the item. A code the supplier does not carry becomes
        /// a not-on-file (NOF) line.
        /// </summary>
        [WebMethod]
        public AttemptOrderItemResponse AttemptOrderItem(AttemptOrderItemRequest request)
        {
            using (var db = Db.App())
            {
                OrdHeaderExt header = ReadHeader(db, request.OrdId);
                if (header == null || header.OrderStatus != OrderStatus.InProgress)
                    return new AttemptOrderItemResponse { Status = Failure(NotUpdatableMessage) };
                Line line = FindLine(db, header.SupplierId, request.OrderCd, request.Upc);
                bool added = db.ExecuteScalar<int>("select count(*) from OrdDetail where OrdId = @OrdId and OrderCd = @OrderCd",
                    new { request.OrdId, line.OrderCd }) == 0;
                if (added)
                    AddLine(db, request.OrdId, line, 1);
                return Answer(db, header, line, request.PrevOrdId, added);
            }
        }

        /// <summary>Replaces the line of CurrOrderCd by one of SwapOrderCd with OrderQty cases.</summary>
        [WebMethod]
        public AttemptOrderItemResponse Swap(SwapRequest request)
        {
            using (var db = Db.App())
            {
                OrdHeaderExt header = ReadHeader(db, request.OrdId);
                if (header == null || header.OrderStatus != OrderStatus.InProgress)
                    return new AttemptOrderItemResponse { Status = Failure(NotUpdatableMessage) };
                Line line = FindLine(db, header.SupplierId, request.SwapOrderCd, null);
                db.Execute("delete from OrdDetail where OrdId = @OrdId and OrderCd in (@CurrOrderCd, @SwapOrderCd)",
                    new { request.OrdId, request.CurrOrderCd, SwapOrderCd = line.OrderCd });
                AddLine(db, request.OrdId, line, request.OrderQty);
                return Answer(db, header, line, request.PrevOrdId, true);
            }
        }

        /// <summary>Sets the line's case quantity.</summary>
        [WebMethod]
        public ChangeOrdItemResponse ChangeOrdItem(ChangeOrdItemRequest request)
        {
            ChangeOrdItemResponse response = new ChangeOrdItemResponse();
            using (var db = Db.App())
            {
                response.Status = CheckLine(db, request.OrdId, request.OrderCd);
                if (response.Status.Successful)
                    db.Execute("update OrdDetail set OrderQty = @OrderQty where OrdId = @OrdId and OrderCd = @OrderCd", request);
                OrdHeaderExt totals = ReadHeader(db, request.OrdId);
                response.CaseCount = totals.CaseCount;
                response.LineCount = totals.LineCount;
                response.TotalCost = totals.TotalCost;
            }
            return response;
        }

        [WebMethod]
        public DeleteOrdItemResponse DeleteOrdItem(DeleteOrdItemRequest request)
        {
            DeleteOrdItemResponse response = new DeleteOrdItemResponse();
            using (var db = Db.App())
            {
                response.Status = CheckLine(db, request.OrdId, request.OrderCd);
                if (response.Status.Successful)
                    db.Execute("delete from OrdDetail where OrdId = @OrdId and OrderCd = @OrderCd", request);
                OrdHeaderExt totals = ReadHeader(db, request.OrdId);
                response.CaseCount = totals.CaseCount;
                response.LineCount = totals.LineCount;
                response.TotalCost = totals.TotalCost;
            }
            return response;
        }

        [WebMethod]
        public GetOrdDetailsResponse GetOrdDetails(GetOrdDetailsRequest request)
        {
            using (var db = Db.App())
                return new GetOrdDetailsResponse
                {
                    Status = Success(),
                    Details = db.Query<OrdDetailGridRow>(RowQuery + "order by d.OrderCd", new { request.OrdId }).ToArray()
                };
        }

        /// <summary>An order line to be: the order code, the UPC of the product and how it was found.</summary>
        private class Line
        {
            public string OrderCd;
            public string Upc;
            public string LineType;
            public decimal CaseCost;
        }

        /// <summary>
        /// The supplier's product of the order code, or of the UPC (ONFILE); else of a UPC that
        /// the UPC is an alternate code of (XREF); else the code itself, not on file (NOF).
        /// </summary>
        private static Line FindLine(SqlConnection db, string supplierId, string orderCd, string upc)
        {
            const string query = "select top 1 SupplierSku as OrderCd, Upc, coalesce(CaseCost, 0) as CaseCost from SupplierProduct where SupplierId = @supplierId and ";
            Line line;
            if (!string.IsNullOrEmpty(orderCd))
            {
                orderCd = orderCd.Trim().PadLeft(6, '0');
                line = db.QueryFirstOrDefault<Line>(query + "SupplierSku = @orderCd", new { supplierId = int.Parse(supplierId), orderCd });
                if (line == null)
                    return new Line { OrderCd = orderCd, LineType = "NOF" };
                line.LineType = "ONFILE";
                return line;
            }
            upc = upc.Trim().PadLeft(13, '0');
            line = db.QueryFirstOrDefault<Line>(query + "Upc = @upc order by SupplierSku", new { supplierId = int.Parse(supplierId), upc });
            if (line != null)
            {
                line.LineType = "ONFILE";
                return line;
            }
            line = db.QueryFirstOrDefault<Line>(query + "Upc in (select Upc from ProductXref where XrefUpc = @upc) order by SupplierSku",
                new { supplierId = int.Parse(supplierId), upc });
            if (line != null)
            {
                line.LineType = "XREF";
                return line;
            }
            return new Line { OrderCd = upc, LineType = "NOF" };
        }

        private static void AddLine(SqlConnection db, int ordId, Line line, int orderQty)
        {
            db.Execute(@"insert into OrdDetail (OrdId, OrderCd, Upc, OrderQty, LineType, ProductCost)
                values (@ordId, @OrderCd, @Upc, @orderQty, @LineType, @CaseCost)", new { ordId, line.OrderCd, line.Upc, orderQty, line.LineType, line.CaseCost });
        }

        /// <summary>The answer to a lookup or swap: the line, its item, the order's totals and what the prompts need.</summary>
        private static AttemptOrderItemResponse Answer(SqlConnection db, OrdHeaderExt header, Line line, int prevOrdId, bool added)
        {
            AttemptOrderItemResponse response = new AttemptOrderItemResponse { Status = Success(), Added = added };
            response.Row = db.QuerySingle<OrdDetailGridRow>(RowQuery + "and d.OrderCd = @OrderCd", new { header.OrdId, line.OrderCd });
            OrdHeaderExt totals = ReadHeader(db, header.OrdId);
            response.CaseCount = totals.CaseCount;
            response.LineCount = totals.LineCount;
            response.TotalCost = totals.TotalCost;
            // the item's lines on the supplier's other orders: none (0), those of one order, or of any (Int32.MinValue)
            response.RecentOrders = prevOrdId == 0 ? new OrdDetailHistory[0] : db.Query<OrdDetailHistory>(@"select top 5 h.DelivDt, d.OrderQty, h.PoNmbr,
                case h.OrderStatus when 4 then 'Open' when 7 then 'Closed' else 'Sent' end as OrderStatus
                from OrdDetail d join OrdHeader h on h.OrdId = d.OrdId
                where d.OrderCd = @OrderCd and h.SupplierId = @SupplierId and h.OrdId <> @OrdId and (@prevOrdId = -2147483648 or h.OrdId = @prevOrdId)
                order by h.DelivDt desc", new { line.OrderCd, SupplierId = int.Parse(header.SupplierId), header.OrdId, prevOrdId }).ToArray();
            if (line.LineType == "NOF")
                return response;
            var item = new { line.Upc, SupplierId = int.Parse(header.SupplierId), StoreId = Db.StoreId, line.OrderCd };
            response.Item = db.QuerySingleOrDefault<OrdItemInfo>(@"select p.Upc, b.BrandName, p.BrandItemDescription as ItemDescription, p.DepartmentId,
                d.DepartmentName, p.ProductSize, p.ProductUom as Uom, p.ProductType, t.ProductTypeDescription, p.ProductStatus, st.ProductStatusDescription,
                ps.PosValid, n.Price as NormalPrice, n.DealQty as NormalDealQty, coalesce(c.Price, n.Price) as CurrentPrice,
                coalesce(c.DealQty, n.DealQty) as CurrentDealQty, ps.CouponUpc, cp.PriceMethod as CouponPriceMethod, cp.DealQty as CouponDealQty,
                cp.Price as CouponPrice, case when sp.SMI = 'N' then '' else sp.SMI end as PrimarySupplierSmiFlag,
                (select count(*) from ProductBatchDetail bd join ProductBatchHeader bh on bh.BatchId = bd.BatchId
                    join ProductBatchStore bs on bs.BatchId = bd.BatchId and bs.StoreId = @StoreId
                    where bd.Upc = p.Upc and getdate() between bh.StartDate and bh.EndDate) as ActiveBatchCount
                from Product p
                left join Brand b on b.BrandId = p.BrandId
                left join Department d on d.DepartmentId = p.DepartmentId
                left join ProductType t on t.ProductType = p.ProductType
                left join ProductStatus st on st.ProductStatus = p.ProductStatus
                left join ProductStore ps on ps.Upc = p.Upc and ps.StoreId = @StoreId
                left join ProductPrice n on n.Upc = p.Upc and n.StoreId = @StoreId and n.PriceType = 'N'
                left join ProductPrice c on c.Upc = p.Upc and c.StoreId = @StoreId and c.PriceType = 'C'
                left join ProductPrice cp on cp.Upc = ps.CouponUpc and cp.StoreId = @StoreId and cp.PriceType = 'N'
                left join SupplierProduct sp on sp.SupplierId = @SupplierId and sp.SupplierSku = @OrderCd
                where p.Upc = @Upc", item) ?? new OrdItemInfo();
            decimal unitCost = response.Row.PackageSize > 0 ? response.Row.ProductCost / response.Row.PackageSize : 0;
            response.Item.NormalGrossMarginPct = GrossMarginPct(response.Item.NormalPrice, response.Item.NormalDealQty, unitCost);
            response.Item.CurrentGrossMarginPct = GrossMarginPct(response.Item.CurrentPrice, response.Item.CurrentDealQty, unitCost);
            // the supplier's allowances on the item that end, or start, within a week
            response.EndingAllowanceCount = db.ExecuteScalar<int>(@"select count(*) from AllowanceBatchDetail ad join AllowanceBatchHeader ah
                on ah.AllowanceBatchId = ad.AllowanceBatchId where ah.SupplierId = @SupplierId and ad.Upc = @Upc
                and getdate() between ah.StartDate and ah.EndDate and ah.EndDate < dateadd(day, 7, getdate())", item);
            response.StartingAllowanceCount = db.ExecuteScalar<int>(@"select count(*) from AllowanceBatchDetail ad join AllowanceBatchHeader ah
                on ah.AllowanceBatchId = ad.AllowanceBatchId where ah.SupplierId = @SupplierId and ad.Upc = @Upc
                and ah.StartDate > getdate() and ah.StartDate < dateadd(day, 7, getdate())", item);
            // the supplier's order codes of the UPC, and the UPCs that are alternate codes of it
            const string xref = @"select sp.SupplierSku as SupplierSKU, p.Upc as UPC, sp.PackSize as PackageSize, p.ProductSize, p.ProductUom as ProductUOM,
                coalesce(p.BrandItemDescription, '') as OrdDescription, coalesce(st.ProductStatusDescription, '') as ProductStatus
                from Product p join SupplierProduct sp on sp.SupplierId = @SupplierId and sp.Upc = @Upc
                left join ProductStatus st on st.ProductStatus = p.ProductStatus ";
            response.UpcXrefs = db.Query<ProductXref>(xref + "where p.Upc = @Upc order by sp.SupplierSku", item).ToArray();
            response.SkuXrefs = db.Query<ProductXref>(xref.Replace("p.Upc as UPC", "x.XrefUpc as UPC") +
                "join ProductXref x on x.Upc = p.Upc where p.Upc = @Upc and sp.SupplierSku = @OrderCd order by x.XrefUpc", item).ToArray();
            return response;
        }

        private static decimal GrossMarginPct(decimal price, int dealQty, decimal unitCost)
        {
            decimal unitPrice = dealQty > 1 ? price / dealQty : price;
            return unitPrice == 0 ? 0 : Math.Round((unitPrice - unitCost) / unitPrice * 100, 2);
        }

        /// <summary>The order with its totals over its lines, or null.</summary>
        private static OrdHeaderExt ReadHeader(SqlConnection db, int ordId)
        {
            return db.QuerySingleOrDefault<OrdHeaderExt>(@"select h.OrdId, cast(h.SupplierId as varchar(10)) as SupplierId, s.SupplierName, h.DelivDt,
                h.PoNmbr, h.AbsFlg, h.CustomMixFlg, h.OrderStatus, h.ConfNmbr, coalesce(sum(d.OrderQty), 0) as CaseCount, count(d.OrderCd) as LineCount,
                coalesce(sum(d.OrderQty * d.ProductCost), 0) as TotalCost
                from OrdHeader h join Supplier s on s.SupplierId = h.SupplierId left join OrdDetail d on d.OrdId = h.OrdId
                where h.OrdId = @ordId
                group by h.OrdId, h.SupplierId, s.SupplierName, h.DelivDt, h.PoNmbr, h.AbsFlg, h.CustomMixFlg, h.OrderStatus, h.ConfNmbr", new { ordId });
        }

        /// <summary>Success when the order is open and has a line of the order code.</summary>
        private static ResponseStatus CheckLine(SqlConnection db, int ordId, string orderCd)
        {
            OrdHeaderExt header = ReadHeader(db, ordId);
            if (header == null || header.OrderStatus != OrderStatus.InProgress)
                return Failure(NotUpdatableMessage);
            if (db.ExecuteScalar<int>("select count(*) from OrdDetail where OrdId = @ordId and OrderCd = @orderCd", new { ordId, orderCd }) == 0)
                return Failure(string.Format("{0} is not on order {1}.", orderCd, ordId));
            return Success();
        }

        private static ResponseStatus Success()
        {
            return new ResponseStatus { Successful = true };
        }

        /// <summary>A failure; the screens show either text, so both hold the message.</summary>
        private static ResponseStatus Failure(string message)
        {
            return new ResponseStatus { Successful = false, Message = message, ErrorMessage = message };
        }
    }
}
