/*
 * Starts the application and decides what the user sees first. Initialise sets up the view model
 * factory and command helper, then runs a splash-screen loading sequence: services, then modules
 * (licensing and view model event wiring), then the database, then the update check, each moving a
 * shared progress status forward. That sequence leaves its outcome in the private flags and
 * fields, and Run reads them after showing the main window to choose between an update download, a
 * database upgrade, first-time database initialisation or database configuration. Initialise must
 * therefore complete before Run, and Shutdown closes the DALI communication service when there is
 * one.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

using System.Waf.Applications;
using AutoMapper;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.Data;
using Lorsalix.App.Data.FactorySettings;
using Lorsalix.App.Data.SqlServer;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Common.CopyPaste;
using Dali.Common.License;
using Dali.Common.License.DataProxy;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.License.DataProxy;
using DaliBuilding.Applications.ViewModels;
using Microsoft.SqlServer.Management.Smo;
using SoftwareUpdater;
using SoftwareUpdater.Models;
using Dali.Data.FactorySettings;
using Settings = DaliBuilding.Applications.Properties.Settings;

namespace DaliBuilding.Applications.Controllers
{
    /// <summary>
    /// Exported to MEF under IApplicationController, so the host gets it from the container and it
    /// is built through the importing constructor.
    /// </summary>
    [Export(typeof(IApplicationController))]
    internal class ApplicationController : Controller, IApplicationController
    {
        #region Constants
        public static readonly DateTime BetaExpiryDate = new DateTime(2014, 07, 16);
        public static readonly string HelpFileName = "DALIBuildings Help.chm";
        public static readonly string WebServiceHelpFileName = "Web Services (DALI).chm";
        #endregion

        #region Fields
        /// <summary>
        /// Passed on to the service helpers in InitialiseServices and to the view model factory in
        /// Initialise.
        /// </summary>
        private readonly CompositionContainer _Container;
        private readonly MainViewModel _MainViewModel;

        /// <summary>
        /// Loading outcome written by TryLoadDatabase and read by Run; the three flags pick which
        /// database screen Run shows, and _DatabaseIssue holds the message shown when configuration
        /// is the fallback.
        /// </summary>
        private bool _DatabaseInitialised;
        private bool _ShouldUpgradeDatabase;
        private bool _ShouldInitialiseDatabase;
        private string _DatabaseIssue;
        /// <summary>
        /// Shared by the splash screen and every loading step, so database progress can be folded
        /// into the overall figure.
        /// </summary>
        private IProgressStatus _LoadingProgressStatus;
        /// <summary>
        /// Stays null when the update check is turned off; Run prompts only when it is non-null and
        /// non-empty.
        /// </summary>
        private Artifacts _NewUpdates; //if have the new updates to update
        /// <summary>
        /// One instance serves both the update check during loading and the download prompt in Run.
        /// </summary>
        private SoftwareUpdater.SoftwareUpdateManager _UpdateManager;
        #endregion
        #region Constructors

        [ImportingConstructor]
        public ApplicationController(CompositionContainer container, MainViewModel mainViewModel)
        {
            // Null arguments fail at composition time instead of on first use later in Initialise
            // or Run.
            if (container == null)
                throw new ArgumentNullException("container");
            if (mainViewModel == null)
                throw new ArgumentNullException("mainViewModel");

            _Container = container;
            _MainViewModel = mainViewModel;

            _UpdateManager = new SoftwareUpdateManager();
        }
        #endregion

        #region IApplicationController Members

        /// <summary>
        /// ViewModelFactory must be initialised first, because every Get call here and in the later
        /// steps depends on it; the activate and deactivate commands let view models switch what
        /// the main view shows. If no splash view model is returned, none of the loading steps run.
        /// All flags then stay false, so Run goes straight to database configuration.
        /// </summary>
        public void Initialise()
        {
            // Initialise the Presentation Model
            ViewModelFactory.Initialise(_MainViewModel, _Container,
                new DelegateCommand(param => _MainViewModel.Activate(param as ViewModel)),
                new DelegateCommand(param => _MainViewModel.Deactivate()));

            // Initialise the command helpers context
            CommandHelper.Initialise(ThreadContextHelper.UserInterfaceContext);

            var splashVm = ViewModelFactory.DefaultFactory.Get<SplashScreenViewModel>();

            if (splashVm != null)
            {
                // Initialise loading progress
                _LoadingProgressStatus = new ProgressStatus { Status = "Starting..", PercentCompleted = 5 };
                splashVm.VersionDescription = string.Format("Version {0}", VersionHelper.GetApplicationVersion());
                // Services, modules and the update check go through CommandHelper.Execute, which
                // was set up with the user interface context. The database load is called directly
                // so that it can report its own progress.
                splashVm.StartLoading(() =>
                {
                    _LoadingProgressStatus.Update("Initialising application services..", 20);
                    System.Threading.Thread.Sleep(100);
                    CommandHelper.Execute(InitialiseServices);

                    _LoadingProgressStatus.Update("Initialising application modules..", 30);
                    System.Threading.Thread.Sleep(100);
                    CommandHelper.Execute(InitialiseModules);

                    _LoadingProgressStatus.Update("Loading database..", 50);
                    TryLoadDatabase();

                    _LoadingProgressStatus.Update("Checking for new update..", 90);
                    System.Threading.Thread.Sleep(100);
                    CommandHelper.Execute(CheckForNewUpdates);
                }, _LoadingProgressStatus);
            }
        }

        /// <summary>
        /// Called during loading, before Run. MessageServiceHelper has to be ready here because Run
        /// later uses it to show database errors.
        /// </summary>
        protected void InitialiseServices()
        {
            MessageServiceHelper.Initialise(_MainViewModel.View, _Container);
            FileSelectionServiceHelper.Initialise(_Container);
            DaliCommServiceHelper.Initialise(_Container);
            GroupCommandsServiceHelper.Initialise(_MainViewModel.View, _Container);
            DataCopierService.Initialise();

            CopyPasteHelper.Initialise(new BaseCopyPasteService());
            ControllerServiceHelper.Initialise(_Container);

            var logger = new DaliLoggerWrapper();
            AppLoggerService.Initialise(logger);
            ObjectComposer.DefaultInstance = new ObjectComposer(_Container);
            HelpFileServiceHelper.Initialise(_Container);

            //register blueprints for factory settings service
            var factorySettingService = FactorySettingsProductionService.DefaultService;
            // When no factory settings service is available, none of the six blueprints are
            // registered.
            if(factorySettingService != null)
            {
                factorySettingService.RegisterBlueprint(new ECDSwitchV512Blueprint());
                factorySettingService.RegisterBlueprint(new ECDMultiSensorV514Blueprint() );
                factorySettingService.RegisterBlueprint(new ECDSensorPIRV514Blueprint() );
                factorySettingService.RegisterBlueprint(new ECDSensorPEV514Blueprint() );
                factorySettingService.RegisterBlueprint(new ECDDaliIoV512Blueprint());
                factorySettingService.RegisterBlueprint(new ECDSwitchV512NoSlaveBlueprint());
               
            }
        }

        /// <summary>
        /// The steps run in this order: initialise the dongle, run its challenge, then load the
        /// prime runtime. The controller data proxy wraps a cached filter built over the dongle and
        /// the tree view, and it becomes the default proxy before the license manager receives it.
        /// This method reads _MainViewModel.TreeView, so InitialiseModules calls it only after
        /// initialising the main view model.
        /// </summary>
        protected void InitLicensingModule()
        {
            //register dongle support to control the license
            var controllerDongle = new DongleSupport();

            controllerDongle.DongleInitialise();
            controllerDongle.DoChallenge();

            //load prime in. so that prime exe can not be
            //executed from other place
            controllerDongle.DonglePrimeRuntime();

            ILicenseDataProxyFilter<ControllerInfo> filter = 
                new CachedControllerLicenseDataProxy(controllerDongle,
                    _MainViewModel.TreeView);
            ControllerProxy wraper = new ControllerProxy();
            wraper.SetupFilter(filter);
            DataProxyHelper.DefaultControllerProxy = wraper;

            var licenseMgr = new SentinelV1LicenseManager();
            licenseMgr.LicenseDongle = controllerDongle;
            licenseMgr.ControllerDataProxy = wraper;

            //initialise the control service
            LicenseManagementService.Initialise(licenseMgr);
            // The communication service was set up in InitialiseServices; when it exists, it takes
            // on the controller restrictions from the new license manager.
            if(DaliCommServiceHelper.DefaultService != null)
            {
                DaliCommServiceHelper.DefaultService.UpdateLicenseRestriction(licenseMgr);
            }

        }


        /// <summary>
        /// Connects the view models so the tree view and the controller list stay in step.
        /// Controllers from discovery or the controller service go to both. Removing every
        /// controller from the import or settings screens clears both. Removing one controller from
        /// the list removes it from the tree.
        /// </summary>
        protected void InitialiseModules()
        {
            // Initialise the main view model
            _MainViewModel.Initialise();

            //Initialise license module to control the number of controller
            //that can be used
            InitLicensingModule();

            //retrieve neccessary info from database
            PointDevice.ECGTypes = BuildingHelper.RetrieveECGTypes();

            // Track changes of discovery result
            var discoverVm = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();
            // The discovery view model holds only a weak reference to this handler, so the
            // subscription does not keep the controller alive.
            AddWeakEventListener(discoverVm, DiscoveryResultVMChanged);
            discoverVm.ControllerAdded += _MainViewModel.TreeView.AddController;

            // Controllers added during a database import appear in the tree, and an import that
            // removes all controllers clears the tree.
            var upgradeVM = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
            upgradeVM.AllControllerRemoved += _MainViewModel.TreeView.RemoveAllController;
            upgradeVM.ControllerAdded += _MainViewModel.TreeView.AddController;

            var dbSettingVM = ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>(); ;
            dbSettingVM.AllControllerRemoved += _MainViewModel.TreeView.RemoveAllController;

            var controllerListVM = ViewModelFactory.DefaultFactory.Get<ControllerListViewModel>();
            controllerListVM.ControllerRemoved += _MainViewModel.TreeView.RemoveController;
            discoverVm.ControllerAdded += controllerListVM.AddController;
            upgradeVM.AllControllerRemoved += controllerListVM.ClearAllController;
            dbSettingVM.AllControllerRemoved += controllerListVM.ClearAllController;

            // The controller service hooks are attached only when a service was composed in
            // InitialiseServices.
            if(ControllerServiceHelper.DefaultService != null)
            {
                ControllerServiceHelper.DefaultService.OnNewControllerAdded += _MainViewModel.TreeView.AddController;
                ControllerServiceHelper.DefaultService.OnNewControllerAdded += controllerListVM.AddController;
            }

            CreateObjectMapping();
        }

        /// <summary>
        /// The update prompt is offered only when the database loaded. If the user accepts the
        /// download, the process exits with code 0 before any database screen opens.
        /// </summary>
        public void Run()
        {
            // Show the main window
            _MainViewModel.Show();

            // force to update if has new version of software
            if (_DatabaseInitialised && _NewUpdates != null && _NewUpdates.Any())
            {
                if (PromptToDownloadUpdates(_NewUpdates))
                {
                    Environment.Exit(0);
                }
            }

            // Upgrade takes priority over first-time initialisation, and configuration is the
            // fallback for every other failed load.
            if (!_DatabaseInitialised)
            {
                if (_ShouldUpgradeDatabase)
                {
                    TryUpgradeDatabase();
                }
                else if (_ShouldInitialiseDatabase)
                {
                    ShowDatabaseInitialisation();
                }
                else
                {
                    ShowDatabaseConfiguration();

                    // When _DatabaseIssue is empty, as after a failure that set no message, the
                    // configuration screen opens without an error dialog.
                    if (!string.IsNullOrEmpty(_DatabaseIssue))
                    {
                        MessageServiceHelper.DefaultService.ShowError(_DatabaseIssue);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the upgrade flag and any previous issue before loading. On first-time use, the
        /// database is not loaded at all and Run shows initialisation instead.
        /// </summary>
        protected void TryLoadDatabase()
        {
            _ShouldUpgradeDatabase = false;
            _DatabaseIssue = string.Empty;

            try
            {
                _ShouldInitialiseDatabase = CheckIfFirstTimeUsage();
                if (!_ShouldInitialiseDatabase)
                {
                    StartListeningDatabaseLoader();
                    // InitDatabase returns whether loading succeeded and sets, through the out
                    // parameter, whether an upgrade is needed.
                    _DatabaseInitialised = _MainViewModel.InitDatabase(out _ShouldUpgradeDatabase);
                    StopListeningDatabaseLoader();
                }
            }
            catch (DaliException daliEx)
            {
                // A DaliException message is shown to the user as is; any other exception is
                // replaced by a generic connection message.
                _DatabaseIssue = daliEx.Message;
            }
            catch (Exception)
            {
                _DatabaseIssue = "Fail to load database. Please test your connection.";
            }
        }

        /// <summary>
        /// Subscribed only around InitDatabase, so only that call's progress is forwarded to the
        /// splash screen.
        /// </summary>
        protected void StartListeningDatabaseLoader()
        {
            AddWeakEventListener(_MainViewModel.CurrentProgressStatus, PropagateDatabaseLoadingProgress);
        }

        protected void StopListeningDatabaseLoader()
        {
            RemoveWeakEventListener(_MainViewModel.CurrentProgressStatus, PropagateDatabaseLoadingProgress);
        }

        /// <summary>
        /// Maps database progress onto the 50–90 part of the overall bar. For example, database
        /// progress of 50 gives 50 + (int)(50 * 0.4) = 70, and 100 gives 90. The status text is
        /// copied over unchanged.
        /// </summary>
        void PropagateDatabaseLoadingProgress(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "PercentCompleted" ||
                propertyChangedEventArgs.PropertyName == "Status")
            {
                // The loading database progress is being propagated as part of initialise progress
                // the progress until this point is 50, so anything after that will be within 50 - 90% range
                var databaseProgress = _MainViewModel.CurrentProgressStatus.PercentCompleted;
                _LoadingProgressStatus.Update(_MainViewModel.CurrentProgressStatus.Status, 50 + (int)(databaseProgress * 0.4));
            }
        }

        /// <summary>
        /// Opens the configuration screen before the upgrade prompt. The database is reinitialised
        /// only when PromptToUpgrade returns true.
        /// </summary>
        protected void TryUpgradeDatabase()
        {
            DatabaseSettingsViewModel dbViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>();
            if(dbViewModel != null)
            {
                ShowDatabaseConfiguration();
                if(dbViewModel.PromptToUpgrade(true))
                {
                    _MainViewModel.ReInitDatabase();
                }
            }
        }

        /// <summary>
        /// Counts as first-time use only when the connection info is SQL Server info with both
        /// server and database names empty. Any other connection type, or a filled-in name, returns
        /// false, and loading goes ahead.
        /// </summary>
        protected bool CheckIfFirstTimeUsage()
        {
            var defaultConnection = DatabaseHelper.GetConnectionInfo() as SqlServerConnectionInfo;
            if (defaultConnection != null && string.IsNullOrEmpty(defaultConnection.ServerName) && string.IsNullOrEmpty(defaultConnection.DatabaseName))
            {
                // Default info has been read means the user has not deployed yet or the registry key has been deleted
                return true;
            }
            return false;
        }
        protected void ShowDatabaseInitialisation()
        {
            var dbInitVm = ViewModelFactory.DefaultFactory.Get<DatabaseInitialisationViewModel>();
            if (dbInitVm != null)
            {
                dbInitVm.Activate();
            }
        }

        /// <summary>
        /// Activates the settings screen and then loads the current connection string into it.
        /// </summary>
        protected void ShowDatabaseConfiguration()
        {
            var dbSetViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseSettingsViewModel>();
            if (dbSetViewModel != null)
            {
                dbSetViewModel.Activate();
                var connString = DaliHelper.GetConnectionString();
                dbSetViewModel.ResetConfiguration(connString);
            }
        }

        /// <summary>
        /// The reset comes first, so Run finds no updates when checking on startup is turned off.
        /// Otherwise the current version and the configured artifact location are handed to the
        /// update manager.
        /// </summary>
        protected void CheckForNewUpdates()
        {
            _NewUpdates = null;
            if (Settings.Default.CheckForUpdateOnStartup)
            {
                //retrieve the current version
                var curVersion = VersionHelper.GetApplicationVersion().ToString();
                /* ----------- change as per customer's request to use point to artifact definition file in the installation folder instead of the blog url. also the updating name, version and urls ------------ */
                var curLocation = Settings.Default.VersionArtifactUri;
                _NewUpdates = _UpdateManager.executeSimpleGUICheck(curLocation, curVersion, true, false);
            }
        }

        /// <summary>
        /// Returns the update manager's download result; Run exits the process when this is true.
        /// </summary>
        protected Boolean PromptToDownloadUpdates(Artifacts newUpdates)
        {
            var curVersion = VersionHelper.GetApplicationVersion().ToString();
            var curLocation = Settings.Default.VersionArtifactUri;

            return _UpdateManager.executeSimpleGUIDownload(curLocation, curVersion, true, newUpdates);
        }
        
        /// <summary>
        /// Only the DALI communication service is closed here, and only when one was composed.
        /// </summary>
        public void Shutdown()
        {
            var ds = DaliCommServiceHelper.DefaultService;
            if (ds != null)
            {                
                ds.Close();
            }
        }
        #endregion

        #region View model event handlers

        /// <summary>
        /// Sets the main view model's flag only when IsDiscoveryResultAvailable changes. Nothing
        /// here clears it again.
        /// </summary>
        void DiscoveryResultVMChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDiscoveryResultAvailable")
            {
                _MainViewModel.IsDiscoveryResultAvailable = true;
            }
        }


        #endregion

        /// <summary>
        /// Runs last in InitialiseModules, after all view model wiring.
        /// </summary>
        private void CreateObjectMapping()
        {
            // Set up in ObjectMapping, which the tests call too.
            ObjectMapping.Create();
        }
    }
}
