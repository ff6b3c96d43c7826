// STAND-IN for Microsoft SQL Server, which can't be had on these machines: a small TDS 7.4 server on
// 127.0.0.1:1433 that hands all SQL work to SQLite, one file per database in the data folder.
// It does what the library's SqlClient calls need and no more: SQL logins and Windows authentication
// (NTLM inside SPNEGO, accepted without checking the response), SQL batches, RPC (procedures by name
// and sp_executesql), CREATE PROC[EDURE] kept per database, result sets, row counts, errors.
// Usage: SqlServer <data folder> [<database>.sql ...]   (each script runs in its database at start)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var dataDir = args[0];
Directory.CreateDirectory(dataDir);
foreach (var script in args.Skip(1))
{
    using var db = Session.Open(dataDir, Path.GetFileNameWithoutExtension(script));
    foreach (var batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        if (batch.Trim() != "") new Session(null, dataDir) { Db = db }.Exec(batch, new List<SqliteParameter>(), new Tds());
}
var listener = new TcpListener(IPAddress.Loopback, 1433);
listener.Start();
Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:1433");
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client.GetStream(), dataDir).Serve()) { IsBackground = true }.Start();
}

/// <summary>Builds the tokens of one reply and sends them as packets of type 4.</summary>
class Tds : BinaryWriter
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public Tds() : base(new MemoryStream()) { }

    public void BVarChar(string s) { Write((byte)s.Length); Write(Encoding.Unicode.GetBytes(s)); }
    public void Done(int status, int curCmd, long count) { Write((byte)0xFD); Write((ushort)status); Write((ushort)curCmd); Write(count); }
    public void EnvChange(byte type, byte[] value)
    {
        Write((byte)0xE3); Write((ushort)(value.Length + 2)); Write(type); Write(value); Write((byte)0);
    }
    public void Error(int number, string message)
    {
        Write((byte)0xAA); Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4));
        Write(number); Write((byte)1); Write((byte)16);
        Write((ushort)message.Length); Write(Encoding.Unicode.GetBytes(message));
        Write((byte)0); Write((byte)0); Write(1);
        Done(0x02, 0, 0);
    }
    public void Send(Stream ns)
    {
        var data = ((MemoryStream)BaseStream).ToArray();
        int at = 0, id = 1;
        do
        {
            int n = Math.Min(4088, data.Length - at);
            ns.Write([4, (byte)(at + n == data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0]);
            ns.Write(data, at, n);
            at += n;
        } while (at < data.Length);
        ((MemoryStream)BaseStream).SetLength(0);
    }
}

class SqlError : Exception
{
    public int Number;
    public SqlError(int number, string message) : base(message) { Number = number; }
}

class Session
{
    readonly Stream ns;
    readonly string dataDir;
    public SqliteConnection Db;
    public Session(Stream ns, string dataDir) { this.ns = ns; this.dataDir = dataDir; }

