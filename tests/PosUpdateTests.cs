/*
 * Runs the built PosUpdate program against a seeded POS queue and checks what it writes back:
 * per-item status text, price rows, monitor messages and the controller's item file. The
 * constructor resets the database, overwrites the item file with one line for 3333 and queues
 * seven UPCs, each set up to take a different path; a batch due for auto-apply makes the program
 * add a second queue header. Each test starts the program, polls the database until the wanted
 * state appears, then kills the process before asserting.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>PosUpdate (005): the POS queue priced and sent to the controller stand-in's item file.</summary>
    public class PosUpdateTests
    {
        const string Program = "PosUpdate/PosUpdate.exe";
        /// <summary>
        /// Each test instance gets its own program-data folder.
        /// </summary>
        readonly string _programData = Env.NewProgramData();
        static readonly string ItemFile = Path.Combine(Env.Root, ".run", "ftp", "controller1", "ADX_IDT1", "EAMITEMR.DAT");

        public PosUpdateTests()
        {
            Env.ResetDb();
            Directory.CreateDirectory(Path.GetDirectoryName(ItemFile));
            // This 3333 line must be gone after the run because 3333 is not PosValid.
            File.WriteAllText(ItemFile, "0000000003333:Old:A:1:99:0:0:1:0:0:0:0:0:0:0:0:\r\n");
            // 1111 and 2222 have register rows and prices; 3333 is not PosValid; 4444 has no
            // Register4680 row; 5555 is named 'Model UPC'; 6666 has no price; 9999 has no Product
            // row. Batch 7 is due for auto-apply since yesterday and prices 2222 at 5.00 for 2.
            Env.Psql("CydeRex", @"insert into Product (Upc, BrandItemDescription) values ('0000000001111', 'Beans'), ('0000000002222', 'Rice'),
                    ('0000000003333', 'Old'), ('0000000004444', 'No register'), ('0000000005555', 'Model UPC'), ('0000000006666', 'No price');
                insert into ProductStore (Upc, StoreId, PosValid) values ('0000000001111', 1, 1), ('0000000002222', 1, 1), ('0000000003333', 1, 0),
                    ('0000000004444', 1, 1), ('0000000005555', 1, 1), ('0000000006666', 1, 1);
                insert into Register4680 (Upc, StoreId) values ('0000000001111', 1), ('0000000002222', 1), ('0000000003333', 1), ('0000000006666', 1);
                insert into ProductPrice (Upc, StoreId, PriceType, Price, DealQty) values ('0000000001111', 1, 'N', 1.99, 1), ('0000000002222', 1, 'N', 6.00, 2),
                    ('0000000004444', 1, 'N', 1.00, 1);
                insert into ProductBatchHeader (BatchId, StartDate, EndDate, Description, AutoApplyOnTime) values (7, current_date - 1, current_date + 5, 'Week', current_date - 1);
                insert into ProductBatchDetail (BatchId, Upc, BatchSpecialPrice, BatchDealQty) values (7, '0000000002222', 5.00, 2);
                insert into ProductBatchStore values (7, 1);
                insert into PosQueueHeader (Source, LoginName) values ('test', 'mgr');
                insert into PosQueueItem (HeaderKey, Upc) values (1, '0000000001111'), (1, '0000000002222'), (1, '0000000003333'),
                    (1, '0000000004444'), (1, '0000000009999'), (1, '0000000005555'), (1, '0000000006666');");
        }

        static T App<T>(string sql)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                return cn.QueryFirstOrDefault<T>(sql);
        }

        /// <summary>
        /// Done when no header is left unprocessed and the auto-apply header has joined the seeded
        /// one, making two.
        /// </summary>
        static bool Sent() { return App<int>("select count(*) from PosQueueHeader where ProcessStopTime is null") == 0 && App<int>("select count(*) from PosQueueHeader") == 2; }

        [Fact]
        public void QueuedItemsArePricedAndSentAndDueBatchesAutoApplied()
        {
            var output = new StringBuilder();
            using (var p = Env.StartProgram(Program, _programData, output))
            {
                // The program's output becomes the failure message if the wait runs out.
                Assert.True(Env.WaitFor(Sent, 60), output.ToString());
                p.Kill();
            }
            Func<string, string> status = upc => App<string>("select ProcessStatus from PosQueueItem where HeaderKey = 1 and Upc = '" + upc + "'");
            Assert.StartsWith("PM:A, Price:1.99, DealQty:1, DealPrice:0.00, MPGroup:0, normal price", status("0000000001111"));
            // Batch 7 overrides 2222's normal 6.00 for 2 with 5.00 for 2.
            Assert.StartsWith("PM:A, Price:5.00, DealQty:2, DealPrice:0.00, MPGroup:0, from batchid 7", status("0000000002222"));
            Assert.Equal("0000000003333 is not PosValid.  Removed from front end.", status("0000000003333"));
            Assert.Equal("Register4680 not found for 000-00000-04444", status("0000000004444"));
            Assert.Equal("not in the item file", status("0000000009999"));
            Assert.Equal("000-00000-05555 not sent because description is 'MODEL UPC'", status("0000000005555"));
            Assert.Equal("000-00000-06666 normal price is missing.", status("0000000006666"));
            // Three of the seven queued items end unsuccessful.
            Assert.Equal(3, App<int>("select count(*) from PosQueueItem where HeaderKey = 1 and not Successful = 1"));
            // The applied batch price is written as a 'C' price row.
            Assert.Equal(5.00m, App<decimal>("select Price from ProductPrice where Upc = '0000000002222' and PriceType = 'C'"));
            // Prices are written in cents after the deal quantity (1.99 → 199, 5.00 → 500) with
            // descriptions padded to a fixed width; the 3333 line is removed and no other item is
            // written.
            Assert.Equal(new[] { "0000000001111:Beans             :A:1:199:0:0:1:0:0:0:0:0:0:0:0:", "0000000002222:Rice              :A:2:500:0:0:1:0:0:0:0:0:0:0:0:" },
                File.ReadAllLines(ItemFile));
            // the due batch: queued, stamped and audited
            Assert.Equal("AutoApply", App<string>("select Source from PosQueueHeader where HeaderKey = 2"));
            // The auto-apply header holds batch 7's one item.
            Assert.Equal(1, App<int>("select count(*) from PosQueueItem where HeaderKey = 2 and BatchId = 7 and Successful = 1"));
            Assert.NotNull(App<DateTime?>("select AutoApplyOnSentTime from ProductBatchHeader where BatchId = 7"));
            Assert.Equal("Auto-applied for 'ON'", App<string>("select RowDescr from Audit where AuditType = 'Batch'"));
        }

        [Fact]
        public void WaitsForAnUnreachableControllerAndGoesOnWhenItAnswers()
        {
            // A wrong FTP password keeps the controller from being reached.
            Env.Psql("CydeRex", "update StoreConfig set IbmPosFtpPwd = 'wrong'");
            var output = new StringBuilder();
            using (var p = Env.StartProgram(Program, _programData, output))
            {
                Assert.True(Env.WaitFor(() => App<int>("select count(*) from pos_monitor_message where message_text like '%not reached%' and back_color = 'Red'") > 0, 30), output.ToString());
                // While the controller is not reached, the queued header is not started.
                Assert.Null(App<DateTime?>("select ProcessStartTime from PosQueueHeader where HeaderKey = 1"));
                // Restoring the password lets a later attempt send both headers.
                Env.Psql("CydeRex", "update StoreConfig set IbmPosFtpPwd = 'controller1'");
                Assert.True(Env.WaitFor(Sent, 60), output.ToString());
                p.Kill();
            }
            // Recovery is announced once.
            Assert.Equal(1, App<int>("select count(*) from pos_monitor_message where message_text like 'POS connection restored%'"));
        }

        [Fact]
        public void IdleWithTheNullInterfaceSaysThereIsNothingToSend()
        {
            // Empties the queue and clears auto-apply so nothing is due, and changes the
            // controller address; the program is then started with EnableNullPosInterface set to
            // Y.
            Env.Psql("CydeRex", "delete from PosQueueItem; delete from PosQueueHeader; update ProductBatchHeader set AutoApplyOnTime = null; update StoreConfig set IbmPosIpAddr = '127.0.0.2'");
            var output = new StringBuilder();
            using (var p = Env.StartProgram(Program, _programData, output, "EnableNullPosInterface", "Y"))
            {
                Assert.True(Env.WaitFor(() => App<int>("select count(*) from pos_monitor_message where message_text = 'No POS maintenance to send.'") > 0, 30), output.ToString());
                p.Kill();
            }
        }
    }
}
