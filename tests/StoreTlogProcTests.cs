/*
 * Runs StoreTlogProc on transaction logs and checks the rows it writes to realtime_sales_summary.
 * The constructor seeds matching department hierarchies in both the app and data-warehouse
 * databases, and names the UPC used for standalone transactions. One test builds the controller
 * folder the program reads, with a control file naming the active log. Another passes a local log
 * with -f, and the last checks the usage text.
 */
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>StoreTlogProc (003): today's sales summary from the controller's live transaction log.</summary>
    public class StoreTlogProcTests
    {
        const string Program = "StoreTlogProc/StoreTlogProc.exe";
        readonly string _programData = Env.NewProgramData();
        static readonly string Controller = Path.Combine(Env.Root, ".run", "ftp", "controller1");

        public StoreTlogProcTests()
        {
            Env.ResetDb();
            Env.Psql("CydeRex", @"insert into MajorDepartment values (1, 'Grocery', 'FOOD'), (2, 'Produce', 'FOOD'), (9, 'Other', 'NONFOOD');
                insert into Department values (10, 'Canned', 1, null), (20, 'Fruit', 2, null), (90, 'Misc', 9, null);
                insert into Product (Upc, DepartmentId) values ('0000000001111', 10), ('0000000002222', 20), ('0000000000999', 90);
");
            Env.SetSetting("Shared", "Dw_IbmTlogStandaloneTransactionUpc", "0000000000999");
            Env.Psql("CydeRexDw", @"insert into department_dim values (1, 'Grocery', 'FOOD'), (2, 'Produce', 'FOOD'), (9, 'Other', 'NONFOOD');
                insert into subdepartment_dim values (10, 'Canned', 1, null), (20, 'Fruit', 2, null), (90, 'Misc', 9, null);");
        }

        /// <summary>The controller's control file naming the active log (EAMCSCF1: record 1, slot 2).</summary>
        static void WriteControlFile(string activeLog)
        {
            var b = new byte[1536];
            b[42] = 1;
            int slot = 512 + 4 + 36;
            b[slot] = 0x99;
            b[slot + 1] = 0x98;
            System.Text.Encoding.ASCII.GetBytes(activeLog).CopyTo(b, slot + 2);
            // The log files sit in ADX_IDT1 under the controller folder, so that folder is created
            // here.
            Directory.CreateDirectory(Path.Combine(Controller, "ADX_IDT1"));
            File.WriteAllBytes(Path.Combine(Controller, "EAMCSCF1"), b);
        }

        static dynamic[] Rows()
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                return cn.Query("select record_type, record_key, parent_record_key, sales_dollar_amount, customer_count, item_count from realtime_sales_summary order by record_type, record_key").ToArray();
        }

        [Fact]
        public void ActiveLogFromTheControllerBecomesTheSummary()
        {
            WriteControlFile("EAMTRANB");
            // EAMTRANA exists but is not the active log, so its 999.00 sale must not reach the
            // totals.
            File.WriteAllText(Path.Combine(Controller, "ADX_IDT1", "EAMTRANA.DAT"), "00:9:1:2612130800:1:0;01:2222:99900:1000:20:0;\r\n");
            // Expected store total: 5.49 (transaction 101) + 1.99 (102) + 2.50 (202) = 9.98 over
            // three customers. Transaction 201 ends in 1 and is left out, like the cancelled
            // transactions in the Tlog tests.
            File.WriteAllText(Path.Combine(Controller, "ADX_IDT1", "EAMTRANB.DAT"),
                "00:1:101:2612130915:7:0;01:1111:199:1000:10:0;01:2222:350:2000:20:0;05:1:549;\r\n" +
                "00:1:102:2612131002:7:0;01:1111:199:1000:10:0;\r\n" +
                "00:2:201:2612131130:8:1;01:1111:199:1000:10:0;\r\n" +
                "00:2:202:2612131415:8:0;05:1:250;\r\n");

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            var rows = Rows();
            var store = rows.Single(r => r.record_type == "T");
            Assert.Equal(9.98m, (decimal)store.sales_dollar_amount);
            Assert.Equal(3m, (decimal)store.customer_count);
            // Canned (10) gets 1111 twice, 2 x 1.99 = 3.98, and its parent is major department 1.
            var canned = rows.Single(r => r.record_type == "S" && r.record_key == "10");
            Assert.Equal(3.98m, (decimal)canned.sales_dollar_amount);
            Assert.Equal("1", canned.parent_record_key);
            // FOOD groups departments 1 and 2: 3.98 + 3.50 = 7.48.
            Assert.Equal(7.48m, (decimal)rows.Single(r => r.record_type == "G" && r.record_key == "FOOD").sales_dollar_amount);
            Assert.Equal(2m, (decimal)rows.Single(r => r.record_type == "I" && r.record_key == "0000000001111").item_count);
            // Transaction 202 has no item lines, so its 2.50 is booked to the UPC set as
            // Dw_IbmTlogStandaloneTransactionUpc.
            Assert.Equal(2.50m, (decimal)rows.Single(r => r.record_type == "I" && r.record_key == "0000000000999").sales_dollar_amount);
        }

        [Fact]
        public void LocalLogWithoutSalesWritesTheSingleZeroRow()
        {
            // A local log goes in through -f instead of through the controller folder.
            string file = Path.Combine(_programData, "EAMTRANA.DAT");
            // Its only transaction ends in 1, so nothing counts as a sale and the summary is
            // expected to hold just one zero G row.
            File.WriteAllText(file, "00:1:101:2612130915:7:1;01:1111:199:1000:10:0;\r\n");
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "-f " + file, _programData, out output));
            var row = Rows().Single();
            Assert.Equal("G", row.record_type);
            Assert.Equal("Food", row.record_key);
            Assert.Equal(0m, (decimal)row.sales_dollar_amount);
            // The file given with -f is expected to stay in place after the run.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void QuestionMarkPrintsTheUsage()
        {
            string output;
            // -? prints the usage and still exits 0.
            Assert.Equal(0, Env.RunProgram(Program, "-?", _programData, out output));
            Assert.Contains("USAGE: StoreTlogProc [-f filetoprocess]", output);
        }
    }
}
