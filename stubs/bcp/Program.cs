// stubs/bcp: a stand-in for SQL Server's bcp.exe, which can't be had here; the programs find it
// on PATH. It does what ExportRosie (006) and DwLoad (009) ask of bcp, through SqlClient:
//   bcp "<query>" queryout <file> -c -t <sep> -S <server> -U <login> -P <password>
//   bcp <catalog>..<table> in <file> -c -t <sep> -S <server> -U <login> -P <password>
// Character format: fields end with -t (default tab), rows with \r\n; NULL is an
// empty field and an empty string a single NUL. Exit code 0, or 1 with SQL Server's message.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Bcp
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: bcp {dbtable | query} {in | queryout} datafile -c [-t field_term] -S server -U login -P password");
                return 1;
            }
            var options = new Dictionary<string, string>();
            // The -c switch is parsed but changes nothing, since this stub always writes and reads
            // character format; real bcp without -c, -n, -w or -f prompts for each field's format.
            for (int i = 3; i < args.Length; i++)
                if (args[i].StartsWith("-"))
                    options[args[i].Substring(1)] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
            string field = Unescape(Option(options, "t", "\t")), row = "\r\n";
            var cb = new SqlConnectionStringBuilder
            {
                DataSource = Option(options, "S", "127.0.0.1"),
                UserID = Option(options, "U", ""),
                Password = Option(options, "P", ""),
                ApplicationName = "bcp",
            };
            var sw = Stopwatch.StartNew();
            try
            {
                Console.WriteLine();
                Console.WriteLine("Starting copy...");
                int rows;
                // Only queryout and in are handled here; real bcp also takes out, which exports a
                // whole table, and format, and this stub answers both with exit code 1.
                switch (args[1].ToLowerInvariant())
                {
                    case "queryout":
                        rows = Out(cb, args[0], args[2], field, row);
                        break;
                    case "in":
                        rows = In(cb, args[0], args[2], field, row);
                        break;
                    default:
                        Console.WriteLine("Unknown direction: " + args[1]);
                        return 1;
                }
                Console.WriteLine();
                Console.WriteLine("{0} rows copied.", rows);
                Console.WriteLine("Clock Time (ms.) Total     : {0}", sw.ElapsedMilliseconds);
                return 0;
            }
            catch (SqlException ex)
            {
                Console.WriteLine("Error = [Microsoft][SQL Server]{0}", ex.Message);
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error = {0}", ex.Message);
                return 1;
            }
        }

        static string Option(Dictionary<string, string> options, string name, string fallback)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : fallback;
        }

        static string Unescape(string s)
        {
            return s.Replace("\\t", "\t").Replace("\\n", "\r\n").Replace("\\r", "\r");
        }

        static string Text(object v)
        {
            if (v == DBNull.Value) return "";
            if (v is string && ((string)v).Length == 0) return "\0";
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? "1" : "0";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static int Out(SqlConnectionStringBuilder cb, string query, string file, string field, string row)
        {
            int rows = 0;
            using (var cn = new SqlConnection(cb.ConnectionString))
            using (var cmd = new SqlCommand(query, cn) { CommandTimeout = 0 })
            using (var w = new StreamWriter(file, false, new UTF8Encoding(false)))
            {
                cn.Open();
                using (var r = cmd.ExecuteReader())
                {
                    var values = new object[r.FieldCount];
                    while (r.Read())
                    {
                        r.GetValues(values);
                        w.Write(string.Join(field, values.Select(Text)));
                        w.Write(row);
                        rows++;
                    }
                }
            }
            return rows;
        }

        static int In(SqlConnectionStringBuilder cb, string target, string file, string field, string row)
        {
            // Only the first part names a catalog, and only when there are three parts; with
            // "db.schema.table" the schema is dropped and the table is looked up in the login's
            // default schema, where real bcp uses the named one.
            var parts = target.Split('.');
            if (parts.Length == 3) cb.InitialCatalog = parts[0].Trim('[', ']');
            string table = parts[parts.Length - 1];
            int rows = 0;
            using (var cn = new SqlConnection(cb.ConnectionString))
            {
                cn.Open();
                int columns;
                using (var cmd = new SqlCommand("select * from " + table + " where 1=0", cn))
                using (var r = cmd.ExecuteReader())
                    columns = r.FieldCount;
                string insert = "insert into " + table + " values (" + string.Join(", ", Enumerable.Range(0, columns).Select(i => "@p" + i)) + ")";
                using (var tx = cn.BeginTransaction())
                {
                    foreach (var line in File.ReadAllText(file, Encoding.UTF8).Split(new[] { row, "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var fields = line.Split(new[] { field }, StringSplitOptions.None);
                        if (fields.Length != columns)
                            throw new InvalidDataException(string.Format("Unexpected EOF encountered in BCP data-file (row {0}: {1} fields for {2} columns)", rows + 1, fields.Length, columns));
                        using (var cmd = new SqlCommand(insert, cn, tx))
                        {
                            for (int i = 0; i < columns; i++)
                                cmd.Parameters.AddWithValue("@p" + i, fields[i] == "" ? (object)DBNull.Value : fields[i] == "\0" ? "" : fields[i]);
                            cmd.ExecuteNonQuery();
                        }
                        rows++;
                    }
                    tx.Commit();
                }
            }
            return rows;
        }
    }
}
