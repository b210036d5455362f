/*
 * Looks up one Product by UPC with Dapper; Get gives null when none matches.
 */
using System.Linq;
using Dapper;

namespace CydeRex.Data.AppDb
{
    public class ProductTable
    {
        readonly AppDb _db;

        public ProductTable(AppDb db)
        {
            _db = db;
        }

        /// <summary>The product of that UPC, or null.</summary>
        public Product Get(string upc)
        {
            // SingleOrDefault throws if more than one row has the UPC.
            return _db.Cn.Query<Product>("select Upc, DepartmentId from Product where Upc=@upc", new { upc }).SingleOrDefault();
        }
    }
}
