// A stand-in for SQL Server: speaks TDS 7.4 on 127.0.0.1 to System.Data.SqlClient and runs the T-SQL on SQLite.
using System.Net;
using System.Net.Sockets;
using System.Text;

static class Program
{
    public static string DataDir;
    static void Main(string[] a)
    {
        if (a.Length < 3) { Console.Error.WriteLine("usage: SqlServer <port> <schema.sql> <dataDir>"); Environment.Exit(2); }
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        DataDir = Path.GetFullPath(a[2]); Directory.CreateDirectory(DataDir);
        Schema.Load(File.ReadAllText(a[1]));
        var l = new TcpListener(IPAddress.Loopback, int.Parse(a[0])); l.Start();
        Console.WriteLine("SqlServer stand-in listening on 127.0.0.1:" + a[0]);
        while (true) { var c = l.AcceptTcpClient(); new Thread(() => new Conn(c).Run()) { IsBackground = true }.Start(); }
    }
}

class W
{
    public MemoryStream M = new MemoryStream();
    public void B(int v) => M.WriteByte((byte)v);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(long v) { U16((int)v); U16((int)(v >> 16)); }
    public void I64(long v) { I32(v); I32(v >> 32); }
    public void Bytes(byte[] b) => M.Write(b, 0, b.Length);
    public void Str(string s) => Bytes(Encoding.Unicode.GetBytes(s));
    public void BV(string s) { B(s.Length); Str(s); }
    public void UV(string s) { U16(s.Length); Str(s); }
    public static readonly byte[] Coll = { 0x04, 0x08, 0xD0, 0x00, 0x00 }; // Chinese_PRC_CI_AS (LCID 0x804, code page 936)
    public void EnvChange(int type, byte[] nv, byte[] ov) { B(0xE3); U16(3 + nv.Length + ov.Length); B(type); B(nv.Length); Bytes(nv); B(ov.Length); Bytes(ov); }
    public void EnvStr(int type, string n, string o)
    {
        var nb = Encoding.Unicode.GetBytes(n); var ob = Encoding.Unicode.GetBytes(o);
        B(0xE3); U16(3 + nb.Length + ob.Length); B(type); B(n.Length); Bytes(nb); B(o.Length); Bytes(ob);
    }
    public void Done(int tok, int status, int cmd, long rows) { B(tok); U16(status); U16(cmd); I64(rows); }
    public void Error(int num, string msg, int cls = 16)
    {
        var body = new W(); body.I32(num); body.B(1); body.B(cls); body.UV(msg); body.BV("SQLSTANDIN"); body.BV(""); body.I32(1);
        B(0xAA); U16((int)body.M.Length); Bytes(body.M.ToArray());
    }
    // Column types on the wire: i=int, l=bigint, b=bit, f=float, t=datetime, d=decimal(p,s), s=nvarchar(max), x=varbinary(max), n=nvarchar(4000)
    public void TypeInfo(Col c)
    {
        switch (c.T)
        {
            case 'i': B(0x26); B(4); break;
            case 'l': B(0x26); B(8); break;
            case 'b': B(0x68); B(1); break;
            case 'f': B(0x6D); B(8); break;
            case 't': B(0x6F); B(8); break;
            case 'd': B(0x6C); B(17); B(c.P); B(c.S); break;
            case 'x': B(0xA5); U16(0xFFFF); break;
            case 'n': B(0xE7); U16(8000); Bytes(Coll); break;
            default: B(0xE7); U16(0xFFFF); Bytes(Coll); break;
        }
    }
    public void Value(Col c, object v)
    {
        v = Conv.ForWire(c.T, v);
        bool nul = v == null;
        switch (c.T)
        {
            case 'i': if (nul) B(0); else { B(4); I32(Convert.ToInt32(v)); } break;
            case 'l': if (nul) B(0); else { B(8); I64(Convert.ToInt64(v)); } break;
            case 'b': if (nul) B(0); else { B(1); B((bool)v ? 1 : 0); } break;
            case 'f': if (nul) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v))); } break;
            case 't':
                if (nul) { B(0); break; }
                var dt = (DateTime)v; var b0 = new DateTime(1900, 1, 1);
                B(8); I32((int)(dt.Date - b0).TotalDays); I32((long)Math.Round((dt - dt.Date).TotalMilliseconds * 0.3)); break;
            case 'd':
                if (nul) { B(0); break; }
                var m = Math.Round((decimal)v, c.S);
                var unscaled = System.Numerics.BigInteger.Parse(Math.Abs(m).ToString("F" + c.S, System.Globalization.CultureInfo.InvariantCulture).Replace(".", ""));
                B(17); B(m < 0 ? 0 : 1); var ub = unscaled.ToByteArray(); var buf = new byte[16]; Array.Copy(ub, buf, Math.Min(16, ub.Length)); Bytes(buf); break;
            case 'x':
                if (nul) { I64(-1); break; }
                var xb = (byte[])v; I64(xb.Length); if (xb.Length > 0) { I32(xb.Length); Bytes(xb); } I32(0); break;
            case 'n':
                if (nul) { U16(0xFFFF); break; }
                var nb = Encoding.Unicode.GetBytes((string)v); U16(nb.Length); Bytes(nb); break;
            default:
                if (nul) { I64(-1); break; }
                var sb = Encoding.Unicode.GetBytes((string)v); I64(sb.Length); if (sb.Length > 0) { I32(sb.Length); Bytes(sb); } I32(0); break;
        }
    }
    public void ResultSet(List<Col> cols, List<object[]> rows)
    {
        B(0x81); U16(cols.Count);
        foreach (var c in cols) { I32(0); U16(0x0001); TypeInfo(c); BV(c.Name.Length > 128 ? c.Name[..128] : c.Name); }
        foreach (var r in rows) { B(0xD1); for (int i = 0; i < cols.Count; i++) Value(cols[i], r[i]); }
    }
}

