// T-SQL of this code base on SQLite: lexer, statement parser, interpreter (IF/BEGIN/DECLARE/SET/EXEC/RETURN) and translator.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

class SqlErr : Exception { public int Num; public SqlErr(string m, int n = 50000) : base(m) { Num = n; } }
class Ret : Exception { public int V; public Ret(int v) { V = v; } }
class Tok { public char K; public string T; public string U => K == 'i' ? T.ToUpperInvariant() : null; }
class Node { public string Kind; public List<Tok> T; public Node A, B; public List<Node> Body; }
class Proc { public string Name; public List<(string Name, bool Out, List<Tok> Dflt)> Ps = new(); public Node Body; }

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var L = new List<Tok>(); int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'')
            {
                var sb = new StringBuilder(); i++;
                while (true)
                {
                    if (i >= n) throw new SqlErr("Unclosed quotation mark after the character string '" + sb + "'.", 105);
                    if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i += 2; continue; } i++; break; }
                    sb.Append(s[i++]);
                }
                L.Add(new Tok { K = 's', T = sb.ToString() }); continue;
            }
            if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder(); i++;
                while (i < n) { if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } break; } sb.Append(s[i++]); }
                i++; L.Add(new Tok { K = 'q', T = sb.ToString() }); continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                int j = i + 2; while (j < n && Uri.IsHexDigit(s[j])) j++;
                L.Add(new Tok { K = 'x', T = s.Substring(i + 2, j - i - 2) }); i = j; continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int j = i; while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                if (j < n && (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+')) { j += 2; while (j < n && char.IsDigit(s[j])) j++; }
                L.Add(new Tok { K = 'n', T = s.Substring(i, j - i) }); i = j; continue;
            }
            if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
            {
                int j = i + 1; while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
                L.Add(new Tok { K = c == '@' ? 'v' : 'i', T = s.Substring(i, j - i) }); i = j; continue;
            }
            if (i + 1 < n) { var two = s.Substring(i, 2); if (two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||") { L.Add(new Tok { K = 'o', T = two }); i += 2; continue; } }
            L.Add(new Tok { K = 'o', T = c.ToString() }); i++;
        }
        return L;
    }
}

class Parser
{
    List<Tok> t; int p;
    public Parser(List<Tok> t) { this.t = t; }
    string Up(int k) => k < t.Count && k >= 0 ? t[k].U : null;
    bool Semi() { if (p < t.Count && t[p].K == 'o' && t[p].T == ";") { p++; return true; } return false; }
    public List<Node> All() { var l = new List<Node>(); while (p < t.Count) { if (Semi()) continue; l.Add(Stmt()); } return l; }
    static readonly HashSet<string> Starts = new() { "IF", "BEGIN", "ELSE", "DECLARE", "EXEC", "EXECUTE", "RETURN", "INSERT", "UPDATE", "DELETE", "ALTER", "CREATE", "PRINT", "WHILE", "GO", "TRUNCATE", "DROP", "SET", "SELECT", "END" };

    Node Stmt()
    {
        var u = Up(p);
        if (u == "IF")
        {
            p++; int s = p; int e = Scan(p, null); var n = new Node { Kind = "IF", T = t.GetRange(s, e - s) }; p = e;
            if (p >= t.Count) throw new SqlErr("Incorrect syntax near the end of the batch.", 102);
            n.A = Stmt(); Semi(); if (Up(p) == "ELSE") { p++; n.B = Stmt(); }
            return n;
        }
        if (u == "BEGIN" && Up(p + 1) is not ("TRAN" or "TRANSACTION"))
        {
            p++; var b = new Node { Kind = "BLOCK", Body = new() };
            while (Up(p) != "END") { if (p >= t.Count) throw new SqlErr("Incorrect syntax: missing END.", 102); if (Semi()) continue; b.Body.Add(Stmt()); }
            p++; return b;
        }
        if (u == "CREATE" && Up(p + 1) is "PROCEDURE" or "PROC" or "FUNCTION")
        {
            bool fn = Up(p + 1) == "FUNCTION"; p += 2; int s = p;
            int d = 0; while (p < t.Count && !(d == 0 && Up(p) == "AS")) { if (t[p].T == "(" && t[p].K == 'o') d++; if (t[p].T == ")" && t[p].K == 'o') d--; p++; }
            var head = t.GetRange(s, p - s); p++;
            // Function bodies are skipped and kept nowhere, so they can't be called; a CREATE
            // PROCEDURE sent in a batch becomes a PROC node that Exec ignores, so only procedures
            // from the schema file exist, unlike SQL Server, which creates both.
            if (fn) { int depth = 0; do { var x = Up(p); if (x is "BEGIN" or "CASE") depth++; else if (x == "END") depth--; p++; } while (depth > 0 && p < t.Count); return new Node { Kind = "FUNC" }; }
            return new Node { Kind = "PROC", T = head, A = Stmt() };
        }
        int st = p; p = Scan(p + 1, Up(st)); return new Node { Kind = "S", T = t.GetRange(st, p - st) };
    }

    // End of a simple statement (or of an IF condition when k0 == null), at paren depth 0.
    int Scan(int i, string k0)
    {
        int depth = 0, cased = 0; bool sawSet = false, insOpen = k0 == "INSERT";
        for (; i < t.Count; i++)
        {
            var k = t[i];
            if (k.K == 'o')
            {
                if (k.T == "(") depth++;
                else if (k.T == ")") { if (--depth < 0) throw new SqlErr("Incorrect syntax near ')'.", 102); }
                else if (k.T == ";" && depth == 0) break;
                continue;
            }
            if (depth > 0) continue;
            var u = k.U; if (u == null) continue;
            if (u == "CASE") { cased++; continue; }
            if (u == "END") { if (cased > 0) { cased--; continue; } break; }
            if (cased > 0) continue;
            if (k0 == "CREATE") { if (u is "CREATE" or "GO") break; continue; }
            if (u == "VALUES") insOpen = false;
            if (!Starts.Contains(u)) continue;
            if (u == "SET" && k0 == "UPDATE" && !sawSet) { sawSet = true; continue; }
            if (u == "SELECT") { if (Up(i - 1) is "UNION" or "ALL" or "EXCEPT" or "INTERSECT") continue; if (insOpen) { insOpen = false; continue; } }
            break;
        }
        if (depth > 0) throw new SqlErr("Incorrect syntax near the end of the batch.", 102);
        return i;
    }
}

static class Schema
{
    public static List<List<Tok>> Creates = new();
    public static Dictionary<string, Proc> Procs = new(StringComparer.OrdinalIgnoreCase);
    public static readonly object Lock = new();
    public static void Load(string text)
    {
        foreach (var n in new Parser(Lexer.Lex(text)).All())
        {
            if (n.Kind == "PROC")
            {
                var h = n.T; int i = 0; var pr = new Proc();
                while (i + 1 < h.Count && h[i + 1].T == ".") i += 2;
                pr.Name = h[i++].T;
                var ps = h.Skip(i).Where((x, j) => true).ToList();
                if (ps.Count > 0 && ps[0].T == "(" && ps[^1].T == ")") ps = ps.GetRange(1, ps.Count - 2);
                foreach (var seg in Session.SplitTop(ps, 0, ps.Count))
                {
                    var tk = ps.GetRange(seg.a, seg.b - seg.a); if (tk.Count == 0) continue;
                    bool o = tk.Any(x => x.U is "OUTPUT" or "OUT");
                    int eq = tk.FindIndex(x => x.K == 'o' && x.T == "=");
                    List<Tok> d = null; if (eq > 0) d = tk.Skip(eq + 1).TakeWhile(x => x.U is not ("OUTPUT" or "OUT")).ToList();
                    pr.Ps.Add((tk[0].T.ToLowerInvariant(), o, d));
                }
                pr.Body = n.A; Procs[pr.Name] = pr;
            }
            else if (n.Kind == "S" && n.T[0].U == "CREATE") Creates.Add(n.T);
        }
    }
}

