// stubs/SqlServer: one client connection of the SQL Server stand-in. It reads TDS messages
// (PRELOGIN, LOGIN7, SQL batch, RPC, transaction manager, attention), runs the work on its own
// PostgreSQL connection and answers with TDS tokens.
using System.Net.Sockets;
using System.Text;
using Npgsql;

namespace SqlServerStandIn;

public sealed class TdsSession
{
    const byte SqlBatchMsg = 0x01, RpcMsg = 0x03, ReplyMsg = 0x04, AttentionMsg = 0x06, TransMgrMsg = 0x0E,
        Login7Msg = 0x10, PreloginMsg = 0x12;

    readonly TcpClient _client;
    readonly Stream _stream;
    readonly Config _config;
    readonly ushort _spid;
    int _packetSize = 4096;
    NpgsqlConnection _pg;
    NpgsqlTransaction _tx;
    long _txId;
    string _catalog;
    readonly Dictionary<string, ProcInfo> _procs = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<(uint, short), string> _columnTypes = new();

    public TdsSession(TcpClient client, Config config, ushort spid)
    {
        _client = client;
        _stream = client.GetStream();
        _config = config;
        _spid = spid;
    }

    public void Run()
    {
        try
        {
            while (ReadMessage(out byte type, out byte status, out byte[] data))
            {
                // Either reset bit only rolls back an open transaction; the catalog, search path
                // and other session settings stay as they are. SQL Server resets the session
                // state, and when the skip-transaction bit is set it keeps the transaction open.
                if ((status & 0x18) != 0) ResetConnection();
                switch (type)
                {
                    case PreloginMsg: Prelogin(); break;
                    case Login7Msg: if (!Login(data)) return; break;
                    case SqlBatchMsg: SqlBatch(data); break;
                    case RpcMsg: Rpc(data); break;
                    case TransMgrMsg: TransactionManager(data); break;
                    // The attention is only acknowledged. Every earlier request has already run to
                    // its end, so nothing is cancelled, whereas SQL Server stops the batch that is
                    // still running.
                    case AttentionMsg: Send(new TdsWriter().Done(0x20, 0, 0)); break;
                    default: throw new InvalidDataException($"TDS message type {type} is not supported");
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (Exception ex) { Console.WriteLine($"session {_spid}: {ex}"); }
        finally
        {
            try { _tx?.Dispose(); _pg?.Dispose(); } catch { }
            _client.Dispose();
        }
    }

    // ---------------------------------------------------------------------------------------
    // framing

    bool ReadMessage(out byte type, out byte status, out byte[] data)
    {
        var body = new MemoryStream();
        type = 0; status = 0;
        var header = new byte[8];
        bool first = true;
        while (true)
        {
            if (!ReadExactly(header, 8)) { data = null; return false; }
            if (first) { type = header[0]; status = header[1]; first = false; }
            int length = (header[2] << 8) | header[3];
            var payload = new byte[length - 8];
            if (!ReadExactly(payload, payload.Length)) { data = null; return false; }
            body.Write(payload);
            if ((header[1] & 0x01) != 0) break;
        }
        data = body.ToArray();
        return true;
    }

    bool ReadExactly(byte[] buffer, int count)
    {
        int read = 0;
        while (read < count)
        {
            int n = _stream.Read(buffer, read, count - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    void Send(TdsWriter w, byte type = ReplyMsg)
    {
        var data = w.ToArray();
        int max = _packetSize - 8, offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(max, data.Length - offset);
            bool last = offset + n >= data.Length;
            var packet = new byte[n + 8];
            packet[0] = type;
            packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[4] = (byte)(_spid >> 8);
            packet[5] = (byte)_spid;
            packet[6] = packetId++;
            Buffer.BlockCopy(data, offset, packet, 8, n);
            _stream.Write(packet);
            offset += n;
        } while (offset < data.Length);
        _stream.Flush();
    }

    // ---------------------------------------------------------------------------------------
    // login

    void Prelogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off)
        var options = new (byte token, byte[] value)[]
        {
            (0, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }),
            (1, new byte[] { 2 }),
            (2, new byte[] { 0 }),
            (3, Array.Empty<byte>()),
            (4, new byte[] { 0 }),
        };
        var w = new TdsWriter();
        int offset = options.Length * 5 + 1;
        foreach (var (token, value) in options)
        {
            w.Byte(token);
            w.UInt16BE((ushort)offset);
            w.UInt16BE((ushort)value.Length);
            offset += value.Length;
        }
        w.Byte(0xFF);
        foreach (var (_, value) in options) w.Bytes(value);
        Send(w);
    }

    bool Login(byte[] d)
    {
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(d, at), chars = BitConverter.ToUInt16(d, at + 2);
            var bytes = new byte[chars * 2];
            Buffer.BlockCopy(d, offset, bytes, 0, bytes.Length);
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte b = (byte)(bytes[i] ^ 0xA5);
                    bytes[i] = (byte)((b << 4) | (b >> 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }

        int requestedSize = BitConverter.ToInt32(d, 8);
        if (requestedSize >= 512 && requestedSize <= 32767) _packetSize = requestedSize;
        bool extension = (d[27] & 0x10) != 0;
        // Integrated authentication data is not read. The user and password must match an entry of
        // the configuration's Logins, with the password compared as plain text, whereas SQL Server
        // also accepts Windows logins.
        string user = Field(40), password = Field(44, true), app = Field(48), database = Field(68);
        _catalog = string.IsNullOrEmpty(database) ? _config.DefaultCatalog : database;

        if (!_config.Logins.TryGetValue(user, out var expected) || expected != password)
        {
            Send(new TdsWriter().Error(18456, 14, $"Login failed for user '{user}'.").Done(0x02, 0, 0));
            return false;
        }
        try
        {
            _pg = new NpgsqlConnection(_config.Postgres);
            _pg.Open();
            using var check = new NpgsqlCommand("select count(*) from pg_namespace where nspname = $1", _pg);
            check.Parameters.AddWithValue(_catalog.ToLowerInvariant());
            if (Convert.ToInt64(check.ExecuteScalar()) == 0)
            {
                Send(new TdsWriter().Error(4060, 11, $"Cannot open database \"{_catalog}\" requested by the login. The login failed.").Done(0x02, 0, 0));
                return false;
            }
            using var set = new NpgsqlCommand($"select set_config('search_path', $1, false), set_config('application_name', $2, false)", _pg);
            set.Parameters.AddWithValue($"\"{_catalog.ToLowerInvariant()}\", tsql");
            set.Parameters.AddWithValue(app.Length > 63 ? app.Substring(0, 63) : app);
            set.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            Send(new TdsWriter().Error(4060, 11, ex.Message).Done(0x02, 0, 0));
            return false;
        }

        var w = new TdsWriter();
        w.EnvChange(1, TdsWriter.BVarChar(_catalog), TdsWriter.BVarChar("master"));
        w.EnvChange(7, TdsWriter.BVarByte(TdsWriter.Collation), TdsWriter.BVarByte(Array.Empty<byte>()));
        w.EnvChange(2, TdsWriter.BVarChar("us_english"), TdsWriter.BVarChar(""));
        w.LoginAck();
        w.EnvChange(4, TdsWriter.BVarChar(_packetSize.ToString()), TdsWriter.BVarChar("4096"));
        // A client that asks for feature extensions gets an acknowledgement that lists no
        // features, so none is turned on, unlike SQL Server, which acknowledges the ones it
        // supports.
        if (extension) w.Byte(0xAE).Byte(0xFF);
        w.Done(0, 0, 0);
        Send(w);
        return true;
    }

    void ResetConnection()
    {
        if (_tx == null) return;
        try { _tx.Rollback(); } catch { }
        _tx = null;
    }

    // ---------------------------------------------------------------------------------------
    // requests

    static int SkipAllHeaders(byte[] d) => d.Length >= 4 ? BitConverter.ToInt32(d, 0) : 0;

    void SqlBatch(byte[] d)
    {
        int start = SkipAllHeaders(d);
        string text = Encoding.Unicode.GetString(d, start, d.Length - start);
        var w = new TdsWriter();
        Execute(w, text, new List<RpcParam>(), inProc: false);
        Send(w);
    }

    void Rpc(byte[] d)
    {
        var r = new TdsReader(d, SkipAllHeaders(d));
        var w = new TdsWriter();
        while (!r.End)
        {
            string name;
            int nameLength = r.UInt16();
            if (nameLength == 0xFFFF)
                name = r.UInt16() switch { 10 => "sp_executesql", 12 => "sp_prepexec", var id => $"proc#{id}" };
            else
                name = r.Chars(nameLength);
            r.UInt16(); // option flags
            var parameters = new List<RpcParam>();
            while (!r.End && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                parameters.Add(r.Param());
            if (!r.End) r.Byte(); // batch separator

            bool ok;
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string statement = parameters.Count > 0 ? parameters[0].Text : "";
                ok = Execute(w, statement, parameters.Skip(2).ToList(), inProc: true);
            }
            else
                ok = CallProcedure(w, name, parameters);
            // The return status is 0 on success and -6 on failure; it is never the procedure's own
            // RETURN value, as it would be in SQL Server.
            w.ReturnStatus(ok ? 0 : -6);
            w.DoneProc(ok ? (ushort)0 : (ushort)0x02, 0, 0, more: !r.End);
        }
        Send(w);
    }

    void TransactionManager(byte[] d)
    {
        var r = new TdsReader(d, SkipAllHeaders(d));
        // Only begin, commit and rollback are accepted, and their further fields, such as the
        // isolation level and the transaction name, are not read. Any other request, such as a
        // savepoint, is answered with an error, unlike SQL Server.
        int request = r.UInt16();
        var w = new TdsWriter();
        try
        {
            switch (request)
            {
                case 5: // begin
                    _tx = _pg.BeginTransaction();
                    _txId++;
                    w.EnvChange(8, TdsWriter.BVarByte(BitConverter.GetBytes(_txId)), TdsWriter.BVarByte(Array.Empty<byte>()));
                    break;
                case 7: // commit
                case 8: // rollback
                    if (_tx != null)
                    {
                        if (request == 7) _tx.Commit(); else _tx.Rollback();
                        _tx.Dispose();
                        _tx = null;
                    }
                    w.EnvChange((byte)(request == 7 ? 9 : 10), TdsWriter.BVarByte(Array.Empty<byte>()), TdsWriter.BVarByte(BitConverter.GetBytes(_txId)));
                    break;
                default:
                    throw new InvalidDataException($"transaction manager request {request} is not supported");
            }
            w.Done(0, 0, 0);
        }
        catch (Exception ex)
        {
            ErrorFor(w, ex);
            w.Done(0x02, 0, 0);
        }
        Send(w);
    }

    // ---------------------------------------------------------------------------------------
    // execution

    bool Execute(TdsWriter w, string text, List<RpcParam> parameters, bool inProc)
    {
        List<PgStatement> statements;
        try
        {
            statements = new Translator(parameters.Select(p => p.Name).ToList(), ResolveProc).Translate(text);
        }
        catch (Exception ex)
        {
            ErrorFor(w, ex);
            if (!inProc) w.Done(0x02, 0, 0);
            return false;
        }
        for (int i = 0; i < statements.Count; i++)
        {
            bool more = inProc || i < statements.Count - 1;
            if (!Run(w, statements[i], parameters, inProc, more))
            {
                if (!inProc) w.Done(0x02, 0, 0);
                return false;
            }
        }
        if (statements.Count == 0 && !inProc) w.Done(0, 0, 0);
        return true;
    }

    bool CallProcedure(TdsWriter w, string name, List<RpcParam> parameters)
    {
        try
        {
            var proc = ResolveProc(name);
            var args = new List<string>();
            var values = new List<RpcParam>();
            foreach (var p in parameters.Where(p => !p.IsDefault))
            {
                values.Add(p);
                args.Add($"{p.Name.TrimStart('@').ToLowerInvariant()} => ${values.Count}");
            }
            string call = $"{proc.QualifiedName}({string.Join(", ", args)})";
            var statement = new PgStatement
            {
                Sql = proc.ReturnsVoid ? $"select {call}" : $"select * from {call}",
                Params = values.Select(v => parameters.IndexOf(v)).ToList(),
                DiscardResult = proc.ReturnsVoid,
                Command = 0xE0,
            };
            return Run(w, statement, parameters, inProc: true, more: true);
        }
        catch (Exception ex)
        {
            ErrorFor(w, ex);
            return false;
        }
    }

    ProcInfo ResolveProc(string name)
    {
        var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']', '"')).ToList();
        string proc = parts[^1].ToLowerInvariant();
        string schema = parts.Count >= 3 && parts[0] != "" ? parts[0].ToLowerInvariant() : null;
        string key = (schema ?? "") + "." + proc;
        if (_procs.TryGetValue(key, out var info)) return info;

        using var cmd = new NpgsqlCommand(@"select n.nspname, p.prorettype = 'void'::regtype
            from pg_proc p join pg_namespace n on n.oid = p.pronamespace
            where p.proname = $1 and (n.nspname = $2 or ($2 is null and n.nspname = any(current_schemas(false))))
            order by array_position(current_schemas(false), n.nspname::name) limit 1", _pg, _tx);
        cmd.Parameters.AddWithValue(proc);
        cmd.Parameters.AddWithValue((object)schema ?? DBNull.Value).NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text;
        using (var r = cmd.ExecuteReader())
        {
            if (!r.Read()) throw new TdsException(2812, $"Could not find stored procedure '{name}'.");
            info = new ProcInfo { QualifiedName = $"\"{r.GetString(0)}\".\"{proc}\"", ReturnsVoid = r.GetBoolean(1) };
        }
        _procs[key] = info;
        return info;
    }

    bool Run(TdsWriter w, PgStatement st, List<RpcParam> parameters, bool inProc, bool more)
    {
        if (st.Sql == null)
        {
            return true;
        }
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                using var cmd = new NpgsqlCommand(st.Sql, _pg, _tx) { CommandTimeout = 0 };
                foreach (int index in st.Params)
                    cmd.Parameters.Add(parameters[index].ToNpgsql(typed: attempt > 0));
                var results = new List<(ResultSet Set, int Count)>();
                using (var reader = cmd.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0 && !st.DiscardResult)
                            results.Add((ResultSet.Read(reader, name => st.Spellings.TryGetValue(name, out var s) ? s : Spellings.Spell(name)), 0));
                        else
                        {
                            while (reader.Read()) { }
                            results.Add((null, reader.RecordsAffected));
                        }
                    } while (reader.NextResult());
                }
                foreach (var (set, count) in results)
                {
                    if (set != null)
                    {
                        set.Finish(ColumnType).Write(w);
                        w.DoneToken(inProc ? (byte)0xFF : (byte)0xFD, 0x10 | (more ? 1 : 0), 0xC1, set.Rows.Count);
                    }
                    else
                    {
                        ushort status = (ushort)((count >= 0 ? 0x10 : 0) | (more ? 1 : 0));
                        w.DoneToken(inProc ? (byte)0xFF : (byte)0xFD, status, st.Command, Math.Max(count, 0));
                    }
                }
                return true;
            }
            catch (PostgresException ex) when (ex.SqlState == "42P18" && attempt == 0)
            {
                // a parameter whose type PostgreSQL could not infer: send the declared types
            }
            catch (Exception ex)
            {
                ErrorFor(w, ex);
                return false;
            }
        }
    }

    string ColumnType(uint tableOid, short attnum)
    {
        if (_columnTypes.TryGetValue((tableOid, attnum), out var type)) return type;
        using var cmd = new NpgsqlCommand(@"select n.nspname || '.' || t.typname from pg_attribute a
            join pg_type t on t.oid = a.atttypid join pg_namespace n on n.oid = t.typnamespace
            where a.attrelid = $1 and a.attnum = $2", _pg, _tx);
        cmd.Parameters.AddWithValue((long)tableOid).NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Oid;
        cmd.Parameters.AddWithValue(attnum);
        cmd.Parameters[0].Value = tableOid;
        type = cmd.ExecuteScalar() as string ?? "";
        _columnTypes[(tableOid, attnum)] = type;
        return type;
    }

    void ErrorFor(TdsWriter w, Exception ex)
    {
        int number = 50000;
        string message = ex.Message;
        switch (ex)
        {
            case TdsException te: number = te.Number; break;
            case PostgresException pe:
                message = pe.MessageText;
                number = pe.SqlState switch
                {
                    "42P01" or "3F000" => 208,
                    "42703" => 207,
                    "42883" => 2812,
                    "23505" => 2627,
                    "23503" or "23514" => 547,
                    "23502" => 515,
                    "40P01" => 1205,
                    "22012" => 8134,
                    "22003" => 8115,
                    "42P07" => 2714,
                    _ => 50000,
                };
                if (number == 208 && pe.MessageText.StartsWith("relation \""))
                    message = $"Invalid object name '{pe.MessageText.Split('"')[1]}'.";
                break;
        }
        Console.WriteLine($"session {_spid}: error {number}: {message}");
        // Every error goes out with severity 16, and its text is PostgreSQL's own except for the
        // rewritten invalid-object message. In SQL Server, both the severity and the wording
        // depend on the error.
        w.Error(number, 16, message);
    }
}

public sealed class ProcInfo
{
    public string QualifiedName;
    public bool ReturnsVoid;
}

public sealed class TdsException : Exception
{
    public int Number { get; }
    public TdsException(int number, string message) : base(message) => Number = number;
}
