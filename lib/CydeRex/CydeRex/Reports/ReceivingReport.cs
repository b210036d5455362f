/*
 * Renders a receiving report as plain-text pages built from the first table of the bound DataSet.
 * Every page repeats a header taken from the first row and lists up to 40 lines in fixed-width
 * columns. The last page also adds line, quantity and cost totals before its page footer.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DevExpress.XtraReports.UI;

namespace CydeRex.Reports
{
    /// <summary>
    /// The receiving report: a receive's header (receive, store, supplier, invoice, date), its
    /// lines (UPC, description, quantity, unit and extended cost) and totals, from the DataSet of
    /// AppDb.ReceiveHeader.GetReceivingReportDataset.
    /// </summary>
    public class ReceivingReport : XtraReport
    {
        const int LinesPerPage = 40;

        protected override IEnumerable<string> RenderPages()
        {
            var rows = ((DataSet)DataSource).Tables[0].Rows.Cast<DataRow>().ToList();
            // The table must hold at least one row. The header fields are read from this first row
            // only.
            var first = rows[0];
            string header = string.Format("RECEIVING REPORT\r\nReceive: {0}   Store: {1}   Date: {2:yyyy-MM-dd}\r\nSupplier: {3} {4}   Invoice: {5}\r\n\r\n{6,-13} {7,-30} {8,9} {9,10} {10,11}\r\n",
                first["receive_id"], first["store_id"], first["receive_date"], first["supplier_id"], first["supplier_name"], first["invoice_number"],
                "UPC", "Description", "Qty", "Unit Cost", "Extended");
            // Ceiling division: 85 rows give (85 + 39) / 40 = 3 pages, and the last page holds 5
            // rows.
            int pages = (rows.Count + LinesPerPage - 1) / LinesPerPage;
            for (int page = 0; page < pages; page++)
            {
                var sb = new StringBuilder(header);
                foreach (var r in rows.Skip(page * LinesPerPage).Take(LinesPerPage))
                    sb.AppendFormat("{0,-13} {1,-30} {2,9:n2} {3,10:n4} {4,11:n2}\r\n", r["upc"], r["description"], r["quantity"], r["unit_cost"], r["extended_cost"]);
                // Totals cover all rows, not just this page's rows. The casts need the quantity
                // and extended_cost columns to be decimal.
                if (page == pages - 1)
                    sb.AppendFormat("\r\nLines: {0}   Quantity: {1:n2}   Total: {2:n2}\r\n", rows.Count,
                        rows.Sum(r => (decimal)r["quantity"]), rows.Sum(r => (decimal)r["extended_cost"]));
                sb.AppendFormat("Page {0} of {1}\r\n", page + 1, pages);
                yield return sb.ToString();
            }
        }
    }
}
