using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>GetTlogs (004): closed logs from the controllers (FTP stand-in) into the staging folder.</summary>
    public class GetTlogsTests
    {
        const string Program = "GetTlogs/GetTlogs.exe";
        readonly string _programData = Env.NewProgramData();
        readonly string _staging;
        static readonly DateTime Written = new DateTime(2026, 3, 4, 22, 15, 0);

        public GetTlogsTests()
        {
            Env.ResetDb();
            _staging = Path.Combine(_programData, "tlogs");
            Env.SetSetting("Shared", "Dw_TlogPath", _staging);
        }

        static void OnController(int controller, string name, DateTime written)
        {
            string dir = Path.Combine(Env.Root, ".run", "ftp", "controller" + controller, "ADX_IDT1");
            Directory.CreateDirectory(dir);
            foreach (var old in Directory.GetFiles(dir, "*.TLG")) File.Delete(old);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, name);
            File.SetLastWriteTime(file, written);
        }

        string[] Staged() { return Directory.GetFiles(_staging, "*.TLG").Select(Path.GetFileName).OrderBy(n => n).ToArray(); }

        [Fact]
        public void ChainServerFetchesEveryOnlineStoreByFtp()
        {
            Env.SetSetting("Licensing", "StoreType", "ChainServer");
            Env.Psql("CydeRex", @"delete from StoreConfig; insert into StoreConfig values
                (2, 'Store 2', 'CS', '0', null, '127.0.0.1', 'controller2', 'wrong', '/ADX_IDT1', '*.TLG'),
                (3, 'Store 3', 'CS', '0', null, '127.0.0.1', 'controller3', 'controller3', '/ADX_IDT1', '*.TLG'),
                (4, 'Store 4', 'CS', '1', null, '127.0.0.1', 'controller1', 'controller1', '/ADX_IDT1', '*.TLG')");
            OnController(2, "0002062A.TLG", Written);
            OnController(3, "0003062A.TLG", Written);
            OnController(1, "0004062A.TLG", Written);
            Directory.CreateDirectory(Path.Combine(_staging, "archive", "2026", "0003"));
            File.WriteAllText(Path.Combine(_staging, "archive", "2026", "0003", "0003061A.TLG.2026.zip"), "");
            File.Copy(Path.Combine(Env.Root, ".run", "ftp", "controller3", "ADX_IDT1", "0003062A.TLG"), Path.Combine(Env.Root, ".run", "ftp", "controller3", "ADX_IDT1", "0003061A.TLG"));

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal(new[] { "0003062A.TLG" }, Staged());
            Assert.Equal(Written, File.GetLastWriteTime(Path.Combine(_staging, "0003062A.TLG")));
            Assert.Contains("Error getting tlogs from StoreId:2;", output);
            Assert.Contains("4 OFFLINE", output);
        }

        [Fact]
        public void StandAloneFetchesItsOwnControllerByRco()
        {
            Directory.CreateDirectory(_staging);
            OnController(1, "0001062A.TLG", Written);
            File.WriteAllText(Path.Combine(_staging, "0001061A.TLG"), "staged before");
            File.SetLastAccessTime(Path.Combine(_staging, "0001061A.TLG"), DateTime.Today.AddDays(-1));
            File.WriteAllText(Path.Combine(_staging, "0001050A.TLG"), "old");
            File.SetLastAccessTime(Path.Combine(_staging, "0001050A.TLG"), DateTime.Today.AddDays(-9));

            string output;
            Assert.Equal(0, Env.RunProgram(Program, "", _programData, out output));
            Assert.Equal(new[] { "0001061A.TLG", "0001062A.TLG" }, Staged());
            Assert.Equal(Written, File.GetLastWriteTime(Path.Combine(_staging, "0001062A.TLG")));
            Assert.Equal("0001062A.TLG", File.ReadAllText(Path.Combine(_staging, "0001062A.TLG")));
        }
    }
}
