// A stand-in for Microsoft SQL Server, for this project's tests and runs on Linux: it is NOT a
// database server. It speaks just enough TDS 7.4 on 127.0.0.1 for Mono's System.Data.SqlClient
// (PRELOGIN without TLS, LOGIN7 with SQL logins, SQL batches, parameterised commands as RPC of
// sp_executesql, prepared ones as sp_prepexec/sp_execute/sp_unprepare, stored procedures called by
// RPC, SqlBulkCopy's metadata batch, "insert bulk" and BULK LOAD, RESETCONNECTION, ATTENTION) and
// answers the statements the project sends: plain SELECT/INSERT/UPDATE/DELETE/CREATE TABLE/VIEW
// rewritten for SQLite, SELECT ... INTO, ALTER TABLE ... DROP COLUMN, sp_rename of a column, plus
// the catalogue queries and procedures the DataTransfer form uses (sys.objects, sys.databases,
// master_files, CreateTableScript, sp_helptext, sp_renamedb ...). Each database is one SQLite file
// (Mono.Data.Sqlite) in the data folder; #tables belong to their connection, in its own tempdb file
// (data folder/tempdb/), gone when the connection ends or is reset.
//
//   mono SqlServer.exe [port=1433] [dataFolder=./sqlserver-data] [seed.sql]
//
// The seed script runs only when the data folder holds no database but master. Login: sa with
// password Stand1n!Pass (CREATE LOGIN / ALTER LOGIN ... WITH PASSWORD change the list). Stops on
// SIGTERM, on a "quit" line on stdin, or at EOF when stdin is a pipe. A procedure's body runs with
// its parameters bound (by name from an RPC, in order from an EXEC). Not implemented: other RPC
// requests, output parameters of procedures, transactions, other forms of ALTER TABLE and
// sp_rename, indexes; functions and triggers are kept as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Unix.Native;
using static SqlServerStandIn.Lexer;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        var e = new Engine(args.Length > 1 ? args[1] : "sqlserver-data");
        if (args.Length > 2 && e.IsEmpty) e.RunScript(File.ReadAllText(args[2]));
        var l = new TcpListener(IPAddress.Loopback, port);
        try { l.Start(); }
        catch (SocketException x) { Console.Error.WriteLine("SqlServer stand-in: cannot listen on 127.0.0.1:" + port + ": " + x.Message); return 2; }
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + port + ", data in " + e.Data);
        new Thread(() => Stdin(l)) { IsBackground = true }.Start();
        try
        {
            while (true)
            {
                var c = l.AcceptTcpClient();
                new Thread(() => new Tds(e, c).Run()) { IsBackground = true }.Start();
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        return 0;
    }

    static void Stdin(TcpListener l)
    {
        bool pipe = Syscall.fstat(0, out Stat st) == 0 && (st.st_mode & FilePermissions.S_IFMT) == FilePermissions.S_IFIFO;
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") { }
        if (line == null && !pipe) return; // /dev/null or a terminal: keep serving
        Console.WriteLine("SqlServer stand-in stopping");
        l.Stop();
        Environment.Exit(0);
    }
}

