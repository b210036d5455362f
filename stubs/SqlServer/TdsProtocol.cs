// stubs/SqlServer: TDS token writing, RPC parameter reading and result sets of the SQL Server
// stand-in.
using System.Data;
using System.Globalization;
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

public sealed class TdsWriter
{
    // SQL_Latin1_General_CP1_CI_AS
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    readonly MemoryStream _m = new();

    public byte[] ToArray() => _m.ToArray();
    public TdsWriter Byte(byte b) { _m.WriteByte(b); return this; }
    public TdsWriter Bytes(byte[] b) { _m.Write(b); return this; }
    public TdsWriter UInt16(ushort v) => Bytes(BitConverter.GetBytes(v));
    public TdsWriter UInt16BE(ushort v) => Byte((byte)(v >> 8)).Byte((byte)v);
    public TdsWriter Int32(int v) => Bytes(BitConverter.GetBytes(v));
    public TdsWriter Int64(long v) => Bytes(BitConverter.GetBytes(v));
    public TdsWriter UsVarChar(string s) => UInt16((ushort)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public TdsWriter BVarCharW(string s) => Bytes(BVarChar(s));

    public static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();
    public static byte[] BVarByte(byte[] b) => new[] { (byte)b.Length }.Concat(b).ToArray();

    public TdsWriter EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Byte(0xE3).UInt16((ushort)(1 + newValue.Length + oldValue.Length)).Byte(type);
        return Bytes(newValue).Bytes(oldValue);
    }

    public TdsWriter LoginAck()
    {
        // The product name and version sent here never change, whereas SQL Server reports its own
        // build.
        var name = BVarChar("Microsoft SQL Server");
        Byte(0xAD).UInt16((ushort)(1 + 4 + name.Length + 4));
        Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }).Bytes(name);
        return Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
    }

    public TdsWriter Error(int number, byte severity, string message)
    {
        var body = new TdsWriter();
        // The server name is always SQLSTANDIN and the state and line number are always 1, unlike
        // SQL Server, which reports its instance name and the line of the batch that failed.
        body.Int32(number).Byte(1).Byte(severity).UsVarChar(message).BVarCharW("SQLSTANDIN").BVarCharW("").Int32(1);
        var b = body.ToArray();
        return Byte(0xAA).UInt16((ushort)b.Length).Bytes(b);
    }

    public TdsWriter Done(ushort status, ushort command, long count) => DoneToken(0xFD, status, command, count);
    public TdsWriter DoneProc(ushort status, ushort command, long count, bool more) =>
        DoneToken(0xFE, (ushort)(status | (more ? 1 : 0)), command, count);
    public TdsWriter DoneToken(byte token, int status, ushort command, long count) =>
        Byte(token).UInt16((ushort)status).UInt16(command).Int64(count);
    public TdsWriter ReturnStatus(int value) => Byte(0x79).Int32(value);
}

