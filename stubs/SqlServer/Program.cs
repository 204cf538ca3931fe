// Stand-in for SQL Server: the program. It listens on 127.0.0.1 for TDS clients (Mono's SqlClient, LINQ to
// SQL) and keeps the data in a SQLite file. See README.md beside this file.
//
//   dotnet SqlServer.dll [--port 1433] [--db <sqlite file>] [--database <name>] [--script <T-SQL file>]...
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        public const string ServerName = "SQLSERVER-STANDIN";

        static int Main(string[] args)
        {
            int port = 1433;
            string dbPath = null, database = "master";
            var scripts = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when value != null: port = int.Parse(value); i++; break;
                    case "--db" when value != null: dbPath = Path.GetFullPath(value); i++; break;
                    case "--database" when value != null: database = value; i++; break;
                    case "--script" when value != null: scripts.Add(value); i++; break;
                    default:
                        Console.Error.WriteLine("usage: SqlServer [--port 1433] [--db <sqlite file>] [--database <name>] [--script <T-SQL file>]...");
                        return 2;
                }
            }
            bool temporary = dbPath == null;
            // Without --db the data lives in a temporary file, which is deleted along with its WAL
            // and shared-memory files when the program ends, so nothing persists across runs.
            dbPath ??= Path.Combine(Path.GetTempPath(), $"sqlserver-standin-{Environment.ProcessId}.db");

            var databases = new Databases(dbPath, database);
            try { return Serve(port, databases, database, scripts); }
            finally
            {
                if (temporary)
                    foreach (var file in databases.Files)
                        foreach (var suffix in new[] { "", "-wal", "-shm" }) File.Delete(file + suffix);
            }
        }

        static int Serve(int port, Databases databases, string database, System.Collections.Generic.List<string> scripts)
        {
            foreach (var script in scripts)
                if (!RunScript(script, databases, database)) return 1;

            var stop = new CancellationTokenSource();
            void Stop(PosixSignalContext ctx) { ctx.Cancel = true; stop.Cancel(); }
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);   // Ctrl+C

            // Only the loopback address is listened on, so clients on other hosts cannot connect,
            // unlike a SQL Server instance open to the network.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{port}");
            Console.Out.Flush();
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClientAsync(stop.Token).AsTask().GetAwaiter().GetResult();
                    client.NoDelay = true;
                    var session = new Session(client, databases);
                    new Thread(session.Run) { IsBackground = true, Name = "tds session" }.Start();
                }
            }
            catch (OperationCanceledException) { }
            finally { listener.Stop(); }
            return 0;
        }

        /// <summary>Runs a T-SQL script batch by batch (batches end at lines holding only GO) in the --database; reports the first error.</summary>
        static bool RunScript(string path, Databases databases, string database)
        {
            using var engine = new Engine(databases, database);
            var batches = TSql.SplitBatches(File.ReadAllText(path));
            for (int b = 0; b < batches.Count; b++)
            {
                engine.Run(batches[b], null, out var error);
                if (error != null)
                {
                    string first = batches[b].Trim().Split('\n')[0].Trim();
                    Console.Error.WriteLine($"{path}: batch {b + 1} ({first}): error {error.Number}: {error.Message}");
                    return false;
                }
            }
            return true;
        }
    }
}
