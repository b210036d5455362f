/*
 * Runs DwLoad.exe, which moves the app's product data into the warehouse through bcp, and reads
 * the warehouse back with Dapper. Before each test the databases are reset, and dw_param's
 * load_path is pointed at a folder inside the test's own program data. Two products with prices, a
 * brand and a supplier are also seeded. One test checks a full load; the others check that a
 * failing bcp and a chain-store install stop the work.
 */
using System.Data.SqlClient;
using System.IO;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>DwLoad (009): the app's product data into the warehouse through bcp.</summary>
    public class DwLoadTests
    {
        const string Program = "DwLoad/DwLoad.exe";
        readonly string _programData = Env.NewProgramData();
        readonly string _loadPath;

        public DwLoadTests()
        {
            Env.ResetDb();
            // The folder name holds a space, so the load has to cope with a path containing one.
            _loadPath = Path.Combine(_programData, "dw load");
            Env.Psql("CydeRexDw", "update dw_param set param_value = '" + _loadPath + "' where param_name = 'load_path'");
            Env.Psql("CydeRex", @"insert into MajorDepartment values (1, 'Grocery', 'DRY'), (2, 'Produce', 'FRESH');
                insert into Department values (10, 'Canned', 1, null), (20, 'Fruit', 2, '0000000020000');
                insert into Brand values (1, 'Acme');
                insert into Product (Upc, BrandId, BrandItemDescription, DepartmentId) values ('0000000001111', 1, 'Beans', 10), ('0000000002222', 1, '', 20);
                insert into ProductStore (Upc, StoreId) values ('0000000001111', 1), ('0000000002222', 1);
                insert into ProductPrice (Upc, StoreId, PriceType, Price, DealQty) values ('0000000001111', 1, 'N', 2.00, 2), ('0000000001111', 1, 'C', 0.80, 1), ('0000000002222', 1, 'N', 1.50, 1);
                insert into Supplier (SupplierId, SupplierName) values (5, 'Harborline');
                insert into SupplierProduct (SupplierId, SupplierSku, Upc, PackSize, CaseCost) values (5, '001234', '0000000001111', 12, 6.00);");
        }

        /// <summary>
        /// QueryFirstOrDefault gives default(T) when no row comes back, so a missing row reads as 0
        /// or null rather than throwing.
        /// </summary>
        static T Dw<T>(string sql)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRexDw")))
                return cn.QueryFirstOrDefault<T>(sql);
        }

        [Fact]
        public void LoadFillsRawTablesAndDimensionsArchivesAndStampsTheStatus()
        {
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            Assert.Equal(2, Dw<int>("select count(*) from raw_Product"));
            // Product 2222 was seeded with an empty description; it must arrive as an empty
            // string, not NULL, which in bcp character format means it travelled as a single NUL.
            Assert.Equal("", Dw<string>("select BrandItemDescription from raw_Product where Upc = '0000000002222'"));
            Assert.Equal(1, Dw<int>("select department_key from subdepartment_dim where subdepartment_key = 10"));
            Assert.Equal("0000000020000", Dw<string>("select department_key_upc_code from subdepartment_dim where subdepartment_key = 20"));
            var store = Dw<dynamic>(@"select regular_retail_unit_price, promoted_retail_unit_price, base_unit_cost, pricing_bucket_key
                from product_store_dim ps join product_dim p on p.product_key = ps.product_key where p.upc = '0000000001111'");
            // The expected values trace to the seed: normal price 2.00 for a deal quantity of 2
            // gives 1.00, the 'C' price 0.80 for 1 gives 0.80, and case cost 6.00 over a pack of
            // 12 gives 0.5.
            Assert.Equal(1.00m, (decimal)store.regular_retail_unit_price);
            Assert.Equal(0.80m, (decimal)store.promoted_retail_unit_price);
            Assert.Equal(0.5m, (decimal)store.base_unit_cost);
            Assert.Equal((short)2, (short)store.pricing_bucket_key);
            Assert.NotNull(Dw<System.DateTime?>("exec StatusCodeCheckDate 'dwload.product'"));
            Assert.Single(Directory.GetFiles(Path.Combine(_loadPath, "archive"), "dwload-*.zip"));
        }

        [Fact]
        public void FailingBcpStopsTheLoadBeforeTheProcedures()
        {
            // Dropping this source table makes the program's bcp of it fail; empty status_code and
            // product_dim then show the procedures never ran.
            Env.Psql("CydeRex", "drop table AllowanceBatchDetail");
            string output;
            Env.RunProgram(Program, "", _programData, out output);
            Assert.Contains("BCP failed", output);
            Assert.Contains("AllowanceBatchDetail", output);
            Assert.Equal(0, Dw<int>("select count(*) from status_code"));
            Assert.Equal(0, Dw<int>("select count(*) from product_dim"));
        }

        [Fact]
        public void ChainStoreInstallRefuses()
        {
            Env.SetSetting("Licensing", "StoreType", "ChainStore");
            string output;
            Env.RunProgram(Program, "", _programData, out output);
            Assert.Contains("Not allowed", output);
            // The refusal has to come before the load folder is made.
            Assert.False(Directory.Exists(_loadPath));
        }
    }
}