public sealed class TdsReader
{
    readonly byte[] _d;
    int _p;
    public TdsReader(byte[] d, int position) { _d = d; _p = position; }
    public bool End => _p >= _d.Length;
    public byte Peek() => _d[_p];
    public byte Byte() => _d[_p++];
    public ushort UInt16() { var v = BitConverter.ToUInt16(_d, _p); _p += 2; return v; }
    public int Int32() { var v = BitConverter.ToInt32(_d, _p); _p += 4; return v; }
    public long Int64() { var v = BitConverter.ToInt64(_d, _p); _p += 8; return v; }
    public byte[] Take(int n) { var b = new byte[n]; Buffer.BlockCopy(_d, _p, b, 0, n); _p += n; return b; }
    public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));

    byte[] Plp()
    {
        ulong total = (ulong)Int64();
        if (total == ulong.MaxValue) return null;
        var m = new MemoryStream();
        for (int chunk = Int32(); chunk != 0; chunk = Int32()) m.Write(Take(chunk));
        return m.ToArray();
    }

    public RpcParam Param()
    {
        var p = new RpcParam { Name = Chars(Byte()) };
        // Only the default-value bit of the status flags is read. The output bit is ignored and no
        // RETURNVALUE tokens are ever sent, unlike SQL Server, which returns the values of output
        // parameters.
        byte flags = Byte();
        p.IsDefault = (flags & 0x02) != 0;
        byte type = Byte();
        p.TdsType = type;
        object v;
        switch (type)
        {
            case 0x30: v = Byte(); break;
            case 0x32: v = Byte() != 0; break;
            case 0x34: v = (short)UInt16(); break;
            case 0x38: v = Int32(); break;
            case 0x7F: v = Int64(); break;
            case 0x3E: v = BitConverter.ToDouble(Take(8)); break;
            case 0x3B: v = BitConverter.ToSingle(Take(4)); break;
            case 0x3D: v = DateTimeValue(Take(8)); break;
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                Byte(); // max length
                int n = Byte();
                v = n == 0 ? null : FixedValue(type, Take(n));
                break;
            }
            case 0x6A: case 0x6C:
            {
                Byte(); Byte();
                int scale = Byte();
                int n = Byte();
                if (n == 0) { v = null; break; }
                bool positive = Byte() == 1;
                var magnitude = new BigInteger(Take(n - 1), isUnsigned: true);
                decimal value = (decimal)magnitude / (decimal)BigInteger.Pow(10, scale);
                v = positive ? value : -value;
                break;
            }
            case 0x28:
            {
                int n = Byte();
                v = n == 0 ? null : new DateTime(1, 1, 1).AddDays(Days3(Take(3)));
                break;
            }
            case 0x29: case 0x2A: case 0x2B:
            {
                int scale = Byte();
                int n = Byte();
                if (n == 0) { v = null; break; }
                int timeLength = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                var tb = Take(timeLength).Concat(new byte[8 - timeLength]).ToArray();
                long ticks = BitConverter.ToInt64(tb) * (long)Math.Pow(10, 7 - scale);
                if (type == 0x29) { v = new TimeSpan(ticks); break; }
                var dt = new DateTime(1, 1, 1).AddDays(Days3(Take(3))).AddTicks(ticks);
                if (type == 0x2B) { short offset = (short)UInt16(); v = new DateTimeOffset(dt.AddMinutes(offset), TimeSpan.FromMinutes(offset)); }
                else v = dt;
                break;
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                int max = UInt16();
                Take(5); // collation
                byte[] b = max == 0xFFFF ? Plp() : Short();
                v = b == null ? null : (type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b));
                break;
            }
            case 0xA5: case 0xAD:
            {
                int max = UInt16();
                v = max == 0xFFFF ? Plp() : Short();
                break;
            }
            case 0x23: case 0x63: case 0x22:
            {
                Int32();
                if (type != 0x22) Take(5);
                int n = Int32();
                v = n == -1 ? null : (type == 0x22 ? Take(n) : type == 0x63 ? Encoding.Unicode.GetString(Take(n)) : Encoding.Latin1.GetString(Take(n)));
                break;
            }
            case 0xF1:
            {
                if (Byte() != 0) { Chars(Byte()); Chars(Byte()); Chars(UInt16()); }
                var b = Plp();
                v = b == null ? null : Encoding.Unicode.GetString(b);
                break;
            }
            default:
                // Types not listed here throw, for example sql_variant, user-defined types and
                // table-valued parameters; SQL Server accepts these types.
                throw new InvalidDataException($"RPC parameter type 0x{type:X2} is not supported");
        }
        p.Value = v;
        return p;
    }

    byte[] Short()
    {
        int n = UInt16();
        return n == 0xFFFF ? null : Take(n);
    }

    static int Days3(byte[] b) => b[0] | (b[1] << 8) | (b[2] << 16);

    static object FixedValue(byte type, byte[] b) => type switch
    {
        0x26 => b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => (object)BitConverter.ToInt64(b) },
        0x68 => b[0] != 0,
        0x6D => b.Length == 4 ? BitConverter.ToSingle(b) : (object)BitConverter.ToDouble(b),
        0x6E => b.Length == 4 ? BitConverter.ToInt32(b) / 10000m : (((long)BitConverter.ToInt32(b) << 32) | BitConverter.ToUInt32(b, 4)) / 10000m,
        0x6F => b.Length == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2)) : DateTimeValue(b),
        0x24 => new Guid(b),
        _ => throw new InvalidDataException(),
    };

    static DateTime DateTimeValue(byte[] b) =>
        new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
}

public sealed class RpcParam
{
    public string Name;
    public byte TdsType;
    public bool IsDefault;
    public object Value;

    public string Text => Value switch
    {
        null => null,
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString("c", CultureInfo.InvariantCulture),
        byte[] b => "\\x" + Convert.ToHexString(b),
        double f => f.ToString("R", CultureInfo.InvariantCulture),
        float f => f.ToString("R", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => Value.ToString(),
    };

    // Values go to PostgreSQL as text of unknown type, so that it converts them to whatever the
    // statement compares or assigns them to, as SQL Server converts its parameters. Where it can't
    // tell the type, the declared one is sent.
    public NpgsqlParameter ToNpgsql(bool typed)
    {
        if (!typed) return new NpgsqlParameter { Value = (object)Text ?? DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown };
        return Value switch
        {
            null => new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Text },
            bool b => new NpgsqlParameter { Value = (short)(b ? 1 : 0) },
            byte b => new NpgsqlParameter { Value = (short)b },
            _ => new NpgsqlParameter { Value = Value },
        };
    }
}

