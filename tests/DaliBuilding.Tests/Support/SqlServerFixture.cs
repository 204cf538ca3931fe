/*
 * Starts a dotnet process that runs SqlServer.dll on the port from the tests' connection string,
 * with a database file of its own in the temp folder. By default the process creates the named
 * database from the install script; given a port, it starts with master only. The constructor
 * blocks until the process prints a line starting "listening". Dispose ends the process and
 * deletes the files. DatabaseCollection shares one instance across every class marked
 * [Collection("Database")].
 */
namespace DaliBuilding.Tests.Support
{
    using System;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Starts the SQL Server stand-in on the port of the tests' connection string, with a fresh
    /// database made from the product's install script, and stops it afterwards.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private readonly Process _Server;
        /// <summary>
        /// A new Guid in "N" form makes the file name unique to each fixture, so runs never reuse
        /// an older database.
        /// </summary>
        private readonly string _DatabaseFile = Path.Combine(Path.GetTempPath(), "dali-tests-" + Guid.NewGuid().ToString("N") + ".db");

        public SqlServerFixture()
            : this(null)
        {
        }

        /// <summary>
        /// Given a port, starts the stand-in there without --database: a fresh server, holding master only.
        /// </summary>
        internal SqlServerFixture(string freshServerPort)
        {
            ConnectionString = ConfigurationManager.ConnectionStrings["DALIBuildingsConnectionString"].ConnectionString;
            var builder = new SqlConnectionStringBuilder(ConnectionString);
            // DataSource must have the form host,port, for example "host,1433", which gives
            // "1433". A connection string without a comma fails here.
            string port = freshServerPort ?? builder.DataSource.Split(',')[1];
            if (freshServerPort != null)
            {
                // Keeps the host but takes the given port, and connects to master, because that is
                // the only database a fresh server holds.
                ConnectionString = new SqlConnectionStringBuilder(ConnectionString) { DataSource = builder.DataSource.Split(',')[0] + "," + port, InitialCatalog = "master" }.ConnectionString;
            }
            _Server = Process.Start(new ProcessStartInfo("dotnet")
            {
                Arguments = string.Format("\"{0}\" --port {1} --db \"{2}\"", Repository.File("stubs", "SqlServer", "bin", "Debug", "SqlServer.dll"), port, _DatabaseFile)
                    + (freshServerPort != null ? string.Empty : string.Format(" --database {0} --script \"{1}\"", builder.InitialCatalog,
                    Repository.File("003_DaliBuildingApplications", "src", "Resources", "db", "install", "DALIBuildings.sql"))),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string line;
            // Reads stdout until the ready line, with no timeout. A null line means the output
            // ended before that line, so the process stopped without starting.
            while ((line = _Server.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("The SQL Server stand-in did not start.");
            }
        }

        public string ConnectionString { get; private set; }

        public void Dispose()
        {
            if (!_Server.HasExited)
            {
                // Killed only if still running. WaitForExit comes before the file deletion below,
                // so the process no longer holds the file.
                _Server.Kill();
            }
            _Server.WaitForExit();
            // The pattern matches the database file and any file whose name begins with it.
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(_DatabaseFile) + "*"))
            {
                System.IO.File.Delete(file);
            }
        }
    }

    /// <summary>
    /// xUnit creates one SqlServerFixture for every class in the "Database" collection and runs
    /// those classes one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
