// Runs T-SQL batches against the SQLite files in the data folder. One file per database
// (<name>.db); each keeps its own catalogue in __objects (name, type, CREATE text), from which
// sys.objects, OBJECT_ID, INFORMATION_SCHEMA, sp_helptext and CreateTableScript are answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using static SqlServerStandIn.Lexer;

namespace SqlServerStandIn;

class Result
{
    public List<string> Names, Decl; public List<object[]> Rows;
    public long Count = -1; public string EnvDb; public SqlErr Err;
}

// Temp: the file of the session's tempdb (its #tables); Bulk: the table of its last "insert bulk";
// Prepared: statements by the handle sp_prepexec gave them.
class Session
{
    public string Db, LoginDb, User, Temp; public object Identity; public Dictionary<string, object> Params; public string[] Bulk;
    public Dictionary<int, string> Prepared = new Dictionary<int, string>();
}

class Obj { public long Id; public string Name, Type, Def; }

class Engine
{
    public const string Version = "Microsoft SQL Server stand-in 15.0 (TDS 7.4, SQLite storage)";
    public readonly string Data, Files;
    public readonly object Gate = new object();
    Session Cur; // the session whose batch runs (under Gate), for its tempdb
    readonly HashSet<string> SingleUser = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // ALTER DATABASE ... SET SINGLE_USER
    public const string DefaultPassword = "Stand1n!Pass";

    public Engine(string data)
    {
        Data = Path.GetFullPath(data); Files = Path.Combine(Data, "files") + "/";
        Directory.CreateDirectory(Files);
        if (DbPath("master") == null) CreateDb("master");
    }

    public bool IsEmpty => Directory.GetFiles(Data, "*.db").Length <= 1;

    public string DbPath(string name)
    {
        if (!Eq(name, "tempdb")) return string.IsNullOrEmpty(name) ? null : Directory.GetFiles(Data, "*.db").FirstOrDefault(f => Eq(Path.GetFileNameWithoutExtension(f), name));
        // Each session gets its own tempdb file. So ## global temporary tables, and any table made
        // in tempdb, are seen only by that session and are lost when DropTemp deletes the file. In
        // SQL Server, tempdb is shared by all sessions.
        if (Cur != null && Cur.Temp == null) CreateDb("tempdb", Cur.Temp = Path.Combine(Directory.CreateDirectory(Path.Combine(Data, "tempdb")).FullName, Guid.NewGuid().ToString("N") + ".db"));
        return Cur?.Temp;
    }

    public string DbName(string name) { var p = DbPath(name); return p == null ? null : Eq(name, "tempdb") ? "tempdb" : Path.GetFileNameWithoutExtension(p); }

    // A session's temporary tables end with its connection, or when a pooled connection is reset.
    public void DropTemp(Session s)
    {
        lock (Gate) if (s.Temp != null) { File.Delete(s.Temp); s.Temp = null; }
    }

