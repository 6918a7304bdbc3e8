// T-SQL side of the stand-in: lexer, statement splitter, the rewrite to SQLite, and the parsed
// form of CREATE TABLE that the catalogue keeps (see Engine.cs for what runs the statements).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using static SqlServerStandIn.Lexer;

namespace SqlServerStandIn;

enum K { W, S, N, I, O, V } // word, string, number, [quoted] identifier, operator, @variable

class T
{
    public K K; public string S; public int P, E;
    public bool Is(string w) => K == K.W && string.Equals(S, w, StringComparison.OrdinalIgnoreCase);
    public bool Op(string o) => K == K.O && S == o;
    public bool Name => K == K.W || K == K.I;
}

class SqlErr : Exception
{
    public int No, Cls;
    public SqlErr(int no, string msg, int cls = 16) : base(msg) { No = no; Cls = cls; }
}

class Stmt
{
    public List<T> T; public string Text;
    public string Raw => Text.Substring(T[0].P, T[T.Count - 1].E - T[0].P);
}

static class Lexer
{
    public static List<T> Lex(string s)
    {
        var r = new List<T>(); int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c; var sb = new StringBuilder(); i++;
                while (i < n)
                {
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                r.Add(new T { K = c == '\'' ? K.S : K.I, S = sb.ToString(), P = st, E = i }); continue;
            }
            K k;
            if (char.IsLetter(c) || c == '_' || c == '#' || c == '@') { k = c == '@' ? K.V : K.W; while (i < n && (char.IsLetterOrDigit(s[i]) || "_#@$".IndexOf(s[i]) >= 0)) i++; }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))) { k = K.N; i++; while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.')) i++; }
            else { k = K.O; i += i + 1 < n && new[] { "<=", ">=", "<>", "!=", "||" }.Contains(s.Substring(i, 2)) ? 2 : 1; }
            r.Add(new T { K = k, S = s.Substring(st, i - st), P = st, E = i });
        }
        return r;
    }

    // Statements end at ';' outside brackets; CREATE/ALTER of a view, procedure, function or
    // trigger takes the rest of the batch, as SQL Server requires.
    public static List<Stmt> Split(string text)
    {
        var t = Lex(text); var res = new List<Stmt>(); int start = 0, depth = 0;
        for (int i = 0; i <= t.Count; i++)
        {
            if (i == start && i < t.Count && IsModule(t, i)) { res.Add(new Stmt { T = t.GetRange(i, t.Count - i), Text = text }); break; }
            if (i == t.Count || (t[i].Op(";") && depth == 0))
            {
                if (i > start) res.Add(new Stmt { T = t.GetRange(start, i - start), Text = text });
                start = i + 1; continue;
            }
            if (t[i].Op("(")) depth++; else if (t[i].Op(")")) depth--;
        }
        return res;
    }

    public static bool IsModule(List<T> t, int i)
    {
        if (!(t[i].Is("CREATE") || t[i].Is("ALTER"))) return false;
        int j = i + 1;
        if (j + 1 < t.Count && t[j].Is("OR") && t[j + 1].Is("ALTER")) j += 2;
        return j < t.Count && ModuleType(t[j].S) != null;
    }

    public static string ModuleType(string w) =>
        new Dictionary<string, string> { { "PROC", "P" }, { "PROCEDURE", "P" }, { "VIEW", "V" }, { "FUNCTION", "FN" }, { "TRIGGER", "TR" } }.TryGetValue(w.ToUpperInvariant(), out var m) ? m : null;

    public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    // The database of a named table: a #table is the session's, in tempdb.
    public static string DbOf(string db, string name, string current) => name.StartsWith("#") ? "tempdb" : db ?? current;

    // Index of the token closing the bracket opened at t[open].
    public static int Close(List<T> t, int open)
    {
        int d = 0;
        for (int i = open; i < t.Count; i++) { if (t[i].Op("(")) d++; else if (t[i].Op(")") && --d == 0) return i; }
        throw new SqlErr(102, "Incorrect syntax near ')'.");
    }

    // A possibly qualified name starting at t[i]: "a", "a.b", "a.b.c", "a..c", "..c". Parts are
    // returned right-aligned as (database, schema, object); i is left after the name.
    public static string[] Name(List<T> t, ref int i)
    {
        int lead = 0; while (lead < 2 && i + 1 < t.Count && t[i].Op(".")) { lead++; i++; }
        if (i >= t.Count || !t[i].Name) throw new SqlErr(102, "Incorrect syntax near '" + (i < t.Count ? t[i].S : "end of batch") + "'.");
        var parts = Enumerable.Repeat((string)null, lead).Concat(new[] { t[i].S }).ToList(); i++;
        while (i + 1 < t.Count && t[i].Op("."))
        {
            if (t[i + 1].Name) { parts.Add(t[i + 1].S); i += 2; }
            else if (t[i + 1].Op(".")) { parts.Add(null); i++; }
            else break;
        }
        while (parts.Count < 3) parts.Insert(0, null);
        return parts.Skip(parts.Count - 3).ToArray();
    }
}

