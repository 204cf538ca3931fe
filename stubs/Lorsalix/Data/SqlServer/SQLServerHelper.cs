// Stand-in for the maker's application library (Lorsalix.App): SQL Server helpers of the database settings:
// the servers this machine can reach, and a readable text for a connection's error.
namespace Lorsalix.App.Data.SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Net.Sockets;

    public static class SQLServerHelper
    {
        private const int DefaultPort = 1433;
        private const int ProbeTimeout = 1000;

        /// <summary>
        /// The servers of the application's connection strings that accept a connection on their TCP port (1433
        /// unless the name gives one: "host,port").
        /// </summary>
        public static IList<string> GetLocalServerNames()
        {
            var servers = ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>()
                .Select(setting => TryGetDataSource(setting.ConnectionString))
                .Where(server => !string.IsNullOrEmpty(server))
                .Distinct(StringComparer.OrdinalIgnoreCase);
            return servers.Where(IsReachable).ToList();
        }

        public static string GetErrorMessage(SqlException exception, SqlConnectionStringBuilder builder)
        {
            switch (exception.Number)
            {
                case 4060:
                    return string.Format("Database '{0}' can not be opened on server '{1}'. Check that it exists and that the login may use it.",
                        builder.InitialCatalog, builder.DataSource);
                case 18456:
                    return string.Format("Login failed for user '{0}' on server '{1}'.", builder.UserID, builder.DataSource);
                default:
                    return exception.Message;
            }
        }

        private static string TryGetDataSource(string connectionString)
        {
            try
            {
                return new SqlConnectionStringBuilder(connectionString).DataSource;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static bool IsReachable(string server)
        {
            string[] parts = server.Replace("tcp:", string.Empty).Split(',');
            string host = parts[0].Split('\\')[0];
            int port = parts.Length > 1 ? int.Parse(parts[1]) : DefaultPort;
            if (host == "." || host == "(local)")
            {
                host = "localhost";
            }
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(host, port).Wait(ProbeTimeout) && client.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }
    }
}