public sealed class ResultSet
{
    enum Kind { Int, Bit, Decimal, Float, DateTime, Guid, Binary, String }

    sealed class Column
    {
        public string Name;
        public Kind Kind;
        public int Size;          // int and float bytes
        public int Scale = -1;    // decimal
        public bool ScaleKnown;
        public bool Max;          // nvarchar(max) / varbinary(max)
        public bool Computed;
    }

    readonly List<Column> _columns = new();
    public readonly List<object[]> Rows = new();

    readonly List<(uint Table, short Attnum)> _sources = new();

    // Reads the rows of the reader's current result; Finish (after the reader is closed) chooses
    // the TDS types, looking up the declared type of table columns (bit and tinyint domains).
    public static ResultSet Read(NpgsqlDataReader reader, Func<string, string> spell)
    {
        var set = new ResultSet();
        var schema = reader.GetColumnSchema();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var s = schema[i];
            var c = new Column { Name = spell(reader.GetName(i)), Computed = s.TableOID == 0 };
            string pgType = reader.GetDataTypeName(i);
            if (pgType.StartsWith("character") || pgType == "text" || pgType == "name") pgType = "text";
            if (pgType.StartsWith("numeric")) pgType = "numeric";
            if (pgType.StartsWith("timestamp")) pgType = "timestamp";
            if (c.Name == "?column?") c.Name = "";
            switch (pgType)
            {
                case "smallint": c.Kind = Kind.Int; c.Size = 2; break;
                case "integer": c.Kind = Kind.Int; c.Size = 4; break;
                case "bigint": c.Kind = Kind.Int; c.Size = c.Computed ? 4 : 8; break;
                case "boolean": c.Kind = Kind.Bit; break;
                case "numeric": c.Kind = Kind.Decimal; c.Scale = s.NumericScale ?? -1; c.ScaleKnown = c.Scale >= 0; break;
                case "real": c.Kind = Kind.Float; c.Size = 4; break;
                case "double precision": c.Kind = Kind.Float; c.Size = 8; break;
                case "date": case "timestamp": c.Kind = Kind.DateTime; break;
                case "uuid": c.Kind = Kind.Guid; break;
                case "bytea": c.Kind = Kind.Binary; break;
                default: c.Kind = Kind.String; break;
            }
            set._columns.Add(c);
            set._sources.Add(((uint)(s.TableOID), (short)(s.ColumnAttributeNumber ?? 0)));
        }
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            set.Rows.Add(row);
        }
        return set;
    }

    public ResultSet Finish(Func<uint, short, string> columnType)
    {
        for (int i = 0; i < _columns.Count; i++)
        {
            var c = _columns[i];
            if (c.Kind == Kind.Int && _sources[i].Table != 0 && _sources[i].Attnum > 0)
            {
                string declared = columnType(_sources[i].Table, _sources[i].Attnum);
                if (declared == "tsql.bit") c.Kind = Kind.Bit;
                if (declared == "tsql.tinyint") c.Size = 1;
            }
        }
        foreach (var row in Rows)
        {
            for (int i = 0; i < row.Length; i++)
            {
                var c = _columns[i];
                object v = row[i];
                if (v == null) continue;
                switch (c.Kind)
                {
                    case Kind.Int:
                        long l = Convert.ToInt64(v);
                        if (c.Size == 4 && (l > int.MaxValue || l < int.MinValue)) c.Size = 8;
                        v = l;
                        break;
                    case Kind.Bit: v = v is bool b ? b : Convert.ToInt64(v) != 0; break;
                    case Kind.Decimal:
                        decimal d = Convert.ToDecimal(v);
                        if (!c.ScaleKnown) c.Scale = Math.Max(c.Scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                        v = d;
                        break;
                    case Kind.Float: v = Convert.ToDouble(v); break;
                    case Kind.DateTime: v = v is DateTimeOffset o ? o.LocalDateTime : v is DateOnly od ? od.ToDateTime(TimeOnly.MinValue) : (DateTime)v; break;
                    case Kind.String:
                        v = v is string str ? str : Convert.ToString(v, CultureInfo.InvariantCulture);
                        if (((string)v).Length > 4000) c.Max = true;
                        break;
                    case Kind.Binary:
                        if (((byte[])v).Length > 8000) c.Max = true;
                        break;
                }
                row[i] = v;
            }
        }
        foreach (var c in _columns) if (c.Kind == Kind.Decimal && c.Scale < 0) c.Scale = 0;
        return this;
    }

    public void Write(TdsWriter w)
    {
        w.Byte(0x81).UInt16((ushort)_columns.Count);
        foreach (var c in _columns)
        {
            // UserType is always 0, and the flags mark every column as nullable and nothing else,
            // unlike SQL Server, which reports each column's declared nullability, identity and
            // updatability.
            w.Int32(0).UInt16(0x0001);
            switch (c.Kind)
            {
                case Kind.Int: w.Byte(0x26).Byte((byte)c.Size); break;
                case Kind.Bit: w.Byte(0x68).Byte(1); break;
                // Every decimal column is reported with precision 38, unlike SQL Server, which
                // sends the declared precision. The scale is the declared one or, where that is
                // unknown, the largest scale found in the rows.
                case Kind.Decimal: w.Byte(0x6A).Byte(17).Byte(38).Byte((byte)Math.Min(c.Scale, 38)); break;
                case Kind.Float: w.Byte(0x6D).Byte((byte)c.Size); break;
                // Dates and timestamps are all sent as datetime. A date gets midnight as its time,
                // and fractions finer than 1/300 second are rounded, unlike SQL Server, whose date
                // and datetime2 columns keep their own types.
                case Kind.DateTime: w.Byte(0x6F).Byte(8); break;
                case Kind.Guid: w.Byte(0x24).Byte(16); break;
                case Kind.Binary: w.Byte(0xA5).UInt16(c.Max ? (ushort)0xFFFF : (ushort)8000); break;
                // Strings are always sent as nvarchar(4000) or nvarchar(max) with the fixed
                // collation, and binaries as varbinary(8000) or varbinary(max). The max form is
                // chosen only if some row's value is longer. SQL Server instead reports the
                // declared type and length.
                default: w.Byte(0xE7).UInt16(c.Max ? (ushort)0xFFFF : (ushort)8000).Bytes(TdsWriter.Collation); break;
            }
            w.BVarCharW(c.Name);
        }
        foreach (var row in Rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < row.Length; i++) WriteValue(w, _columns[i], row[i]);
        }
    }

    static void WriteValue(TdsWriter w, Column c, object v)
    {
        switch (c.Kind)
        {
            case Kind.Int:
                if (v == null) { w.Byte(0); return; }
                long l = (long)v;
                w.Byte((byte)c.Size);
                if (c.Size == 1) w.Byte((byte)l);
                else if (c.Size == 2) w.UInt16((ushort)(short)l);
                else if (c.Size == 4) w.Int32((int)l);
                else w.Int64(l);
                return;
            case Kind.Bit:
                if (v == null) w.Byte(0); else w.Byte(1).Byte((bool)v ? (byte)1 : (byte)0);
                return;
            case Kind.Decimal:
            {
                if (v == null) { w.Byte(0); return; }
                decimal d = (decimal)v;
                var unscaled = new BigInteger(decimal.Truncate(Math.Abs(d) * (decimal)Math.Pow(10, Math.Min(c.Scale, 28))));
                if (c.Scale > 28) unscaled *= BigInteger.Pow(10, c.Scale - 28);
                var bytes = unscaled.ToByteArray(isUnsigned: true);
                var sixteen = new byte[16];
                Buffer.BlockCopy(bytes, 0, sixteen, 0, Math.Min(16, bytes.Length));
                w.Byte(17).Byte(d < 0 ? (byte)0 : (byte)1).Bytes(sixteen);
                return;
            }
            case Kind.Float:
                if (v == null) { w.Byte(0); return; }
                if (c.Size == 4) w.Byte(4).Bytes(BitConverter.GetBytes((float)(double)v));
                else w.Byte(8).Bytes(BitConverter.GetBytes((double)v));
                return;
            case Kind.DateTime:
            {
                if (v == null) { w.Byte(0); return; }
                var dt = (DateTime)v;
                int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                uint ticks = (uint)Math.Min(25919999, Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3));
                w.Byte(8).Int32(days).Bytes(BitConverter.GetBytes(ticks));
                return;
            }
            case Kind.Guid:
                if (v == null) w.Byte(0); else w.Byte(16).Bytes(((Guid)v).ToByteArray());
                return;
            case Kind.Binary:
                WriteVariable(w, c.Max, (byte[])v);
                return;
            default:
                WriteVariable(w, c.Max, v == null ? null : Encoding.Unicode.GetBytes((string)v));
                return;
        }
    }

    static void WriteVariable(TdsWriter w, bool max, byte[] b)
    {
        if (!max)
        {
            if (b == null) w.UInt16(0xFFFF); else w.UInt16((ushort)b.Length).Bytes(b);
            return;
        }
        if (b == null) { w.Int64(-1); return; }
        w.Int64(b.Length);
        if (b.Length > 0) w.Int32(b.Length).Bytes(b);
        w.Int32(0);
    }
}
