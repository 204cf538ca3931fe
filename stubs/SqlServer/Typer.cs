// Stand-in for SQL Server: working out the SQL Server type of an expression from the T-SQL text, so
// that every result column carries the type SqlDataReader's typed getters (and LINQ to SQL) expect.
// Column references are resolved through table, view and derived-table aliases to the catalog;
// parameters take the types declared in sp_executesql's second argument.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>One SELECT (or UPDATE/DELETE/INSERT) level: its FROM sources and, for a SELECT, its select list.</summary>
    sealed class Scope
    {
        public Scope Outer;
        public List<Source> Sources = new List<Source>();
        public List<Item> Items;                      // null unless a SELECT
        public bool HasStar => Items != null && Items.Any(i => i.Star);
    }

    sealed class Source { public string Alias; public TableDef Table; public Scope Derived; }

    sealed class Item
    {
        public List<Tok> Expr;
        public string Alias;
        public bool Star;
        /// <summary>The column name SQL Server gives the item: its alias, the column it names, or "".</summary>
        public string Name => Alias ?? (Expr.Count > 0 && Expr[Expr.Count - 1].IsName && Expr.All(t => t.IsName || t.Kind == K.Dot) ? Expr[Expr.Count - 1].Text : "");
    }

    sealed class Typer
    {
        readonly Catalog catalog;
        readonly IDictionary<string, SqlType> parameters;

        public Typer(Catalog catalog, IDictionary<string, SqlType> parameters)
        {
            this.catalog = catalog;
            this.parameters = parameters ?? new Dictionary<string, SqlType>();
        }

        static readonly string[] Heads = { "SELECT", "UPDATE", "DELETE", "INSERT" };
        static readonly string[] ClauseEnds = { "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "OPTION", "FOR" };
        static readonly string[] JoinWords = { "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "JOIN", "APPLY", "NATURAL" };
        static readonly string[] NotAliases = ClauseEnds.Concat(JoinWords).Concat(new[] { "ON", "WITH", "SET", "USING", "VALUES", "SELECT", "OUTPUT", "INTO", "AS", "END", "NULL" }).ToArray();

        /// <summary>The parts of a token list that belong to one scope each: a list may hold "INSERT ... SELECT ..." or a UNION.</summary>
        public List<(int Start, int End, Scope Scope)> Segments(List<Tok> list, Scope outer)
        {
            var heads = new List<int>();
            for (int i = 0; i < list.Count; i++)
                if (list[i].Kind == K.Word && Heads.Contains(list[i].Text.ToUpperInvariant()) && !(i > 0 && list[i - 1].Is("ON"))) heads.Add(i);
            var segs = new List<(int, int, Scope)>();
            if (heads.Count == 0 || heads[0] > 0) segs.Add((0, heads.Count == 0 ? list.Count : heads[0], outer));
            for (int h = 0; h < heads.Count; h++)
            {
                int end = h + 1 < heads.Count ? heads[h + 1] : list.Count;
                segs.Add((heads[h], end, BuildScope(list, heads[h], end, outer)));
            }
            return segs;
        }

        /// <summary>The scope of the statement or subquery starting with the keyword at list[start].</summary>
        public Scope BuildScope(List<Tok> list, int start, int end, Scope outer)
        {
            var sc = new Scope { Outer = outer };
            var head = list[start];
            int i = start + 1;
            if (head.Is("SELECT"))
            {
                while (i < end && list[i].IsAny("ALL", "DISTINCT")) i++;
                if (i < end && list[i].Is("TOP")) { i += 2; while (i < end && list[i].IsAny("PERCENT", "WITH", "TIES")) i++; }
                int stop = i;
                while (stop < end && !list[stop].IsAny("FROM", "INTO") && !list[stop].IsAny(ClauseEnds)) stop++;
                sc.Items = TSql.SplitCommas(list.GetRange(i, stop - i)).Select(MakeItem).ToList();
                int from = list.FindIndex(i, end - i, t => t.Is("FROM"));
                if (from >= 0) ParseSources(list, from + 1, end, sc);
            }
            else if (head.IsAny("UPDATE", "DELETE", "INSERT"))
            {
                if (i < end && list[i].Is("TOP")) i += 2;
                if (i < end && list[i].IsAny("FROM", "INTO")) i++;
                if (i < end && list[i].IsName)
                {
                    string name = TSql.ObjectName(list, ref i);
                    sc.Sources.Add(new Source { Alias = name, Table = catalog.Find(name) });
                }
                int from = head.Is("INSERT") ? -1 : list.FindIndex(i, end - i, t => t.Is("FROM"));
                if (from >= 0) ParseSources(list, from + 1, end, sc);
            }
            return sc;
        }

        static Item MakeItem(List<Tok> toks)
        {
            var item = new Item { Expr = toks };
            int n = toks.Count;
            if (n > 0 && toks[n - 1].IsOp("*")) item.Star = true;
            else if (n >= 3 && toks[n - 2].Is("AS") && (toks[n - 1].IsName || toks[n - 1].Kind == K.Str))
            { item.Alias = toks[n - 1].Text; item.Expr = toks.GetRange(0, n - 2); }
            else if (n >= 3 && toks[0].IsName && toks[1].IsOp("="))
            { item.Alias = toks[0].Text; item.Expr = toks.GetRange(2, n - 2); }
            else if (n >= 2 && toks[n - 1].IsName && !toks[n - 1].IsAny(NotAliases) && toks[n - 2].Kind != K.Dot && toks[n - 2].Kind != K.Op)
            { item.Alias = toks[n - 1].Text; item.Expr = toks.GetRange(0, n - 1); }
            return item;
        }

        void ParseSources(List<Tok> list, int i, int end, Scope sc)
        {
            while (i < end)
            {
                var t = list[i];
                if (t.IsAny(ClauseEnds)) return;
                if (t.Kind == K.Comma || t.IsAny(JoinWords)) { i++; continue; }
                if (t.Is("ON"))
                {
                    i++;
                    while (i < end && !list[i].IsAny(JoinWords) && !list[i].IsAny(ClauseEnds) && list[i].Kind != K.Comma) i++;
                    continue;
                }
                var src = new Source();
                if (t.Kind == K.Group)
                {
                    var kids = t.Kids;
                    if (kids.Count > 0 && kids[0].Is("SELECT")) src.Derived = BuildScope(kids, 0, kids.Count, sc);
                    i++;
                }
                else if (t.IsName)
                {
                    src.Alias = TSql.ObjectName(list, ref i);
                    src.Table = catalog.Find(src.Alias);
                    if (i < end && list[i].Kind == K.Group) i++;               // a table-valued function's arguments
                }
                else { i++; continue; }
                if (i < end && list[i].Is("AS")) i++;
                if (i < end && list[i].IsName && !list[i].IsAny(NotAliases)) src.Alias = list[i++].Text;
                if (i + 1 < end && list[i].Is("WITH") && list[i + 1].Kind == K.Group) i += 2;   // table hints
                sc.Sources.Add(src);
            }
        }

        /// <summary>The types and names of the columns a statement returns, or null when it can't tell (e.g. SELECT *).</summary>
        public List<Item> ResultItems(List<Tok> stmt, out Scope scope)
        {
            scope = null;
            int s = stmt.FindIndex(t => t.Is("SELECT"));
            if (s < 0 || !(s == 0 || stmt[0].Is("WITH"))) return null;
            int end = s + 1;
            while (end < stmt.Count && !stmt[end].IsAny("UNION", "EXCEPT", "INTERSECT")) end++;
            scope = BuildScope(stmt, s, end, null);
            return Expand(scope);
        }

        /// <summary>The select list with "*" and "t.*" replaced by the columns they stand for (null if a source is unknown).</summary>
        static List<Item> Expand(Scope scope)
        {
            if (scope.Items == null) return null;
            var items = new List<Item>();
            foreach (var item in scope.Items)
            {
                if (!item.Star) { items.Add(item); continue; }
                string qualifier = item.Expr.Count >= 3 ? item.Expr[item.Expr.Count - 3].Text : null;
                foreach (var src in scope.Sources.Where(x => qualifier == null || string.Equals(x.Alias, qualifier, StringComparison.OrdinalIgnoreCase)))
                {
                    var names = src.Table?.Columns.Select(c => c.Name) ?? (src.Derived == null ? null : Expand(src.Derived)?.Select(i => i.Name));
                    if (names == null) return null;
                    items.AddRange(names.Select(n => new Item { Expr = new List<Tok> { new Tok(K.Ident, src.Alias), new Tok(K.Dot, "."), new Tok(K.Ident, n) } }));
                }
            }
            return items;
        }

        public SqlType TypeOf(List<Tok> toks, Scope scope) => TypeOf(toks, 0, toks.Count, scope);

        static readonly string[] Arith = { "+", "-", "*", "/", "%", "||", "&", "|", "^" };

        public SqlType TypeOf(List<Tok> l, int s, int e, Scope scope)
        {
            var operands = new List<(int, int)>();
            var ops = new List<string>();
            int j = s;
            for (int k = s; k < e; k++)
            {
                var t = l[k];
                if (t.Is("CASE")) { k = MatchingEnd(l, k, e); continue; }
                if (t.Kind == K.Op && Arith.Contains(t.Text) && k > j) { operands.Add((j, k)); ops.Add(t.Text); j = k + 1; }
                else if (t.Kind == K.Op && t.Text != "~" && t.Text != "-" && t.Text != "+") return SqlType.Int;   // a comparison
                else if (t.IsAny("AND", "OR", "LIKE", "BETWEEN", "IS", "IN")) return SqlType.Int;
            }
            if (operands.Count == 0) return Primary(l, s, e, scope);
            operands.Add((j, e));
            var types = operands.Select(o => Primary(l, o.Item1, o.Item2, scope)).ToList();
            if (ops.Contains("||") || (ops.Contains("+") && types.Any(t => t != null && t.IsString)))
                return types.Any(t => t != null && t.IsString && t.Length == -1) ? SqlType.NVarCharMax : SqlType.NVarChar4000;
            return types.Aggregate((SqlType)null, SqlType.Higher);
        }

        public static int MatchingEnd(List<Tok> l, int k, int e)
        {
            int depth = 0;
            for (; k < e; k++)
            {
                if (l[k].Is("CASE")) depth++;
                else if (l[k].Is("END") && --depth == 0) return k;
            }
            return e - 1;
        }

        SqlType Primary(List<Tok> l, int s, int e, Scope scope)
        {
            while (s < e && l[s].Kind == K.Op) s++;
            if (e - s >= 3 && l[e - 2].Is("COLLATE")) e -= 2;
            if (s >= e) return null;
            var t = l[s];
            if (t.Is("CASE")) return CaseType(l, s, e, scope);
            if (t.Is("NULL")) return null;
            if (t.IsAny("EXISTS", "NOT")) return SqlType.Int;
            switch (t.Kind)
            {
                case K.Group when e == s + 1:
                    var kids = t.Kids;
                    if (kids.Count > 0 && kids[0].Is("SELECT"))
                    {
                        var sub = BuildScope(kids, 0, kids.Count, scope);
                        return sub.Items.Count > 0 && !sub.Items[0].Star ? TypeOf(sub.Items[0].Expr, sub) : null;
                    }
                    return TypeOf(kids, scope);
                case K.Num:
                    if (t.Text.IndexOfAny(new[] { 'e', 'E' }) >= 0) return SqlType.Float;
                    int dot = t.Text.IndexOf('.');
                    if (dot >= 0) return new SqlType("decimal", 0, (byte)Math.Max(1, t.Text.Length - 1), (byte)(t.Text.Length - dot - 1));
                    // A whole-number literal above int's range, such as 3000000000, is typed
                    // bigint here, while SQL Server types such a constant as numeric.
                    return long.TryParse(t.Text, out long v) && v <= int.MaxValue ? SqlType.Int : SqlType.BigInt;
                // Every string literal is typed nvarchar here, while SQL Server types a literal
                // without the N prefix as varchar.
                case K.Str: return new SqlType("nvarchar", Math.Max(1, t.Text.Length));
                case K.Bin: return SqlType.VarBinaryMax;
                case K.Var:
                    var name = t.Text.ToUpperInvariant();
                    if (name == "@@IDENTITY") return new SqlType("decimal", 0, 38, 0);
                    if (name is "@@VERSION" or "@@SERVERNAME" or "@@SERVICENAME" or "@@LANGUAGE") return SqlType.NVarChar4000;
                    // @@SPID and @@LANGID are smallint in SQL Server, and @@DBTS is varbinary;
                    // here every @@ variable not named above is typed int.
                    if (name.StartsWith("@@")) return SqlType.Int;
                    return parameters.TryGetValue(t.Text, out var pt) ? pt : null;
            }
            if (t.IsName && s + 1 < e && l[s + 1].Kind == K.Group && (e == s + 2 || (e == s + 4 && l[s + 2].Is("OVER"))))
                return FunctionType(t.Text.ToUpperInvariant(), l[s + 1].Kids, scope);
            if (t.IsAny("CURRENT_TIMESTAMP")) return SqlType.DateTime;
            if (t.IsName)
            {
                int i = s;
                var parts = TSql.ReadName(l, ref i);
                if (i == e) return ColumnType(parts, scope);
            }
            return null;
        }

        SqlType CaseType(List<Tok> l, int s, int e, Scope scope)
        {
            int end = MatchingEnd(l, s, e);
            SqlType result = null;
            for (int k = s + 1; k < end; k++)
            {
                if (l[k].Is("CASE")) { k = MatchingEnd(l, k, end); continue; }
                if (!l[k].IsAny("THEN", "ELSE")) continue;
                int stop = k + 1;
                while (stop < end && !l[stop].IsAny("WHEN", "ELSE")) stop = l[stop].Is("CASE") ? MatchingEnd(l, stop, end) + 1 : stop + 1;
                result = SqlType.Higher(result, TypeOf(l, k + 1, stop, scope));
                k = stop - 1;
            }
            return result;
        }

        SqlType FunctionType(string name, List<Tok> argToks, Scope scope)
        {
            var args = TSql.SplitCommas(argToks);
            SqlType Arg(int i)
            {
                if (args.Count <= i) return null;
                var a = args[i];
                int st = a.Count > 0 && a[0].IsAny("DISTINCT", "ALL") ? 1 : 0;
                return TypeOf(a, st, a.Count, scope);
            }
            switch (name)
            {
                // LEN, DATALENGTH, CHARINDEX and PATINDEX return bigint in SQL Server when their
                // argument is a varchar(max), nvarchar(max) or varbinary(max) value; here this
                // group always gives int.
                case "COUNT": case "LEN": case "DATALENGTH": case "CHARINDEX": case "PATINDEX": case "DATEPART": case "DATEDIFF":
                case "YEAR": case "MONTH": case "DAY": case "ASCII": case "UNICODE": case "OBJECT_ID": case "DB_ID": case "COL_LENGTH":
                    return SqlType.Int;
                case "COUNT_BIG": case "ROW_NUMBER": case "RANK": case "DENSE_RANK": case "NTILE": case "DATEDIFF_BIG":
                    return SqlType.BigInt;
                case "SUM": case "AVG":
                {
                    var t = Arg(0);
                    if (t == null) return null;
                    if (t.Name is "tinyint" or "smallint" or "int" or "bit") return SqlType.Int;
                    // The scale is kept for AVG as for SUM, but SQL Server gives AVG over
                    // decimal(p, s) the scale max(s, 6). So AVG over decimal(10,2) is
                    // decimal(38,6) there and decimal(38,2) here.
                    if (t.Name is "decimal" or "numeric") return new SqlType("decimal", 0, 38, t.Scale);
                    if (t.Name == "real") return SqlType.Float;
                    return t;
                }
                case "MAX": case "MIN": case "ABS": case "ROUND": case "FLOOR": case "CEILING": case "POWER": case "SIGN":
                    return Arg(0);
                case "CONVERT": case "TRY_CONVERT":
                {
                    if (args.Count == 0 || args[0].Count == 0) return null;
                    int i = 0;
                    return TSql.ReadType(args[0], ref i);
                }
                case "CAST": case "TRY_CAST":
                {
                    int i = argToks.FindIndex(x => x.Is("AS")) + 1;
                    return i > 0 && i < argToks.Count ? TSql.ReadType(argToks, ref i) : null;
                }
                // A string literal as the date argument gives its nvarchar type here, so the
                // datetime fallback is reached only when the argument's type is unknown. SQL
                // Server types DATEADD on a string literal as datetime.
                case "DATEADD": return Arg(2) ?? SqlType.DateTime;
                case "GETDATE": case "GETUTCDATE": return SqlType.DateTime;
                case "SYSDATETIME": case "SYSUTCDATETIME": return new SqlType("datetime2", 0, 0, 7);
                case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "TRIM": case "SUBSTRING": case "LEFT": case "RIGHT":
                case "REPLACE": case "REVERSE": case "STUFF":
                    return Arg(0) is SqlType s && s.IsString ? s : SqlType.NVarChar4000;
                case "REPLICATE": case "SPACE": case "CONCAT": case "CHAR": case "NCHAR":
                case "DB_NAME": case "OBJECT_NAME": case "STR": case "FORMAT": case "QUOTENAME":
                    // SQL Server types CHAR as char(1) and NCHAR as nchar(1); here every function
                    // in this group gives nvarchar(4000).
                    return SqlType.NVarChar4000;
                case "ISNULL": return Arg(0) ?? Arg(1);
                // SQL Server gives NULLIF the type of its first argument; here NULLIF is typed
                // like COALESCE, from all of its arguments.
                case "COALESCE": case "NULLIF": return Enumerable.Range(0, args.Count).Select(Arg).Aggregate((SqlType)null, SqlType.Higher);
                case "IIF": return SqlType.Higher(Arg(1), Arg(2));
                case "SQRT": case "EXP": case "LOG": case "LOG10": case "PI": case "RAND": case "SQUARE":
                case "SIN": case "COS": case "TAN": case "ASIN": case "ACOS": case "ATAN": case "ATN2": case "DEGREES": case "RADIANS":
                    return SqlType.Float;
                case "NEWID": return SqlType.Guid;
                case "SCOPE_IDENTITY": case "IDENT_CURRENT": return new SqlType("decimal", 0, 38, 0);
                default: return null;
            }
        }

        /// <summary>The type of a (possibly qualified) column, looked up through the scopes from the inside out.</summary>
        public SqlType ColumnType(List<string> parts, Scope scope)
        {
            string col = parts[parts.Count - 1];
            string qualifier = parts.Count > 1 ? parts[parts.Count - 2] : null;
            for (var sc = scope; sc != null; sc = sc.Outer)
                foreach (var src in sc.Sources)
                {
                    if (qualifier != null && !string.Equals(src.Alias, qualifier, StringComparison.OrdinalIgnoreCase)
                                          && !string.Equals(src.Table?.Name, qualifier, StringComparison.OrdinalIgnoreCase)) continue;
                    var t = SourceColumn(src, col);
                    if (t != null || qualifier != null) return t;
                }
            return null;
        }

        SqlType SourceColumn(Source src, string col)
        {
            if (src.Table != null) return src.Table.Column(col)?.Type;
            if (src.Derived?.Items == null) return null;
            var item = src.Derived.Items.FirstOrDefault(i => !i.Star && string.Equals(i.Name, col, StringComparison.OrdinalIgnoreCase));
            if (item != null) return TypeOf(item.Expr, src.Derived);
            return src.Derived.HasStar ? src.Derived.Sources.Select(s => SourceColumn(s, col)).FirstOrDefault(t => t != null) : null;
        }
    }
}
