using System;
using System.Data;
using System.Data.SqlClient;

namespace CydeRex.Store.Biz
{
    /// <summary>The store's pricing of its products.</summary>
    public class ProductService
    {
        /// <summary>
        /// The price the registers should have for the product at this store: the running batch
        /// whose unit price is lowest, when it is below the normal price (batchid and the batch_*
        /// columns), else the normal price (batchid NULL); no row when the product has neither.
        /// </summary>
        public DataTable FindLowestPriceByUpc(string upc)
        {
            var table = new DataTable("lowest_price");
            table.Columns.Add("batchid", typeof(int));
            table.Columns.Add("batch_price_method", typeof(string));
            table.Columns.Add("batch_price", typeof(decimal));
            table.Columns.Add("batch_multiple", typeof(short));
            table.Columns.Add("batch_deal_price", typeof(decimal));
            table.Columns.Add("batch_multi_price_group", typeof(byte));
            table.Columns.Add("batch_promo_code", typeof(short));
            table.Columns.Add("coupon_upc", typeof(string));
            table.Columns.Add("scan_price", typeof(decimal));
            using (var cn = new SqlConnection(CTS.Data.DataController.DefaultConnection.ConnectString))
            using (var cmd = new SqlCommand("FindLowestPriceByUpc", cn) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.AddWithValue("@upc", upc);
                cmd.Parameters.AddWithValue("@storeId", Settings.Shared.StoreNumber);
                cn.Open();
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        var row = table.NewRow();
                        for (int i = 0; i < table.Columns.Count; i++)
                            row[i] = r.IsDBNull(i) ? DBNull.Value : Convert.ChangeType(r.GetValue(i), table.Columns[i].DataType);
                        table.Rows.Add(row);
                    }
                }
            }
            return table;
        }
    }
}
