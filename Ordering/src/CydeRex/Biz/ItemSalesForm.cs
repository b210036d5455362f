using System;
using System.Windows.Forms;
using CydeRex.Biz.Item;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>The item's sales at the store during each of its price batches (promotions).</summary>
    public class ItemSalesForm : InfoListForm
    {
        public ItemSalesForm(string upc)
        {
            Text = "Promo. Sales";
            titleLabel.Text = "Promo. Sales";
            itemLabel.Text = Utils.FormatUpc(upc);
            AddColumn("Batch", 150);
            AddColumn("Dates", 130);
            AddColumn("Price", 80);
            AddColumn("Units", 60);
            AddColumn("Sales", 80);
            foreach (ItemSales sales in WebRefHelper.ItemService.GetItemSales(upc))
                AddRow(string.Format("{0}-{1}", sales.BatchId, sales.Description), string.Format("{0:MM/dd}-{1:MM/dd/yy}", sales.StartDate, sales.EndDate),
                    FormatPrice(sales.DealQty, sales.Price), sales.Units.ToString("n0"), sales.Sales.ToString("n2"));
            Cursor.Current = Cursors.Default;
        }

        /// <summary>A price as the shelf shows it: 2.99, or 2/5.00 for a deal quantity.</summary>
        internal static string FormatPrice(int dealQty, decimal price)
        {
            return dealQty > 1 ? string.Format("{0:n0}/{1:n2}", dealQty, price) : price.ToString("n2");
        }
    }
}