// Token writer (little-endian, UTF-16 strings).
class W
{
    public MemoryStream M = new MemoryStream();
    public void B(int x) => M.WriteByte((byte)x);
    public void U16(int x) { B(x); B(x >> 8); }
    public void U32(long x) { U16((int)x); U16((int)(x >> 16)); }
    public void U64(long x) { U32(x); U32(x >> 32); }
    public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
    public void BStr(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsStr(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void Done(int status, int cmd, long count, int token = 0xFD) { B(token); U16(status); U16(cmd); U64(count); }
    public void Env(int type, string nv, string ov) { B(0xE3); U16(3 + 2 * (nv.Length + ov.Length)); B(type); BStr(nv); BStr(ov); }
    public void Error(int no, int cls, string msg)
    {
        B(0xAA); U16(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * Tds.Server.Length + 1 + 4);
        U32(no); B(1); B(cls); UsStr(msg); BStr(Tds.Server); B(0); U32(1);
    }
}

class Tds
{
    public const string Server = "STANDIN";
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    readonly Engine E; readonly TcpClient C; NetworkStream N; readonly Session S = new Session(); byte packetId;

    public Tds(Engine e, TcpClient c) { E = e; C = c; }

    public void Run()
    {
        try
        {
            using (C)
            {
                N = C.GetStream();
                while (true)
                {
                    var m = Read(out byte type, out byte status);
                    if (m == null || !Handle(type, status, m)) return;
                }
            }
        }
        catch (IOException) { }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
        finally { E.DropTemp(S); }
    }

    byte[] Read(out byte type, out byte status)
    {
        var ms = new MemoryStream(); var h = new byte[8]; type = status = 0; bool first = true;
        while (true)
        {
            if (!Fill(h)) return null;
            if (first) { type = h[0]; status = h[1]; first = false; }
            var b = new byte[((h[2] << 8) | h[3]) - 8];
            if (!Fill(b)) return null;
            ms.Write(b, 0, b.Length);
            if ((h[1] & 1) != 0) return ms.ToArray();
        }
    }

    bool Fill(byte[] b)
    {
        for (int o = 0; o < b.Length;) { int k = N.Read(b, o, b.Length - o); if (k <= 0) return false; o += k; }
        return true;
    }

    void Send(W w)
    {
        var d = w.M.ToArray(); int o = 0;
        do
        {
            int n = Math.Min(4088, d.Length - o); var p = new byte[n + 8];
            p[0] = 0x04; p[1] = (byte)(o + n == d.Length ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
            p[6] = ++packetId; Array.Copy(d, o, p, 8, n); N.Write(p, 0, p.Length); o += n;
        } while (o < d.Length);
    }

    bool Handle(byte type, byte status, byte[] m)
    {
        var w = new W();
        switch (type)
        {
            case 0x12: // PRELOGIN: VERSION, ENCRYPTION=NOT_SUP, INSTOPT, MARS
                w.Bytes(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                break;
            case 0x10: if (!Login(m, w)) { Send(w); return false; } break;
            case 0x01: case 0x03: // SQL batch or RPC: ALL_HEADERS, then the text or the call
                if ((status & 0x18) != 0) { S.Db = S.LoginDb; E.DropTemp(S); }
                int hl = m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
                if (hl < 0 || hl > m.Length) hl = 0;
                if (type == 0x03) Rpc(m, hl, w);
                else Results(E.RunBatch(S, Encoding.Unicode.GetString(m, hl, m.Length - hl)), w);
                break;
            case 0x06: w.Done(0x20, 0, 0); break; // ATTENTION: the batch already ended
            case 0x07: Bulk(m, w); break;
            default:
                w.Error(50000, 16, "The SQL Server stand-in does not support TDS request type 0x" + type.ToString("X2") + " (transactions are not implemented).");
                w.Done(0x02, 0, 0); break;
        }
        Send(w);
        return true;
    }

    // RPC: sp_executesql (ProcID 10: @stmt, @params, values), sp_prepexec (13: @handle OUTPUT,
    // @params, @stmt, values), sp_execute (12: @handle, values), sp_unprepare (15: @handle), or a
    // stored procedure by its name (values). The statement runs as a batch, the procedure as an
    // EXEC, with the values bound by their names; sp_prepexec keeps its statement by a new handle.
    void Rpc(byte[] m, int p, W w)
    {
        int nl = m[p] | m[p + 1] << 8, id = nl == 0xFFFF ? m[p + 2] | m[p + 3] << 8 : 0, handle = 0;
        string proc = nl == 0xFFFF ? null : Encoding.Unicode.GetString(m, p + 2, 2 * nl), stmt = null;
        p += nl == 0xFFFF ? 6 : 4 + 2 * nl; // name or ProcID, option flags
        var ps = new List<KeyValuePair<string, object>>();
        try
        {
            if (proc == null && Array.IndexOf(new[] { 10, 12, 13, 15 }, id) < 0) throw new SqlErr(50000, "The SQL Server stand-in does not run RPC procedure id " + id + ".");
            while (p < m.Length) // name, status flags, TYPE_INFO, value
            {
                string name = Encoding.Unicode.GetString(m, p + 1, 2 * m[p]).ToLowerInvariant(); p += 2 + 2 * m[p];
                ps.Add(new KeyValuePair<string, object>(name, Value(m, ref p)));
            }
            if ((id == 12 || id == 15) && !S.Prepared.TryGetValue(handle = Convert.ToInt32(ps[0].Value), out stmt)) throw new SqlErr(8179, "Could not find prepared statement with handle " + handle + ".");
            if (id == 13) S.Prepared[handle = S.Prepared.Keys.DefaultIfEmpty(0).Max() + 1] = stmt = (string)ps[2].Value;
            if (id == 15) { S.Prepared.Remove(handle); stmt = ""; }
        }
        catch (SqlErr e) { w.Error(e.No, e.Cls, e.Message); w.Done(2, 0, 0, 0xFE); return; }
        var vs = ps.Skip(proc != null ? 0 : id == 10 ? 2 : id == 13 ? 3 : 1).GroupBy(x => x.Key).ToDictionary(g => g.Key, g => g.Last().Value);
        var rs = E.RunBatch(S, proc != null ? "EXEC " + proc : id == 10 ? (string)ps.FirstOrDefault().Value : stmt, vs);
        Results(rs, w, 0xFF);
        w.B(0x79); w.U32(0); // RETURNSTATUS
        if (id == 13) { w.B(0xAC); w.U16(0); w.BStr("@handle"); w.B(1); w.U32(0); w.U16(0); w.B(0x26); w.B(4); w.B(4); w.U32(handle); } // RETURNVALUE
        w.Done(rs.Any(r => r.Err != null) ? 2 : 0, 0xE0, 0, 0xFE); // DONEPROC
    }

    // BULK LOAD (after "insert bulk T (...)"): COLMETADATA, a ROW token per row, then DONE.
    void Bulk(byte[] m, W w)
    {
        var names = new List<string>(); var types = new List<int[]>(); var rows = new List<object[]>(); int p = 3;
        try
        {
            for (int i = 0; i < (m[1] | m[2] << 8); i++) // UserType, Flags, TYPE_INFO, name
            {
                p += 6; types.Add(Type(m, ref p));
                names.Add(Encoding.Unicode.GetString(m, p + 1, 2 * m[p])); p += 1 + 2 * m[p];
            }
            while (p < m.Length && m[p] == 0xD1)
            {
                var row = new object[types.Count]; p++;
                for (int i = 0; i < row.Length; i++) row[i] = Value(m, ref p, types[i]);
                rows.Add(row);
            }
        }
        catch (SqlErr e) { w.Error(e.No, e.Cls, e.Message); w.Done(2, 0, 0); return; }
        Results(E.Run(S, res => E.BulkLoad(S, names, rows, res)), w);
    }

    static object Value(byte[] m, ref int p) { var ti = Type(m, ref p); return Value(m, ref p, ti); }

    // TYPE_INFO as SqlClient sends it: type, scale (or length), max length, kind (1 chars, 2 binary, 3 text).
    static int[] Type(byte[] m, ref int p)
    {
        int ty = m[p++], scale = 0, max = 0;
        if (Array.IndexOf(new[] { 0xE7, 0xEF, 0xA7, 0xAF, 0x63, 0x23, 0x26, 0x68, 0x6D, 0x6A, 0x6C, 0x6E, 0x6F, 0x28, 0x2A, 0xA5, 0xAD, 0x22 }, ty) < 0)
            throw new SqlErr(50000, "The SQL Server stand-in does not support values of TDS type 0x" + ty.ToString("X2") + ".");
        int kind = ty == 0xE7 || ty == 0xEF || ty == 0xA7 || ty == 0xAF ? 1 : ty == 0xA5 || ty == 0xAD ? 2 : ty == 0x63 || ty == 0x23 || ty == 0x22 ? 3 : 0;
        if (kind == 1 || kind == 2) { max = m[p] | m[p + 1] << 8; p += kind == 1 ? 7 : 2; } // max length (0xFFFF: PLP), collation
        else if (kind == 3) p += ty == 0x22 ? 4 : 9;                                 // NTEXT, TEXT, IMAGE
        else if (ty == 0x6A || ty == 0x6C) { scale = m[p + 2]; p += 3; }            // DECIMALN, NUMERICN: length, precision, scale
        else if (ty != 0x28) scale = m[p++];                                         // INTN, BITN, FLTN, MONEYN, DATETIMEN: length; DATETIME2N: scale
        return new[] { ty, scale, max, kind };
    }

    // One value of the given TYPE_INFO; NULL gives null. Dates go as text (as SQLite keeps them),
    // decimals and money as double (as the DECIMAL columns are kept).
    static object Value(byte[] m, ref int p, int[] ti)
    {
        int ty = ti[0], scale = ti[1], max = ti[2];
        bool chars = ti[3] == 1, bin = ti[3] == 2, text = ti[3] == 3;
        var b = new MemoryStream();
        if (max == 0xFFFF)
        {
            if (BitConverter.ToInt64(m, p) == -1) { p += 8; return null; }
            for (p += 8; BitConverter.ToInt32(m, p) > 0; p += 4 + BitConverter.ToInt32(m, p)) b.Write(m, p + 4, BitConverter.ToInt32(m, p));
            p += 4;
        }
        else
        {
            int n = text ? BitConverter.ToInt32(m, p) : chars || bin ? m[p] | m[p + 1] << 8 : m[p];
            p += text ? 4 : chars || bin ? 2 : 1;
            if (text ? n == -1 : chars || bin ? n == 0xFFFF : n == 0) return null;
            b.Write(m, p, n); p += n;
        }
        var v = b.ToArray(); var x = new byte[16]; Array.Copy(v, x, Math.Min(16, v.Length));
        switch (ty)
        {
            case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(v);
            case 0xA7: case 0xAF: case 0x23: return Encoding.GetEncoding(1252).GetString(v);
            case 0x26: return v.Length == 1 ? v[0] : v.Length == 2 ? BitConverter.ToInt16(v, 0) : v.Length == 4 ? BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
            case 0x68: return v[0] != 0;
            case 0x6D: return v.Length == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
            case 0x6A: case 0x6C: Array.Copy(v, 1, x, 0, v.Length - 1); return (double)new decimal(BitConverter.ToInt32(x, 0), BitConverter.ToInt32(x, 4), BitConverter.ToInt32(x, 8), v[0] == 0, (byte)scale);
            case 0x6E: return (v.Length == 4 ? BitConverter.ToInt32(v, 0) : (long)BitConverter.ToInt32(v, 0) << 32 | BitConverter.ToUInt32(v, 4)) / 10000.0;
            case 0x6F: return Date(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3)));
            case 0x28: case 0x2A: // DATEN, DATETIME2N: time in 10^-scale s (length - 3 bytes), then days since 0001-01-01
                Array.Clear(x, 0, 16); Array.Copy(v, x, v.Length - 3);
                return Date(new DateTime(1, 1, 1).AddDays(v[v.Length - 3] | v[v.Length - 2] << 8 | v[v.Length - 1] << 16).AddTicks(BitConverter.ToInt64(x, 0) * (long)Math.Pow(10, 7 - scale)));
            default: return v; // BIGVARBINARY, BIGBINARY, IMAGE
        }
    }

    static string Date(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);

    static string Str(byte[] m, int at) => Encoding.Unicode.GetString(m, m[at] | m[at + 1] << 8, 2 * (m[at + 2] | m[at + 3] << 8));

    bool Login(byte[] m, W w)
    {
        string user = Str(m, 40), db = Str(m, 68);
        int po = m[44] | m[45] << 8, pl = 2 * (m[46] | m[47] << 8);
        var pw = new byte[pl];
        for (int i = 0; i < pl; i++) { int b = m[po + i] ^ 0xA5; pw[i] = (byte)((b << 4 | b >> 4) & 0xFF); }
        if ((m[80] | m[81] << 8) > 0 || user.Length == 0)
        { w.Error(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication."); w.Done(2, 0, 0); return false; }
        if (!E.Login(user, Encoding.Unicode.GetString(pw)))
        { w.Error(18456, 14, "Login failed for user '" + user + "'."); w.Done(2, 0, 0); return false; }
        string name = E.DbName(db.Length == 0 ? "master" : db);
        if (name == null)
        {
            w.Error(4060, 11, "Cannot open database \"" + db + "\" requested by the login. The login failed.");
            w.Error(18456, 14, "Login failed for user '" + user + "'."); w.Done(2, 0, 0); return false;
        }
        S.Db = S.LoginDb = name; S.User = user;
        w.Env(1, name, "master");
        w.B(0xE3); w.U16(8); w.B(7); w.B(5); w.Bytes(Collation); w.B(0);
        w.Env(2, "us_english", "");
        w.Env(4, BitConverter.ToUInt32(m, 8).ToString(CultureInfo.InvariantCulture), "4096");
        const string prog = "Microsoft SQL Server";
        w.B(0xAD); w.U16(1 + 4 + 1 + 2 * prog.Length + 4); w.B(1); w.Bytes(new byte[] { 0x74, 0, 0, 4 }); w.BStr(prog); w.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        w.Done(0, 0, 0);
        return true;
    }

    // Type codes: 0 NVARCHAR, 1 INT, 2 BIGINT, 3 FLOAT, 4 BIT, 5 DATETIME, 6 VARBINARY.
    static readonly byte[][] Meta = { new byte[] { 0xE7, 0x40, 0x1F, 9, 4, 0xD0, 0, 0x34 }, new byte[] { 0x26, 4 }, new byte[] { 0x26, 8 },
        new byte[] { 0x6D, 8 }, new byte[] { 0x68, 1 }, new byte[] { 0x6F, 8 }, new byte[] { 0xA5, 0x40, 0x1F } };
    static readonly string[] Decls = { "TEXT", "INTEGER", "-", "DOUBLE", "BIT", "DATETIME", "BLOB" };

    static int Kind(object v) => v is long || v is int ? 1 : v is double || v is float ? 3 : v is bool ? 4 : v is DateTime ? 5 : v is byte[] ? 6 : 0;

    // A batch's results end with DONE (0xFD); an RPC's with DONEINPROC (0xFF), more following.
    static void Results(List<Result> rs, W w, int done = 0xFD)
    {
        if (rs.Count == 0 && done == 0xFD) w.Done(0, 0, 0);
        for (int k = 0; k < rs.Count; k++)
        {
            var r = rs[k]; int more = k < rs.Count - 1 || done == 0xFF ? 1 : 0;
            if (r.Err != null) { w.Error(r.Err.No, r.Err.Cls, r.Err.Message); w.Done(2 | more, 0, 0, done); }
            else if (r.EnvDb != null) { w.Env(1, r.EnvDb, "master"); w.Done(more, 0, 0, done); }
            else if (r.Names == null) w.Done((r.Count >= 0 ? 0x10 : 0) | more, 0, Math.Max(0, r.Count), done);
            else { Rows(r, w); w.Done(0x10 | more, 0xC1, r.Rows.Count, done); }
        }
    }

    // Column types follow the values (SQLite's types are per value); a column without values
    // takes its declared type.
    static void Rows(Result r, W w)
    {
        int n = r.Names.Count; var ty = new int[n]; var max = new bool[n];
        for (int i = 0; i < n; i++)
        {
            var vs = r.Rows.Select(x => x[i]).Where(v => v != null).ToList(); var k = vs.Select(Kind).Distinct().ToList();
            if (k.Count == 2 && k.Contains(1) && k.Contains(3)) k.Remove(1);
            string d = (r.Decl[i] ?? "").ToUpperInvariant();
            ty[i] = k.Count > 1 ? 0 : k.Count == 1 ? k[0] : Math.Max(0, Array.IndexOf(Decls, d == "INT" ? "INTEGER" : d));
            if (ty[i] == 1 && vs.Any(v => Convert.ToInt64(v) != (int)Convert.ToInt64(v))) ty[i] = 2;
            max[i] = ty[i] == 0 && vs.Any(v => Text(v).Length > 4000) || ty[i] == 6 && vs.Any(v => ((byte[])v).Length > 8000);
        }
        w.B(0x81); w.U16(n);
        for (int i = 0; i < n; i++)
        {
            w.U32(0); w.U16(1); var m = Meta[ty[i]];
            if (max[i]) { w.B(m[0]); w.U16(0xFFFF); w.Bytes(m.Skip(3).ToArray()); } else w.Bytes(m);
            w.BStr(r.Names[i]);
        }
        foreach (var row in r.Rows)
        {
            w.B(0xD1);
            for (int i = 0; i < n; i++)
            {
                var v = row[i]; int t = ty[i];
                if (t == 0 || t == 6)
                {
                    var b = v == null ? null : v is byte[] bb ? bb : Encoding.Unicode.GetBytes(Text(v));
                    if (max[i]) { if (b == null) w.U64(-1); else { w.U64(b.Length); if (b.Length > 0) { w.U32(b.Length); w.Bytes(b); } w.U32(0); } }
                    else if (b == null) w.U16(0xFFFF); else { w.U16(b.Length); w.Bytes(b); }
                    continue;
                }
                w.B(v == null ? 0 : Meta[t][1]);
                if (v == null) continue;
                if (t == 1) w.U32(Convert.ToInt64(v));
                else if (t == 2) w.U64(Convert.ToInt64(v));
                else if (t == 3) w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                else if (t == 4) w.B((bool)v ? 1 : 0);
                else
                {
                    var dt = (DateTime)v; long days = (long)(dt.Date - new DateTime(1900, 1, 1)).TotalDays, ticks = (long)Math.Round(dt.TimeOfDay.TotalMilliseconds * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.U32(days); w.U32(ticks);
                }
            }
        }
    }

    static string Text(object v) => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
        : v is bool b ? (b ? "1" : "0") : v is byte[] x ? "0x" + BitConverter.ToString(x).Replace("-", "") : Convert.ToString(v, CultureInfo.InvariantCulture);
}
