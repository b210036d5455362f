using Dapper;

namespace CydeRex.Data.AppDb
{
    public class ProductTypeTable
    {
        readonly AppDb _db;

        public ProductTypeTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>Whether sales of that product type count as sales (false for an unknown type).</summary>
        public bool IncludeInSales(string productType)
        {
            return _db.Cn.ExecuteScalar<bool?>("select IncludeInSales from ProductType where ProductType=@productType", new { productType }) ?? false;
        }
    }
}
