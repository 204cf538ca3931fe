// Stand-in for SQL Server: DDL. CREATE TABLE and CREATE VIEW in T-SQL (as SSMS scripts
// write them) become SQLite DDL, and the SQL Server definitions go into the catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using SQLitePCL;

namespace SqlServerStandIn
{
    sealed partial class Engine
    {
        void Ddl(List<Tok> st)
        {
            // DDL runs under a savepoint, so a failure leaves neither half a table nor a stale catalog behind
            Lite.Exec(db, "SAVEPOINT __ddl");
            try
            {
                DdlStatement(st);
                Lite.Exec(db, "RELEASE __ddl");
                if (tranCount > 0) ddlInTransaction = true;
            }
            catch
            {
                Lite.Exec(db, "ROLLBACK TO __ddl");
                Lite.Exec(db, "RELEASE __ddl");
                catalog.Load(db);
                throw;
            }
        }

        void DdlStatement(List<Tok> st)
        {
            int i = 1;
            string kind = st[i++].Text.ToUpperInvariant();
            switch (st[0].Text.ToUpperInvariant() + " " + kind)
            {
                case "CREATE TABLE": CreateTable(st, i); break;
                case "CREATE VIEW": CreateView(st, i); break;
                // Only CREATE TABLE and CREATE VIEW are handled here. Any other statement that
                // reaches this switch is refused as unsupported, whereas SQL Server would run it.
                default: throw Unsupported(st[0].Text.ToUpperInvariant() + " " + kind);
            }
        }

        // ---- CREATE TABLE
        void CreateTable(List<Tok> st, int i)
        {
            var def = new TableDef { Name = TSql.ObjectName(st, ref i) };
            if (catalog.Find(def.Name) != null) throw new SqlError(2714, $"There is already an object named '{def.Name}' in the database.");
            if (i >= st.Count || st[i].Kind != K.Group) throw new SqlError(102, $"Incorrect syntax near '{def.Name}'.");
            var indexes = new List<string>();
            foreach (var part in TSql.SplitCommas(st[i].Kids))
            {
                if (part[0].IsAny("CONSTRAINT", "PRIMARY", "UNIQUE", "FOREIGN", "CHECK", "INDEX")) TableConstraint(def, part, 0, indexes);
                else def.Columns.Add(ColumnDefinition(def, part));
            }
            var identity = def.Columns.FirstOrDefault(c => c.IdentitySeed != null);
            def.RowidKey = identity != null && identity.Type.IsInteger && def.PrimaryKey.Count == 1 &&
                           def.PrimaryKey[0].Equals(identity.Name, StringComparison.OrdinalIgnoreCase);
            Lite.Exec(db, def.SqliteDdl());
            Triggers(def);
            if (def.RowidKey && identity.IdentitySeed != 1)
                Lite.Exec(db, "INSERT INTO sqlite_sequence (name, seq) VALUES (?1, ?2)", def.Name, identity.IdentitySeed - 1);
            foreach (var index in indexes) Lite.Exec(db, index);
            catalog.Save(db, def);
        }

