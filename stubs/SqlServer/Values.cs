// Stand-in for SQL Server: converting the values SQLite stores (integer, real, text, blob) into the .NET
// value of a column's SQL Server type, before it is encoded for the client.
using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>How dates are stored: sortable text with milliseconds, so that they compare as text.</summary>
        public static string DateText(DateTime d) => d.ToString(d.Ticks % TimeSpan.TicksPerMillisecond == 0
            ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss.fffffff", Inv);

        /// <summary>The current time as SQL Server's datetime holds it (whole milliseconds on its 1/300 s grid).</summary>
        public static string Now(bool utc)
        {
            var d = utc ? DateTime.UtcNow : DateTime.Now;
            return DateText(FromDatetime((int)(d.Date - Epoch).TotalDays, ToTicks300(d)));
        }

        /// <summary>A date written in another form ('2024-12-25', '20241225 10:00', '12/25/2024') in the stored form.</summary>
        public static object Normalize(object v)
        {
            if (!(v is string s) || s.Length < 8) return v;
            string[] compact = { "yyyyMMdd", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff" };
            if (DateTime.TryParseExact(s, compact, Inv, DateTimeStyles.AllowWhiteSpaces, out var d) ||
                DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d))
                return DateText(d);
            return v;
        }

        public static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        /// <summary>SQL Server datetime (days since 1900, 1/300 s) to DateTime, rounded to milliseconds as SqlClient does.</summary>
        public static DateTime FromDatetime(int days, long ticks300) => Epoch.AddDays(days).AddMilliseconds((long)(ticks300 * 10.0 / 3.0 + 0.5));

        public static long ToTicks300(DateTime d) => (long)(d.TimeOfDay.Ticks / (double)TimeSpan.TicksPerMillisecond * 0.3 + 0.5);

        static long rowVersion = DateTime.UtcNow.Ticks;

        /// <summary>A new 8-byte rowversion, larger than every one given before (also across restarts).</summary>
        public static byte[] NextRowVersion()
        {
            var b = BitConverter.GetBytes(Interlocked.Increment(ref rowVersion));
            Array.Reverse(b);
            return b;
        }

        /// <summary>The value (or null) of type t for a value as SQLite returned it.</summary>
        public static object To(SqlType t, object v)
        {
            if (v == null) return null;
            try
            {
                switch (t.Name)
                {
                    case "tinyint": return checked((byte)Integer(v));
                    case "smallint": return checked((short)Integer(v));
                    case "int": return checked((int)Integer(v));
                    case "bigint": return Integer(v);
                    case "bit": return v is string s ? (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToDouble(v, Inv) != 0;
                    case "float": return Convert.ToDouble(v, Inv);
                    case "real": return Convert.ToSingle(v, Inv);
                    case "decimal": case "numeric": case "money": case "smallmoney":
                        return Math.Round(v is string ds ? decimal.Parse(ds, NumberStyles.Float, Inv) : Convert.ToDecimal(v, Inv), t.IsDecimal && t.Name is "decimal" or "numeric" ? t.Scale : 4);
                    case "datetime": case "smalldatetime": case "date": case "datetime2":
                        return v is string dt ? DateTime.Parse(dt, Inv, DateTimeStyles.AllowWhiteSpaces) : throw new FormatException();
                    case "datetimeoffset": return DateTimeOffset.Parse((string)v, Inv);
                    case "time": return TimeSpan.Parse((string)v, Inv);
                    case "uniqueidentifier": return v is byte[] g ? new Guid(g) : Guid.Parse((string)v);
                    case "rowversion": case "binary": case "varbinary": case "image":
                        return v is byte[] bytes ? bytes : v is string str ? Encoding.UTF8.GetBytes(str) : BigEndian(Integer(v));
                    default: // strings
                        return v is byte[] b ? Encoding.UTF8.GetString(b) : v is double dbl ? dbl.ToString("R", Inv) : Convert.ToString(v, Inv);
                }
            }
            catch (OverflowException)
            {
                throw new SqlError(8115, $"Arithmetic overflow error converting expression to data type {t.Name}.");
            }
            catch (Exception e) when (e is FormatException or InvalidCastException)
            {
                throw new SqlError(t.IsDate ? 241 : 245, t.IsDate ? "Conversion failed when converting date and/or time from character string."
                    : $"Conversion failed when converting the value '{v}' to data type {t.Name}.");
            }
        }

        static long Integer(object v) => v switch
        {
            long l => l,
            double d => checked((long)d),
            string s => long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out long l) ? l : checked((long)double.Parse(s, Inv)),
            _ => throw new InvalidCastException(),
        };

        static byte[] BigEndian(long v)
        {
            var b = BitConverter.GetBytes(v);
            Array.Reverse(b);
            return b;
        }

        /// <summary>The type to send for a column nothing else could type, from the values it holds.</summary>
        public static SqlType FromValues(System.Collections.Generic.IEnumerable<object[]> rows, int col)
        {
            SqlType t = null;
            foreach (var r in rows)
                t = SqlType.Higher(t, r[col] switch
                {
                    long l => l >= int.MinValue && l <= int.MaxValue ? SqlType.Int : SqlType.BigInt,
                    double _ => SqlType.Float,
                    string _ => SqlType.NVarChar4000,
                    byte[] _ => SqlType.VarBinaryMax,
                    _ => null,
                });
            return t ?? SqlType.Int;
        }
    }
}