    SqliteConnection Open(string db)
    {
        var p = DbPath(db) ?? throw new SqlErr(911, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
        var c = new SqliteConnection("Data Source=" + p); c.Open();
        Exec(c, "PRAGMA foreign_keys = ON");
        return c;
    }

    static int Exec(SqliteConnection c, string sql, params object[] ps)
    {
        using (var cmd = Cmd(c, sql, ps)) return cmd.ExecuteNonQuery();
    }

    static SqliteCommand Cmd(SqliteConnection c, string sql, params object[] ps)
    {
        var cmd = c.CreateCommand(); cmd.CommandText = sql;
        for (int i = 0; i < ps.Length; i++) cmd.Parameters.Add(ps[i] as SqliteParameter ?? new SqliteParameter("@p" + i, ps[i] ?? DBNull.Value));
        return cmd;
    }

    static object Scalar(SqliteConnection c, string sql, params object[] ps) { using (var cmd = Cmd(c, sql, ps)) return cmd.ExecuteScalar(); }

    void CreateDb(string name, string file = null)
    {
        if (name.Length == 0 || name.Length > 128 || name.IndexOfAny("/\\\0".ToCharArray()) >= 0 || name.StartsWith("."))
            throw new SqlErr(102, "Incorrect syntax near '" + name + "'.");
        // Ids: master is 1, each session's tempdb is 2, and new databases start at 5. No model or
        // msdb database exists. Dbs reads only the data folder's top-level files, so sys.databases
        // lists neither tempdb nor those two, unlike SQL Server.
        long id = name == "master" ? 1 : file != null ? 2 : Math.Max(4, Dbs().Max(d => d.Value)) + 1;
        using (var c = new SqliteConnection("Data Source=" + (file ?? Path.Combine(Data, name + ".db"))))
        {
            c.Open();
            Exec(c, "CREATE TABLE __objects(object_id INTEGER PRIMARY KEY, name TEXT COLLATE NOCASE, type TEXT, type_desc TEXT, create_date DATETIME, definition TEXT)");
            Exec(c, "PRAGMA user_version = " + id);
            if (name != "master") return;
            Exec(c, "CREATE TABLE __logins(name TEXT COLLATE NOCASE PRIMARY KEY, password TEXT)");
            Exec(c, "INSERT INTO __logins VALUES('sa', @p0)", DefaultPassword);
        }
    }

    // Database name -> database_id (kept in the file's user_version, so a rename keeps it).
    List<KeyValuePair<string, long>> Dbs()
    {
        var r = new List<KeyValuePair<string, long>>();
        foreach (var f in Directory.GetFiles(Data, "*.db"))
            using (var c = new SqliteConnection("Data Source=" + f)) { c.Open(); r.Add(new KeyValuePair<string, long>(Path.GetFileNameWithoutExtension(f), (long)Scalar(c, "PRAGMA user_version"))); }
        return r.OrderBy(x => x.Value).ToList();
    }

    public bool Login(string user, string password)
    {
        // Passwords are kept and compared as plain text in __logins. New logins get no password
        // policy check from this code.
        lock (Gate) using (var c = Open("master")) return password != null && password == Scalar(c, "SELECT password FROM __logins WHERE name = @p0", user) as string;
    }

    // ps: an RPC's parameters (lower-case names with '@'), bound by every statement of the text.
    public List<Result> RunBatch(Session s, string text, Dictionary<string, object> ps = null) =>
        Run(s, res => { s.Params = ps; foreach (var st in Split(text)) Exec(s, st, res); });

    public List<Result> Run(Session s, Action<List<Result>> work)
    {
        var res = new List<Result>();
        lock (Gate)
            try { Cur = s; work(res); }
            catch (SqlErr e) { res.Add(new Result { Err = e }); }
            catch (SqliteException e) { res.Add(new Result { Err = Map(e) }); }
            catch (Exception e) { res.Add(new Result { Err = new SqlErr(50000, e.Message) }); }
        return res;
    }

    // The seed: batches separated by GO lines, run as a client would send them.
    public void RunScript(string text)
    {
        var s = new Session { Db = "master", LoginDb = "master", User = "sa" };
        foreach (var batch in Regex.Split(text, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            foreach (var r in RunBatch(s, batch).Where(r => r.Err != null))
                throw new Exception("seed failed (" + r.Err.No + "): " + r.Err.Message + "\n" + batch.Trim());
    }

    // SQLite's message -> SQL Server's number and text ({1}, {2}: the message's captures).
    static readonly string[][] Errors = {
        new[] { "^no such table: (.*)", "208", "Invalid object name '{1}'." },
        new[] { "^no such column: (.*)", "207", "Invalid column name '{1}'." },
        new[] { "^near \"(.*)\": syntax error", "102", "Incorrect syntax near '{1}'." },
        new[] { "^no such function: (.*)", "195", "'{1}' is not a recognized built-in function name." },
        new[] { @"^NOT NULL constraint failed: (\w+)\.(\w+)", "515", "Cannot insert the value NULL into column '{2}', table '{1}'; column does not allow nulls. INSERT fails." },
        new[] { "^UNIQUE constraint failed", "2627", "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({0})." },
        new[] { "FOREIGN KEY constraint failed|^CHECK constraint failed", "547", "The statement conflicted with a constraint ({0})." },
        new[] { "values were supplied|columns but", "213", "Column name or number of supplied values does not match table definition." },
        new[] { "^ambiguous column name: (.*)", "209", "Ambiguous column name '{1}'." } };

    static SqlErr Map(SqliteException e)
    {
        string m = e.Message.Split('\n').Last().Trim();
        foreach (var x in Errors)
        {
            var g = Regex.Match(m, x[0]).Groups;
            if (g[0].Success) return new SqlErr(int.Parse(x[1]), string.Format(x[2], m, g[1].Value, g[2].Value));
        }
        return new SqlErr(50000, m);
    }

    public static SqlErr Invalid(string name) => new SqlErr(208, "Invalid object name '" + name + "'.");

    static string U(List<T> t, int i) => i < t.Count && t[i].K == K.W ? t[i].S.ToUpperInvariant() : "";

    void Exec(Session s, Stmt st, List<Result> res)
    {
        var t = st.T; string w0 = U(t, 0), w1 = U(t, 1);
        switch (w0)
        {
            case "USE":
                { int i = 1; string n = Name(t, ref i)[2], db = DbName(n);
                  s.Db = db ?? throw new SqlErr(911, "Database '" + n + "' does not exist. Make sure that the name is entered correctly.");
                  res.Add(new Result { EnvDb = db }); return; }
            case "SET":
                if (w1 == "FMTONLY" && U(t, 2) == "ON") // SqlBulkCopy: "SET FMTONLY ON select ... SET FMTONLY OFF exec ...": columns, no rows
                {
                    int off = t.FindIndex(3, x => x.Is("SET")); if (off < 0) off = t.Count;
                    var meta = new List<Result>(); Sql(s, new Stmt { T = t.GetRange(3, off - 3), Text = st.Text }, meta);
                    meta.ForEach(r => r.Rows?.Clear()); res.AddRange(meta);
                    if (off + 3 < t.Count) Exec(s, new Stmt { T = t.GetRange(off + 3, t.Count - off - 3), Text = st.Text }, res);
                }
                // Every SET other than FMTONLY ON is dropped unseen. Under FMTONLY the statement
                // really runs and only its rows are cleared afterwards, whereas SQL Server returns
                // the column metadata without executing anything.
                return;
            // PRINT sends no message here, and COMMIT and ROLLBACK do nothing. No transaction is
            // ever open, so each statement stays in effect at once and a ROLLBACK undoes nothing,
            // unlike SQL Server.
            case "PRINT": case "COMMIT": case "ROLLBACK": return;
            // BEGIN TRAN is accepted but opens nothing. Any other BEGIN, like any IF, reaches the
            // error below, so control-of-flow blocks in a batch fail here, while SQL Server runs
            // them.
            case "BEGIN": if (w1 == "TRAN" || w1 == "TRANSACTION") return; break;
            case "CREATE": case "ALTER": Create(s, st, res); return;
            case "DROP": Drop(s, st); return;
            case "EXEC": case "EXECUTE": Proc(s, st, 1, res); return;
            // TRUNCATE runs as a plain DELETE. It returns a row count, and it succeeds on a table
            // that other tables reference by foreign key as long as no rows block it. SQL Server
            // refuses TRUNCATE on any table referenced by a foreign key.
            case "TRUNCATE": Sql(s, new Stmt { T = new[] { new T { K = K.W, S = "DELETE" }, new T { K = K.W, S = "FROM" } }.Concat(t.Skip(2)).ToList(), Text = st.Text }, res); return;
            case "INSERT" when w1 == "BULK": { int i = 2; s.Bulk = Name(t, ref i); return; } // the rows follow as a BULK LOAD message
            case "SELECT" when t.FindIndex(x => x.Is("INTO")) > 0: SelectInto(s, st, t.FindIndex(x => x.Is("INTO")), res); return;
            case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "WITH": case "VALUES": Sql(s, st, res); return;
        }
        if (t[0].Name && !t[0].Is("BEGIN") && !t[0].Is("IF")) { Proc(s, st, 0, res); return; }
        throw new SqlErr(102, "Incorrect syntax near '" + t[0].S + "'.", 15);
    }

    void Create(Session s, Stmt st, List<Result> res)
    {
        var t = st.T; int i = 1; bool alter = t[0].Is("ALTER");
        if (t[1].Is("OR")) { i = 3; alter = true; }
        string what = U(t, i), mod = ModuleType(what); int j = i + 1;
        if (mod != null) { Module(s, st, j, mod, t[0].Is("ALTER") ? 2 : alter ? 1 : 0); return; }
        if (what == "DATABASE")
        {
            string n = Name(t, ref j)[2];
            if (alter) { if (DbPath(n) == null) throw new SqlErr(5011, "User does not have permission to alter database '" + n + "', the database does not exist, or the database is not in a state that allows access checks.", 14);
                // SINGLE_USER only changes the user_access_desc that sys.databases shows; no other
                // connection is refused. Any other ALTER DATABASE option is accepted and ignored.
                if (U(t, j + 1) == "SINGLE_USER") SingleUser.Add(n); else if (U(t, j + 1) == "MULTI_USER") SingleUser.Remove(n); return; }
            if (DbPath(n) != null) throw new SqlErr(1801, "Database '" + n + "' already exists. Choose a different database name.");
            CreateDb(n); return;
        }
        if (what == "LOGIN")
        {
            string n = Name(t, ref j)[2]; int k = t.FindIndex(x => x.Is("PASSWORD"));
            if (k < 0 || k + 2 >= t.Count || t[k + 2].K != K.S) throw new SqlErr(102, "Incorrect syntax near '" + n + "'.", 15);
            using (var c = Open("master"))
            {
                bool exists = Scalar(c, "SELECT 1 FROM __logins WHERE name = @p0", n) != null;
                if (exists != alter) throw alter ? new SqlErr(15151, "Cannot alter the login '" + n + "', because it does not exist or you do not have permission.")
                                                 : new SqlErr(15025, "The server principal '" + n + "' already exists.");
                Exec(c, "INSERT OR REPLACE INTO __logins VALUES(@p0, @p1)", n, t[k + 2].S);
            }
            return;
        }
        if (what == "TABLE" && !alter) { CreateTable(s, st, j); return; }
        if (what == "TABLE" && t[0].Is("ALTER")) { AlterTable(s, t, j); return; }
        // Any other CREATE or ALTER, such as an index, schema or user, fails with this error. In
        // SQL Server those statements run.
        throw new SqlErr(50000, "The stand-in does not support " + w(t[0]) + " " + what + ".");
    }

    static string w(T x) => x.S.ToUpperInvariant();

    // ALTER TABLE t DROP [COLUMN] a [, [COLUMN] b ...]: the only ALTER TABLE the library sends.
    void AlterTable(Session s, List<T> t, int i)
    {
        var n = Name(t, ref i); var cols = new List<string>();
        if (i >= t.Count || !t[i].Is("DROP") || U(t, i + 1) == "CONSTRAINT") throw new SqlErr(50000, "The stand-in supports no ALTER TABLE but DROP COLUMN.");
        for (i++; i < t.Count; i++)
        {
            if (t[i].Is("COLUMN")) i++;
            cols.Add(Name(t, ref i)[2]);
            if (i >= t.Count || !t[i].Op(",")) break;
        }
        Alter(s, n, d => cols.Select(x =>
        {
            var c = d.Cols.FirstOrDefault(y => Eq(y.Name, x)) ?? throw new SqlErr(4924, "ALTER TABLE DROP COLUMN failed because column '" + x + "' does not exist in table '" + n[2] + "'.");
            d.Cols.Remove(c); return "ALTER TABLE " + Q(d.Name) + " DROP COLUMN " + Q(c.Name);
        }).ToList());
    }

    // sp_rename 'table.column', 'name', 'COLUMN': the only rename the library sends.
    void RenameColumn(Session s, string from, string to, string kind)
    {
        var nt = Lexer.Lex(from ?? ""); int i = 0;
        if (!Eq(kind, "COLUMN") || nt.Count == 0) throw new SqlErr(50000, "The stand-in renames only columns: sp_rename 'table.column', 'name', 'COLUMN'.");
        var p = Name(nt, ref i);
        Alter(s, new[] { p[0], null, p[1] ?? "" }, d =>
        {
            var c = d.Cols.FirstOrDefault(x => Eq(x.Name, p[2])) ?? throw new SqlErr(15248, "Either the parameter @objname is ambiguous or the claimed @objtype (COLUMN) is wrong.", 11);
            foreach (var k in d.Cons) for (int j = 0; j < k.Cols.Count; j++) if (Eq(k.Cols[j], c.Name)) k.Cols[j] = to;
            var sql = new List<string> { "ALTER TABLE " + Q(d.Name) + " RENAME COLUMN " + Q(c.Name) + " TO " + Q(to) };
            c.Name = to; return sql;
        });
    }

    // Changes a table's columns: change edits the parsed form and gives SQLite's statements; the
    // stand-in's own triggers are made again and the catalogue keeps the changed CREATE text.
    void Alter(Session s, string[] n, Func<TableDef, List<string>> change)
    {
        string db = DbOf(n[0], n[2], s.Db);
        using (var c = Open(db))
        {
            var o = Find(c, n[2]); if (o?.Type != "U") throw Invalid(n[2]);
            var d = Def(o); var sql = change(d); var triggers = new List<string>();
            using (var cmd = Cmd(c, "SELECT name FROM sqlite_master WHERE type = 'trigger' AND tbl_name = @p0 AND substr(name, 1, 2) = '__'", o.Name))
            using (var r = cmd.ExecuteReader()) while (r.Read()) triggers.Add("DROP TRIGGER " + Q(r.GetString(0)));
            Exec(c, "BEGIN");
            foreach (var x in triggers.Concat(sql).Concat(d.ToSqlite(new Tr { E = this, Db = db }).Skip(1))) Exec(c, x);
            Exec(c, "UPDATE __objects SET definition = @p0 WHERE object_id = @p1", d.Text(), o.Id);
            Exec(c, "COMMIT");
        }
    }

    void CreateTable(Session s, Stmt st, int i)
    {
        var d = TableDef.Parse(st, i); string db = DbOf(d.Db, d.Name, s.Db);
        using (var c = Open(db))
        {
            if (Find(c, d.Name) != null) throw new SqlErr(2714, "There is already an object named '" + d.Name + "' in the database.");
            foreach (var k in d.Cons.Where(k => k.Kind == "FK" && !Eq(k.Ref, d.Name) && Find(c, k.Ref)?.Type != "U"))
                throw new SqlErr(1767, "Foreign key '" + k.Name + "' references invalid table '" + k.Ref + "'.");
            Exec(c, "BEGIN");
            foreach (var ddl in d.ToSqlite(new Tr { E = this, Db = db })) Exec(c, ddl);
            AddObj(c, d.Name, "U", "USER_TABLE", st.Raw);
            Exec(c, "COMMIT");
        }
    }

    // Views become SQLite views; procedures, functions and triggers are kept as text only.
    // replace: 0 CREATE, 1 CREATE OR ALTER, 2 ALTER.
    void Module(Session s, Stmt st, int i, string type, int replace)
    {
        var t = st.T; int j = i; string name = Name(t, ref j)[2];
        using (var c = Open(s.Db))
        {
            var old = Find(c, name);
            if (old != null && replace == 0) throw new SqlErr(2714, "There is already an object named '" + name + "' in the database.");
            if (old == null && replace == 2) throw Invalid(name);
            Exec(c, "BEGIN");
            if (old != null) Remove(c, old);
            string desc = type == "P" ? "SQL_STORED_PROCEDURE" : type == "V" ? "VIEW" : type == "TR" ? "SQL_TRIGGER" : "SQL_SCALAR_FUNCTION";
            if (type == "V")
            {
                int a = t.FindIndex(j, x => x.Is("AS"));
                Exec(c, "CREATE VIEW " + Q(name) + " AS " + new Tr { E = this, Db = s.Db }.Run(t, a + 1, t.Count));
                Exec(c, "SELECT * FROM " + Q(name) + " LIMIT 0"); // SQL Server checks the names at creation
            }
            AddObj(c, name, type, desc, st.Raw);
            Exec(c, "COMMIT");
        }
    }

    static void AddObj(SqliteConnection c, string name, string type, string desc, string def) =>
        Exec(c, "INSERT INTO __objects(name, type, type_desc, create_date, definition) VALUES(@p0, @p1, @p2, datetime('now','localtime'), @p3)", name, type, desc, def);

    static void Remove(SqliteConnection c, Obj o)
    {
        if (o.Type == "U") Exec(c, "DROP TABLE " + Q(o.Name));
        if (o.Type == "V") Exec(c, "DROP VIEW " + Q(o.Name));
        Exec(c, "DELETE FROM __objects WHERE object_id = @p0", o.Id);
    }

    static Obj Find(SqliteConnection c, string name)
    {
        using (var cmd = Cmd(c, "SELECT object_id, name, type, definition FROM __objects WHERE name = @p0", name))
        using (var r = cmd.ExecuteReader())
            return r.Read() ? new Obj { Id = r.GetInt64(0), Name = r.GetString(1), Type = r.GetString(2), Def = r.GetString(3) } : null;
    }

    static TableDef Def(Obj o) => TableDef.Parse(Split(o.Def)[0], 2);

    void Drop(Session s, Stmt st)
    {
        var t = st.T; string what = U(t, 1); int i = 2; bool ifExists = t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS");
        if (ifExists) i = 4;
        if (what == "DATABASE")
        {
            string n = Name(t, ref i)[2], p = DbPath(n);
            // Only the first name is dropped. A comma-separated list, which SQL Server accepts,
            // leaves the remaining names unread.
            if (p == null && !ifExists || Eq(n, "master")) throw new SqlErr(3701, "Cannot drop the database '" + n + "', because it does not exist or you do not have permission.", 11);
            if (p != null) File.Delete(p);
            return;
        }
        var types = what == "TABLE" ? new[] { "U" } : what == "VIEW" ? new[] { "V" } : what == "FUNCTION" ? new[] { "FN" }
                  : what == "TRIGGER" ? new[] { "TR" } : what == "PROC" || what == "PROCEDURE" ? new[] { "P" } : null;
        if (types == null) throw new SqlErr(50000, "The stand-in does not support DROP " + what + ".");
        using (var c = Open(s.Db))
            while (i < t.Count)
            {
                string n = Name(t, ref i)[2]; var o = Find(c, n);
                if (o != null && types.Contains(o.Type)) Remove(c, o);
                else if (!ifExists) throw new SqlErr(3701, "Cannot drop the " + (types[0] == "P" ? "procedure" : what.ToLowerInvariant()) + " '" + n + "', because it does not exist or you do not have permission.", 11);
                if (i < t.Count && t[i].Op(",")) i++; else break;
            }
    }

    void Proc(Session s, Stmt st, int i, List<Result> res)
    {
        var t = st.T; var n = Name(t, ref i); string name = n[2];
        var args = new List<string>();
        foreach (var a in Tr.Args(t, i, t.Count).Where(a => a.Value > a.Key))
        {
            // A named argument (@x = value) only has its name skipped. Body later binds arguments
            // by position in the declaration, so named arguments given out of order bind to the
            // wrong parameters, whereas SQL Server matches them by name.
            int k = a.Key; if (t[k].K == K.V && k + 1 < a.Value && t[k + 1].Op("=")) k += 2;
            args.Add(t[k].Is("NULL") ? null : t[k].Op("-") ? "-" + t[k + 1].S : t[k].S);
        }
        string Arg(int n) => n < args.Count ? args[n] : null;
        switch (name.ToLowerInvariant())
        {
            case "sp_helptext": HelpText(s, Arg(0), res); return;
            case "sp_renamedb": RenameDb(Arg(0), Arg(1)); return;
            case "sp_rename": RenameColumn(s, Arg(0), Arg(1), Arg(2)); return;
            case "sp_tablecollations_100": Collations(n[0] ?? s.Db, Arg(0), res); return;
        }
        Obj o; using (var c = Open(s.Db)) o = Find(c, name);
        if (o == null || o.Type != "P") throw new SqlErr(2812, "Could not find stored procedure '" + name + "'.");
        if (!Eq(o.Name, "CreateTableScript")) { Body(s, o, args, res); return; }
        CreateTableScript(s, Arg(0), res);
    }

    // A procedure's body (without its BEGIN ... END) runs with its parameters bound: an RPC's by
    // name, an EXEC's in the order they are declared.
    void Body(Session s, Obj o, List<string> args, List<Result> res)
    {
        var t = Split(o.Def)[0].T; int a = t.FindIndex(x => x.Is("PROC") || x.Is("PROCEDURE")) + 1; Name(t, ref a); int b = t.Count, h = a;
        a = t.FindIndex(a, x => x.Is("AS"));
        var ps = new Dictionary<string, object>(s.Params ?? new Dictionary<string, object>());
        var names = t.GetRange(h, a - h).Where(x => x.K == K.V).Select(x => x.S.ToLowerInvariant()).ToList();
        // Parameter defaults in the declaration are never applied, so a parameter with no argument
        // is simply absent. No value is passed back for OUTPUT parameters.
        for (int k = 0; k < args.Count && k < names.Count; k++) ps[names[k]] = args[k];
        if (a + 1 < b && t[a + 1].Is("BEGIN") && t[b - 1].Is("END")) { a++; b--; }
        var saved = s.Params; s.Params = ps;
        try { if (a + 1 < b) foreach (var st in Split(o.Def.Substring(t[a + 1].P, t[b - 1].E - t[a + 1].P))) Exec(s, st, res); }
        finally { s.Params = saved; }
    }

    // The rows SqlBulkCopy reads before a bulk load (colid, name, tds_collation_100,
    // collation_name), one per column; without a collation name the client adds no COLLATE.
    void Collations(string db, string table, List<Result> res)
    {
        var nt = Lexer.Lex(table ?? "").Where(x => x.Name).ToList(); Obj o = null;
        if (nt.Count > 0) using (var c = Open(DbOf(db, nt.Last().S, null))) o = Find(c, nt.Last().S);
        if (o?.Type != "U") throw Invalid(table);
        res.Add(new Result { Names = new List<string> { "colid", "name", "tds_collation_100", "collation_name" }, Decl = new List<string> { "INTEGER", "TEXT", "BLOB", "TEXT" },
            Rows = Def(o).Cols.Select((c, k) => new object[] { k + 1L, c.Name, null, null }).ToList() });
    }

    // The rows of a BULK LOAD message go into the table of the session's last "insert bulk".
    public void BulkLoad(Session s, List<string> names, List<object[]> rows, List<Result> res)
    {
        var n = s.Bulk ?? throw new SqlErr(4022, "Bulk load data was expected but not sent. The batch will be terminated.");
        s.Bulk = null;
        Insert(DbOf(n[0], n[2], s.Db), n[2], names, rows, res);
    }

    // Rows into a table by column names: a bulk load's, or the result of a SELECT ... INTO.
    void Insert(string db, string table, List<string> names, List<object[]> rows, List<Result> res)
    {
        using (var c = Open(db))
        {
            string sql = "INSERT INTO " + Q(table) + " (" + string.Join(", ", names.Select(Q)) + ") VALUES (" + string.Join(", ", names.Select((x, i) => "@p" + i)) + ")";
            Exec(c, "BEGIN"); foreach (var r in rows) Exec(c, sql, r); Exec(c, "COMMIT");
        }
        res.Add(new Result { Count = rows.Count });
    }

    // SELECT ... INTO t FROM ...: t gets the result's columns (declared as in the FROM table where
    // it has them) and its rows.
    void SelectInto(Session s, Stmt st, int into, List<Result> res)
    {
        var t = st.T; int j = into + 1; var n = Name(t, ref j);
        var sel = t.Take(into).Concat(t.Skip(j)).ToList(); var shape = new List<Result>();
        Sql(s, new Stmt { T = sel, Text = st.Text }, shape);
        int f = sel.FindIndex(x => x.Is("FROM")) + 1; var src = f > 0 ? Name(sel, ref f) : null; TableDef from = null;
        if (src != null) using (var c = Open(DbOf(src[0], src[2], s.Db))) { var o = Find(c, src[2]); if (o?.Type == "U") from = Def(o); }
        var r = shape[0];
        string target = (n[0] != null ? "[" + n[0] + "].." : "") + "[" + n[2] + "]";
        // A column with no match in the FROM table takes its type from SQLite's declared type name
        // through Types. Anything unknown, including expressions with no declared type, becomes
        // nvarchar(max) NULL. SQL Server derives each column's type from the expression itself.
        var cols = r.Names.Select((x, i) => from?.Cols.FirstOrDefault(c => Eq(c.Name, x))?.Sql ?? "[" + x + "] " + (Types.TryGetValue(r.Decl[i] ?? "", out var ty) ? ty : "nvarchar(max)") + " NULL");
        Exec(s, Split("CREATE TABLE " + target + " (" + string.Join(", ", cols) + ")")[0], res);
        Insert(DbOf(n[0], n[2], s.Db), n[2], r.Names, r.Rows, res);
    }

    static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        { { "INTEGER", "bigint" }, { "INT", "int" }, { "DOUBLE", "float" }, { "DATETIME", "datetime" }, { "BIT", "bit" }, { "BLOB", "varbinary(max)" } };

    // The procedure the form installs (dataTransfer.cs, StoredProcedureForScripting): the
    // same rows, computed from the catalogue instead of SQL Server's system views.
    void CreateTableScript(Session s, string table, List<Result> res)
    {
        var nt = Lexer.Lex(table ?? ""); int i = 0; Obj o;
        using (var c = Open(s.Db)) o = nt.Count == 0 ? null : Find(c, Name(nt, ref i)[2]);
        if (o == null || o.Type != "U") throw Invalid(table);
        res.Add(Rows("FieldValue", Def(o).Script()));
    }

    static Result Rows(string col, IEnumerable<string> rows) =>
        new Result { Names = new List<string> { col }, Decl = new List<string> { "TEXT" }, Rows = rows.Select(x => new object[] { x }).ToList() };

    void HelpText(Session s, string name, List<Result> res)
    {
        var nt = Lexer.Lex(name ?? ""); int i = 0; Obj o;
        using (var c = Open(s.Db)) o = nt.Count == 0 ? null : Find(c, Name(nt, ref i)[2]);
        if (o == null) throw new SqlErr(15009, "The object '" + name + "' does not exist in database '" + s.Db + "' or is invalid for this operation.");
        if (o.Type == "U") throw new SqlErr(15197, "There is no text for object '" + name + "'.");
        var lines = new List<string>();
        foreach (Match m in Regex.Matches(o.Def, @"[^\n]*\n|[^\n]+"))
            for (int k = 0; k < m.Value.Length; k += 255) lines.Add(m.Value.Substring(k, Math.Min(255, m.Value.Length - k)));
        res.Add(Rows("Text", lines));
    }

    void RenameDb(string a, string b)
    {
        string p = DbPath(a);
        if (p == null || Eq(a, "master")) throw new SqlErr(15010, "The database '" + a + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
        if (string.IsNullOrEmpty(b)) throw new SqlErr(15004, "Name cannot be NULL.");
        if (DbPath(b) != null && !Eq(a, b)) throw new SqlErr(1801, "Database '" + b + "' already exists. Choose a different database name.");
        if (b.IndexOfAny("/\\\0".ToCharArray()) >= 0) throw new SqlErr(102, "Incorrect syntax near '" + b + "'.");
        File.Move(p, Path.Combine(Data, b + ".db"));
        if (SingleUser.Remove(a)) SingleUser.Add(b);
    }

    // SELECT / INSERT / UPDATE / DELETE, rewritten and run by SQLite.
    void Sql(Session s, Stmt st, List<Result> res)
    {
        var t = st.T; var tr = new Tr { E = this, Db = s.Db, Id = Convert.ToString(s.Identity ?? "NULL") }; string w0 = U(t, 0), sql; Col ident = null; Obj o = null;
        using (var c = Open(s.Db))
        {
            if (w0 == "INSERT")
            {
                int i = t[1].Is("INTO") ? 2 : 1, j = i; var p = Name(t, ref j); string cols = "";
                if ((p[0] == null || Eq(p[0], s.Db)) && (o = Find(c, p[2]))?.Type == "U")
                {
                    var d = Def(o); ident = d.Cols.FirstOrDefault(x => x.Ident); // SQL Server fills identity columns itself
                    if (ident != null && j < t.Count && !t[j].Op("(")) cols = "(" + string.Join(",", d.Cols.Where(x => !x.Ident).Select(x => Q(x.Name))) + ") ";
                }
                sql = "INSERT INTO " + tr.Run(t, i, j) + " " + cols + tr.Run(t, j, t.Count);
            }
            else if (w0 == "DELETE" && !t[1].Is("FROM")) sql = "DELETE FROM " + tr.Run(t, 1, t.Count);
            else sql = tr.Run(t, 0, t.Count);
            foreach (var db in tr.Attach) Exec(c, "ATTACH DATABASE " + Lit(DbPath(db)) + " AS " + Q(db));
            foreach (var n in tr.Need.Select(n => n == "columns" ? "tables" : n).Distinct()) Server(c, n, tr.ColsDb, s);
            using (var cmd = Cmd(c, sql, (s.Params ?? new Dictionary<string, object>()).Select(p => new SqliteParameter(p.Key, p.Value ?? DBNull.Value)).ToArray()))
            using (var r = cmd.ExecuteReader())
            {
                // The value that stands for SCOPE_IDENTITY is the column's current MAX after the
                // statement. SQL Server instead gives the last value this scope inserted, which
                // differs after a delete or a concurrent insert. It is only updated for tables of
                // the session's own database.
                if (ident != null) s.Identity = Scalar(c, "SELECT MAX(" + Q(ident.Name) + ") FROM " + Q(o.Name));
                if (r.FieldCount == 0) { res.Add(new Result { Count = w0 == "INSERT" || w0 == "UPDATE" || w0 == "DELETE" ? r.RecordsAffected : -1 }); return; }
                var x = new Result { Names = new List<string>(), Decl = new List<string>(), Rows = new List<object[]>() };
                for (int i = 0; i < r.FieldCount; i++) { x.Names.Add(Regex.IsMatch(r.GetName(i), @"^[\d.]*$|[('""]|^@") ? "" : r.GetName(i)); x.Decl.Add(r.GetDataTypeName(i)); }
                while (r.Read())
                {
                    var row = new object[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : Val(r, i);
                    x.Rows.Add(row);
                }
                res.Add(x);
            }
        }
    }

    static object Val(SqliteDataReader r, int i)
    {
        try { return r.GetValue(i); }
        catch (FormatException) { return r.GetString(i); }
    }

    // Server-level views, made as temp tables of the statement's connection.
    void Server(SqliteConnection c, string what, string colsDb, Session s)
    {
        if (what == "databases")
        {
            Exec(c, "CREATE TEMP TABLE __databases(name TEXT COLLATE NOCASE, database_id INT, dbid INT, state_desc TEXT, user_access_desc TEXT, filename TEXT)");
            // The physical file names are only built from the database name under the files
            // folder. The data really lives in the .db files, and no .mdf or .ldf is written by
            // this code.
            foreach (var d in Dbs()) Exec(c, "INSERT INTO __databases VALUES(@p0, @p1, @p1, 'ONLINE', @p3, @p2)", d.Key, d.Value, Files + d.Key + ".mdf", SingleUser.Contains(d.Key) ? "SINGLE_USER" : "MULTI_USER");
        }
        else if (what == "master_files")
        {
            Exec(c, "CREATE TEMP TABLE __master_files(database_id INT, file_id INT, type_desc TEXT, name TEXT COLLATE NOCASE, physical_name TEXT)");
            foreach (var d in Dbs())
            {
                Exec(c, "INSERT INTO __master_files VALUES(@p0, 1, 'ROWS', @p1, @p2)", d.Value, d.Key, Files + d.Key + ".mdf");
                Exec(c, "INSERT INTO __master_files VALUES(@p0, 2, 'LOG', @p1, @p2)", d.Value, d.Key + "_log", Files + d.Key + "_log.ldf");
            }
        }
        else
        {
            string pre = Eq(colsDb, s.Db) ? null : colsDb, db = DbName(colsDb);
            Exec(c, "CREATE TEMP TABLE __tables(TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT, TABLE_NAME TEXT COLLATE NOCASE, TABLE_TYPE TEXT)");
            Exec(c, "CREATE TEMP TABLE __columns(TABLE_CATALOG TEXT, TABLE_SCHEMA TEXT, TABLE_NAME TEXT COLLATE NOCASE, COLUMN_NAME TEXT COLLATE NOCASE, ORDINAL_POSITION INT, COLUMN_DEFAULT TEXT, IS_NULLABLE TEXT, DATA_TYPE TEXT, CHARACTER_MAXIMUM_LENGTH INT)");
            var objs = new List<Obj>();
            using (var cmd = Cmd(c, "SELECT name, type, definition, object_id FROM " + (pre == null ? "" : Q(pre) + ".") + "__objects WHERE type IN ('U','V') ORDER BY object_id"))
            using (var r = cmd.ExecuteReader()) while (r.Read()) objs.Add(new Obj { Name = r.GetString(0), Type = r.GetString(1), Def = r.GetString(2), Id = r.GetInt64(3) });
            foreach (var o in objs)
            {
                // As in SQL Server, tempdb lists a #table under its name padded with '_' to 116
                // characters and followed by 12 hex digits.
                string name = o.Name.StartsWith("#") && !o.Name.StartsWith("##") ? o.Name.PadRight(116, '_') + o.Id.ToString("X12") : o.Name;
                // Schemas are not kept, so every table and view is reported under dbo.
                // TABLE_SCHEMA is not the schema named when the object was created.
                Exec(c, "INSERT INTO __tables VALUES(@p0, 'dbo', @p1, @p2)", db, name, o.Type == "U" ? "BASE TABLE" : "VIEW");
                if (o.Type != "U") continue;
                int n = 0;
                foreach (var col in Def(o).Cols)
                    Exec(c, "INSERT INTO __columns VALUES(@p0, 'dbo', @p1, @p2, @p3, @p4, @p5, @p6, @p7)", db, name, col.Name, ++n,
                        TableDef.StoredDefault(col), col.NotNull ? "NO" : "YES", col.DataType, col.Len);
            }
        }
    }
}
