// Stands in for SQL Server: the TDS wire format - packets, the request readers and the response tokens.
using System.Net.Sockets;
using System.Text;

/// <summary>Reads one request message (payload of its packets).</summary>
sealed class TdsIn
{
    readonly byte[] b; int p;
    public TdsIn(byte[] data, int at = 0) { b = data; p = at; }
    public int Pos { get => p; set => p = value; }
    public bool End => p >= b.Length;
    public byte U8() => b[p++];
    public int U16() { p += 2; return b[p - 2] | b[p - 1] << 8; }
    public uint U32() { p += 4; return BitConverter.ToUInt32(b, p - 4); }
    public ulong U64() { p += 8; return BitConverter.ToUInt64(b, p - 8); }
    public byte[] Take(int n) { var r = b.AsSpan(p, n).ToArray(); p += n; return r; }
    public string Str(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public string BVarChar() => Str(U8());
    public string Rest() => Str((b.Length - p) / 2);
    public void SkipAllHeaders() => p += (int)BitConverter.ToUInt32(b, p);

    public byte[] Plp()
    {
        if (U64() == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = U32()) != 0;) ms.Write(Take((int)n));
        return ms.ToArray();
    }
}

/// <summary>Builds a response: tokens into a buffer, then sent as packets of the negotiated size.</summary>
sealed class Tds
{
    readonly MemoryStream ms = new();
    int lastDone = -1;
    public void U8(byte v) => ms.WriteByte(v);
    public void U16(int v) { U8((byte)v); U8((byte)(v >> 8)); }
    public void U32(uint v) => ms.Write(BitConverter.GetBytes(v));
    public void U64(ulong v) => ms.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] v) => ms.Write(v);
    public void UStr(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { U8((byte)s.Length); UStr(s); }
    public void UsVarChar(string s) { U16(s.Length); UStr(s); }

    // a token with a USHORT length: write the body, then patch the length
    void Sized(byte token, Action body)
    {
        U8(token); long at = ms.Position; U16(0); body();
        long end = ms.Position; ms.Position = at; U16((int)(end - at - 2)); ms.Position = end;
    }

    public const int More = 0x01, Error = 0x02, Count = 0x10, Attn = 0x20;
    public const byte DoneTok = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    public void Done(byte token, int status, int curCmd, long count)
    {
        if (token == DoneTok) lastDone = (int)ms.Position;
        U8(token); U16(status); U16(curCmd); U64((ulong)Math.Max(count, 0));
    }

    /// <summary>The batch's last DONE is final: clear its MORE bit.</summary>
    public void FinalDone() { if (lastDone >= 0) ms.GetBuffer()[lastDone + 1] &= 0xFE; }

    public void EnvChange(byte type, string newV, string oldV) => Sized(0xE3, () => { U8(type); BVarChar(newV); BVarChar(oldV); });
    public void EnvChangeBytes(byte type, byte[] newV, byte[] oldV) => Sized(0xE3, () =>
    {
        U8(type); U8((byte)newV.Length); Bytes(newV); U8((byte)oldV.Length); Bytes(oldV);
    });

    public void LoginAck() => Sized(0xAD, () =>
    {
        // The same TDS version is acknowledged whatever the client asked for in LOGIN7, unlike SQL
        // Server, which settles on a version both sides support.
        U8(1); Bytes(new byte[] { 0x73, 0x0B, 0x00, 0x03 });   // TDS 7.3B, as SQL Server 2008 R2 answers
        BVarChar("Microsoft SQL Server"); Bytes(new byte[] { 10, 50, 0x06, 0x40 });   // 10.50.1600
    });

    public void ErrorToken(int number, string msg) => Sized(0xAA, () =>
    {
        U32((uint)number); U8(1); U8(16); UsVarChar(msg.Length > 4000 ? msg.Substring(0, 4000) : msg);
        BVarChar("OBUCARE-STANDIN"); BVarChar(""); U32(1);
    });

    public void ColMetadata(List<Col> cols)
    {
        U8(0x81); U16(cols.Count);
        foreach (var c in cols)
        {
            U32(0); U16(0x0001); Types.WriteTypeInfo(this, c);
            BVarChar(c.Name.Length > 128 ? c.Name.Substring(0, 128) : c.Name);
        }
    }

    public void Row(List<Col> cols, object[] row)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Count; i++) Types.WriteValue(this, cols[i], row[i]);
    }

    public void ReturnStatus(int v) { U8(0x79); U32((uint)v); }

    public void ReturnValue(int ordinal, string name, Col c, object v)
    {
        U8(0xAC); U16(ordinal); BVarChar(name); U8(1); U32(0); U16(0x0001);
        Types.WriteTypeInfo(this, c); Types.WriteValue(this, c, v);
    }

    static byte packetId;
    public void Send(NetworkStream s, int packetSize, byte type = 4)
    {
        var data = ms.ToArray(); int max = packetSize - 8, at = 0;
        do
        {
            int n = Math.Min(max, data.Length - at);
            // The header carries a fixed SPID and a packet counter shared by all sessions, where
            // SQL Server gives each connection its own SPID.
            var hdr = new byte[] { type, (byte)(at + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0x33, ++packetId, 0 };
            s.Write(hdr); s.Write(data, at, n); at += n;
        } while (at < data.Length);
        s.Flush();
    }

    /// <summary>Reads one message: all packets up to end-of-message. Returns type, status of the first packet, payload.</summary>
    public static (byte type, byte status, byte[] data) Read(NetworkStream s)
    {
        var ms = new MemoryStream(); byte type = 0, status = 0; bool first = true;
        var hdr = new byte[8];
        while (true)
        {
            s.ReadExactly(hdr);
            int len = hdr[2] << 8 | hdr[3];
            var body = new byte[len - 8]; s.ReadExactly(body); ms.Write(body);
            if (first) { type = hdr[0]; status = hdr[1]; first = false; }
            if ((hdr[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }
}
