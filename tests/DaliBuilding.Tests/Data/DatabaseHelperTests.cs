/*
 * Checks that DatabaseHelper and SqlDatabaseConstructor can create, version-check and list
 * databases on the SQL Server that SqlServerFixture provides; every call takes its server, login
 * and password from the fixture's connection string. The expected version and schema come from the
 * install manifest, which RetrieveInstallManifest deserializes from the same embedded XML the
 * program uses, so the tests follow the shipped manifest rather than fixed numbers. One test
 * builds the first-run screen and its dialogs through MEF, using the no-op View class for every
 * view, and drives them with commands the way a user would.
 */
namespace DaliBuilding.Tests.Data
{
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;
    using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.ViewModels;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Tests.Support;
    using Lorsalix.App.Common;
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
        /// <summary>
        /// Resource-name prefix of the embedded install files; the manifest is at this prefix plus
        /// ".install.xml", and EmbeddedManifestResourceProvider is given the same prefix for the
        /// manifest's other resources.
        /// </summary>
        private const string InstallPrefix = "DaliBuilding.Applications.Resources.db.install";
        /// <summary>
        /// Parsed once per test instance; DataSource, UserID and Password feed the helper calls,
        /// and ConnectionString derives per-database strings from it.
        /// </summary>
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
            // Points the manifest at resources under InstallPrefix in the DatabaseHelper assembly,
            // the same place RetrieveInstallManifest read it from.
            manifest.ResourceProvider = new EmbeddedManifestResourceProvider(InstallPrefix, typeof(DatabaseHelper).Assembly);
            var queryManager = new SqlServerQueryManager();
            var connectionInfo = new SqlServerConnectionInfo { ServerName = _Fixture.DataSource, UserName = _Fixture.UserID, Password = _Fixture.Password };
            // The connection info has no database name yet; the new name goes in as a separate
            // argument with an empty file path, and only afterwards is DatabaseName set so
            // PopulateDefaultData works inside the new database.
            Assert.True(new SqlDatabaseConstructor(queryManager).CreateLatestDatabase(connectionInfo, "CreatedBySettings", string.Empty, manifest));
            connectionInfo.DatabaseName = "CreatedBySettings";
            DatabaseHelper.PopulateDefaultData(queryManager, connectionInfo);

