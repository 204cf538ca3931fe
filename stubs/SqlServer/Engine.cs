// Stand-in for SQL Server: one session's SQLite connection and the running of T-SQL batches on it:
// splitting into statements, IF/ELSE/BEGIN...END, transactions, and SELECT/INSERT/UPDATE/DELETE with
// parameters, giving result sets whose columns carry their SQL Server types.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
    sealed class Param
    {
        public SqlType Type;
        public object Value;
    }

    /// <summary>What one statement gave: rows (Columns set), a row count, or nothing.</summary>
    sealed class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows;
        public long? Count;
        public ushort Command;   // TDS CurCmd: 0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE
    }

    sealed partial class Engine : IDisposable
    {
        readonly Databases databases;
        SqliteConnection connection;
        sqlite3 db;
        Catalog catalog;
        string database;
        int tranCount;
        long? lastIdentity;      // SCOPE_IDENTITY(): the identity value of this session's last INSERT into a table with one
        bool ddlInTransaction;
        readonly HashSet<string> savepoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public Engine(Databases databases, string database)
        {
            this.databases = databases;
            Open(database);
        }

        /// <summary>The database the session is in (its login's, or the last USE).</summary>
        public string Database => database;

        /// <summary>USE: the session goes on in another database, on a connection to that database's file.</summary>
        public void Use(string name)
        {
            if (!databases.TryGet(name, out _, out _))
                throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
            connection.Dispose();
            tranCount = 0;
            savepoints.Clear();
            Open(name);
        }

        void Open(string name)
        {
            databases.TryGet(name, out var path, out catalog);
            database = name;
            connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
            db = connection.Handle;
            connection.CreateFunction("rowversion_next", () => Values.NextRowVersion(), false);
            connection.CreateFunction("newid", () => Guid.NewGuid().ToString("D").ToUpperInvariant(), false);
            connection.CreateFunction("getdate", () => Values.Now(false), false);
            connection.CreateFunction("getutcdate", () => Values.Now(true), false);
            connection.CreateFunction("scope_identity", () => lastIdentity, false);
            connection.CreateFunction<object, object>("sqlserver_datetime", Values.Normalize, true);
            // Lock waits give up after 10 seconds and surface as error 1222, whereas SQL Server's
            // default LOCK_TIMEOUT of -1 waits without limit.
            raw.sqlite3_busy_timeout(db, 10000);
            Lite.Exec(db, "PRAGMA foreign_keys = ON");
            if (path != databases.MainPath) Lite.Exec(db, "ATTACH DATABASE ?1 AS server", databases.MainPath);
            string q = database.Replace("'", "''");
            foreach (var view in new[]
            {
                "sys_objects AS SELECT rowid AS object_id, name, CASE type WHEN 'table' THEN 'U' WHEN 'view' THEN 'V' WHEN 'trigger' THEN 'TR' ELSE 'IX' END AS type, " +
                    "CASE type WHEN 'table' THEN 'USER_TABLE' WHEN 'view' THEN 'VIEW' ELSE upper(type) END AS type_desc, 1 AS schema_id, " +
                    "(SELECT t.rowid FROM main.sqlite_master t WHERE t.type = 'table' AND t.name = m.tbl_name AND m.type <> 'table') AS parent_object_id " +
                    "FROM main.sqlite_master m WHERE name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE '!_!_%' ESCAPE '!' " +
                    "UNION ALL SELECT 1000000 + c.rowid, c.name, CASE WHEN c.sql LIKE '%FOREIGN KEY%' THEN 'F' WHEN c.sql LIKE '%CHECK%' THEN 'C' ELSE 'UQ' END, " +
                    "CASE WHEN c.sql LIKE '%FOREIGN KEY%' THEN 'FOREIGN_KEY_CONSTRAINT' WHEN c.sql LIKE '%CHECK%' THEN 'CHECK_CONSTRAINT' ELSE 'UNIQUE_CONSTRAINT' END, 1, " +
                    "(SELECT t.rowid FROM main.sqlite_master t WHERE t.type = 'table' AND t.name = c.table_name) FROM main.__sqlserver_constraints c WHERE c.name IS NOT NULL " +
                    "UNION ALL SELECT 2000000 + p.rowid, p.pk_name, 'PK', 'PRIMARY_KEY_CONSTRAINT', 1, (SELECT t.rowid FROM main.sqlite_master t WHERE t.type = 'table' AND t.name = p.name) " +
                    "FROM main.__sqlserver_tables p WHERE p.pk_name IS NOT NULL",
                "sys_tables AS SELECT object_id, name, type, schema_id FROM sys_objects WHERE type = 'U'",
                "sys_views AS SELECT object_id, name, type, schema_id FROM sys_objects WHERE type = 'V'",
                "sys_indexes AS SELECT parent_object_id AS object_id, name, object_id AS index_id FROM sys_objects WHERE type IN ('IX', 'PK', 'UQ')",
                "sys_foreign_keys AS SELECT object_id, name, parent_object_id, type FROM sys_objects WHERE type = 'F'",
                "sys_columns AS SELECT o.object_id, c.name, c.ordinal + 1 AS column_id, 1 - c.not_null AS is_nullable FROM sys_objects o JOIN main.__sqlserver_columns c ON c.table_name = o.name",
                $"sys_databases AS SELECT name, database_id FROM {(path == databases.MainPath ? "main" : "server")}.__sqlserver_databases",
                $"INFORMATION_SCHEMA_TABLES AS SELECT '{q}' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, " +
                    "CASE WHEN is_view THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM main.__sqlserver_tables",
                $"INFORMATION_SCHEMA_COLUMNS AS SELECT '{q}' AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, table_name AS TABLE_NAME, name AS COLUMN_NAME, " +
                    "ordinal + 1 AS ORDINAL_POSITION, CASE WHEN not_null THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                    "CASE WHEN instr(type, '(') > 0 THEN substr(type, 1, instr(type, '(') - 1) ELSE type END AS DATA_TYPE FROM main.__sqlserver_columns",
            })
                Lite.Exec(db, "CREATE TEMP VIEW " + view);
        }

        public void Dispose() => connection.Dispose();

        // ---- transactions (SQL Server counts nested BEGINs; SQLite has one level)
        public bool InTransaction => tranCount > 0;

        public void Begin()
        {
            if (tranCount == 0 && raw.sqlite3_get_autocommit(db) != 0) Lite.Exec(db, "BEGIN IMMEDIATE");
            tranCount++;
        }

        public void Commit()
        {
            if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--tranCount > 0) return;
            if (raw.sqlite3_get_autocommit(db) == 0) Lite.Exec(db, "COMMIT");
            ddlInTransaction = false;
            savepoints.Clear();
        }

        public void Rollback(string savepoint = null)
        {
            // A name that is not a known savepoint falls through to rolling back the whole
            // transaction. SQL Server does that only for the outermost transaction's name and
            // otherwise raises error 6401.
            if (savepoint != null && savepoints.Contains(savepoint)) { Lite.Exec(db, $"ROLLBACK TO [{savepoint}]"); return; }
            if (tranCount == 0 && raw.sqlite3_get_autocommit(db) != 0)
                throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            tranCount = 0;
            savepoints.Clear();
            if (raw.sqlite3_get_autocommit(db) == 0) Lite.Exec(db, "ROLLBACK");
            if (ddlInTransaction) { catalog.Load(db); ddlInTransaction = false; }
        }

        public void Save(string name)
        {
            if (tranCount == 0) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
            Lite.Exec(db, $"SAVEPOINT [{name}]");
            savepoints.Add(name);
        }

        /// <summary>Runs a batch (GO lines are allowed) and returns what each statement gave; stops at the first error.</summary>
        public List<Result> Run(string text, IDictionary<string, Param> parameters, out SqlError error)
        {
            var results = new List<Result>();
            error = null;
            try
            {
                // GO lines are split off here, although SQL Server itself rejects GO as a syntax
                // error, since only client tools treat it as a batch separator. The first error of
                // any kind also ends the whole text, whereas on SQL Server many errors, such as a
                // constraint violation, end only their statement and the batch goes on.
                foreach (var batch in TSql.SplitBatches(text))
                {
                    var stmts = TSql.SplitStatements(TSql.Parse(batch));
                    for (int i = 0; i < stmts.Count;) i = Exec(stmts, i, results, parameters);
                }
            }
            catch (SqlError e) { error = e; }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in error: " + e);
                error = new SqlError(50000, "Internal error of the SQL Server stand-in: " + e.Message);
            }
            return results;
        }

        int Exec(List<List<Tok>> stmts, int i, List<Result> results, IDictionary<string, Param> pars)
        {
            if (i >= stmts.Count) return i;
            var st = stmts[i];
            if (st[0].Is("IF"))
            {
                bool cond = Condition(st.Skip(1).ToList(), pars);
                int j = cond ? Exec(stmts, i + 1, results, pars) : Skip(stmts, i + 1);
                if (j < stmts.Count && IsAlone(stmts[j], "ELSE"))
                    j = cond ? Skip(stmts, j + 1) : Exec(stmts, j + 1, results, pars);
                return j;
            }
            if (IsAlone(st, "BEGIN"))
            {
                int j = i + 1;
                while (j < stmts.Count && !IsAlone(stmts[j], "END")) j = Exec(stmts, j, results, pars);
                return j + 1;
            }
            if (IsAlone(st, "ELSE") || IsAlone(st, "END")) throw new SqlError(156, $"Incorrect syntax near the keyword '{st[0].Text}'.");
            var r = Statement(st, pars);
            if (r != null) results.Add(r);
            return i + 1;
        }

        static bool IsAlone(List<Tok> st, string word) => st.Count == 1 && st[0].Is(word);

        static int Skip(List<List<Tok>> stmts, int j)
        {
            if (j >= stmts.Count) return j;
            if (stmts[j][0].Is("IF"))
            {
                int k = Skip(stmts, j + 1);
                return k < stmts.Count && IsAlone(stmts[k], "ELSE") ? Skip(stmts, k + 1) : k;
            }
            if (IsAlone(stmts[j], "BEGIN"))
            {
                int k = j + 1;
                while (k < stmts.Count && !IsAlone(stmts[k], "END")) k = Skip(stmts, k);
                return k + 1;
            }
            return j + 1;
        }

        bool Condition(List<Tok> cond, IDictionary<string, Param> pars)
        {
            var toks = new List<Tok> { Tok.W("SELECT"), Tok.W("CASE"), Tok.W("WHEN") };
            toks.AddRange(cond);
            toks.AddRange(new[] { Tok.W("THEN"), new Tok(K.Num, "1"), Tok.W("ELSE"), new Tok(K.Num, "0"), Tok.W("END") });
            var r = Dml(toks, pars);
            return r.Rows.Count > 0 && Convert.ToInt64(r.Rows[0][0]) == 1;
        }

        Result Statement(List<Tok> st, IDictionary<string, Param> pars)
        {
            string word = st[0].Kind == K.Word ? st[0].Text.ToUpperInvariant() : "";
            string second = st.Count > 1 && st[1].Kind == K.Word ? st[1].Text.ToUpperInvariant() : "";
            switch (word)
            {
                case "SET":
                    // Assigning a variable with SET fails here, since T-SQL variables are absent.
                    if (st.Count > 1 && st[1].Kind == K.Var) throw Unsupported("T-SQL variables");
                    return null;   // SET NOCOUNT/ANSI_NULLS/QUOTED_IDENTIFIER/IDENTITY_INSERT ...: nothing to do on SQLite
                case "USE": { int i = 1; Use(TSql.ReadName(st, ref i).Last()); return null; }
                case "CREATE" when second == "DATABASE": { int i = 2; databases.Create(TSql.ReadName(st, ref i).Last()); return null; }
                // These do nothing here: PRINT sends no message, and RETURN does not leave the
                // batch as it does on SQL Server, so the statements after it still run.
                case "PRINT": case "GRANT": case "DENY": case "REVOKE": case "RETURN": return null;
                case "BEGIN":
                    if (second is "TRAN" or "TRANSACTION") { Begin(); return null; }
                    throw Unsupported("BEGIN " + second);
                case "COMMIT": Commit(); return null;
                case "ROLLBACK": Rollback(st.Count > 2 ? st[2].Text : null); return null;
                case "SAVE": Save(st[st.Count - 1].Text); return null;
                case "CREATE": Ddl(st); return null;
                case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "WITH": return Dml(st, pars);
                case "EXEC": case "EXECUTE": return Exec(st, pars);
                // Every other statement fails with error 50000, DECLARE, DROP, ALTER and TRUNCATE
                // among them, though SQL Server accepts them.
                default: throw Unsupported("the statement " + st[0]);
            }
        }

        /// <summary>EXEC sp_executesql N'...' (as SSMS scripts wrap CREATE VIEW) runs the text; sp_addextendedproperty is ignored.</summary>
        Result Exec(List<Tok> st, IDictionary<string, Param> pars)
        {
            int i = 1;
            var name = TSql.ReadName(st, ref i).LastOrDefault() ?? "";
            if (name.Equals("sp_addextendedproperty", StringComparison.OrdinalIgnoreCase)) return null;
            // Only the first string literal after the name is run. The parameter definition and
            // values given to sp_executesql are ignored and the batch's own parameters are used
            // instead. Only the last result comes back, where SQL Server returns every result set.
            if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && st.Skip(i).FirstOrDefault(t => t.Kind == K.Str) is Tok text)
            {
                var results = new List<Result>();
                var stmts = TSql.SplitStatements(TSql.Parse(text.Text));
                for (int k = 0; k < stmts.Count;) k = Exec(stmts, k, results, pars);
                return results.LastOrDefault();
            }
            // Any other procedure name gives error 2812, system procedures included.
            throw new SqlError(2812, $"Could not find stored procedure '{name}'.");
        }

        static SqlError Unsupported(string what) => new SqlError(50000, what + " is not supported by the SQL Server stand-in.");

        void NoteIdentity(List<Tok> insert)
        {
            int i = insert.Count > 1 && insert[1].Is("INTO") ? 2 : 1;
            var def = catalog.Find(TSql.ObjectName(insert, ref i));
            var identity = def?.Columns.FirstOrDefault(c => c.IdentitySeed != null);
            if (identity == null) return;
            long rowid = raw.sqlite3_last_insert_rowid(db);
            lastIdentity = def.RowidKey ? rowid : Lite.Query(db, $"SELECT {TableDef.Q(identity.Name)} FROM {TableDef.Q(def.Name)} WHERE rowid = ?1", rowid)[0][0] as long?;
        }

        /// <summary>Runs a SELECT/INSERT/UPDATE/DELETE.</summary>
        Result Dml(List<Tok> st, IDictionary<string, Param> pars)
        {
            var parTypes = pars?.ToDictionary(p => p.Key, p => p.Value.Type, StringComparer.OrdinalIgnoreCase);
            var typer = new Typer(catalog, parTypes);
            // T-SQL lets INSERT go without INTO and DELETE without FROM
            if (st.Count > 1 && (st[0].Is("INSERT") && !st[1].Is("INTO") || st[0].Is("DELETE") && !st[1].Is("FROM")))
                st = st.Take(1).Append(Tok.W(st[0].Is("INSERT") ? "INTO" : "FROM")).Concat(st.Skip(1)).ToList();
            var items = typer.ResultItems(st, out var scope);
            var sql = TSql.Emit(new Rewriter(typer, database).Rewrite(st));
            using var stmt = Lite.Prepare(db, sql);
            for (int i = 1; i <= raw.sqlite3_bind_parameter_count(stmt); i++)
            {
                string name = raw.sqlite3_bind_parameter_name(stmt, i).utf8_to_string();
                if (name == null || pars == null || !pars.TryGetValue(name, out var p))
                    throw new SqlError(137, $"Must declare the scalar variable \"{name}\".");
                Lite.Bind(stmt, i, p.Value);
            }
            int n = raw.sqlite3_column_count(stmt);
            var rows = new List<object[]>();
            while (Lite.Step(db, stmt)) rows.Add(Lite.Row(stmt));
            string head = st[0].Text.ToUpperInvariant();
            if (n == 0 && head == "INSERT" && raw.sqlite3_changes(db) > 0) NoteIdentity(st);
            if (n == 0)
                return new Result { Count = raw.sqlite3_changes(db), Command = head switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0xC1 } };

            if (items != null && items.Count != n) items = null;
            var cols = new List<Column>();
            for (int i = 0; i < n; i++)
            {
                string table = raw.sqlite3_column_table_name(stmt, i).utf8_to_string();
                string origin = raw.sqlite3_column_origin_name(stmt, i).utf8_to_string();
                var type = catalog.Find(table)?.Column(origin)?.Type
                           ?? (items != null ? typer.TypeOf(items[i].Expr, scope) : null)
                           ?? Values.FromValues(rows, i);
                cols.Add(new Column { Name = items?[i].Name ?? raw.sqlite3_column_name(stmt, i).utf8_to_string(), Type = type });
            }
            foreach (var row in rows)
                for (int i = 0; i < n; i++) row[i] = Values.To(cols[i].Type, row[i]);
            for (int i = 0; i < n; i++)
                cols[i].Type = cols[i].Type.Fitting(rows.Select(r => r[i] is string s ? s.Length : r[i] is byte[] b ? b.Length : 0).DefaultIfEmpty(0).Max());
            return new Result { Columns = cols, Rows = rows, Count = rows.Count, Command = 0xC1 };
        }
    }
}
