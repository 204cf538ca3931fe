// Stand-in for SQL Server: the databases of the server. The --db file holds master and the database named
// by --database; CREATE DATABASE makes a SQLite file of its own beside it ("<db file>.<name>"). The list
// of databases is kept in the --db file (__sqlserver_databases, which sys.databases shows).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class Databases
    {
        const string Setup = "CREATE TABLE IF NOT EXISTS __sqlserver_databases (name TEXT PRIMARY KEY COLLATE NOCASE, database_id INTEGER, file TEXT)";
        readonly Dictionary<string, (string Path, Catalog Catalog)> databases = new Dictionary<string, (string, Catalog)>(StringComparer.OrdinalIgnoreCase);
        readonly object gate = new object();

        public Databases(string mainPath, string mainName)
        {
            MainPath = mainPath;
            using var main = Open(mainPath, out var catalog);
            Lite.Exec(main.Handle, Setup);
            Lite.Exec(main.Handle, "INSERT OR IGNORE INTO __sqlserver_databases VALUES ('master', 1, NULL)");
            Lite.Exec(main.Handle, "INSERT OR IGNORE INTO __sqlserver_databases VALUES (?1, 5, NULL)", mainName);
            foreach (var r in Lite.Query(main.Handle, "SELECT name, file FROM __sqlserver_databases"))
            {
                if (r[1] is string file) { using var other = Open(file, out var c); databases[(string)r[0]] = (file, c); }
                else databases[(string)r[0]] = (mainPath, catalog);
            }
        }

        /// <summary>The --db file; it holds the list of databases.</summary>
        public string MainPath { get; }

        public IEnumerable<string> Files { get { lock (gate) foreach (var d in databases.Values) yield return d.Path; } }

        public bool TryGet(string name, out string path, out Catalog catalog)
        {
            lock (gate)
            {
                bool found = databases.TryGetValue(name, out var d);
                (path, catalog) = d;
                return found;
            }
        }

        /// <summary>CREATE DATABASE: a new SQLite file, set up as the --db file is, and listed in the --db file (user databases from database_id 5).</summary>
        public void Create(string name)
        {
            lock (gate)
            {
                if (databases.ContainsKey(name)) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                string path = MainPath + "." + name;
                foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(path + suffix);
                using (Open(path, out var catalog)) databases[name] = (path, catalog);
                using var main = Open(MainPath, out _);
                Lite.Exec(main.Handle, "INSERT INTO __sqlserver_databases VALUES (?1, (SELECT max(max(database_id) + 1, 5) FROM __sqlserver_databases), ?2)", name, path);
            }
        }

        static SqliteConnection Open(string path, out Catalog catalog)
        {
            var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            c.Open();
            Lite.Exec(c.Handle, "PRAGMA journal_mode = WAL");
            foreach (var sql in Catalog.Setup.Split(';', StringSplitOptions.RemoveEmptyEntries)) Lite.Exec(c.Handle, sql);
            catalog = new Catalog();
            catalog.Load(c.Handle);
            return c;
        }
    }
}
