/*
 * Runs DwTlogProc.exe over closed tlog files written into a per-test folder set as Dw_TlogPath. It
 * then checks the warehouse rows, the archive, and the single mail left in the mail folder. The
 * constructor resets both databases, seeds departments, a store_dim row for store 2 and product
 * rows with store prices and costs, and empties the mail folder. Most tests first call
 * DwLoadedToday, because without a product load stamped today the program processes nothing. Log
 * writes each file with the name and timestamps the program reads the sales day from.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>DwTlogProc (010): closed logs into the warehouse, archived, one summary mail.</summary>
    public class DwTlogProcTests
    {
        const string Program = "DwTlogProc/DwTlogProc.exe";
        readonly string _programData = Env.NewProgramData();
        readonly string _tlogs;
        static readonly string Mail = Path.Combine(Env.Root, ".run", "mail", "new");
        /// <summary>
        /// Static, so it is computed once and every test and file name uses the same yesterday.
        /// </summary>
        static readonly DateTime Day = DateTime.Today.AddDays(-1);

        public DwTlogProcTests()
        {
            Env.ResetDb();
            _tlogs = Path.Combine(_programData, "tlogs");
            Directory.CreateDirectory(_tlogs);
            Env.SetSetting("Shared", "Dw_TlogPath", _tlogs);
            Env.SetSetting("Shared", "Dw_IbmTlogStandaloneTransactionUpc", "0000000000999");
            Env.Psql("CydeRex", @"insert into MajorDepartment values (1, 'Grocery', 'FOOD'), (9, 'Other', 'NONFOOD');
                insert into Department values (10, 'Canned', 1, null), (90, 'Misc', 9, null);
                insert into Product (Upc, DepartmentId) values ('0000000000999', 90);");
            Env.Psql("CydeRexDw", @"insert into store_dim (store_key, store_id) values (2, 2);
                insert into department_dim values (1, 'Grocery', 'FOOD'), (9, 'Other', 'NONFOOD');
                insert into subdepartment_dim values (10, 'Canned', 1, null), (90, 'Misc', 9, null);
                insert into product_dim (upc, subdepartment_key) values ('0000000001111', 10), ('0000000000999', 90);
                insert into product_store_dim (product_key, store_key, regular_retail_unit_price, base_unit_cost) select product_key, 1, 2.00, 1.00 from product_dim;");
            if (Directory.Exists(Mail)) foreach (var f in Directory.GetFiles(Mail)) File.Delete(f);
        }

        /// <summary>
        /// Stamps the 'dwload.product' status with the current time, so it reads as a product load
        /// done today.
        /// </summary>
        static void DwLoadedToday() { Env.Psql("CydeRexDw", "select StatusCode_InsertUpdate('dwload.product', localtimestamp::timestamp(3))"); }

        /// <summary>A closed log of store for Day, written at 21:00 (the before-midnight close).</summary>
        string Log(int store, string transactions)
        {
            // The name is the store in four digits, the day of year in three, then A.TLG; store 1
            // on day 45 gives 0001045A.TLG.
            string file = Path.Combine(_tlogs, string.Format("{0:0000}{1:000}A.TLG", store, Day.DayOfYear));
            // {d} becomes the day as yyMMdd inside each transaction header.
            File.WriteAllText(file, transactions.Replace("{d}", Day.ToString("yyMMdd")));
            File.SetLastWriteTime(file, Day.AddHours(21));
            File.SetCreationTime(file, Day.AddHours(21));
            return Path.GetFileName(file);
        }

        static T Dw<T>(string sql)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRexDw")))
                return cn.QueryFirstOrDefault<T>(sql);
        }

        static string TheMail() { return File.ReadAllText(Directory.GetFiles(Mail).Single()); }

        [Fact]
        public void NightlyLoadMakesFactsRollupsArchivesAndOneMail()
        {
            DwLoadedToday();
            Log(1, "00:1:1:{d}0915:7:0;01:1111:199:1000:10:0;01:1111:199:1000:10:0;\r\n00:1:2:{d}1415:7:0;05:1:250;\r\n");
            Log(2, "00:3:1:{d}1000:4:0;01:1111:500:2500:10:0;\r\n");
            // Store 9 has no store_dim row, so this file is expected to fail, stay in the folder
            // and be named in the mail.
            string bad = Log(9, "00:3:1:{d}1000:4:0;01:1111:500:1000:10:0;\r\n");

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            // Store 1's two 199 lines give 3.98, its second transaction adds 2.50, and store 2's
            // line adds 5.00.
            Assert.Equal(3.98m + 2.50m + 5.00m, Dw<decimal>("select sum(sales_dollar_amount) from daily_sales_fact"));
            Assert.Equal(3.98m, Dw<decimal>("select sum(sales_dollar_amount) from daily_sales_fact where store_key = 1 and product_key = 1"));
            Assert.Equal(2, Dw<int>("select count(*) from tlog_history where process_stop_time is not null"));
            Assert.Equal(2, Dw<int>("select customer_count from daily_total_store_counts where store_key = 1"));
            Assert.Equal(3.98m, Dw<decimal>("select sales_dollar_amount from daily_department_sales where store_key = 1 and department_key = 1"));
            // The cost is the seeded base_unit_cost of 1.00 for each of the two units sold.
            Assert.Equal(2.00m, Dw<decimal>("select cost_dollar_amount from daily_sales_fact where store_key = 1 and product_key = 1"));
            Assert.True(File.Exists(Path.Combine(_tlogs, "archive", Day.Year.ToString(), "0001", string.Format("0001{0:000}A.TLG.{1}.zip", Day.DayOfYear, Day.Year))));
            // GetFiles is not recursive, so the archive subfolder does not count, and only the
            // failed file may remain.
            Assert.Equal(new[] { bad }, Directory.GetFiles(_tlogs).Select(Path.GetFileName).ToArray());
            string mail = TheMail();
            Assert.Contains("Subject: 2/3 tlogs processed OK", mail);
            Assert.Contains("store_dim row not found for store 9", mail);
        }

        [Fact]
        public void TheSalesDayIsTheNamesAcrossNewYearAndForAnAfternoonClose()
        {
            DwLoadedToday();
            string newYear = Path.Combine(_tlogs, "0001365A.TLG");
            // The file is named for day 365 with a 2025-12-31 header but written on 2026-01-01 at
            // 21:00; the expected key 20251231 shows the date is not taken from the write time.
            File.WriteAllText(newYear, "00:1:1:2512310915:7:0;01:1111:199:1000:10:0;\r\n");
            File.SetLastWriteTime(newYear, new DateTime(2026, 1, 1, 21, 0, 0));
            string early = Log(2, "00:3:1:{d}1000:4:0;01:1111:500:2500:10:0;\r\n");
            // Written at 18:00 instead of 21:00, yet still expected to land on Day.
            File.SetLastWriteTime(Path.Combine(_tlogs, early), Day.AddHours(18));

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal(20251231, Dw<int>("select tlog_date_key from tlog_history where store_key = 1"));
            Assert.Equal(int.Parse(Day.ToString("yyyyMMdd")), Dw<int>("select tlog_date_key from tlog_history where store_key = 2"));
        }

        [Fact]
        public void WithoutTodaysDwLoadNothingIsProcessed()
        {
            string log = Log(1, "00:1:1:{d}0915:7:0;01:1111:199:1000:10:0;\r\n");
            string output;
            // Without DwLoadedToday the run exits -1, mails a refusal, and leaves the file
            // untouched with no tlog_history row.
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.Contains("Subject: Tlogs not processed", TheMail());
            Assert.True(File.Exists(Path.Combine(_tlogs, log)));
            Assert.Equal(0, Dw<int>("select count(*) from tlog_history"));
        }

        [Fact]
        public void FixReloadsOneFileWithTheForcedDateIntoANewYearTable()
        {
            DwLoadedToday();
            string log = Log(1, "00:1:1:{d}0915:7:0;01:1111:199:1000:10:0;\r\n");
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            string zip = Directory.GetFiles(Path.Combine(_tlogs, "archive"), "*.zip", SearchOption.AllDirectories).Single();
            // Rewrites the same file with two items, so the reload should give 3.98 instead of the
            // first run's 1.99.
            Log(1, "00:1:1:{d}0915:7:0;01:1111:199:1000:10:0;01:1111:199:1000:10:0;\r\n");

            // The fifth of January of the next year, e.g. 20270105 when Day is in 2026.
            int forced = (Day.Year + 1) * 10000 + 105;
            Assert.Equal(0, Env.RunProgram(Program, "-fix " + log + " -date " + forced, _programData, out output));

            Assert.Equal(forced, Dw<int>("select tlog_date_key from tlog_history"));
            // 3.98 rather than 5.97 shows that the first run's 1.99 did not stay.
            Assert.Equal(3.98m, Dw<decimal>("select sum(sales_dollar_amount) from daily_sales_fact"));
            // The daily_sales_fact view must now reference a table for the forced year.
            Assert.Equal(1, Dw<int>(string.Format("select count(*) from pg_views where viewname = 'daily_sales_fact' and definition like '%daily_sales_fact_{0}%'", Day.Year + 1)));
            // The earlier archive must still exist under a name with ^A before .zip.
            Assert.True(File.Exists(zip.Replace(".zip", "^A.zip")));
        }
    }
}
