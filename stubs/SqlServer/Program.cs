// SQL Server stand-in for this project's tests and examples. It speaks TDS 7.4 to SqlClient
// (login, SQL batches, sp_executesql RPCs) and runs the SQL on SQLite through Microsoft.Data.Sqlite,
// one SQLite file per database under --data, so every answer is computed. It covers only what the
// project's tests and examples need.
// Start: dotnet SqlServer.dll --port N --data DIR --sa-password PW
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

static class Server
{
    public static string Dir;
    public static readonly object Catalog = new object();
    static readonly Dictionary<string, int> gens = new Dictionary<string, int>();
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static void Main(string[] args)
    {
        int port = 1433; string pw = "";
        for (int i = 0; i + 1 < args.Length; i += 2)
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--data": Dir = args[i + 1]; break;
                case "--sa-password": pw = args[i + 1]; break;
            }
        Dir = Path.GetFullPath(Dir ?? "data");
        Directory.CreateDirectory(Dir);
        // Only master is entered in sysdatabases, and that table has just a name column. A lookup
        // of tempdb, model or msdb therefore finds nothing here, unlike SQL Server, where those
        // system databases always exist. The sa password is replaced by --sa-password at every
        // start.
        using (var c = Open("master"))
            Exec(c, "create table if not exists sysdatabases(name nvarchar(128) collate nocase primary key);" +
                "create table if not exists syslogins(name nvarchar(128) collate nocase primary key, password nvarchar(128));" +
                "create table if not exists sysservers(srvid int, srvname nvarchar(128));" +
                "insert or ignore into sysdatabases values('master');" +
                "insert or replace into syslogins values('sa', @a);" +
                "insert into sysservers select 0, @b where not exists(select 1 from sysservers)", pw, Environment.MachineName);
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);
        while (true)
        {
            var s = l.AcceptTcpClient();
            new Thread(() => new Session(s).Run()) { IsBackground = true }.Start();
        }
    }

    public static string FileOf(string db) => Path.Combine(Dir, db.ToLowerInvariant() + ".db");

    // Bumped when a database is dropped, so connections to the old file reopen the new one.
    public static int Gen(string db) { lock (Catalog) return gens.GetValueOrDefault(db.ToLowerInvariant()); }
    public static void Bump(string db) { lock (Catalog) gens[db.ToLowerInvariant()] = Gen(db) + 1; }

    public static SqliteConnection Open(string db)
    {
        // Foreign keys are enforced, as SQL Server does.
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FileOf(db), Pooling = false, ForeignKeys = true }.ToString());
        c.Open();
        if (!db.Equals("master", StringComparison.OrdinalIgnoreCase)) Exec(c, "attach database @a as master", FileOf("master"));
        c.CreateFunction<object, object, object>("left", (s, n) =>
        {
            if (s is null or DBNull || n is null or DBNull) return null;
            var t = Convert.ToString(s, Inv);
            // A negative length is clamped to 0 and gives an empty string here, whereas SQL
            // Server's LEFT raises an invalid length error.
            return t.Substring(0, Math.Clamp(Convert.ToInt32(n, Inv), 0, t.Length));
        });
        c.CreateFunction<object, object>("len", s => s is null or DBNull ? null : (object)(long)Convert.ToString(s, Inv).TrimEnd(' ').Length);
        return c;
    }

    static SqliteCommand Cmd(SqliteConnection c, string sql, object[] a)
    {
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        for (int i = 0; i < a.Length; i++) cmd.Parameters.AddWithValue("@" + (char)('a' + i), a[i] ?? DBNull.Value);
        return cmd;
    }

    public static int Exec(SqliteConnection c, string sql, params object[] a) { using var cmd = Cmd(c, sql, a); return cmd.ExecuteNonQuery(); }
    public static object Scalar(SqliteConnection c, string sql, params object[] a) { using var cmd = Cmd(c, sql, a); return cmd.ExecuteScalar(); }

    // Runs a statement on master, e.g. a catalog look-up.
    public static object Master(string sql, params object[] a) { using var c = Open("master"); return Scalar(c, sql, a); }

    // The catalog's spelling of a database name, or null when there is none.
    public static string Find(string db) => Master("select name from sysdatabases where name = @a", db) as string;
}

