// Stand-in for SQL Server (stubs/SqlServer): one client connection speaking TDS 7.4. It answers
// PRELOGIN (no TLS) and LOGIN7, runs SQL batches and sp_executesql RPCs on PostgreSQL through
// the Translator, and writes the results back as TDS tokens.
using System.Numerics;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Serves one client connection as a TDS 7.4 server would: each message read is answered with one
/// reply built by TokenWriter, and SQL batches and sp_executesql calls run on PostgreSQL through
/// Translator. Unlike a SQL Server session, it keeps no state between requests except the
/// negotiated packet size.
/// </summary>
public sealed class TdsSession
{
    const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, Attention = 0x06, Reply = 0x04;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

    readonly Stream stream;
    readonly NpgsqlDataSource dataSource;
    int packetSize = 4096;

    public TdsSession(Stream stream, NpgsqlDataSource dataSource)
    {
        this.stream = stream;
        this.dataSource = dataSource;
    }

    public async Task RunAsync()
    {
        while (true)
        {
            (byte type, byte[] payload) = await ReadMessageAsync();
            var w = new TokenWriter();
            switch (type)
            {
                case PreLogin:
                    WritePreLoginReply(w);
                    break;
                case Login7:
                    WriteLoginReply(w, payload);
                    break;
                case SqlBatch:
                    var r = new PayloadReader(payload);
                    r.SkipAllHeaders();
                    await ExecuteAsync(w, r.Chars((payload.Length - r.Position) / 2), new List<NpgsqlParameter>());
                    break;
                case Rpc:
                    await ExecuteRpcAsync(w, payload);
                    break;
                case Attention:
                    w.Done(0x0020, 0);
                    break;
                // Other message types, such as transaction manager requests, get an error here,
                // where SQL Server handles them.
                default:
                    w.Error(0, $"Unsupported TDS packet type 0x{type:X2}");
                    w.Done(0x0002, 0);
                    break;
            }
            await SendAsync(w.ToArray());
        }
    }

    async Task<(byte, byte[])> ReadMessageAsync()
    {
        var body = new MemoryStream();
        byte type;
        byte status;
        var header = new byte[8];
        do
        {
            await stream.ReadExactlyAsync(header);
            type = header[0];
            status = header[1];
            int length = (header[2] << 8) | header[3];
            var part = new byte[length - 8];
            await stream.ReadExactlyAsync(part);
            body.Write(part);
        } while ((status & 0x01) == 0);
        return (type, body.ToArray());
    }

