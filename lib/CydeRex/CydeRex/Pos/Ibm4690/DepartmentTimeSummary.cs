namespace CydeRex.Pos.Ibm4690
{
    /// <summary>A department's sales in one hour of one day.</summary>
    public class DepartmentTimeSummary
    {
        /// <summary>yyyyMMdd</summary>
        public int DateKey { get; set; }
        /// <summary>The hour's start as HHmm, e.g. 1400.</summary>
        public int TimeKey { get; set; }
        public short Department { get; set; }
        public short StoreNumber { get; set; }
        public decimal SalesDollars { get; set; }
    }
}
