// Stand-in for the maker's application library (Lorsalix.App): creates a SQL Server database from an install
// manifest and upgrades one along an upgrade manifest, running the manifests' scripts through SqlClient.
namespace Lorsalix.App.Data.SqlServer
{
    using System;
    using System.Data.SqlClient;
    using Lorsalix.App.Common.Exceptions;
    using Lorsalix.App.Common.Loggers;
    using Lorsalix.App.Common.Update;

    public class SqlDatabaseConstructor
    {
        private readonly SqlServerQueryManager _QueryManager;

        public SqlDatabaseConstructor(SqlServerQueryManager queryManager)
        {
            _QueryManager = queryManager;
        }

        /// <summary>
        /// Creates the database on the server of connectionInfo (its files in filePath when one is given) and
        /// runs the install manifest's scripts in it. When the server refuses either, throws an AppException with its message.
        /// </summary>
        public bool CreateLatestDatabase(SqlServerConnectionInfo connectionInfo, string databaseName, string filePath, InstallManifest manifest)
        {
            try
            {
                // Names and file paths can't be parameters of CREATE DATABASE: they are quoted instead.
                string name = databaseName.Replace("]", "]]");
                string sql = "CREATE DATABASE [" + name + "]";
                if (!string.IsNullOrEmpty(filePath))
                {
                    string file = filePath.TrimEnd('\\', '/') + "\\" + databaseName;
                    sql += string.Format(" ON PRIMARY (NAME = N'{0}', FILENAME = N'{1}.mdf') LOG ON (NAME = N'{0}_log', FILENAME = N'{1}_log.ldf')",
                        databaseName.Replace("'", "''"), file.Replace("'", "''"));
                }
                _QueryManager.ExecuteNonQuery(On(connectionInfo, null), sql);

                var database = On(connectionInfo, databaseName);
                foreach (string script in manifest.Scripts)
                {
                    _QueryManager.ExecuteScript(database, manifest.ResourceProvider.GetResourceText(script));
                }
                return true;
            }
            catch (SqlException ex)
            {
                AppLoggerService.DefaultService.Error("Failed to create database '" + databaseName + "'.", ex);
                throw new AppException(ex.Message, ex, true);
            }
        }

        /// <summary>
        /// Runs the scripts of every upgrade step from fromVersion to the manifest's latest version in the database
        /// of connectionInfo. False when the manifest has no such path or a script fails.
        /// </summary>
        public bool UpgradeDatabaseToLatest(SqlServerConnectionInfo connectionInfo, string fromVersion, UpgradeManifest manifest)
        {
            var steps = manifest.FindUpgradePath(fromVersion, manifest.GetLatestVersion());
            if (steps == null)
            {
                return false;
            }
            try
            {
                foreach (var step in steps)
                {
                    foreach (string script in step.Scripts)
                    {
                        _QueryManager.ExecuteScript(connectionInfo, manifest.ResourceProvider.GetResourceText(script));
                    }
                }
                return true;
            }
            catch (SqlException ex)
            {
                AppLoggerService.DefaultService.Error("Failed to upgrade database '" + connectionInfo.DatabaseName + "'.", ex);
                return false;
            }
        }

        private static SqlServerConnectionInfo On(SqlServerConnectionInfo info, string databaseName)
        {
            return new SqlServerConnectionInfo
            {
                ServerName = info.ServerName,
                DatabaseName = databaseName,
                IsIntegratedSecurity = info.IsIntegratedSecurity,
                UserName = info.UserName,
                Password = info.Password,
            };
        }
    }
}