// Rewrites one T-SQL statement (or a token range of one) into SQLite's dialect. Databases
// it names other than the current one are collected in Attach, server views in Need.
class Tr
{
    public Engine E; public string Db, Id;
    public HashSet<string> Attach = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public HashSet<string> Need = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    public string ColsDb;
    static readonly string[] Funcs = { "GETDATE", "SYSDATETIME", "CURRENT_TIMESTAMP" };

    public string Run(List<T> t, int a, int b)
    {
        var sb = new StringBuilder(); var limits = new List<(int Key, string Value)>(); int depth = 0;
        string prev = "";
        for (int i = a; i < b; i++)
        {
            T k = t[i]; string o;
            if (k.K == K.S) o = Lit(k.S);
            else if (k.K == K.N) o = k.S;
            else if (k.K == K.V)
                o = Eq(k.S, "@@IDENTITY") ? Id : Eq(k.S, "@@TRANCOUNT") ? "0"
                  : Eq(k.S, "@@VERSION") ? Lit(Engine.Version) : k.S.ToLowerInvariant();
            else if (i + 1 < b && t[i + 1].Op(".") && (k.Name && t[i + 1].P == k.E || k.Op(".") && i + 2 < b && t[i + 2].Name)) // "a.b", "a..b", "..b"; not "FROM ..b"
            {
                int j = i; var p = Lexer.Name(t, ref j); i = j - 1;
                o = p[0] == null && p[1] != null && !IsSchema(p[1]) ? Q(p[1]) + "." + Q(p[2]) : Obj(p[0], p[1], p[2]);
            }
            else if (k.K == K.O)
            {
                if (k.S == "(" && i + 2 < b && t[i + 1].Is("MAX") && t[i + 2].Op(")")) { i += 2; continue; }
                if (k.S == "(") depth++;
                if (k.S == ")")
                {
                    o = "";
                    for (int x = limits.Count - 1; x >= 0; x--) if (limits[x].Key == depth) { o += " LIMIT " + limits[x].Value; limits.RemoveAt(x); }
                    depth--; o += ")";
                }
                else if (k.S == "+" && ((i > a && t[i - 1].K == K.S) || (i + 1 < b && t[i + 1].K == K.S))) o = "||";
                else o = k.S;
            }
            else if (k.K == K.I) o = k.S.StartsWith("#") ? Obj(null, null, k.S) : Q(k.S);
            else
            {
                string w = k.S.ToUpperInvariant();
                bool call = i + 1 < b && t[i + 1].Op("(");
                if (w == "TOP" && (prev == "SELECT" || prev == "DISTINCT" || prev == "ALL"))
                {
                    int j = i + 1; string n;
                    if (t[j].Op("(")) { int c = Close(t, j); n = Run(t, j + 1, c); j = c + 1; } else n = t[j++].S;
                    if (j < b && t[j].Is("PERCENT")) j++; else limits.Add((depth, n));
                    if (j + 1 < b && t[j].Is("WITH") && t[j + 1].Is("TIES")) j += 2;
                    i = j - 1; continue;
                }
                // GETDATE, SYSDATETIME and CURRENT_TIMESTAMP all become SQLite's local
                // datetime('now'), which is text with whole seconds, whereas SQL Server returns
                // datetime or datetime2 values with fractions of a second. Of the rewrites that
                // follow, LEN becomes LENGTH, which counts the trailing spaces SQL Server's LEN
                // ignores, and NEWID gives 32 lowercase hex digits without the hyphens of a
                // uniqueidentifier.
                if (Funcs.Contains(w) && (!call || t[i + 2].Op(")"))) { o = "datetime('now','localtime')"; if (call) i += 2; }
                else if (w == "ISNULL" && call) o = "IFNULL";
                else if (w == "LEN" && call) o = "LENGTH";
                else if (w == "SCOPE_IDENTITY" && call) { o = Id; i += 2; }
                else if (w == "NEWID" && call) { o = "lower(hex(randomblob(16)))"; i += 2; }
                else if (w == "DB_NAME" && call) { int c = Close(t, i + 1); o = Lit(Db); i = c; }
                else if (w == "CHARINDEX" && call)
                {
                    int c = Close(t, i + 1); var args = Args(t, i + 2, c);
                    o = "instr(" + Run(t, args[1].Key, args[1].Value) + "," + Run(t, args[0].Key, args[0].Value) + ")"; i = c;
                }
                else if (w == "OBJECT_ID" && call)
                {
                    int c = Close(t, i + 1); string s = t[i + 2].K == K.S ? t[i + 2].S : "";
                    var nt = Lexer.Lex(s); int j = 0; var p = nt.Count == 0 ? null : Lexer.Name(nt, ref j);
                    string db = p == null ? null : DbOf(p[0], p[2], null);
                    o = p == null || db != null && E.DbPath(db) == null ? "NULL" : "(SELECT object_id FROM " + Obj(db, "sys", "objects") + " WHERE name = " + Lit(p[2]) + ")";
                    i = c;
                }
                else if (w == "WITH" && call && t[i + 2].Is("NOLOCK")) { i = Close(t, i + 1); continue; }
                else if (w == "COLLATE") { i++; continue; }
                else if (w == "SYSOBJECTS" || w == "SYSDATABASES" || w.StartsWith("#")) o = Obj(null, null, k.S);
                else o = k.S;
                prev = w;
            }
            if (k.K != K.W) prev = "";
            sb.Append(o).Append(' ');
        }
        foreach (var l in limits) sb.Append("LIMIT ").Append(l.Value).Append(' ');
        return sb.ToString().TrimEnd();
    }

