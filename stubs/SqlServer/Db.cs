// Stand-in for SQL Server: a small replacement used for testing/running the project, not the real server.
// One SQLite connection per client connection; runs translated statements and types their columns.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

class Col { public string Name; public ColType T; }

class Result
{
    public List<Col> Cols;
    public List<object[]> Rows;
    public long Count = -1;
    public byte Cmd;
    public string Error;
}

class Db : IDisposable
{
    readonly SqliteConnection conn;
    readonly sqlite3 h;
    bool fmtOnly;
    static readonly Regex Stored = new(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

    public Db(string file)
    {
        conn = new SqliteConnection($"Data Source={file};Pooling=False");
        conn.Open();
        h = conn.Handle;
        // Writers that find the file locked wait up to ten seconds and then fail with a busy
        // error, whereas SQL Server by default waits for a lock without limit.
        raw.sqlite3_busy_timeout(h, 10000);
        raw.sqlite3_exec(h, "PRAGMA journal_mode=WAL");
    }

    public bool InTxn => raw.sqlite3_get_autocommit(h) == 0;

    public string Tx(string verb)
    {
        // COMMIT or ROLLBACK with no open transaction returns null, meaning success, whereas SQL
        // Server reports an error for a commit or rollback that has no matching BEGIN TRANSACTION.
        if (verb != "BEGIN" && !InTxn) return null;
        return raw.sqlite3_exec(h, verb) == 0 ? null : raw.sqlite3_errmsg(h).utf8_to_string();
    }

    // Runs a batch; stops after the first failing statement (its Result carries the error) unless !stop.
    public List<Result> Run(string tsql, Dictionary<string, object> prm, bool stop = true)
    {
        var list = new List<Result>();
        foreach (var st in Tsql.Translate(tsql))
        {
            if (st.FmtOnly is bool f) fmtOnly = f;
            var r = st.Skip ? new Result() : RunOne(st, prm);
            list.Add(r);
            if (r.Error != null && stop) break;
        }
        return list;
    }

    Result RunOne(Stmt st, Dictionary<string, object> prm)
    {
        var r = new Result { Cmd = st.Verb switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 } };
        for (string sql = st.Sql; !string.IsNullOrWhiteSpace(sql);)
        {
            if (raw.sqlite3_prepare_v2(h, sql, out var s, out sql) != 0) return Fail(r);
            if (s == null || s.IsInvalid) break;
            using (s)
            {
                for (int i = 1; i <= raw.sqlite3_bind_parameter_count(s); i++)
                {
                    string name = raw.sqlite3_bind_parameter_name(s, i).utf8_to_string()?.ToUpperInvariant();
                    // A parameter that the caller did not send is bound as NULL, where SQL Server
                    // would fail the statement with an undeclared variable error.
                    object v = name != null && prm != null && prm.TryGetValue(name, out var x) ? x : null;
                    _ = v switch
                    {
                        long l => raw.sqlite3_bind_int64(s, i, l),
                        double d => raw.sqlite3_bind_double(s, i, d),
                        string t => raw.sqlite3_bind_text(s, i, t),
                        byte[] b => raw.sqlite3_bind_blob(s, i, b),
                        _ => raw.sqlite3_bind_null(s, i)
                    };
                }
                int nc = raw.sqlite3_column_count(s);
                if (nc == 0)
                {
                    int rc = raw.sqlite3_step(s);
                    if (rc != raw.SQLITE_DONE && rc != raw.SQLITE_ROW) return Fail(r);
                    if (r.Cmd > 0xC1) r.Count = raw.sqlite3_changes(h);
                    if (st.Verb is "CREATE" or "ALTER" or "DROP") decimals = null;
                    continue;
                }
                var rows = new List<object[]>();
                bool limit = !st.Pct && st.Cap >= 0;
                while (!fmtOnly && !(limit && rows.Count >= st.Cap))
                {
                    int rc = raw.sqlite3_step(s);
                    if (rc == raw.SQLITE_DONE) break;
                    if (rc != raw.SQLITE_ROW) return Fail(r);
                    var row = new object[nc];
                    for (int i = 0; i < nc; i++)
                        row[i] = raw.sqlite3_column_type(s, i) switch
                        {
                            raw.SQLITE_INTEGER => raw.sqlite3_column_int64(s, i),
                            raw.SQLITE_FLOAT => raw.sqlite3_column_double(s, i),
                            raw.SQLITE_TEXT => raw.sqlite3_column_text(s, i).utf8_to_string(),
                            raw.SQLITE_BLOB => raw.sqlite3_column_blob(s, i).ToArray(),
                            _ => null
                        };
                    rows.Add(row);
                }
                if (st.Pct && st.Cap >= 0) rows = rows.Take((int)Math.Ceiling(rows.Count * Math.Min(st.Cap, 100) / 100.0)).ToList();
                r.Cols = new();
                for (int i = 0; i < nc; i++)
                {
                    string name = raw.sqlite3_column_name(s, i).utf8_to_string() ?? "";
                    var t = st.Hints.GetValueOrDefault(name) ?? ColType.Parse(raw.sqlite3_column_decltype(s, i).utf8_to_string())
                            ?? FromValues(rows, i, RefType(st, name) ?? Tsql.Seen.GetValueOrDefault(name));
                    if (t.K == 's' && t.P > 0)
                    {
                        int max = rows.Select(x => x[i] is string v ? v.Length : 0).DefaultIfEmpty().Max();
                        // A string column whose values are longer than its declared length is
                        // reported wider, as 4000 or as max (-1), rather than at the declared
                        // length that SQL Server would report.
                        if (max > t.P) t = t with { P = max > 4000 ? -1 : 4000 };
                    }
                    r.Cols.Add(new Col { Name = name, T = t });
                }
                r.Rows = rows;
                r.Count = rows.Count;
            }
        }
        return r;
    }