        ColumnDef ColumnDefinition(TableDef def, List<Tok> p)
        {
            int i = 0;
            var c = new ColumnDef { Name = p[i++].Text };
            // A computed column (name AS expression) is refused here, while SQL Server accepts it.
            if (i < p.Count && p[i].Is("AS")) throw Unsupported("The computed column " + c.Name);
            c.Type = TSql.ReadType(p, ref i);
            string constraintName = null;
            while (i < p.Count)
            {
                // A COLLATE clause on a column is skipped. String columns get SQLite's NOCASE
                // whatever collation is named, unlike SQL Server, which keeps the named collation.
                var t = p[i++];
                if (t.Is("IDENTITY"))
                {
                    c.IdentitySeed = 1;
                    // Only the first token inside IDENTITY(seed, increment) is read, so the
                    // increment is ignored and new values step by one. SQL Server steps by the
                    // given increment.
                    if (i < p.Count && p[i].Kind == K.Group) c.IdentitySeed = long.Parse(p[i++].Kids[0].Text);
                }
                else if (t.Is("NOT") && i < p.Count && p[i].Is("NULL")) { c.NotNull = true; i++; }
                else if (t.Is("NOT") && i < p.Count && p[i].Is("FOR")) i += 2;          // NOT FOR REPLICATION
                else if (t.Is("CONSTRAINT")) constraintName = p[i++].Text;
                else if (t.Is("DEFAULT")) { c.DefaultSql = DefaultExpression(p, ref i); constraintName = null; }
                else if (t.Is("COLLATE")) i++;
                else if (t.IsAny("PRIMARY", "UNIQUE", "REFERENCES", "CHECK", "FOREIGN"))
                {
                    var rest = new List<Tok> { t };
                    while (i < p.Count && !p[i].IsAny("CONSTRAINT", "DEFAULT", "NOT", "NULL", "IDENTITY", "PRIMARY", "UNIQUE", "REFERENCES", "CHECK", "COLLATE")) rest.Add(p[i++]);
                    // a column constraint names no columns: it is about this one
                    var self = Tok.G(new List<Tok> { new Tok(K.Ident, c.Name) });
                    if (t.IsAny("PRIMARY", "FOREIGN")) rest.Insert(Math.Min(2, rest.Count), self);
                    else if (t.Is("UNIQUE")) rest.Insert(1, self);
                    else if (t.Is("REFERENCES")) rest.InsertRange(0, new[] { Tok.W("FOREIGN"), Tok.W("KEY"), self });
                    if (constraintName != null) rest.InsertRange(0, new[] { Tok.W("CONSTRAINT"), new Tok(K.Ident, constraintName) });
                    TableConstraint(def, rest, 0, null);
                    constraintName = null;
                }
                // NULL, ROWGUIDCOL, SPARSE, FILESTREAM: nothing to keep
            }
            return c;
        }

        string DefaultExpression(List<Tok> p, ref int i)
        {
            int start = i;
            if (i < p.Count && p[i].Kind == K.Op) i++;                                 // DEFAULT -1
            if (i < p.Count && p[i].IsName && i + 1 < p.Count && p[i + 1].Kind == K.Group) i += 2;   // DEFAULT getdate()
            else i++;
            return TSql.Emit(Rewrite(p.GetRange(start, i - start)));
        }

        List<Tok> Rewrite(List<Tok> toks) => new Rewriter(new Typer(catalog, null), database).Rewrite(toks);

        /// <summary>A PRIMARY KEY, UNIQUE, FOREIGN KEY, CHECK or INDEX at p[i] (after an optional CONSTRAINT name).</summary>
        void TableConstraint(TableDef def, List<Tok> p, int i, List<string> indexes)
        {
            string name = null;
            if (p[i].Is("CONSTRAINT")) { name = p[i + 1].Text; i += 2; }
            var kind = p[i++];
            List<string> Columns()
            {
                while (i < p.Count && p[i].Kind != K.Group) i++;
                if (i >= p.Count) throw new SqlError(102, $"Incorrect syntax near '{kind.Text}'.");
                return TSql.SplitCommas(p[i++].Kids).Select(c => c[0].Text).ToList();
            }
            string List(IEnumerable<string> cols) => "(" + string.Join(", ", cols.Select(TableDef.Q)) + ")";
            string prefix = name != null ? $"CONSTRAINT {TableDef.Q(name)} " : "";
            if (kind.Is("PRIMARY"))
            {
                var cols = Columns();
                if (def.PrimaryKey.Count > 0) throw new SqlError(1779, $"Table '{def.Name}' already has a primary key defined on it.");
                def.PrimaryKey = cols;
                def.PkName = name;
            }
            else if (kind.Is("UNIQUE"))
                def.Constraints.Add((name, prefix + "UNIQUE " + List(Columns())));
            else if (kind.Is("FOREIGN"))
            {
                var cols = Columns();
                while (!p[i].Is("REFERENCES")) i++;
                i++;
                string parent = TSql.ObjectName(p, ref i);
                var parentCols = i < p.Count && p[i].Kind == K.Group ? TSql.SplitCommas(p[i++].Kids).Select(c => c[0].Text).ToList() : null;
                string sql = prefix + "FOREIGN KEY " + List(cols) + " REFERENCES " + TableDef.Q(parent) + (parentCols != null ? " " + List(parentCols) : "");
                for (; i + 2 < p.Count && p[i].Is("ON"); )
                {
                    sql += $" ON {p[i + 1].Text.ToUpperInvariant()} {p[i + 2].Text.ToUpperInvariant()}";
                    i += 3;
                    if (i < p.Count && p[i - 1].IsAny("SET", "NO")) sql += " " + p[i++].Text.ToUpperInvariant();   // SET NULL, NO ACTION
                }
                def.Constraints.Add((name, sql));
            }
            else if (kind.Is("CHECK"))
            {
                while (i < p.Count && p[i].Kind != K.Group) i++;                        // CHECK NOT FOR REPLICATION (...)
                def.Constraints.Add((name, prefix + "CHECK (" + TSql.Emit(Rewrite(p[i].Kids)) + ")"));
            }
            else if (kind.Is("INDEX") && indexes != null)
            {
                string index = p[i++].Text;
                bool unique = p.Skip(i).TakeWhile(t => t.Kind != K.Group).Any(t => t.Is("UNIQUE"));
                indexes.Add($"CREATE {(unique ? "UNIQUE " : "")}INDEX {TableDef.Q(index)} ON {TableDef.Q(def.Name)} {List(Columns())}");
            }
            else throw new SqlError(102, $"Incorrect syntax near '{kind.Text}'.");
        }

