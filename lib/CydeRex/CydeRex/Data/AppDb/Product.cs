namespace CydeRex.Data.AppDb
{
    /// <summary>A row of Product.</summary>
    public class Product
    {
        public string Upc { get; set; }
        public int? BrandId { get; set; }
        public string BrandItemDescription { get; set; }
        public short? DepartmentId { get; set; }
        public string ProductStatus { get; set; }
        public string ProductType { get; set; }
    }
}
