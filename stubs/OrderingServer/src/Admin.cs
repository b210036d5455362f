// stubs/OrderingServer: the Admin web service: the handheld's sign-on check and system options.
using System.Linq;
using System.Web.Services;
using Dapper;
using CydeRex.Biz.Admin;

namespace OrderingServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    public class Admin : WebService
    {
        /// <summary>A plain stand-in for the store's sign-on service: any signed-on user is accepted.</summary>
        [WebMethod]
        public bool VerifyLogonUser(string userId)
        {
            return !string.IsNullOrEmpty(userId);
        }

        /// <summary>The values of the named options (table system_option), in the order asked; null where unset.</summary>
        [WebMethod]
        public GetMultipleSystemOptionResponse GetMultipleSystemOptions(string[] optionNames)
        {
            using (var db = Db.App())
                return new GetMultipleSystemOptionResponse
                {
                    OptionsValues = optionNames.Select(name =>
                        db.ExecuteScalar<string>("select option_value from system_option where option_name = @name", new { name })).ToArray()
                };
        }
    }
}