    static bool IsSchema(string s) => new[] { "dbo", "sys", "information_schema" }.Contains(s.ToLowerInvariant());

    // Top-level comma-separated ranges between a and b.
    public static List<(int Key, int Value)> Args(List<T> t, int a, int b)
    {
        var r = new List<(int Key, int Value)>(); int d = 0, s = a;
        for (int i = a; i <= b; i++)
        {
            if (i == b || (d == 0 && t[i].Op(","))) { r.Add((s, i)); s = i + 1; }
            else if (t[i].Op("(")) d++; else if (t[i].Op(")")) d--;
        }
        return r;
    }

    string Obj(string db, string schema, string name)
    {
        string n = name.ToLowerInvariant(), s = (schema ?? "").ToLowerInvariant();
        db = DbOf(db, name, null);
        if (db != null && Eq(db, Db)) db = null;
        if (s == "sys" && n == "objects" || n == "sysobjects") return Pre(db) + "__objects";
        if (s == "sys" && n == "databases" || n == "sysdatabases") { Need.Add("databases"); return "__databases"; }
        if (s == "sys" && n == "master_files") { Need.Add("master_files"); return "__master_files"; }
        if (s == "information_schema" && (n == "columns" || n == "tables")) { Need.Add(n); ColsDb = db ?? Db; return "__" + n; }
        return Pre(db) + Q(name);
    }

    string Pre(string db)
    {
        if (db == null) return "";
        if (E.DbPath(db) == null) throw Engine.Invalid(db);
        Attach.Add(db); return Q(db) + ".";
    }
}

