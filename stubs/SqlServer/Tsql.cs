// Stand-in for SQL Server: a small replacement used for testing/running the project, not the real server.
// This file turns the T-SQL forms the project uses into SQLite statements.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Splits T-SQL text into statements and rewrites each as SQLite text. Lex makes the tokens, and
/// Translate cuts them at a top-level ';' or at a statement keyword that Continues does not join to
/// the current statement. One strips storage options, fixes table and column types and passes the
/// tokens to Emit. Emit maps functions, casts and literals, and records cast types per alias in
/// Hints and Seen.
/// </summary>
enum TK { Word, Str, Num, Param, Op }

record Tok(TK K, string T)
{
    public string U => K == TK.Word ? T.Trim('[', ']', '"').ToUpperInvariant() : T;
}

// K: i int, l bigint, d decimal(P,S), f float, s nvarchar(P chars, -1 = max), t datetime, b bit
record ColType(char K, int P = 0, int S = 0)
{
    public static ColType Parse(string decl)
    {
        var m = Regex.Match(decl ?? "", @"^\s*\[?([A-Za-z_0-9 ]+?)\]?\s*(?:\(\s*(-?\d+|MAX)\s*(?:,\s*(\d+)\s*)?\))?\s*$", RegexOptions.IgnoreCase);
        if (!m.Success) return null;
        string n = m.Groups[1].Value.ToUpperInvariant();
        int? p = m.Groups[2].Success ? (m.Groups[2].Value.ToUpperInvariant() == "MAX" ? -1 : int.Parse(m.Groups[2].Value)) : null;
        int s = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
        if (n.Contains("BIGINT")) return new('l');
        if (n.Contains("INT")) return new('i');
        if (n is "BIT" or "BOOLEAN") return new('b');
        if (n.StartsWith("DECIMAL") || n == "NUMERIC") return new('d', Math.Clamp(p ?? 18, 1, 38), s);
        if (n == "MONEY") return new('d', 19, 4);
        if (n == "SMALLMONEY") return new('d', 10, 4);
        if (n is "FLOAT" or "REAL" or "DOUBLE") return new('f');
        if (n.Contains("DATE") || n.Contains("TIME")) return new('t');
        if (n.Contains("CHAR") || n.Contains("TEXT") || n.Contains("CLOB") || n is "UNIQUEIDENTIFIER" or "XML")
            return new('s', p is null or -1 or > 4000 ? (n.Contains("TEXT") || p != null ? -1 : 4000) : Math.Max(1, p.Value));
        return null;
    }
}

class Stmt
{
    public string Sql, Verb;
    public bool Skip;
    public bool? FmtOnly;
    public long Cap = -1;
    public bool Pct;
    public Dictionary<string, ColType> Hints = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, List<string>> Refs = new(StringComparer.OrdinalIgnoreCase); // alias -> names in its expression
}

static class Tsql
{
    // Types seen in CONVERT/CAST around a column alias anywhere (script, views, queries).
    public static readonly ConcurrentDictionary<string, ColType> Seen = new(StringComparer.OrdinalIgnoreCase);
    public const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
    public const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly HashSet<string> Starts = new() { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "SET", "DECLARE", "USE", "PRINT", "EXEC", "EXECUTE", "TRUNCATE" };
    static readonly Regex DateRx = new(@"^(?:(\d{1,2})/(\d{1,2})/(\d{4})|(\d{4})[-/.](\d{1,2})[-/.](\d{1,2}))(?:[ T]+(\d{1,2}):(\d{2})(?::(\d{2})(?:\.(\d{1,7}))?)?\s*([AaPp][Mm])?)?$");

    // A date written as m/d/yyyy, yyyy/m/d or yyyy-m-d (optionally with a time) in the one stored form; else null.
    public static string NormDate(string s)
    {
        var m = DateRx.Match(s.Trim());
        if (!m.Success) return null;
        var g = m.Groups;
        int G(int i) => g[i].Success ? int.Parse(g[i].Value) : 0;
        int y = g[3].Success ? G(3) : G(4), mo = g[3].Success ? G(1) : G(5), d = g[3].Success ? G(2) : G(6), h = G(7);
        if (g[11].Success) h = h % 12 + (char.ToUpper(g[11].Value[0]) == 'P' ? 12 : 0);
        double ms = g[10].Success ? double.Parse("0." + g[10].Value, CultureInfo.InvariantCulture) * 1000 : 0;
        if (mo < 1 || mo > 12 || d < 1 || d > DateTime.DaysInMonth(y, mo) || h > 23 || G(8) > 59 || G(9) > 59) return null;
        return new DateTime(y, mo, d, h, G(8), G(9)).AddMilliseconds(Math.Round(ms)).ToString(DateFmt, CultureInfo.InvariantCulture);
    }

