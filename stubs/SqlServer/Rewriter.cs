// Stand-in for SQL Server: rewriting T-SQL into SQLite SQL (outside string literals, on the token tree):
// schema prefixes, TOP -> LIMIT, SCOPE_IDENTITY/@@IDENTITY/@@ROWCOUNT, CONVERT/CAST, DATEADD/DATEPART/DATEDIFF,
// string + -> ||, and the T-SQL functions SQLite lacks or names differently.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    sealed class Rewriter
    {
        readonly Typer typer;
        readonly string database;

        public Rewriter(Typer typer, string database) { this.typer = typer; this.database = database; }

        /// <summary>The SQLite form of a statement (or expression) given as T-SQL tokens.</summary>
        public List<Tok> Rewrite(List<Tok> toks)
        {
            var names = Names(toks);
            MarkConcat(names, null);
            return Transform(names);
        }

        // ---- pass 1: names. "[db].[dbo].[X]" and "dbo.X" lose their prefixes; "sys.objects" becomes "sys_objects"
        static List<Tok> Names(List<Tok> l)
        {
            var o = new List<Tok>();
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                if (t.Kind == K.Group) { o.Add(Tok.G(Names(t.Kids))); continue; }
                if (!(t.IsName && i + 2 < l.Count && l[i + 1].Kind == K.Dot)) { o.Add(t); continue; }
                int j = i;
                var parts = TSql.ReadName(l, ref j);
                // Everything up to the last dbo is dropped, so a three-part name such as
                // [Other].[dbo].[X] reaches table X of the current database instead of the named
                // one.
                int dbo = parts.FindLastIndex(p => p.Equals("dbo", StringComparison.OrdinalIgnoreCase));
                if (dbo >= 0 && dbo < parts.Count - 1) parts = parts.Skip(dbo + 1).ToList();
                if (parts.Count == 2 && (parts[0].Equals("sys", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase)))
                    parts = new List<string> { parts[0] + "_" + parts[1] };
                for (int p = 0; p < parts.Count; p++)
                {
                    if (p > 0) o.Add(new Tok(K.Dot, "."));
                    o.Add(new Tok(K.Ident, parts[p]));
                }
                i = j - 1;
            }
            return o;
        }

        // ---- pass 2: a T-SQL "+" whose operands are strings becomes SQLite's "||"
        void MarkConcat(List<Tok> l, Scope outer)
        {
            foreach (var (s, e, scope) in typer.Segments(l, outer))
            {
                for (int k = s; k < e; k++)
                    if (l[k].Kind == K.Group) MarkConcat(l[k].Kids, scope);
                for (int k = s; k < e; k++)
                {
                    if (!l[k].IsOp("+")) continue;
                    int ls = OperandStart(l, k - 1, s);
                    int re = OperandEnd(l, k + 1, e);
                    bool chained = ls - 1 >= s && l[ls - 1].IsOp("||");
                    // A + becomes concatenation when either operand is a string. So '1' + 2 gives
                    // '12' here, while SQL Server converts the string and gives 3.
                    if (chained || IsString(l, ls, k, scope) || IsString(l, k + 1, re, scope))
                        l[k] = new Tok(K.Op, "||");
                }
            }
        }

        bool IsString(List<Tok> l, int s, int e, Scope scope) => s < e && typer.TypeOf(l, s, e, scope)?.IsString == true;

        static readonly string[] Keywords =
        {
            "AND", "OR", "NOT", "IN", "EXISTS", "ON", "WHERE", "WHEN", "THEN", "ELSE", "AS", "IS", "SELECT", "VALUES",
            "LIKE", "BETWEEN", "SET", "BY", "FROM", "RETURN", "HAVING",
        };

        // after these a name followed by "(" is a table and its column list, not a function call: INSERT INTO Log (...)
        static readonly string[] TableContext = { "INTO", "FROM", "JOIN", "UPDATE", "TABLE", "REFERENCES", "APPLY", "VIEW", "INDEX" };

        static bool IsMulOp(Tok t) => t.Kind == K.Op && (t.Text == "*" || t.Text == "/" || t.Text == "%");

        static int OperandStart(List<Tok> l, int i, int s)
        {
            i = PrimaryStart(l, i, s);
            while (i - 2 >= s && IsMulOp(l[i - 1])) i = PrimaryStart(l, i - 2, s);
            return i;
        }

        static int PrimaryStart(List<Tok> l, int i, int s)
        {
            if (i < s) return s;
            if (l[i].Is("END"))
            {
                for (int depth = 0; i >= s; i--)
                {
                    if (l[i].Is("END")) depth++;
                    else if (l[i].Is("CASE") && --depth == 0) return i;
                }
                return s;
            }
            if (l[i].Kind == K.Group && i - 1 >= s && l[i - 1].IsName && !l[i - 1].IsAny(Keywords)) i--;
            while (i - 2 >= s && l[i - 1].Kind == K.Dot && l[i - 2].IsName) i -= 2;
            return i;
        }

        static int OperandEnd(List<Tok> l, int i, int e)
        {
            i = PrimaryEnd(l, i, e);
            while (i + 1 < e && IsMulOp(l[i])) i = PrimaryEnd(l, i + 1, e);
            return i;
        }

        static int PrimaryEnd(List<Tok> l, int i, int e)
        {
            while (i < e && l[i].Kind == K.Op) i++;           // unary minus
            if (i >= e) return e;
            if (l[i].Is("CASE")) return Typer.MatchingEnd(l, i, e) + 1;
            if (l[i].IsName)
            {
                while (i + 2 < e && l[i + 1].Kind == K.Dot && l[i + 2].IsName) i += 2;
                if (i + 1 < e && l[i + 1].Kind == K.Group && !l[i].IsAny(Keywords)) i++;
            }
            return i + 1;
        }

        // ---- pass 3: functions, variables, TOP, hints
        List<Tok> Transform(List<Tok> l)
        {
            var o = new List<Tok>();
            Tok limit = null;
            for (int i = 0; i < l.Count; i++)
            {
                var t = l[i];
                var next = i + 1 < l.Count ? l[i + 1] : null;
                var prev = o.Count > 0 ? o[o.Count - 1] : null;
                if (t.Is("TOP") && prev != null && prev.IsAny("SELECT", "DISTINCT", "ALL") && next != null)
                {
                    limit = next.Kind == K.Group ? Tok.G(Transform(next.Kids)) : next;
                    i++;
                    if (i + 1 < l.Count && l[i + 1].Is("PERCENT")) throw new SqlError(50000, "TOP ... PERCENT is not supported by the SQL Server stand-in.");
                    continue;
                }
                if (t.Kind == K.Group)
                {
                    var kids = Transform(t.Kids);
                    bool setOperand = kids.Count > 0 && kids[0].Is("SELECT") &&
                                      ((prev != null && prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) || (next != null && next.IsAny("UNION", "EXCEPT", "INTERSECT")));
                    if (setOperand) o.AddRange(new[] { Tok.W("SELECT"), new Tok(K.Op, "*"), Tok.W("FROM") });   // SQLite has no "(SELECT ...) UNION (SELECT ...)"
                    o.Add(Tok.G(kids));
                    continue;
                }
                if (t.Is("WITH") && next?.Kind == K.Group && next.Kids.Count > 0 &&
                    next.Kids[0].IsAny("NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "PAGLOCK", "READCOMMITTED", "INDEX", "XLOCK", "SERIALIZABLE"))
                { i++; continue; }
                if (t.Is("OPTION") && next?.Kind == K.Group) { i++; continue; }
                if (t.Is("COLLATE") && next != null)
                {
                    o.Add(t);
                    // Case-sensitive and binary collations become BINARY and all others become
                    // NOCASE. NOCASE folds only ASCII letters and ignores accent sensitivity, so
                    // comparisons of non-ASCII text can differ from SQL Server.
                    o.Add(Tok.W(next.Text.IndexOf("_CS", StringComparison.OrdinalIgnoreCase) >= 0 || next.Text.EndsWith("_BIN") ? "BINARY" : "NOCASE"));
                    i++;
                    continue;
                }
                if (t.Kind == K.Var && t.Text.StartsWith("@@")) { o.AddRange(Global(t.Text.ToUpperInvariant())); continue; }
                if (t.IsAny("CURRENT_TIMESTAMP") && next?.Kind != K.Group) { o.AddRange(Sql("getdate()")); continue; }
                if (t.Kind == K.Word && next?.Kind == K.Group && !t.IsAny(Keywords) && !(prev != null && prev.IsAny(TableContext)))
                {
                    var f = Function(t.Text.ToUpperInvariant(), next.Kids);
                    if (f != null) { o.AddRange(f); i++; continue; }
                }
                o.Add(t);
            }
            if (limit != null) { o.Add(Tok.W("LIMIT")); o.Add(limit); }
            return o;
        }

        IEnumerable<Tok> Global(string name) => name switch
        {
            "@@IDENTITY" => Sql("scope_identity()"),
            "@@ROWCOUNT" => Sql("changes()"),
            "@@VERSION" => new[] { new Tok(K.Str, "Microsoft SQL Server 2008 R2 (SQL Server stand-in on SQLite) 10.50.1600") },
            "@@SERVERNAME" or "@@SERVICENAME" => new[] { new Tok(K.Str, "MSSQLSERVER") },
            "@@SPID" => Sql("51"),
            _ => Sql("0"),   // @@ERROR, @@TRANCOUNT and the rest
        };

        /// <summary>Parses SQLite text in which @0, @1, ... stand for the given argument token lists.</summary>
        static List<Tok> Sql(string sql, params List<Tok>[] args)
        {
            List<Tok> Fill(List<Tok> l) => l.Select(t =>
                t.Kind == K.Group ? Tok.G(Fill(t.Kids))
                : t.Kind == K.Var && int.TryParse(t.Text.Substring(1), out int n) ? Tok.G(args[n]) : t).ToList();
            return Fill(TSql.Parse(sql));
        }

        static readonly Dictionary<string, string> Renamed = new Dictionary<string, string>
        {
            ["SUBSTRING"] = "substr", ["ISNULL"] = "ifnull", ["COUNT_BIG"] = "count", ["CEILING"] = "ceil", ["POWER"] = "pow",
            ["LOG"] = "ln", ["ATN2"] = "atan2", ["SCOPE_IDENTITY"] = "scope_identity", ["GETDATE"] = "getdate",
            ["SYSDATETIME"] = "getdate", ["GETUTCDATE"] = "getutcdate", ["SYSUTCDATETIME"] = "getutcdate", ["NEWID"] = "newid",
        };

        List<Tok> Function(string name, List<Tok> argToks)
        {
            var raw = TSql.SplitCommas(argToks);
            var a = raw.Select(Transform).ToList();
            List<Tok> Call(string f) => new List<Tok> { Tok.W(f), Tok.G(Transform(argToks)) };
            if (Renamed.TryGetValue(name, out var renamed)) return Call(renamed);
            switch (name)
            {
                case "CONVERT": case "TRY_CONVERT":
                {
                    int i = 0;
                    // The style argument of CONVERT is ignored, so date and number formats chosen
                    // by style number do not apply.
                    return Cast(a[1], TSql.ReadType(raw[0], ref i));
                }
                case "CAST": case "TRY_CAST":
                {
                    int asAt = argToks.FindLastIndex(x => x.Is("AS"));
                    int i = asAt + 1;
                    return Cast(Transform(argToks.GetRange(0, asAt)), TSql.ReadType(argToks, ref i));
                }
                case "LEN": return Sql("length(rtrim(@0))", a[0]);
                // The length is that of the value's stored bytes, which are UTF-8 for text. So an
                // nvarchar value counts one byte per ASCII character instead of SQL Server's two.
                case "DATALENGTH": return Sql("length(CAST(@0 AS BLOB))", a[0]);
                case "CHARINDEX":
                    return a.Count == 2 ? Sql("instr(@1, @0)", a[0], a[1])
                        : Sql("CASE WHEN instr(substr(@1, @2), @0) = 0 THEN 0 ELSE instr(substr(@1, @2), @0) + @2 - 1 END", a[0], a[1], a[2]);
                case "LEFT": return Sql("substr(@0, 1, @1)", a[0], a[1]);
                case "RIGHT": return Sql("CASE WHEN @1 > 0 THEN substr(@0, -(@1)) ELSE '' END", a[0], a[1]);
                case "REPLICATE": return Sql("replace(hex(zeroblob(@1)), '00', @0)", a[0], a[1]);
                case "SPACE": return Sql("replace(hex(zeroblob(@0)), '00', ' ')", a[0]);
                case "SQUARE": return Sql("(@0) * (@0)", a[0]);
                case "RAND": return Sql("(abs(random()) / 9223372036854775807.0)");
                case "DB_NAME": return new List<Tok> { new Tok(K.Str, database) };
                case "OBJECT_ID":
                {
                    // Only a single string literal can name the object. A variable or expression
                    // gives an empty name and finds no object, and any object-type argument is
                    // ignored.
                    string obj = raw[0].Count == 1 && raw[0][0].Kind == K.Str ? raw[0][0].Text : "";
                    obj = obj.Split('.').Last().Trim('[', ']', '"');
                    return Sql("(SELECT object_id FROM sys_objects WHERE name = @0 COLLATE NOCASE)", new List<Tok> { new Tok(K.Str, obj) });
                }
                case "IDENT_CURRENT": return Sql("(SELECT seq FROM main.sqlite_sequence WHERE name = @0 COLLATE NOCASE)", a[0]);
                case "YEAR": return DatePart("year", a[0]);
                case "MONTH": return DatePart("month", a[0]);
                case "DAY": return DatePart("day", a[0]);
                case "DATEPART": return DatePart(Unit(raw[0]), a[1]);
                case "DATEADD": return DateAdd(Unit(raw[0]), a[1], a[2]);
                case "DATEDIFF": return DateDiff(Unit(raw[0]), a[1], a[2]);
                default: return null;
            }
        }

        static List<Tok> Cast(List<Tok> x, SqlType type)
        {
            switch (type.Name)
            {
                case "date": return Sql("strftime('%Y-%m-%d 00:00:00.000', @0)", x);   // dates are kept as datetime text
                case "time": return Sql("time(@0)", x);
                case "uniqueidentifier": return Sql("upper(@0)", x);
            }
            if (type.IsDate) return new List<Tok> { Tok.G(x) };
            string affinity = type.Affinity == "NUMERIC" ? "REAL" : type.Affinity;
            return Sql("CAST(@0 AS " + affinity + ")", x);
        }

        static string Unit(List<Tok> t)
        {
            string u = t.Count == 1 ? t[0].Text.ToLowerInvariant() : "";
            switch (u)
            {
                case "yy": case "yyyy": return "year";
                case "qq": case "q": return "quarter";
                case "mm": case "m": return "month";
                case "dy": case "y": return "dayofyear";
                case "dd": case "d": return "day";
                case "wk": case "ww": return "week";
                case "dw": case "w": return "weekday";
                case "hh": return "hour";
                case "mi": case "n": return "minute";
                case "ss": case "s": return "second";
                case "ms": return "millisecond";
                default: return u;
            }
        }

        const string Stamp = "'%Y-%m-%d %H:%M:%f'";

        static List<Tok> DateAdd(string unit, List<Tok> n, List<Tok> d)
        {
            string mod = unit switch
            {
                "year" => "(@0) || ' years', 'floor'",
                "quarter" => "((@0) * 3) || ' months', 'floor'",
                "month" => "(@0) || ' months', 'floor'",
                "day" or "dayofyear" or "weekday" => "(@0) || ' days'",
                "week" => "((@0) * 7) || ' days'",
                "hour" => "(@0) || ' hours'",
                "minute" => "(@0) || ' minutes'",
                "second" => "(@0) || ' seconds'",
                "millisecond" => "((@0) / 1000.0) || ' seconds'",
                _ => throw new SqlError(155, $"'{unit}' is not a recognized dateadd option."),
            };
            return Sql($"strftime({Stamp}, @1, {mod})", n, d);
        }

        /// <summary>
        /// week counts weeks beginning on Monday (%W), while SQL Server's default DATEFIRST starts
        /// them on Sunday, so a Sunday falls one week higher there. weekday follows the
        /// Sunday-first default.
        /// </summary>
        static List<Tok> DatePart(string unit, List<Tok> d) => unit switch
        {
            "year" => Sql("CAST(strftime('%Y', @0) AS INTEGER)", d),
            "quarter" => Sql("((CAST(strftime('%m', @0) AS INTEGER) + 2) / 3)", d),
            "month" => Sql("CAST(strftime('%m', @0) AS INTEGER)", d),
            "dayofyear" => Sql("CAST(strftime('%j', @0) AS INTEGER)", d),
            "day" => Sql("CAST(strftime('%d', @0) AS INTEGER)", d),
            "week" => Sql("(CAST(strftime('%W', @0) AS INTEGER) + 1)", d),
            "weekday" => Sql("(CAST(strftime('%w', @0) AS INTEGER) + 1)", d),
            "hour" => Sql("CAST(strftime('%H', @0) AS INTEGER)", d),
            "minute" => Sql("CAST(strftime('%M', @0) AS INTEGER)", d),
            "second" => Sql("CAST(strftime('%S', @0) AS INTEGER)", d),
            "millisecond" => Sql("CAST(substr(strftime('%f', @0), 4) AS INTEGER)", d),
            _ => throw new SqlError(155, $"'{unit}' is not a recognized datepart option."),
        };

        // DATEDIFF counts the unit boundaries crossed between the two dates, as SQL Server does.
        static List<Tok> DateDiff(string unit, List<Tok> a, List<Tok> b) => unit switch
        {
            "year" => Sql("(CAST(strftime('%Y', @1) AS INTEGER) - CAST(strftime('%Y', @0) AS INTEGER))", a, b),
            "month" => Sql("((CAST(strftime('%Y', @1) AS INTEGER) * 12 + CAST(strftime('%m', @1) AS INTEGER)) - (CAST(strftime('%Y', @0) AS INTEGER) * 12 + CAST(strftime('%m', @0) AS INTEGER)))", a, b),
            "day" or "dayofyear" => Sql("CAST(julianday(date(@1)) - julianday(date(@0)) AS INTEGER)", a, b),
            "week" => Sql("CAST((julianday(date(@1, '-' || strftime('%w', @1) || ' days')) - julianday(date(@0, '-' || strftime('%w', @0) || ' days'))) / 7 AS INTEGER)", a, b),
            "hour" => Sql("CAST(round((julianday(strftime('%Y-%m-%d %H:00:00', @1)) - julianday(strftime('%Y-%m-%d %H:00:00', @0))) * 24) AS INTEGER)", a, b),
            "minute" => Sql("CAST(round((julianday(strftime('%Y-%m-%d %H:%M:00', @1)) - julianday(strftime('%Y-%m-%d %H:%M:00', @0))) * 1440) AS INTEGER)", a, b),
            "second" => Sql("(CAST(strftime('%s', @1) AS INTEGER) - CAST(strftime('%s', @0) AS INTEGER))", a, b),
            "millisecond" => Sql("CAST(round((julianday(@1) - julianday(@0)) * 86400000) AS INTEGER)", a, b),
            _ => throw new SqlError(155, $"'{unit}' is not a recognized datediff option."),
        };
    }
}