// A table as its CREATE TABLE text declares it. The catalogue keeps that text and parses it
// again whenever it needs columns or constraints.
class Col
{
    public string Name, Type, DefName, Def; public List<string> Args = new List<string>();
    public bool Ident, NotNull; public long Seed = 1, Inc = 1; public List<T> DefT;
    public string U => Type.ToUpperInvariant();
    // The column as CREATE TABLE declares it, without its default (SELECT ... INTO copies no defaults).
    public string Sql => "[" + Name + "] " + Type + (Args.Count > 0 ? "(" + string.Join(",", Args) + ")" : "")
        + (Ident ? " IDENTITY(" + Seed + "," + Inc + ")" : "") + (NotNull ? " NOT NULL" : " NULL");
    public bool IsChar => new[] { "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT", "NTEXT", "SYSNAME" }.Contains(U);
    public string DataType => U == "SYSNAME" ? "nvarchar" : Type.ToLowerInvariant();
    public long? Len => !IsChar ? (long?)null : U == "TEXT" ? 2147483647 : U == "NTEXT" ? 1073741823 : U == "SYSNAME" ? 128
        : Args.Count == 0 ? 1 : Args[0].Equals("MAX", StringComparison.OrdinalIgnoreCase) ? -1 : long.Parse(Args[0]);
    public string Lite
    {
        get
        {
            string u = U;
            if (u == "BIT") return "BIT";
            if (Ident) return "INT"; // not INTEGER: that would make it SQLite's rowid
            if (u.Contains("INT")) return "INTEGER";
            // These types are kept as SQLite doubles, so their values lose exactness beyond about
            // 15 significant digits, where SQL Server stores DECIMAL, NUMERIC and MONEY exactly.
            if (new[] { "FLOAT", "REAL", "DECIMAL", "NUMERIC", "MONEY", "SMALLMONEY" }.Contains(u)) return "DOUBLE";
            if (new[] { "BINARY", "VARBINARY", "IMAGE", "TIMESTAMP", "ROWVERSION" }.Contains(u)) return "BLOB";
            if (u.StartsWith("DATE") || u == "SMALLDATETIME") return "DATETIME";
            // NOCASE folds only ASCII letters, so comparisons of accented or other non-ASCII text
            // stay case-sensitive, unlike SQL Server's case-insensitive default collation.
            return "TEXT COLLATE NOCASE";
        }
    }
}

class Con
{
    public string Name, Kind, Ref, Actions = "", Expr; public List<T> ExprT;
    public List<string> Cols = new List<string>(), RefCols = new List<string>(); public List<bool> Desc = new List<bool>();
    public bool Clustered;
}

class TableDef
{
    public string Name, Db; public List<Col> Cols = new List<Col>(); public List<Con> Cons = new List<Con>();
    string text;

