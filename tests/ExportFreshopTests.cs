using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ExportFreshop (011): per-store price and ad files, archived and put to the SFTP stand-in.</summary>
    public class ExportFreshopTests
    {
        const string Program = "ExportFreshop/ExportFreshop.exe";
        const string Upload = "/home/freshop";
        readonly string _programData = Env.NewProgramData();

        /// <summary>The SFTP stand-in's host key, as ssh-keygen prints it ("SHA256:...").</summary>
        static string HostKey()
        {
            string output;
            Env.Run("ssh-keygen", "-lf /etc/ssh/ssh_host_ed25519_key.pub", out output);
            return output.Split(' ')[1];
        }

        public ExportFreshopTests()
        {
            Env.ResetDb();
            if (Directory.Exists("/var/tmp/CydeRex/freshop")) Directory.Delete("/var/tmp/CydeRex/freshop", true);
            foreach (var f in Directory.GetFiles(Upload, "Freshop_*")) File.Delete(f);
        }

        [Fact]
        public void PriceAndAdFilesOfEachStoreAreUploadedAndArchived()
        {
            Env.Psql("CydeRex", @"insert into StoreConfig (StoreId, StoreName, SoftwareVersion) values (2, 'Store 2', 'CS'), (9, 'Office', 'HQ');
                insert into MajorDepartment values (1, 'Grocery', 'FOOD');
                insert into Department values (10, 'Canned', 1, null);
                insert into Brand values (1, 'Acme/West'), (2, 'Bulk');
                insert into Product (Upc, BrandId, BrandItemDescription, ProductSize, ProductUom, DepartmentId, ProductType) values
                    ('0000000001111', 1, 'Beans|Red', 15.5, 'OZ', 10, '0'), ('0000000002222', 2, 'Rice', 2, 'LB', 10, '0'), ('0000000000005', 2, 'Deposit', 1, 'EA', 10, '1');
                insert into ProductStore (Upc, StoreId, PosValid, TaxA, TaxF) values ('0000000001111', 2, 1, 1, 1), ('0000000002222', 2, 1, 0, 1), ('0000000001111', 1, 1, 0, 1);
                insert into Register4680 (Upc, StoreId, UserData2) values ('0000000001111', 2, 5), ('0000000002222', 2, null), ('0000000001111', 1, null);
                insert into ProductPrice (Upc, StoreId, PriceType, PriceMethod, DealQty, Price) values ('0000000001111', 2, 'N', 'A', 1, 1.99),
                    ('0000000002222', 2, 'N', 'B', 2, 3.00), ('0000000000005', 2, 'N', 'A', 1, 0.05), ('0000000001111', 1, 'N', 'A', 1, 2.09);
                insert into ProductBatchType values (1, 'AD', 'Weekly');
                insert into ProductBatchHeader (BatchId, ProductBatchTypeId, StartDate, EndDate, Description) values (7, 1, current_date - 1, current_date + 5, 'Week|1');
                insert into ProductBatchDetail (BatchId, Upc, BatchPriceMethod, BatchSpecialPrice, BatchMultiPriceGroup) values (7, '0000000001111', 'A', 1.49, 3);
                insert into ProductBatchStore values (7, 2);");
            Env.Psql("CydeRexDw", @"insert into store_dim (store_key, store_id) values (2, 2);
                insert into product_dim (product_key, upc) values (1, '0000000001111'), (2, '0000000002222');
                insert into daily_sales_fact (trans_date_key, product_key, store_key, tlog_file_key, sales_quantity, sales_dollar_amount, cost_dollar_amount, assumed_cost_flag) values
                    (to_char(current_date - 3, 'YYYYMMDD')::int, 1, 2, 1, 6, 11.94, 0, 0), (to_char(current_date - 3, 'YYYYMMDD')::int, 2, 2, 1, 2, 3.00, 0, 0),
                    (to_char(current_date - 3, 'YYYYMMDD')::int, 1, 1, 2, 1, 2.09, 0, 0)");

            string output;
            Assert.Equal(0, Env.RunProgramWithSettings(Program, "", _programData, out output, "SshHostKeyFingerprint", HostKey()));

            string price = Directory.GetFiles(Upload, "Freshop_Price_000002_*.txt").Single();
            Assert.Equal(new[]
            {
                "2|0000000001111|Acme|Beans Red|15.500|OZ|1|0|0|1.99|1|6.00|0.05|10|Canned|1|Grocery|0|0",
                "2|0000000002222|Bulk|Rice|2.000|LB|0|0|0|3.00|2|2.00|0.00|10|Canned|1|Grocery|0|0",
            }, File.ReadAllLines(price).OrderBy(l => l).ToArray());
            string ad = Directory.GetFiles(Upload, "Freshop_Ad_000002_*.txt").Single();
            Assert.Equal(string.Format("2|7|Week~1|{0:yyyy-MM-dd}|{1:yyyy-MM-dd}|0000000001111|1|1.49|3|[AD]Weekly", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(5)),
                File.ReadAllText(ad).TrimEnd());
            Assert.Single(Directory.GetFiles(Upload, "Freshop_Price_000001_*.txt"));
            Assert.Equal(4, Directory.GetFiles("/var/tmp/CydeRex/freshop/archive", "*.txt", SearchOption.AllDirectories).Length);
            Assert.Empty(Directory.GetFiles("/var/tmp/CydeRex/freshop/export"));
        }

        [Fact]
        public void MissingFtpHostOrAnUnknownHostKeyStopsTheRun()
        {
            string output;
            Assert.Equal(-1, (int)(sbyte)Env.RunProgramWithSettings(Program, "", _programData, out output, "FtpHost", ""));
            Assert.Contains("'FtpHost' not set in ExportFreshop.exe.config", output);
            Assert.Equal(-1, (int)(sbyte)Env.RunProgramWithSettings(Program, "", _programData, out output, "SshHostKeyFingerprint", "SHA256:" + new string('A', 43)));
            Assert.Empty(Directory.GetFiles(Upload, "Freshop_*"));
        }

        [Fact]
        public void DwInstallRefuses()
        {
            Env.SetSetting("Licensing", "StoreType", "DW");
            string output;
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.False(Directory.Exists("/var/tmp/CydeRex/freshop"));
        }
    }
}
