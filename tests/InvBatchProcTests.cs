using System;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>InvBatchProc (001): closed inventory batches from the store databases into the warehouse.</summary>
    public class InvBatchProcTests
    {
        const string Program = "InvBatchProc/InvBatchProc.exe";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test runs the program against a
        /// program-data folder of its own.
        /// </summary>
        readonly string _programData = Env.NewProgramData();

        public InvBatchProcTests()
        {
            Env.ResetDb("Store0004");
            // product_store_dim takes its values in column order. The asserts read them as regular
            // price, promoted price, regular cost and promoted cost, for product 10 at store 1 and
            // at store 4. Product 11 gets no row, so its items keep the store's price.
            Env.Psql("CydeRexDw", @"insert into store_dim (store_key, store_id) values (4, 4);
                insert into product_dim (product_key, upc) values (10, '0000000001111'), (11, '0000000002222');
                insert into product_store_dim values (10, 1, 2.49, 1.99, 1.1000, 0.9000), (10, 4, 2.59, 2.09, 1.2000, 1.0000);");
        }

        /// <summary>
        /// Every batch carries two items: UPC 0000000001111, 3 units at 9.99, and 0000000002222, 1
        /// unit at 5.55. A closed batch gets a ClosedDatetime; an open one leaves it null.
        /// </summary>
        static void AddBatch(string catalog, int batchId, int storeId, bool closed)
        {
            Env.Psql(catalog, string.Format(@"insert into Batch (BatchId, StoreId, BatchType, CreateDatetime, ClosedDatetime) values ({0}, {1}, 'WASTE', '2026-12-01 08:00', {2});
                insert into BatchItem (BatchId, StoreId, RowId, Upc, Qty, RegularUnitPrice) values
                ({0}, {1}, gen_random_uuid(), '0000000001111', 3, 9.99), ({0}, {1}, gen_random_uuid(), '0000000002222', 1, 5.55);",
                batchId, storeId, closed ? "'2026-12-01 09:00'" : "null"));
        }

        /// <summary>
        /// Returns the first row of a warehouse query, or the type's default (0 or null) when there
        /// is none.
        /// </summary>
        static T Dw<T>(string sql)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRexDw")))
                return cn.Query<T>(sql).FirstOrDefault();
        }

        [Fact]
        public void StandAloneCopiesClosedBatchesWithWarehousePricesAndMarksThemPolled()
        {
            AddBatch("CydeRex", 100, 1, closed: true);
            AddBatch("CydeRex", 101, 1, closed: false);
            // copied before: the warehouse copy is replaced, not doubled
            Env.Psql("CydeRexDw", @"insert into Batch (BatchId, StoreId, CreateDatetime) values (100, 1, '2026-11-01');
                insert into BatchItem (BatchId, StoreId, RowId, Upc, Qty) values (100, 1, gen_random_uuid(), '0000000009999', 7)");

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            // Two items, not three: the 0000000009999 item of the earlier copy is gone.
            Assert.Equal(2, Dw<int>("select count(*) from BatchItem where BatchId = 100"));
            Assert.Equal(0, Dw<int>("select count(*) from Batch where BatchId = 101"));
            // The store's 9.99 is replaced by the warehouse's 2.49 for store 1, and the quantity
            // of 3 is kept.
            var priced = Dw<dynamic>("select RegularUnitPrice, RegularUnitCost, PromotedUnitPrice, PromotedUnitCost, Qty from BatchItem where Upc = '0000000001111'");
            Assert.Equal(2.49m, (decimal)priced.RegularUnitPrice);
            Assert.Equal(1.1m, (decimal)priced.RegularUnitCost);
            Assert.Equal(1.99m, (decimal)priced.PromotedUnitPrice);
            Assert.Equal(0.9m, (decimal)priced.PromotedUnitCost);
            Assert.Equal(3m, (decimal)priced.Qty);
            // a product the warehouse has no price for keeps the store's
            Assert.Equal(5.55m, Dw<decimal>("select RegularUnitPrice from BatchItem where Upc = '0000000002222'"));

            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
            {
                DateTime? polled = cn.ExecuteScalar<DateTime?>("select PolledDatetime from Batch where BatchId = 100");
                Assert.True(polled.HasValue);
                // The store and the warehouse must carry the same PolledDatetime value.
                Assert.Equal(polled, Dw<DateTime?>("select PolledDatetime from Batch where BatchId = 100"));
                Assert.Null(cn.ExecuteScalar<DateTime?>("select PolledDatetime from Batch where BatchId = 101"));
            }
        }

        [Fact]
        public void ChainCopiesEveryOnlineStoreAndGoesOnPastOneThatFails()
        {
            Env.SetSetting("Licensing", "StoreType", "ChainServer");
            // Store 2 is online but has no database. Store 3 has ItemStatus '1' and is logged as
            // offline. Store 4 is copied, and row 9 ('HQ') is not taken as a store.
            Env.Psql("CydeRex", @"delete from StoreConfig;
                insert into StoreConfig (StoreId, SoftwareVersion, ItemStatus, ConnectString) values
                (2, 'CS', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=Store0002;User ID=cyderex;Password=cyderex'),
                (3, 'CS', '1', 'Data Source=127.0.0.1,1433;Initial Catalog=Store0003;User ID=cyderex;Password=cyderex'),
                (4, 'CS', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=Store0004;User ID=cyderex;Password=cyderex'),
                (9, 'HQ', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=CydeRex;User ID=cyderex;Password=cyderex')");
            AddBatch("Store0004", 200, 4, closed: true);
            AddBatch("CydeRex", 300, 9, closed: true);

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            Assert.Contains("Store 3 is configured for OFFLINE", output);
            Assert.Contains("Store0002", output);   // store 2 has no database: logged, the run goes on
            Assert.Equal(2, Dw<int>("select count(*) from BatchItem where BatchId = 200 and StoreId = 4"));
            // 2.59 is store 4's warehouse price, not store 1's 2.49.
            Assert.Equal(2.59m, Dw<decimal>("select RegularUnitPrice from BatchItem where BatchId = 200 and Upc = '0000000001111'"));
            Assert.Equal(0, Dw<int>("select count(*) from Batch where BatchId = 300"));   // the HQ row is no store
            // The block raises an error when batch 200 was not marked polled in its store
            // database.
            Env.Psql("Store0004", "do $$ begin if (select PolledDatetime from Batch where BatchId = 200) is null then raise 'not polled'; end if; end $$");
        }

        [Fact]
        public void ChainStoreWithoutConnectStringStopsTheRunBeforeAnyStore()
        {
            Env.SetSetting("Licensing", "StoreType", "ChainServer");
            Env.Psql("CydeRex", @"delete from StoreConfig;
                insert into StoreConfig (StoreId, SoftwareVersion, ItemStatus, ConnectString) values
                (4, 'CS', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=Store0004;User ID=cyderex;Password=cyderex'),
                (5, 'CS', '0', null)");
            AddBatch("Store0004", 200, 4, closed: true);

            string output;
            // An exit code of -1 can come back as 255; the sbyte cast turns both 255 and -1 into
            // -1.
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.Contains("Missing connect string", output);
            // Store 4 comes before the store with no connect string and is still not copied, so
            // the check runs before any store.
            Assert.Equal(0, Dw<int>("select count(*) from Batch"));
        }
    }
}