    public static TableDef Parse(Stmt st, int i)
    {
        var t = st.T; var d = new TableDef { text = st.Text };
        var nm = Lexer.Name(t, ref i); d.Name = nm[2]; d.Db = nm[0];
        if (i >= t.Count || !t[i].Op("(")) throw new SqlErr(102, "Incorrect syntax near '" + d.Name + "'.");
        foreach (var r in Tr.Args(t, i + 1, Close(t, i)))
        {
            int j = r.Key, e = r.Value; if (j >= e) continue;
            string cname = null;
            if (t[j].Is("CONSTRAINT")) { cname = t[j + 1].S; j += 2; }
            if (cname != null || t[j].Is("PRIMARY") || t[j].Is("UNIQUE") || t[j].Is("FOREIGN") || t[j].Is("CHECK"))
            { d.Constraint(t, ref j, e, cname, null); continue; }
            var c = new Col { Name = t[j++].S, Type = t[j++].S };
            if (j < e && t[j].Op("(")) { int x = Close(t, j); c.Args = t.Skip(j + 1).Take(x - j - 1).Where(a => !a.Op(",")).Select(a => a.S).ToList(); j = x + 1; }
            if (c.Args.Count > 0 && new[] { "TEXT", "NTEXT", "IMAGE" }.Contains(c.U))
                throw new SqlErr(2716, "Column, parameter, or variable #" + (d.Cols.Count + 1) + ": Cannot specify a column width on data type " + c.Type.ToLowerInvariant() + ".");
            d.Cols.Add(c);
            while (j < e)
            {
                if (t[j].Is("IDENTITY"))
                {
                    c.Ident = true; j++;
                    if (j < e && t[j].Op("(")) { int x = Close(t, j); var a = t.Skip(j + 1).Take(x - j - 1).Where(y => !y.Op(",")).Select(y => y.S).ToList(); c.Seed = long.Parse(a[0]); c.Inc = long.Parse(a[1]); j = x + 1; }
                }
                else if (t[j].Is("NOT") && j + 1 < e && t[j + 1].Is("NULL")) { c.NotNull = true; j += 2; }
                else if (t[j].Is("NULL")) j++;
                else if (t[j].Is("CONSTRAINT")) { cname = t[j + 1].S; j += 2; }
                else if (t[j].Is("DEFAULT"))
                {
                    int s = ++j;
                    if (t[j].Op("(")) j = Close(t, j) + 1;
                    else if ((t[j].Op("-") || t[j].Op("+")) && j + 1 < e) j += 2;
                    else if (j + 1 < e && t[j + 1].Op("(")) j = Close(t, j + 1) + 1;
                    else j++;
                    c.DefName = cname ?? "DF__" + d.Name + "__" + c.Name + "__" + Hash(d.Name + "." + c.Name);
                    c.DefT = t.GetRange(s, j - s); c.Def = st.Text.Substring(t[s].P, t[j - 1].E - t[s].P); cname = null;
                }
                else if (t[j].Is("PRIMARY") || t[j].Is("UNIQUE") || t[j].Is("REFERENCES") || t[j].Is("FOREIGN") || t[j].Is("CHECK"))
                { d.Constraint(t, ref j, e, cname, c.Name); cname = null; }
                else j++; // COLLATE x, ROWGUIDCOL, SPARSE ...
            }
        }
        foreach (var c in d.Cons.Where(k => k.Kind == "PK")) foreach (var n in c.Cols) d.Cols.Where(x => Eq(x.Name, n)).ToList().ForEach(x => x.NotNull = true);
        foreach (var c in d.Cols.Where(x => x.Ident)) c.NotNull = true;
        return d;
    }

    void Constraint(List<T> t, ref int j, int e, string name, string col)
    {
        var k = new Con { Name = name };
        if (t[j].Is("PRIMARY")) { k.Kind = "PK"; j += 2; k.Clustered = true; }
        else if (t[j].Is("UNIQUE")) { k.Kind = "UQ"; j++; }
        else if (t[j].Is("CHECK")) k.Kind = "CK";
        else { k.Kind = "FK"; if (t[j].Is("FOREIGN")) j += 2; }
        if (j < e && (t[j].Is("CLUSTERED") || t[j].Is("NONCLUSTERED"))) k.Clustered = t[j++].Is("CLUSTERED");
        if (k.Kind == "CK")
        {
            j++; if (j < e && t[j].Is("NOT")) j += 3; // NOT FOR REPLICATION
            int x = Close(t, j); k.ExprT = t.GetRange(j + 1, x - j - 1); k.Expr = text.Substring(t[j].P, t[x].E - t[j].P); j = x + 1;
            k.Name = k.Name ?? "CK__" + Name + "__" + (col ?? "") + "__" + Hash(k.Expr);
        }
        else
        {
            if (col != null) { k.Cols.Add(col); k.Desc.Add(false); }
            else if (j < e && t[j].Op("(")) j = List(t, j, k.Cols, k.Desc);
            if (k.Kind == "FK")
            {
                if (t[j].Is("REFERENCES")) j++;
                int n = j; k.Ref = Lexer.Name(t, ref n)[2]; j = n;
                if (j < e && t[j].Op("(")) j = List(t, j, k.RefCols, new List<bool>());
                while (j + 1 < e && t[j].Is("ON") && (t[j + 1].Is("DELETE") || t[j + 1].Is("UPDATE")))
                {
                    int s = j; j += 2; if (t[j].Is("NO") || t[j].Is("SET")) j++; j++;
                    k.Actions += " " + string.Join(" ", t.Skip(s).Take(j - s).Select(x => x.S.ToUpperInvariant()));
                }
            }
            k.Name = k.Name ?? (k.Kind == "FK" ? "FK__" + Name + "__" + k.Ref : k.Kind + "__" + Name) + "__" + Hash(Name + k.Kind + string.Join(",", k.Cols));
            while (j < e) // WITH (...), ON [PRIMARY], NOT FOR REPLICATION
                if (t[j].Is("WITH") && j + 1 < e && t[j + 1].Op("(")) j = Close(t, j + 1) + 1;
                else if (t[j].Is("ON")) j += 2;
                else if (t[j].Is("NOT") && j + 1 < e && t[j + 1].Is("FOR")) j += 3;
                else break;
        }
        Cons.Add(k);
    }