class Col { public string Name; public char T; public byte P = 38, S = 0; }

class R
{
    byte[] d; public int P;
    public R(byte[] d, int p = 0) { this.d = d; P = p; }
    public bool End => P >= d.Length;
    public int B() => d[P++];
    public int U16() { int v = d[P] | d[P + 1] << 8; P += 2; return v; }
    public int I32() { int v = BitConverter.ToInt32(d, P); P += 4; return v; }
    public long I64() { long v = BitConverter.ToInt64(d, P); P += 8; return v; }
    public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(d, P, b, 0, n); P += n; return b; }
    public string Str(int chars) { var s = Encoding.Unicode.GetString(d, P, chars * 2); P += chars * 2; return s; }
    public string BV() => Str(B());
    public byte[] Plp()
    {
        long total = I64(); if (total == -1) return null;
        var ms = new MemoryStream();
        while (true) { int n = I32(); if (n == 0) break; ms.Write(d, P, n); P += n; }
        return ms.ToArray();
    }
}

class Conn
{
    TcpClient cl; NetworkStream s; int pkt = 4096; Session sess; long tranId;
    public Conn(TcpClient c) { cl = c; s = c.GetStream(); }

    void ReadFull(byte[] b, int n) { int o = 0; while (o < n) { int k = s.Read(b, o, n - o); if (k <= 0) throw new EndOfStreamException(); o += k; } }
    (int, byte[]) ReadMsg()
    {
        var ms = new MemoryStream(); var h = new byte[8]; int type;
        while (true)
        {
            ReadFull(h, 8); type = h[0]; int len = h[2] << 8 | h[3];
            var b = new byte[len - 8]; ReadFull(b, b.Length); ms.Write(b, 0, b.Length);
            if ((h[1] & 1) != 0) break;
        }
        return (type, ms.ToArray());
    }
    void Send(W w)
    {
        var data = w.M.ToArray(); int o = 0, id = 1; int max = pkt - 8;
        do
        {
            int n = Math.Min(max, data.Length - o); bool last = o + n >= data.Length;
            // The SPID in bytes 4 and 5 stays zero in every packet, where SQL Server sends the
            // session's process id.
            var p = new byte[n + 8]; p[0] = 4; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = (byte)id++;
            Array.Copy(data, o, p, 8, n); s.Write(p, 0, p.Length); o += n;
        } while (o < data.Length);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (t, d) = ReadMsg(); var w = new W();
                switch (t)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: Login(d, w); break;
                    case 0x01: { var r = new R(d); SkipHeaders(r); var sql = r.Str((d.Length - r.P) / 2); sess.Batch(sql, w); break; }
                    case 0x03: Rpc(d, w); break;
                    case 0x0E: Tm(d, w); break;
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: w.Error(4000, "unsupported packet type " + t, 20); w.Done(0xFD, 2, 0, 0); break;
                }
                Send(w);
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { sess?.Close(); cl.Close(); }
    }

    static void SkipHeaders(R r) { int total = r.I32(); r.P += total - 4; }

    void PreLogin(W w)
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS
        int[] lens = { 6, 1, 1, 4, 1 }; int off = 5 * 5 + 1;
        for (int i = 0; i < 5; i++) { w.B(i); w.B(off >> 8); w.B(off); w.B(0); w.B(lens[i]); off += lens[i]; }
        w.B(0xFF);
        w.Bytes(new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }); w.B(2); w.B(0); w.I32(0); w.B(0);
    }

    /// <summary>
    /// Login never checks the user name or password, so any credentials pass, whereas SQL Server
    /// authenticates them and fails the login otherwise.
    /// </summary>
    void Login(byte[] d, W w)
    {
        var r = new R(d);
        int reqPkt = BitConverter.ToInt32(d, 8);
        int dbOff = BitConverter.ToUInt16(d, 68), dbLen = BitConverter.ToUInt16(d, 70);
        string db = dbLen > 0 ? Encoding.Unicode.GetString(d, dbOff, dbLen * 2) : "master";
        // A request for master is served from the main file, and the ENVCHANGE below then names
        // the database main, where SQL Server reports master.
        if (db.Equals("master", StringComparison.OrdinalIgnoreCase)) db = "main";
        // Any other name opens or creates a file of that name, filled with the schema when empty,
        // where SQL Server rejects an unknown database with error 4060.
        try { sess = new Session(db); }
        catch (Exception e) { w.Error(4060, "Cannot open database \"" + db + "\": " + e.Message, 11); w.Done(0xFD, 2, 0, 0); return; }
        w.EnvStr(1, db, "master");
        w.EnvChange(7, W.Coll, new byte[0]);
        // LOGINACK always states TDS 7.4 and a fixed server version, whatever the client asked
        // for, while SQL Server answers with the negotiated version.
        var la = new W(); la.B(1); la.Bytes(new byte[] { 0x74, 0, 0, 4 }); la.BV("Microsoft SQL Server"); la.Bytes(new byte[] { 11, 0, 0x0C, 0x38 });
        w.B(0xAD); w.U16((int)la.M.Length); w.Bytes(la.M.ToArray());
        int np = reqPkt >= 512 && reqPkt <= 32767 ? reqPkt : 4096;
        w.EnvStr(4, np.ToString(), pkt.ToString());
        w.Done(0xFD, 0, 0, 0);
        pkt = np;
    }

    void Tm(byte[] d, W w)
    {
        var r = new R(d); SkipHeaders(r); int req = r.U16();
        try
        {
            var desc = BitConverter.GetBytes(tranId);
            // Only begin, commit and rollback act; the begin request's isolation level is ignored,
            // other requests just get DONE, and BEGIN IMMEDIATE locks the whole SQLite file for
            // writing, unlike SQL Server's row and page locks.
            if (req == 5) { sess.Exec("BEGIN IMMEDIATE"); tranId++; w.EnvChange(8, BitConverter.GetBytes(tranId), new byte[0]); }
            else if (req == 7) { sess.Exec("COMMIT"); w.EnvChange(9, new byte[0], desc); }
            else if (req == 8) { sess.Exec("ROLLBACK"); w.EnvChange(10, new byte[0], desc); }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { w.Error(3902, e.Message); w.Done(0xFD, 2, 0, 0); }
    }

    class P { public string Name; public bool Out; public int Type; public int Len; public object Val; }

    void Rpc(byte[] d, W w)
    {
        var r = new R(d); SkipHeaders(r);
        int nl = r.U16(); string name;
        // Only procedure id 10 is known, as sp_executesql; another id becomes a name such as #13
        // that no procedure matches, while SQL Server also runs sp_prepexec and its kin by id.
        if (nl == 0xFFFF) { int id = r.U16(); name = id == 10 ? "sp_executesql" : "#" + id; } else name = r.Str(nl);
        r.U16();
        var ps = new List<P>();
        while (!r.End)
        {
            int b = d[r.P]; if (b == 0x80 || b == 0xFF) break;
            var p = new P { Name = r.BV() }; p.Out = (r.B() & 1) != 0;
            try { ReadParam(r, p); } catch (Exception e) { Console.Error.WriteLine("bad RPC parameter after " + string.Join(",", ps.Select(x => x.Name + ":" + x.Type.ToString("X2") + "=" + x.Val))); w.Error(8016, "Bad parameter: " + e.Message); w.Done(0xFE, 2, 0, 0); return; }
            ps.Add(p);
        }
        var outVals = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        int status = 0;
        try
        {
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                var vars = new Dictionary<string, object>();
                // The declaration string in the second argument is skipped, so parameter types
                // come only from the wire, not from the declaration as in SQL Server.
                for (int i = 2; i < ps.Count; i++) vars[ps[i].Name.TrimStart('@').ToLowerInvariant()] = ps[i].Val;
                sess.Run(Convert.ToString(ps[0].Val), vars, w, true);
            }
            else
            {
                var args = ps.Select(p => (p.Name, p.Val)).ToList();
                var res = sess.CallProc(name, args, w, true);
                status = res.status;
                foreach (var kv in res.vars) outVals[kv.Key] = kv.Value;
            }
        }
        catch (SqlErr e) { w.Error(e.Num, e.Message); w.B(0x79); w.I32(status); w.Done(0xFE, 2, 0, 0); return; }
        catch (Exception e) { w.Error(50000, e.Message); w.B(0x79); w.I32(status); w.Done(0xFE, 2, 0, 0); return; }
        w.B(0x79); w.I32(status);
        for (int i = 0; i < ps.Count; i++)
        {
            var p = ps[i]; if (!p.Out) continue;
            outVals.TryGetValue(p.Name.TrimStart('@'), out var v);
            var c = new Col { T = p.Type switch { 0x68 => 'b', 0x6F or 0x3D or 0x2A or 0x28 => 't', 0x6A or 0x6C => 'd', 0x6D => 'f', 0x26 => p.Len == 8 ? 'l' : 'i', 0x7F => 'l', 0x38 => 'i', 0xA5 or 0xAD or 0x22 => 'x', _ => 'n' } };
            if (c.T == 'd') c.S = (byte)p.Len;
            if (c.T == 'n' && v != null && Convert.ToString(v).Length > 4000) c.T = 's';
            w.B(0xAC); w.U16(i); w.BV(p.Name); w.B(1); w.I32(0); w.U16(1); w.TypeInfo(c); w.Value(c, v is DBNull ? null : v);
        }
        w.Done(0xFE, 0, 0, 0);
    }

    static Encoding Gbk => Encoding.GetEncoding(936);
    static void ReadParam(R r, P p)
    {
        int t = r.B(); p.Type = t; object v = null;
        switch (t)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x6E: case 0x24: // INTN BITN FLTN DATETIMN MONEYN GUID
                {
                    int ml = r.B(); p.Len = ml; int l = r.B(); if (l == 0) break;
                    var b = r.Bytes(l);
                    if (t == 0x26) v = l == 1 ? b[0] : l == 2 ? BitConverter.ToInt16(b) : l == 4 ? BitConverter.ToInt32(b) : BitConverter.ToInt64(b);
                    else if (t == 0x68) v = b[0] != 0;
                    else if (t == 0x6D) v = l == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
                    else if (t == 0x6E) v = (l == 4 ? BitConverter.ToInt32(b) : ((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4))) / 10000m;
                    else if (t == 0x24) v = new Guid(b).ToString().ToUpperInvariant();
                    else v = l == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b)).AddMinutes(BitConverter.ToUInt16(b, 2))
                                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(b, 4) / 0.3));
                    break;
                }
            case 0x30: v = r.B(); break;                         // tinyint
            case 0x34: v = (short)r.U16(); break;
            case 0x38: v = r.I32(); break;
            case 0x7F: v = r.I64(); break;
            case 0x32: v = r.B() != 0; break;
            case 0x3E: v = BitConverter.Int64BitsToDouble(r.I64()); break;
            case 0x3D: { int days = r.I32(); uint ticks = (uint)r.I32(); v = new DateTime(1900, 1, 1).AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3)); break; }
            case 0x6A: case 0x6C:
                {
                    r.B(); r.B(); int scale = r.B(); p.Len = scale; int l = r.B(); if (l == 0) break;
                    int sign = r.B(); var mag = new System.Numerics.BigInteger(r.Bytes(l - 1).Concat(new byte[] { 0 }).ToArray());
                    var dv = (decimal)mag / (decimal)Math.Pow(10, scale); v = sign == 1 ? dv : -dv; break;
                }
            case 0x28: { int l = r.B(); if (l == 0) break; var b = r.Bytes(3); v = new DateTime(1, 1, 1).AddDays(b[0] | b[1] << 8 | b[2] << 16); break; }
            case 0x29: case 0x2A: case 0x2B:
                {
                    int sc = r.B(); int l = r.B(); if (l == 0) break;
                    var b = r.Bytes(l); int tl = t == 0x29 ? l : l - 3 - (t == 0x2B ? 2 : 0);
                    long ticks = 0; for (int i = tl - 1; i >= 0; i--) ticks = ticks << 8 | b[i];
                    var ts = TimeSpan.FromTicks(ticks * (long)Math.Pow(10, 7 - sc));
                    if (t == 0x29) { v = new DateTime(1900, 1, 1) + ts; break; }
                    var dd = new DateTime(1, 1, 1).AddDays(b[tl] | b[tl + 1] << 8 | b[tl + 2] << 16) + ts;
                    if (t == 0x2B) dd = dd.AddMinutes(BitConverter.ToInt16(b, tl + 3)).ToLocalTime();
                    v = dd; break;
                }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                {
                    // The five collation bytes are skipped and char and varchar data are always
                    // decoded as code page 936, where SQL Server uses the collation sent with the
                    // value.
                    int ml = r.U16(); p.Len = ml; bool text = t != 0xA5 && t != 0xAD; if (text) r.Bytes(5);
                    byte[] b;
                    if (ml == 0xFFFF) b = r.Plp(); else { int l = r.U16(); b = l == 0xFFFF ? null : r.Bytes(l); }
                    if (b == null) break;
                    v = !text ? b : (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(b) : Gbk.GetString(b);
                    break;
                }
            case 0x22: case 0x23: case 0x63: // image, text, ntext
                {
                    r.I32(); if (t != 0x22) r.Bytes(5);
                    int l = r.I32(); if (l == -1) break; var b = r.Bytes(l);
                    v = t == 0x22 ? b : t == 0x63 ? Encoding.Unicode.GetString(b) : Gbk.GetString(b); break;
                }
            // Types not listed, such as xml, sql_variant and table-valued parameters, fail the
            // whole call with error 8016, where SQL Server accepts them.
            default: throw new Exception("unsupported parameter type 0x" + t.ToString("X2"));
        }
        p.Val = v;
    }
}
