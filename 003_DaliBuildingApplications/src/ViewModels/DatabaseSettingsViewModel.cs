/*
 * Backs the database connection settings screen. The server, database, login and password fields
 * and the ConfigString connection string are two views of one SqlConnectionStringBuilder: each
 * field setter writes its part into the builder, and the ConfigString setter parses a whole string
 * back into the fields. Apply and Save test the connection on a worker task, offer a schema
 * upgrade when the check asks for one, then store the string and reload the main view model's
 * database. Other commands list local SQL Server instances and a server's databases for the
 * drop-downs, create a new database from an embedded install manifest through a separate dialog
 * view model, and delete every controller record. _IsDirty and the snapshot in
 * _OriginalConfigString decide whether leaving asks before discarding edits, whether Apply writes
 * anything, and whether clearing is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;
using System.ComponentModel.Composition;
using Dali.Common;
using Dali.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Timers;
using System.Collections.ObjectModel;
using Lorsalix.App.Common;
using System.IO;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Lorsalix.App.UI.WPF.Helper;
using DaliBuilding.Applications.Common;
using Microsoft.SqlServer.Management.Smo;
using Lorsalix.App.Data.SqlServer;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported through MEF under its own type; the importing constructor receives the view, and
    /// the other view models come from ViewModelFactory.DefaultFactory.
    /// </summary>
    [Export]
    public class DatabaseSettingsViewModel:ActivatableViewModel<IDatabaseSettingsView>, IProgressTrackable
    {
        #region variables
        /// <summary>
        /// Set by every connection field setter and by ConfigString when the value actually
        /// changes. Cleared by ResetConfiguration and by DoApply once settings are saved or found
        /// unchanged. TryCancel reads it to decide whether to ask before discarding.
        /// </summary>
        protected bool _IsDirty;
        protected bool _IsAdvancedMode;
        protected bool _CanFindServers;
        protected bool _CanCreateNewDatabase;

        /// <summary>
        /// These five values mirror the parts held in _ConnectionStringBuilder. Each setter also
        /// writes into the builder, so the fields and ConfigString stay in step in both directions.
        /// </summary>
        protected String _ServerName;
        protected String _DatabaseName;
        protected bool _IsIntegratedSecurity;
        protected String _Username;
        protected String _Password;
        /// <summary>
        /// Snapshot of ConfigString taken by ResetConfiguration and after a successful save in
        /// DoApply; IsConfigStringChanged compares against it. Until one of those runs it is null,
        /// so any ConfigString, even an empty one, counts as changed.
        /// </summary>
        protected String _OriginalConfigString;

        protected ICommand _SaveCommand;
        protected ICommand _ApplyCommand;
        protected ICommand _HideCommand;
        protected ICommand _CancelCommand;
        protected ICommand _TestConnectionCommand;
        protected ICommand _FindServersCommand;
        protected ICommand _FindDatabasesCommand;
        protected ICommand _CreateNewDatabaseCommand;
        protected ICommand _ClearDatabaseCommand;

        /// <summary>
        /// One-shot timer that StartServerTimer creates anew on every FindServers call, so server
        /// enumeration runs on a timer thread rather than on the caller's thread.
        /// </summary>
        protected System.Timers.Timer _ServerTimer;
        /// <summary>
        /// Both option lists hold pairs whose key and value are the same name, ready for binding to
        /// drop-downs.
        /// </summary>
        protected ObservableCollection<KeyValuePair<String, String>> _LocalServerNamesOptions;
        protected ObservableCollection<KeyValuePair<String, String>> _SelectedServerDatabaseNamesOptions;
        /// <summary>
        /// The single holder of the connection string; ConfigString reads straight from it, and the
        /// field setters write their parts into it.
        /// </summary>
        protected SqlConnectionStringBuilder _ConnectionStringBuilder;

        protected MainViewModel _MainViewModel;
        /// <summary>
        /// Dialog view model that collects the new database name and file path; its CreateCommand
        /// is pointed at CreateNewDatabase in the constructor, which then reads the dialog's values
        /// back.
        /// </summary>
        protected CreateDatabaseParamViewModel _CreateDatabaseParamViewModel;

        /// <summary>
        /// Raised by OnAllControllerRemoved after DeleteExistingControllers has deleted every
        /// controller record without an exception.
        /// </summary>
        public event AllControllerRemovedHandler AllControllerRemoved;
        #endregion
        #region Constructor
        [ImportingConstructor]
        public DatabaseSettingsViewModel(IDatabaseSettingsView view)
            : base(view)
        {
            CurrentProgressStatus = new Lorsalix.App.Common.ProgressStatus();
            _ConnectionStringBuilder = new SqlConnectionStringBuilder();
            _LocalServerNamesOptions = new ObservableCollection<KeyValuePair<string, string>>();
            // The database list is a SimpleAsyncObservableCollection and is filled in place from a
            // worker task by RefreshListOfDatabases, whereas the server list is a plain collection
            // that RefreshListOfServers replaces on the dispatcher.
            _SelectedServerDatabaseNamesOptions = new SimpleAsyncObservableCollection<KeyValuePair<string, string>>();

            // Replacing the create dialog's CreateCommand below means its confirm action runs
            // CreateNewDatabase on this instance instead of the dialog's own handler.
            _MainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();

            _CreateDatabaseParamViewModel = ViewModelFactory.DefaultFactory.Get<CreateDatabaseParamViewModel>();
            //Re-wire the create command
            _CreateDatabaseParamViewModel.CreateCommand = new DelegateCommand(CreateNewDatabase);
        }
        #endregion
        #region Properties

        public override bool IsInTreeView
        {
            get
            {
                return false;
            }
        }

        public bool IsAdvancedMode
        {
            get { return _IsAdvancedMode; }
            set
            {
                if (_IsAdvancedMode != value)
                {
                    _IsAdvancedMode = value;
                    base.RaisePropertyChanged(() => IsAdvancedMode);
                }
            }
        }

        public bool CanFindServers
        {
            get { return _CanFindServers; }
            set
            {
                if (_CanFindServers != value)
                {
                    _CanFindServers = value;
                    base.RaisePropertyChanged(() => CanFindServers);
                }
            }
        }

        public bool CanCreateNewDatabase
        {
            get { return _CanCreateNewDatabase; }
            set
            {
                if (_CanCreateNewDatabase != value)
                {
                    _CanCreateNewDatabase = value;
                    base.RaisePropertyChanged(() => CanCreateNewDatabase);
                }
            }
        }

        /// <summary>
        /// Copies the value into the builder's DataSource and raises ConfigString so a bound full
        /// connection string follows as the server is typed; a value equal to the current one
        /// changes nothing and leaves _IsDirty as it is.
        /// </summary>
        public String ServerName
        {
            get { return _ServerName; }
            set
            {
                if (_ServerName != value)
                {
                    _ServerName = value;
                    base.RaisePropertyChanged(() => ServerName);

                    _ConnectionStringBuilder.DataSource = _ServerName;
                    base.RaisePropertyChanged(() => ConfigString);
                    _IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Besides updating InitialCatalog, the name is added to the database options, so a name
        /// loaded from a connection string or set by CreateNewDatabase shows in the list before the
        /// server's databases are fetched.
        /// </summary>
        public String DatabaseName
        {
            get { return _DatabaseName; }
            set
            {
                if (_DatabaseName != value)
                {
                    _DatabaseName = value;
                    base.RaisePropertyChanged(() => DatabaseName);

                    _ConnectionStringBuilder.InitialCatalog = _DatabaseName;
                    base.RaisePropertyChanged(() => ConfigString);

                    //add database to options
                    AddDatabaseNameToOptionList(_DatabaseName);
                    _IsDirty = true;
                }
            }
        }

        /// <summary>
        /// When this is true, ValidateConnectionString accepts an empty Username; when false, a
        /// username is required before databases can be listed or created.
        /// </summary>
        public bool IsIntegratedSecurity
        {
            get { return _IsIntegratedSecurity; }
            set
            {
                if (_IsIntegratedSecurity != value)
                {
                    _IsIntegratedSecurity = value;
                    base.RaisePropertyChanged(() => IsIntegratedSecurity);

                    _ConnectionStringBuilder.IntegratedSecurity = _IsIntegratedSecurity;
                    base.RaisePropertyChanged(() => ConfigString);
                    _IsDirty = true;
                }
            }
        }

        public String Username
        {
            get { return _Username; }
            set
            {
                if (_Username != value)
                {
                    _Username = value;
                    base.RaisePropertyChanged(() => Username);

                    _ConnectionStringBuilder.UserID = _Username;
                    base.RaisePropertyChanged(() => ConfigString);
                    _IsDirty = true;
                }
            }
        }

        /// <summary>
        /// The password goes into the builder, so it becomes part of ConfigString and of what
        /// DoApply stores.
        /// </summary>
        public String Password
        {
            get { return _Password; }
            set
            {
                if (_Password != value)
                {
                    _Password = value;
                    base.RaisePropertyChanged(() => Password);

                    _ConnectionStringBuilder.Password = _Password;
                    base.RaisePropertyChanged(() => ConfigString);
                    _IsDirty = true;
                }
            }
        }

        /// <summary>
        /// WireCommands fills these command properties through their backing fields, so no change
        /// notification fires then; CancelCommand is the one that WireCommands and PreActivate
        /// assign through its setter.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    base.RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        public ICommand ApplyCommand
        {
            get { return _ApplyCommand; }
            set
            {
                if (_ApplyCommand != value)
                {
                    _ApplyCommand = value;
                    base.RaisePropertyChanged(() => ApplyCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    base.RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public ICommand TestConnectionCommand
        {
            get { return _TestConnectionCommand; }
            set
            {
                if (_TestConnectionCommand != value)
                {
                    _TestConnectionCommand = value;
                    base.RaisePropertyChanged(() => TestConnectionCommand);
                }
            }
        }

        public ICommand FindServersCommand
        {
            get { return _FindServersCommand; }
            set
            {
                if (_FindServersCommand != value)
                {
                    _FindServersCommand = value;
                    base.RaisePropertyChanged(() => FindServersCommand);
                }
            }
        }

        public ICommand FindDatabasesCommand
        {
            get { return _FindDatabasesCommand; }
            set
            {
                if (_FindDatabasesCommand != value)
                {
                    _FindDatabasesCommand = value;
                    base.RaisePropertyChanged(() => FindDatabasesCommand);
                }
            }
        }

        public ICommand CreateNewDatabaseCommand
        {
            get { return _CreateNewDatabaseCommand; }
            set
            {
                if (_CreateNewDatabaseCommand != value)
                {
                    _CreateNewDatabaseCommand = value;
                    base.RaisePropertyChanged(() => CreateNewDatabaseCommand);
                }
            }
        }

        public ICommand ClearDatabaseCommand
        {
            get { return _ClearDatabaseCommand; }
            set
            {
                if (_ClearDatabaseCommand != value)
                {
                    _ClearDatabaseCommand = value;
                    base.RaisePropertyChanged(() => ClearDatabaseCommand);
                }
            }
        }

        /// <summary>
        /// RefreshListOfServers replaces this collection through the field and raises the change
        /// itself, so a binding has to follow the property rather than keep the earlier instance.
        /// </summary>
        public ObservableCollection<KeyValuePair<String, String>> LocalServerNamesOptions
        {
            get { return _LocalServerNamesOptions; }
            set
            {
                if (_LocalServerNamesOptions != value)
                {
                    _LocalServerNamesOptions = value;
                    base.RaisePropertyChanged(() => LocalServerNamesOptions);
                }
            }
        }

        public ObservableCollection<KeyValuePair<String, String>> SelectedServerDatabaseNamesOptions
        {
            get { return _SelectedServerDatabaseNamesOptions; }
            set
            {
                if (_SelectedServerDatabaseNamesOptions != value)
                {
                    _SelectedServerDatabaseNamesOptions = value;
                    base.RaisePropertyChanged(() => SelectedServerDatabaseNamesOptions);
                }
            }
        }

        /// <summary>
        /// Reading returns the builder's rendering of its parts. Setting parses the whole string
        /// into the builder, where a malformed string throws ArgumentException from
        /// SqlConnectionStringBuilder, and then ExtractBuilder spreads the parsed parts into the
        /// field properties.
        /// </summary>
        public String ConfigString
        {
            get { return _ConnectionStringBuilder.ConnectionString; }
            set
            {
                if (_ConnectionStringBuilder.ConnectionString != value)
                {
                    _ConnectionStringBuilder.ConnectionString = value;
                    base.RaisePropertyChanged(() => ConfigString);
                    _IsDirty = true;
                    // Each property that ExtractBuilder sets compares against its own field, so
                    // only parts that differ from the previous values raise notifications and
                    // write back into the builder.
                    ExtractBuilder();
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison of the current builder string with the snapshot taken
        /// at the last reset or save.
        /// </summary>
        protected bool IsConfigStringChanged
        {
            get { return _OriginalConfigString != ConfigString; }
        }

        #endregion

        #region Functions
        #region Command handlers
        /// <summary>
        /// The create-database command only opens the dialog; creation itself runs through the
        /// dialog's CreateCommand. PreActivate reads _HideCommand from here to point Cancel back at
        /// it on each activation.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(Save);
            _ApplyCommand = new DelegateCommand(Apply);
            _HideCommand = new DelegateCommand(Hide);
            _TestConnectionCommand = new DelegateCommand(DoTestConnection);
            _FindServersCommand = new DelegateCommand(FindServers);
            _FindDatabasesCommand = new DelegateCommand(StartRefreshListOfDatabases);
            _CreateNewDatabaseCommand = new DelegateCommand(PromptCreateNewDatabase);
            _ClearDatabaseCommand = new DelegateCommand(ClearDatabase);

            CancelCommand = _HideCommand;   //default behaviour
        }

        /// <summary>
        /// Runs DoApply on a worker task and hides the screen only when it returns true, so a
        /// failed test, a declined upgrade or a failed save leaves the screen open. After DoApply's
        /// first branch succeeds, _IsDirty is false, so Hide's TryCancel closes without asking.
        /// </summary>
        protected void Save()
        {
            Task.Factory.StartNew(() =>
                {
                    if (DoApply())
                    {
                        //Hide current dialog
                        Hide();
                    }
                });
        }

        /// <summary>
        /// The same save path as Save without hiding, run on a worker task so the screen is not
        /// held while the connection is tested.
        /// </summary>
        protected void Apply()
        {
            Task.Factory.StartNew(() =>
                {
                    DoApply();
                });
        }

        /// <summary>
        /// Returns true when the settings were saved, were already saved, or an upgrade succeeded.
        /// Example: the user points the server at an old-schema database; TestConnection fails with
        /// shouldUpgradeDatabase true, the user accepts the upgrade, IsConfigStringChanged is still
        /// true so DoApply runs again, the retest passes and the string is saved.
        /// </summary>
        protected bool DoApply()
        {
            bool result = false;
            bool shouldUpgradeDatabase;

            //Test connection before applying the changes
            var testPassed = TestConnection(false, out shouldUpgradeDatabase);

            //Apply changes when database found
            //Apply changes when tests failed because shouldUpgradeDatabase is true, all will proceed come the update scenario
            if ((testPassed))
            {
                // Only a string that differs from the snapshot is written; otherwise the method
                // succeeds without writing and still clears _IsDirty.
                if (IsConfigStringChanged)
                {
                    try
                    {
                        CurrentProgressStatus.StartProgressingAuto("Saving changes..");
                        DaliHelper.UpdateConnectionString(ConfigString);

                        // Restart buildingsmanager if possible to make it use the new connection string
                        try
                        {
                            // A failure here is only logged, so the save still counts as
                            // successful and the outer catch is not reached.
                            DaliHelper.RestartService("DALIBuildingsScheduler.vNEW");
                        }
                        catch (Exception ex)
                        {
                            DaliLogger.Error("Error updating BMScheduler config.", ex);
                        }

                        result = true;
                        CurrentProgressStatus.Complete("Database settings updated.", ActionStatus.Success);
                        //set driver after db settings saved
                        _OriginalConfigString = ConfigString;
                        // The snapshot was taken just before this call, so IsConfigStringChanged
                        // is already false while the main view model reloads with the new
                        // settings.
                        _MainViewModel.ReInitDatabase();
                        _IsDirty = false;
                    }
                    catch (Exception ex)
                    {
                        // A throw from UpdateConnectionString or ReInitDatabase lands here; result
                        // stays false and _IsDirty is untouched, so Save keeps the screen open and
                        // the change stays pending.
                        DaliLogger.Error("Error updating app.config.", ex);
                        CurrentProgressStatus.Complete("Failed to save database settings.", ActionStatus.Failed);
                        MessageServiceHelper.DefaultService.ShowError("Failed to save database settings.");
                    }
                }
                else 
                { 
                    //no paramaeter change but still need to set to false because maybe tested config change 
                    _IsDirty = false;
                    result = true;
                }
            }
            else if (shouldUpgradeDatabase && PromptToUpgrade())
            {
                if (IsConfigStringChanged)
                {
                    // The recursive call retests the connection; if the retest again reports an
                    // old schema, the user is asked about the upgrade a second time.
                    return DoApply();
                }
                else
                {
                    // The settings were already stored, so only the main view model's database is
                    // reloaded after the upgrade.
                    _MainViewModel.ReInitDatabase();
                    return true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when nothing was edited or the user agrees to discard. It does not roll the
        /// fields back to the snapshot, so discarded edits remain in the properties until
        /// ResetConfiguration or a new ConfigString replaces them.
        /// </summary>
        protected bool TryCancel()
        {
            if (_IsDirty)
            {
                var cancelConfirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(base.ViewCore, "Data is modified. Discard all changes?");
                if (!cancelConfirmed)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Goes back to the previous view only when TryCancel allows it; a declined discard keeps
        /// the screen as it is.
        /// </summary>
        protected void Hide()
        {
            bool performHide = TryCancel();
            if (performHide)
            {
                base.ActivatePrevious(true);
            }
        }

        /// <summary>
        /// Returns TryCancel's answer, so declining to discard edits makes this return false.
        /// </summary>
        public override bool PreDeactivate()
        {
            return this.TryCancel();
        }
        #endregion

        //This function is called when user modify through gui supported component or call DatabaseSettingPrompt.ShowDialog
        public void ResetConfiguration(String connectionString)
        {
            // Setting ConfigString fills the fields and marks the screen dirty, so the snapshot
            // and the dirty flag must be reset after it, not before.
            ConfigString = connectionString;
            _OriginalConfigString = ConfigString;
            _IsDirty = false;
        }

        /// <summary>
        /// Tests with a success message and, when the only problem is an old schema, offers the
        /// upgrade. Nothing is saved here, even if the upgrade succeeds.
        /// </summary>
        protected void DoTestConnection()
        {
            Task.Factory.StartNew(() =>
                {
                    //To check whether this is a new database
                    bool shouldUpgradeDatabase;
                    //test connection with show success message param as true
                    if (!TestConnection(true, out shouldUpgradeDatabase))
                    {
                        //prompt to upgrade if test connection is false because of shouldUpgradeDatabse is true
                        if (shouldUpgradeDatabase)
                        {
                            PromptToUpgrade();
                        }
                    }
                });
        }

        /// <summary>
        /// Returns true only when the server accepts the connection and DatabaseHelper.Check
        /// passes. Progress is completed on every path, and errors are shown here except for a
        /// failed check that asks for an upgrade, where the caller decides whether to prompt.
        /// </summary>
        protected bool TestConnection(bool showSuccessMessage, out bool shouldUpgradeDatabase)
        {
            CurrentProgressStatus.StartProgressingAuto("Testing Connection..");
            // Assigned first, so callers see false when opening the connection throws before Check
            // runs.
            shouldUpgradeDatabase = false;

            //test connection from connection string
            try
            {
                //try to check connection
                using (SqlConnection connection = new SqlConnection(ConfigString))
                {
                    // Opening and closing the connection confirms the server and login are
                    // reachable before Check is handed ConfigString.
                    connection.Open();
                    connection.Close();
                }

                //if pass, then check schema
                String message;
                var connectionCheckPassed = Common.DatabaseHelper.Check(ConfigString, out message, out shouldUpgradeDatabase);

                //success
                CurrentProgressStatus.Complete(ActionStatus.Success);

                if (connectionCheckPassed)
                {
                    //Show success message for external use
                    if (showSuccessMessage)
                    {
                        MessageServiceHelper.DefaultService.ShowMessage("Test Connection successful.");
                    }

                    return true;
                }
                else
                {
                    String warning = String.Format("Test Connection failed.{0}{0} Error Message: {1}",
                                        Environment.NewLine, message);

                    // With an upgrade pending, the error is suppressed because DoApply and
                    // DoTestConnection follow up with PromptToUpgrade instead.
                    if (!shouldUpgradeDatabase)
                    {
                        MessageServiceHelper.DefaultService.ShowError(warning);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                //fail
                CurrentProgressStatus.Complete(ActionStatus.Success);

                // SqlException text comes from SQLServerHelper.GetErrorMessage with the builder
                // passed in; any other exception gets a bare failure message.
                String fail = String.Format("Test Connection failed.{0}{0} Error Message: {1}",
                    Environment.NewLine, SQLServerHelper.GetErrorMessage(sqlEx, _ConnectionStringBuilder));
                MessageServiceHelper.DefaultService.ShowError(fail);
            }
            catch (Exception)
            {
                //fail
                CurrentProgressStatus.Complete(ActionStatus.Success);
                MessageServiceHelper.DefaultService.ShowError("Test Connection failed.");
            }

            return false;
        }

        /// <summary>
        /// Each assignment goes through the public setter, so every changed part raises its own
        /// notification, writes back into the builder and sets _IsDirty. A part missing from the
        /// parsed string comes back as the builder's default, for example an empty DataSource or
        /// IntegratedSecurity false.
        /// </summary>
        protected void ExtractBuilder()
        {
            //Extrat out details from provided connection string, so that alternative input can be served
            this.ServerName = _ConnectionStringBuilder.DataSource;
            this.DatabaseName = _ConnectionStringBuilder.InitialCatalog;
            this.IsIntegratedSecurity = _ConnectionStringBuilder.IntegratedSecurity;
            this.Username = _ConnectionStringBuilder.UserID;
            this.Password = _ConnectionStringBuilder.Password;
        }

        /// <summary>
        /// Does not enumerate directly; it arms StartServerTimer so the search starts about 100 ms
        /// later on a timer thread.
        /// </summary>
        protected void FindServers()
        {
            StartServerTimer();
        }

        /// <summary>
        /// Opens the create dialog with an empty name; the overload below is also used to reopen it
        /// with a previous name.
        /// </summary>
        protected void PromptCreateNewDatabase()
        {
            PromptCreateNewDatabase(String.Empty);
        }

        /// <summary>
        /// CreateNewDatabase also calls this to reopen the dialog with the name that failed. It
        /// returns silently after ValidateConnectionString has shown its error.
        /// </summary>
        protected void PromptCreateNewDatabase(String newDatabaseName)
        {
            if (!ValidateConnectionString())
            {
                return;
            }

            if (_CreateDatabaseParamViewModel != null)
            {
                // The dialog gets the server and login currently being edited, not the stored
                // ones, so a database can be created before Apply.
                _CreateDatabaseParamViewModel.ServerName = _ServerName;
                _CreateDatabaseParamViewModel.NewDatabaseName = newDatabaseName;
                _CreateDatabaseParamViewModel.IsIntegratedSecurity = _IsIntegratedSecurity;
                _CreateDatabaseParamViewModel.Username = _Username;
                _CreateDatabaseParamViewModel.Password = _Password;

                // A path the dialog already holds from an earlier attempt is kept; only an empty
                // one gets the default db folder under GetBasePath, for example C:\App becoming
                // C:\App\db.
                if (String.IsNullOrEmpty(_CreateDatabaseParamViewModel.NewDatabaseFilePath))
                {
                    _CreateDatabaseParamViewModel.NewDatabaseFilePath = Dali.Common.DaliHelper.GetBasePath() + @"\db";
                }
                _CreateDatabaseParamViewModel.ShowDialog(_MainViewModel.View, false);
            }
        }

        /// <summary>
        /// Validate username or password is provided when not integrated security
        /// </summary>
        /// <param name="promptWarning"></param>
        /// <returns></returns>
        protected bool ValidateConnectionString(bool promptWarning = true)
        {
            // Only the username is required, so an empty password passes. With integrated security
            // the check passes whatever the username holds.
            if (!_IsIntegratedSecurity && String.IsNullOrEmpty(_Username))
            {
                if (promptWarning)
                {
                    MessageServiceHelper.DefaultService.ShowError("Invalid login specified. Please use 'Integrated Security' or provide a username.");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Invalid dialog input returns before the dialog is hidden, so the user stays in it to
        /// correct the values. After that the work runs on a worker task, and any failure reopens
        /// the dialog.
        /// </summary>
        protected void CreateNewDatabase()
        {
            if (!_CreateDatabaseParamViewModel.ValidateUserInput())
            {
                return;
            }

            //close the create database prompt view
            _CreateDatabaseParamViewModel.Hide();

            System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    bool createSuccessful = false;
                    CurrentProgressStatus.StartProgressingAuto("Creating database..");

                    try
                    {
                        Lorsalix.App.Common.Update.InstallManifest installManifest = RetrieveInstallManifest();
                        if (installManifest != null)
                        {
                            // The manifest's resource provider is replaced by one that reads
                            // embedded resources under the install namespace, the same prefix from
                            // which RetrieveInstallManifest reads install.xml.
                            installManifest.ResourceProvider = new Lorsalix.App.Common.Update.EmbeddedManifestResourceProvider("DaliBuilding.Applications.Resources.db.install", System.Reflection.Assembly.GetExecutingAssembly());

                            //Prepare for a create
                            Lorsalix.App.Data.SqlServer.SqlServerQueryManager queryManager = new Lorsalix.App.Data.SqlServer.SqlServerQueryManager();
                            // No DatabaseName is set here because the database does not exist yet;
                            // it is filled in after creation, before PopulateDefaultData.
                            Lorsalix.App.Data.SqlServer.SqlServerConnectionInfo connectionInfo = new Lorsalix.App.Data.SqlServer.SqlServerConnectionInfo
                            {
                                ServerName = _ServerName,
                                IsIntegratedSecurity = _IsIntegratedSecurity,
                                UserName = _Username,
                                Password = _Password
                            };

                            Lorsalix.App.Data.SqlServer.SqlDatabaseConstructor databaseConstructor = new SqlDatabaseConstructor(queryManager);

                            if (databaseConstructor.CreateLatestDatabase(connectionInfo, _CreateDatabaseParamViewModel.NewDatabaseName,
                                _CreateDatabaseParamViewModel.NewDatabaseFilePath, installManifest))
                            {
                                //just created database object, but required for default setting
                                connectionInfo.DatabaseName = _CreateDatabaseParamViewModel.NewDatabaseName;

                                Common.DatabaseHelper.PopulateDefaultData(queryManager, connectionInfo);

                                // Assigning the property puts the new name into ConfigString and
                                // the option list and sets _IsDirty; the setting is not stored
                                // until Apply or Save.
                                DatabaseName = _CreateDatabaseParamViewModel.NewDatabaseName;
                                CurrentProgressStatus.Complete("Database created successfully.", ActionStatus.Success);

                                MessageServiceHelper.DefaultService.ShowMessage("Database successfully created.");
                                createSuccessful = true;
                            }
                            else
                            {
                                CurrentProgressStatus.Complete("Failed to create database.", ActionStatus.Failed);
                                MessageServiceHelper.DefaultService.ShowError("Failed to create database.");
                            }
                        }
                        else
                        {
                            CurrentProgressStatus.Complete("Failed to create database.", ActionStatus.Failed);
                            MessageServiceHelper.DefaultService.ShowError("Failed to create database. Install information can not be retrieved.");
                        }
                    }
                    catch (Lorsalix.App.Common.Exceptions.AppException ex)
                    {
                        // AppException messages are shown to the user as they are, while other
                        // exceptions are logged and replaced by a generic message.
                        MessageServiceHelper.DefaultService.ShowError(ex.Message);
                        CurrentProgressStatus.Complete("Fail to create database.", ActionStatus.Failed);
                    }
                    catch (Exception e)
                    {
                        String errorMessage = "Fail to create database.";
                        DaliLogger.Error(errorMessage, e);

                        MessageServiceHelper.DefaultService.ShowError(errorMessage);
                        CurrentProgressStatus.Complete(errorMessage, ActionStatus.Failed);
                    }

                    //create successful failed, prompt back to CreateDatabase
                    if (!createSuccessful)
                    {
                        //go back to createdatabase view
                        CommandHelper.Execute(() =>
                        {
                            // The name is read inside the callback, and PromptCreateNewDatabase
                            // copies the current server and login into the dialog again while
                            // keeping its file path.
                            String original = _CreateDatabaseParamViewModel.NewDatabaseName;
                            PromptCreateNewDatabase(original);
                        });
                    }
                });
        }

        /// <summary>
        /// Returns true only when the user agrees and ProceedUpgrade succeeds. A decline, a missing
        /// manifest, no available upgrade path, a declined warning or an exception all return
        /// false. DoApply and DoTestConnection both call it after TestConnection reports an old
        /// schema.
        /// </summary>
        public bool PromptToUpgrade(bool autoReloadDatabase = true)
        {
            //Prompt upgrade
            String promptToUpgrade = String.Format("Old database version detected. You have to upgrade this database to be compatible with the current software version. {0}{0}Proceed to upgrade?",
                Environment.NewLine);
            var proceedToUpgrade = MessageServiceHelper.DefaultService.ShowYesNoQuestion(promptToUpgrade);
            if (proceedToUpgrade)
            {
                try
                {
                    CurrentProgressStatus.StartProgressingAuto("Preparing to upgrade database..");
                    //Get upgrade manifest from assembly
                    Lorsalix.App.Common.Update.UpgradeManifest upgradeManifest = RetrieveUpgradeManifest();
                    if (upgradeManifest != null)
                    {
                        //Reset the embedded provider instance
                        upgradeManifest.ResourceProvider = new Lorsalix.App.Common.Update.EmbeddedManifestResourceProvider("DaliBuilding.Applications.Resources.db.upgrade", System.Reflection.Assembly.GetExecutingAssembly());

                        // The current version is read from the database named by the edited
                        // ConfigString, and the target is the newest version the manifest lists;
                        // CheckIsUpgradeAvailable decides whether that step is possible and may
                        // return a warning.
                        String fromVersion = Common.DatabaseHelper.GetDatabaseVersion(ConfigString);
                        String toVersion = upgradeManifest.GetLatestVersion();

                        String warning;
                        if (upgradeManifest.CheckIsUpgradeAvailable(fromVersion, toVersion, out warning))
                        {
                            //Warn if there is
                            bool proceedAfterWarning = true;
                            // An empty warning skips the extra question and goes straight to the
                            // upgrade.
                            if (!String.IsNullOrEmpty(warning))
                            {
                                String promptWarning = String.Format("Before proceeding to upgrade. Please note the following warning: {0}{0}{1}{0}{0}Continue to upgrade?",
                                    Environment.NewLine, warning);

                                proceedAfterWarning = MessageServiceHelper.DefaultService.ShowYesNoQuestion(promptWarning);
                            }

                            if (proceedAfterWarning)
                            {
                                return ProceedUpgrade(fromVersion, toVersion, upgradeManifest);
                            }
                            else
                            {
                                //User cancel on warning
                                CurrentProgressStatus.Complete("Upgrade database cancelled by user.", ActionStatus.Failed);
                            }
                        }
                    }
                    else
                    {
                        CurrentProgressStatus.Complete("Failed to upgrade database.", ActionStatus.Failed);
                        MessageServiceHelper.DefaultService.ShowError("Failed to upgrade database. Upgrade information can not be retrieved.");
                    }
                }
                catch (Lorsalix.App.Common.Exceptions.AppException ex)
                {
                    MessageServiceHelper.DefaultService.ShowError(ex.Message);
                    CurrentProgressStatus.Complete("Fail to upgrade database.", ActionStatus.Failed);
                }
                catch (Exception e)
                {
                    // Unlike the other failure paths, an unexpected exception completes the
                    // progress with ActionStatus.Error rather than Failed.
                    DaliLogger.Error("Fail to upgrade database", e);

                    MessageServiceHelper.DefaultService.ShowError("Fail to upgrade database.");
                    CurrentProgressStatus.Complete("Fail to upgrade database.", ActionStatus.Error);
                }
            }

            //Proceed upgrade unsucessfully or not proceed upgrade at all
            return false;
        }

        /// <summary>
        /// Deserializes install.xml from this assembly's embedded resources and returns null when
        /// the resource is absent, which CreateNewDatabase reports as missing install information.
        /// The using block disposes the stream on both paths.
        /// </summary>
        protected Lorsalix.App.Common.Update.InstallManifest RetrieveInstallManifest()
        {
            //Load from the embedded resource
            XmlSerializer manifestSerializer = new XmlSerializer(typeof(Lorsalix.App.Common.Update.InstallManifest));
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("DaliBuilding.Applications.Resources.db.install.install.xml"))
            {
                if (stream != null)
                {
                    return manifestSerializer.Deserialize(stream) as Lorsalix.App.Common.Update.InstallManifest;
                }
            }

            return null;
        }

        /// <summary>
        /// Works the same as RetrieveInstallManifest, but for upgrade.xml; a null result makes
        /// PromptToUpgrade report that upgrade information cannot be retrieved.
        /// </summary>
        protected Lorsalix.App.Common.Update.UpgradeManifest RetrieveUpgradeManifest()
        {
            //Load from the embedded resource
            XmlSerializer manifestSerializer = new XmlSerializer(typeof(Lorsalix.App.Common.Update.UpgradeManifest));
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("DaliBuilding.Applications.Resources.db.upgrade.upgrade.xml"))
            {
                if (stream != null)
                {
                    return manifestSerializer.Deserialize(stream) as Lorsalix.App.Common.Update.UpgradeManifest;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds connection info from the fields being edited, including DatabaseName, and reports
        /// the outcome both in the progress status and in a message box.
        /// </summary>
        protected bool ProceedUpgrade(String fromVersion, String toVersion, Lorsalix.App.Common.Update.UpgradeManifest manifest)
        {
            //Prepare for an upgrade
            Lorsalix.App.Data.SqlServer.SqlServerQueryManager queryManager = new Lorsalix.App.Data.SqlServer.SqlServerQueryManager();
            Lorsalix.App.Data.SqlServer.SqlServerConnectionInfo connectionInfo = new Lorsalix.App.Data.SqlServer.SqlServerConnectionInfo
            {
                ServerName = _ServerName,
                DatabaseName = _DatabaseName,
                IsIntegratedSecurity = _IsIntegratedSecurity,
                UserName = _Username,
                Password = _Password
            };

            Lorsalix.App.Data.SqlServer.SqlDatabaseConstructor databaseConstructor = new SqlDatabaseConstructor(queryManager);

            if (databaseConstructor.UpgradeDatabaseToLatest(connectionInfo, fromVersion, manifest))
            {
                CurrentProgressStatus.Complete("Database upgraded successfully.", ActionStatus.Success);
                MessageServiceHelper.DefaultService.ShowMessage("Database successfully upgraded.");
                return true;
            }
            else
            {
                CurrentProgressStatus.Complete("Failed to upgrade database.", ActionStatus.Failed);
                MessageServiceHelper.DefaultService.ShowError("Failed to upgrade database.");
                return false;
            }
        }

        /// <summary>
        /// On each activation the find and create options are enabled and Cancel is pointed back at
        /// _HideCommand, which WireCommands creates.
        /// </summary>
        public override void PreActivate()
        {
            base.PreActivate();

            CanCreateNewDatabase = true;
            CanFindServers = true;
            CancelCommand = _HideCommand;
        }

        public override void PostActivate()
        {
            base.PostActivate();
        }

        /// <summary>
        /// AutoReset false makes the timer fire once after 100 ms. Each call creates a fresh timer
        /// and overwrites the field.
        /// </summary>
        private void StartServerTimer()
        {
            //after a while, start refresh list of servers, discouraging blocking the dialog view
            _ServerTimer = new System.Timers.Timer();
            _ServerTimer.Interval = 100;
            _ServerTimer.AutoReset = false;
            _ServerTimer.Elapsed += new ElapsedEventHandler(HandleServerTimerElapsed);
            _ServerTimer.Start();
        }

        private void HandleServerTimerElapsed(object sender, ElapsedEventArgs args)
        {
            _ServerTimer.Stop();

            RefreshListOfServersWithProgress();
        }

        /// <summary>
        /// The finally block completes the progress on every path, including when
        /// RefreshListOfServers returns early after logging.
        /// </summary>
        protected void RefreshListOfServersWithProgress()
        {
            try
            {
                CurrentProgressStatus.StartProgressingAuto("Finding local servers..");
                RefreshListOfServers();
            }
            finally
            {
                CurrentProgressStatus.Complete("Finding local servers finished.", ActionStatus.Success);
            }
        }

        /// <summary>
        /// Runs on the timer thread, and only the collection rebuild is sent to the dispatcher.
        /// Failures leave the previous list in place; only InvalidOperationException tells the
        /// user, pointing at the SQL Server Browser service.
        /// </summary>
        protected void RefreshListOfServers()
        {
            //Retrieve local servers
            IList<string> servers = null;
            try
            {
                servers = SQLServerHelper.GetLocalServerNames();
            }
            catch (FailedOperationException ex)
            {
                DaliLogger.Error("Failed to get server names: " + ex.Message, ex);
                return;
            }
            catch (InvalidOperationException ex)
            {
                DaliLogger.Error("Failed to get server names: " + ex.Message, ex);
                MessageServiceHelper.DefaultService.ShowError("Unable to retrieve server names.  Is the 'SQL Server Browser' service running?");
                return;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Failed to get server names: " + ex.Message, ex);
                return;
            }

            //Copy to options for gui
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // A new collection is built and the property change is raised here, because the
                // field is assigned directly rather than through the setter.
                _LocalServerNamesOptions = new ObservableCollection<KeyValuePair<string, string>>();
                foreach (String serverName in servers)
                {
                    //add the name of server string as key-value pair
                    _LocalServerNamesOptions.Add(new KeyValuePair<string, string>(serverName, serverName));
                }

                base.RaisePropertyChanged(() => LocalServerNamesOptions);
            }));
        }

        /// <summary>
        /// Does nothing without a server name, or without a username when integrated security is
        /// off. ValidateConnectionString is called with promptWarning false, so no message appears.
        /// </summary>
        protected void StartRefreshListOfDatabases()
        {
            if (String.IsNullOrEmpty(_ServerName) || !ValidateConnectionString(false))
            {
                return;
            }

            Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus.StartProgressingAuto("Finding database names..");
                    bool completed = RefreshListOfDatabases();
                    if (completed)
                    {
                        CurrentProgressStatus.Complete("Find database names completed.", ActionStatus.Success);
                    }
                    else
                    {
                        CurrentProgressStatus.Complete("Find database names failed.", ActionStatus.Error);
                    }
                });
        }

        /// <summary>
        /// Only _ServerName is passed to GetDatabaseNames, so the login being edited is not part of
        /// this call. Names are sorted with the default string comparer before they are copied in,
        /// and the method returns false after logging any exception.
        /// </summary>
        protected bool RefreshListOfDatabases()
        {
            try
            {
                List<String> databaseNames = Common.DatabaseHelper
                    .GetDatabaseNames(_ServerName).OrderBy(name => name).ToList();

                //Copy to options for gui
                _SelectedServerDatabaseNamesOptions.Clear();
                // The list was cleared first, so a name added earlier by
                // AddDatabaseNameToOptionList disappears unless the server returns it.
                foreach (String databaseName in databaseNames)
                {
                    //add the name of database string as key-value pair
                    _SelectedServerDatabaseNamesOptions.Add(new KeyValuePair<string, string>(databaseName, databaseName));
                }

                base.RaisePropertyChanged(() => SelectedServerDatabaseNamesOptions);

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Fail to refresh database names.", ex);
            }

            return false;
        }

        /// <summary>
        /// Refuses while the edited string differs from the snapshot, so clearing only runs when
        /// the screen matches the last applied or reset settings. After the yes/no confirmation, a
        /// single worker task empties the comm service first and then deletes the controller
        /// records.
        /// </summary>
        protected void ClearDatabase()
        {
            if(IsConfigStringChanged)
            {
                MessageServiceHelper.DefaultService.ShowWarning("You need to save your changes to the database setting before you can clear the database. Please click on the 'Apply' button.");
                return;
            }

            String warning = String.Format("Are you sure you want to clear database '{1}'? {0}{0}WARNING: all data including controller configurations are going to be removed permanently from the database.",
                Environment.NewLine, _DatabaseName);

            var warningConfirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(warning);
            if (warningConfirmed)
            {
                Task.Factory.StartNew(() =>
                    {
                        //remove all from comm service
                        DaliCommServiceHelper.DefaultService.RemoveAll();

                        //then remove all from database
                        DeleteExistingControllers();
                    });
            }
        }

        /// <summary>
        /// Progress is counter * 100 / total, with counter read before it is incremented. For 4
        /// controllers the updates read Removing 0 of 4 at 0%, then 1 of 4 at 25%, 2 at 50% and 3
        /// at 75%. With no controllers the loop body never runs, so the division is never reached
        /// and success is still reported.
        /// </summary>
        private void DeleteExistingControllers()
        {
            IList<ControllerInfo> existingCtlrs = ControllerInfo.FindAll();
            int counter = 0;
            int total = existingCtlrs.Count();

            CurrentProgressStatus.TaskTitle = "Database Cleanup";
            CurrentProgressStatus.StartProgressing("Preparing..", 0, 0);

            try
            {
                foreach (ControllerInfo ctlr in existingCtlrs)
                {
                    CurrentProgressStatus.Update(String.Format("Removing {0} of {1} controller(s)..", counter, total), counter++ * 100 / total);
                    // An exception from a delete ends the loop, leaving the controllers already
                    // deleted removed and skipping the event.
                    ctlr.Delete();
                }

                // Raised only after every delete in the list has completed.
                OnAllControllerRemoved();

                string status = "Database cleared successfully.";
                CurrentProgressStatus.Complete(status, ActionStatus.Success);
                MessageServiceHelper.DefaultService.ShowMessage(status);
            }
            catch (Exception ex)
            {
                String failed = "Fail to clear database.";
                CurrentProgressStatus.Complete(failed, ActionStatus.Error);
                MessageServiceHelper.DefaultService.ShowError(failed);
                DaliLogger.Error(failed, ex);
            }
        }

        /// <summary>
        /// Exceptions from handlers are logged and swallowed, so DeleteExistingControllers still
        /// reports success after they run.
        /// </summary>
        private void OnAllControllerRemoved()
        {
            try
            {
                if (AllControllerRemoved != null)
                {
                    AllControllerRemoved();
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnAllControllerRemoved()", ex);
            }
        }

        /// <summary>
        /// Add databasename to options
        /// </summary>
        /// <param name="databaseName"></param>
        private void AddDatabaseNameToOptionList(String databaseName)
        {
            // Null or empty names are ignored, and a name already present as a key, compared
            // exactly and case-sensitively, is not added twice. New names go at the end, outside
            // the sorted order that RefreshListOfDatabases produces.
            if (!String.IsNullOrEmpty(databaseName))
            {
                if (_SelectedServerDatabaseNamesOptions != null &&
                    _SelectedServerDatabaseNamesOptions.All(pair => pair.Key != databaseName))
                {
                    _SelectedServerDatabaseNamesOptions.Add(new KeyValuePair<String, String>(databaseName, databaseName));
                }
            }
        }
        #endregion
    }
}