    static int List(List<T> t, int open, List<string> names, List<bool> desc)
    {
        int x = Close(t, open);
        for (int i = open + 1; i < x; i++)
            if (t[i].Name && !t[i].Is("ASC") && !t[i].Is("DESC")) { names.Add(t[i].S); desc.Add(i + 1 < x && t[i + 1].Is("DESC")); }
        return x + 1;
    }

    static string Hash(string s) { uint h = 2166136261; foreach (char c in s.ToUpperInvariant()) h = (h ^ c) * 16777619; return h.ToString("X8"); }

    // SQLite DDL: identity columns get an after-insert trigger (seed and increment kept).
    public List<string> ToSqlite(Tr tr)
    {
        var parts = Cols.Select(c => Q(c.Name) + " " + c.Lite + (c.NotNull && !c.Ident ? " NOT NULL" : "")
            + (c.DefT != null ? " DEFAULT (" + tr.Run(c.DefT, 0, c.DefT.Count) + ")" : "")).ToList();
        foreach (var k in Cons)
        {
            string cols = "(" + string.Join(",", k.Cols.Select(Lexer.Q)) + ")";
            if (k.Kind == "PK") parts.Add("PRIMARY KEY " + cols);
            else if (k.Kind == "UQ") parts.Add("UNIQUE " + cols);
            else if (k.Kind == "CK") parts.Add("CHECK (" + tr.Run(k.ExprT, 0, k.ExprT.Count) + ")");
            else parts.Add("FOREIGN KEY " + cols + " REFERENCES " + Q(k.Ref) + (k.RefCols.Count > 0 ? "(" + string.Join(",", k.RefCols.Select(Lexer.Q)) + ")" : "") + k.Actions);
        }
        var r = new List<string> { "CREATE TABLE " + Q(Name) + " (" + string.Join(", ", parts) + ")" };
        // The next identity is MAX plus the increment, or the seed on an empty table (seed 1,
        // increment 1: IFNULL(NULL, 0) + 1 gives 1). Numbers freed by deleting the highest rows
        // are therefore handed out again, and an explicit value is kept without IDENTITY_INSERT.
        // SQL Server's counter never goes back, and it refuses explicit values unless
        // IDENTITY_INSERT is ON.
        foreach (var c in Cols.Where(x => x.Ident))
            r.Add("CREATE TRIGGER " + Q("__identity_" + Name + "_" + c.Name) + " AFTER INSERT ON " + Q(Name) + " WHEN NEW." + Q(c.Name)
                + " IS NULL BEGIN UPDATE " + Q(Name) + " SET " + Q(c.Name) + " = (SELECT IFNULL(MAX(" + Q(c.Name) + "), " + (c.Seed - c.Inc) + ") + " + c.Inc
                + " FROM " + Q(Name) + ") WHERE rowid = NEW.rowid; END");
        // DECIMAL(p,s) and NUMERIC(p,s) round to s places, as SQL Server stores them (s is 0 if not given).
        var dec = Cols.Where(c => c.U == "DECIMAL" || c.U == "NUMERIC").Select(c => Q(c.Name) + " = ROUND(" + Q(c.Name) + ", " + (c.Args.Count > 1 ? c.Args[1] : "0") + ")").ToList();
        foreach (var ev in dec.Count > 0 ? new[] { "INSERT", "UPDATE" } : new string[0])
            r.Add("CREATE TRIGGER " + Q("__scale_" + ev + "_" + Name) + " AFTER " + ev + " ON " + Q(Name) + " BEGIN UPDATE " + Q(Name) + " SET " + string.Join(", ", dec) + " WHERE rowid = NEW.rowid; END");
        return r;
    }

