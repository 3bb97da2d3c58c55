global using static OBUCare.Tests.Site;
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Npgsql;
using NPOI.HSSF.UserModel;

// The tests share one started site and database: run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OBUCare.Tests;

/// <summary>A browser session (cookies) against the started site at OBUCARE_URL, and queries on OBUCARE_PGDB.</summary>
public class Site
{
    public static readonly string Url = (Environment.GetEnvironmentVariable("OBUCARE_URL") ?? "http://127.0.0.1:8080").TrimEnd('/');
    static readonly string Pg = "Host=/var/run/postgresql;Username=postgres;Search Path=obu_care,issue_rpt;Database="
        + (Environment.GetEnvironmentVariable("OBUCARE_PGDB") ?? "obucare");
    public static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

    /// <summary>A new session signed in as the operator.</summary>
    public static Site As(string no, string pwd) { var s = new Site(); s.LoginOk(no, pwd); return s; }
    public static Site Clerk() => As("100001", "111111");
    public static Site Centre() => As("200001", "222222");

    public readonly HttpClient Http = new(new HttpClientHandler { CookieContainer = new CookieContainer() })
        { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(5) };

    /// <summary>Signs in as the login page does; returns the answer {result, message, url}.</summary>
    public JsonElement Login(string operatorNo, string pwd) => PostAjax("/Home/Login", ("name", operatorNo), ("pwd", pwd));

    /// <summary>Signs in and fails unless the answer is result true with a url.</summary>
    public string LoginOk(string operatorNo, string pwd)
    {
        var r = Login(operatorNo, pwd);
        if (!r.GetProperty("result").GetBoolean() || r.GetProperty("url").GetString() == "")
            throw new Exception("login failed: " + r);
        return r.GetProperty("url").GetString();
    }

    public HttpResponseMessage Send(HttpMethod method, string path, (string, string)[] fields = null, bool ajax = false)
    {
        var req = new HttpRequestMessage(method, path);
        if (fields != null) req.Content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)));
        if (ajax) req.Headers.Add("X-Requested-With", "XMLHttpRequest");
        return Http.Send(req);
    }

    static string Text(HttpResponseMessage r, string what)
    {
        var body = r.Content.ReadAsStringAsync().Result;
        if (!r.IsSuccessStatusCode) throw new Exception($"{what}: {(int)r.StatusCode}\n{body}");
        return body;
    }

    /// <summary>GET a page; returns its text (fails on an error status).</summary>
    public string Get(string path) => Text(Send(HttpMethod.Get, path), path);

    /// <summary>Plain form post (as a browser submit); returns the page text after redirects.</summary>
    public string PostForm(string path, params (string, string)[] fields) => Text(Send(HttpMethod.Post, path, fields), path);

    /// <summary>Ajax form post (X-Requested-With), e.g. a grid select; returns the JSON answer.</summary>
    public JsonElement PostAjax(string path, params (string, string)[] fields) =>
        JsonDocument.Parse(Text(Send(HttpMethod.Post, path, fields, true), path)).RootElement;

    public JsonElement GetJson(string path) => JsonDocument.Parse(Get(path)).RootElement;

    /// <summary>The rows (data) a grid action answers for the fields, first page of 500.</summary>
    public static JsonElement[] Grid(Site s, string path, params (string, string)[] fields) =>
        s.PostAjax(path, fields.Append(("page", "1")).Append(("size", "500")).ToArray()).GetProperty("data").EnumerateArray().ToArray();

    /// <summary>A value the page's script hands its grid (name: '...').</summary>
    public static string PageValue(string html, string name) => Regex.Match(html, name + ": '([^']*)'").Groups[1].Value;

    /// <summary>The .xls a response carries; fails unless it is one.</summary>
    public static HSSFWorkbook Xls(HttpResponseMessage r)
    {
        Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType?.MediaType);
        return new HSSFWorkbook(r.Content.ReadAsStream());
    }

    /// <summary>Rows of a query on the database (search_path obu_care, issue_rpt); args are $1, $2, ...</summary>
    public static List<object[]> Db(string sql, params object[] args)
    {
        using var conn = new NpgsqlConnection(Pg);
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        foreach (var a in args) cmd.Parameters.Add(new NpgsqlParameter { Value = a ?? DBNull.Value });
        using var rd = cmd.ExecuteReader();
        var rows = new List<object[]>();
        while (rd.Read())
        {
            var row = new object[rd.FieldCount];
            rd.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    public static object DbScalar(string sql, params object[] args) => Db(sql, args).FirstOrDefault()?[0];
}
