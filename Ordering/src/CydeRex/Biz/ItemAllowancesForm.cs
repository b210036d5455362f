/*
 * Lists a supplier's allowances on one item. The header names the supplier and shows the UPC, SKU,
 * pack size, description and size. Each row gives the deal, its date range, the amount per unit
 * and that amount times packSize per case.
 */
using System;
using System.Windows.Forms;
using CydeRex.Biz.Item;
using CydeRex.Lib;

namespace CydeRex.Biz
{
    /// <summary>The supplier's allowances (deals) on the item, per unit and per case.</summary>
    public class ItemAllowancesForm : InfoListForm
    {
        public ItemAllowancesForm(string supplierId, string supplierName, string upc, string description, string sizeUom, string orderCd, int packSize)
        {
            Text = "Deals";
            titleLabel.Text = string.Format("Deals: {0}-{1}", supplierId, supplierName);
            itemLabel.Text = string.Format("{0}  Sku {1}  Pk {2}\r\n{3} {4}", Utils.FormatUpc(upc), Utils.FormatSku(orderCd), packSize, description, sizeUom);
            AddColumn("Deal", 170);
            AddColumn("Dates", 150);
            AddColumn("/u", 70);
            AddColumn("/cs", 80);
            // The per-case figure is computed before rounding. AllowanceAmount 0.40 with packSize
            // 24 shows 0.40 and 9.60, and both are rounded to two decimals only for display.
            foreach (ItemAllowance allowance in WebRefHelper.ItemService.GetItemAllowances(supplierId, upc))
                AddRow(allowance.Description, string.Format("{0:MM/dd}-{1:MM/dd/yy}", allowance.StartDate, allowance.EndDate),
                    allowance.AllowanceAmount.ToString("n2"), (allowance.AllowanceAmount * packSize).ToString("n2"));
            Cursor.Current = Cursors.Default;
        }
    }
}