    // Decimal columns of all tables by name, so that SUM(D), ISNULL(D,0), D*2 ... come back decimal.
    static volatile Dictionary<string, int> decimals;

    ColType RefType(Stmt st, string name)
    {
        if (!st.Refs.TryGetValue(name, out var refs)) return null;
        var map = decimals;
        if (map == null)
        {
            map = new(StringComparer.OrdinalIgnoreCase);
            foreach (var row in Query("SELECT p.name, p.type FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table'"))
                if (ColType.Parse(row[1] as string) is { K: 'd' } d) map[(string)row[0]] = Math.Max(d.S, map.GetValueOrDefault((string)row[0]));
            decimals = map;
        }
        int s = -1;
        foreach (var r in refs) s = Math.Max(s, map.GetValueOrDefault(r, -1));
        return s < 0 ? null : new('d', 38, s);
    }

    List<object[]> Query(string sql)
    {
        var list = new List<object[]>();
        if (raw.sqlite3_prepare_v2(h, sql, out var s) != 0) return list;
        using (s)
            while (raw.sqlite3_step(s) == raw.SQLITE_ROW)
                list.Add(new object[] { raw.sqlite3_column_text(s, 0).utf8_to_string(), raw.sqlite3_column_text(s, 1).utf8_to_string() });
        return list;
    }

    Result Fail(Result r)
    {
        r.Error = raw.sqlite3_errmsg(h).utf8_to_string();
        return r;
    }

    // A column that is an expression: typed from its values, helped by a CONVERT/CAST seen for its name.
    static ColType FromValues(List<object[]> rows, int i, ColType hint)
    {
        bool text = false, date = true, real = false, integer = false, big = false;
        foreach (var row in rows)
            switch (row[i])
            {
                case string s: text = true; date &= Stored.IsMatch(s); break;
                case byte[]: text = true; date = false; break;
                case double: real = true; break;
                case long l: integer = true; big |= l != (int)l; break;
            }
        if (text) return date ? new('t') : hint?.K == 's' ? hint : new('s', 4000);
        if (real) return hint?.K is 'd' or 'f' ? hint : new('d', 38, 4);
        if (integer) return hint != null && hint.K is not 's' and not 't' && !(big && hint.K is 'i' or 'b') ? hint : new(big ? 'l' : 'i');
        return hint ?? new('s', 4000);
    }

    // Date/time text for a DATETIME column: the stored form or anything DateTime can read.
    public static DateTime? AsDate(object v)
    {
        string s = v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture);
        string n = Tsql.NormDate(s ?? "");
        if (n != null) s = n;
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    }

    public void Dispose()
    {
        if (InTxn) Tx("ROLLBACK");
        conn.Dispose();
    }
}
