namespace CydeRex.Pos.Ibm4690
{
    /// <summary>A sale of an item (string type 01) or at a department key (03).</summary>
    public class ItemEntryString
    {
        public TransactionHeaderString Parent { get; set; }
        public string ItemCode { get; set; }
        public decimal ExtendedPrice { get; set; }
        public decimal Quantity { get; set; }
        public short PosDepartment { get; set; }
        /// <summary>The product type of the sale: 0 normal, 1 deposit, 3 deposit return, 4 misc, 5 misc return, 7 store coupon.</summary>
        public int Kind { get; set; }
        public bool Void { get; set; }
    }
}
