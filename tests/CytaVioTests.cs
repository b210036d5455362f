/*
 * Runs CytaVio.exe against freshly reset databases and checks what it leaves in the upload folder.
 * The constructor runs before every test, because xUnit builds a new instance for each, and it
 * empties the upload folder and deletes the program's working folder under /var/tmp. The main test
 * seeds one day of app and warehouse data, runs the export for that day and opens the single
 * uploaded zip. The other tests check a failed upload and the usage and licensing exits.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>CytaVio (002): the export files, zipped and uploaded to the FTP stand-in.</summary>
    public class CytaVioTests
    {
        const string Program = "CytaVio/CytaVio.exe";
        readonly string _programData = Env.NewProgramData();
        static readonly string Upload = Path.Combine(Env.Root, ".run", "ftp", "cytavio");

        public CytaVioTests()
        {
            Env.ResetDb();
            if (Directory.Exists(Upload)) foreach (var f in Directory.GetFiles(Upload)) File.Delete(f);
            if (Directory.Exists("/var/tmp/CydeRex/cytavio")) Directory.Delete("/var/tmp/CydeRex/cytavio", true);
        }

        [Fact]
        public void OneDayIsExportedZippedAndUploadedWithItsMarker()
        {
            var day = DateTime.Today.AddDays(-3);
            // 'Canned|Jarred' puts the pipe field separator inside a value; the expected
            // subdepartments.txt line shows it written as '~'.
            Env.Psql("CydeRex", @"insert into MajorDepartment values (1, 'Grocery', 'FOOD');
                insert into Department values (10, 'Canned|Jarred', 1, null);
                insert into Brand values (1, 'Acme');
                insert into CategoryClass values (1, null, 'A'), (2, 1, 'B'), (3, 2, 'C'), (4, 3, 'D'), (5, 4, 'E');
                insert into Product (Upc, BrandId, BrandItemDescription, ProductSize, ProductUom, DepartmentId, SectionId) values ('0000000001111', 1, 'Beans', 15.5, 'OZ', 10, 5);
                insert into ProductStore (Upc, StoreId) values ('0000000001111', 1);
                insert into Register4680 (Upc, StoreId) values ('0000000001111', 1);
                insert into ProductPrice (Upc, StoreId, PriceType, Price) values ('0000000001111', 1, 'N', 1.99);");
            // Store 1 has two logs that day; only log 5 has department sales and log 6's counts
            // are zero, so the store totals still come to 3 and 7.
            Env.Psql("CydeRexDw", string.Format(@"insert into tlog_history (tlog_file_key, file_name, calendar_year, tlog_date_key, store_key) values
                    (5, '0001001A.TLG', 2026, {0}, 1), (6, '0001001B.TLG', 2026, {0}, 1);
                insert into daily_department_sales values (5, 1, 1, 12.50, 3, 7);
                insert into daily_total_store_counts values ({0}, 1, 5, 3, 7), ({0}, 1, 6, 0, 0);", day.ToString("yyyyMMdd")));

            string output;
            Assert.Equal(0, Env.RunProgramWithSettings(Program, "-date " + day.ToString("yyyy-MM-dd"), _programData, out output, "FtpProtocol", "FTP"));

            Assert.True(File.Exists(Path.Combine(Upload, "complete.txt")));
            using (var zip = ZipFile.OpenRead(Directory.GetFiles(Upload, "*.zip").Single()))
            {
                Assert.Equal(10, zip.Entries.Count);
                Func<string, string> text = name => new StreamReader(zip.GetEntry(name).Open()).ReadToEnd();
                // The size 15.5 is written with three decimals as 15.500, and section 5's parent
                // chain 5, 4, 3, 2, 1 comes out root first as A|B|C|D|E.
                Assert.Equal("0000000001111|Acme|Beans|15.500|OZ|10|Active|Normal|A|B|C|D|E|", text("items.txt").Trim());
                Assert.Equal("10|Canned~Jarred|1||", text("subdepartments.txt").Trim());
                Assert.Equal(string.Format("1|{0:yyyy-MM-dd}|1|12.50|3|7|", day), text("departmenttotals.txt").Trim());
                Assert.Equal(string.Format("1|{0:yyyy-MM-dd}|3|7|12.50|", day), text("storetotals.txt").Trim());
            }
        }

        [Fact]
        public void FailedUploadSendsNoMarker()
        {
            string output;
            // Casting through sbyte makes an exit status reported as 255 compare equal to -1.
            Assert.Equal(-1, (int)(sbyte)Env.RunProgramWithSettings(Program, "-date 2026-01-01", _programData, out output, "UploadPath", "no/such/folder"));
            Assert.Contains("error uploading", output);
            Assert.DoesNotContain("complete.txt", output);
            // GetFiles throws if the folder is missing, so this also fails unless the run
            // recreated the working folder that the constructor deleted.
            Assert.Empty(Directory.GetFiles("/var/tmp/CydeRex/cytavio", "*.zip"));
        }

        [Fact]
        public void UsageAndStoreInstallRefusal()
        {
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "-?", _programData, out output));
            Assert.Contains("USAGE: CytaVio [-history nnn] [-date yyyy-MM-dd]", output);
            Env.SetSetting("Licensing", "StoreType", "Store");
            // With StoreType set to Store, even the usage request is refused with -1.
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "-?", _programData, out output));
        }
    }
}
