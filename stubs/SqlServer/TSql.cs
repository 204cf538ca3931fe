// Stand-in for SQL Server: reading T-SQL text. A tokenizer that nests parenthesised groups into a small
// tree, the splitting of a script into GO batches and of a batch into statements, and writing tokens back as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    enum K { Word, Ident, Str, Num, Bin, Var, Op, Group, Comma, Dot, Semi }

    /// <summary>A token; a Group holds the tokens between a pair of parentheses.</summary>
    sealed class Tok
    {
        public K Kind;
        public string Text;          // Ident: the name without brackets; Str: the value without quotes; Bin: hex digits
        public List<Tok> Kids;       // Group only

        public Tok(K kind, string text, List<Tok> kids = null) { Kind = kind; Text = text; Kids = kids; }
        public static Tok W(string word) => new Tok(K.Word, word);
        public static Tok G(List<Tok> kids) => new Tok(K.Group, "()", kids);

        public bool Is(string word) => Kind == K.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsAny(params string[] words) => Kind == K.Word && words.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));
        public bool IsName => Kind == K.Word || Kind == K.Ident;
        public bool IsOp(string op) => Kind == K.Op && Text == op;
        public override string ToString() => TSql.Emit(new[] { this });
    }

    static class TSql
    {
        public static List<Tok> Parse(string sql)
        {
            var stack = new Stack<List<Tok>>();
            var cur = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int depth = 0;
                    do
                    {
                        if (i + 1 < n && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (i + 1 < n && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (depth > 0 && i < n);
                    continue;
                }
                if (c == '(') { stack.Push(cur); cur = new List<Tok>(); i++; continue; }
                if (c == ')')
                {
                    if (stack.Count == 0) throw new SqlError(102, "Incorrect syntax near ')'.");
                    var g = Tok.G(cur); cur = stack.Pop(); cur.Add(g); i++; continue;
                }
                // N'...' becomes the same Str token as '...', so whether a literal was Unicode is
                // lost; in SQL Server N'' is nvarchar and '' is varchar.
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    int j = i + 1;
                    for (; ; j++)
                    {
                        if (j >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
                        if (sql[j] == close) { if (j + 1 < n && sql[j + 1] == close) { sb.Append(close); j++; } else break; }
                        else sb.Append(sql[j]);
                    }
                    cur.Add(new Tok(c == '\'' ? K.Str : K.Ident, sb.ToString()));
                    i = j + 1;
                    continue;
                }
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    int j = i + 2;
                    while (j < n && Uri.IsHexDigit(sql[j])) j++;
                    cur.Add(new Tok(K.Bin, sql.Substring(i + 2, j - i - 2))); i = j; continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(sql[i + 1])))
                {
                    int j = i;
                    while (j < n && (char.IsDigit(sql[j]) || sql[j] == '.')) j++;
                    if (j < n && (sql[j] == 'e' || sql[j] == 'E') && j + 1 < n && (char.IsDigit(sql[j + 1]) || sql[j + 1] == '-' || sql[j + 1] == '+'))
                    { j += 2; while (j < n && char.IsDigit(sql[j])) j++; }
                    cur.Add(new Tok(K.Num, sql.Substring(i, j - i))); i = j; continue;
                }
                if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    int j = i + 1;
                    while (j < n && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '@' || sql[j] == '#' || sql[j] == '$')) j++;
                    cur.Add(new Tok(c == '@' ? K.Var : K.Word, sql.Substring(i, j - i))); i = j; continue;
                }
                if (c == ',') { cur.Add(new Tok(K.Comma, ",")); i++; continue; }
                if (c == '.') { cur.Add(new Tok(K.Dot, ".")); i++; continue; }
                if (c == ';') { cur.Add(new Tok(K.Semi, ";")); i++; continue; }
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                if (two is "<>" or "!=" or ">=" or "<=" or "!<" or "!>" or "||") { cur.Add(new Tok(K.Op, two)); i += 2; continue; }
                if ("+-*/%=<>&|^~".IndexOf(c) >= 0) { cur.Add(new Tok(K.Op, c.ToString())); i++; continue; }
                throw new SqlError(102, $"Incorrect syntax near '{c}'.");
            }
            if (stack.Count > 0) throw new SqlError(102, "Incorrect syntax near '('.");
            return cur;
        }

        /// <summary>Splits a script into batches at lines holding only GO.</summary>
        public static List<string> SplitBatches(string script)
        {
            var batches = new List<string>();
            var sb = new StringBuilder();
            foreach (var line in script.Replace("\r\n", "\n").Split('\n'))
            {
                // Only a bare GO, with an optional -- comment after it, splits the script; sqlcmd
                // and SSMS also take GO followed by a count, which here stays as text inside the
                // batch.
                if (Regex.IsMatch(line, @"^\s*GO\s*(--.*)?$", RegexOptions.IgnoreCase))
                {
                    if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
                    sb.Clear();
                }
                else sb.Append(line).Append('\n');
            }
            if (sb.ToString().Trim().Length > 0) batches.Add(sb.ToString());
            return batches;
        }

        static readonly string[] Starters =
        {
            "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "ALTER", "DROP", "USE", "TRUNCATE", "DECLARE", "PRINT",
            "EXEC", "EXECUTE", "COMMIT", "ROLLBACK", "SET", "IF", "ELSE", "BEGIN", "END", "RETURN", "GRANT", "DENY", "REVOKE", "MERGE",
        };

        /// <summary>
        /// Splits a batch into statements: at ';' and before a keyword that starts a statement (T-SQL needs no separator,
        /// e.g. "DELETE ... INSERT ...", or LINQ's "INSERT ... VALUES (...)  SELECT ..."). IF conditions, ELSE, and the
        /// BEGIN and END of blocks come out as statements of their own. CREATE VIEW/PROCEDURE/FUNCTION/TRIGGER takes the rest.
        /// </summary>
        public static List<List<Tok>> SplitStatements(List<Tok> toks)
        {
            var list = new List<List<Tok>>();
            var cur = new List<Tok>();
            void Flush() { if (cur.Count > 0) list.Add(cur); cur = new List<Tok>(); }
            for (int i = 0; i < toks.Count; i++)
            {
                var t = toks[i];
                if (t.Kind == K.Semi) { Flush(); continue; }
                // Statement ends not made at ';' are guessed from the Starters list and the rules
                // in Starts, not from a full T-SQL grammar as SQL Server parses it.
                if (cur.Count > 0 && t.Kind == K.Word && Starters.Contains(t.Text.ToUpperInvariant()) && Starts(cur, toks, i)) Flush();
                cur.Add(t);
                // "BEGIN" of a block, "ELSE" and "END" stand alone
                if (cur.Count == 1 && (t.IsAny("ELSE", "END") || (t.Is("BEGIN") && !(i + 1 < toks.Count && toks[i + 1].IsAny("TRAN", "TRANSACTION", "DISTRIBUTED", "TRY", "CATCH")))))
                    Flush();
            }
            Flush();
            return list;
        }

        static bool Starts(List<Tok> cur, List<Tok> toks, int i)
        {
            var t = toks[i];
            var first = cur[0];
            var prev = cur[cur.Count - 1];
            var next = i + 1 < toks.Count ? toks[i + 1] : null;
            if (first.IsAny("CREATE", "ALTER") && cur.Count > 1 && cur[1].IsAny("VIEW", "PROC", "PROCEDURE", "FUNCTION", "TRIGGER")) return false;
            int cases = cur.Count(x => x.Is("CASE")), ends = cur.Count(x => x.Is("END"));
            if (cases > ends) return false;                                   // CASE ... ELSE ... END
            if (first.IsAny("GRANT", "DENY", "REVOKE") && !t.IsAny("GRANT", "DENY", "REVOKE")) return false;
            switch (t.Text.ToUpperInvariant())
            {
                case "SELECT":
                    if (prev.IsAny("UNION", "ALL", "EXCEPT", "INTERSECT")) return false;
                    return !(first.IsAny("INSERT", "WITH") && !cur.Any(x => x.IsAny("VALUES", "SELECT")));
                case "DELETE": case "UPDATE": case "INSERT":
                    return !prev.Is("ON") && !(first.Is("WITH") && !cur.Any(x => x.IsAny("SELECT", "INSERT", "UPDATE", "DELETE")));
                case "SET":
                    if (prev.IsAny("DELETE", "UPDATE")) return false;                 // ON DELETE SET NULL
                    if (first.Is("UPDATE") && !cur.Skip(1).Any(x => x.Is("SET"))) return false;
                    if (first.Is("ALTER") && cur.Count > 1 && cur[1].Is("DATABASE")) return false;
                    return true;
                case "ALTER": return !(next != null && next.Is("COLUMN"));
                case "DROP": return !first.Is("ALTER");
                default: return true;
            }
        }

        public static string Emit(IEnumerable<Tok> toks)
        {
            var sb = new StringBuilder();
            Tok prev = null;
            foreach (var t in toks)
            {
                bool tight = prev == null || prev.Kind == K.Dot || t.Kind is K.Dot or K.Comma or K.Semi
                             || (t.Kind == K.Group && prev.Kind is K.Word or K.Ident);
                if (!tight) sb.Append(' ');
                switch (t.Kind)
                {
                    case K.Ident: sb.Append(t.Text.Contains(']') ? "\"" + t.Text.Replace("\"", "\"\"") + "\"" : "[" + t.Text + "]"); break;
                    case K.Str: sb.Append('\'').Append(t.Text.Replace("'", "''")).Append('\''); break;
                    // Binary constants are written as X'..' with an even count of hex digits
                    // (0xABC gives X'0ABC'), not in T-SQL's own 0x form.
                    case K.Bin: sb.Append("X'").Append(t.Text.Length % 2 == 1 ? "0" + t.Text : t.Text).Append('\''); break;
                    case K.Group: sb.Append('(').Append(Emit(t.Kids)).Append(')'); break;
                    default: sb.Append(t.Text); break;
                }
                prev = t;
            }
            return sb.ToString();
        }

        /// <summary>Splits tokens at top-level commas.</summary>
        public static List<List<Tok>> SplitCommas(List<Tok> toks)
        {
            var parts = new List<List<Tok>> { new List<Tok>() };
            foreach (var t in toks)
                if (t.Kind == K.Comma) parts.Add(new List<Tok>());
                else parts[parts.Count - 1].Add(t);
            if (parts.Count == 1 && parts[0].Count == 0) parts.Clear();
            return parts;
        }

        /// <summary>Reads a dotted name at toks[i] ("[dbo].[Point]", "t0.Id") and returns its parts; i moves past it.</summary>
        public static List<string> ReadName(List<Tok> toks, ref int i)
        {
            var parts = new List<string>();
            while (i < toks.Count && toks[i].IsName)
            {
                parts.Add(toks[i].Text);
                i++;
                if (i + 1 < toks.Count && toks[i].Kind == K.Dot && toks[i + 1].IsName) i++;
                else break;
            }
            return parts;
        }

        /// <summary>The object name of a possibly qualified name: "[db].[dbo].[X]" gives "X".</summary>
        public static string ObjectName(List<Tok> toks, ref int i)
        {
            var parts = ReadName(toks, ref i);
            if (parts.Count == 0) throw new SqlError(102, "Incorrect syntax near '" + (i < toks.Count ? toks[i].ToString() : "end of statement") + "'.");
            return parts[parts.Count - 1];
        }

        /// <summary>A T-SQL type written at toks[i] ("NVarChar(50)", "[decimal](18, 2)"); i moves past it.</summary>
        public static SqlType ReadType(List<Tok> toks, ref int i)
        {
            string name = toks[i++].Text;
            if (i < toks.Count && name.Equals("double", StringComparison.OrdinalIgnoreCase) && toks[i].Is("precision")) i++;
            if (i < toks.Count && toks[i].IsAny("varying")) { name = name.ToLowerInvariant() == "char" ? "varchar" : "nvarchar"; i++; }
            List<string> args = null;
            if (i < toks.Count && toks[i].Kind == K.Group)
                args = SplitCommas(toks[i++].Kids).Select(p => string.Concat(p.Select(x => x.Text))).ToList();
            return SqlType.Parse(name, args);
        }
    }
}
