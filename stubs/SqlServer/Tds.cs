// Stand-in for SQL Server: a small replacement used for testing/running the project, not the real server.
// TDS 7.4 encoding and decoding (MS-TDS), only the parts SqlClient uses with this project.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

class Rd
{
    public byte[] B;
    public int P;
    public Rd(byte[] b, int p = 0) { B = b; P = p; }
    public bool More => P < B.Length;
    public byte U8() => B[P++];
    public ushort U16() { P += 2; return BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P - 2)); }
    public int I32() { P += 4; return BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(P - 4)); }
    public long I64() { P += 8; return BinaryPrimitives.ReadInt64LittleEndian(B.AsSpan(P - 8)); }
    public byte[] Take(int n) { P += n; return B[(P - n)..P]; }
    public string Ucs(int chars) => Encoding.Unicode.GetString(Take(chars * 2));
    public byte[] Plp()
    {
        if (I64() == -1) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) > 0;) ms.Write(Take(n));
        return ms.ToArray();
    }
}

class Wr
{
    public MemoryStream M = new();
    public Wr U8(int v) { M.WriteByte((byte)v); return this; }
    public Wr U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); M.Write(b); return this; }
    public Wr I32(long v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, (int)v); M.Write(b); return this; }
    public Wr I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); M.Write(b); return this; }
    public Wr Raw(byte[] b) { M.Write(b); return this; }
    public Wr BStr(string s) => U8(s.Length).Raw(Encoding.Unicode.GetBytes(s));
    // A token whose body is preceded by a USHORT length.
    public Wr Tok(int tok, Action<Wr> body) { var b = new Wr(); body(b); return U8(tok).U16((int)b.M.Length).Raw(b.M.ToArray()); }
}

static class Tds
{
    /// <summary>
    /// One fixed collation is sent for the session and for every string column, where SQL Server
    /// reports each column's own collation.
    /// </summary>
    static readonly byte[] Coll = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Base = new(1900, 1, 1);