    public static SqliteConnection Open(string dataDir, string database)
    {
        var db = new SqliteConnection("Data Source=" + Path.Combine(dataDir, database.ToUpperInvariant() + ".db"));
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, params TEXT, body TEXT)";
        cmd.ExecuteNonQuery();
        return db;
    }

    byte[] Read(out byte type)
    {
        var message = new MemoryStream();
        byte status;
        do
        {
            var header = new byte[8];
            ns.ReadExactly(header);
            type = header[0]; status = header[1];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            ns.ReadExactly(body);
            message.Write(body);
        } while ((status & 1) == 0);
        return message.ToArray();
    }

    static int U16(byte[] b, int at) => b[at] | b[at + 1] << 8;
    static string Str(byte[] b, int at) => Encoding.Unicode.GetString(b, U16(b, at), U16(b, at + 2) * 2);

    public void Serve()
    {
        var w = new Tds();
        try
        {
            while (true)
            {
                var m = Read(out byte type);
                if (type == 18) // PRELOGIN: version, no encryption, no MARS
                    w.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                        16, 0, 3, 0xE8, 0, 0, 2, 0, 0 });
                else if (type == 16) Login(m, w);
                else if (type == 6) w.Done(0x20, 0, 0);
                else
                {
                    try
                    {
                        if (type == 1) Exec(Encoding.Unicode.GetString(m, BitConverter.ToInt32(m), m.Length - BitConverter.ToInt32(m)), new List<SqliteParameter>(), w);
                        else Rpc(m, w);
                    }
                    catch (Exception e) when (e is SqliteException || e is SqlError || e is InvalidOperationException || e is FormatException)
                    {
                        w.Error(e is SqlError s ? s.Number : 50000, e.Message);
                    }
                }
                w.Send(ns);
            }
        }
        catch (IOException) { }
        finally { Db?.Dispose(); ns.Dispose(); }
    }

    /// <summary>
    /// Only the database name is read from LOGIN7; the user name and password of a SQL login are
    /// never looked at, so any login is accepted, whereas SQL Server refuses a wrong password with
    /// error 18456.
    /// </summary>
    void Login(byte[] m, Tds w)
    {
        var database = Str(m, 68);
        if ((m[25] & 0x80) != 0) // Windows authentication: answer the NTLM NEGOTIATE, take the AUTHENTICATE
        {
            int ntlm = m.AsSpan().IndexOf("NTLMSSP\0"u8);
            var challenge = Challenge(((BitConverter.ToUInt32(m, ntlm + 12) | 0x00810001u) & ~0x3002u));
            w.Write((byte)0xED); w.Write((ushort)challenge.Length); w.Write(challenge);
            w.Send(ns);
            Read(out _);
        }
        // A database that has no file yet is created empty on first use, while SQL Server refuses
        // to open a database that doesn't exist.
        Db = Open(dataDir, database == "" ? "master" : database);
        w.EnvChange(1, [(byte)database.Length, .. Encoding.Unicode.GetBytes(database)]);
        w.EnvChange(7, [5, .. Tds.Collation]);
        const string prog = "SqlServer stand-in";
        w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
        w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); w.BVarChar(prog); w.Write(new byte[] { 16, 0, 3, 0xE8 });
        w.Done(0, 0, 0);
    }

    // The client's NEGOTIATE flags, answered with Unicode, target info and a domain target
    static byte[] Challenge(uint flags)
    {
        var domain = Encoding.Unicode.GetBytes("WORKGROUP");
        var host = Encoding.Unicode.GetBytes(Environment.MachineName.ToUpperInvariant());
        byte[] info = [2, 0, (byte)domain.Length, 0, .. domain, 1, 0, (byte)host.Length, 0, .. host, 0, 0, 0, 0];
        var ms = new MemoryStream();
        var n = new BinaryWriter(ms);
        n.Write(Encoding.ASCII.GetBytes("NTLMSSP\0")); n.Write(2);
        n.Write((short)domain.Length); n.Write((short)domain.Length); n.Write(56);
        n.Write(flags); n.Write(RandomNumberGenerator.GetBytes(8)); n.Write(0L);
        n.Write((short)info.Length); n.Write((short)info.Length); n.Write(56 + domain.Length);
        n.Write(new byte[] { 10, 0, 0x63, 0x45, 0, 0, 0, 15 });
        n.Write(domain); n.Write(info);
        // SPNEGO NegTokenResp: negState accept-incomplete, supportedMech NTLMSSP, responseToken
        return Der(0xA1, Der(0x30, [.. Der(0xA0, Der(0x0A, [1])),
            .. Der(0xA1, Der(0x06, [0x2B, 6, 1, 4, 1, 0x82, 0x37, 2, 2, 0x0A])), .. Der(0xA2, Der(0x04, ms.ToArray()))]));
    }

    static byte[] Der(byte tag, byte[] v) =>
        [tag, .. v.Length < 128 ? new[] { (byte)v.Length } : v.Length < 256 ? new byte[] { 0x81, (byte)v.Length }
            : new byte[] { 0x82, (byte)(v.Length >> 8), (byte)v.Length }, .. v];

    void Rpc(byte[] m, Tds w)
    {
        var b = new BinaryReader(new MemoryStream(m));
        b.ReadBytes(b.ReadInt32() - 4);
        int nameLength = b.ReadUInt16();
        var proc = nameLength == 0xFFFF ? "sp_executesql" : Encoding.Unicode.GetString(b.ReadBytes(nameLength * 2));
        if (nameLength == 0xFFFF) b.ReadUInt16();
        b.ReadUInt16();
        var ps = new List<SqliteParameter>();
        while (b.BaseStream.Position < m.Length && m[b.BaseStream.Position] != 0x80 && m[b.BaseStream.Position] != 0xFF)
        {
            var name = Encoding.Unicode.GetString(b.ReadBytes(b.ReadByte() * 2));
            b.ReadByte();
            ps.Add(new SqliteParameter(name, ReadValue(b)));
        }
        // Any schema prefix is dropped and procedures are looked up by bare name in one table per
        // database, unlike SQL Server, which resolves the name within a schema.
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            Exec((string)ps[0].Value, ps.Skip(2).ToList(), w);
        else
            CallProc(proc.Split('.').Last().Trim('[', ']'), ps, w);
    }

    static object ReadValue(BinaryReader b)
    {
        byte t = b.ReadByte();
        if (t == 0x6A || t == 0x6C) // DECIMALN, NUMERICN
        {
            b.ReadBytes(2); byte scale = b.ReadByte(); int n = b.ReadByte();
            if (n == 0) return DBNull.Value;
            bool negative = b.ReadByte() == 0;
            var d = b.ReadBytes(16).Concat(new byte[16]).ToArray();
            return new decimal(BitConverter.ToInt32(d, 0), BitConverter.ToInt32(d, 4), BitConverter.ToInt32(d, 8), negative, scale);
        }
        if (t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF || t == 0xA5 || t == 0xAD) // (N)(VAR)CHAR, (VAR)BINARY
        {
            int max = b.ReadUInt16();
            if (t != 0xA5 && t != 0xAD) b.ReadBytes(5);
            byte[] data;
            if (max == 0xFFFF)
            {
                if (b.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                var chunks = new MemoryStream();
                for (int c; (c = b.ReadInt32()) > 0;) chunks.Write(b.ReadBytes(c));
                data = chunks.ToArray();
            }
            else
            {
                int n = b.ReadUInt16();
                if (n == 0xFFFF) return DBNull.Value;
                data = b.ReadBytes(n);
            }
            return t == 0xE7 || t == 0xEF ? Encoding.Unicode.GetString(data) : t == 0xA5 || t == 0xAD ? data : Encoding.Latin1.GetString(data);
        }
        if (t != 0x28) b.ReadByte(); // DATEN has no maximum length
        int length = b.ReadByte();
        if (length == 0) return DBNull.Value;
        var v = b.ReadBytes(length);
        var day0 = new DateTime(1900, 1, 1);
        return t switch
        {
            0x26 => length == 1 ? v[0] : length == 2 ? BitConverter.ToInt16(v) : length == 4 ? BitConverter.ToInt32(v) : BitConverter.ToInt64(v),
            0x68 => v[0] != 0,
            0x6D => length == 4 ? BitConverter.ToSingle(v) : BitConverter.ToDouble(v),
            0x6E => (length == 4 ? BitConverter.ToInt32(v) : (long)BitConverter.ToInt32(v) << 32 | BitConverter.ToUInt32(v, 4)) / 10000m,
            0x24 => new Guid(v).ToString(),
            0x6F => length == 4 ? day0.AddDays(BitConverter.ToUInt16(v)).AddMinutes(BitConverter.ToUInt16(v, 2))
                : day0.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3)),
            0x28 => DateTime.MinValue.AddDays(v[0] | v[1] << 8 | v[2] << 16),
            _ => throw new SqlError(8016, $"Parameter type 0x{t:X2} is not supported by the stand-in."),
        };
    }

    void CallProc(string name, List<SqliteParameter> ps, Tds w)
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "SELECT params, body FROM __procs WHERE name = @name";
        cmd.Parameters.AddWithValue("@name", name);
        using var r = cmd.ExecuteReader();
        if (!r.Read()) throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        foreach (Match p in Regex.Matches(r.GetString(0), @"(@\w+)\s+\w+(?:\s*\([^)]*\))?(?:\s*=\s*N?('[^']*'|[^,\s]+))?"))
        {
            if (ps.Any(q => q.ParameterName.Equals(p.Groups[1].Value, StringComparison.OrdinalIgnoreCase))) continue;
            if (!p.Groups[2].Success)
                throw new SqlError(201, $"Procedure or function '{name}' expects parameter '{p.Groups[1].Value}', which was not supplied.");
            // Declared defaults are passed as text or NULL, not converted to the parameter's
            // declared type as SQL Server does.
            var value = p.Groups[2].Value;
            ps.Add(new SqliteParameter(p.Groups[1].Value, value.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : value.Trim('\'')));
        }
        Exec(r.GetString(1), ps, w);
    }

    public void Exec(string sql, List<SqliteParameter> ps, Tds w)
    {
        using var cmd = Db.CreateCommand();
        var proc = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b\s*(?:BEGIN\b(.*)\bEND\s*;?\s*$|(.*))",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (proc.Success)
        {
            // The body is kept as text and later run by SQLite, so only SQL that SQLite accepts
            // works inside a procedure; creating a second procedure with the same name fails on
            // the primary key and comes back as error 50000, where SQL Server gives error 2714.
            cmd.CommandText = "INSERT INTO __procs VALUES (@name, @params, @body)";
            cmd.Parameters.AddWithValue("@name", proc.Groups[1].Value);
            cmd.Parameters.AddWithValue("@params", proc.Groups[2].Value);
            cmd.Parameters.AddWithValue("@body", proc.Groups[3].Success ? proc.Groups[3].Value : proc.Groups[4].Value);
            cmd.ExecuteNonQuery();
            w.Done(0, 0, 0);
            return;
        }
        long before = Changes();
        cmd.CommandText = sql;
        cmd.Parameters.AddRange(ps);
        using (var r = cmd.ExecuteReader())
            do
                if (r.FieldCount > 0) Result(r, w);
            while (r.NextResult());
        // A row count for INSERT, UPDATE and DELETE only, as SQL Server gives (none for DDL)
        bool dml = Regex.IsMatch(sql, @"\b(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
        w.Done(dml ? 0x10 : 0, 0xC3, dml ? Changes() - before : 0);
    }

    long Changes()
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = "SELECT total_changes()";
        return (long)cmd.ExecuteScalar();
    }

    // One result set: the column type comes from the declared type, else from the values.
    static void Result(SqliteDataReader r, Tds w)
    {
        int n = r.FieldCount;
        var decl = Enumerable.Range(0, n).Select(i => r.GetDataTypeName(i).ToLowerInvariant()).ToArray();
        var rows = new List<object[]>();
        while (r.Read()) { var v = new object[n]; r.GetValues(v); rows.Add(v); }
        var kinds = new char[n];
        var scales = new byte[n];
        var plp = new bool[n];
        w.Write((byte)0x81); w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            var values = rows.Select(v => v[i]).Where(v => v is not DBNull).ToList();
            kinds[i] = Kind(decl[i], values);
            w.Write(0); w.Write((ushort)1);
            switch (kinds[i])
            {
                case 'i': w.Write(new byte[] { 0x26, 4 }); break;
                case 'L': w.Write(new byte[] { 0x26, 8 }); break;
                case 'b': w.Write(new byte[] { 0x68, 1 }); break;
                case 'f': w.Write(new byte[] { 0x6D, 8 }); break;
                case 'g': w.Write(new byte[] { 0x24, 16 }); break;
                case 't': w.Write(new byte[] { 0x6F, 8 }); break;
                case 'm':
                    scales[i] = (byte)values.Select(v => (decimal.GetBits(Convert.ToDecimal(v)))[3] >> 16 & 0xFF).DefaultIfEmpty(0).Max();
                    w.Write(new byte[] { 0x6A, 17, 38, scales[i] }); break;
                case 'x':
                    plp[i] = values.Any(v => Bytes(v).Length > 8000);
                    w.Write((byte)0xA5); w.Write((ushort)(plp[i] ? 0xFFFF : 8000)); break;
                default:
                    plp[i] = values.Any(v => Convert.ToString(v).Length > 4000);
                    w.Write((byte)0xE7); w.Write((ushort)(plp[i] ? 0xFFFF : 8000)); w.Write(Tds.Collation); break;
            }
            w.BVarChar(r.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++) Value(w, kinds[i], scales[i], plp[i], row[i]);
        }
        w.Done(0x11, 0xC1, rows.Count);
    }

    static char Kind(string decl, List<object> values)
    {
        if (decl.Contains("uniqueidentifier")) return 'g';
        if (decl.Contains("date") || decl.Contains("time")) return 't';
        if (decl == "bit") return 'b';
        if (decl.Contains("dec") || decl.Contains("num") || decl.Contains("money")) return 'm';
        if (decl.Contains("int"))
            return decl.Contains("big") || values.Any(v => Convert.ToInt64(v) is < int.MinValue or > int.MaxValue) ? 'L' : 'i';
        if (decl.Contains("real") || decl.Contains("floa") || decl.Contains("doub")) return 'f';
        if (decl.Contains("char") || decl.Contains("text") || decl.Contains("clob")) return 's';
        if (decl.Contains("bin") || decl.Contains("image")) return 'x';
        var first = values.FirstOrDefault();
        return first is long ? Kind("int", values) : first is double ? 'f' : first is byte[] ? 'x' : 's';
    }

    static byte[] Bytes(object v) => v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v));

    static void Value(Tds w, char kind, byte scale, bool plp, object v)
    {
        if (v is DBNull)
        {
            if (plp) w.Write(ulong.MaxValue);
            else if (kind == 's' || kind == 'x') w.Write((ushort)0xFFFF);
            else w.Write((byte)0);
            return;
        }
        switch (kind)
        {
            case 'i': w.Write((byte)4); w.Write(Convert.ToInt32(v)); return;
            case 'L': w.Write((byte)8); w.Write(Convert.ToInt64(v)); return;
            case 'b': w.Write((byte)1); w.Write((byte)(Convert.ToInt64(v) != 0 ? 1 : 0)); return;
            case 'f': w.Write((byte)8); w.Write(Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture)); return;
            case 'g': w.Write((byte)16); w.Write(v is byte[] g ? g : Guid.Parse((string)v).ToByteArray()); return;
            case 't':
                var d = DateTime.Parse((string)v, System.Globalization.CultureInfo.InvariantCulture);
                w.Write((byte)8); w.Write((d.Date - new DateTime(1900, 1, 1)).Days); w.Write((uint)Math.Round((d - d.Date).TotalMilliseconds * 0.3));
                return;
            case 'm':
                var m = Convert.ToDecimal(v, System.Globalization.CultureInfo.InvariantCulture);
                var bits = decimal.GetBits(decimal.Truncate(Math.Abs(m) * (decimal)Math.Pow(10, scale)));
                w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1)); w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                return;
        }
        var data = kind == 'x' ? Bytes(v) : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
        if (!plp) { w.Write((ushort)data.Length); w.Write(data); return; }
        w.Write((ulong)data.Length);
        if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
        w.Write(0);
    }
}
