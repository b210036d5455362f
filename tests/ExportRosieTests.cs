using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ExportRosie (006): per-store files by bcp, uploaded to the S3 stand-in and archived.</summary>
    public class ExportRosieTests
    {
        const string Program = "ExportRosie/ExportRosie.exe";
        const string Root = "/var/tmp/CydeRex/rosie";
        readonly string _programData = Env.NewProgramData();

        public ExportRosieTests()
        {
            Env.ResetDb();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }

        [Fact]
        public void ExportsThreeFilesPerStoreUploadsAndArchivesThem()
        {
            Env.Psql("CydeRex", @"insert into StoreConfig (StoreId, StoreName, SoftwareVersion) values (2, 'Store 2', 'CS'), (9, 'Office', 'HQ');
                insert into Product (Upc, BrandItemDescription) values ('0000000001111', 'Beans'), ('0000000002222', 'Rice');
                insert into ProductStore (Upc, StoreId) values ('0000000001111', 1), ('0000000001111', 2), ('0000000002222', 2);
                insert into ProductPrice (Upc, StoreId, PriceType, Price) values ('0000000001111', 2, 'N', 1.99), ('0000000001111', 2, 'C', 1.49), ('0000000002222', 2, 'N', 3.00)");
            Env.Psql("CydeRexDw", @"insert into store_dim (store_key, store_id) values (2, 2);
                insert into product_dim (product_key, upc) values (1, '0000000001111');
                insert into daily_sales_fact (trans_date_key, product_key, store_key, tlog_file_key, sales_quantity, sales_dollar_amount, cost_dollar_amount, assumed_cost_flag)
                values (to_char(current_date - 1, 'YYYYMMDD')::int, 1, 2, 1, 4, 5.96, 0, 0)");

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output, "AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4568"));

            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "export")));
            var archived = Directory.GetFiles(Path.Combine(Root, "archive"), "*.txt", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(6, archived.Length);
            string price = archived.Single(n => n.EndsWith("_Price_0002.txt"));
            using (var web = new WebClient())
            {
                string uploaded = web.DownloadString("http://127.0.0.1:4568/rosie/incoming/" + price);
                Assert.Equal("0000000001111|A|1|1.49||1.99\r\n0000000002222|A|1|3.00||3.00\r\n", uploaded);
                string mvmt = web.DownloadString("http://127.0.0.1:4568/rosie/incoming/" + archived.Single(n => n.EndsWith("_Mvmt_0002.txt")));
                Assert.StartsWith("0000000001111|", mvmt);
                Assert.EndsWith("|4.00|5.96\r\n", mvmt);
            }
        }

        [Fact]
        public void AFailedBcpStopsTheRunBeforeTheUpload()
        {
            Env.Psql("CydeRex", "drop function Rosie_Price");
            string output;
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output, "AWS_ENDPOINT_URL_S3", "http://127.0.0.1:4568"));
            Assert.Contains("BCP failed", output);
            Assert.False(Directory.Exists(Path.Combine(Root, "archive")));
            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "export"), "*_Price_*"));
        }

        [Fact]
        public void LaneInstallRefuses()
        {
            Env.SetSetting("Licensing", "StoreType", "Lane");
            string output;
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.False(Directory.Exists(Root));
        }
    }
}
