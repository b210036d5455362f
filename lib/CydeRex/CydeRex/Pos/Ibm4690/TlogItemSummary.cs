using System;

namespace CydeRex.Pos.Ibm4690
{
    /// <summary>The sales of one item code in a transaction log.</summary>
    public class TlogItemSummary
    {
        /// <summary>The item code as the register logged it, without leading zeros.</summary>
        public string ItemCode { get; set; }
        /// <summary>The date and time of the item's last sale in the log.</summary>
        public DateTime TransDate { get; set; }
        public decimal SalesQuantity { get; set; }
        public decimal SalesDollars { get; set; }
    }
}
