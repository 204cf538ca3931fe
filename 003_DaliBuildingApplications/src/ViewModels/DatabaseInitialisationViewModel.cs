/*
 * Lets the user either create a new SQL Server database or point the application at an existing
 * one. Creation goes through a parameter dialog view model whose CreateCommand is redirected to
 * CreateNewDatabase here. That method validates the input, hides the dialog and, on a background
 * task, creates the database, stores its connection string, restarts a service and initialises the
 * main view model. Using an existing database hands over to the database settings view model,
 * preset to the local instance named in the registry, with its cancel command coming back to this
 * view.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.Data.SqlServer;
using Lorsalix.App.UI.WPF.Common;
using Dali.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Microsoft.Win32;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class DatabaseInitialisationViewModel : ActivatableViewModel<IDatabaseInitialisationView>, IHelpContextSensitiveViewModel
    {
        public int HelpContextId { get { return 20471; } }


        /// <summary>
        /// The three view models are resolved from ViewModelFactory once, in the constructor, and
        /// never replaced.
        /// </summary>
        private readonly CreateDatabaseParamViewModel _CreateDatabaseParamViewModel;
        private readonly MainViewModel _MainViewModel;
        private readonly DatabaseSettingsViewModel _DbSettingsViewModel;

        private ICommand _CreateNewDatabaseCommand;
        private ICommand _UseExistingDatabaseCommand;


        #region Constructor

        [ImportingConstructor]
        public DatabaseInitialisationViewModel(IDatabaseInitialisationView view)
            : base(view)
        {
            _CreateDatabaseParamViewModel = ViewModelFactory.DefaultFactory.Get<CreateDatabaseParamViewModel>();
            // Overrides the dialog's create command, so confirming the dialog runs
            // CreateNewDatabase on this view model.
            _CreateDatabaseParamViewModel.CreateCommand = new System.Waf.Applications.DelegateCommand(CreateNewDatabase);
            _MainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            _DbSettingsViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>();

        }

        #endregion

        #region Properties

        public ICommand CreateNewDatabaseCommand
        {
            get { return _CreateNewDatabaseCommand; }
            set
            {
                if (_CreateNewDatabaseCommand != value)
                {
                    _CreateNewDatabaseCommand = value;
                    RaisePropertyChanged(() => CreateNewDatabaseCommand);
                }
            }
        }

        public ICommand UseExistingDatabaseCommand
        {
            get { return _UseExistingDatabaseCommand; }
            set
            {
                if (_UseExistingDatabaseCommand != value)
                {
                    _UseExistingDatabaseCommand = value;
                    RaisePropertyChanged(() => UseExistingDatabaseCommand);
                }
            }
        }
        #endregion

        #region Logic

        protected override void WireCommands()
        {
            _CreateNewDatabaseCommand = new AppDelegateCommand(PromptCreateNewDatabase);
            _UseExistingDatabaseCommand = new AppDelegateCommand(UseExistingDatabase);
        }

        protected void PromptCreateNewDatabase()
        {
            if (_CreateDatabaseParamViewModel != null)
            {
                // Defaults the server to the local instance named in the registry, e.g. instance
                // X1 gives ".\X1"; a missing value leaves just ".\".
                _CreateDatabaseParamViewModel.ServerName = string.Format(@".\{0}", GetInstalledServerName()); 
                _CreateDatabaseParamViewModel.NewDatabaseName = string.Empty;
                _CreateDatabaseParamViewModel.IsIntegratedSecurity = true;
                _CreateDatabaseParamViewModel.Username = string.Empty;
                _CreateDatabaseParamViewModel.Password = string.Empty;

                // A file path kept from an earlier prompt is reused; only an empty one falls back
                // to the db subfolder of the base path.
                if (string.IsNullOrEmpty(_CreateDatabaseParamViewModel.NewDatabaseFilePath))
                {
                    _CreateDatabaseParamViewModel.NewDatabaseFilePath = string.Format(@"{0}\db", DaliHelper.GetBasePath());
                }

                _CreateDatabaseParamViewModel.ShowDialog(_MainViewModel.View, true);
            }
        }

        protected void CreateNewDatabase()
        {
            // Invalid input leaves the dialog showing and starts nothing.
            if (!_CreateDatabaseParamViewModel.ValidateUserInput())
                return;

            _CreateDatabaseParamViewModel.Hide();

            // Runs off the calling thread; creation, saving the config and initialising the main
            // view model happen in that order, and a failure in any step skips the steps after it.
            Task.Factory.StartNew(() =>
            {
                CurrentProgressStatus.StartProgressingAuto("Creating database..");
                try
                {
                    DatabaseHelper.CreateNewDatabase(
                                        _CreateDatabaseParamViewModel.ServerName,
                                        _CreateDatabaseParamViewModel.IsIntegratedSecurity,
                                        _CreateDatabaseParamViewModel.Username,
                                        _CreateDatabaseParamViewModel.Password,
                                        _CreateDatabaseParamViewModel.NewDatabaseName,
                                        _CreateDatabaseParamViewModel.NewDatabaseFilePath);

                    SaveDatabaseConfig();
                    CurrentProgressStatus.Complete("Database created successfully. Now you are ready to start your project.", ActionStatus.Complete);


                    MessageServiceHelper.DefaultService.ShowMessage("Database created successfully. Now you are ready to start your project.");

                    bool databaseServiceRunning;
                    _MainViewModel.InitDatabase(out databaseServiceRunning);
                    _MainViewModel.ActivateEmptyScreen();

                }
                catch (Lorsalix.App.Common.Exceptions.AppException ae)
                {
                    // An AppException is shown with its own message and not logged; any other
                    // exception is logged and reported with a generic message naming the server.
                    CurrentProgressStatus.Complete(ae.Message, ActionStatus.Interrupted);
                    MessageServiceHelper.DefaultService.ShowWarning(ae.Message);
                }
                catch (Exception ex)
                {
                    string message = string.Format("Fail to create new database: '{0}'.", _CreateDatabaseParamViewModel.ServerName);
                    AppLoggerService.DefaultService.Error(message, ex);
                    CurrentProgressStatus.Complete(message, ActionStatus.Interrupted);
                    MessageServiceHelper.DefaultService.ShowWarning(message);

                }
            });

        }

        protected string GetInstalledServerName()
        {
            // Registry.GetValue returns the empty default when the value name is absent and null
            // when the key is absent; a non-string value also becomes null through the as cast.
            return Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Lorsalix Integrated Systems\\DALIBuildings", "SQLServerInstanceName", string.Empty) as string;
        }

        protected void SaveDatabaseConfig()
        {
            // Builds the connection from the values entered in the dialog, stores its connection
            // string, then restarts the named scheduler service.
            var sqlConnectionInfo = new SqlServerConnectionInfo
            {
                ServerName = _CreateDatabaseParamViewModel.ServerName,
                DatabaseName = _CreateDatabaseParamViewModel.NewDatabaseName,
                IsIntegratedSecurity = _CreateDatabaseParamViewModel.IsIntegratedSecurity,
                UserName = _CreateDatabaseParamViewModel.Username,
                Password = _CreateDatabaseParamViewModel.Password
            };

            string newConnectionString = sqlConnectionInfo.GetConnectionString();
            DaliHelper.UpdateConnectionString(newConnectionString);
            DaliHelper.RestartService("DALIBuildingsScheduler.vNEW");
        }

        protected void UseExistingDatabase()
        {
            if (_DbSettingsViewModel != null)
            {
                // Activates the settings view, resets it to an integrated-security connection
                // string for the local instance, hides its create-new option and makes its cancel
                // re-activate this view.
                _DbSettingsViewModel.Activate();

                var sqlConnectionInfo = new SqlServerConnectionInfo
                {
                    ServerName = string.Format(@".\{0}", GetInstalledServerName()),
                    IsIntegratedSecurity = true,
                };

                string defaultConnectionString = sqlConnectionInfo.GetConnectionString();
                _DbSettingsViewModel.ResetConfiguration(defaultConnectionString);
                _DbSettingsViewModel.CanCreateNewDatabase = false;
                _DbSettingsViewModel.CancelCommand = new AppDelegateCommand(Activate);
            }
        }
        #endregion

    }
}
