// Web reference to the store's Order service (Order.asmx): the proxy and its data classes as
// generated from the service's WSDL, synchronous calls only. WebRefHelper sets the Url.
namespace CydeRex.Biz.Order
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "OrderSoap", Namespace = "http://tempuri.org/")]
    public partial class OrderService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each method wraps one blocking SOAP call. Invoke sends the arguments in order, and the
        /// first element of its result array is cast to the declared response type.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetOpenOrderList")]
        public GetOrderListResponse GetOpenOrderList()
        {
            return (GetOrderListResponse)this.Invoke("GetOpenOrderList", new object[0])[0];
        }

        /// <summary>
        /// Returns the same response shape as GetOpenOrderList. Only the operation name differs, so
        /// the service picks which orders are included.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetClosedOrderList")]
        public GetOrderListResponse GetClosedOrderList()
        {
            return (GetOrderListResponse)this.Invoke("GetClosedOrderList", new object[0])[0];
        }

        /// <summary>
        /// This is the filtered form. GetOrderListRequest carries a supplier, a status as a string
        /// and a date range.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetOrders")]
        public GetOrderListResponse GetOrders(GetOrderListRequest request)
        {
            return (GetOrderListResponse)this.Invoke("GetOrders", new object[] { request })[0];
        }

        /// <summary>
        /// The request wraps an OrderHeader. The response carries both a ResponseStatus and an
        /// OrderHeader.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/CreateOrder")]
        public CreateOrderResponse CreateOrder(CreateOrderRequest request)
        {
            return (CreateOrderResponse)this.Invoke("CreateOrder", new object[] { request })[0];
        }

        /// <summary>
        /// Returns the extended header, OrdHeaderExt, with its status, totals and line count,
        /// alongside a ResponseStatus.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetOrdHeader")]
        public GetOrdHeaderResponse GetOrdHeader(GetOrdHeaderRequest request)
        {
            return (GetOrdHeaderResponse)this.Invoke("GetOrdHeader", new object[] { request })[0];
        }

        /// <summary>
        /// Takes the whole OrdHeaderExt and returns only a ResponseStatus.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/UpdateOrdHeader")]
        public ResponseStatus UpdateOrdHeader(OrdHeaderExt header)
        {
            return (ResponseStatus)this.Invoke("UpdateOrdHeader", new object[] { header })[0];
        }

        /// <summary>
        /// The order is named by its id alone, with no request object.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SendOrder")]
        public ResponseStatus SendOrder(int orderId)
        {
            return (ResponseStatus)this.Invoke("SendOrder", new object[] { orderId })[0];
        }

        /// <summary>
        /// Returns three integer quantity limits for the supplier. This type applies no rule among
        /// them.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetSupplierOrderParams")]
        public GetSupplierOrderParamsResponse GetSupplierOrderParams(GetSupplierOrderParamsRequest request)
        {
            return (GetSupplierOrderParamsResponse)this.Invoke("GetSupplierOrderParams", new object[] { request })[0];
        }

        /// <summary>
        /// The request carries a Confirmed flag, and the response carries NeedsConfirm and Added
        /// flags. The response also returns the grid row, item details, order totals, recent
        /// orders, upcoming allowance counts and cross-reference lists.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/AttemptOrderItem")]
        public AttemptOrderItemResponse AttemptOrderItem(AttemptOrderItemRequest request)
        {
            return (AttemptOrderItemResponse)this.Invoke("AttemptOrderItem", new object[] { request })[0];
        }

        /// <summary>
        /// Swap returns AttemptOrderItemResponse, so it can bring back the same row, item and
        /// totals as AttemptOrderItem.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/Swap")]
        public AttemptOrderItemResponse Swap(SwapRequest request)
        {
            return (AttemptOrderItemResponse)this.Invoke("Swap", new object[] { request })[0];
        }

        /// <summary>
        /// Both change and delete return a ResponseStatus plus the order's CaseCount, LineCount and
        /// TotalCost.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ChangeOrdItem")]
        public ChangeOrdItemResponse ChangeOrdItem(ChangeOrdItemRequest request)
        {
            return (ChangeOrdItemResponse)this.Invoke("ChangeOrdItem", new object[] { request })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DeleteOrdItem")]
        public DeleteOrdItemResponse DeleteOrdItem(DeleteOrdItemRequest request)
        {
            return (DeleteOrdItemResponse)this.Invoke("DeleteOrdItem", new object[] { request })[0];
        }

        /// <summary>
        /// The lines come back as OrdDetailGridRow, the same row type that AttemptOrderItemResponse
        /// carries.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetOrdDetails")]
        public GetOrdDetailsResponse GetOrdDetails(GetOrdDetailsRequest request)
        {
            return (GetOrdDetailsResponse)this.Invoke("GetOrdDetails", new object[] { request })[0];
        }
    }

    /// <summary>The order's status: in progress (open), closed (ready to transmit), sent</summary>
    public enum OrderStatus
    {
        /// <summary>
        /// The values are explicit and not consecutive, so code must not assume they count up by
        /// one or treat a numeric range as a set of statuses.
        /// </summary>
        InProgress = 4,
        Closed = 7,
        Sent = 14,
    }

    public partial class ResponseStatus
    {
        /// <summary>
        /// Message and ErrorMessage are separate fields. A caller that shows only one of them does
        /// not show text placed in the other.
        /// </summary>
        public bool Successful { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
    }

    public partial class OrderHeader
    {
        /// <summary>
        /// This short header is used in order lists and in CreateOrder. CustomMix is a bool here,
        /// while OrdHeaderExt holds CustomMixFlg as a string, so moving a value between the two
        /// types needs a conversion.
        /// </summary>
        public int OrderId { get; set; }
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string Ponumber { get; set; }
        public int CaseCount { get; set; }
        public bool AdvancedBuy { get; set; }
        public bool CustomMix { get; set; }
    }

    public partial class OrdHeaderExt
    {
        public int OrdId { get; set; }
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
        public DateTime DelivDt { get; set; }
        public string PoNmbr { get; set; }
        public string AbsFlg { get; set; }
        public string CustomMixFlg { get; set; }
        /// <summary>
        /// This is typed as the OrderStatus enum. GetOrderListRequest and OrdDetailHistory carry
        /// order status as a string instead.
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        public string ConfNmbr { get; set; }
        /// <summary>
        /// CaseCount, LineCount and TotalCost use the same names and types as the totals in the
        /// item-level responses.
        /// </summary>
        public int CaseCount { get; set; }
        public int LineCount { get; set; }
        public decimal TotalCost { get; set; }
    }

    public partial class GetOrderListRequest
    {
        public string SupplierId { get; set; }
        public string OrderStatus { get; set; }
        /// <summary>
        /// StartDate and EndDate are non-nullable DateTime, so a range that is left unset goes out
        /// as DateTime.MinValue.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public partial class GetOrderListResponse
    {
        public OrderHeader[] Orders { get; set; }
    }

    public partial class CreateOrderRequest
    {
        public OrderHeader OrderHeader { get; set; }
    }

    public partial class CreateOrderResponse
    {
        public ResponseStatus Status { get; set; }
        public OrderHeader OrderHeader { get; set; }
    }

    public partial class GetOrdHeaderRequest
    {
        public int OrdId { get; set; }
    }

    public partial class GetOrdHeaderResponse
    {
        public ResponseStatus Status { get; set; }
        public OrdHeaderExt Header { get; set; }
    }

    public partial class GetSupplierOrderParamsRequest
    {
        public string SupplierId { get; set; }
    }

    public partial class GetSupplierOrderParamsResponse
    {
        public int MinOrdQty { get; set; }
        public int MaxOrdQty { get; set; }
        public int WarnOrdQty { get; set; }
    }

    public partial class AttemptOrderItemRequest
    {
        /// <summary>
        /// OrdId and PrevOrdId are both sent with every attempt. SwapRequest carries PrevOrdId too.
        /// </summary>
        public int OrdId { get; set; }
        public int PrevOrdId { get; set; }
        public string OrderCd { get; set; }
        public string Upc { get; set; }
        public bool Confirmed { get; set; }
    }

    public partial class SwapRequest
    {
        public int OrdId { get; set; }
        /// <summary>
        /// The swap names the current line and its replacement by order code, and sends OrderQty
        /// with them.
        /// </summary>
        public string CurrOrderCd { get; set; }
        public string SwapOrderCd { get; set; }
        public int OrderQty { get; set; }
        public int PrevOrdId { get; set; }
    }

    public partial class AttemptOrderItemResponse
    {
        public ResponseStatus Status { get; set; }
        public bool NeedsConfirm { get; set; }
        public bool Added { get; set; }
        public OrdDetailGridRow Row { get; set; }
        public OrdItemInfo Item { get; set; }
        public int CaseCount { get; set; }
        public int LineCount { get; set; }
        public decimal TotalCost { get; set; }
        /// <summary>
        /// RecentOrders lists earlier orders of the item, each with a delivery date, quantity, PO
        /// number and a status string.
        /// </summary>
        public OrdDetailHistory[] RecentOrders { get; set; }
        public string NextCostChange { get; set; }
        public int EndingAllowanceCount { get; set; }
        public int StartingAllowanceCount { get; set; }
        /// <summary>
        /// UpcXrefs and SkuXrefs are two separate ProductXref lists. Each entry has its own SKU,
        /// UPC, pack size, size and status.
        /// </summary>
        public ProductXref[] UpcXrefs { get; set; }
        public ProductXref[] SkuXrefs { get; set; }
    }

    public partial class OrdDetailGridRow
    {
        public string OrderCd { get; set; }
        /// <summary>
        /// OrderQty is a whole number of order units. ProductCost and AllowAmt below are decimals,
        /// and AllowCnt is an int.
        /// </summary>
        public int OrderQty { get; set; }
        public string LineType { get; set; }
        public string Upc { get; set; }
        public string BrandName { get; set; }
        public string BrandItemDescription { get; set; }
        public int PackageSize { get; set; }
        public string Fac { get; set; }
        public string ShipType { get; set; }
        public decimal ProductCost { get; set; }
        public decimal AllowAmt { get; set; }
        public int AllowCnt { get; set; }
    }

    public partial class OrdItemInfo
    {
        public string Upc { get; set; }
        public string BrandName { get; set; }
        public string ItemDescription { get; set; }
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public decimal ProductSize { get; set; }
        public string Uom { get; set; }
        public string ProductType { get; set; }
        public string ProductTypeDescription { get; set; }
        public string ProductStatus { get; set; }
        public string ProductStatusDescription { get; set; }
        public bool PosValid { get; set; }
        public int OnHandQuantity { get; set; }
        /// <summary>
        /// Normal and current prices each pair with a deal quantity, as in the item forms. A deal
        /// quantity of 3 with a price of 1.00 means three for 1.00.
        /// </summary>
        public decimal NormalPrice { get; set; }
        public int NormalDealQty { get; set; }
        public decimal NormalGrossMarginPct { get; set; }
        public decimal CurrentPrice { get; set; }
        public int CurrentDealQty { get; set; }
        public decimal CurrentGrossMarginPct { get; set; }
        public string CouponUpc { get; set; }
        public string CouponPriceMethod { get; set; }
        /// <summary>
        /// The coupon also pairs a price with a deal quantity. CouponPriceMethod is a string whose
        /// values this type does not limit.
        /// </summary>
        public int CouponDealQty { get; set; }
        public decimal CouponPrice { get; set; }
        public string PrimarySupplierSmiFlag { get; set; }
        public string LocationGroupName { get; set; }
        public string LocationName { get; set; }
        public int LocationItemSeq { get; set; }
        public int ActiveBatchCount { get; set; }
    }

    public partial class OrdDetailHistory
    {
        public DateTime DelivDt { get; set; }
        public int OrderQty { get; set; }
        public string PoNmbr { get; set; }
        /// <summary>
        /// The status here is a string, not the OrderStatus enum.
        /// </summary>
        public string OrderStatus { get; set; }
    }

    public partial class ProductXref
    {
        public string SupplierSKU { get; set; }
        public string UPC { get; set; }
        public int PackageSize { get; set; }
        public decimal ProductSize { get; set; }
        public string ProductUOM { get; set; }
        public string OrdDescription { get; set; }
        public string ProductStatus { get; set; }
    }

    public partial class ChangeOrdItemRequest
    {
        /// <summary>
        /// The line is addressed by OrdId and OrderCd, and OrderQty is the quantity sent for it.
        /// </summary>
        public int OrdId { get; set; }
        public string OrderCd { get; set; }
        public int OrderQty { get; set; }
    }

    public partial class ChangeOrdItemResponse
    {
        public ResponseStatus Status { get; set; }
        public int CaseCount { get; set; }
        public int LineCount { get; set; }
        public decimal TotalCost { get; set; }
    }

    public partial class DeleteOrdItemRequest
    {
        public int OrdId { get; set; }
        /// <summary>
        /// This uses the same OrdId and OrderCd key as ChangeOrdItemRequest, with no quantity.
        /// </summary>
        public string OrderCd { get; set; }
    }

    public partial class DeleteOrdItemResponse
    {
        public ResponseStatus Status { get; set; }
        public int CaseCount { get; set; }
        public int LineCount { get; set; }
        public decimal TotalCost { get; set; }
    }

    public partial class GetOrdDetailsRequest
    {
        public int OrdId { get; set; }
    }

    public partial class GetOrdDetailsResponse
    {
        public ResponseStatus Status { get; set; }
        /// <summary>
        /// Details holds one OrdDetailGridRow per order line, and Status reports whether the fetch
        /// succeeded.
        /// </summary>
        public OrdDetailGridRow[] Details { get; set; }
    }
}
