/*
 * Shows one row for each active price batch that the Item service returns for the UPC: the batch
 * number and description, its start and end dates, and the shelf price from
 * ItemSalesForm.FormatPrice. A deal of 2 at 5.00 shows as 2/5.00.
 */
using System;
using System.Windows.Forms;
using CydeRex.Biz.Item;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>The price batches of the item that run at the store today.</summary>
    public class ActiveBatchesForm : InfoListForm
    {
        public ActiveBatchesForm(string upc)
        {
            Text = "Active Batches";
            titleLabel.Text = "Active Batches";
            itemLabel.Text = Utils.FormatUpc(upc);
            AddColumn("Batch", 200);
            AddColumn("Dates", 170);
            AddColumn("Price", 100);
            foreach (ActiveBatch batch in WebRefHelper.ItemService.GetActiveBatches(upc))
                AddRow(string.Format("{0}-{1}", batch.BatchId, batch.Description), string.Format("{0:MM/dd}-{1:MM/dd/yy}", batch.StartDate, batch.EndDate),
                    ItemSalesForm.FormatPrice(batch.DealQty, batch.Price));
            // Puts back the default cursor once every row is in the list.
            Cursor.Current = Cursors.Default;
        }
    }
}
