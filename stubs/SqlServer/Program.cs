// Stands in for SQL Server: a small TDS server on 127.0.0.1 that hands every statement OBUCare sends on to PostgreSQL.
// Settings: SQLSTUB_PORT (14330), SQLSTUB_PG (Npgsql connection string), SQLSTUB_ROOT (repo root; else found from here).
// --reset drops and rebuilds the schemas compat, issue_rpt, obu_care from the scripts, then serves.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Npgsql;

static class Program
{
    public static string Pg;

    static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        int port = int.TryParse(Environment.GetEnvironmentVariable("SQLSTUB_PORT"), out var p) ? p : 14330;
        Pg = Environment.GetEnvironmentVariable("SQLSTUB_PG") ?? "Host=/var/run/postgresql;Username=postgres;Database=obucare";
        if (args.Contains("--reset"))
        {
            try { Reset(Root()); Console.WriteLine("reset done"); }
            catch (Exception e) { Console.Error.WriteLine("reset failed: " + e.Message); return 1; }
        }
        // Only the loopback address is bound, so unlike SQL Server no other machine can connect;
        // every client gets its own background thread and PostgreSQL session.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in on 127.0.0.1:{port} -> {Pg}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }

    static string Root()
    {
        var env = Environment.GetEnvironmentVariable("SQLSTUB_ROOT");
        if (!string.IsNullOrEmpty(env)) return env;
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "OBUCare.sln"))) return d.FullName;
        return Directory.GetCurrentDirectory();
    }

    static void Reset(string root)
    {
        using var c = new NpgsqlConnection(Pg);
        c.Open();
        void Run(string sql) { using var cmd = new NpgsqlCommand(sql, c) { CommandTimeout = 600 }; cmd.ExecuteNonQuery(); }
        string File_(string rel) => File.ReadAllText(Path.Combine(root, rel));
        Run("DROP SCHEMA IF EXISTS compat, issue_rpt, obu_care CASCADE");
        Run(File_("stubs/SqlServer/compat.sql"));
        Run("CREATE SCHEMA issue_rpt; SET search_path = issue_rpt, compat, pg_catalog");
        Run(File_("stubs/SqlServer/ISSUE_RPT.sql"));
        Run("CREATE SCHEMA obu_care; SET search_path = obu_care, compat, pg_catalog");
        Run(File_("OBUCare.Core/sql/OBU_CARE.sql"));
    }
}

/// <summary>One client connection: one PostgreSQL connection, the login's catalog as its search path.</summary>
sealed class Session
{
    readonly TcpClient client; readonly NetworkStream s;
    NpgsqlConnection pg;
    int packetSize = 4096; string db = "OBU_CARE"; long tx; bool inTx;