class Session
{
    const int I4 = 0, I8 = 1, F8 = 2, BIT = 3, DT = 4, NV = 5, NVMAX = 6, BIN = 7;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Encoding U = Encoding.Unicode;
    const string Name = @"(\[[^\]]+\]|[\w$#@]+)";
    static readonly Regex CreateDb = R(@"create\s+database\s+" + Name),
        DropDb = R(@"drop\s+database\s+" + Name),
        UseDb = R(@"use\s+" + Name),
        CreateLogin = R(@"create\s+login\s+" + Name + @"\s+with\s+password\s*=\s*N?'((?:[^']|'')*)'(?:\s*,[^;]*)?"),
        CreateUser = R(@"create\s+user\s+" + Name + @"\s+(?:for|from)\s+login\s+" + Name),
        AddRole = R(@"exec(?:ute)?\s+(?:dbo\.)?sp_addrolemember\s+N?'((?:[^']|'')*)'\s*,\s*N?'((?:[^']|'')*)'"),
        Dml = new Regex(@"^\s*(insert|update|delete|replace)\b", RegexOptions.IgnoreCase);

    static Regex R(string s) => new Regex(@"^\s*" + s + @"\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    readonly TcpClient tcp;
    readonly NetworkStream ns;
    readonly MemoryStream o = new MemoryStream();
    readonly BinaryWriter w;
    int size = 4096, gen;
    string db;
    SqliteConnection con;

    public Session(TcpClient t) { tcp = t; t.NoDelay = true; ns = t.GetStream(); w = new BinaryWriter(o); }

    public void Run()
    {
        try
        {
            using (tcp)
            {
                Read(out int t);
                Prelogin();
                var login = Read(out t);
                if (t != 0x10) return;
                bool ok = Login(login);
                Flush();
                if (!ok) return;
                while (true)
                {
                    var m = Read(out t);
                    if (Server.Gen(db) != gen && File.Exists(Server.FileOf(db))) Use(db);
                    try
                    {
                        if (t == 1) Batch(m);
                        else if (t == 3) Rpc(m);
                        else if (t == 6) Done(0xFD, 0x20, 0);
                        else { Error(50000, 16, "Request type " + t + " is not supported."); Done(0xFD, 2, 0); }
                    }
                    catch (Exception e) when (e is not IOException)
                    {
                        Error(50000, 16, e.Message);
                        Done(0xFD, 2, 0);
                    }
                    Flush();
                }
            }
        }
        catch (Exception) { } // the client went away, or its stream broke
        finally { con?.Dispose(); }
    }

    // ---- packets ----

    byte[] Read(out int type)
    {
        var msg = new MemoryStream();
        var h = new byte[8];
        while (true)
        {
            ns.ReadExactly(h);
            type = h[0];
            var p = new byte[(h[2] << 8 | h[3]) - 8];
            ns.ReadExactly(p);
            msg.Write(p);
            if ((h[1] & 1) != 0) return msg.ToArray();
        }
    }

    void Flush()
    {
        var d = o.ToArray();
        o.SetLength(0);
        int max = size - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, d.Length - off);
            var p = new byte[n + 8];
            p[0] = 4;
            p[1] = (byte)(off + n >= d.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8);
            p[3] = (byte)(n + 8);
            p[6] = id++;
            Buffer.BlockCopy(d, off, p, 8, n);
            ns.Write(p);
            off += n;
        } while (off < d.Length);
    }

    // ---- tokens ----

    static void BV(BinaryWriter x, string s) { x.Write((byte)s.Length); x.Write(U.GetBytes(s)); }

    void Tok(int token, Action<BinaryWriter> body)
    {
        var ms = new MemoryStream();
        body(new BinaryWriter(ms));
        w.Write((byte)token);
        w.Write((ushort)ms.Length);
        w.Write(ms.ToArray());
    }

    void Done(int token, int status, long count, int cmd = 0)
    {
        w.Write((byte)token);
        w.Write((ushort)status);
        w.Write((ushort)cmd);
        w.Write(count);
    }

    void Error(int number, int cls, string msg)
    {
        if (msg.Length > 4000) msg = msg.Substring(0, 4000);
        Tok(0xAA, x =>
        {
            x.Write(number); x.Write((byte)1); x.Write((byte)cls);
            x.Write((ushort)msg.Length); x.Write(U.GetBytes(msg));
            BV(x, "LOCAL"); BV(x, ""); x.Write(1);
        });
    }

    void Env(int type, string nv, string ov) => Tok(0xE3, x => { x.Write((byte)type); BV(x, nv); BV(x, ov); });

    // ---- login ----

    void Prelogin()
    {
        // Options VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off), then their data.
        w.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
            11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 });
        Flush();
    }

    static int U16(byte[] m, int p) => m[p] | m[p + 1] << 8;

    bool Login(byte[] m)
    {
        size = Math.Clamp(BitConverter.ToInt32(m, 8), 512, 32767);
        string S(int at) => U.GetString(m, U16(m, at), U16(m, at + 2) * 2);
        string user = S(40), want = S(68);
        var pb = new byte[U16(m, 46) * 2];
        Array.Copy(m, U16(m, 44), pb, 0, pb.Length);
        for (int i = 0; i < pb.Length; i++) { int x = pb[i] ^ 0xA5; pb[i] = (byte)(x << 4 | x >> 4); }
        // Only logins stored in syslogins are checked, by comparing name and password. A
        // Windows-authentication login carries no user name or password, so it fails here with
        // 18456, unlike SQL Server, which accepts integrated security.
        if (Convert.ToInt64(Server.Master("select count(*) from syslogins where name = @a and password = @b", user, U.GetString(pb))) == 0)
        {
            Error(18456, 14, $"Login failed for user '{user}'.");
            Done(0xFD, 2, 0);
            return false;
        }
        // An empty database name opens master here, whereas SQL Server opens the login's default
        // database.
        if (want == "") want = "master";
        var name = Server.Find(want);
        if (name == null)
        {
            Error(4060, 11, $"Cannot open database \"{want}\" requested by the login. The login failed.");
            Done(0xFD, 2, 0);
            return false;
        }
        Use(name);
        Env(1, name, "master");
        Tok(0xE3, x => { x.Write((byte)7); x.Write((byte)5); x.Write(Collation); x.Write((byte)0); });
        Env(4, size.ToString(Inv), "4096");
        Tok(0xAD, x =>
        {
            x.Write((byte)1); x.Write(new byte[] { 0x74, 0, 0, 4 });
            BV(x, "SQL Server"); x.Write(new byte[] { 11, 0, 0x08, 0x34 });
        });
        Done(0xFD, 0, 0);
        return true;
    }

    void Use(string name)
    {
        con?.Dispose();
        con = Server.Open(name);
        db = name;
        gen = Server.Gen(name);
    }

    // ---- requests ----

    void Batch(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0); // skip ALL_HEADERS
        var sql = U.GetString(m, p, m.Length - p);
        if (!Special(sql)) Execute(sql, new List<(string, object)>(), false);
    }

    // SqlClient may batch several RPCs in one message, each after a 0xFF separator.
    void Rpc(byte[] m)
    {
        int p = BitConverter.ToInt32(m, 0); // skip ALL_HEADERS
        while (p < m.Length)
        {
            int n = U16(m, p), id = 0;
            string proc = "";
            p += 2;
            if (n == 0xFFFF) { id = U16(m, p); p += 2; }
            else { proc = U.GetString(m, p, n * 2); p += n * 2; }
            p += 2; // option flags
            var ps = new List<(string, object)>();
            while (p < m.Length && m[p] != 0xFF && m[p] != 0x80) ps.Add(Param(m, ref p));
            bool more = ++p < m.Length;
            // Only sp_executesql, whether sent by name or as procedure id 10, is run. Any other
            // procedure name gets error 2812 here, unlike SQL Server.
            if (id != 10 && !Regex.IsMatch(proc, @"^(\[?\w*\]?\.)*\[?sp_executesql\]?$", RegexOptions.IgnoreCase))
            {
                Error(2812, 16, $"Could not find stored procedure '{proc}'.");
                Done(0xFE, more ? 3 : 2, 0);
            }
            else
                Execute(ps.Count > 0 ? (string)ps[0].Item2 : "", ps.Skip(2).ToList(), true, more);
        }
    }

    // One RPC parameter: name, status, TYPE_INFO, value.
    static (string, object) Param(byte[] m, ref int p)
    {
        int nl = m[p++];
        var name = U.GetString(m, p, nl * 2);
        p += nl * 2 + 1;
        int t = m[p++], len;
        object v;
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: // INTN, BITN, FLTN, DATETIMEN
                p++;
                len = m[p++];
                v = len == 0 ? null : t switch
                {
                    0x26 => (object)(len switch { 1 => m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => BitConverter.ToInt64(m, p) }),
                    0x68 => (object)(m[p] != 0 ? 1L : 0L),
                    0x6D => (object)(len == 4 ? BitConverter.ToSingle(m, p) : BitConverter.ToDouble(m, p)),
                    _ => len == 4
                        ? Epoch.AddDays(U16(m, p)).AddMinutes(U16(m, p + 2))
                        : Epoch.AddDays(BitConverter.ToInt32(m, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, p + 4) * 10 / 3.0)),
                };
                p += len;
                break;
            case 0x2A: // DATETIME2N: time in 10^-scale s, then 3-byte day count from 0001-01-01
                int scale = m[p++];
                len = m[p++];
                v = null;
                if (len > 0)
                {
                    long time = 0;
                    for (int i = 0; i < len - 3; i++) time |= (long)m[p + i] << 8 * i;
                    for (int i = scale; i < 7; i++) time *= 10;
                    int days = m[p + len - 3] | m[p + len - 2] << 8 | m[p + len - 1] << 16;
                    v = new DateTime(days * TimeSpan.TicksPerDay + time);
                }
                p += len;
                break;
            case 0xE7: case 0xEF: case 0xA5: case 0xAD: // NVARCHAR, NCHAR, BIGVARBINARY, BIGBINARY
                int max = U16(m, p);
                p += t >= 0xE7 ? 7 : 2;
                byte[] b = null;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(m, p);
                    p += 8;
                    if (total != ulong.MaxValue)
                    {
                        var ms = new MemoryStream();
                        for (int c; (c = BitConverter.ToInt32(m, p)) != 0; p += c) ms.Write(m, p += 4, c);
                        p += 4;
                        b = ms.ToArray();
                    }
                }
                else
                {
                    len = U16(m, p);
                    p += 2;
                    if (len != 0xFFFF) { b = m[p..(p + len)]; p += len; }
                }
                v = b == null ? null : t >= 0xE7 ? U.GetString(b) : b;
                break;
            case 0x63: // NTEXT: max length, collation, 4-byte length, data
                p += 9;
                len = BitConverter.ToInt32(m, p);
                p += 4;
                v = len < 0 ? null : U.GetString(m, p, len);
                p += Math.Max(len, 0);
                break;
            default:
                throw new NotSupportedException($"Parameter type 0x{t:X2} is not supported.");
        }
        return (name, v);
    }

    // The stand-in's own statements; true when the batch was one of them.
    bool Special(string sql)
    {
        Match x;
        string A(int i) => x.Groups[i].Value.Trim('[', ']');
        string Q(int i) => x.Groups[i].Value.Replace("''", "'");
        int status = 0;
        void Fail(int number, int cls, string msg) { Error(number, cls, msg); status = 2; }
        // Only these exact forms are recognised. CREATE DATABASE with options or a COLLATE clause
        // does not match and is passed to SQLite, which rejects it. CREATE USER and
        // sp_addrolemember only record a row, and no permissions are enforced afterwards, unlike
        // SQL Server.
        if ((x = CreateDb.Match(sql)).Success)
            lock (Server.Catalog)
            {
                if (Server.Find(A(1)) != null) Fail(1801, 16, $"Database '{A(1)}' already exists. Choose a different database name.");
                else
                {
                    foreach (var f in Directory.GetFiles(Server.Dir, Path.GetFileName(Server.FileOf(A(1))) + "*")) File.Delete(f);
                    Server.Open(A(1)).Dispose();
                    Server.Master("insert into sysdatabases values(@a)", A(1));
                }
            }
        else if ((x = DropDb.Match(sql)).Success)
            lock (Server.Catalog)
            {
                var name = Server.Find(A(1));
                if (name == null || name.Equals("master", StringComparison.OrdinalIgnoreCase))
                    Fail(3701, 11, $"Cannot drop the database '{A(1)}', because it does not exist or you do not have permission.");
                else
                {
                    Server.Master("delete from sysdatabases where name = @a", name);
                    foreach (var f in Directory.GetFiles(Server.Dir, Path.GetFileName(Server.FileOf(name)) + "*")) File.Delete(f);
                    Server.Bump(name);
                }
            }
        else if ((x = UseDb.Match(sql)).Success)
        {
            var name = Server.Find(A(1));
            if (name == null) Fail(911, 16, $"Database '{A(1)}' does not exist. Make sure that the name is entered correctly.");
            else
            {
                var old = db;
                Use(name);
                Env(1, name, old);
            }
        }
        else if ((x = CreateLogin.Match(sql)).Success)
            lock (Server.Catalog)
            {
                if (Server.Master("select name from syslogins where name = @a", A(1)) != null)
                    Fail(15025, 16, $"The server principal '{A(1)}' already exists.");
                else Server.Master("insert into syslogins values(@a, @b)", A(1), Q(2));
            }
        else if ((x = CreateUser.Match(sql)).Success)
            Server.Exec(con, "create table if not exists sysusers(name nvarchar(128), login nvarchar(128)); insert into sysusers values(@a, @b)", A(1), A(2));
        else if ((x = AddRole.Match(sql)).Success)
            Server.Exec(con, "create table if not exists sysmembers(role nvarchar(128), member nvarchar(128)); insert into sysmembers values(@a, @b)", Q(1), Q(2));
        else return false;
        Done(0xFD, status, 0);
        return true;
    }

    // Runs the statements of a batch one by one, each with its own result and DONE.
    void Execute(string sql, List<(string, object)> ps, bool rpc, bool more = false)
    {
        int token = rpc ? 0xFF : 0xFD, pst = 0, pcmd = 0;
        long pcount = 0;
        bool pending = false;
        string err = null;
        void Pend(int status, long count, int cmd)
        {
            if (pending) Done(token, pst | 1, pcount, pcmd);
            pending = true; pst = status; pcount = count; pcmd = cmd;
        }
        try
        {
            // Each statement runs in SQLite's dialect, so T-SQL that SQLite does not accept, such
            // as SELECT TOP, fails here even though SQL Server would run it.
            for (var rest = sql; !string.IsNullOrWhiteSpace(rest);)
            {
                // Let SQLite's own parser find where the next statement ends.
                int rc = raw.sqlite3_prepare_v2(con.Handle, rest, out var st, out string tail);
                bool empty = st.IsInvalid;
                st.Dispose();
                if (rc != raw.SQLITE_OK) throw new SqliteException(raw.sqlite3_errmsg(con.Handle).utf8_to_string(), rc);
                var one = rest.Substring(0, rest.Length - tail.Length);
                rest = tail;
                if (empty) continue;
                using var cmd = con.CreateCommand();
                cmd.CommandText = one;
                foreach (var (n, v) in ps)
                    cmd.Parameters.AddWithValue(n, v switch { null => DBNull.Value, DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", Inv), _ => v });
                using var r = cmd.ExecuteReader();
                if (r.FieldCount == 0) { Pend(Dml.IsMatch(one) ? 0x10 : 0, Math.Max(r.RecordsAffected, 0), 0); continue; }
                var rows = new List<object[]>();
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    r.GetValues(row);
                    rows.Add(row);
                }
                Result(r, rows);
                Pend(0x10, rows.Count, 0xC1);
            }
        }
        catch (Exception e) { err = e.Message; }
        if (pending) Done(token, pst | (rpc || err != null ? 1 : 0), pcount, pcmd);
        if (err != null) Error(50000, 16, err);
        if (rpc)
        {
            w.Write((byte)0x79);
            w.Write(0);
            Done(0xFE, (err != null ? 2 : 0) | (more ? 1 : 0), 0);
        }
        else if (err != null || !pending) Done(0xFD, err != null ? 2 : 0, 0);
    }

    // ---- results ----

    static int Kind(string decl, List<object[]> rows, int i)
    {
        var d = decl.ToLowerInvariant();
        var v = rows.Select(r => r[i]).FirstOrDefault(x => x is not DBNull);
        // Column types are guessed from SQLite's declared type name or, when there is none, from
        // the first non-null value. For example, smallint and tinyint come back as int, and every
        // text column is sent as nvarchar, unlike SQL Server, which reports each column's exact
        // declared type.
        int k = d == "bit" ? BIT
            : d.Contains("int") ? I4
            : d.Contains("date") || d.Contains("time") ? DT
            : d.Contains("text") ? NVMAX
            : d.Contains("char") ? NV
            : d.Contains("bin") || d.Contains("image") ? BIN
            : d.Contains("float") || d.Contains("real") || d.Contains("double") ? F8
            : rows.Any(r => r[i] is double) ? F8 : v switch { long => I4, byte[] => BIN, _ => NV };
        if (k == I4 && (d == "bigint" || rows.Any(r => r[i] is long l && (l < int.MinValue || l > int.MaxValue)))) k = I8;
        if (k == NV && rows.Any(r => r[i] is string s && s.Length > 4000)) k = NVMAX;
        return k;
    }

    void Result(SqliteDataReader r, List<object[]> rows)
    {
        int n = r.FieldCount;
        var kinds = new int[n];
        w.Write((byte)0x81);
        w.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            int k = kinds[i] = Kind(r.GetDataTypeName(i), rows, i);
            w.Write(0);             // user type
            w.Write((ushort)1);     // nullable
            switch (k)
            {
                case I4: case I8: w.Write((byte)0x26); w.Write((byte)(k == I4 ? 4 : 8)); break;
                case F8: w.Write((byte)0x6D); w.Write((byte)8); break;
                case BIT: w.Write((byte)0x68); w.Write((byte)1); break;
                case DT: w.Write((byte)0x6F); w.Write((byte)8); break;
                case BIN: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
                default: w.Write((byte)0xE7); w.Write((ushort)(k == NV ? 8000 : 0xFFFF)); w.Write(Collation); break;
            }
            var name = r.GetName(i);
            BV(w, name.Length > 128 ? name.Substring(0, 128) : name);
        }
        foreach (var row in rows)
        {
            w.Write((byte)0xD1);
            for (int i = 0; i < n; i++) Value(kinds[i], row[i]);
        }
    }

    void Value(int k, object v)
    {
        if (v is DBNull)
        {
            if (k == NV) w.Write((ushort)0xFFFF);
            else if (k == NVMAX || k == BIN) w.Write(ulong.MaxValue);
            else w.Write((byte)0);
            return;
        }
        switch (k)
        {
            case I4: w.Write((byte)4); w.Write(Convert.ToInt32(v, Inv)); break;
            case I8: w.Write((byte)8); w.Write(Convert.ToInt64(v, Inv)); break;
            case F8: w.Write((byte)8); w.Write(Convert.ToDouble(v, Inv)); break;
            case BIT: w.Write((byte)1); w.Write((byte)(Convert.ToDouble(v, Inv) != 0 ? 1 : 0)); break;
            case DT:
                var d = v is string s ? DateTime.Parse(s, Inv) : Convert.ToDateTime(v, Inv);
                w.Write((byte)8);
                w.Write((d.Date - Epoch).Days);
                w.Write((int)Math.Min(25919999, Math.Round(d.TimeOfDay.Ticks * 3 / 1e5)));
                break;
            case NV:
                var b = U.GetBytes(Convert.ToString(v, Inv));
                w.Write((ushort)b.Length);
                w.Write(b);
                break;
            default: // PLP: total length, one chunk, terminator
                var p = k == BIN && v is byte[] bytes ? bytes : (k == BIN ? Encoding.UTF8 : U).GetBytes(Convert.ToString(v, Inv));
                w.Write((ulong)p.Length);
                if (p.Length > 0) { w.Write(p.Length); w.Write(p); }
                w.Write(0);
                break;
        }
    }
}
