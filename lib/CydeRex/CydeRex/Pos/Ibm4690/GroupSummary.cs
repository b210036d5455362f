namespace CydeRex.Pos.Ibm4690
{
    /// <summary>
    /// The sales of one level of the store's hierarchy: RecordType "S" subdepartment,
    /// "D" department, "G" major grouping, "T" the store; ParentRecordKey is the key of the level
    /// above.
    /// </summary>
    public class GroupSummary
    {
        public string RecordType { get; set; }
        public string RecordKey { get; set; }
        public string RecordDescription { get; set; }
        public string ParentRecordKey { get; set; }
        public int SortKey { get; set; }
        public decimal SalesDollarAmount { get; set; }
        public decimal CustomerCount { get; set; }
        public decimal ItemCount { get; set; }
    }
}
