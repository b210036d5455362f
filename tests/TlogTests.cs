/*
 * Exercises the Tlog reader directly. Each test writes a log string to a temp file, then loads,
 * parses and processes it with fixed lookup tables, and checks the item, count and store totals.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CydeRex.Pos.Ibm4690;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>The rules of the TLOG reader (CydeRex.Pos.Ibm4690.Tlog) that StoreTlogProc and DwTlogProc rest on.</summary>
    public class TlogTests
    {
        static Tlog Read(string log, List<string> ignore = null)
        {
            // The file name is fixed, so each Read overwrites the previous log.
            string file = Path.Combine(Path.GetTempPath(), "0007123A.TLG");
            File.WriteAllText(file, log);
            var t = new Tlog(file)
            {
                ItemSubdeptHashtable = new Hashtable { { "0000000001111", (short)10 }, { "0000000002222", (short)20 } },
                SubdeptDeptHashtable = new Hashtable { { (short)10, (short)1 }, { (short)20, (short)1 }, { (short)30, (short)2 } },
                GroupingHashtable = new Hashtable { { (short)1, "FOOD" }, { (short)2, "FOOD" } },
                SubdepartmentPluMap = new Dictionary<int, string> { { 30, "0000000030000" } },
                IncludeDepositInSales = false,
            };
            t.Load();
            t.Parse();
            t.Process(ignore);
            return t;
        }

        [Fact]
        public void ItemTotalsNetVoidsAndWeightsAndLeaveOutDeposits()
        {
            // 1111 sells 5.00 for 2.5, then 0001111 with an extra field 1 takes back 2.00 and 1.0.
            // That leaves 3.00 and 1.5 under key 1111, with the leading zeros dropped. 4444 ends
            // in 1 and, with deposits excluded, is left out.
            var t = Read("00:1:1:2612130900:5:0;01:1111:500:2500:10:0;01:0001111:200:1000:10:0:1;01:4444:10:1000:10:1;\r\n");
            var item = (TlogItemSummary)t.Items["1111"];
            Assert.Equal(3.00m, item.SalesDollars);
            Assert.Equal(1.5m, item.SalesQuantity);
            Assert.False(t.Items.ContainsKey("4444"));
            Assert.Equal(2, t.TotalStoreItemCount);
            Assert.Equal(0, (int)t.ItemDepartmentCounts["1111.10"]);
        }

        [Fact]
        public void CancelledIgnoredAndUnfinishedTransactionsAreLeftOut()
        {
            // Only transaction 2:8 should count: 1:1 ends in 1, 2:7 is on the ignore list and 2:9
            // is cut off. That gives 1.00 and one customer.
            var t = Read("00:1:1:2612130900:5:1;01:1111:100:1000:10:0;\r\n" +
                         "00:2:7:2612130905:5:0;01:1111:100:1000:10:0;\r\n" +
                         "00:2:8:2612130910:5:0;01:1111:100:1000:10:0;77:x;11:123:0910;\r\n" +
                         "00:2:9:2612130915:5:0;01:11", new List<string> { "2: 7" });
            Assert.Equal(1.00m, ((TlogItemSummary)t.Items["1111"]).SalesDollars);
            Assert.Equal(1, t.TotalStoreCustomerCount);
            Assert.Single(t.NotOnFiles);
            Assert.Contains(t.WarningMessages, w => w.Contains("string type 77"));
            Assert.Contains(t.WarningMessages, w => w.Contains("incomplete"));
        }
    }
}