        /// <summary>(Re)creates the stand-in's own triggers of a table (their names start with "__").</summary>
        void Triggers(TableDef def)
        {
            foreach (var old in Lite.Query(db, "SELECT name FROM sqlite_master WHERE type = 'trigger' AND tbl_name = ?1 COLLATE NOCASE AND name LIKE '!_!_%' ESCAPE '!'", def.Name))
                Lite.Exec(db, $"DROP TRIGGER {TableDef.Q((string)old[0])}");
            foreach (var trigger in def.SqliteTriggers()) Lite.Exec(db, trigger);
        }

        // ---- CREATE VIEW: the view's column types come from the columns it selects (or from its expressions)
        void CreateView(List<Tok> st, int i)
        {
            string name = TSql.ObjectName(st, ref i);
            if (catalog.Find(name) != null) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
            List<string> names = null;
            if (i < st.Count && st[i].Kind == K.Group) names = TSql.SplitCommas(st[i++].Kids).Select(c => c[0].Text).ToList();
            while (i < st.Count && !st[i].Is("AS")) i++;                               // WITH SCHEMABINDING
            // Options before AS, such as WITH SCHEMABINDING, are skipped and have no effect here.
            // In SQL Server, SCHEMABINDING binds the view to the schema of the tables it reads.
            var select = st.Skip(i + 1).ToList();
            var typer = new Typer(catalog, null);
            var items = typer.ResultItems(select, out var scope);
            Lite.Exec(db, $"CREATE VIEW {TableDef.Q(name)}{(names != null ? " " + "(" + string.Join(", ", names.Select(TableDef.Q)) + ")" : "")} AS " +
                          TSql.Emit(new Rewriter(typer, database).Rewrite(select)));
            var def = new TableDef { Name = name, IsView = true };
            using (var stmt = Lite.Prepare(db, $"SELECT * FROM {TableDef.Q(name)}"))
            {
                int n = raw.sqlite3_column_count(stmt);
                if (items != null && items.Count != n) items = null;
                for (int c = 0; c < n; c++)
                {
                    string table = raw.sqlite3_column_table_name(stmt, c).utf8_to_string();
                    string origin = raw.sqlite3_column_origin_name(stmt, c).utf8_to_string();
                    def.Columns.Add(new ColumnDef
                    {
                        Name = raw.sqlite3_column_name(stmt, c).utf8_to_string(),
                        Type = catalog.Find(table)?.Column(origin)?.Type ?? (items != null ? typer.TypeOf(items[c].Expr, scope) : null),
                    });
                }
            }
            catalog.Save(db, def);
        }
    }
}
