namespace CydeRex.Data.AppDb
{
    /// <summary>A row of Product.</summary>
    public class Product
    {
        public string Upc { get; set; }
        public short? DepartmentId { get; set; }
    }
}
