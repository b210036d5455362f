// Web reference to the store's List service (List.asmx): the proxy and its data classes as
// generated from the service's WSDL, synchronous calls only. WebRefHelper sets the Url.
namespace CydeRex.Biz.List
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ListSoap", Namespace = "http://tempuri.org/")]
    public partial class ListService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetListOfDepartments")]
        public Department[] GetListOfDepartments()
        {
            return (Department[])this.Invoke("GetListOfDepartments", new object[0])[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetOrderableSuppliers")]
        public GetSupplierListResponse GetOrderableSuppliers()
        {
            return (GetSupplierListResponse)this.Invoke("GetOrderableSuppliers", new object[0])[0];
        }
    }

    public partial class Department
    {
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
    }

    public partial class GetSupplierListResponse
    {
        public MinimalSupplier[] Suppliers { get; set; }
    }

    public partial class MinimalSupplier
    {
        public string SupplierId { get; set; }
        public string SupplierName { get; set; }
    }
}