    static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; continue; }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            int st = i;
            if (c == '\'')
            {
                for (i++; i < n; i++) if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') i++; else break; }
                i = Math.Min(i + 1, n);
                r.Add(new(TK.Str, s[st..i]));
            }
            else if (c == '[' || c == '"')
            {
                int e = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                i = e < 0 ? n : e + 1;
                r.Add(new(TK.Word, s[st..i]));
            }
            else if (char.IsLetter(c) || c == '_' || c == '#' || c == '@')
            {
                for (i++; i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$' or '@'); i++) { }
                r.Add(c == '@' ? new(TK.Param, s[st..i].ToUpperInvariant()) : new(TK.Word, s[st..i]));
            }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                for (; i < n && (char.IsDigit(s[i]) || s[i] == '.'); i++) { }
                if (i + 1 < n && (s[i] | 32) == 'e' && (char.IsDigit(s[i + 1]) || s[i + 1] is '+' or '-'))
                    for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                r.Add(new(TK.Num, s[st..i]));
            }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                i += two is "<=" or ">=" or "<>" or "!=" or "||" ? 2 : 1;
                r.Add(new(TK.Op, s[st..i]));
            }
        }
        return r;
    }

    static int Match(List<Tok> t, int open)
    {
        for (int d = 0, i = open; i < t.Count; i++)
            if (t[i].T == "(") d++;
            else if (t[i].T == ")" && --d == 0) return i;
        return t.Count;
    }

    // Index of the first (or last) top-level token with text w in [a, b), else b (or -1).
    static int Find(List<Tok> t, int a, int b, string w, bool last = false)
    {
        int found = last ? -1 : b;
        for (int d = 0, i = a; i < b; i++)
        {
            if (t[i].T == "(") d++; else if (t[i].T == ")") d--;
            else if (d == 0 && (t[i].K == TK.Word ? t[i].U : t[i].T) == w) { found = i; if (!last) break; }
        }
        return found;
    }

    // Where T-SQL needs no ';' between statements: a statement keyword at top level starts a new one.
    static bool Continues(List<Tok> cur, string w)
    {
        string first = cur[0].U, prev = cur[^1].K == TK.Word ? cur[^1].U : cur[^1].T;
        return w switch
        {
            "SELECT" => prev is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS" or "(" || (first == "INSERT" && !cur.Any(x => x.U is "VALUES" or "SELECT")),
            "SET" => (first == "UPDATE" && !cur.Any(x => x.U == "SET")) || first == "ALTER",
            "DELETE" or "UPDATE" => prev == "ON",
            "DROP" => first == "ALTER",
            _ => false
        };
    }

    public static List<Stmt> Translate(string sql)
    {
        var all = new List<Stmt>();
        var cur = new List<Tok>();
        int depth = 0;
        void Flush() { if (cur.Count > 0) all.Add(One(cur)); cur = new(); }
        foreach (var k in Lex(sql))
        {
            if (depth == 0 && k.T == ";") { Flush(); continue; }
            if (depth == 0 && cur.Count > 0 && k.K == TK.Word && k.T[0] != '[' && Starts.Contains(k.U) && !Continues(cur, k.U)) Flush();
            if (k.T == "(") depth++; else if (k.T == ")") depth = Math.Max(0, depth - 1);
            cur.Add(k);
        }
        Flush();
        return all;
    }

    static Tok W(string s) => new(TK.Word, s);

    static Stmt One(List<Tok> t)
    {
        var st = new Stmt { Verb = t[0].U };
        string second = t.Count > 1 ? t[1].U : "";
        if (st.Verb == "SET" && second == "FMTONLY" && t.Count > 2) st.FmtOnly = t[2].U == "ON";
        // Unlike SQL Server, EXEC and EXECUTE run nothing here, and SET options other than FMTONLY
        // leave no trace. An ALTER that adds or switches CHECK constraints is dropped, so those
        // checks are never enforced.
        if (st.Verb is "SET" or "USE" or "PRINT" or "EXEC" or "EXECUTE" or "GO"
            || (st.Verb is "CREATE" or "ALTER" && second is "DATABASE" or "SCHEMA" or "USER" or "LOGIN")
            || (st.Verb == "ALTER" && t.Any(x => x.U is "CONSTRAINT" or "CHECK" or "NOCHECK")))
        { st.Skip = true; return st; }
        // Storage options, hints, collations and schema prefixes that SQLite has no use for.
        for (int i = 0; i < t.Count; i++)
        {
            string u = t[i].K == TK.Word ? t[i].U : "";
            string next = i + 1 < t.Count ? t[i + 1].U : "";
            int drop = u switch
            {
                "CLUSTERED" or "NONCLUSTERED" or "ROWGUIDCOL" => 1,
                "DBO" when next == "." => 2,
                "COLLATE" or "TEXTIMAGE_ON" => 2,
                "ON" when next == "PRIMARY" && (i + 2 >= t.Count || t[i + 2].U != "KEY") => 2,
                "NOT" when next == "FOR" => 3,
                "WITH" when next == "(" => Match(t, i + 1) - i + 1,
                _ => 0
            };
            if (drop > 0) { t.RemoveRange(i, Math.Min(drop, t.Count - i)); i--; }
        }
        if (t.Count == 0) { st.Skip = true; return st; }
        if (st.Verb == "INSERT" && second != "INTO") t.Insert(1, W("INTO"));
        if (st.Verb == "CREATE" && second == "TABLE") FixCreateTable(t);
        if (st.Verb == "ALTER") { FixTypes(t, 0, t.Count); int a = t.FindIndex(x => x.U == "ADD"); if (a > 0 && a + 1 < t.Count && t[a + 1].U != "COLUMN") t.Insert(a + 1, W("COLUMN")); }
        if (st.Verb == "SELECT")
            for (int i = 1, from = Find(t, 1, t.Count, "FROM"); i < from;)
            {
                int e = Find(t, i, from, ",");
                var it = t.GetRange(i, e - i);
                if (it.Count >= 2 && it[^1].K == TK.Word && it[^2].T != ".") st.Refs[it[^1].U] = it.Where(x => x.K == TK.Word).Select(x => x.U).ToList();
                i = e + 1;
            }
        var o = new List<string>();
        Emit(t, 0, t.Count, o, st);
        st.Sql = string.Join(" ", o);
        return st;
    }

    // Money and decimal columns are stored as REAL (REAL affinity keeps SUM and comparisons numeric);
    // the declared name DECIMAL_REAL(p,s) keeps precision and scale readable through decltype.
    static void FixTypes(List<Tok> t, int a, int b)
    {
        for (int i = a; i < b && i < t.Count; i++)
        {
            string u = t[i].K == TK.Word ? t[i].U : "";
            if (u is "DECIMAL" or "NUMERIC" or "MONEY" or "SMALLMONEY")
            {
                bool args = i + 1 < t.Count && t[i + 1].T == "(";
                t[i] = W(u is "MONEY" or "SMALLMONEY" ? "DECIMAL_REAL(19,4)" : args ? "DECIMAL_REAL" : "DECIMAL_REAL(18,0)");
            }
            else if (u == "MAX" && i > 0 && t[i - 1].T == "(") t[i] = new(TK.Num, "-1");
            else if (t[i].K == TK.Word && t[i].T[0] == '[' && i > 0 && t[i - 1].K == TK.Word && ColType.Parse(u) != null) t[i] = W(u);
        }
    }

    // An IDENTITY column becomes INTEGER PRIMARY KEY AUTOINCREMENT; a separate key on it is dropped.
    static void FixCreateTable(List<Tok> t)
    {
        int open = t.FindIndex(x => x.T == "(");
        if (open < 0) return;
        int close = Match(t, open);
        var items = new List<List<Tok>>();
        for (int i = open + 1; i < close;)
        {
            int e = Find(t, i, close, ",");
            items.Add(t.GetRange(i, e - i));
            i = e + 1;
        }
        string id = null;
        foreach (var it in items)
        {
            // Any IDENTITY seed and increment are discarded. AUTOINCREMENT numbers rows from the
            // largest key used plus one, so IDENTITY(100,5) on an empty table gives 1, 2, 3,
            // unlike SQL Server's 100, 105, 110.
            if (it.Count > 0 && it.Any(x => x.U == "IDENTITY"))
            {
                id = it[0].U;
                it.RemoveRange(1, it.Count - 1);
                it.AddRange(new[] { W("INTEGER"), W("PRIMARY"), W("KEY"), W("AUTOINCREMENT") });
            }
            else FixTypes(it, 1, it.Count);
        }
        if (id != null)
            for (int n = items.Count - 1; n >= 0; n--)
            {
                var it = items[n];
                int pk = it.FindIndex(x => x.U == "PRIMARY");
                if (pk < 0 || it[0].U == id || pk + 1 >= it.Count || it[pk + 1].U != "KEY") continue;
                var cols = it.Skip(pk + 2).Where(x => x.K == TK.Word && x.U is not "ASC" and not "DESC").Select(x => x.U).ToList();
                if (cols.Count == 1 && cols[0] == id) items.RemoveAt(n);
                else { it[pk] = W("UNIQUE"); it.RemoveAt(pk + 1); }
            }
        var body = new List<Tok>();
        foreach (var it in items) { if (body.Count > 0) body.Add(new(TK.Op, ",")); body.AddRange(it); }
        t.RemoveRange(open + 1, close - open - 1);
        t.InsertRange(open + 1, body);
    }

    static readonly Dictionary<int, string> Styles = new()
    {
        [101] = "%m/%d/%Y", [103] = "%d/%m/%Y", [104] = "%d.%m.%Y", [105] = "%d-%m-%Y",
        [108] = "%H:%M:%S", [112] = "%Y%m%d", [120] = "%Y-%m-%d %H:%M:%S", [23] = "%Y-%m-%d"
    };

    static void Emit(List<Tok> t, int a, int b, List<string> o, Stmt st)
    {
        for (int i = a; i < b; i++)
        {
            var k = t[i];
            string u = k.U;
            bool call = k.K == TK.Word && i + 1 < b && t[i + 1].T == "(";
            if (k.K == TK.Word && u == "SELECT")
            {
                o.Add("SELECT");
                int j = i + 1;
                if (j < b && t[j].U is "DISTINCT" or "ALL") o.Add(t[j++].U);
                if (j < b && t[j].U == "TOP")
                {
                    bool par = ++j < b && t[j].T == "(";
                    if (par) j++;
                    if (!long.TryParse(j < b ? t[j].T : "", out long n)) n = -1;
                    j += par ? 2 : 1;
                    bool pct = j < b && t[j].U == "PERCENT";
                    if (pct) j++;
                    // WITH TIES is passed over and nothing records it, so the tied rows SQL Server
                    // would add are not asked for.
                    if (j + 1 < b && t[j].U == "WITH" && t[j + 1].U == "TIES") j += 2;
                    if (i == 0) { st.Cap = n; st.Pct = pct; }
                }
                i = j - 1;
            }
            else if (call && u is "CONVERT" or "CAST" or "TRY_CONVERT" or "TRY_CAST")
            {
                int close = Match(t, i + 1), ea, eb, style = -1;
                List<Tok> ty;
                if (u.EndsWith("CONVERT"))
                {
                    int c1 = Find(t, i + 2, close, ",");
                    ty = t.GetRange(i + 2, c1 - i - 2);
                    ea = Math.Min(c1 + 1, close);
                    eb = Find(t, ea, close, ",");
                    if (eb + 1 < close) int.TryParse(t[eb + 1].T, out style);
                }
                else
                {
                    eb = Find(t, i + 2, close, "AS", true);
                    if (eb < 0) eb = close;
                    ea = i + 2;
                    ty = t.GetRange(Math.Min(eb + 1, close), close - Math.Min(eb + 1, close));
                }
                var ct = ColType.Parse(string.Concat(ty.Select(x => x.U)));
                var inner = new List<string>();
                Emit(t, ea, eb, inner, st);
                string e = string.Join(" ", inner);
                // A decimal target becomes a rounded REAL, which is binary floating point rather
                // than SQL Server's exact decimal. A style missing from Styles is ignored rather
                // than applied.
                o.Add(ct?.K switch
                {
                    'i' or 'l' or 'b' => $"CAST({e} AS INTEGER)",
                    'd' => $"ROUND(CAST({e} AS REAL),{ct.S})",
                    'f' => $"CAST({e} AS REAL)",
                    's' when Styles.TryGetValue(style, out var f) => $"strftime('{f}',{e})",
                    's' => $"CAST({e} AS TEXT)",
                    _ => $"({e})"
                });
                i = close;
                int a1 = close + 1;
                string alias = a1 + 1 < b && t[a1].U == "AS" ? t[a1 + 1].U
                    : a1 < b && t[a1].K == TK.Word && (a1 + 1 == b || t[a1 + 1].T == "," || t[a1 + 1].U == "FROM") ? t[a1].U : null;
                if (alias != null && ct != null) st.Hints[alias] = Seen[alias] = ct;
            }
            else if (call && u is "GETDATE" or "SYSDATETIME" or "SCOPE_IDENTITY")
            {
                o.Add(u == "SCOPE_IDENTITY" ? "last_insert_rowid()" : Now);
                i = Match(t, i + 1);
            }
            else if (call && u is "ISNULL" or "LEN" or "SUBSTRING")
                o.Add(u == "ISNULL" ? "IFNULL" : u == "LEN" ? "LENGTH" : "SUBSTR");
            else if (k.K == TK.Param)
                o.Add(u == "@@IDENTITY" ? "last_insert_rowid()" : u == "@@ROWCOUNT" ? "changes()" : u);
            else if (k.T == "+" && ((i > a && t[i - 1].K == TK.Str) || (i + 1 < b && t[i + 1].K == TK.Str)))
                o.Add("||"); // string concatenation next to a literal
            else if (k.K == TK.Str)
            {
                string d = NormDate(k.T[1..^1]);
                o.Add(d != null ? "'" + d + "'" : k.T);
            }
            else o.Add(k.T);
        }
    }
}