static class Conv
{
    public static readonly CultureInfo IC = CultureInfo.InvariantCulture;
    public const string F = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] Fmts = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss:fff", "yyyy-MM-dd HH:mm:ss.ff", "yyyy-MM-dd HH:mm:ss.f", "yyyy-MM-dd HH:mm:ss.fffffff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.fff", "yyyy/M/d H:mm:ss", "yyyy/M/d H:mm", "yyyy/M/d", "yyyy-M-d H:mm:ss", "yyyy-M-d H:mm", "yyyy-M-d", "yyyyMMdd", "HH:mm:ss", "HH:mm", "HH:mm:ss.fff", "H:mm", "H:mm:ss" };
    public static DateTime? Dt(object v)
    {
        if (v is DateTime d) return d;
        if (v is not string s) return null;
        s = s.Trim(); if (s.Length < 4) return null;
        if (DateTime.TryParseExact(s, Fmts, IC, DateTimeStyles.NoCurrentDateDefault, out d) ||
            ((s.Contains('-') || s.Contains('/')) && s.Length >= 8 && DateTime.TryParse(s, IC, DateTimeStyles.NoCurrentDateDefault, out d)))
            return d.Year == 1 ? new DateTime(1900, 1, 1) + d.TimeOfDay : d;
        return null;
    }
    public static string Fmt(DateTime d) => d.ToString(F, IC);
    public static object Num(object v)
    {
        switch (v)
        {
            case null: case DBNull: return null;
            case long or double: return v;
            case int or short or byte: return Convert.ToInt64(v);
            case bool b: return b ? 1L : 0L;
            case decimal or float: return Convert.ToDouble(v);
            case string s:
                s = s.Trim();
                if (long.TryParse(s, NumberStyles.Integer, IC, out var l)) return l;
                if (double.TryParse(s, NumberStyles.Float, IC, out var d)) return d;
                return null;
        }
        return null;
    }
    public static string Str(object v) => v switch { null => null, double d => d.ToString("0.###############", IC), DateTime t => Fmt(t), byte[] b => Encoding.UTF8.GetString(b), bool b => b ? "1" : "0", _ => Convert.ToString(v, IC) };
    public static object ToDb(object v) => v switch
    {
        null => DBNull.Value, bool b => b ? 1L : 0L, int or short or byte or long => Convert.ToInt64(v),
        decimal m => m == Math.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m,
        float f => (double)f, DateTime d => Fmt(d), Guid g => g.ToString().ToUpperInvariant(), _ => v
    };
    public static object ForWire(char t, object v)
    {
        if (v == null || v is DBNull) return null;
        try
        {
            switch (t)
            {
                case 'i': case 'l': { var n = Num(v); if (n == null) return null; var lv = n is double x ? (long)Math.Truncate(x) : (long)n; return t == 'i' && (lv < int.MinValue || lv > int.MaxValue) ? null : lv; }
                case 'b': { if (v is string s && bool.TryParse(s, out var bb)) return bb; var n = Num(v); return n == null ? null : Convert.ToDouble(n) != 0; }
                case 'f': { var n = Num(v); return n == null ? null : Convert.ToDouble(n); }
                case 'd': { var n = Num(v); return n == null ? null : n is long l ? (decimal)l : (decimal)(double)n; }
                case 't': return Dt(v);
                case 'x': return v is byte[] ? v : Encoding.UTF8.GetBytes(Str(v));
                default: return Str(v);
            }
        }
        catch (OverflowException) { return null; }
    }
    public static int Ci(string a, string b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
    public static int DtCmp(string a, string b) { var x = Dt(a); var y = Dt(b); return x != null && y != null ? x.Value.CompareTo(y.Value) : Ci(a, b); }
    /// <summary>
    /// Quarter, microsecond and nanosecond are not recognized and raise error 155, though SQL
    /// Server accepts them.
    /// </summary>
    static string Unit(string u) => u.ToUpperInvariant() switch { "YY" or "YYYY" or "YEAR" => "y", "MM" or "M" or "MONTH" => "M", "DD" or "D" or "DAY" or "DY" or "Y" => "d", "HH" or "HOUR" => "h", "MI" or "N" or "MINUTE" => "m", "SS" or "S" or "SECOND" => "s", "WK" or "WW" or "WEEK" => "w", "MS" or "MILLISECOND" => "ms", _ => throw new SqlErr("'" + u + "' is not a recognized datediff option.", 155) };
    public static object DateDiff(string u, object a, object b)
    {
        var x = Dt(a); var y = Dt(b); if (x == null || y == null) return null;
        DateTime p = x.Value, q = y.Value;
        return Unit(u) switch
        {
            "y" => (long)(q.Year - p.Year), "M" => (long)((q.Year - p.Year) * 12 + q.Month - p.Month), "d" => (long)(q.Date - p.Date).TotalDays,
            "w" => (long)((q.Date.AddDays(-(int)q.DayOfWeek) - p.Date.AddDays(-(int)p.DayOfWeek)).TotalDays / 7),
            "h" => (long)(Tr(q, TimeSpan.TicksPerHour) - Tr(p, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour,
            "m" => (long)(Tr(q, TimeSpan.TicksPerMinute) - Tr(p, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute,
            "s" => (long)(Tr(q, TimeSpan.TicksPerSecond) - Tr(p, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond,
            _ => (long)(q - p).TotalMilliseconds
        };
    }
    static long Tr(DateTime d, long unit) => d.Ticks / unit * unit;
    public static object DateAdd(string u, object n, object d)
    {
        var x = Dt(d); var k = Num(n); if (x == null || k == null) return null; double v = Convert.ToDouble(k); int i = (int)v;
        var r = Unit(u) switch { "y" => x.Value.AddYears(i), "M" => x.Value.AddMonths(i), "d" => x.Value.AddDays(i), "w" => x.Value.AddDays(7 * i), "h" => x.Value.AddHours(i), "m" => x.Value.AddMinutes(i), "s" => x.Value.AddSeconds(i), _ => x.Value.AddMilliseconds(i) };
        return Fmt(r);
    }
    public static object Add(object a, object b, bool sub)
    {
        if (a == null || b == null) return null;
        if (!sub && a is string sa && b is string sb) return sa + sb;
        if (a is string s1 && Num(s1) == null && Dt(s1) is DateTime d1 && Num(b) is object nb) return Fmt(d1.AddDays(Convert.ToDouble(nb) * (sub ? -1 : 1)));
        if (!sub && b is string s2 && Num(s2) == null && Dt(s2) is DateTime d2 && Num(a) is object na) return Fmt(d2.AddDays(Convert.ToDouble(na)));
        var x = Num(a); var y = Num(b);
        // A non-numeric string plus a number is concatenated: 'a' + 1 gives 'a1', where SQL Server
        // fails converting 'a' to int.
        if (x == null || y == null) { if (sub) throw new SqlErr("Conversion failed when converting a value to a number.", 245); return Str(a) + Str(b); }
        if (x is long l1 && y is long l2) return sub ? l1 - l2 : l1 + l2;
        return sub ? Convert.ToDouble(x) - Convert.ToDouble(y) : Convert.ToDouble(x) + Convert.ToDouble(y);
    }
    public static object Convert_(string type, object x, object style)
    {
        if (x == null) return null;
        type = type.ToUpperInvariant(); int pi = type.IndexOf('('); string bt = pi < 0 ? type : type[..pi];
        int n = -1; if (pi > 0) int.TryParse(type[(pi + 1)..].TrimEnd(')').Split(',')[0], out n);
        switch (bt)
        {
            case "VARCHAR": case "NVARCHAR": case "CHAR": case "NCHAR": case "TEXT": case "NTEXT":
                {
                    string s;
                    // Only styles 108, 23, 112, 111, 102, 121 and 25 have their own format; any
                    // other, such as 101, gives yyyy-MM-dd HH:mm:ss, and a style only applies to a
                    // string that parses as a date.
                    if (style != null && x is string xs && Dt(xs) is DateTime d)
                        s = d.ToString(Convert.ToInt32(style) switch { 108 => "HH:mm:ss", 23 => "yyyy-MM-dd", 112 => "yyyyMMdd", 111 => "yyyy/MM/dd", 102 => "yyyy.MM.dd", 121 or 25 => F, _ => "yyyy-MM-dd HH:mm:ss" }, IC);
                    else s = Str(x);
                    if (pi < 0 && s.Length > 30) s = s[..30];
                    if (n > 0 && s.Length > n) s = s[..n];
                    if (n > 0 && bt.EndsWith("CHAR") && !bt.Contains("VAR")) s = s.PadRight(n);
                    return s;
                }
            // A decimal string such as '1.7' converts to 1 here, where SQL Server fails to convert
            // it to int, and no range is checked, so TINYINT accepts 300.
            case "INT": case "BIGINT": case "SMALLINT": case "TINYINT":
                { var v = Num(x); if (v == null) throw new SqlErr("Conversion failed when converting the varchar value '" + Str(x) + "' to data type int.", 245); return v is double dd ? (long)Math.Truncate(dd) : v; }
            case "DATETIME": case "SMALLDATETIME": case "DATETIME2": case "DATE":
                { var d = Dt(x); if (d == null) throw new SqlErr("Conversion failed when converting date and/or time from character string.", 241); return bt == "DATE" ? d.Value.ToString("yyyy-MM-dd") : Fmt(d.Value); }
            case "DECIMAL": case "NUMERIC": case "FLOAT": case "REAL": case "MONEY":
                {
                    var v = Num(x); if (v == null) throw new SqlErr("Error converting data type varchar to numeric.", 8114);
                    int sc = 0; if (bt is "DECIMAL" or "NUMERIC") { var parts = pi > 0 ? type[(pi + 1)..].TrimEnd(')').Split(',') : new string[0]; sc = parts.Length > 1 ? int.Parse(parts[1]) : 0; return sc == 0 ? (object)(long)Math.Round(Convert.ToDouble(v)) : Math.Round(Convert.ToDouble(v), sc); }
                    // MONEY keeps every digit of the double, where SQL Server rounds to four
                    // decimal places.
                    return Convert.ToDouble(v);
                }
            // A string such as 'true' gives NULL, since only numbers are read, while SQL Server
            // converts 'TRUE' and 'FALSE' to 1 and 0.
            case "BIT": { var v = Num(x); return v == null ? null : Convert.ToDouble(v) != 0 ? 1L : 0L; }
        }
        return x;
    }
}

class Session
{
    SqliteConnection C; public string Db; string curSchema, curDb; W w; int doneTok = 0xFD;
    Dictionary<string, object> V = new();
    HashSet<string> used = new();
    HashSet<string> attached = new(StringComparer.OrdinalIgnoreCase);
    long rowcount;

    public Session(string db)
    {
        Db = db; curDb = db;
        lock (Schema.Lock)
        {
            C = new SqliteConnection("Data Source=" + Path.Combine(Program.DataDir, db + ".db") + ";Pooling=False;Default Timeout=30");
            C.Open(); Register();
            Exec("PRAGMA journal_mode=WAL");
            if (Convert.ToInt64(Scalar("SELECT count(*) FROM sqlite_master")) == 0) Apply(null, db);
        }
    }
    public void Close() { try { C.Dispose(); } catch { } }

    void Register()
    {
        C.CreateCollation("CI", Conv.Ci);
        C.CreateCollation("DT", Conv.DtCmp);
        C.CreateFunction("tnow", () => Conv.Fmt(DateTime.Now));
        C.CreateFunction("tadd", (object a, object b) => Conv.Add(N(a), N(b), false));
        C.CreateFunction("tsub", (object a, object b) => Conv.Add(N(a), N(b), true));
        C.CreateFunction("tlen", (object a) => N(a) == null ? null : (object)(long)Conv.Str(a).TrimEnd(' ').Length);
        // A negative length gives an empty string here and in tleft, where LEFT and RIGHT in SQL
        // Server raise an invalid length error.
        C.CreateFunction("tright", (object a, object n) => N(a) == null ? null : Right(Conv.Str(a), Convert.ToInt32(Conv.Num(n))));
        C.CreateFunction("tleft", (object a, object n) => { if (N(a) == null) return null; var s = Conv.Str(a); int k = Convert.ToInt32(Conv.Num(n)); return k >= s.Length ? s : s[..Math.Max(0, k)]; });
        C.CreateFunction("tcharindex", (object a, object b, object st) =>
        {
            if (N(a) == null || N(b) == null) return null; var h = Conv.Str(b); int s0 = N(st) == null ? 0 : Math.Max(0, Convert.ToInt32(Conv.Num(st)) - 1);
            return s0 > h.Length ? 0L : (object)(long)(h.IndexOf(Conv.Str(a), s0, StringComparison.OrdinalIgnoreCase) + 1);
        });
        C.CreateFunction("tconv", (string t, object x, object s) => Conv.Convert_(t, N(x), N(s)));
        C.CreateFunction("tdatediff", (string u, object a, object b) => Conv.DateDiff(u, N(a), N(b)));
        C.CreateFunction("tdateadd", (string u, object n, object d) => Conv.DateAdd(u, N(n), N(d)));
        C.CreateFunction("tsplit", (object s, object sep) => System.Text.Json.JsonSerializer.Serialize(N(s) == null ? new string[0] : Conv.Str(s).Split(Conv.Str(sep) ?? ",")));
    }
    static object N(object v) => v is DBNull ? null : v;
    static string Right(string s, int n) => n >= s.Length ? s : s[^Math.Max(0, n)..];

    public void Exec(string sql) { using var c = C.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }
    object Scalar(string sql) { var (_, rows) = Query(sql); return rows.Count > 0 ? rows[0][0] : null; }

    SqliteCommand Cmd(string sql)
    {
        var c = C.CreateCommand(); c.CommandText = sql;
        foreach (var u in used)
        {
            if (u == "@__rowcount") { c.Parameters.AddWithValue(u, rowcount); continue; }
            if (!V.TryGetValue(u, out var v)) throw new SqlErr("Must declare the scalar variable \"" + u + "\".", 137);
            c.Parameters.AddWithValue(u, Conv.ToDb(v));
        }
        return c;
    }
    (List<Col>, List<object[]>) Query(string sql)
    {
        using var c = Cmd(sql); using var r = c.ExecuteReader();
        int n = r.FieldCount; var decl = new string[n]; var cols = new List<Col>(); var rows = new List<object[]>();
        for (int i = 0; i < n; i++) { try { decl[i] = r.GetDataTypeName(i).ToUpperInvariant(); } catch { decl[i] = ""; } }
        while (r.Read()) { var row = new object[n]; for (int i = 0; i < n; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i); rows.Add(row); }
        for (int i = 0; i < n; i++)
        {
            var d = decl[i]; var col = new Col { Name = r.GetName(i) };
            if (col.Name.IndexOfAny(new[] { '(', '\'' }) >= 0 || col.Name.Length > 0 && char.IsDigit(col.Name[0])) col.Name = ""; // unnamed expression
            if (d == "" || d is "INTEGER" or "TEXT" or "BLOB" or "REAL")
            {
                var vals = rows.Select(x => x[i]).Where(x => x != null).ToList();
                // A column with no declared type takes its type from the returned values, so an
                // empty or all-NULL one is sent as nvarchar(max) and the same query may change
                // type between runs, where SQL Server types columns from the query.
                col.T = vals.Count > 0 && vals.All(x => x is string v && v.Length == 23 && v[10] == ' ' && v[19] == '.' && Conv.Dt(v) != null) ? 't'
                      : vals.Count == 0 || vals.Any(x => x is string) ? 's' : vals.Any(x => x is byte[]) ? 'x' : vals.Any(x => x is double) ? 'f'
                      : vals.All(x => (long)x >= int.MinValue && (long)x <= int.MaxValue) ? 'i' : 'l';
            }
            else if (d.Contains("BIGINT")) col.T = 'l';
            else if (d.Contains("INT")) col.T = 'i';
            else if (d == "BIT") col.T = 'b';
            else if (d.StartsWith("DECIMAL") || d.StartsWith("NUMERIC")) { col.T = 'd'; var ps = d.Split('_'); if (ps.Length == 3) { col.P = byte.Parse(ps[1]); col.S = byte.Parse(ps[2]); } else col.S = 0; }
            else if (d is "FLOAT" or "REAL" or "DOUBLE") col.T = 'f';
            else if (d.Contains("DATE") || d == "TIME") col.T = 't';
            else if (d is "IMAGE" or "VARBINARY" or "BINARY" or "BLOB") col.T = 'x';
            else col.T = 's';
            cols.Add(col);
        }
        return (cols, rows);
    }
    int NonQuery(string sql) { using var c = Cmd(sql); return c.ExecuteNonQuery(); }

    // ---------- execution ----------
    public void Batch(string sql, W w)
    {
        // The first error ends the whole batch, while SQL Server by default goes on after most
        // statement-level errors.
        try { Run(sql, new Dictionary<string, object>(), w, false); w.Done(0xFD, 0, 0, 0); }
        catch (SqlErr e) { w.Error(e.Num, e.Message); w.Done(0xFD, 2, 0, 0); }
        catch (Ret) { w.Done(0xFD, 0, 0, 0); }
        catch (Exception e) { w.Error(e is SqliteException se ? 50000 + se.SqliteErrorCode : 50000, e.Message); w.Done(0xFD, 2, 0, 0); }
    }
    public void Run(string sql, Dictionary<string, object> vars, W w, bool inProc)
    {
        V = vars.ToDictionary(k => "@" + k.Key.TrimStart('@').ToLowerInvariant(), k => k.Value); this.w = w; doneTok = inProc ? 0xFF : 0xFD;
        foreach (var n in new Parser(Lexer.Lex(sql)).All()) Exec(n);
    }
    void Exec(Node n)
    {
        if (n.Kind == "BLOCK") { foreach (var x in n.Body) Exec(x); return; }
        if (n.Kind == "IF") { if (Convert.ToInt64(Scalar("SELECT CASE WHEN " + Sql(n.T, 0, n.T.Count) + " THEN 1 ELSE 0 END")) == 1) Exec(n.A); else if (n.B != null) Exec(n.B); return; }
        if (n.Kind != "S") return;
        Simple(n.T);
    }
    void Simple(List<Tok> t)
    {
        var u = t[0].U;
        switch (u)
        {
            case "SELECT":
                {
                    int i = 1; if (t.Count > 1 && t[1].U == "TOP") i = t[2].T == "(" ? 6 : 3;
                    if (i + 1 < t.Count && t[i].K == 'v' && t[i + 1].T == "=") { AssignSelect(t, i); return; }
                    var (cols, rows) = Query(Sql(t, 0, t.Count));
                    w?.ResultSet(cols, rows); w?.Done(doneTok, 0x11, 0xC1, rows.Count); rowcount = rows.Count; return;
                }
            case "INSERT": case "UPDATE": case "DELETE":
                {
                    int k = NonQuery(u == "UPDATE" ? UpdateFrom(t) : Sql(t, 0, t.Count)); rowcount = k;
                    w?.Done(doneTok, 0x11, u == "INSERT" ? 0xC3 : u == "UPDATE" ? 0xC5 : 0xC4, k); return;
                }
            // Only SET @var = expr assigns; SET NOCOUNT and other options are ignored, so row
            // counts are always sent, where NOCOUNT ON stops them in SQL Server.
            case "SET":
                if (t.Count > 2 && t[1].K == 'v' && t[2].T == "=") V[t[1].T.ToLowerInvariant()] = Scalar("SELECT " + Sql(t, 3, t.Count));
                return;
            case "DECLARE":
                foreach (var (a, b) in SplitTop(t, 1, t.Count))
                {
                    // The declared type is ignored, so DECLARE @s VARCHAR(2) = 'abc' keeps 'abc',
                    // which SQL Server would truncate to 'ab'.
                    var name = t[a].T.ToLowerInvariant(); int eq = -1; for (int i = a; i < b; i++) if (t[i].T == "=" && t[i].K == 'o') { eq = i; break; }
                    V[name] = eq > 0 ? Scalar("SELECT " + Sql(t, eq + 1, b)) : null;
                }
                return;
            case "EXEC": case "EXECUTE":
                {
                    int i = 1; var parts = Chain(t, ref i); var args = new List<(string, object)>(); var outs = new List<(string, string)>();
                    foreach (var (a, b0) in SplitTop(t, i, t.Count))
                    {
                        int b = b0; bool o = t[b - 1].U is "OUTPUT" or "OUT"; if (o) b--;
                        string pn = null; int s = a; if (b - a > 2 && t[a].K == 'v' && t[a + 1].T == "=") { pn = t[a].T; s = a + 2; }
                        if (o && t[s].K == 'v') outs.Add((pn ?? "#" + args.Count, t[s].T.ToLowerInvariant()));
                        args.Add((pn, Scalar("SELECT " + Sql(t, s, b))));
                    }
                    var (st, vars) = CallProc(parts, args);
                    foreach (var (pn, vn) in outs) if (vars.TryGetValue(pn.TrimStart('@'), out var v)) V[vn] = v;
                    return;
                }
            case "RETURN": throw new Ret(t.Count > 1 ? Convert.ToInt32(Conv.Num(Scalar("SELECT " + Sql(t, 1, t.Count))) ?? 0) : 0);
            case "ALTER": Alter(t); return;
            case "CREATE": Create(t); return;
            // PRINT sends nothing, where SQL Server returns the text as an informational message.
            case "PRINT": return;
        }
        // Any other statement, including WHILE, TRUNCATE, DROP, BEGIN TRAN, COMMIT and ROLLBACK,
        // ends with a syntax error, where SQL Server runs it; transactions only come through TM
        // requests.
        throw new SqlErr("Incorrect syntax near '" + t[0].T + "'.", 102);
    }

    void AssignSelect(List<Tok> t, int fi)
    {
        var names = new List<string>(); var nt = new List<Tok>(); int depth = 0; bool itemStart = false;
        for (int i = 0; i < t.Count; i++)
        {
            var k = t[i];
            if (k.T == "(" && k.K == 'o') depth++; if (k.T == ")" && k.K == 'o') depth--;
            if (depth == 0 && (i == fi || itemStart) && k.K == 'v' && i + 1 < t.Count && t[i + 1].T == "=") { names.Add(k.T.ToLowerInvariant()); i++; itemStart = false; continue; }
            itemStart = depth == 0 && k.K == 'o' && k.T == ",";
            nt.Add(k);
        }
        var (_, rows) = Query(Sql(nt, 0, nt.Count));
        if (rows.Count > 0) for (int j = 0; j < names.Count; j++) V[names[j]] = rows[^1][j];
        rowcount = rows.Count;
    }

    static List<string> Chain(List<Tok> t, ref int i)
    {
        var parts = new List<string> { t[i].T };
        while (i + 1 < t.Count && t[i + 1].T == "." && t[i + 1].K == 'o') { i++; if (i + 1 < t.Count && (t[i + 1].K is 'i' or 'q')) parts.Add(t[++i].T); else parts.Add(""); }
        i++; return parts;
    }
    public static List<(int a, int b)> SplitTop(List<Tok> t, int a, int b)
    {
        var r = new List<(int, int)>(); int d = 0, s = a;
        for (int i = a; i < b; i++) { var k = t[i]; if (k.K != 'o') continue; if (k.T == "(") d++; else if (k.T == ")") d--; else if (k.T == "," && d == 0) { r.Add((s, i)); s = i + 1; } }
        if (b > s) r.Add((s, b)); return r;
    }

    (string db, string obj) Target(List<string> p)
    {
        int k = p.FindIndex(x => x.Equals("dbo", StringComparison.OrdinalIgnoreCase));
        if (k >= 0 && k < p.Count - 1) return (k > 0 ? p[k - 1] : null, p[k + 1]);
        if (p.Count >= 3 && p[1] == "") return (p[0], p[2]);
        return (null, p[^1]);
    }

    public (int status, Dictionary<string, object> vars) CallProc(string name, List<(string, object)> args, W w, bool inProc)
    {
        this.w = w; doneTok = inProc ? 0xFF : 0xFD; int i = 0;
        return CallProc(Chain(Lexer.Lex(name), ref i), args);
    }
    (int, Dictionary<string, object>) CallProc(List<string> parts, List<(string name, object val)> args)
    {
        var (db, pn) = Target(parts);
        // Procedures are looked up by bare name only, so the same ones exist in every database.
        if (!Schema.Procs.TryGetValue(pn, out var pr)) throw new SqlErr("Could not find stored procedure '" + pn + "'.", 2812);
        var saveV = V; var saveS = curSchema; var saveD = curDb;
        try
        {
            if (db != null) { curSchema = Attach(db); curDb = curSchema ?? Db; }
            var nv = new Dictionary<string, object>();
            for (int i = 0; i < pr.Ps.Count; i++)
            {
                // Arguments that match no parameter are ignored, where SQL Server fails with too
                // many arguments.
                var p = pr.Ps[i]; int ai = args.FindIndex(a => a.name != null && a.name.TrimStart('@').Equals(p.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
                if (ai < 0 && i < args.Count && string.IsNullOrEmpty(args[i].name)) ai = i;
                if (ai >= 0) nv[p.Name] = args[ai].val;
                else if (p.Dflt != null) { V = nv; nv[p.Name] = Scalar("SELECT " + Sql(p.Dflt, 0, p.Dflt.Count)); }
                else if (p.Out) nv[p.Name] = null;
                else throw new SqlErr("Procedure or function '" + pn + "' expects parameter '" + p.Name + "', which was not supplied.", 201);
            }
            V = nv; int st = 0;
            try { Exec(pr.Body); } catch (Ret r) { st = r.V; }
            // Every parameter's value comes back, output or not, and callers pick the ones they
            // marked OUTPUT, where SQL Server rejects OUTPUT on a parameter not declared so.
            return (st, pr.Ps.ToDictionary(p => p.Name.TrimStart('@'), p => V[p.Name], StringComparer.OrdinalIgnoreCase));
        }
        finally { V = saveV; curSchema = saveS; curDb = saveD; }
    }

    // Schema name for a database: null for this connection's default database, else an attached file.
    string Attach(string db)
    {
        if (db.Equals(Db, StringComparison.OrdinalIgnoreCase) || db.Equals("main", StringComparison.OrdinalIgnoreCase)) return null;
        if (attached.Contains(db)) return db;
        lock (Schema.Lock)
        {
            using (var c = C.CreateCommand()) { c.CommandText = "ATTACH DATABASE @f AS " + Q(db); c.Parameters.AddWithValue("@f", Path.Combine(Program.DataDir, db + ".db")); c.ExecuteNonQuery(); }
            attached.Add(db); Exec("PRAGMA " + Q(db) + ".journal_mode=WAL");
            if (Convert.ToInt64(Scalar("SELECT count(*) FROM " + Q(db) + ".sqlite_master")) == 0) Apply(db, db);
        }
        return db;
    }
    void Apply(string sch, string dbName)
    {
        var s = curSchema; var d = curDb; var ww = w; w = null; curSchema = sch; curDb = dbName;
        try { foreach (var t in Schema.Creates) Simple(t); }
        finally { curSchema = s; curDb = d; w = ww; }
    }

    // ---------- DDL ----------
    string TableName(List<Tok> t, ref int i) { var (db, obj) = Target(Chain(t, ref i)); var sch = db == null ? curSchema : Attach(db); return (sch != null ? Q(sch) + "." : "") + Q(obj); }
    string Sch(string full) => full.Contains("].[") ? full[..(full.IndexOf("].[") + 2)] : "";
    string Bare(string full) => full.Contains("].[") ? full[(full.IndexOf("].[") + 2)..] : full;

    void Create(List<Tok> t)
    {
        int i = 2; var kind = t[1].U;
        if (kind == "VIEW")
        {
            var name = TableName(t, ref i); i++; var s = curSchema; curSchema = null;
            try { Exec("CREATE VIEW " + name + " AS " + Sql(t, i, t.Count)); } finally { curSchema = s; }
            return;
        }
        if (kind != "TABLE") throw new SqlErr("CREATE " + kind + " is not supported here.", 102);
        // A # name is an ordinary identifier, so a #temp table becomes a lasting table in the
        // database file, seen by every session, where SQL Server keeps it private and drops it
        // with the session.
        var tn = TableName(t, ref i);
        if (t[i].T != "(" || t[^1].T != ")") throw new SqlErr("Incorrect syntax near '" + t[i].T + "'.", 102);
        var defs = new List<string>(); var nows = new List<string>();
        foreach (var (a, b) in SplitTop(t, i + 1, t.Count - 1))
        {
            // Table constraints are dropped and ColDef keeps only IDENTITY, NOT NULL and DEFAULT,
            // so other keys, unique and foreign keys and checks are not enforced, unlike SQL
            // Server.
            if (t[a].U is "CONSTRAINT" or "PRIMARY" or "UNIQUE" or "INDEX" or "FOREIGN" or "CHECK") continue;
            var (def, now) = ColDef(t, a, b, false); defs.Add(def);
        }
        Exec("CREATE TABLE " + tn + " (" + string.Join(", ", defs) + ")");
    }
    void Alter(List<Tok> t)
    {
        int i = 2; if (t[1].U != "TABLE") throw new SqlErr("Incorrect syntax near 'ALTER'.", 102);
        var tn = TableName(t, ref i);
        if (t[i].U != "ADD") throw new SqlErr("Only ALTER TABLE ... ADD is supported.", 102);
        foreach (var (a, b) in SplitTop(t, i + 1, t.Count))
        {
            var (def, now) = ColDef(t, a, b, true);
            try { Exec("ALTER TABLE " + tn + " ADD COLUMN " + def); }
            catch (SqliteException e) when (e.Message.Contains("duplicate column")) { throw new SqlErr("Column names in each table must be unique. Column name '" + t[a].T + "' in table '" + Bare(tn) + "' is specified more than once.", 2705); }
            // Existing rows get the current time even for a nullable column without WITH VALUES,
            // where SQL Server leaves them NULL; the trigger also overwrites an explicit NULL on
            // insert, which SQL Server keeps.
            if (now)
            {
                var col = Q(t[a].T);
                Exec("UPDATE " + tn + " SET " + col + "=tnow()");
                Exec("CREATE TRIGGER " + Sch(tn) + Q("dflt_" + Bare(tn).Trim('[', ']') + "_" + t[a].T) + " AFTER INSERT ON " + Bare(tn) + " BEGIN UPDATE " + Bare(tn) + " SET " + col + "=tnow() WHERE rowid=new.rowid AND " + col + " IS NULL; END");
            }
        }
    }
    (string, bool) ColDef(List<Tok> t, int a, int b, bool alter)
    {
        string name = t[a].T; int i = a + 1; string ty = t[i++].U ?? t[i - 1].T.ToUpperInvariant(); string args = null;
        if (i < b && t[i].T == "(") { int e = i; while (t[e].T != ")") e++; args = string.Concat(t.GetRange(i + 1, e - i - 1).Select(x => x.T)); i = e + 1; }
        string decl = ty is "DECIMAL" or "NUMERIC" ? "DECIMAL_" + (args ?? "18,0").Replace(",", "_") + (args != null && !args.Contains(',') ? "_0" : "")
                    : ty == "MONEY" ? "DECIMAL_19_4" : args == null || args.ToUpperInvariant() == "MAX" ? ty : ty + "(" + args + ")";
        bool ident = false, notNull = false, now = false; string dflt = null;
        while (i < b)
        {
            var u = t[i].U;
            if (u == "IDENTITY") { ident = true; i++; if (i < b && t[i].T == "(") { while (t[i].T != ")") i++; i++; } continue; }
            if (u == "NOT" && i + 1 < b && t[i + 1].U == "NULL") { notNull = true; i += 2; continue; }
            if (u == "CONSTRAINT" || u == "COLLATE") { i += 2; continue; }
            if (u == "DEFAULT")
            {
                i++; int s = i; int d = 0;
                do { if (t[i].T == "(") d++; if (t[i].T == ")") d--; i++; } while (i < b && (d > 0 || (t[i - 1].T == "-" && t[i - 1].K == 'o')));
                if (i < b && t[i].T == "(" && t[i - 1].K == 'i') { do { if (t[i].T == "(") d++; if (t[i].T == ")") d--; i++; } while (d > 0); }
                var inner = t.GetRange(s, i - s).Where(x => !(x.K == 'o' && x.T is "(" or ")")).ToList();
                if (inner.Count > 0 && inner[0].U is "GETDATE" or "SYSDATETIME" or "CURRENT_TIMESTAMP") now = true;
                else dflt = string.Concat(inner.Select(x => x.K == 's' ? Lit(x.T) : x.T));
                continue;
            }
            i++;
        }
        string coll = ty.Contains("CHAR") || ty.Contains("TEXT") || ty is "UNIQUEIDENTIFIER" or "SYSNAME" ? " COLLATE CI" : ty.Contains("DATE") || ty == "TIME" ? " COLLATE DT" : "";
        // IDENTITY seed and increment are ignored; SQLite numbers from 1 upward by 1.
        if (ident) return (Q(name) + " INTEGER PRIMARY KEY AUTOINCREMENT", false);
        var def = Q(name) + " " + decl + (notNull && !(alter && now) ? " NOT NULL" : "");
        if (now && !alter) def += " DEFAULT (strftime('%Y-%m-%d %H:%M:%f','now','localtime'))";
        if (dflt != null) def += " DEFAULT " + dflt;
        return (def + coll, now);
    }

    // UPDATE T SET … FROM T a JOIN x b ON c WHERE w  →  UPDATE T AS a SET … FROM x b WHERE c AND w
    // UPDATE a SET … names the target by its alias. A LEFT JOIN keeps the target rows without a match: the target
    // joins a second copy of itself by rowid, and that copy carries the outer join (… FROM T a_ LEFT JOIN x b ON c).
    string UpdateFrom(List<Tok> t)
    {
        int f = -1, d = 0; for (int i = 0; i < t.Count; i++) { if (t[i].T == "(") d++; if (t[i].T == ")") d--; if (d == 0 && t[i].U == "FROM") { f = i; break; } }
        if (f < 0) return Sql(t, 0, t.Count);
        int j = 1; var target = Target(Chain(t, ref j)).obj; int k = f + 1; var first = Target(Chain(t, ref k)).obj; int firstEnd = k;
        if (k >= t.Count || t[k].K is not ('i' or 'q') || t[k].U is "INNER" or "LEFT" or "JOIN" or "WHERE") return Sql(t, 0, t.Count);
        var alias = t[k]; k++;
        if (!first.Equals(target, StringComparison.OrdinalIgnoreCase) && !alias.T.Equals(target, StringComparison.OrdinalIgnoreCase)) return Sql(t, 0, t.Count);
        bool left = t[k].U == "LEFT"; if (t[k].U is "INNER" or "LEFT") k++; if (left && t[k].U == "OUTER") k++; if (t[k].U != "JOIN") return Sql(t, 0, t.Count); k++;
        int on = k; d = 0; while (!(d == 0 && t[on].U == "ON")) { if (t[on].T == "(") d++; if (t[on].T == ")") d--; on++; }
        int wh = on; d = 0; while (wh < t.Count && !(d == 0 && t[wh].U == "WHERE")) { if (t[wh].T == "(") d++; if (t[wh].T == ")") d--; wh++; }
        var copy = new Tok { K = 'i', T = alias.T + "_" };
        List<Tok> Part(int a, int n) => t.GetRange(a, n).Select((x, i) => left && x.T.Equals(alias.T, StringComparison.OrdinalIgnoreCase) && a + i + 1 < t.Count && t[a + i + 1].T == "." ? copy : x).ToList();
        var table = t.GetRange(f + 1, firstEnd - f - 1);
        var nt = new List<Tok> { t[0] }; nt.AddRange(table); nt.Add(new Tok { K = 'i', T = "AS" }); nt.Add(alias);
        nt.AddRange(t.GetRange(j, f + 1 - j));
        if (left)
        {
            nt.AddRange(table); nt.Add(copy); nt.Add(new Tok { K = 'i', T = "LEFT" }); nt.Add(new Tok { K = 'i', T = "JOIN" });
            nt.AddRange(t.GetRange(k, on - k)); nt.AddRange(Part(on, wh - on));
            nt.AddRange(new[] { new Tok { K = 'i', T = "WHERE" }, alias, new Tok { K = 'o', T = "." }, new Tok { K = 'i', T = "rowid" }, new Tok { K = 'o', T = "=" }, copy, new Tok { K = 'o', T = "." }, new Tok { K = 'i', T = "rowid" } });
        }
        else
        {
            nt.AddRange(t.GetRange(k, on - k)); nt.Add(new Tok { K = 'i', T = "WHERE" }); nt.Add(new Tok { K = 'o', T = "(" }); nt.AddRange(t.GetRange(on + 1, wh - on - 1)); nt.Add(new Tok { K = 'o', T = ")" });
        }
        if (wh < t.Count) { nt.Add(new Tok { K = 'i', T = "AND" }); nt.Add(new Tok { K = 'o', T = "(" }); nt.AddRange(Part(wh + 1, t.Count - wh - 1)); nt.Add(new Tok { K = 'o', T = ")" }); }
        return Sql(nt, 0, nt.Count);
    }

    // ---------- translation of one statement or expression ----------
    static readonly HashSet<string> Kw = new() { "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "BETWEEN", "EXISTS", "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "OUTER", "CROSS", "FULL", "GROUP", "BY", "ORDER", "ASC", "DESC", "HAVING", "UNION", "ALL", "DISTINCT", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "CASE", "WHEN", "THEN", "ELSE", "END", "OVER", "PARTITION", "ESCAPE", "TOP", "DEFAULT", "EXCEPT", "INTERSECT", "ANY", "SOME", "ROWS", "RANGE", "PRECEDING", "FOLLOWING", "UNBOUNDED", "CURRENT", "ROW", "COLLATE" };
    static string Q(string s) => "[" + s.Replace("]", "]]") + "]";
    static string Lit(string s) => "'" + s.Replace("'", "''") + "'";
    string Sql(List<Tok> t, int a, int b) { used = new(); return Tr(t, a, b); }

    string Tr(List<Tok> t, int a, int b)
    {
        var ps = new List<(string s, bool prim)>(); string limit = null, alias = null;
        string Prev() => ps.Count > 0 ? ps[^1].s : null;
        for (int i = a; i < b; i++)
        {
            var k = t[i];
            switch (k.K)
            {
                case 's':
                    if (i + 1 < b && t[i + 1].K == 'o' && t[i + 1].T == "=" && Prev() is null or "," or "SELECT" or "DISTINCT") { alias = k.T; i++; continue; }
                    ps.Add((Lit(k.T), true)); continue;
                case 'n': ps.Add((k.T, true)); continue;
                case 'x': ps.Add(("X'" + k.T + "'", true)); continue;
                case 'v': ps.Add((Var(k.T), true)); continue;
                case 'o':
                    if (k.T == "(") { int e = Match(t, i, b); ps.Add(("(" + Tr(t, i + 1, e) + ")", true)); i = e; continue; }
                    if (k.T == ")") throw new SqlErr("Incorrect syntax near ')'.", 102);
                    if (k.T == "," && alias != null) { ps.Add(("AS " + Q(alias), false)); alias = null; }
                    ps.Add((k.T == "!<" ? ">=" : k.T == "!>" ? "<=" : k.T == ";" ? "" : k.T, false)); continue;
            }
            int j = i; var parts = new List<string> { k.T };
            while (j + 1 < b && t[j + 1].K == 'o' && t[j + 1].T == ".") { j++; if (j + 1 < b && (t[j + 1].K is 'i' or 'q' || t[j + 1].T == "*")) parts.Add(t[++j].T); else parts.Add(""); }
            bool call = j + 1 < b && t[j + 1].K == 'o' && t[j + 1].T == "(";
            var u = k.U; var pv = Prev();
            if (parts.Count == 1 && k.K == 'i' && !(call && u is "LEFT" or "RIGHT") && Kw.Contains(u))
            {
                if (u == "TOP")
                {
                    if (t[i + 1].T == "(") { limit = Tr(t, i + 2, i + 3); i += 3; } else { limit = t[i + 1].K == 'v' ? Var(t[i + 1].T) : t[i + 1].T; i++; }
                    continue;
                }
                if (u == "FROM" && alias != null) { ps.Add(("AS " + Q(alias), false)); alias = null; }
                ps.Add((u, u == "NULL"));
                if (u == "INSERT" && t[i + 1].U != "INTO") ps.Add(("INTO", false));
                if (u == "DELETE" && t[i + 1].U != "FROM") ps.Add(("FROM", false));
                continue;
            }
            if (call && !(pv is "INTO" or "UPDATE" or "TABLE") && (parts.Count == 1 || parts[^1].Equals("split", StringComparison.OrdinalIgnoreCase)))
            {
                int e = Match(t, j + 1, b); ps.Add((Func(parts[^1].ToUpperInvariant(), t, j + 2, e), true)); i = e; continue;
            }
            ps.Add((Name(parts, pv is "FROM" or "JOIN" or "INTO" or "UPDATE"), true)); i = j;
        }
        if (alias != null) ps.Add(("AS " + Q(alias), false));
        // unary minus, then + and - as tadd/tsub (string concatenation, date arithmetic)
        for (int i = 0; i + 1 < ps.Count; i++)
            if (!ps[i].prim && ps[i].s is "-" or "+" && (i == 0 || !ps[i - 1].prim) && ps[i + 1].prim) { ps[i] = (ps[i].s + ps[i + 1].s, true); ps.RemoveAt(i + 1); }
        for (int i = 1; i + 1 < ps.Count; i++)
        {
            if (ps[i].prim || ps[i].s is not ("+" or "-") || !ps[i - 1].prim || !ps[i + 1].prim) continue;
            int l = i - 1; while (l >= 2 && !ps[l - 1].prim && ps[l - 1].s is "*" or "/" or "%" && ps[l - 2].prim) l -= 2;
            int r = i + 1; while (r + 2 < ps.Count && !ps[r + 1].prim && ps[r + 1].s is "*" or "/" or "%" && ps[r + 2].prim) r += 2;
            var f = (ps[i].s == "+" ? "tadd(" : "tsub(") + string.Join(" ", ps.GetRange(l, i - l).Select(x => x.s)) + "," + string.Join(" ", ps.GetRange(i + 1, r - i).Select(x => x.s)) + ")";
            ps.RemoveRange(l, r - l + 1); ps.Insert(l, (f, true)); i = l;
        }
        var sql = string.Join(" ", ps.Select(x => x.s));
        return limit != null ? sql + " LIMIT " + limit : sql;
    }
    static int Match(List<Tok> t, int i, int b)
    {
        int d = 0; for (int j = i; j < b; j++) { if (t[j].K != 'o') continue; if (t[j].T == "(") d++; else if (t[j].T == ")" && --d == 0) return j; }
        throw new SqlErr("Incorrect syntax: missing ')'.", 102);
    }
    string Var(string v)
    {
        var u = v.ToUpperInvariant();
        if (u == "@@IDENTITY") return "last_insert_rowid()";
        if (u == "@@ROWCOUNT") { used.Add("@__rowcount"); return "@__rowcount"; }
        // @@ERROR and @@TRANCOUNT always read 0 and other @@ values NULL, whatever has happened,
        // unlike SQL Server.
        if (u.StartsWith("@@")) return u == "@@ERROR" || u == "@@TRANCOUNT" ? "0" : "NULL";
        var l = v.ToLowerInvariant(); used.Add(l); return l;
    }
    string Name(List<string> p, bool table)
    {
        if (p.Count == 2 && p[0].Equals("sys", StringComparison.OrdinalIgnoreCase) && p[1].Equals("objects", StringComparison.OrdinalIgnoreCase)) return Sys("sysobjects", curSchema);
        bool qualified = p.Count >= 3 || (p.Count == 2 && p[0].Equals("dbo", StringComparison.OrdinalIgnoreCase));
        if (!qualified)
        {
            var last = p[^1].ToLowerInvariant();
            if (p.Count == 1 && last is "sysobjects" or "syscolumns" or "spt_values") return Sys(last, curSchema);
            if (p.Count == 1 && last == "short_str") return "CAST([value] AS TEXT) AS [short_str]";
            if (p.Count == 1 && table && curSchema != null) return Q(curSchema) + "." + Q(p[0]);
            return string.Join(".", p.Select(x => x == "*" ? x : Q(x)));
        }
        var (db, obj) = Target(p);
        if (obj.ToLowerInvariant() is "sysobjects" or "syscolumns" or "spt_values") return Sys(obj.ToLowerInvariant(), db == null || db.Equals("master", StringComparison.OrdinalIgnoreCase) ? curSchema : Attach(db));
        var sch = db == null ? curSchema : Attach(db);
        int oi = p.FindLastIndex(x => x.Equals(obj, StringComparison.OrdinalIgnoreCase));
        return (sch != null ? Q(sch) + "." : "") + string.Join(".", p.Skip(oi).Select(x => x == "*" ? x : Q(x)));
    }
    string Sys(string which, string sch)
    {
        var s = sch != null ? Q(sch) + "." : ""; var sn = Lit(sch ?? "main");
        return which switch
        {
            "sysobjects" => "(SELECT name COLLATE CI AS id, name COLLATE CI AS name, name COLLATE CI AS object_id, (CASE type WHEN 'table' THEN 'U' ELSE 'V' END) COLLATE CI AS xtype, (CASE type WHEN 'table' THEN 'U' ELSE 'V' END) COLLATE CI AS type FROM " + s + "sqlite_master WHERE type IN ('table','view'))",
            "syscolumns" => "(SELECT m.name COLLATE CI AS id, c.name COLLATE CI AS name FROM " + s + "sqlite_master m JOIN pragma_table_info(m.name, " + sn + ") c WHERE m.type IN ('table','view'))",
            _ => "(WITH RECURSIVE n(number) AS (SELECT 0 UNION ALL SELECT number+1 FROM n WHERE number<2047) SELECT number, 'P' AS type FROM n)"
        };
    }
    string Func(string u, List<Tok> t, int a, int b)
    {
        var args = SplitTop(t, a, b); string A(int i) => i < args.Count ? Tr(t, args[i].a, args[i].b) : "NULL";
        string Raw(int i) => string.Concat(t.GetRange(args[i].a, args[i].b - args[i].a).Select(x => x.T)).ToUpperInvariant();
        switch (u)
        {
            // GETUTCDATE gives local time like GETDATE, not UTC as in SQL Server.
            case "GETDATE": case "SYSDATETIME": case "GETUTCDATE": return "tnow()";
            case "ISNULL": return "ifnull(" + A(0) + "," + A(1) + ")";
            case "LEN": return "tlen(" + A(0) + ")";
            // SQLite length() counts the characters of text, not bytes, so an nvarchar value reads
            // half of what SQL Server reports.
            case "DATALENGTH": return "length(" + A(0) + ")";
            // SQLite substr counts a negative start from the end, where SUBSTRING starts before
            // the first character: start -1, length 3 on 'abc' gives 'c' here and 'a' in SQL
            // Server.
            case "SUBSTRING": return "substr(" + A(0) + "," + A(1) + "," + A(2) + ")";
            case "CHARINDEX": return "tcharindex(" + A(0) + "," + A(1) + "," + A(2) + ")";
            case "RIGHT": return "tright(" + A(0) + "," + A(1) + ")";
            case "LEFT": return "tleft(" + A(0) + "," + A(1) + ")";
            case "CONVERT": return "tconv(" + Lit(Raw(0)) + "," + A(1) + "," + A(2) + ")";
            case "CAST":
                {
                    int k = args[0].b - 1; while (k > args[0].a && t[k].U != "AS") k--;
                    return "tconv(" + Lit(string.Concat(t.GetRange(k + 1, args[0].b - k - 1).Select(x => x.T)).ToUpperInvariant()) + "," + Tr(t, args[0].a, k) + ",NULL)";
                }
            case "DATEDIFF": return "tdatediff(" + Lit(Raw(0)) + "," + A(1) + "," + A(2) + ")";
            case "DATEADD": return "tdateadd(" + Lit(Raw(0)) + "," + A(1) + "," + A(2) + ")";
            case "DB_NAME": return Lit(curDb);
            // OBJECT_ID returns the name it is given, not an integer id as in SQL Server; the
            // emulated sysobjects also uses the name as id, so the two still match.
            case "OBJECT_ID": return A(0);
            // IDENT_CURRENT ignores its table, and these and @@IDENTITY all give SQLite's last
            // rowid on this connection, which any insert sets, not only one into an identity
            // column.
            case "SCOPE_IDENTITY": case "IDENT_CURRENT": return "last_insert_rowid()";
            case "SPLIT": return "json_each(tsplit(" + A(0) + "," + A(1) + "))";
            // NEWID gives 32 hex digits without hyphens, where SQL Server gives the hyphenated
            // uniqueidentifier form.
            case "NEWID": return "upper(hex(randomblob(16)))";
        }
        return u + "(" + string.Join(",", args.Select(x => Tr(t, x.a, x.b))) + ")";
    }
}
