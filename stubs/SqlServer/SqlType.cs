// Stand-in for SQL Server: the SQL Server data types the stand-in keeps for every column and sends
// in every result, with their SQLite storage affinity and SQL Server's type precedence.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SqlServerStandIn
{
    sealed class SqlType
    {
        public readonly string Name;     // lower case, synonyms folded: "int", "nvarchar", "decimal", "rowversion", ...
        public readonly int Length;      // characters or bytes; -1 for (max); 0 when not given
        public readonly byte Precision, Scale;

        public SqlType(string name, int length = 0, byte precision = 0, byte scale = 0)
        {
            Name = name; Length = length; Precision = precision; Scale = scale;
        }

        public static readonly SqlType Int = new SqlType("int"), BigInt = new SqlType("bigint"), Bit = new SqlType("bit"),
            Float = new SqlType("float"), DateTime = new SqlType("datetime"), NVarCharMax = new SqlType("nvarchar", -1),
            NVarChar4000 = new SqlType("nvarchar", 4000),
            VarBinaryMax = new SqlType("varbinary", -1), Guid = new SqlType("uniqueidentifier");

        static readonly Dictionary<string, string> Synonyms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["integer"] = "int", ["dec"] = "decimal", ["timestamp"] = "rowversion", ["double"] = "float",
            ["character"] = "char", ["national"] = "nchar", ["sysname"] = "nvarchar", ["boolean"] = "bit",
        };

        // Precedence from lowest to highest, as in SQL Server's "Data type precedence" table.
        static readonly string[] Order =
        {
            "binary", "varbinary", "char", "varchar", "nchar", "nvarchar", "uniqueidentifier", "rowversion", "image", "text", "ntext",
            "bit", "tinyint", "smallint", "int", "bigint", "smallmoney", "money", "numeric", "decimal", "real", "float",
            "time", "date", "smalldatetime", "datetime", "datetime2", "datetimeoffset", "xml",
        };

        public static bool IsKnown(string name) =>
            name != null && (Synonyms.ContainsKey(name) || Array.IndexOf(Order, name.ToLowerInvariant()) >= 0);

        /// <summary>A type from its T-SQL name and the numbers in its parentheses ("max" allowed).</summary>
        public static SqlType Parse(string name, IList<string> args)
        {
            string n = name.ToLowerInvariant();
            if (Synonyms.TryGetValue(n, out var syn)) n = syn;
            if (Array.IndexOf(Order, n) < 0) throw new SqlError(2715, $"Column, parameter, or variable: Cannot find data type {name}.");
            int Arg(int i, int dflt) => args != null && args.Count > i
                ? (args[i].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(args[i], CultureInfo.InvariantCulture)) : dflt;
            switch (n)
            {
                case "decimal": case "numeric": return new SqlType(n, 0, (byte)Arg(0, 18), (byte)Arg(1, 0));
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    return new SqlType(n, name.Equals("sysname", StringComparison.OrdinalIgnoreCase) ? 128 : Arg(0, 1));
                case "datetime2": case "time": case "datetimeoffset": return new SqlType(n, 0, 0, (byte)Arg(0, 7));
                default: return new SqlType(n);
            }
        }

        /// <summary>A type from its text as ToString writes it, e.g. "decimal(18,2)" or "nvarchar(max)".</summary>
        public static SqlType FromText(string text)
        {
            int p = text.IndexOf('(');
            if (p < 0) return Parse(text.Trim(), null);
            var args = text.Substring(p + 1).TrimEnd(')', ' ').Split(',').Select(a => a.Trim()).ToList();
            return Parse(text.Substring(0, p).Trim(), args);
        }

        public override string ToString()
        {
            switch (Name)
            {
                case "decimal": case "numeric": return $"{Name}({Precision},{Scale})";
                case "char": case "varchar": case "nchar": case "nvarchar": case "binary": case "varbinary":
                    return Length == -1 ? Name + "(max)" : $"{Name}({Length})";
                case "datetime2": case "time": case "datetimeoffset": return $"{Name}({Scale})";
                default: return Name;
            }
        }

        public bool IsString => Name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "xml";
        public bool IsBinary => Name is "binary" or "varbinary" or "image" or "rowversion";
        public bool IsDate => Name is "datetime" or "smalldatetime" or "date" or "datetime2" or "datetimeoffset" or "time";
        public bool IsInteger => Name is "tinyint" or "smallint" or "int" or "bigint";
        public bool IsDecimal => Name is "decimal" or "numeric" or "money" or "smallmoney";

        /// <summary>The SQLite column type (and so affinity) values of this type are kept with.</summary>
        public string Affinity =>
            IsInteger || Name == "bit" ? "INTEGER"
            : Name is "float" or "real" ? "REAL"
            : IsDecimal ? "NUMERIC"
            : IsBinary ? "BLOB"
            : "TEXT";   // strings, dates (as 'yyyy-MM-dd HH:mm:ss.fff'), uniqueidentifier (upper-case text)

        public int Precedence => Array.IndexOf(Order, Name);

        /// <summary>
        /// The type to send for a string or binary column, given the longest value it holds: its own length when the values
        /// fit (char and varchar go as nvarchar), else 4000 characters or 8000 bytes, else (max).
        /// </summary>
        public SqlType Fitting(int longest)
        {
            if (!(IsString || (IsBinary && Name != "rowversion")) || Length == -1 || Name is "text" or "ntext" or "xml" or "image") return this;
            string name = IsString ? "nvarchar" : Name;
            int limit = IsString ? 4000 : 8000;
            if (longest <= Length && Length <= limit) return Name == name ? this : new SqlType(name, Length);
            return new SqlType(name, longest <= limit ? limit : -1);
        }

        /// <summary>The type of an arithmetic or CASE result over two operands, by SQL Server's precedence rules.</summary>
        public static SqlType Higher(SqlType a, SqlType b)
        {
            if (a == null) return b;
            if (b == null) return a;
            if (a.IsDecimal && b.IsDecimal && (a.Name is "decimal" or "numeric" || b.Name is "decimal" or "numeric"))
                return new SqlType("decimal", 0, 38, Math.Max(a.Scale, b.Scale));
            if (a.IsString && b.IsString)
                return a.Length == -1 || b.Length == -1 ? NVarCharMax : new SqlType("nvarchar", Math.Max(a.Length, b.Length));
            return a.Precedence >= b.Precedence ? a : b;
        }
    }
}
