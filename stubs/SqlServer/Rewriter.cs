// Stands in for SQL Server: rewrites the T-SQL that OBUCare and Entity Framework 6 send into PostgreSQL SQL.
// Only what their SQL needs; what PostgreSQL can take as a function or operator lives in compat.sql instead.
using System.Text;
using System.Text.RegularExpressions;

static class Rewriter
{
    public enum K { Word, QId, Str, Num, Var, Op, Group }
    public sealed class T
    {
        public K K; public string S; public bool Sp; public List<T> Kids;
        public bool Is(string w) => (K == K.Word || K == K.QId) && S.Equals(w, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string o) => K == K.Op && S == o;
    }

    // ---- tokens; ( ... ) becomes a Group holding its tokens ----
    public static List<T> Lex(string sql)
    {
        var top = new List<T>(); var stack = new Stack<List<T>>(); var cur = top;
        bool sp = false; int i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i], d = i + 1 < n ? sql[i + 1] : '\0';
            if (char.IsWhiteSpace(c)) { sp = true; i++; continue; }
            if (c == '-' && d == '-') { while (i < n && sql[i] != '\n') i++; sp = true; continue; }
            if (c == '/' && d == '*') { int e = sql.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; sp = true; continue; }
            var t = new T { Sp = sp }; sp = false; int st = i;
            if (c == '(') { t.K = K.Group; t.Kids = new(); cur.Add(t); stack.Push(cur); cur = t.Kids; i++; continue; }
            if (c == ')' && stack.Count > 0) { cur = stack.Pop(); i++; continue; }
            if (c == '\'' || (c == 'N' || c == 'n') && d == '\'')
            {
                if (c != '\'') st = ++i;
                for (i++; i < n; i++) if (sql[i] == '\'') { if (i + 1 < n && sql[i + 1] == '\'') i++; else break; }
                t.K = K.Str; t.S = sql.Substring(st, Math.Min(i + 1, n) - st); i++;
            }
            else if (c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : '"'; var sb = new StringBuilder();
                for (i++; i < n; i++)
                {
                    if (sql[i] == close) { if (i + 1 < n && sql[i + 1] == close) i++; else break; }
                    sb.Append(sql[i]);
                }
                t.K = K.QId; t.S = sb.ToString(); i++;
            }
            else if (char.IsDigit(c) || c == '.' && char.IsDigit(d))
            {
                while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' || sql[i] is '+' or '-' && sql[i - 1] is 'e' or 'E' && char.IsDigit(sql[st]) && sql[st + 1] != 'x')) i++;
                t.K = K.Num; t.S = sql.Substring(st, i - st);
            }
            else if (c == '@' || IsWord(c))
            {
                for (i++; i < n && (IsWord(sql[i]) || char.IsDigit(sql[i]) || sql[i] == '$' || sql[i] == '@'); i++) { }
                t.K = c == '@' ? K.Var : K.Word; t.S = sql.Substring(st, i - st);
            }
            else
            {
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                t.K = K.Op; t.S = two is "<=" or ">=" or "<>" or "!=" or "!<" or "!>" or "||" or "::" ? two : c.ToString(); i += t.S.Length;
            }
            cur.Add(t);
        }
        return top;
    }

    static bool IsWord(char c) => char.IsLetter(c) || c == '_' || c == '#' || c > 127 && !char.IsWhiteSpace(c) && !char.IsPunctuation(c);

    // ---- statements of a batch: split at ';' and where a new statement begins without one
    // (EF's "INSERT ... VALUES (...) SELECT [ID] ... scope_identity()") ----
    public static List<List<T>> Split(List<T> top)
    {
        var res = new List<List<T>>(); var cur = new List<T>(); string first = null; bool values = false;
        foreach (var t in top)
        {
            if (t.IsOp(";")) { if (cur.Count > 0) res.Add(cur); cur = new(); continue; }
            if (t.K == K.Word && cur.Count > 0 && (t.Is("SELECT") || t.Is("INSERT") || t.Is("UPDATE") || t.Is("DELETE")))
            {
                var p = cur[^1];
                bool cont = t.Is("SELECT") && (p.Is("UNION") || p.Is("ALL") || p.Is("EXCEPT") || p.Is("INTERSECT")
                    || first == "WITH" || first == "INSERT" && !values);
                if (!cont) { res.Add(cur); cur = new(); }
            }
            if (cur.Count == 0) { first = t.S?.ToUpperInvariant(); values = false; }
            if (t.Is("VALUES")) values = true;
            cur.Add(t);
        }
        if (cur.Count > 0) res.Add(cur);
        return res;
    }

    /// <summary>The spelling of each identifier in the SQL text, by its lower-case form (PostgreSQL folds names).</summary>
    public static void Names(List<T> l, Dictionary<string, string> map)
    {
        foreach (var t in l)
            if (t.K == K.Group) Names(t.Kids, map);
            else if (t.K is K.Word or K.QId) map.TryAdd(t.S.ToLowerInvariant(), t.S);
    }

    public static string FirstWord(List<T> stmt) => stmt.Count > 0 && stmt[0].K == K.Word ? stmt[0].S.ToUpperInvariant() : "";

    // ---- writing PostgreSQL ----
    public sealed class Ctx { public Func<string, string> Param; public long RowCount; }

    public static string Write(List<T> stmt, Ctx x) { var sb = new StringBuilder(); Emit(stmt, 0, stmt.Count, sb, x); return sb.ToString().Trim(); }

    static string Emit(List<T> l, Ctx x) { var sb = new StringBuilder(); Emit(l, 0, l.Count, sb, x); return sb.ToString(); }

    static void Emit(List<T> l, int from, int to, StringBuilder sb, Ctx x)
    {
        string limit = null;
        for (int i = from; i < to; i++)
        {
            T t = l[i], nx = i + 1 < to ? l[i + 1] : null, nx2 = i + 2 < to ? l[i + 2] : null;
            void Out(string s)   // a space where PostgreSQL would run two tokens together (words; operators as in "!=-1")
            {
                if (t.Sp || sb.Length > 0 && s.Length > 0 && (char.IsLetterOrDigit(sb[^1]) && char.IsLetterOrDigit(s[0]) || OpChars.Contains(sb[^1]) && OpChars.Contains(s[0]))) sb.Append(' ');
                sb.Append(s);
            }
            switch (t.K)
            {
                case K.Word or K.QId when (t.Is("ISSUE_RPT") || t.Is("OBU_CARE")) && nx != null && nx.IsOp("."):
                    // A database name before the schema becomes the PostgreSQL schema of that name
                    // and dbo is dropped, so names that span databases in SQL Server resolve
                    // inside one PostgreSQL database.
                    Out(t.S.ToLowerInvariant() + "."); i++;                        // ISSUE_RPT.dbo.X, ISSUE_RPT..X
                    if (nx2 != null && nx2.IsOp(".")) i++;
                    else if (nx2 != null && nx2.Is("dbo") && i + 2 < to && l[i + 2].IsOp(".")) i += 2;
                    break;
                case K.Word or K.QId when t.Is("dbo") && nx != null && nx.IsOp("."): i++; break;   // dbo.X
                case K.QId: Out(Ident(t.S)); break;
                case K.Word:
                {
                    string u = t.S.ToUpperInvariant();
                    if (u == "TOP" && nx != null && (nx.K == K.Group || nx.K == K.Num))
                    {
                        limit = nx.K == K.Group ? Emit(nx.Kids, x) : nx.S; i++;
                    }
                    else if (u == "LIKE") Out("ILIKE");                                  // SQL Server's CI collation
                    else if (u == "DELETE" && nx != null && !nx.Is("FROM")) Out("DELETE FROM");
                    else if (u == "INSERT" && nx != null && !nx.Is("INTO")) Out("INSERT INTO");
                    else if (u == "CONVERT" && nx?.K == K.Group)                       // CONVERT(type, expr[, style])
                    {
                        var a = Args(nx.Kids);
                        // The optional CONVERT style argument is ignored, so formats SQL Server
                        // would pick by style come from PostgreSQL's plain cast instead.
                        Out("CAST(" + Emit(a[1], x).Trim() + " AS " + PgType(a[0], x) + ")"); i++;
                    }
                    else if (u == "CAST" && nx?.K == K.Group && nx.Kids.FindLastIndex(k => k.Is("AS")) is int asAt && asAt > 0)
                    {
                        Out("CAST(" + Emit(nx.Kids.GetRange(0, asAt), x).Trim() + " AS " + PgType(nx.Kids.GetRange(asAt + 1, nx.Kids.Count - asAt - 1), x) + ")"); i++;
                    }
                    else if (u == "DATEDIFF" && nx?.K == K.Group && nx.Kids.Count > 0 && nx.Kids[0].K == K.Word)
                    {
                        var sub = new StringBuilder(); Emit(nx.Kids, 1, nx.Kids.Count, sub, x);
                        // The datepart is sent as a lower-case string to a PostgreSQL function
                        // named like the T-SQL one, instead of being a keyword.
                        Out(t.S + "('" + nx.Kids[0].S.ToLowerInvariant() + "'" + sub + ")"); i++;
                    }
                    else if ((u == "OUTER" || u == "CROSS") && nx != null && nx.Is("APPLY"))   // APPLY -> LATERAL join
                    {
                        Out(u == "OUTER" ? "LEFT JOIN LATERAL" : "CROSS JOIN LATERAL"); i++;
                        if (u == "OUTER" && i + 1 < to && l[i + 1].K == K.Group)
                        {
                            int e = i + 2; if (e < to && l[e].Is("AS")) e++;
                            if (e < to && l[e].K is K.Word or K.QId) e++;
                            Emit(l, i + 1, e, sb, x); sb.Append(" ON true"); i = e - 1;
                        }
                    }
                    else Out(t.S);
                    break;
                }
                case K.Str: Out(IsAlias(l, i, to) ? "\"" + t.S[1..^1].Replace("''", "'").Replace("\"", "\"\"") + "\"" : t.S); break;
                case K.Var:
                    // The value is a literal fixed when the statement is rewritten, not a variable
                    // evaluated at run time as in SQL Server.
                    Out(t.S.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase) ? x.RowCount.ToString()
                        : x.Param?.Invoke(t.S.TrimStart('@')) ?? t.S);   // @@ROWCOUNT: the previous statement's count
                    break;
                case K.Group: Out("("); Emit(t.Kids, 0, t.Kids.Count, sb, x); sb.Append(')'); break;
                default: Out(t.S); break;
            }
        }
        if (limit != null) sb.Append(" LIMIT " + limit);
    }

    const string OpChars = "+-*/<>=~!@#%^&|`?";

    static List<List<T>> Args(List<T> kids)
    {
        var r = new List<List<T>> { new() };
        foreach (var k in kids) if (k.IsOp(",")) r.Add(new()); else r[^1].Add(k);
        return r;
    }

    static readonly HashSet<string> NotBeforeAlias = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT", "WHERE", "AND", "OR", "NOT", "THEN", "ELSE", "WHEN", "LIKE", "IN", "IS", "ON", "BETWEEN", "ESCAPE", "SET",
        "VALUES", "BY", "CASE", "TOP", "DISTINCT", "ALL", "UNION", "HAVING", "RETURN", "EXISTS", "COLLATE", "DEFAULT", "PRINT"
    };

    // 'alias' after an expression (T-SQL's string column alias) -> "alias"
    static bool IsAlias(List<T> l, int i, int to)
    {
        if (i == 0) return false;
        T p = l[i - 1], n = i + 1 < to ? l[i + 1] : null;
        bool pOk = p.K is K.Group or K.QId or K.Num or K.Str || p.K == K.Word && !NotBeforeAlias.Contains(p.S);
        return pOk && (n == null || n.IsOp(",") || n.Is("FROM") || n.Is("INTO"));
    }

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "asymmetric", "authorization", "binary", "both", "case", "cast",
        "check", "collate", "collation", "column", "concurrently", "constraint", "create", "cross", "current_date", "current_role",
        "current_schema", "current_time", "current_timestamp", "current_user", "default", "deferrable", "desc", "distinct", "do", "else",
        "end", "except", "false", "fetch", "for", "foreign", "freeze", "from", "full", "grant", "group", "having", "ilike", "in",
        "initially", "inner", "intersect", "into", "is", "isnull", "join", "lateral", "leading", "left", "like", "limit", "localtime",
        "localtimestamp", "natural", "not", "notnull", "null", "offset", "on", "only", "or", "order", "outer", "overlaps", "placing",
        "primary", "references", "returning", "right", "select", "session_user", "similar", "some", "symmetric", "table", "tablesample",
        "then", "to", "trailing", "true", "union", "unique", "user", "using", "variadic", "verbose", "when", "where", "window", "with"
    };
    static readonly Regex Plain = new(@"^[\p{L}_][\p{L}\p{Nd}_$]*$");

    // [name] / "name": plain names go unquoted (PostgreSQL folds them like the schema files); others quoted in lower case
    static string Ident(string s) => Plain.IsMatch(s) && !Reserved.Contains(s) ? s : "\"" + s.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    // a T-SQL type name (CONVERT / CAST) -> PostgreSQL
    static string PgType(List<T> ty, Ctx x)
    {
        if (ty.Count == 0) return "";
        string u = ty[0].S.ToUpperInvariant(); var g = ty.Count > 1 && ty[1].K == K.Group ? ty[1].Kids : null;
        string arg = g == null ? null : Emit(g, x).Trim();
        switch (u)
        {
            case "NVARCHAR": case "VARCHAR": case "NCHAR": case "CHAR": case "SYSNAME":
                // SYSNAME, which SQL Server defines as nvarchar(128), becomes unbounded text here.
                if (arg == null || arg.Equals("max", StringComparison.OrdinalIgnoreCase) || u == "SYSNAME") return "text";
                return (u.EndsWith("CHAR") && !u.Contains("VAR") ? "char(" : "varchar(") + arg + ")";
            // DATETIME becomes a millisecond timestamp, while SQL Server's datetime rounds to
            // steps of .000, .003 or .007 seconds.
            case "DATETIME": return "timestamp(3)";
            case "DATETIME2": return "timestamp";
            case "BIT": return "boolean";
            case "TINYINT": return "smallint";
            case "DECIMAL": case "NUMERIC": return "numeric(" + (arg ?? "18,0") + ")";
            case "FLOAT": return "float8";
            case "REAL": return "float4";
            default: return Emit(ty, x).Trim();
        }
    }
}
