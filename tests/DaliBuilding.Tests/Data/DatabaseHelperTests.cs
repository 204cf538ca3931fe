namespace DaliBuilding.Tests.Data
{
    using System.Data.SqlClient;
    using System.Linq;
    using System.Xml.Serialization;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Tests.Support;
    using Lorsalix.App.Common.Update;
    using Lorsalix.App.Data.SqlServer;
    using Xunit;

    /// <summary>
    /// The desktop program's database jobs against the SQL Server stand-in: creating a database from the
    /// embedded install manifest and checking it. Each test makes a database of its own.
    /// </summary>
    [Collection("Database")]
    public class DatabaseHelperTests
    {
        private const string InstallPrefix = "DaliBuilding.Applications.Resources.db.install";
        private readonly SqlConnectionStringBuilder _Fixture;

        public DatabaseHelperTests(SqlServerFixture fixture)
        {
            _Fixture = new SqlConnectionStringBuilder(fixture.ConnectionString);
        }

        [Fact]
        public void DatabaseCreatedAsTheSettingsDoHoldsTheModelAndTheDefaultData()
        {
            // as DatabaseSettingsViewModel.CreateNewDatabase does it
            InstallManifest manifest = RetrieveInstallManifest();
            manifest.ResourceProvider = new EmbeddedManifestResourceProvider(InstallPrefix, typeof(DatabaseHelper).Assembly);
            var queryManager = new SqlServerQueryManager();
            var connectionInfo = new SqlServerConnectionInfo { ServerName = _Fixture.DataSource, UserName = _Fixture.UserID, Password = _Fixture.Password };
            Assert.True(new SqlDatabaseConstructor(queryManager).CreateLatestDatabase(connectionInfo, "CreatedBySettings", string.Empty, manifest));
            connectionInfo.DatabaseName = "CreatedBySettings";
            DatabaseHelper.PopulateDefaultData(queryManager, connectionInfo);

            string connectionString = ConnectionString("CreatedBySettings");
            using (var db = new DALIBuildings(connectionString))
            {
                var tables = db.ExecuteQuery<string>("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES").ToList();
                Assert.All(db.Mapping.GetTables(), table => Assert.Contains(table.TableName.Replace("dbo.", string.Empty).Trim('[', ']'), tables));
                Assert.Equal(25, db.ActionInfo.Count());
                Assert.Equal("RECALL MAX", db.ActionInfo.Single(a => a.ActionId == 5).Description);
                Assert.Equal("GOTO SCENE 15", db.ActionInfo.Single(a => a.ActionId == 31).Description);

                db.ControllerInfo.InsertOnSubmit(new ControllerInfo { SiteId = 1, ControllerId = 301, IPAddress = "127.0.0.110", Description = "new database" });
                db.SubmitChanges();
            }
            using (var db = new DALIBuildings(connectionString))
            {
                Assert.Equal("new database", db.ControllerInfo.Single(c => c.ControllerId == 301).Description);
            }
            Assert.Contains("CreatedBySettings", DatabaseHelper.GetDatabaseNames(_Fixture.DataSource));
        }

        [Fact]
        public void NewDatabaseHasTheInstallVersionAndNeedsNoUpgrade()
        {
            DatabaseHelper.CreateNewDatabase(_Fixture.DataSource, false, _Fixture.UserID, _Fixture.Password, "CreatedByHelper", string.Empty);
            string connectionString = ConnectionString("CreatedByHelper");
            string message;
            bool shouldUpgrade;

            Assert.Equal(RetrieveInstallManifest().Version, DatabaseHelper.GetDatabaseVersion(connectionString));
            Assert.True(DatabaseHelper.Check(connectionString, out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);

            // a version the upgrade manifest has no step from
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("UPDATE [dbo].[DatabaseVersion] SET [Version] = @Version", connection))
            {
                command.Parameters.AddWithValue("@Version", "0.9");
                connection.Open();
                command.ExecuteNonQuery();
            }
            Assert.False(DatabaseHelper.Check(connectionString, out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);
            Assert.Equal("The database version 0.9 does not match the version 1.0.0 of this software.", message);
        }

        [Fact]
        public void CheckOfAMissingDatabaseFails()
        {
            string message;
            bool shouldUpgrade;

            Assert.False(DatabaseHelper.Check(ConnectionString("NoSuchDatabase"), out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);
            Assert.Equal(string.Format("Database 'NoSuchDatabase' can not be opened on server '{0}'. Check that it exists and that the login may use it.",
                _Fixture.DataSource), message);
        }

        private string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder(_Fixture.ConnectionString) { InitialCatalog = database }.ConnectionString;
        }

        private static InstallManifest RetrieveInstallManifest()
        {
            using (var stream = typeof(DatabaseHelper).Assembly.GetManifestResourceStream(InstallPrefix + ".install.xml"))
            {
                return (InstallManifest)new XmlSerializer(typeof(InstallManifest)).Deserialize(stream);
            }
        }
    }
}
