// stubs/OrderingServer: the List web service, the store's lists the handheld picks from.
using System.Linq;
using System.Web.Services;
using Dapper;
using CydeRex.Biz.List;

namespace OrderingServer
{
    /// <summary>
    /// Reads pick lists from the App database: every department by id, and active, order-authorized
    /// suppliers by name.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    public class List : WebService
    {
        [WebMethod]
        public Department[] GetListOfDepartments()
        {
            using (var db = Db.App())
                return db.Query<Department>("select DepartmentId, DepartmentName from Department order by DepartmentId").ToArray();
        }

        /// <summary>The active suppliers authorized for ordering, by name.</summary>
        [WebMethod]
        public GetSupplierListResponse GetOrderableSuppliers()
        {
            using (var db = Db.App())
                return new GetSupplierListResponse
                {
                    Suppliers = db.Query<MinimalSupplier>(@"select cast(SupplierId as varchar(10)) as SupplierId, SupplierName from Supplier
                        where IsActive = 1 and IsAuthorizedForOrdering = 1 order by SupplierName").ToArray()
                };
        }
    }
}
