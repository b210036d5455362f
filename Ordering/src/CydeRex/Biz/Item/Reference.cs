// Web reference to the store's Item service (Item.asmx): the proxy and its data classes as
// generated from the service's WSDL, synchronous calls only. WebRefHelper sets the Url.
namespace CydeRex.Biz.Item
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ItemSoap", Namespace = "http://tempuri.org/")]
    public partial class ItemService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each proxy method makes one blocking SOAP call. Invoke sends the arguments in order, and
        /// the first element of the returned array is cast to the declared return type.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/RequestLabel")]
        public LabelRequestResponse RequestLabel(LabelRequestRequest request)
        {
            return (LabelRequestResponse)this.Invoke("RequestLabel", new object[] { request })[0];
        }

        /// <summary>
        /// The text is sent exactly as given. ItemSearchForm trims it first and adds one list row
        /// per returned ItemSearchRow.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SearchItems")]
        public ItemSearchRow[] SearchItems(string text)
        {
            return (ItemSearchRow[])this.Invoke("SearchItems", new object[] { text })[0];
        }

        /// <summary>
        /// Returns the outcome and the item's PosValid flag after the change. UIOperations shows
        /// Message in a box when Successful is false.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ChangePosValid")]
        public PosValidResponse ChangePosValid(ChangePosValidRequest request)
        {
            return (PosValidResponse)this.Invoke("ChangePosValid", new object[] { request })[0];
        }

        /// <summary>
        /// Uses the same PosValidResponse as ChangePosValid, so a caller can show the flag that
        /// results from the send.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SendItemToPos")]
        public PosValidResponse SendItemToPos(SendItemToPosRequest request)
        {
            return (PosValidResponse)this.Invoke("SendItemToPos", new object[] { request })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetWeeklyItemSales")]
        public WeeklyItemSales[] GetWeeklyItemSales(string upc)
        {
            return (WeeklyItemSales[])this.Invoke("GetWeeklyItemSales", new object[] { upc })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetItemSales")]
        public ItemSales[] GetItemSales(string upc)
        {
            return (ItemSales[])this.Invoke("GetItemSales", new object[] { upc })[0];
        }

        /// <summary>
        /// Allowances are fetched per supplier and item. ItemAllowancesForm shows AllowanceAmount
        /// as is and also multiplied by the pack size.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetItemAllowances")]
        public ItemAllowance[] GetItemAllowances(string supplierId, string upc)
        {
            return (ItemAllowance[])this.Invoke("GetItemAllowances", new object[] { supplierId, upc })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetActiveBatches")]
        public ActiveBatch[] GetActiveBatches(string upc)
        {
            return (ActiveBatch[])this.Invoke("GetActiveBatches", new object[] { upc })[0];
        }
    }

    public partial class LabelRequestRequest
    {
        /// <summary>
        /// UserId is filled from WebRefHelper.CurrentUserId by LabelRequestForm.
        /// </summary>
        public string Upc { get; set; }
        public string UserId { get; set; }
    }

    public partial class LabelRequestResponse
    {
        /// <summary>
        /// When Successful is false, LabelRequestForm puts Message in place of the item line and
        /// stays open.
        /// </summary>
        public bool Successful { get; set; }
        public string Message { get; set; }
    }

    public partial class ItemSearchRow
    {
        /// <summary>
        /// Upc is the first list column, and it is the value that ItemSearchForm hands to the
        /// screen that opened it.
        /// </summary>
        public string Upc { get; set; }
        public string Description { get; set; }
        public string Size { get; set; }
    }

    public partial class ChangePosValidRequest
    {
        public string Upc { get; set; }
        public bool PosValid { get; set; }
        /// <summary>
        /// Source is the screen name that the caller passes to UIOperations.
        /// </summary>
        public string Source { get; set; }
        public string UserId { get; set; }
    }

    public partial class SendItemToPosRequest
    {
        public string Upc { get; set; }
        public string Source { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>The outcome, and the item's PosValid flag after it</summary>
    public partial class PosValidResponse
    {
        public bool Successful { get; set; }
        public string Message { get; set; }
        public bool PosValid { get; set; }
    }

    /// <summary>The item's sales at the store in the week that ends (a Saturday) on WeekEnding</summary>
    public partial class WeeklyItemSales
    {
        public DateTime WeekEnding { get; set; }
        public decimal Units { get; set; }
        public decimal Sales { get; set; }
    }

    /// <summary>The item's sales at the store during one of its price batches (promotions)</summary>
    public partial class ItemSales
    {
        public int BatchId { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// When DealQty is above 1, Price buys that many units. FormatPrice then shows DealQty 2
        /// with Price 5.00 as 2/5.00, and shows DealQty 1 as 5.00.
        /// </summary>
        public int DealQty { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// Units is a decimal, but ItemSalesForm shows it rounded to a whole number.
        /// </summary>
        public decimal Units { get; set; }
        public decimal Sales { get; set; }
    }

    /// <summary>A supplier's allowance (deal) on the item: AllowanceAmount off each unit</summary>
    public partial class ItemAllowance
    {
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// This is a per-unit amount. On a 12-pack, 0.25 per unit becomes 3.00 per case in
        /// ItemAllowancesForm.
        /// </summary>
        public decimal AllowanceAmount { get; set; }
    }

    /// <summary>A price batch of the item running at the store</summary>
    public partial class ActiveBatch
    {
        public int BatchId { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// DealQty has the same meaning as ItemSales.DealQty and is formatted by the same
        /// FormatPrice.
        /// </summary>
        public int DealQty { get; set; }
        public decimal Price { get; set; }
    }
}