    public Session(TcpClient c) { client = c; s = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = Tds.Read(s);
                var w = new Tds();
                if ((status & 0x08) != 0) ResetConnection(w, (status & 0x10) != 0);
                switch (type)
                {
                    case 18: PreLogin(w); break;
                    case 16: Login(w, data); break;
                    case 1: { var r = new TdsIn(data); r.SkipAllHeaders(); Exec(w, r.Rest(), null, false); w.FinalDone(); break; }
                    case 3: Rpc(w, new TdsIn(data)); break;
                    case 14: Tm(w, new TdsIn(data)); break;
                    // An attention is answered with a DONE carrying ATTN, but nothing is stopped:
                    // each request has already finished before the next message is read, whereas
                    // SQL Server cancels the running request.
                    case 6: w.Done(Tds.DoneTok, Tds.Attn, 0, 0); break;
                    default: w.ErrorToken(50000, $"TDS message type {type} not supported"); w.Done(Tds.DoneTok, Tds.Error, 0, 0); break;
                }
                w.Send(s, packetSize);
            }
        }
        catch (Exception e) when (e is EndOfStreamException or IOException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("session: " + e); }
        finally { pg?.Dispose(); client.Dispose(); }
    }

    void PreLogin(Tds w)
    {
        // options VERSION 10.50.1600, ENCRYPTION NOT_SUP, INSTOPT ok, THREADID, MARS off
        byte[] hdr = { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF };
        w.Bytes(hdr); w.Bytes(new byte[] { 10, 50, 0x06, 0x40, 0, 0, 2, 0, 0 });
    }

    string SearchPath => db.Equals("ISSUE_RPT", StringComparison.OrdinalIgnoreCase)
        ? "compat, issue_rpt, obu_care, pg_catalog" : "compat, obu_care, issue_rpt, pg_catalog";

    void Login(Tds w, byte[] d)
    {
        // Only the packet size and database name are read from LOGIN7; the user name and password
        // are never checked, unlike SQL Server, which authenticates every login.
        packetSize = Math.Clamp(BitConverter.ToInt32(d, 8), 512, 32767);
        int off = BitConverter.ToUInt16(d, 68), len = BitConverter.ToUInt16(d, 70);
        if (len > 0) db = Encoding.Unicode.GetString(d, off, len * 2);
        pg = new NpgsqlConnection(Program.Pg);
        pg.Open();
        Pg($"SET search_path = {SearchPath}; SET DateStyle = 'ISO, MDY'");
        w.EnvChange(1, db, "master");
        w.EnvChangeBytes(7, Types.Collation, Array.Empty<byte>());
        w.LoginAck();
        w.EnvChange(4, packetSize.ToString(), "4096");
        w.Done(Tds.DoneTok, 0, 0, 0);
    }

    void Pg(string sql) { using var c = new NpgsqlCommand(sql, pg); c.ExecuteNonQuery(); }

    // a pooled connection handed out again: roll back what is open (unless told to keep it), back to the login's search path
    void ResetConnection(Tds w, bool keepTx)
    {
        if (inTx && !keepTx) { Pg("ROLLBACK"); inTx = false; }
        if (pg != null) Pg($"SET search_path = {SearchPath}");
        w.EnvChangeBytes(18, Array.Empty<byte>(), Array.Empty<byte>());
    }

    static byte[] Desc(long id) => BitConverter.GetBytes(id);

    // transaction-manager requests: begin / commit / rollback (local transactions only)
    void Tm(Tds w, TdsIn r)
    {
        r.SkipAllHeaders();
        int req = r.U16();
        try
        {
            switch (req)
            {
                case 5: r.U8(); r.BVarChar(); Begin(w); break;
                case 7: case 8:
                {
                    r.BVarChar(); bool again = !r.End && (r.U8() & 1) != 0;
                    Pg(req == 7 ? "COMMIT" : "ROLLBACK"); inTx = false;
                    w.EnvChangeBytes((byte)(req == 7 ? 9 : 10), Array.Empty<byte>(), Desc(tx));
                    if (again) Begin(w);
                    break;
                }
                default: throw new NotSupportedException("distributed transactions are not supported by the SQL Server stand-in");
            }
            w.Done(Tds.DoneTok, 0, 0, 0);
        }
        catch (Exception e) when (e is PostgresException or NotSupportedException)
        {
            w.ErrorToken(e is PostgresException ? 50000 : 8501, e.Message);
            w.Done(Tds.DoneTok, Tds.Error, 0, 0);
        }
    }

    void Begin(Tds w)
    {
        Pg("BEGIN"); inTx = true; tx++;
        w.EnvChangeBytes(8, Desc(tx), Array.Empty<byte>());
    }

    // RPC: sp_executesql (id 10) with its parameters, or a procedure by name (a PostgreSQL function returning the OUTPUT value)
    void Rpc(Tds w, TdsIn r)
    {
        r.SkipAllHeaders();
        // Of the procedures a client may name by numeric id, only 10 (sp_executesql) is known
        // here; any other id is taken as the name "?".
        int nameLen = r.U16(); string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Str(nameLen);
        r.U16();
        var ps = new List<(string name, bool output, Col col, object value)>(); bool ok = true;
        while (!r.End)
        {
            string name = r.BVarChar(); byte st = r.U8(); var col = Types.ReadTypeInfo(r);
            ps.Add((name, (st & 1) != 0, col, Types.ReadValue(r, col)));
        }
        if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var vals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Parameters are inlined as SQL literals rather than bound, and the first two
            // arguments (the statement and its declaration list) are not passed as values.
            foreach (var q in ps.Skip(2)) vals[q.name.TrimStart('@')] = q.value;
            ok = Exec(w, (string)ps[0].value, vals, true);
        }
        else
        {
            var ins = ps.Where(q => !q.output).ToList();
            string sql = "SELECT " + proc + "(" + string.Join(", ", ins.Select(q => Types.Lit(q.value))) + ")";
            object result = null;
            ok = Run(w, sql, () =>
            {
                string pgSql = Rewriter.Write(Rewriter.Lex(sql), new Rewriter.Ctx());
                using var c = new NpgsqlCommand(pgSql, pg);
                result = c.ExecuteScalar();
            });
            if (ok)
            {
                int ord = 0;
                foreach (var q in ps)
                {
                    ord++;
                    if (!q.output) continue;
                    var col = q.col; if (col.IsString) col = new Col { Type = 0xE7, Plp = true };
                    // Every OUTPUT parameter gets the same single scalar the function returned,
                    // and string outputs go out as nvarchar(max), whereas SQL Server returns each
                    // output with its own value and declared type.
                    w.ReturnValue(ord - 1, q.name, col, result is DBNull ? null : result);
                }
            }
        }
        w.ReturnStatus(ok ? 0 : -6);
        w.Done(Tds.DoneProc, ok ? 0 : Tds.Error, 0, 0);
    }

    /// <summary>Runs a batch statement by statement; results as COLMETADATA/ROW/DONE, a PostgreSQL error as ERROR.</summary>
    bool Exec(Tds w, string sql, Dictionary<string, object> ps, bool inProc)
    {
        byte done = inProc ? Tds.DoneInProc : Tds.DoneTok;
        var top = Rewriter.Lex(sql);
        var names = new Dictionary<string, string>(); Rewriter.Names(top, names);
        var x = new Rewriter.Ctx { Param = n => ps != null && ps.TryGetValue(n, out var v) ? Types.Lit(v) : null };
        var stmts = Rewriter.Split(top);
        if (stmts.Count == 0) w.Done(done, 0, 0, 0);
        foreach (var stmt in stmts)
        {
            string pgSql = Rewriter.Write(stmt, x);
            bool ok = Run(w, sql, () =>
            {
                using var c = new NpgsqlCommand(pgSql, pg);
                using var rd = c.ExecuteReader();
                if (rd.FieldCount == 0)
                {
                    x.RowCount = rd.RecordsAffected;
                    string cmd = Rewriter.FirstWord(stmt);
                    int cur = cmd == "INSERT" ? 0xC3 : cmd == "DELETE" ? 0xC4 : cmd == "UPDATE" ? 0xC5 : 0;
                    w.Done(done, Tds.More | (cur != 0 ? Tds.Count : 0), cur, x.RowCount);
                    return;
                }
                var rows = new List<object[]>();
                while (rd.Read())
                {
                    var row = new object[rd.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
                    rows.Add(row);
                }
                var cols = new List<Col>();
                for (int i = 0; i < rd.FieldCount; i++)
                {
                    string n = rd.GetName(i);
                    n = n == "?column?" ? "" : names.TryGetValue(n, out var spelled) ? spelled : n;
                    cols.Add(Types.FromPg(rd.GetDataTypeName(i), n, rows, i));
                }
                w.ColMetadata(cols);
                foreach (var row in rows) w.Row(cols, row);
                x.RowCount = rows.Count;
                w.Done(done, Tds.More | Tds.Count, 0xC1, rows.Count);
            }, pgSql);
            if (!ok) { w.Done(done, Tds.Error, 0, 0); return false; }
        }
        return true;
    }

    bool Run(Tds w, string sql, Action a, string pgSql = null)
    {
        try { a(); return true; }
        catch (PostgresException e)
        {
            Console.Error.WriteLine($"ERROR {e.SqlState} {e.MessageText}\n  T-SQL: {sql}\n  PG:    {pgSql}");
            w.ErrorToken(50000, e.MessageText);
            return false;
        }
    }
}
