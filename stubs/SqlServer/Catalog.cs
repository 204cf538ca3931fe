// Stand-in for SQL Server: the catalog. The SQL Server definition of every table and view the stand-in
// created (column types with length, precision and scale, identity, keys, constraints), kept in private
// tables of the SQLite file so that a restart with the same file keeps them, and turned into SQLite DDL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SQLitePCL;

namespace SqlServerStandIn
{
    sealed class ColumnDef
    {
        public string Name;
        public SqlType Type;
        public long? IdentitySeed;   // set for an IDENTITY column
        public bool NotNull;
        public string DefaultSql;    // SQLite expression text
    }

    sealed class TableDef
    {
        public string Name;
        public bool IsView;
        public List<ColumnDef> Columns = new List<ColumnDef>();
        public string PkName;
        public List<string> PrimaryKey = new List<string>();
        public bool RowidKey;        // the identity column is SQLite's INTEGER PRIMARY KEY (fixed when the table is created)
        public List<(string Name, string Sql)> Constraints = new List<(string, string)>();  // FOREIGN KEY / CHECK / UNIQUE, as SQLite text

        public ColumnDef Column(string name) => Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The SQLite CREATE TABLE for this definition.</summary>
        public string SqliteDdl()
        {
            var parts = Columns.Select(ColumnSql).ToList();
            if (!RowidKey && PrimaryKey.Count > 0)
                parts.Add($"CONSTRAINT {Q(PkName ?? "PK_" + Name)} PRIMARY KEY ({string.Join(", ", PrimaryKey.Select(Q))})");
            parts.AddRange(Constraints.Select(c => c.Sql));
            return $"CREATE TABLE {Q(Name)} (\n  {string.Join(",\n  ", parts)}\n)";
        }

        public string ColumnSql(ColumnDef c)
        {
            var sb = new StringBuilder(Q(c.Name)).Append(' ');
            bool rowid = RowidKey && c.IdentitySeed != null;
            sb.Append(rowid ? "INTEGER PRIMARY KEY AUTOINCREMENT" : c.Type.Affinity);
            if (c.Type.IsString || c.Type.Name == "uniqueidentifier") sb.Append(" COLLATE NOCASE");
            // an identity that is not the rowid is filled in by a trigger after the insert, so it may be NULL before
            if (c.NotNull && (rowid || c.IdentitySeed == null)) sb.Append(" NOT NULL");
            if (c.Type.Name == "rowversion") sb.Append(" DEFAULT (rowversion_next())");
            else if (c.DefaultSql != null) sb.Append(" DEFAULT (").Append(c.DefaultSql).Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Triggers that give a rowversion column a new value on update, fill a non-rowid identity, and put dates written
        /// as literals ('2024-12-25', '20241225') into the stored form, so that they compare equal to dates sent as parameters.
        /// </summary>
        public IEnumerable<string> SqliteTriggers()
        {
            var dates = Columns.Where(c => c.Type.IsDate && c.Type.Name is not "time" and not "datetimeoffset").Select(c => Q(c.Name)).ToList();
            if (dates.Count > 0)
                foreach (var when in new[] { "INSERT", "UPDATE" })
                    yield return $"CREATE TRIGGER {Q("__dt_" + Name + "_" + when)} AFTER {when} ON {Q(Name)} FOR EACH ROW " +
                                 $"WHEN {string.Join(" OR ", dates.Select(d => $"NEW.{d} IS NOT sqlserver_datetime(NEW.{d})"))} BEGIN " +
                                 $"UPDATE {Q(Name)} SET {string.Join(", ", dates.Select(d => $"{d} = sqlserver_datetime({d})"))} WHERE rowid = NEW.rowid; END";
            foreach (var c in Columns.Where(c => c.Type.Name == "rowversion"))
                yield return $"CREATE TRIGGER {Q("__rv_" + Name + "_" + c.Name)} AFTER UPDATE ON {Q(Name)} FOR EACH ROW BEGIN " +
                             $"UPDATE {Q(Name)} SET {Q(c.Name)} = rowversion_next() WHERE rowid = NEW.rowid; END";
            foreach (var c in Columns.Where(c => c.IdentitySeed != null && !RowidKey))
                yield return $"CREATE TRIGGER {Q("__id_" + Name + "_" + c.Name)} AFTER INSERT ON {Q(Name)} FOR EACH ROW WHEN NEW.{Q(c.Name)} IS NULL BEGIN " +
                             $"UPDATE {Q(Name)} SET {Q(c.Name)} = (SELECT coalesce(max({Q(c.Name)}) + 1, {c.IdentitySeed}) FROM {Q(Name)}) WHERE rowid = NEW.rowid; END";
        }

        public static string Q(string name) => "[" + name + "]";
    }

