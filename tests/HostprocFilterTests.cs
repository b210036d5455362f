using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>HostprocFilter (007): the host feed filtered by supplier, the original moved, the import run.</summary>
    public class HostprocFilterTests
    {
        const string Program = "HostprocFilter/HostprocFilter.exe";
        const string Root = "/var/tmp/CydeRex/hostproc";
        readonly string _programData = Env.NewProgramData();

        public HostprocFilterTests()
        {
            Env.ResetDb();
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            foreach (var d in new[] { "inbound", "original", "filtered" }) Directory.CreateDirectory(Path.Combine(Root, d));
        }

        static string Record(int supplierAt, string supplier) { return new string('R', supplierAt) + supplier + new string('R', 10); }
        static string[] Section(string code, params string[] records) { return new[] { "*HEADER  feed", new string(' ', 35) + code.PadRight(14) + " x" }.Concat(records).ToArray(); }

        [Fact]
        public void FeedKeepsTheSuppliersRecordsOfEverySectionAndMovesTheOriginal()
        {
            var lines = Section("ADDRPLCATCLS", "category")
                .Concat(Section("", "as is"))
                .Concat(Section("ADDRPLITEM", Record(31, "05"), Record(31, "09"), "*DATA note"))
                .Concat(Section("ADDRPLFCOST", Record(21, "09")))
                .Concat(Section("LOAD  FPRICE", Record(62, "07"), Record(62, "08")))
                .Concat(new[] { "*TRAILER", "end" }).ToArray();
            using (var zip = ZipFile.Open(Path.Combine(Root, "inbound", "feed.zip"), ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("HOSTFEED.DAT").Open()))
                    foreach (var l in lines) w.WriteLine(l);
                using (var w = new StreamWriter(zip.CreateEntry("HOSTFEED2.DAT").Open()))
                    w.Write(string.Join("\n", Section("ADDRPLITEM", Record(31, "07")).Concat(new[] { "*TRAILER", "end", "" })));
            }
            File.WriteAllText(Path.Combine(Root, "original", "feed.zip"), "yesterday's");

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));

            string[] kept;
            using (var zip = ZipFile.OpenRead(Path.Combine(Root, "filtered", "feed.zip")))
            {
                kept = new StreamReader(zip.GetEntry("HOSTFEED.DAT").Open()).ReadToEnd().TrimEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                Assert.Contains(Record(31, "07"), new StreamReader(zip.GetEntry("HOSTFEED2.DAT").Open()).ReadToEnd());
            }
            Assert.Equal(new[] { "feed.zip" }, Directory.GetFiles(Path.Combine(Root, "filtered")).Select(Path.GetFileName));
            Assert.Equal(Section("ADDRPLCATCLS", "category").Concat(Section("", "as is")).Concat(Section("ADDRPLITEM", Record(31, "05"), "*DATA note"))
                .Concat(Section("LOAD  FPRICE", Record(62, "07"))).Concat(new[] { "*TRAILER", "end" }).ToArray(), kept);
            Assert.True(File.Exists(Path.Combine(Root, "original", "feed.zip.1")));
            Assert.Empty(Directory.GetFiles(Path.Combine(Root, "inbound")));
            Assert.Contains("WELVANIX_Hostproc: host feed feed.zip found", output);
        }

        [Fact]
        public void NoFeedRunsNothingAndBadSettingsRefuse()
        {
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.DoesNotContain("WELVANIX_Hostproc", output);
            Assert.Equal(-1, (int)(sbyte)Env.RunProgramWithSettings(Program, "", _programData, out output, "KeepSuppliers", ","));
            Assert.Contains("No supplier ids configured", output);
            Directory.Delete(Path.Combine(Root, "original"));
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.Contains("OriginalDir", output);
            Env.SetSetting("Licensing", "StoreType", "StoreSystem");
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.Contains("HostprocFilter only works", output);
        }
    }
}
