using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>ReclaimFlag (014) against the reclaim-flag stand-in and the app catalog.</summary>
    public class ReclaimFlagTests
    {
        const string Program = "ReclaimFlag/ReclaimFlag.exe";
        readonly string _programData = Env.NewProgramData();
        readonly string _changes = Path.Combine(Env.Root, ".run", "reclaimflags.json");

        /// <summary>
        /// xUnit builds a new instance for each test, so every test sees only these four rows, with
        /// supplier 12 starting at N.
        /// </summary>
        public ReclaimFlagTests()
        {
            Env.ResetDb();
            Env.Psql("CydeRex", @"insert into SupplierProduct (SupplierId, SupplierSku, SMI) values
                (5, '001234', 'Y'), (5, '005678', 'Y'), (9, '000042', 'Y'), (12, '000077', 'N')");
        }

        static string Smi(int supplier, string sku)
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
                return cn.ExecuteScalar<string>("select SMI from SupplierProduct where SupplierId=@supplier and SupplierSku=@sku", new { supplier, sku });
        }

        string State { get { return File.ReadAllText(Path.Combine(_programData, "CydeRex", "ReclaimFlag.json")); } }

        [Fact]
        public void FirstRunResetsAndAppliesAllChangesThenLaterRunOnlyNewOnes()
        {
            // With no saved version the run is expected to reset and then apply the changes. The
            // facility 002 entry leaves supplier 9 untouched, and the saved version becomes the
            // highest seen, 2.
            File.WriteAllText(_changes, @"[
                {""ver"": 1, ""facility"": ""001"", ""da"": 512, ""oc"": ""1234"", ""rf"": ""R""},
                {""ver"": 2, ""facility"": ""001"", ""da"": 1250, ""oc"": ""77"", ""rf"": ""R""},
                {""ver"": 2, ""facility"": ""002"", ""da"": 999, ""oc"": ""42"", ""rf"": ""R""}]");
            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal("R", Smi(5, "001234"));   // reset, then set by version 1
            Assert.Equal("N", Smi(5, "005678"));   // supplier 1-7: reset
            Assert.Equal("Y", Smi(9, "000042"));   // not 1-7, other facility's change
            Assert.Equal("R", Smi(12, "000077"));
            Assert.Equal("{\"DataVer\":2}", State);

            File.WriteAllText(_changes, @"[
                {""ver"": 1, ""facility"": ""001"", ""da"": 512, ""oc"": ""1234"", ""rf"": ""R""},
                {""ver"": 3, ""facility"": ""001"", ""da"": 500, ""oc"": ""5678"", ""rf"": ""X""}]");
            // Marks 001234 with Q, so a reset or a reapplied version 1 would show as N or R
            // instead of Q.
            Env.Psql("CydeRex", "update SupplierProduct set SMI = 'Q' where SupplierSku = '001234'");
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal("X", Smi(5, "005678"));
            Assert.Equal("Q", Smi(5, "001234"));   // version 1 is not fetched again, no reset
            // Only version 3 is above the saved 2, so the state advances to 3.
            Assert.Equal("{\"DataVer\":3}", State);
        }

        /// <summary>
        /// Raw libc calls let the test take the file lock itself.
        /// </summary>
        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int flock(int fd, int operation);
        [DllImport("libc")] static extern int close(int fd);

        [Fact]
        public void SecondInstanceRefuses()
        {
            // While this lock is held, the program is expected to stop with "already running"
            // instead of doing its work.
            int fd = open(Path.Combine(Path.GetTempPath(), "ReclaimFlag.lock"), 0x42, 0x1B6);
            try
            {
                Assert.Equal(0, flock(fd, 6));
                string output;
                // An exit code of -1 comes back as 255, and the sbyte cast turns 255 back into -1.
                Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
                Assert.Contains("already running", output);
            }
            finally { close(fd); }
        }

        [Fact]
        public void CssInstallRefuses()
        {
            // A change is queued so that a refusal is visible: with StoreType CSS the row must
            // stay Y and no state file may be written.
            File.WriteAllText(_changes, @"[{""ver"": 1, ""facility"": ""001"", ""da"": 512, ""oc"": ""1234"", ""rf"": ""R""}]");
            Env.SetSetting("Licensing", "StoreType", "CSS");
            string output;
            Assert.Equal(-1, (int)(sbyte)Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal("Y", Smi(5, "001234"));
            Assert.False(File.Exists(Path.Combine(_programData, "CydeRex", "ReclaimFlag.json")));
        }
    }
}
