// Web reference to the store's Admin service (Admin.asmx): the proxy and its data classes as
// generated from the service's WSDL, synchronous calls only. WebRefHelper sets the Url.
namespace CydeRex.Biz.Admin
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "AdminSoap", Namespace = "http://tempuri.org/")]
    public partial class AdminService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/VerifyLogonUser")]
        public bool VerifyLogonUser(string userId)
        {
            return (bool)this.Invoke("VerifyLogonUser", new object[] { userId })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetMultipleSystemOptions")]
        public GetMultipleSystemOptionResponse GetMultipleSystemOptions(string[] optionNames)
        {
            return (GetMultipleSystemOptionResponse)this.Invoke("GetMultipleSystemOptions", new object[] { optionNames })[0];
        }
    }

    public partial class GetMultipleSystemOptionResponse
    {
        public string[] OptionsValues { get; set; }
    }
}
