/*
 * Builds the receiving report's data: a DataSet named ReceivingReport holding one ReceiveDetail
 * table, loaded from a join of a receive's header, lines, supplier and products.
 */
using System.Data;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class ReceiveHeaderTable
    {
        readonly AppDb _db;

        public ReceiveHeaderTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>The receive's lines with its header, supplier and product names (one table; empty when the store has no such receive).</summary>
        public DataSet GetReceivingReportDataset(int receiveId, int storeId)
        {
            var ds = new DataSet("ReceivingReport");
            var table = new DataTable("ReceiveDetail");
            // The inner join drops a header with no lines, while the left joins keep a line whose
            // supplier or product is missing, with null names. extended_cost is quantity times
            // unit cost cast to two decimals, e.g. 3 × 1.25 = 3.75. Rows come in LineNumber order.
            table.Load(_db.Cn.ExecuteReader(@"select h.ReceiveId as receive_id, h.StoreId as store_id, h.ReceiveDate as receive_date, h.SupplierId as supplier_id,
                    s.SupplierName as supplier_name, h.InvoiceNumber as invoice_number, d.Upc as upc, p.BrandItemDescription as description,
                    d.Quantity as quantity, d.UnitCost as unit_cost, cast(d.Quantity * d.UnitCost as decimal(11,2)) as extended_cost
                from ReceiveHeader h
                join ReceiveDetail d on d.ReceiveId = h.ReceiveId
                left join Supplier s on s.SupplierId = h.SupplierId
                left join Product p on p.Upc = d.Upc
                where h.ReceiveId = @receiveId and h.StoreId = @storeId
                order by d.LineNumber", new { receiveId, storeId }));
            ds.Tables.Add(table);
            return ds;
        }
    }
}
