// Part of a stand-in for SQL Server (a TDS front end over SQLite), used where SQL Server can't be had.
// Usage: SqlServer <port> [file.sql ...]: runs the files, then serves TDS on 127.0.0.1:<port>.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

static class Program
{
    static readonly SqliteConnection Db = new("Data Source=:memory:");
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly DateTime Epoch = new(1900, 1, 1);

    static void Main(string[] args)
    {
        Db.Open();
        foreach (var f in args.Skip(1))
        {
            using var c = Db.CreateCommand();
            c.CommandText = Translate.Sql(File.ReadAllText(f));
            c.ExecuteNonQuery();
        }
        var l = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        l.Start();
        Console.WriteLine("listening on 127.0.0.1:" + args[0]);
        Console.Out.Flush();
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
        }
    }

    static bool Fill(Stream s, byte[] b)
    {
        for (int n = 0, k; n < b.Length; n += k)
            if ((k = s.Read(b, n, b.Length - n)) == 0) return false;
        return true;
    }

    static void Serve(TcpClient c)
    {
        try
        {
            using var _ = c;
            var s = c.GetStream();
            while (true)
            {
                var msg = new MemoryStream();
                var h = new byte[8];
                do
                {
                    if (!Fill(s, h)) return;
                    var p = new byte[(h[2] << 8 | h[3]) - 8];
                    if (!Fill(s, p)) return;
                    msg.Write(p);
                } while ((h[1] & 1) == 0);
                // Attention (cancel) packets and other packet types get no reply in this stub, and
                // nothing is cancelled, whereas SQL Server acknowledges an attention with a DONE
                // token marked for it.
                var w = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                if (h[0] == 0x12) w.Write(new byte[] { 0x01, 0, 6, 0, 1, 0xFF, 0x02 }); // ENCRYPTION: not supported
                else if (h[0] == 0x10) Login(w);
                else if (h[0] == 0x01 || h[0] == 0x03) Request(h[0], msg.ToArray(), w);
                else continue; // attention and anything else
                Send(s, ((MemoryStream)w.BaseStream).ToArray());
            }
        }
        catch (Exception e) { Console.Error.WriteLine("session ended: " + e.Message); }
    }

    static void Send(Stream s, byte[] b)
    {
        byte id = 1;
        for (int at = 0; at < b.Length; at += 4088)
        {
            int n = Math.Min(4088, b.Length - at);
            var h = new byte[] { 0x04, (byte)(at + n == b.Length ? 1 : 4), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id++, 0 };
            s.Write(h);
            s.Write(b, at, n);
        }
        s.Flush();
    }

    static void Text(BinaryWriter w, string s, bool wide = false)
    {
        if (wide) w.Write((ushort)s.Length); else w.Write((byte)s.Length);
        w.Write(s.ToCharArray());
    }

    /// <summary>
    /// Any login is accepted: the user name and password in the login packet are never read, unlike
    /// SQL Server, which checks them and can refuse the login.
    /// </summary>
    static void Login(BinaryWriter w)
    {
        w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 });
        const string name = "SqlServer stand-in";
        w.Write((byte)0xAD);
        w.Write((ushort)(10 + 2 * name.Length));
        w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
        Text(w, name);
        w.Write(new byte[] { 16, 0, 0, 0 });
        Done(w, 0, 0);
    }

    // The client counts rows affected only from a DONE whose command is not 0xC1 (select).
    static void Done(BinaryWriter w, int status, long count, int command = 0)
    {
        w.Write((byte)0xFD);
        w.Write((ushort)status);
        w.Write((ushort)command);
        w.Write(count);
    }

    static void Request(byte type, byte[] p, BinaryWriter w)
    {
        try
        {
            var r = new BinaryReader(new MemoryStream(p), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32(); // skip ALL_HEADERS
            string sql = null;
            var ps = new List<SqliteParameter>();
            if (type == 0x01) sql = Encoding.Unicode.GetString(p, (int)r.BaseStream.Position, p.Length - (int)r.BaseStream.Position);
            else
            {
                if (r.ReadUInt16() != 0xFFFF || r.ReadUInt16() != 10) throw new NotSupportedException("only sp_executesql is supported");
                r.ReadUInt16();
                for (int k = 0; r.BaseStream.Position < p.Length; k++)
                {
                    string name = new(r.ReadChars(r.ReadByte()));
                    r.ReadByte();
                    object v = Param(r);
                    if (k == 0) sql = (string)v;
                    else if (k > 1) ps.Add(new SqliteParameter(name, v));
                }
            }
            // All sessions share one in-memory SQLite database under one lock, so requests run one
            // at a time. The text is run by SQLite after Translate.Sql, not by a T-SQL engine.
            lock (Db) Run(Translate.Sql(sql), ps, w);
        }
        catch (Exception e)
        {
            // Every failure, even a request that cannot be read, comes back as error 50000 at
            // severity 16 with the exception's message. SQL Server reports each error under its
            // own number and severity.
            w.BaseStream.SetLength(0);
            string msg = e.Message, server = "SqlServer stand-in";
            w.Write((byte)0xAA);
            w.Write((ushort)(14 + 2 * (msg.Length + server.Length)));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            Text(w, msg, true);
            Text(w, server);
            w.Write((byte)0);
            w.Write(1);
            Done(w, 2, 0);
        }
    }

    static byte[] Plp(BinaryReader r)
    {
        if (r.ReadUInt64() == ulong.MaxValue) return null;
        var m = new MemoryStream();
        for (int n; (n = r.ReadInt32()) > 0;) m.Write(r.ReadBytes(n));
        return m.ToArray();
    }

    static object Param(BinaryReader r)
    {
        byte t = r.ReadByte(), scale = 0;
        byte[] b;
        if (t is 0x63 or 0x23 or 0x22) // ntext, text, image
        {
            r.ReadInt32();
            if (t != 0x22) r.ReadBytes(5);
            int n = r.ReadInt32();
            b = n < 0 ? null : r.ReadBytes(n);
        }
        else if (t is 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD) // nvarchar, varchar, nchar, char, varbinary, binary
        {
            int max = r.ReadUInt16();
            if (t is not (0xA5 or 0xAD)) r.ReadBytes(5);
            int n = max == 0xFFFF ? 0 : r.ReadUInt16();
            b = max == 0xFFFF ? Plp(r) : n == 0xFFFF ? null : r.ReadBytes(n);
        }
        else
        {
            r.ReadByte();
            if (t is 0x6C or 0x6A) { r.ReadByte(); scale = r.ReadByte(); }
            b = r.ReadBytes(r.ReadByte());
            if (b.Length == 0) b = null;
        }
        if (b == null) return DBNull.Value;
        switch (t)
        {
            case 0x24: return new Guid(b).ToString("D").ToUpperInvariant();
            case 0x26: return b.Length switch { 1 => b[0], 2 => BitConverter.ToInt16(b), 4 => BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
            case 0x68: return (long)b[0];
            case 0x6D: return b.Length == 4 ? BitConverter.ToSingle(b) : BitConverter.ToDouble(b);
            case 0x6F:
                return Epoch.AddDays(BitConverter.ToInt32(b)).AddMilliseconds(Math.Round(BitConverter.ToInt32(b, 4) / 0.3))
                    .ToString("yyyy-MM-dd HH:mm:ss.fff", Inv);
            case 0x6C or 0x6A:
                var m = new byte[12];
                Array.Copy(b, 1, m, 0, Math.Min(12, b.Length - 1));
                return (double)new decimal(BitConverter.ToInt32(m), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), b[0] == 0, scale);
            case 0xE7 or 0xEF or 0x63: return Encoding.Unicode.GetString(b);
            case 0xA7 or 0xAF or 0x23: return Encoding.Latin1.GetString(b);
            case 0xA5 or 0xAD or 0x22: return b;
        }
        throw new NotSupportedException("parameter type 0x" + t.ToString("X2"));
    }

    // TDS type info of a column from its declared type, or from its first non-null value when it has none.
    static byte[] Type(string decl, List<object[]> rows, int i)
    {
        // A column with no declared type takes its type from its first non-null value, and an
        // all-null column becomes nvarchar. SQL Server reports the expression's own type instead.
        if (decl == null)
        {
            var v = rows.Select(a => a[i]).FirstOrDefault(x => x is not DBNull);
            decl = v is long ? "bigint" : v is double ? "float" : v is byte[] ? "image" : "nvarchar";
        }
        return decl.Split('(')[0].Trim().ToLowerInvariant() switch
        {
            "uniqueidentifier" => new byte[] { 0x24, 16 },
            "tinyint" => new byte[] { 0x26, 1 },
            "smallint" => new byte[] { 0x26, 2 },
            "int" or "integer" => new byte[] { 0x26, 4 },
            "bigint" => new byte[] { 0x26, 8 },
            "datetime" or "smalldatetime" or "date" => new byte[] { 0x6F, 8 },
            "float" or "real" or "double" => new byte[] { 0x6D, 8 },
            "bit" => new byte[] { 0x68, 1 },
            "image" or "varbinary" or "binary" or "blob" => new byte[] { 0xA5, 0xFF, 0xFF }, // varbinary(max)
            _ => new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 }, // nvarchar(max) + collation
        };
    }

    static void Run(string sql, List<SqliteParameter> ps, BinaryWriter w)
    {
        using var cmd = Db.CreateCommand();
        cmd.CommandText = sql;
        cmd.Parameters.AddRange(ps);
        using var rd = cmd.ExecuteReader();
        do
        {
            int n = rd.FieldCount;
            if (n == 0) continue;
            var decl = Enumerable.Range(0, n).Select(i => SQLitePCL.raw.sqlite3_column_decltype(rd.Handle, i).utf8_to_string()).ToArray();
            var rows = new List<object[]>();
            while (rd.Read())
            {
                var a = new object[n];
                rd.GetValues(a);
                rows.Add(a);
            }
            var types = Enumerable.Range(0, n).Select(i => Type(decl[i], rows, i)).ToArray();
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                w.Write(0);
                w.Write((ushort)1); // nullable
                w.Write(types[i]);
                Text(w, rd.GetName(i));
            }
            foreach (var a in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++) Value(w, types[i], a[i]);
            }
            Done(w, 0x11, rows.Count, 0xC1);
        } while (rd.NextResult());
        Done(w, rd.RecordsAffected >= 0 ? 0x10 : 0, Math.Max(0, rd.RecordsAffected));
    }

    static void Value(BinaryWriter w, byte[] type, object v)
    {
        bool plp = type[1] == 0xFF;
        if (v is DBNull)
        {
            if (plp) w.Write(ulong.MaxValue); else w.Write((byte)0);
            return;
        }
        byte[] b;
        switch (type[0])
        {
            case 0x24: b = (v is byte[] g ? new Guid(g) : Guid.Parse(v.ToString())).ToByteArray(); break;
            case 0x26: b = BitConverter.GetBytes(Convert.ToInt64(v, Inv))[..type[1]]; break;
            case 0x6F:
                var d = Convert.ToDateTime(v, Inv);
                int time = (int)Math.Min(25919999, (d.TimeOfDay.Ticks * 3 + 50000) / 100000); // in 1/300 s
                b = BitConverter.GetBytes((d.Date - Epoch).Days).Concat(BitConverter.GetBytes(time)).ToArray();
                break;
            case 0x6D: b = BitConverter.GetBytes(Convert.ToDouble(v, Inv)); break;
            case 0x68: b = new[] { (byte)(Convert.ToInt64(v, Inv) != 0 ? 1 : 0) }; break;
            case 0xA5: b = v as byte[] ?? Encoding.UTF8.GetBytes(Convert.ToString(v, Inv)); break;
            default: b = Encoding.Unicode.GetBytes(Convert.ToString(v, Inv)); break;
        }
        if (!plp)
        {
            w.Write((byte)b.Length);
            w.Write(b);
            return;
        }
        w.Write((ulong)b.Length);
        if (b.Length > 0) { w.Write(b.Length); w.Write(b); }
        w.Write(0); // last chunk
    }
}
