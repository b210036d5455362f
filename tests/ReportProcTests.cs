using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ReportProc (008): queued receiving reports printed (printer stand-in), woken by a datagram.</summary>
    public class ReportProcTests
    {
        const string Program = "ReportProc/ReportProc.exe";
        const string Printers = "/var/tmp/CydeRex/printers";
        readonly string _programData = Env.NewProgramData();

        public ReportProcTests()
        {
            Env.ResetDb();
            // Printer folders left from an earlier run would make the file counts below wrong.
            if (Directory.Exists(Printers)) Directory.Delete(Printers, true);
            Env.SetSetting("Store", "ReportProc_PollingInterval", "10000");
            Env.SetSetting("Store", "ReportProc_MaxRunMinutes", "0.3");
            Env.Psql("CydeRex", @"insert into Supplier (SupplierId, SupplierName) values (5, 'Harborline');
                insert into Product (Upc, BrandItemDescription) values ('0000000001111', 'Beans'), ('0000000002222', 'Rice');
                insert into ReceiveHeader (StoreId, SupplierId, InvoiceNumber, ReceiveDate) values (1, 5, 'INV-77', '2026-12-12'), (1, 5, 'INV-78', '2026-12-13');
                insert into ReceiveDetail values (1, 1, '0000000001111', 12, 0.8000), (1, 2, '0000000002222', 6, 1.2500), (2, 1, '0000000002222', 1, 1.2500);
                insert into report_queue (report_type, printer_name, number_of_copies, args) values ('ReceivingReport', 'office', 2, '1'), ('ReceivingReport', 'dock', 1, '99'),
                    ('ReceivingReport', 'dock', 1, 'INV-77');");
        }

        static T App<T>(string sql)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                return cn.QueryFirstOrDefault<T>(sql);
        }

        [Fact]
        public void QueuedJobsArePrintedAtStartAndOnADatagramUntilTheRunTimeIsUp()
        {
            var output = new StringBuilder();
            using (var p = Env.StartProgram(Program, _programData, output))
            {
                // Of the three queued jobs, only the one whose args name receive 1 yields pages.
                // Args 99 and INV-77 print nothing to dock, yet all three jobs get an end time.
                Assert.True(Env.WaitFor(() => App<int>("select count(*) from report_queue where end_print_time is not null") == 3, 30), output.ToString());
                var office = Directory.GetFiles(Path.Combine(Printers, "office"));
                // Two copies were queued, so two files are expected.
                Assert.Equal(2, office.Length);
                string page = File.ReadAllText(office[0]);
                Assert.Contains("Supplier: 5 Harborline   Invoice: INV-77", page);
                // Worked totals: Beans 12 x 0.8000 = 9.60 and Rice 6 x 1.2500 = 7.50, giving 18
                // units and 17.10.
                Assert.Contains("0000000002222 Rice                                6.00     1.2500        7.50", page);
                Assert.Contains("Lines: 2   Quantity: 18.00   Total: 17.10", page);
                Assert.False(Directory.Exists(Path.Combine(Printers, "dock")));
                Assert.NotNull(App<DateTime?>("select start_print_time from report_queue where row_id = 2"));

                Env.Psql("CydeRex", "insert into report_queue (report_type, printer_name, number_of_copies, args) values ('ReceivingReport', 'dock', 1, '2')");
                // The datagram, not the polling interval, is expected to pick up the new job
                // within this wait.
                using (var udp = new UdpClient()) udp.Send(new byte[] { 0x21 }, 1, "127.0.0.1", 8008);
                Assert.True(Env.WaitFor(() => Directory.Exists(Path.Combine(Printers, "dock")) && Directory.GetFiles(Path.Combine(Printers, "dock")).Length == 1, 8), output.ToString());
                Assert.Contains("Invoice: INV-78", File.ReadAllText(Directory.GetFiles(Path.Combine(Printers, "dock")).Single()));

                // With a 0.3-minute limit (18 s), the program should end on its own well before
                // this 40-second wait.
                Assert.True(p.WaitForExit(40000), output.ToString());
                Assert.Equal(0, p.ExitCode);
            }
        }
    }
}
