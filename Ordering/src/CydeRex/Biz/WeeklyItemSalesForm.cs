/*
 * Fills an InfoListForm with one item's week-by-week sales: the constructor sets the header, then
 * calls the item web service synchronously and adds one row per returned week.
 */
using System;
using System.Windows.Forms;
using CydeRex.Biz.Item;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>The item's sales at the store, week by week.</summary>
    public class WeeklyItemSalesForm : InfoListForm
    {
        public WeeklyItemSalesForm(string upc, string description, string sizeUom)
        {
            Text = "Weekly Sales";
            titleLabel.Text = "Weekly Sales";
            // A 13-character UPC such as 0001234567890 shows as 000-12345-67890; other lengths
            // show unchanged.
            itemLabel.Text = string.Format("{0}\r\n{1} {2}", Utils.FormatUpc(upc), description, sizeUom);
            AddColumn("Week Ending", 170);
            AddColumn("Units", 140);
            AddColumn("Sales", 160);
            foreach (WeeklyItemSales week in WebRefHelper.ItemService.GetWeeklyItemSales(upc))
                AddRow(week.WeekEnding.ToString("MM/dd/yy"), week.Units.ToString("n0"), week.Sales.ToString("n2"));
            Cursor.Current = Cursors.Default;
        }
    }
}
