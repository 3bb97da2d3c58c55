// Stands in for SQL Server: TDS data types both ways - parameter values the client sends (read into CLR values,
// then written into the SQL text as PostgreSQL literals) and result columns (PostgreSQL type -> the SQL Server type EF expects).
using System.Globalization;
using System.Numerics;
using System.Text;

/// <summary>A TDS TYPE_INFO: type byte, length, precision/scale, PLP (max) flag, code page for varchar.</summary>
sealed class Col
{
    public string Name = "";
    public byte Type; public int Len; public byte Prec, Scale; public bool Plp; public int CodePage = 1252;
    public bool IsNVarChar => Type == 0xE7 || Type == 0xEF;
    public bool IsString => IsNVarChar || Type == 0xA7 || Type == 0xAF;
}

static class Types
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime D1900 = new DateTime(1900, 1, 1), D0001 = new DateTime(1, 1, 1);
    // Chinese_PRC_CI_AS: LCID 0x0804, ignore case/kana/width, sort id 0
    public static readonly byte[] Collation = { 0x04, 0x08, 0xD0, 0x00, 0x00 };

    // ---- result columns: PostgreSQL type name (Npgsql's GetDataTypeName, with facets) -> TDS type ----
    public static Col FromPg(string pgType, string name, List<object[]> rows, int i)
    {
        var c = new Col { Name = name };
        string t = pgType; int p1 = -1, p2 = 0;
        int k = t.IndexOf('(');
        if (k > 0)
        {
            var a = t.Substring(k + 1, t.IndexOf(')') - k - 1).Split(',');
            p1 = int.Parse(a[0]); if (a.Length > 1) p2 = int.Parse(a[1]);
            t = t.Substring(0, k) + t.Substring(t.IndexOf(')') + 1);
        }
        switch (t)
        {
            case "integer": c.Type = 0x26; c.Len = 4; break;
            case "bigint": case "oid": c.Type = 0x26; c.Len = 8; break;
            case "smallint": c.Type = 0x26; c.Len = 2; break;
            case "boolean": c.Type = 0x68; c.Len = 1; break;
            case "double precision": c.Type = 0x6D; c.Len = 8; break;
            case "real": c.Type = 0x6D; c.Len = 4; break;
            case "date": c.Type = 0x28; break;
            case "numeric":
                c.Type = 0x6A; c.Len = 17;
                if (p1 > 0) { c.Prec = (byte)p1; c.Scale = (byte)p2; break; }
                int s = 0;   // unconstrained (SUM, arithmetic): DECIMAL(38, largest scale seen)
                foreach (var r in rows) if (r[i] is decimal d) s = Math.Max(s, (decimal.GetBits(d)[3] >> 16) & 0xFF);
                c.Prec = 38; c.Scale = (byte)s; break;
            case "character varying": case "character":
                c.Type = (byte)(t == "character" ? 0xEF : 0xE7);
                if (p1 > 0 && p1 <= 4000) c.Len = p1 * 2; else { c.Type = 0xE7; c.Plp = true; }
                break;
            default:
                if (t.StartsWith("timestamp")) { c.Type = 0x6F; c.Len = 8; }
                else { c.Type = 0xE7; c.Plp = true; }   // text and anything else: NVARCHAR(MAX)
                break;
        }
        return c;
    }

    public static void WriteTypeInfo(Tds w, Col c)
    {
        w.U8(c.Type);
        switch (c.Type)
        {
            case 0x6A: case 0x6C: w.U8(17); w.U8(c.Prec); w.U8(c.Scale); break;
            case 0x28: break;
            case 0x2A: w.U8(c.Scale); break;
            // Every string column is described with the one fixed Collation in this stub, unlike
            // SQL Server, which sends each column's own collation.
            case 0xE7: case 0xEF: w.U16(c.Plp ? 0xFFFF : c.Len); w.Bytes(Collation); break;
            default: w.U8((byte)c.Len); break;
        }
    }

    public static void WriteValue(Tds w, Col c, object v)
    {
        if (v == null || v is DBNull)
        {
            if (c.Plp) w.U64(ulong.MaxValue);
            else if (c.Type == 0xE7 || c.Type == 0xEF) w.U16(0xFFFF);
            else w.U8(0);
            return;
        }
        switch (c.Type)
        {
            case 0x26:
                w.U8((byte)c.Len);
                long n = Convert.ToInt64(v, Inv);
                for (int b = 0; b < c.Len; b++) w.U8((byte)(n >> (8 * b)));
                break;
            case 0x68: w.U8(1); w.U8((byte)(Convert.ToBoolean(v, Inv) ? 1 : 0)); break;
            case 0x6D:
                w.U8((byte)c.Len);
                if (c.Len == 4) w.Bytes(BitConverter.GetBytes(Convert.ToSingle(v, Inv))); else w.Bytes(BitConverter.GetBytes(Convert.ToDouble(v, Inv)));
                break;
            case 0x6A: case 0x6C:
            {
                decimal d = Convert.ToDecimal(v, Inv);
                w.U8(17); w.U8((byte)(d < 0 ? 0 : 1));
                var mag = Unscaled(Math.Abs(d), c.Scale).ToByteArray(true, false);
                w.Bytes(mag); for (int b = mag.Length; b < 16; b++) w.U8(0);
                break;
            }
            case 0x6F:
            {
                var dt = ToDateTime(v);
                int days = (dt.Date - D1900).Days; long t3 = (long)Math.Round((dt - dt.Date).Ticks / 10000.0 * 0.3);
                if (t3 >= 300L * 86400) { days++; t3 = 0; }
                w.U8(8); w.U32((uint)days); w.U32((uint)t3); break;
            }
            case 0x28:
            {
                int days = (ToDateTime(v).Date - D0001).Days;
                w.U8(3); w.U8((byte)days); w.U8((byte)(days >> 8)); w.U8((byte)(days >> 16)); break;
            }
            default:
            {
                var bytes = Encoding.Unicode.GetBytes(v is string s ? s : Convert.ToString(v, Inv));
                if (c.Plp) Plp(w, bytes); else { w.U16(bytes.Length); w.Bytes(bytes); }
                break;
            }
        }
    }

    static void Plp(Tds w, byte[] b)
    {
        w.U64((ulong)b.Length);
        if (b.Length > 0) { w.U32((uint)b.Length); w.Bytes(b); }
        w.U32(0);
    }

    static DateTime ToDateTime(object v) => v is DateOnly od ? od.ToDateTime(TimeOnly.MinValue)
        : v is DateTime d ? (d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d) : Convert.ToDateTime(v, Inv);

    static BigInteger Unscaled(decimal d, int scale)
    {
        var b = decimal.GetBits(d);
        int sc = (b[3] >> 16) & 0xFF;
        if (sc > scale) return Unscaled(Math.Round(d, scale), scale);
        var mag = ((BigInteger)(uint)b[2] << 64) | ((BigInteger)(uint)b[1] << 32) | (uint)b[0];
        return mag * BigInteger.Pow(10, scale - sc);
    }

    // ---- parameters (RPC): TYPE_INFO and value -> CLR value ----
    public static Col ReadTypeInfo(TdsIn r)
    {
        var c = new Col { Type = r.U8() };
        switch (c.Type)
        {
            case 0x30: c.Type = 0x26; c.Len = 1; break;      // fixed-length types -> their nullable forms
            case 0x34: c.Type = 0x26; c.Len = 2; break;
            case 0x38: c.Type = 0x26; c.Len = 4; break;
            case 0x7F: c.Type = 0x26; c.Len = 8; break;
            case 0x32: c.Type = 0x68; c.Len = 1; break;
            case 0x3B: c.Type = 0x6D; c.Len = 4; break;
            case 0x3E: c.Type = 0x6D; c.Len = 8; break;
            case 0x3D: c.Type = 0x6F; c.Len = 8; break;
            case 0x6A: case 0x6C: c.Len = r.U8(); c.Prec = r.U8(); c.Scale = r.U8(); break;
            case 0x28: break;
            case 0x2A: c.Scale = r.U8(); break;
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                c.Len = r.U16(); c.Plp = c.Len == 0xFFFF;
                var col = r.Take(5); c.CodePage = CodePage(col); break;
            case 0x63: c.Len = (int)r.U32(); r.Take(5); break;  // ntext: SqlClient's sp_executesql text over 4000 bytes
            default: c.Len = r.U8(); break;                    // INTN, BITN, FLTN, DATETIMN
        }
        return c;
    }

    static int CodePage(byte[] col)
    {
        int lcid = col[0] | col[1] << 8 | (col[2] & 0x0F) << 16;
        // In this stub, a non-zero sort id always gives code page 1252, as does an LCID that .NET
        // cannot resolve. SQL Server instead takes the code page from the sort id.
        if (col[4] != 0) return 1252;
        try { return lcid == 0 ? 1252 : CultureInfo.GetCultureInfo(lcid).TextInfo.ANSICodePage; } catch { return 1252; }
    }

    public static object ReadValue(TdsIn r, Col c)
    {
        switch (c.Type)
        {
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0x63:
            {
                byte[] b;
                if (c.Plp) b = r.Plp();
                else if (c.Type == 0x63) { int n = (int)r.U32(); b = n == -1 ? null : r.Take(n); }
                else { int n = r.U16(); b = n == 0xFFFF ? null : r.Take(n); }
                if (b == null) return null;
                return c.IsNVarChar || c.Type == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.GetEncoding(c.CodePage).GetString(b);
            }
        }
        int len = r.U8();
        if (len == 0) return null;
        var v = r.Take(len);
        switch (c.Type)
        {
            case 0x26: return len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v) : len == 4 ? BitConverter.ToInt32(v) : (object)BitConverter.ToInt64(v);
            case 0x68: return v[0] != 0;
            case 0x6D: return len == 4 ? BitConverter.ToSingle(v) : (object)BitConverter.ToDouble(v);
            case 0x6A: case 0x6C:
            {
                var mag = new BigInteger(v.AsSpan(1), true, false);
                string s = mag.ToString().PadLeft(c.Scale + 1, '0');
                if (c.Scale > 0) s = s.Insert(s.Length - c.Scale, ".");
                return decimal.Parse((v[0] == 0 ? "-" : "") + s, Inv);
            }
            case 0x6F:
                return D1900.AddDays(BitConverter.ToInt32(v)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
            case 0x28: return D0001.AddDays(v[0] | v[1] << 8 | v[2] << 16);
            case 0x2A:
            {
                int tl = len - 3;
                return D0001.AddDays(v[tl] | v[tl + 1] << 8 | v[tl + 2] << 16).AddTicks(Time(v, 0, tl, c.Scale));
            }
        }
        // This stub refuses any other parameter type, unlike SQL Server, which also accepts types
        // such as varbinary and uniqueidentifier.
        throw new NotSupportedException($"parameter type 0x{c.Type:X2}");
    }

    static long Time(byte[] v, int at, int n, int scale)
    {
        long t = 0;
        for (int b = n - 1; b >= 0; b--) t = t << 8 | v[at + b];
        for (int s = scale; s < 7; s++) t *= 10;
        return t;
    }

    // ---- a CLR parameter value as a PostgreSQL literal (strings stay untyped so PostgreSQL takes the column's type) ----
    public static string Lit(object v) => v switch
    {
        null or DBNull => "NULL",
        string s => "'" + s.Replace("\0", "").Replace("'", "''") + "'",
        bool b => b ? "'1'" : "'0'",
        DateTime d => "timestamp '" + d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Inv) + "'",
        float or double => "'" + Convert.ToDouble(v).ToString("R", Inv) + "'::float8",
        _ => Num(Convert.ToString(v, Inv)),
    };

    static string Num(string s) => s.StartsWith("-") ? "(" + s + ")" : s;
}