    /// <summary>The definitions of all tables and views, shared by all sessions.</summary>
    sealed class Catalog
    {
        readonly Dictionary<string, TableDef> tables = new Dictionary<string, TableDef>(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new object();

        public const string Setup =
            "CREATE TABLE IF NOT EXISTS __sqlserver_tables (name TEXT PRIMARY KEY COLLATE NOCASE, is_view INTEGER, pk_name TEXT, pk_columns TEXT, rowid_key INTEGER);" +
            "CREATE TABLE IF NOT EXISTS __sqlserver_columns (table_name TEXT COLLATE NOCASE, ordinal INTEGER, name TEXT, type TEXT, identity_seed INTEGER, not_null INTEGER, default_sql TEXT);" +
            "CREATE TABLE IF NOT EXISTS __sqlserver_constraints (table_name TEXT COLLATE NOCASE, name TEXT, sql TEXT);";

        public TableDef Find(string name)
        {
            if (name == null) return null;
            lock (gate) return tables.TryGetValue(name, out var t) ? t : null;
        }

        public void Load(sqlite3 db)
        {
            lock (gate)
            {
                tables.Clear();
                foreach (var r in Lite.Query(db, "SELECT name, is_view, pk_name, pk_columns, rowid_key FROM __sqlserver_tables"))
                    tables[(string)r[0]] = new TableDef
                    {
                        Name = (string)r[0], IsView = (long)r[1] != 0, PkName = r[2] as string, RowidKey = (long)r[4] != 0,
                        PrimaryKey = ((r[3] as string) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList(),
                    };
                foreach (var r in Lite.Query(db, "SELECT table_name, name, type, identity_seed, not_null, default_sql FROM __sqlserver_columns ORDER BY table_name, ordinal"))
                    if (tables.TryGetValue((string)r[0], out var t))
                        t.Columns.Add(new ColumnDef
                        {
                            Name = (string)r[1], IdentitySeed = r[3] as long?,
                            Type = r[2] is string type ? SqlType.FromText(type) : null,   // null: a view column typed by its values
                            NotNull = (long)r[4] != 0, DefaultSql = r[5] as string,
                        });
                foreach (var r in Lite.Query(db, "SELECT table_name, name, sql FROM __sqlserver_constraints ORDER BY rowid"))
                    if (tables.TryGetValue((string)r[0], out var t)) t.Constraints.Add(((string)r[1], (string)r[2]));
            }
        }

        /// <summary>Stores a definition (in the caller's transaction) and makes it current.</summary>
        public void Save(sqlite3 db, TableDef t)
        {
            lock (gate)
            {
                Delete(db, t.Name);
                Lite.Exec(db, "INSERT INTO __sqlserver_tables VALUES (?1, ?2, ?3, ?4, ?5)", t.Name, t.IsView, t.PkName, string.Join(",", t.PrimaryKey), t.RowidKey);
                for (int i = 0; i < t.Columns.Count; i++)
                {
                    var c = t.Columns[i];
                    Lite.Exec(db, "INSERT INTO __sqlserver_columns VALUES (?1, ?2, ?3, ?4, ?5, ?6, ?7)", t.Name, i, c.Name, c.Type?.ToString(), c.IdentitySeed, c.NotNull, c.DefaultSql);
                }
                foreach (var c in t.Constraints) Lite.Exec(db, "INSERT INTO __sqlserver_constraints VALUES (?1, ?2, ?3)", t.Name, c.Name, c.Sql);
                tables[t.Name] = t;
            }
        }

        static void Delete(sqlite3 db, string name)
        {
            foreach (var table in new[] { "__sqlserver_tables", "__sqlserver_columns", "__sqlserver_constraints" })
                Lite.Exec(db, $"DELETE FROM {table} WHERE {(table == "__sqlserver_tables" ? "name" : "table_name")} = ?1", name);
        }
    }
}