            string connectionString = ConnectionString("CreatedBySettings");
            using (var db = new DALIBuildings(connectionString))
            {
                var tables = db.ExecuteQuery<string>("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES").ToList();
                // Mapped names are normalised before the lookup, for example "dbo.ControllerInfo"
                // becomes "ControllerInfo" and "[ActionInfo]" becomes "ActionInfo", so each mapped
                // table must exist under its bare name.
                Assert.All(db.Mapping.GetTables(), table => Assert.Contains(table.TableName.Replace("dbo.", string.Empty).Trim('[', ']'), tables));
                // PopulateDefaultData is expected to insert exactly 25 ActionInfo rows; two of
                // them are spot-checked by ActionId.
                Assert.Equal(25, db.ActionInfo.Count());
                Assert.Equal("RECALL MAX", db.ActionInfo.Single(a => a.ActionId == 5).Description);
                Assert.Equal("GOTO SCENE 15", db.ActionInfo.Single(a => a.ActionId == 31).Description);

                // An insert through the mapped context shows the created schema accepts writes,
                // not just that its tables exist.
                db.ControllerInfo.InsertOnSubmit(new ControllerInfo { SiteId = 1, ControllerId = 301, IPAddress = "127.0.0.110", Description = "new database" });
                db.SubmitChanges();
            }
            // A new context is used so the description is read from the database rather than from
            // the first context's tracked objects.
            using (var db = new DALIBuildings(connectionString))
            {
                Assert.Equal("new database", db.ControllerInfo.Single(c => c.ControllerId == 301).Description);
            }
            Assert.Contains("CreatedBySettings", DatabaseHelper.GetDatabaseNames(_Fixture.DataSource));
        }

        [Fact]
        public void NewDatabaseHasTheInstallVersionAndNeedsNoUpgrade()
        {
            // Arguments in order: server, no integrated security, login, password, database name
            // and an empty file path.
            DatabaseHelper.CreateNewDatabase(_Fixture.DataSource, false, _Fixture.UserID, _Fixture.Password, "CreatedByHelper", string.Empty);
            string connectionString = ConnectionString("CreatedByHelper");
            string message;
            bool shouldUpgrade;

            // The version stored in a freshly created database must equal the manifest's Version,
            // which is why Check then reports no upgrade.
            Assert.Equal(RetrieveInstallManifest().Version, DatabaseHelper.GetDatabaseVersion(connectionString));
            Assert.True(DatabaseHelper.Check(connectionString, out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);

            // a version the upgrade manifest has no step from
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("UPDATE [dbo].[DatabaseVersion] SET [Version] = @Version", connection))
            {
                // Overwrites the stored version straight in the table, bypassing the helper, so
                // Check sees a version it cannot upgrade from.
                command.Parameters.AddWithValue("@Version", "0.9");
                connection.Open();
                command.ExecuteNonQuery();
            }
            // Check fails and does not offer an upgrade; its message names both the stored version
            // and the software's version.
            Assert.False(DatabaseHelper.Check(connectionString, out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);
            Assert.Equal("The database version 0.9 does not match the version 1.0.0 of this software.", message);
        }

        [Fact]
        public void CheckOfAMissingDatabaseFails()
        {
            string message;
            bool shouldUpgrade;

            // A database that does not exist fails the check the same way, with no upgrade offered
            // and a message naming the database and the server.
            Assert.False(DatabaseHelper.Check(ConnectionString("NoSuchDatabase"), out message, out shouldUpgrade));
            Assert.False(shouldUpgrade);
            Assert.Equal(string.Format("Database 'NoSuchDatabase' can not be opened on server '{0}'. Check that it exists and that the login may use it.",
                _Fixture.DataSource), message);
        }

        [Fact]
        public void DatabasesCreatedOnAFreshServerAreBothListed()
        {
            // the stand-in started without --database, as a new user's server
            using (var server = new SqlServerFixture("14348"))
            {
                // A second SqlServerFixture, built with its own argument, gives a separate server;
                // its DataSource is the server name for both creates.
                string serverName = new SqlConnectionStringBuilder(server.ConnectionString).DataSource;
                DatabaseHelper.CreateNewDatabase(serverName, false, _Fixture.UserID, _Fixture.Password, "DALIBuildingsA2", string.Empty);
                DatabaseHelper.CreateNewDatabase(serverName, false, _Fixture.UserID, _Fixture.Password, "DALIBuildingsA2b", string.Empty);

                // Assert.Equal on the whole sorted list means GetDatabaseNames must return nothing
                // but the two created databases, so no system database may appear in it.
                Assert.Equal(new[] { "DALIBuildingsA2", "DALIBuildingsA2b" }, DatabaseHelper.GetDatabaseNames(serverName).OrderBy(name => name));
            }
        }

        /// <summary>
        /// One do-nothing class exported under four view interfaces, so the TypeCatalog can supply
        /// it wherever any of these views is needed and no window ever opens.
        /// </summary>
        [Export(typeof(IMainView)), Export(typeof(IDatabaseInitialisationView)), Export(typeof(ICreateDatabaseParamView)), Export(typeof(IDatabaseSettingsView))]
        public class View : IMainView, IDatabaseInitialisationView, ICreateDatabaseParamView, IDatabaseSettingsView
        {
            /// <summary>
            /// Holds whatever a view model assigns; nothing in these tests reads it back.
            /// </summary>
            public object DataContext { get; set; }

            public void Show() { }

            public void Close() { }

            public void ShowDialog(object owner) { }

            public void Hide() { }
        }

        [Fact]
        public void TakenNameFailsOnTheFirstRunScreenWithTheServersMessageAndTheDatabaseIsKept()
        {
            // The name is taken first, and a row is added so the later asserts can show the failed
            // create left this database's data alone.
            DatabaseHelper.CreateNewDatabase(_Fixture.DataSource, false, _Fixture.UserID, _Fixture.Password, "Taken", string.Empty);
            using (var db = new DALIBuildings(ConnectionString("Taken")))
            {
                db.ControllerInfo.InsertOnSubmit(new ControllerInfo { SiteId = 1, ControllerId = 302, IPAddress = "127.0.0.111", Description = "kept" });
                db.SubmitChanges();
            }
            // as start-up makes them: the settings screen (MainViewModel.Initialise), then the first-run screen
            ProgramFactory.Initialise(new CompositionContainer(new TypeCatalog(typeof(View), typeof(MainViewModel),
                typeof(CreateDatabaseParamViewModel), typeof(DatabaseSettingsViewModel), typeof(DatabaseInitialisationViewModel))));
            // The result is not kept; the call only has to happen before the first-run screen is
            // made.
            ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>();
            var screen = ViewModelFactory.DefaultFactory.Get<DatabaseInitialisationViewModel>();

            // Create new database, the dialog filled in, Create
            screen.CreateNewDatabaseCommand.Execute(null);
            var dialog = ViewModelFactory.DefaultFactory.Get<CreateDatabaseParamViewModel>();
            dialog.ServerName = _Fixture.DataSource;
            dialog.NewDatabaseName = "Taken";
            dialog.IsIntegratedSecurity = false;
            dialog.Username = _Fixture.UserID;
            dialog.Password = _Fixture.Password;
            dialog.NewDatabaseFilePath = string.Empty;
            // Creation runs in the background, so the command returns before any outcome is known.
            dialog.CreateCommand.Execute(null);

            // Polls for up to 30 seconds until the screen has a status message, which marks the
            // end of the attempt.
            Assert.True(SpinWait.SpinUntil(() => !string.IsNullOrEmpty(screen.CurrentProgressStatus.Message), 30000));
            Assert.Equal(ActionStatus.Interrupted, screen.CurrentProgressStatus.Result);
            // (Mono's SqlException.Message repeats the server's message after it; the program shows it on Windows)
            Assert.StartsWith("Database 'Taken' already exists. Choose a different database name.", screen.CurrentProgressStatus.Message);
            // Row 302 and the 25 default actions are still there, so the existing database was
            // neither dropped nor recreated.
            using (var db = new DALIBuildings(ConnectionString("Taken")))
            {
                Assert.Equal("kept", db.ControllerInfo.Single(c => c.ControllerId == 302).Description);
                Assert.Equal(25, db.ActionInfo.Count());
            }
        }

        /// <summary>
        /// Same server and login as the fixture with only the catalog replaced; for example
        /// "NoSuchDatabase" gives a string whose Initial Catalog is NoSuchDatabase.
        /// </summary>
        private string ConnectionString(string database)
        {
            return new SqlConnectionStringBuilder(_Fixture.ConnectionString) { InitialCatalog = database }.ConnectionString;
        }

        /// <summary>
        /// The stream is closed by the using block once deserialization returns; callers get a
        /// fresh manifest object on each call.
        /// </summary>
        private static InstallManifest RetrieveInstallManifest()
        {
            using (var stream = typeof(DatabaseHelper).Assembly.GetManifestResourceStream(InstallPrefix + ".install.xml"))
            {
                return (InstallManifest)new XmlSerializer(typeof(InstallManifest)).Deserialize(stream);
            }
        }
    }
}
