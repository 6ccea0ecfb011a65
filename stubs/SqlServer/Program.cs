// Stand-in for SQL Server: a small replacement used for testing/running the project, not the real server.
// It speaks enough TDS for SqlClient and hands the SQL on to SQLite.
// Usage: SqlServer <port> <sqlite-db-file> [<script.sql>]
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

if (args.Length < 2 || !int.TryParse(args[0], out int port))
{
    Console.Error.WriteLine("usage: SqlServer <port> <sqlite-db-file> [<script.sql>]");
    return 2;
}
string file = args[1];
bool fresh = !File.Exists(file);
using (var db = new Db(file))
    if (args.Length > 2)
    {
        // Batches split on GO lines; the script runs only when the database is new, but its
        // CONVERT/CAST aliases are always noted for typing result columns.
        var batches = Regex.Split(File.ReadAllText(args[2]), @"^[ \t]*GO[ \t]*(?:--.*)?\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        int errors = 0;
        if (fresh) db.Tx("BEGIN");
        foreach (var b in batches)
            if (!fresh) Tsql.Translate(b);
            else foreach (var r in db.Run(b, null, false).Where(r => r.Error != null))
                {
                    errors++;
                    Console.Error.WriteLine($"script: {r.Error}");
                }
        if (fresh) db.Tx("COMMIT");
        if (fresh) Console.WriteLine($"created {file} from {args[2]} ({errors} failed statements)");
    }

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");
Console.Out.Flush();
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => Serve(client, file)) { IsBackground = true }.Start();
}

static void Serve(TcpClient client, string file)
{
    Db db = null;
    int packet = 4096;
    long txid = 0;
    try
    {
        using var ns = client.GetStream();
        client.NoDelay = true;
        while (Read(ns) is var (type, status, data))
        {
            var w = new Wr();
            // On the reset flag only an open transaction is rolled back, whereas SQL Server also
            // resets the rest of the session state.
            if (db != null && (status & 0x08) != 0 && db.InTxn) db.Tx("ROLLBACK"); // reset of a pooled connection
            switch (type)
            {
                case 18: Send(ns, Tds.Prelogin(), packet); continue;
                case 16:
                    {
                        var r = new Rd(data);
                        int size = BitConverter.ToInt32(data, 8), dbOff = BitConverter.ToUInt16(data, 68), dbLen = BitConverter.ToUInt16(data, 70);
                        r.P = dbOff;
                        string name = dbLen > 0 ? r.Ucs(dbLen) : "master";
                        // Login name and password are not checked, and every connection opens the
                        // same SQLite file whatever database it names; that name is only echoed
                        // back in the reply.
                        db = new Db(file);
                        int agreed = size < 512 ? 4096 : Math.Min(size, 32767);
                        Send(ns, Tds.LoginReply(name, agreed), packet);
                        packet = agreed;
                        continue;
                    }
                case 1:
                    {
                        var r = new Rd(data, BitConverter.ToInt32(data, 0));
                        w.Raw(Tds.Results(db.Run(r.Ucs((data.Length - r.P) / 2), null), false));
                        break;
                    }
                case 3: w.Raw(Rpc(db, data)); break;
                case 14:
                    {
                        var r = new Rd(data, BitConverter.ToInt32(data, 0));
                        int req = r.U16();
                        var desc = BitConverter.GetBytes(txid);
                        // Transaction requests other than begin, commit and rollback, such as
                        // saving a savepoint, are answered as successful but do nothing.
                        string err = req switch { 5 => db.Tx("BEGIN"), 7 => db.Tx("COMMIT"), 8 => db.Tx("ROLLBACK"), _ => null };
                        if (err != null) w.Error(err).Done(0xFD, 2, 0, 0);
                        else
                        {
                            if (req == 5) w.EnvB(8, BitConverter.GetBytes(++txid), Array.Empty<byte>());
                            if (req is 7 or 8) w.EnvB(req + 2, Array.Empty<byte>(), desc);
                            w.Done(0xFD, 0, 0, 0);
                        }
                        break;
                    }
                case 6: w.Done(0xFD, 0x20, 0, 0); break; // attention: acknowledge
                // Packet types not handled above, such as bulk load, get an error reply instead of
                // being carried out.
                default: w.Error($"packet type {type} is not supported by the stand-in").Done(0xFD, 2, 0, 0); break;
            }
            Send(ns, w.M.ToArray(), packet);
        }
    }
    catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
    catch (Exception e) { Console.Error.WriteLine($"connection: {e}"); }
    finally { db?.Dispose(); client.Dispose(); }
}

static byte[] Rpc(Db db, byte[] data)
{
    try
    {
        var r = new Rd(data, BitConverter.ToInt32(data, 0));
        int len = r.U16();
        string proc = len == 0xFFFF ? (r.U16() == 10 ? "SP_EXECUTESQL" : "?") : r.Ucs(len).ToUpperInvariant();
        r.U16();
        var ps = new List<(string Name, object Value)>();
        while (r.More && r.B[r.P] is not (0x80 or 0xFF or 0xFE))
        {
            string name = r.Ucs(r.U8()).ToUpperInvariant();
            r.U8();
            ps.Add((name, Tds.Param(r)));
        }
        // Only sp_executesql is run; a call to any other procedure gets an error reply instead of
        // being executed.
        if (!proc.EndsWith("SP_EXECUTESQL") || ps.Count == 0 || ps[0].Value is not string sql)
            throw new NotSupportedException($"procedure {proc} is not supported by the stand-in");
        var prm = ps.Skip(2).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First().Value);
        return Tds.Results(db.Run(sql, prm), true);
    }
    catch (Exception e) when (e is NotSupportedException or ArgumentException or IndexOutOfRangeException)
    {
        return new Wr().Error(e.Message).Done(0xFD, 2, 0, 0).M.ToArray();
    }
}

// One message: packets joined up to the one with the EOM status bit; null at end of stream.
static (byte, byte, byte[])? Read(Stream s)
{
    var body = new MemoryStream();
    byte type = 0, status = 0;
    var h = new byte[8];
    for (bool first = true; ; first = false)
    {
        if (!Fill(s, h)) return null;
        if (first) { type = h[0]; status = h[1]; }
        var part = new byte[(h[2] << 8 | h[3]) - 8];
        if (!Fill(s, part)) return null;
        body.Write(part);
        if ((h[1] & 1) != 0) return (type, status, body.ToArray());
    }
}

static bool Fill(Stream s, byte[] b)
{
    for (int n = 0, k; n < b.Length; n += k)
        if ((k = s.Read(b, n, b.Length - n)) == 0) return false;
    return true;
}

static void Send(Stream s, byte[] data, int packet)
{
    int off = 0;
    byte id = 1;
    do
    {
        int n = Math.Min(packet - 8, data.Length - off);
        bool last = off + n >= data.Length;
        s.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 });
        s.Write(data, off, n);
        off += n;
    } while (off < data.Length);
    s.Flush();
}
