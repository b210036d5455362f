// stubs/SqlServer: a stand-in for Microsoft SQL Server, which can't be had here. It listens for
// TDS 7.4 (the protocol of SqlClient) on 127.0.0.1 and hands every batch and RPC to one PostgreSQL
// database through Npgsql. Each SQL Server catalog is a PostgreSQL schema of the same name in lower
// case; the schema "tsql" holds the T-SQL compatibility functions (db/tsql.sql).
//
// PostgreSQL folds unquoted names to lower case; result columns get back the spelling of the
// statement, else that of the DDL in the folder of .sql files given (as SQL Server keeps it).
//
// Usage: SqlServer [config.json [ddl-folder]]   (default: sqlserver.json beside the program)
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SqlServerStandIn;

public sealed class Config
{
    public int Port { get; set; } = 1433;
    public string Postgres { get; set; }
    public string DefaultCatalog { get; set; } = "master";
    public Dictionary<string, string> Logins { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}

public static class Program
{
    public static void Main(string[] args)
    {
        var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sqlserver.json");
        var config = JsonSerializer.Deserialize<Config>(File.ReadAllText(path));
        config.Logins = new Dictionary<string, string>(config.Logins, StringComparer.OrdinalIgnoreCase);
        if (args.Length > 1) Spellings.Load(args[1]);

        var listener = new TcpListener(IPAddress.Loopback, config.Port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{config.Port}");
        int spid = 50;
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            var session = new TdsSession(client, config, (ushort)Interlocked.Increment(ref spid));
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }
}

public static class Spellings
{
    static readonly Dictionary<string, string> _names = new(StringComparer.OrdinalIgnoreCase);

    public static void Load(string folder)
    {
        foreach (var file in Directory.GetFiles(folder, "*.sql"))
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(
                System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(file), "'[^']*'|--[^\n]*", ""), "[A-Za-z_][A-Za-z0-9_]*"))
                if (m.Value.Any(char.IsUpper)) _names.TryAdd(m.Value, m.Value);
    }

    public static string Spell(string name) => _names.TryGetValue(name, out var s) ? s : name;
}
