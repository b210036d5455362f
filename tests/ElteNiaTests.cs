using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ElteNia (012): the web application under nginx and fastcgi-mono-server4, and its Dw service.</summary>
    public class ElteNiaTests
    {
        const string Site = "http://127.0.0.1:8012/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tempuri = "http://tempuri.org/", Schema = "http://tempuri.org/DwSchema.xsd";

        public ElteNiaTests()
        {
            Env.ResetDb();
        }

        static XElement Call(string method, XElement argument)
        {
            var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Tempuri + method, argument)));
            using (var web = new WebClient())
            {
                web.Headers["Content-Type"] = "text/xml; charset=utf-8";
                web.Headers["SOAPAction"] = "\"http://tempuri.org/" + method + "\"";
                return XElement.Parse(web.UploadString(Site + "DW.asmx", envelope.ToString())).Descendants().Single(e => e.Name.LocalName == method + "Result");
            }
        }

        static XElement ProductList(params string[] upcs)
        {
            return new XElement(Schema + "createSessionProductListRequest", new XElement(Schema + "StoreNumber", 1), upcs.Select(u => new XElement(Schema + "upc", u)));
        }

        [Fact]
        public void ServerTimeAndASessionProductListOverSoap()
        {
            var time = DateTime.Parse(Call("GetServerTime", null).Value);
            Assert.True(Math.Abs((time - DateTime.Now).TotalMinutes) < 1);

            var result = Call("CreateSessionProductList", ProductList("0000000001111", "0000000002222"));
            Assert.Equal("true", result.Descendants(Schema + "Successful").Single().Value);
            string key = result.Element(Schema + "SessionKey").Value;
            using (var cn = new SqlConnection(Env.Connect("CydeRexDw")))
                Assert.Equal(new[] { "0000000001111", "0000000002222" }, cn.Query<string>("select upc from product_list where session_key = @key order by upc", new { key }).ToArray());
        }

        [Fact]
        public void AFailedListAnswersItsMessage()
        {
            Env.Psql("CydeRexDw", "drop table product_list");
            var result = Call("CreateSessionProductList", ProductList("0000000001111"));
            Assert.Equal("false", result.Descendants(Schema + "Successful").Single().Value);
            Assert.Contains("product_list", result.Descendants(Schema + "ErrorMessage").Single().Value);
        }

        [Fact]
        public void AnUnhandledErrorIsReportedToDiskAndDatabase()
        {
            string reports = "/var/tmp/CydeRex/errorreports";
            if (Directory.Exists(reports)) Directory.Delete(reports, true);
            var ex = Assert.Throws<WebException>(() => new WebClient().DownloadString(Site + "no-such-page.aspx"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ex.Response).StatusCode);
            Assert.Contains("store-number: 1", File.ReadAllText(Directory.GetFiles(reports).Single()));
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                Assert.Equal("The file '/no-such-page.aspx' does not exist.", cn.QuerySingle<string>("select message from exception_report"));
        }
    }
}