    // The CREATE TABLE text the catalogue keeps after ALTER TABLE ... DROP COLUMN or sp_rename.
    public string Text()
    {
        var parts = Cols.Select(c => c.Sql + (c.Def != null ? " CONSTRAINT [" + c.DefName + "] DEFAULT " + c.Def : "")).ToList();
        foreach (var k in Cons)
        {
            string cols = "(" + string.Join(",", k.Cols.Select((c, i) => "[" + c + "]" + (k.Desc[i] ? " DESC" : ""))) + ")";
            parts.Add("CONSTRAINT [" + k.Name + "] " + (k.Kind == "PK" ? "PRIMARY KEY " + (k.Clustered ? "CLUSTERED " : "NONCLUSTERED ") + cols
                : k.Kind == "UQ" ? "UNIQUE " + (k.Clustered ? "CLUSTERED " : "") + cols : k.Kind == "CK" ? "CHECK " + k.Expr
                : "FOREIGN KEY " + cols + " REFERENCES [" + k.Ref + "]" + (k.RefCols.Count > 0 ? "(" + string.Join(",", k.RefCols.Select(c => "[" + c + "]")) + ")" : "") + k.Actions));
        }
        return "CREATE TABLE [" + Name + "] (" + string.Join(", ", parts) + ")";
    }

    // SQL Server keeps a default as "((0))", "('Y')" or "(getdate())".
    public static string StoredDefault(Col c)
    {
        if (c.Def == null) return null;
        var t = c.DefT; int a = 0, b = t.Count;
        while (b - a > 2 && t[a].Op("(") && Close(t, a) == b - 1) { a++; b--; }
        string d = c.Def.Substring(t[a].P - t[0].P, t[b - 1].E - t[a].P);
        return t[b - 1].K == K.N && (b - a == 1 || b - a == 2 && (t[a].Op("-") || t[a].Op("+"))) ? "((" + d + "))" : "(" + d + ")";
    }

    // The rows the form's CreateTableScript procedure returns for this table.
    public List<string> Script()
    {
        var r = new List<string> { "CREATE TABLE dbo.[" + Name + "]", "(" };
        for (int i = 0; i < Cols.Count; i++)
        {
            var c = Cols[i];
            r.Add("\n[" + c.Name + "] " + c.DataType.ToUpperInvariant() + (c.IsChar ? "(" + c.Len + ")" : "")
                + (c.U == "DECIMAL" || c.U == "NUMERIC" ? "(" + (c.Args.Count > 0 ? c.Args[0] : "18") + "," + (c.Args.Count > 1 ? c.Args[1] : "0") + ")" : "")
                + (c.Ident ? " IDENTITY(" + c.Seed + "," + c.Inc + ")" : "") + (c.NotNull ? " NOT NULL " : " NULL ")
                + (c.Def != null ? "CONSTRAINT [" + c.DefName + "] DEFAULT" + StoredDefault(c) : "")
                + (i == Cols.Count - 1 ? "" : ","));
        }
        foreach (var k in Cons.Where(x => x.Kind == "FK"))
            r.Add(",CONSTRAINT [" + k.Name + "] FOREIGN KEY (" + string.Join(",", k.Cols) + ") REFERENCES [" + k.Ref + "](" + string.Join(",", k.RefCols) + ")");
        foreach (var k in Cons.Where(x => x.Kind == "CK")) r.Add(",CONSTRAINT [" + k.Name + "] CHECK " + k.Expr);
        foreach (var k in Cons.Where(x => x.Kind == "PK" || x.Kind == "UQ"))
            r.Add(",CONSTRAINT " + k.Name + (k.Kind == "PK" ? " PRIMARY KEY " + (k.Clustered ? " CLUSTERED " : " NONCLUSTERED ") : " UNIQUE ")
                + (k.Kind == "UQ" && !k.Clustered ? " NONCLUSTERED " : "") + "("
                + string.Join(",", k.Cols.Select((c, i) => "[" + c + "]" + (k.Desc[i] ? " DESC" : " ASC"))) + ")");
        r.Add(")");
        return r;
    }
}
