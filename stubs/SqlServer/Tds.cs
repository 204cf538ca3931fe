// Stand-in for SQL Server: the TDS protocol (7.4, as Mono's managed SqlClient speaks it). Packet framing,
// the writer of response tokens and typed values, and the reader of request data and RPC parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    static class Tds
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
        public const byte TokDone = 0xFD, TokDoneProc = 0xFE, TokDoneInProc = 0xFF;
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
        /// <summary>
        /// Packets are always at most 4096 bytes here; SQL Server uses the packet size negotiated
        /// at login and announced in an ENVCHANGE.
        /// </summary>
        const int PacketSize = 4096;

        /// <summary>Reads one whole message (all its packets). Null when the client has closed the connection.</summary>
        public static (byte Type, byte Status, byte[] Data)? Read(Stream s)
        {
            var data = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(s, header, 8)) return null;
                int length = (header[2] << 8) | header[3];
                var body = new byte[length - 8];
                if (!ReadExactly(s, body, body.Length)) return null;
                data.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return (header[0], header[1], data.ToArray());
            }
        }

        static bool ReadExactly(Stream s, byte[] buf, int count)
        {
            for (int got = 0; got < count;)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        /// <summary>Sends a complete response, split into packets.</summary>
        public static void Write(Stream s, byte type, byte[] payload)
        {
            int max = PacketSize - 8, offset = 0;
            byte id = 1;
            do
            {
                int n = Math.Min(max, payload.Length - offset);
                bool last = offset + n >= payload.Length;
                var packet = new byte[n + 8];
                packet[0] = type; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
                // Bytes 4 and 5 (the SPID) and byte 7 (the window) stay zero, whereas SQL Server
                // puts the session's SPID there.
                packet[6] = id++;
                Buffer.BlockCopy(payload, offset, packet, 8, n);
                s.Write(packet, 0, packet.Length);
                offset += n;
            } while (offset < payload.Length);
            s.Flush();
        }
    }

    /// <summary>Builds a response in memory (so that it is complete before anything is sent).</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();
        public byte[] ToArray() => ms.ToArray();
        public void Append(TdsWriter other) { var b = other.ToArray(); ms.Write(b, 0, b.Length); }

        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => Bytes(BitConverter.GetBytes(v));
        public void I64(long v) => Bytes(BitConverter.GetBytes(v));
        public void Bytes(byte[] b) => ms.Write(b, 0, b.Length);
        public void BVarChar(string s) { U8(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        public void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            U8(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length));
            U8(type); BVarChar(newValue); BVarChar(oldValue);
        }

        public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            U8(0xE3); U16(3 + newValue.Length + oldValue.Length);
            U8(type); U8(newValue.Length); Bytes(newValue); U8(oldValue.Length); Bytes(oldValue);
        }

        public void LoginAck()
        {
            const string name = "Microsoft SQL Server";
            U8(0xAD); U16(1 + 4 + 1 + 2 * name.Length + 4);
            U8(1); Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(name);
            Bytes(new byte[] { 10, 50, 0x06, 0x40 });   // 10.50.1600: SQL Server 2008 R2, so LINQ to SQL works in Sql2008 mode
        }

        public void Done(byte token, ushort status, ushort command, long rows) { U8(token); U16(status); U16(command); I64(rows); }

        public void Error(int number, string message, string server)
        {
            var body = new TdsWriter();
            // Every error goes out with state 1, severity 16, no procedure name and line number 1;
            // SQL Server sends each error's own values.
            body.I32(number); body.U8(1); body.U8(16); body.UsVarChar(message); body.BVarChar(server); body.BVarChar(""); body.I32(1);
            U8(0xAA); U16((int)body.ms.Length); Append(body);
        }

        public void ReturnStatus(int value) { U8(0x79); I32(value); }

        public void ColMetadata(IList<Column> cols)
        {
            U8(0x81); U16(cols.Count);
            foreach (var c in cols)
            {
                I32(c.Type.Name == "rowversion" ? 80 : 0);   // user type 80 = timestamp
                // These flags are the same for every column, so no column is reported as identity,
                // computed or updatable; SQL Server sends each column's own flags.
                U16(0x0001);                                // nullable
                TypeInfo(c.Type);
                BVarChar(c.Name);
            }
        }

        public void Row(IList<Column> cols, object[] values)
        {
            U8(0xD1);
            for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
        }

        void TypeInfo(SqlType t)
        {
            switch (t.Name)
            {
                case "tinyint": U8(0x26); U8(1); break;
                case "smallint": U8(0x26); U8(2); break;
                case "int": U8(0x26); U8(4); break;
                case "bigint": U8(0x26); U8(8); break;
                case "bit": U8(0x68); U8(1); break;
                case "float": U8(0x6D); U8(8); break;
                case "real": U8(0x6D); U8(4); break;
                case "money": U8(0x6E); U8(8); break;
                case "smallmoney": U8(0x6E); U8(4); break;
                // The length byte is always 17, the size that holds any precision up to 38, where
                // SQL Server sends 5, 9, 13 or 17 by precision; a precision of 0 is sent as 1.
                case "decimal": case "numeric": U8(t.Name == "decimal" ? 0x6A : 0x6C); U8(17); U8(Math.Max((byte)1, t.Precision)); U8(t.Scale); break;
                // smalldatetime goes out as an 8-byte datetime, where SQL Server sends it with
                // length 4 as days and minutes.
                case "datetime": case "smalldatetime": U8(0x6F); U8(8); break;
                case "date": U8(0x28); break;
                case "time": U8(0x29); U8(7); break;
                case "datetime2": U8(0x2A); U8(7); break;
                case "datetimeoffset": U8(0x2B); U8(7); break;
                case "uniqueidentifier": U8(0x24); U8(16); break;
                case "rowversion": U8(0xAD); U16(8); break;
                case "binary": case "varbinary": case "image": U8(0xA5); U16(IsPlp(t) ? 0xFFFF : t.Length); break;
                // By this branch and IsPlp, xml, text and ntext also go out as nvarchar(max) in
                // PLP form rather than as their own TDS types.
                default: U8(0xE7); U16(IsPlp(t) ? 0xFFFF : 2 * t.Length); Bytes(Tds.Collation); break;   // every string type as nvarchar
            }
        }

        void Value(SqlType t, object v)
        {
            bool plp = IsPlp(t);
            if (v == null)
            {
                if (plp) I64(-1);
                else if (t.IsString || t.IsBinary) U16(0xFFFF);
                else U8(0);
                return;
            }
            switch (v)
            {
                case byte b: U8(1); U8(b); break;
                case short s: U8(2); U16(s); break;
                case int i: U8(4); I32(i); break;
                case long l: U8(8); I64(l); break;
                case bool b: U8(1); U8(b ? 1 : 0); break;
                case double d: U8(8); Bytes(BitConverter.GetBytes(d)); break;
                case float f: U8(4); Bytes(BitConverter.GetBytes(f)); break;
                case Guid g: U8(16); Bytes(g.ToByteArray()); break;
                case decimal m when t.Name is "money" or "smallmoney":
                    long units = (long)decimal.Round(m * 10000m);
                    if (t.Name == "smallmoney") { U8(4); I32((int)units); }
                    else { U8(8); I32((int)(units >> 32)); I32((int)units); }
                    break;
                case decimal m:
                {
                    decimal scaled = decimal.Truncate(Math.Abs(m) * Pow10(t.Scale));
                    int[] bits = decimal.GetBits(scaled);
                    U8(17); U8(m < 0 ? 0 : 1); I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0);
                    break;
                }
                case DateTime d when t.Name is "datetime" or "smalldatetime":
                {
                    long t300 = Values.ToTicks300(d);
                    int days = (int)(d.Date - Values.Epoch).TotalDays;
                    if (t300 >= 300L * 86400) { days++; t300 -= 300L * 86400; }
                    U8(8); I32(days); I32((int)t300);
                    break;
                }
                case DateTime d when t.Name == "date": U8(3); Date3(d); break;
                case DateTime d: U8(8); Time5(d.TimeOfDay); Date3(d); break;
                case TimeSpan ts: U8(5); Time5(ts); break;
                case DateTimeOffset o: U8(10); Time5(o.UtcDateTime.TimeOfDay); Date3(o.UtcDateTime); U16((short)o.Offset.TotalMinutes); break;
                case byte[] bytes when !plp: U16(bytes.Length); Bytes(bytes); break;
                case byte[] bytes: Plp(bytes); break;
                case string str when !plp: { var d = Encoding.Unicode.GetBytes(str); U16(d.Length); Bytes(d); break; }
                case string str: Plp(Encoding.Unicode.GetBytes(str)); break;
                default: throw new SqlError(50000, $"The stand-in cannot send a {v.GetType().Name} value.");
            }
        }

        /// <summary>(max), text, ntext, xml and image go as PLP streams; nvarchar(n) and varbinary(n) with a 2-byte length.</summary>
        static bool IsPlp(SqlType t) => (t.IsString || (t.IsBinary && t.Name != "rowversion")) && (t.Length <= 0 || t.Name is "text" or "ntext" or "xml" or "image");

        static decimal Pow10(int n) { decimal r = 1; while (n-- > 0) r *= 10; return r; }
        void Date3(DateTime d) { int days = (int)(d.Date - DateTime.MinValue).TotalDays; U8(days); U8(days >> 8); U8(days >> 16); }
        void Time5(TimeSpan t) { long v = t.Ticks; for (int i = 0; i < 5; i++) U8((int)(v >> (8 * i))); }

        void Plp(byte[] data)
        {
            I64(data.Length);
            if (data.Length > 0) { I32(data.Length); Bytes(data); }
            I32(0);
        }
    }

    /// <summary>Reads request data: ALL_HEADERS, strings, and RPC parameters with their TYPE_INFO.</summary>
    sealed class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;

        public byte U8() => b[Pos++];
        public ushort U16() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
        public int I32() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public long I64() { Pos += 8; return BitConverter.ToInt64(b, Pos - 8); }
        public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) { var s = Encoding.Unicode.GetString(b, Pos, 2 * n); Pos += 2 * n; return s; }
        public string BVarChar() => Chars(U8());
        public string Rest() => Encoding.Unicode.GetString(b, Pos, b.Length - Pos);

        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(b, Pos);
            // All of ALL_HEADERS, the transaction descriptor among them, is skipped unread; SQL
            // Server uses that descriptor to tie the request to the client's open transaction.
            Pos += total;
        }

        /// <summary>One RPC parameter: its name (may be empty) and value as a .NET object (null for NULL).</summary>
        public (string Name, object Value) Parameter()
        {
            string name = BVarChar();
            // The flags are dropped, so nothing here marks a parameter as output or as taking its
            // default, which SQL Server honours.
            U8();   // status flags (by-ref, default)
            return (name, TypedValue());
        }

        object TypedValue()
        {
            byte type = U8();
            switch (type)
            {
                case 0x1F: return null;                                               // NULL
                case 0x30: return U8();                                               // INT1
                case 0x32: return U8() != 0;                                          // BIT
                case 0x34: return (short)U16();                                       // INT2
                case 0x38: return I32();                                              // INT4
                case 0x7F: return I64();                                              // INT8
                case 0x3E: { Pos += 8; return BitConverter.ToDouble(b, Pos - 8); }    // FLT8
                case 0x3B: { Pos += 4; return (double)BitConverter.ToSingle(b, Pos - 4); }
                case 0x3D: { int d = I32(); return Values.FromDatetime(d, (uint)I32()); }   // DATETIME
                case 0x28: return Nullable(type, 0);                                  // DATEN
                case 0x29: case 0x2A: case 0x2B: return Nullable(type, U8());         // TIMEN DATETIME2N DATETIMEOFFSETN (scale)
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: case 0x6E:     // INTN BITN FLTN DATETIMN GUID MONEYN (max length)
                    U8();
                    return Nullable(type, 0);
                case 0x6A: case 0x6C: case 0x37: case 0x3F:                           // DECIMALN NUMERICN
                {
                    U8(); U8(); byte scale = U8();
                    int len = U8();
                    if (len == 0) return null;
                    bool positive = U8() == 1;
                    var mag = Bytes(len - 1);
                    var m = new byte[16]; Buffer.BlockCopy(mag, 0, m, 0, Math.Min(12, mag.Length));
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
                }
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:    // NVARCHAR NCHAR VARCHAR CHAR VARBINARY BINARY
                {
                    int max = U16();
                    bool text = type is 0xE7 or 0xEF or 0xA7 or 0xAF;
                    if (text) Pos += 5;                                               // collation
                    byte[] data;
                    if (max == 0xFFFF) data = PlpBytes();
                    else { int len = U16(); data = len == 0xFFFF ? null : Bytes(len); }
                    if (data == null) return null;
                    return type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : text ? Encoding.Latin1.GetString(data) : data;
                }
                case 0x63: case 0x23: case 0x22:                                      // NTEXT TEXT IMAGE
                {
                    I32();
                    if (type != 0x22) Pos += 5;
                    int len = I32();
                    if (len == -1) return null;
                    var data = Bytes(len);
                    return type == 0x63 ? Encoding.Unicode.GetString(data) : type == 0x23 ? Encoding.Latin1.GetString(data) : data;
                }
                // Types with no case here, among them xml, sql_variant, user-defined types and
                // table-valued parameters, are refused, though SQL Server accepts them as RPC
                // parameters.
                default: throw new SqlError(8016, $"The stand-in does not take parameters of TDS type 0x{type:X2}.");
            }
        }

        /// <summary>The value of a nullable fixed-size type: a length byte (0 for NULL), then the value.</summary>
        object Nullable(byte type, byte scale)
        {
            int len = U8();
            if (len == 0) return null;
            switch (type)
            {
                case 0x26: return len switch { 1 => (object)U8(), 2 => (short)U16(), 4 => I32(), _ => I64() };
                case 0x68: return U8() != 0;
                case 0x6D: { var d = len == 4 ? BitConverter.ToSingle(b, Pos) : BitConverter.ToDouble(b, Pos); Pos += len; return d; }
                case 0x24: return new Guid(Bytes(16));
                case 0x6E: return len == 4 ? I32() / 10000m : (((long)I32() << 32) | (uint)I32()) / 10000m;
                case 0x6F: return len == 4 ? Epoch4(U16(), U16()) : Values.FromDatetime(I32(), (uint)I32());
                case 0x28: return DateTime.MinValue.AddDays(Int(3));
                case 0x29: return TimeSpan.FromTicks(Int(len) * Scale7(scale));
                case 0x2A: { long t = Int(len - 3) * Scale7(scale); return DateTime.MinValue.AddDays(Int(3)).AddTicks(t); }
                default: // 0x2B datetimeoffset
                {
                    long t = Int(len - 5) * Scale7(scale);
                    var utc = DateTime.MinValue.AddDays(Int(3)).AddTicks(t);
                    var offset = TimeSpan.FromMinutes((short)U16());
                    return new DateTimeOffset(utc + offset, offset);
                }
            }
        }

        static DateTime Epoch4(ushort days, ushort minutes) => Values.Epoch.AddDays(days).AddMinutes(minutes);
        static long Scale7(byte scale) { long m = 1; for (int i = scale; i < 7; i++) m *= 10; return m; }
        long Int(int n) { long v = 0; for (int i = 0; i < n; i++) v |= (long)b[Pos + i] << (8 * i); Pos += n; return v; }

        byte[] PlpBytes()
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int chunk; (chunk = I32()) != 0;) ms.Write(Bytes(chunk), 0, chunk);
            return ms.ToArray();
        }
    }

    sealed class Column
    {
        public string Name;
        public SqlType Type;
    }
}