    async Task SendAsync(byte[] data)
    {
        int max = packetSize - 8;
        int offset = 0;
        byte packetId = 1;
        do
        {
            int n = Math.Min(max, data.Length - offset);
            bool last = offset + n >= data.Length;
            var packet = new byte[n + 8];
            packet[0] = Reply;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((n + 8) >> 8);
            packet[3] = (byte)(n + 8);
            packet[5] = 0x34;
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, n);
            await stream.WriteAsync(packet);
            offset += n;
        } while (offset < data.Length);
        await stream.FlushAsync();
    }

    static void WritePreLoginReply(TokenWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported, so the client goes on without TLS), INSTOPT,
        // THREADID (empty), MARS; then the terminator and the option data.
        byte[][] data = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int offset = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++)
        {
            w.U8((byte)i);
            w.U16BE((ushort)offset);
            w.U16BE((ushort)data[i].Length);
            offset += data[i].Length;
        }
        w.U8(0xFF);
        foreach (var d in data) w.Bytes(d);
    }

    void WriteLoginReply(TokenWriter w, byte[] login)
    {
        // Any login is accepted: the user name and password in the LOGIN7 record are never read,
        // where SQL Server checks them and refuses a bad login with an error.
        int requested = BitConverter.ToInt32(login, 8);
        if (requested >= 512 && requested <= 32767) packetSize = requested;
        // The database is always reported as master, whatever database the login asks for; SQL
        // Server switches to the requested one or fails the login.
        w.EnvChange(1, Encoding.Unicode.GetBytes("navision"), Encoding.Unicode.GetBytes("master"), true);
        w.EnvChange(7, Collation, Array.Empty<byte>(), false);
        w.EnvChange(4, Encoding.Unicode.GetBytes(packetSize.ToString()), Encoding.Unicode.GetBytes("4096"), true);
        // LOGINACK: interface 1, TDS 7.4, program name, program version.
        var ack = new TokenWriter();
        ack.U8(1);
        ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        ack.BVarChar("Microsoft SQL Server");
        ack.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        w.U8(0xAD);
        w.U16((ushort)ack.Length);
        w.Bytes(ack.ToArray());
        w.Done(0, 0);
    }

    async Task ExecuteRpcAsync(TokenWriter w, byte[] payload)
    {
        var r = new PayloadReader(payload);
        r.SkipAllHeaders();
        ushort nameLength = r.U16();
        string proc = nameLength == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Chars(nameLength);
        r.U16(); // option flags
        var values = new List<(string Name, object Value)>();
        while (r.Position < payload.Length)
        {
            string name = r.Chars(r.U8());
            r.U8(); // status flags
            values.Add((name, r.TypedValue()));
        }
        // Only sp_executesql runs; a call to any other stored procedure fails with error 2812,
        // which SQL Server gives only when the procedure does not exist.
        if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0)
        {
            w.Error(2812, $"Could not find stored procedure '{proc}'.");
            w.Done(0x0002, 0);
            return;
        }
        var parameters = new List<NpgsqlParameter>();
        // The second argument, the parameter declarations, is skipped, so values keep the types
        // the client sent rather than being converted to the declared types as SQL Server does.
        foreach (var (name, value) in values.Skip(2))
        {
            var p = new NpgsqlParameter(name.TrimStart('@'), value ?? DBNull.Value);
            // Strings go as untyped literals, so PostgreSQL infers their type from the context,
            // as SQL Server converts an nvarchar parameter compared with a date or a number.
            if (value is string || value == null) p.NpgsqlDbType = NpgsqlDbType.Unknown;
            parameters.Add(p);
        }
        await ExecuteAsync(w, values[0].Value as string ?? "", parameters);
    }

    async Task ExecuteAsync(TokenWriter w, string tsql, List<NpgsqlParameter> parameters)
    {
        string sql;
        IReadOnlyDictionary<string, string> names;
        try
        {
            (sql, names) = Translator.Translate(tsql);
        }
        catch (Exception ex)
        {
            w.Error(102, "Translation: " + ex.Message);
            w.Done(0x0002, 0);
            return;
        }
        if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1")
            Console.WriteLine("T-SQL: " + tsql + "\nPG: " + sql);
        try
        {
            // Each request opens its own PostgreSQL connection and disposes of it at the end, so
            // temporary tables, SET options and open transactions do not last from one batch to
            // the next, as they do in a SQL Server session.
            await using var connection = await dataSource.OpenConnectionAsync();
            await using var command = new NpgsqlCommand(sql, connection);
            command.Parameters.AddRange(parameters.ToArray());
            NpgsqlDataReader reader;
            try
            {
                reader = await command.ExecuteReaderAsync();
            }
            catch (PostgresException ex) when (Translator.TypeForUntypedNulls(ex) is string type)
            {
                // T-SQL's NULL takes the type of the other UNION branches; PostgreSQL gives a
                // NULL under SELECT DISTINCT the type text: name the type and run it again.
                command.CommandText = sql = Translator.TypeNulls(sql, type);
                reader = await command.ExecuteReaderAsync();
            }
            await using var _ = reader;
            var sets = new List<(ResultColumn[] Columns, List<object[]> Rows)>();
            do
            {
                if (reader.FieldCount == 0) continue;
                var columns = new ResultColumn[reader.FieldCount];
                var schema = await reader.GetColumnSchemaAsync();
                for (int i = 0; i < columns.Length; i++)
                {
                    string name = reader.GetName(i);
                    string type = System.Text.RegularExpressions.Regex.Replace(reader.GetDataTypeName(i), @"\(.*?\)", "");
                    columns[i] = new ResultColumn(name == "?column?" ? "" : names.GetValueOrDefault(name, name), type);
                    columns[i].Scale = schema[i].NumericScale;
                }
                var rows = new List<object[]>();
                while (await reader.ReadAsync())
                {
                    var row = new object[columns.Length];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    rows.Add(row);
                }
                sets.Add((columns, rows));
            } while (await reader.NextResultAsync());
            await reader.CloseAsync();
            for (int s = 0; s < sets.Count; s++)
            {
                var (columns, rows) = sets[s];
                foreach (var c in columns) c.Decide(rows, Array.IndexOf(columns, c));
                w.ColMetadata(columns);
                foreach (var row in rows) w.Row(columns, row);
                w.Done((ushort)(0x0010 | (s < sets.Count - 1 ? 0x0001 : 0)), rows.Count);
            }
            if (sets.Count == 0)
                w.Done(0x0010, Math.Max(reader.RecordsAffected, 0));
        }
        catch (PostgresException ex)
        {
            if (Environment.GetEnvironmentVariable("SQLSERVER_STANDIN_TRACE") == "1")
                Console.WriteLine("ERROR: " + ex.MessageText);
            // Every PostgreSQL error is sent as number 50000 with the translated SQL appended, not
            // with SQL Server's own error numbers and texts.
            w.Error(50000, ex.MessageText + " [" + sql + "]");
            w.Done(0x0002, 0);
        }
    }

    /// <summary>A result column and the SQL Server type it is sent as.</summary>
    public sealed class ResultColumn
    {
        public string Name;
        public string PgType;
        public byte Type;
        public bool Max;
        public bool Wide;
        public int? Scale;

        public ResultColumn(string name, string pgType)
        {
            Name = name;
            PgType = pgType;
        }

        public void Decide(List<object[]> rows, int index)
        {
            switch (PgType)
            {
                case "integer": Type = 0x26; break;
                case "smallint": Type = 0x26; break;
                case "bigint":
                    Type = 0x26;
                    Wide = rows.Any(r => r[index] is long l && (l > int.MaxValue || l < int.MinValue));
                    break;
                case "numeric":
                    // A numeric without a declared scale (a sum, say) takes its values' largest.
                    Type = 0x6A;
                    Scale ??= rows.Select(r => r[index] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max();
                    Scale = Math.Min(Scale.Value, 20);
                    break;
                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone": Type = 0x6F; break;
                case "boolean": Type = 0x68; break;
                case "double precision":
                case "real": Type = 0x6D; break;
                case "bytea": Type = 0xA5; Max = true; break;
                default:
                    Type = 0xE7;
                    Max = rows.Any(r => r[index] != null && Convert.ToString(r[index], System.Globalization.CultureInfo.InvariantCulture).Length > 4000);
                    break;
            }
        }
    }

    /// <summary>Builds the little-endian token stream of a reply.</summary>
    sealed class TokenWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public int Length => (int)ms.Length;
        public byte[] ToArray() => ms.ToArray();
        public void U8(byte b) => ms.WriteByte(b);
        public void Bytes(byte[] b) => ms.Write(b);
        public void U16(ushort v) => Bytes(BitConverter.GetBytes(v));
        public void U16BE(ushort v) { U8((byte)(v >> 8)); U8((byte)v); }
        public void U32(uint v) => Bytes(BitConverter.GetBytes(v));
        public void U64(ulong v) => Bytes(BitConverter.GetBytes(v));
        public void BVarChar(string s) { U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue, bool chars)
        {
            int div = chars ? 2 : 1;
            U8(0xE3);
            U16((ushort)(3 + newValue.Length + oldValue.Length));
            U8(type);
            U8((byte)(newValue.Length / div));
            Bytes(newValue);
            U8((byte)(oldValue.Length / div));
            Bytes(oldValue);
        }

        public void Done(ushort status, long count)
        {
            U8(0xFD);
            U16(status);
            U16(0xC1);
            U64((ulong)count);
        }

        public void Error(int number, string message)
        {
            if (message.Length > 4000) message = message.Substring(0, 4000);
            var e = new TokenWriter();
            e.U32((uint)number);
            e.U8(1);
            e.U8(16);
            e.UsVarChar(message);
            e.BVarChar("standin");
            e.BVarChar("");
            e.U32(1);
            U8(0xAA);
            U16((ushort)e.Length);
            Bytes(e.ToArray());
        }

        public void ColMetadata(ResultColumn[] columns)
        {
            U8(0x81);
            U16((ushort)columns.Length);
            foreach (var c in columns)
            {
                U32(0);
                U16(0x0009);
                U8(c.Type);
                switch (c.Type)
                {
                    case 0x26: U8((byte)(c.PgType == "smallint" ? 1 : c.Wide ? 8 : 4)); break;
                    // Decimal columns are always declared with precision 38, not with the
                    // precision of the source column as SQL Server reports it.
                    case 0x6A: U8(17); U8(38); U8((byte)c.Scale); break;
                    case 0x6F: U8(8); break;
                    case 0x68: U8(1); break;
                    case 0x6D: U8(8); break;
                    case 0xA5: U16(0xFFFF); break;
                    default: U16(c.Max ? (ushort)0xFFFF : (ushort)8000); Bytes(Collation); break;
                }
                BVarChar(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
            }
        }

        public void Row(ResultColumn[] columns, object[] row)
        {
            U8(0xD1);
            for (int i = 0; i < columns.Length; i++)
            {
                var c = columns[i];
                object v = row[i];
                switch (c.Type)
                {
                    case 0x26:
                        if (v == null) { U8(0); break; }
                        long l = Convert.ToInt64(v);
                        if (c.PgType == "smallint") { U8(1); U8((byte)l); }
                        else if (c.Wide) { U8(8); U64((ulong)l); }
                        else { U8(4); U32((uint)(int)l); }
                        break;
                    case 0x6A:
                        if (v == null) { U8(0); break; }
                        U8(17);
                        Decimal38(Convert.ToDecimal(v), c.Scale.Value);
                        break;
                    case 0x6F:
                        if (v == null) { U8(0); break; }
                        U8(8);
                        DateTime d = v is DateTimeOffset o ? o.DateTime : (DateTime)v;
                        int days = (int)Math.Floor((d.Date - SqlEpoch).TotalDays);
                        U32((uint)days);
                        U32((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                        break;
                    case 0x68:
                        if (v == null) { U8(0); break; }
                        U8(1); U8((bool)v ? (byte)1 : (byte)0);
                        break;
                    case 0x6D:
                        if (v == null) { U8(0); break; }
                        U8(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                        break;
                    case 0xA5:
                        Plp(v as byte[]);
                        break;
                    default:
                        byte[] text = v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                        if (c.Max) Plp(text);
                        else if (text == null) U16(0xFFFF);
                        else { U16((ushort)text.Length); Bytes(text); }
                        break;
                }
            }
        }

        void Plp(byte[] data)
        {
            if (data == null) { U64(ulong.MaxValue); return; }
            U64((ulong)data.Length);
            if (data.Length > 0) { U32((uint)data.Length); Bytes(data); }
            U32(0);
        }

        void Decimal38(decimal value, int target)
        {
            // Sign byte, then the value scaled by 10^target as a 16-byte little-endian integer.
            int[] bits = decimal.GetBits(value);
            int scale = (bits[3] >> 16) & 0xFF;
            var m = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
            m = scale <= target ? m * BigInteger.Pow(10, target - scale) : m / BigInteger.Pow(10, scale - target);
            U8(value < 0 ? (byte)0 : (byte)1);
            var b = new byte[16];
            byte[] mb = m.ToByteArray(isUnsigned: true);
            Array.Copy(mb, b, Math.Min(16, mb.Length));
            Bytes(b);
        }
    }

    /// <summary>Reads the client's messages: headers, strings and typed RPC parameter values.</summary>
    sealed class PayloadReader
    {
        readonly byte[] data;
        public int Position;
        public PayloadReader(byte[] data) { this.data = data; }

        public byte U8() => data[Position++];
        public ushort U16() { var v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(data, Position); Position += 4; return v; }
        public ulong U64() { var v = BitConverter.ToUInt64(data, Position); Position += 8; return v; }
        public byte[] Take(int n) { var b = data.AsSpan(Position, n).ToArray(); Position += n; return b; }
        public string Chars(int n) => Encoding.Unicode.GetString(Take(n * 2));
        public void SkipAllHeaders() => Position += (int)BitConverter.ToUInt32(data, Position);

        byte[] PlpBytes()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (uint n = U32(); n != 0; n = U32()) ms.Write(Take((int)n));
            return ms.ToArray();
        }

        long Integer(int n) => n switch { 1 => U8(), 2 => (short)U16(), 4 => (int)U32(), _ => (long)U64() };

        DateTime DateTime8() { int days = (int)U32(); uint ticks = U32(); return SqlEpoch.AddDays(days).AddTicks((long)(ticks * (TimeSpan.TicksPerSecond / 300.0))); }

        public object TypedValue()
        {
            byte type = U8();
            int n;
            switch (type)
            {
                case 0x26: U8(); n = U8(); return n == 0 ? null : Integer(n);
                case 0x30: return U8();
                case 0x34: return (short)U16();
                case 0x38: return (int)U32();
                case 0x7F: return (long)U64();
                case 0x32: return U8() != 0;
                case 0x68: U8(); n = U8(); return n == 0 ? null : U8() != 0;
                case 0x3E: return BitConverter.ToDouble(Take(8));
                case 0x3D: return DateTime8();
                case 0x6D:
                    U8(); n = U8();
                    return n == 0 ? null : n == 4 ? BitConverter.ToSingle(Take(4)) : BitConverter.ToDouble(Take(8));
                case 0x6E:
                    U8(); n = U8();
                    if (n == 0) return null;
                    if (n == 4) return (int)U32() / 10000m;
                    long hi = (int)U32(); long lo = U32();
                    return ((hi << 32) | lo) / 10000m;
                case 0x6F:
                    U8(); n = U8();
                    if (n == 0) return null;
                    if (n == 4) { ushort d = U16(); ushort min = U16(); return SqlEpoch.AddDays(d).AddMinutes(min); }
                    return DateTime8();
                case 0x6A:
                case 0x6C:
                    {
                        U8(); U8(); byte scale = U8();
                        n = U8();
                        if (n == 0) return null;
                        bool positive = U8() == 1;
                        var m = new BigInteger(Take(n - 1), isUnsigned: true);
                        decimal v = (decimal)m / (decimal)BigInteger.Pow(10, scale);
                        return positive ? v : -v;
                    }
                case 0x28:
                    n = U8();
                    if (n == 0) return null;
                    return DateTime.MinValue.AddDays(U8() | (U8() << 8) | (U8() << 16));
                case 0x29:
                case 0x2A:
                case 0x2B:
                    {
                        byte scale = U8();
                        n = U8();
                        if (n == 0) return null;
                        int timeLength = n - (type == 0x29 ? 0 : 3) - (type == 0x2B ? 2 : 0);
                        var tb = new byte[8];
                        Array.Copy(Take(timeLength), tb, timeLength);
                        long units = BitConverter.ToInt64(tb);
                        var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                        if (type == 0x29) return time.ToString();
                        DateTime date = DateTime.MinValue.AddDays(U8() | (U8() << 8) | (U8() << 16));
                        if (type == 0x2B) U16();
                        return date + time;
                    }
                case 0x24:
                    U8(); n = U8();
                    return n == 0 ? null : new Guid(Take(16)).ToString();
                case 0xE7:
                case 0xEF:
                case 0xA7:
                case 0xAF:
                    {
                        ushort max = U16();
                        Take(5);
                        byte[] b;
                        if (max == 0xFFFF) b = PlpBytes();
                        else { ushort len = U16(); b = len == 0xFFFF ? null : Take(len); }
                        if (b == null) return null;
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                    }
                case 0xA5:
                case 0xAD:
                    {
                        ushort max = U16();
                        if (max == 0xFFFF) return PlpBytes();
                        ushort len = U16();
                        return len == 0xFFFF ? null : Take(len);
                    }
                case 0x63:
                case 0x23:
                case 0x22:
                    {
                        U32();
                        if (type != 0x22) Take(5);
                        uint len = U32();
                        if (len == uint.MaxValue) return null;
                        byte[] b = Take((int)len);
                        return type == 0x63 ? Encoding.Unicode.GetString(b) : type == 0x23 ? Encoding.Latin1.GetString(b) : b;
                    }
                default:
                    throw new NotSupportedException($"TDS type 0x{type:X2}");
            }
        }
    }
}