    public static byte[] Prelogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, MARS (off); 4 option headers + terminator = 21 bytes.
        var w = new Wr();
        int off = 21;
        foreach (var (tok, len) in new[] { (0, 6), (1, 1), (2, 1), (4, 1) })
        {
            w.U8(tok); w.U8(off >> 8).U8(off); w.U8(0).U8(len);
            off += len;
        }
        // This reply declares encryption not supported, so the session runs without TLS, unlike
        // SQL Server, which offers encryption and encrypts at least the login.
        return w.U8(0xFF).Raw(new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }).U8(2).U8(0).U8(0).M.ToArray();
    }

    public static Wr Env(this Wr w, int type, string nv, string ov) => w.Tok(0xE3, b => b.U8(type).BStr(nv).BStr(ov));
    public static Wr EnvB(this Wr w, int type, byte[] nv, byte[] ov) => w.Tok(0xE3, b => b.U8(type).U8(nv.Length).Raw(nv).U8(ov.Length).Raw(ov));
    public static Wr Done(this Wr w, int tok, int status, int cmd, long count) => w.U8(tok).U16(status).U16(cmd).I64(count);

    public static byte[] LoginReply(string db, int packet)
    {
        var w = new Wr().Env(1, db, "master").Env(2, "us_english", "").EnvB(7, Coll, Array.Empty<byte>());
        w.Tok(0xAD, b => b.U8(1).Raw(new byte[] { 0x74, 0, 0, 4 }).BStr("Microsoft SQL Server").Raw(new byte[] { 15, 0, 0x07, 0xD0 }));
        return w.Env(4, packet.ToString(), "4096").Done(0xFD, 0, 0, 0).M.ToArray();
    }

    /// <summary>
    /// Every error goes out with the same number 50000, severity 16 and state 1, and names SQLITE
    /// as the server, where SQL Server sends the number and severity of the actual error.
    /// </summary>
    public static Wr Error(this Wr w, string msg) =>
        w.Tok(0xAA, b => b.I32(50000).U8(1).U8(16).U16(msg.Length).Raw(Encoding.Unicode.GetBytes(msg)).BStr("SQLITE").BStr("").I32(1));

    // Results of a batch; inside an RPC (proc) the statements end in DONEINPROC and a DONEPROC closes.
    public static byte[] Results(List<Result> res, bool proc)
    {
        var w = new Wr();
        bool err = false;
        for (int k = 0; k < res.Count; k++)
        {
            var x = res[k];
            int more = k < res.Count - 1 || proc ? 1 : 0;
            if (x.Error != null)
            {
                w.Error(x.Error).Done(proc ? 0xFF : 0xFD, 2 | more, x.Cmd, 0);
                err = true;
                break;
            }
            if (x.Cols != null)
            {
                w.U8(0x81).U16(x.Cols.Count);
                foreach (var c in x.Cols) TypeInfo(w.I32(0).U16(1), c.T).BStr(c.Name);
                foreach (var row in x.Rows)
                {
                    w.U8(0xD1);
                    for (int i = 0; i < row.Length; i++) Value(w, x.Cols[i].T, row[i]);
                }
            }
            w.Done(proc ? 0xFF : 0xFD, (x.Count >= 0 ? 0x10 : 0) | more, x.Cmd, Math.Max(0, x.Count));
        }
        if (proc) w.U8(0x79).I32(0).Done(0xFE, err ? 2 : 0, 0xE0, 0);
        else if (res.Count == 0) w.Done(0xFD, 0, 0, 0);
        return w.M.ToArray();
    }

    /// <summary>
    /// Only int, bigint, bit, float, datetime and decimal are reported by their own types; every
    /// other column, binary ones included, is described as nvarchar.
    /// </summary>
    static Wr TypeInfo(Wr w, ColType t) => t.K switch
    {
        'i' => w.U8(0x26).U8(4),
        'l' => w.U8(0x26).U8(8),
        'b' => w.U8(0x68).U8(1),
        'f' => w.U8(0x6D).U8(8),
        't' => w.U8(0x6F).U8(8),
        'd' => w.U8(0x6A).U8(17).U8(t.P).U8(t.S),
        _ => w.U8(0xE7).U16(t.P < 0 ? 0xFFFF : t.P * 2).Raw(Coll)
    };

    static double? Dbl(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d,
        _ => null
    };

    static void Value(Wr w, ColType t, object v)
    {
        double? d = Dbl(v);
        switch (t.K)
        {
            case 'i' or 'l' or 'b':
                if (d == null) { w.U8(0); break; }
                long n = v is long l ? l : (long)Math.Round(d.Value);
                if (t.K == 'i') w.U8(4).I32(n); else if (t.K == 'l') w.U8(8).I64(n); else w.U8(1).U8(n != 0 ? 1 : 0);
                break;
            case 'f':
                if (d == null) w.U8(0); else w.U8(8).I64(BitConverter.DoubleToInt64Bits(d.Value));
                break;
            case 't':
                var dt = v == null ? null : Db.AsDate(v);
                if (dt == null) { w.U8(0); break; }
                int days = (dt.Value.Date - Base).Days, ticks = (int)Math.Round(dt.Value.TimeOfDay.TotalMilliseconds * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                w.U8(8).I32(days).I32(ticks);
                break;
            case 'd':
                decimal? m = null;
                try
                {
                    decimal x = v is long li ? li : v is string s && decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : (decimal)d.Value;
                    x = Math.Round(x, t.S, MidpointRounding.AwayFromZero);
                    for (int k = 0; k < t.S; k++) x *= 10;
                    m = decimal.Truncate(x);
                }
                catch (Exception) { }
                if (m == null) { w.U8(0); break; }
                int[] bits = decimal.GetBits(m.Value);
                w.U8(17).U8(bits[3] < 0 ? 0 : 1).I32(bits[0]).I32(bits[1]).I32(bits[2]).I32(0);
                break;
            default:
                // Binary values are sent as Base64 text in an nvarchar column rather than as
                // varbinary.
                string str = v switch { null => null, string s => s, double x => x.ToString("R", CultureInfo.InvariantCulture), byte[] b => Convert.ToBase64String(b), _ => Convert.ToString(v, CultureInfo.InvariantCulture) };
                byte[] data = str == null ? null : Encoding.Unicode.GetBytes(str);
                if (t.P >= 0) { if (data == null) w.U16(0xFFFF); else w.U16(data.Length).Raw(data); }
                else if (data == null) w.I64(-1);
                else { w.I64(data.Length); if (data.Length > 0) w.I32(data.Length).Raw(data); w.I32(0); }
                break;
        }
    }

    static DateTime Dt(int days, long ticks) => Base.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));
    static string Ds(DateTime d) => d.ToString(Tsql.DateFmt, CultureInfo.InvariantCulture);

    // One RPC parameter (TYPE_INFO then value) as a SQLite value: long, double, string, byte[] or null.
    public static object Param(Rd r)
    {
        byte ty = r.U8();
        switch (ty)
        {
            case 0x1F: return null;
            case 0x30 or 0x32: return (long)r.U8();
            case 0x34: return (long)(short)r.U16();
            case 0x38: return (long)r.I32();
            case 0x7F: return r.I64();
            case 0x3E: return BitConverter.Int64BitsToDouble(r.I64());
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(r.I32());
            case 0x3D: return Ds(Dt(r.I32(), (uint)r.I32()));
            case 0x3A: return Ds(Base.AddDays(r.U16()).AddMinutes(r.U16()));
            case 0x3C: { long hi = r.I32(); return ((hi << 32) | (uint)r.I32()) / 10000.0; }
            case 0x7A: return r.I32() / 10000.0;
            case 0x26 or 0x68 or 0x6D or 0x6F or 0x6E or 0x24:
                {
                    r.U8();
                    int n = r.U8();
                    if (n == 0) return null;
                    var b = new Rd(r.Take(n));
                    return (ty, n) switch
                    {
                        (0x26 or 0x68, 1) => (long)b.U8(),
                        (0x26, 2) => (long)(short)b.U16(),
                        (0x26, 4) => (long)b.I32(),
                        (0x26, _) => b.I64(),
                        (0x6D, 4) => (double)BitConverter.Int32BitsToSingle(b.I32()),
                        (0x6D, _) => BitConverter.Int64BitsToDouble(b.I64()),
                        (0x6F, 4) => Ds(Base.AddDays(b.U16()).AddMinutes(b.U16())),
                        (0x6F, _) => Ds(Dt(b.I32(), (uint)b.I32())),
                        (0x6E, 4) => b.I32() / 10000.0,
                        (0x6E, _) => ((long)b.I32() << 32 | (uint)b.I32()) / 10000.0,
                        _ => new Guid(b.B).ToString().ToUpperInvariant()
                    };
                }
            case 0x6A or 0x6C:
                {
                    r.U8(); r.U8();
                    int scale = r.U8(), n = r.U8();
                    if (n == 0) return null;
                    bool pos = r.U8() == 1;
                    var mag = new byte[16];
                    Array.Copy(r.Take(n - 1), mag, Math.Min(n - 1, 16));
                    var b = new Rd(mag);
                    // Decimal and numeric parameters are handed on as double, so digits beyond
                    // double precision are lost, where SQL Server keeps the exact value.
                    return (double)new decimal(b.I32(), b.I32(), b.I32(), !pos, (byte)scale);
                }
            case 0x28:
                { int n = r.U8(); if (n == 0) return null; var b = r.Take(3); return Ds(DateTime.MinValue.AddDays(b[0] | b[1] << 8 | b[2] << 16)); }
            case 0x2A:
                {
                    int scale = r.U8(), n = r.U8();
                    if (n == 0) return null;
                    var b = r.Take(n);
                    long t = 0;
                    for (int i = n - 4; i >= 0; i--) t = t << 8 | b[i];
                    for (int i = scale; i < 7; i++) t *= 10;
                    return Ds(DateTime.MinValue.AddDays(b[n - 3] | b[n - 2] << 8 | b[n - 1] << 16).AddTicks(t));
                }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD:
                {
                    int max = r.U16();
                    bool chars = ty is not (0xA5 or 0xAD);
                    if (chars) r.Take(5);
                    byte[] data;
                    if (max == 0xFFFF) data = r.Plp();
                    else { int n = r.U16(); data = n == 0xFFFF ? null : r.Take(n); }
                    if (data == null || !chars) return data;
                    string s = ty is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                    return Tsql.NormDate(s) ?? s;
                }
            case 0x63 or 0x23 or 0x22:
                {
                    r.I32();
                    if (ty != 0x22) r.Take(5);
                    int n = r.I32();
                    if (n < 0) return null;
                    var data = r.Take(n);
                    return ty == 0x22 ? data : ty == 0x63 ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                }
            // A parameter of any other type makes the whole RPC fail with an error, where SQL
            // Server would accept it.
            default: throw new NotSupportedException($"parameter type 0x{ty:X2} is not supported by the stand-in");
        }
    }
}
