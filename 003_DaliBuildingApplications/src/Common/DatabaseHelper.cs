using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using Dali.Common;
using DrameDex;
using Lorsalix.App.Common.Exceptions;
using Lorsalix.App.Common.Update;
using Lorsalix.App.Data.SqlServer;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// The program's SQL Server database: the connection it keeps (DaliHelper's connection string), the check
    /// of a database's version against the embedded upgrade manifest, and the creation of a new database from
    /// the embedded install manifest. The version is kept in the table DatabaseVersion of the install script.
    /// </summary>
    public static class DatabaseHelper
    {
        #region Constants
        private const string InstallResourcePrefix = "DaliBuilding.Applications.Resources.db.install";
        private const string UpgradeResourcePrefix = "DaliBuilding.Applications.Resources.db.upgrade";
        #endregion

        #region Connection
        /// <summary>
        /// The connection the program keeps. Server and database names are empty when no database has been
        /// chosen yet.
        /// </summary>
        public static SqlServerConnectionInfo GetConnectionInfo()
        {
            var builder = new SqlConnectionStringBuilder(DaliHelper.GetConnectionString());
            return new SqlServerConnectionInfo
            {
                ServerName = builder.DataSource,
                DatabaseName = builder.InitialCatalog,
                IsIntegratedSecurity = builder.IntegratedSecurity,
                UserName = builder.UserID,
                Password = builder.Password
            };
        }

        /// <summary>
        /// The user databases of a server, reached with the login of the connection the program keeps.
        /// </summary>
        public static IList<string> GetDatabaseNames(string serverName)
        {
            var builder = new SqlConnectionStringBuilder(DaliHelper.GetConnectionString()) { DataSource = serverName };
            builder.Remove("Initial Catalog");
            var names = new List<string>();
            using (var connection = new SqlConnection(builder.ConnectionString))
            using (var command = new SqlCommand("SELECT [name] FROM sys.databases WHERE [database_id] > 4", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }
            return names;
        }
        #endregion

        #region Check
        /// <summary>
        /// Checks the database the program keeps; see Check(string, out string, out bool).
        /// </summary>
        public static bool Check(out string message, out bool shouldUpgradeDatabase)
        {
            return Check(DaliHelper.GetConnectionString(), out message, out shouldUpgradeDatabase);
        }

        /// <summary>
        /// True when the database can be opened and has the latest version of the upgrade manifest. Otherwise
        /// message says why, and shouldUpgradeDatabase is set when the manifest can upgrade it.
        /// </summary>
        public static bool Check(string connectionString, out string message, out bool shouldUpgradeDatabase)
        {
            message = string.Empty;
            shouldUpgradeDatabase = false;
            try
            {
                string version = GetDatabaseVersion(connectionString);
                UpgradeManifest manifest = RetrieveManifest<UpgradeManifest>(UpgradeResourcePrefix + ".upgrade.xml");
                string latestVersion = manifest.GetLatestVersion();
                if (string.Equals(version, latestVersion, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                string warning;
                shouldUpgradeDatabase = manifest.CheckIsUpgradeAvailable(version, latestVersion, out warning);
                message = string.Format("The database version {0} does not match the version {1} of this software.", version, latestVersion);
            }
            catch (SqlException ex)
            {
                message = SQLServerHelper.GetErrorMessage(ex, new SqlConnectionStringBuilder(connectionString));
            }
            return false;
        }

        /// <summary>
        /// The version the install script or the last upgrade wrote into the database.
        /// </summary>
        public static string GetDatabaseVersion(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT TOP (1) [Version] FROM [dbo].[DatabaseVersion]", connection))
            {
                connection.Open();
                return command.ExecuteScalar() as string;
            }
        }
        #endregion

        #region Creation
        /// <summary>
        /// Creates the database on the server (its files in databaseFilePath) from the install manifest and
        /// writes the default data. Throws an AppException, whose message its callers show, when it can't.
        /// </summary>
        public static void CreateNewDatabase(string serverName, bool isIntegratedSecurity, string username, string password, string databaseName, string databaseFilePath)
        {
            InstallManifest manifest = RetrieveManifest<InstallManifest>(InstallResourcePrefix + ".install.xml");
            if (manifest == null)
            {
                throw new AppException("Failed to create database. Install information can not be retrieved.", true);
            }
            manifest.ResourceProvider = new EmbeddedManifestResourceProvider(InstallResourcePrefix, typeof(DatabaseHelper).Assembly);

            var queryManager = new SqlServerQueryManager();
            var connectionInfo = new SqlServerConnectionInfo
            {
                ServerName = serverName,
                IsIntegratedSecurity = isIntegratedSecurity,
                UserName = username,
                Password = password
            };
            if (!new SqlDatabaseConstructor(queryManager).CreateLatestDatabase(connectionInfo, databaseName, databaseFilePath, manifest))
            {
                throw new AppException(string.Format("Failed to create database '{0}' on server '{1}'.", databaseName, serverName), true);
            }

            connectionInfo.DatabaseName = databaseName;
            PopulateDefaultData(queryManager, connectionInfo);
        }

        /// <summary>
        /// Writes the data every database starts with: the DALI commands an input's command action offers
        /// (ActionInfo, read by ActionInfo.GetDefaultList), as the controller's trace names them.
        /// </summary>
        public static void PopulateDefaultData(SqlServerQueryManager queryManager, SqlServerConnectionInfo connectionInfo)
        {
            var actions = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(DaliSocket.CMD_OFF, "OFF"),
                new KeyValuePair<int, string>(DaliSocket.CMD_UP, "UP"),
                new KeyValuePair<int, string>(DaliSocket.CMD_DOWN, "DOWN"),
                new KeyValuePair<int, string>(DaliSocket.CMD_STEP_UP, "STEP UP"),
                new KeyValuePair<int, string>(DaliSocket.CMD_STEP_DOWN, "STEP DOWN"),
                new KeyValuePair<int, string>(DaliSocket.CMD_RECALL_MAX, "RECALL MAX"),
                new KeyValuePair<int, string>(DaliSocket.CMD_RECALL_MIN, "RECALL MIN"),
                new KeyValuePair<int, string>(DaliSocket.CMD_STEPDOWN_AND_OFF, "STEP DOWN AND OFF"),
                new KeyValuePair<int, string>(DaliSocket.CMD_ON_AND_STEPUP, "ON AND STEP UP"),
            };
            for (int scene = 0; scene < 16; scene++)
            {
                actions.Add(new KeyValuePair<int, string>(DaliSocket.CMD_GOTO_SCENE0 + scene, "GOTO SCENE " + scene.ToString("00")));
            }

            foreach (var action in actions)
            {
                queryManager.ExecuteNonQuery(connectionInfo,
                    "INSERT INTO [dbo].[ActionInfo] ([ActionId], [Description]) VALUES (@ActionId, @Description)",
                    new SqlParameter("@ActionId", action.Key), new SqlParameter("@Description", action.Value));
            }
        }
        #endregion

        #region Manifests
        private static T RetrieveManifest<T>(string resourceName) where T : class
        {
            using (System.IO.Stream stream = typeof(DatabaseHelper).Assembly.GetManifestResourceStream(resourceName))
            {
                return stream == null ? null : new XmlSerializer(typeof(T)).Deserialize(stream) as T;
            }
        }
        #endregion
    }
}
