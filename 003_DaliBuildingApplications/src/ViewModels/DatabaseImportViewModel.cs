/*
 * Moves controller configuration between the application's database and a data folder of legacy
 * Access databases and XML files, in either direction. Import, sync and export each save the
 * chosen folder, then work on a background task that sets IsBusy, calls the Access importer and
 * then the wizard importer, and clears IsBusy at the end. While that task runs, a RepetitiveTask
 * polls DoMonitorImportProgress, which reads the counters of whichever importer _Source names, so
 * _Source has to be set before each importer call. A one-shot PropertyChanged subscription waits
 * for IsBusy to turn false and then shows the final progress message. Controller removal, each
 * imported controller and the end of an import are announced through the three events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;


using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class DatabaseImportViewModel : ActivatableViewModel<IDatabaseImportView>, IProgressTrackable, IHelpContextSensitiveViewModel
    {
        /// <summary>
        /// Task titles shown on the progress status; Import writes the first and Export the second
        /// at the start of each run.
        /// </summary>
        private const string TitleDatabaseImport = "Database Import";
        private const string TitleDatabaseExport = "Database Export";

        public int HelpContextId { get { return 20818; } }
        /// <summary>
        /// Yes/No texts asked before a full import and before an export; a sync starts without
        /// asking.
        /// </summary>
        public const string DatabaseImportWarningMsg = "Import will erase all of your current configuration settings. Are you sure?";
        public const string DatabaseExportWarningMsg = "Export your current settings to legacy mdb(s) and xml(s)?";

        #region Events

        /// <summary>
        /// Raised by DeleteExistingControllers once every stored controller has been deleted during
        /// a forced whole-folder import.
        /// </summary>
        public event AllControllerRemovedHandler AllControllerRemoved;
        /// <summary>
        /// Raised by NotifyControllerImported with the controller reloaded by id, and only while
        /// the license is not at full capacity.
        /// </summary>
        public event NewControllerAddedHandler ControllerAdded;
        /// <summary>
        /// Raised once at the end of DoImport from its finally block, so it fires even when an
        /// importer threw.
        /// </summary>
        public event DatabaseImportFinishedHandler DatabaseImportFinished;

        #endregion

        #region Variables

        private ICommand _SelectFolderCommand;
        private ICommand _ImportCommand;
        private ICommand _SyncCommand;
        private ICommand _ExportCommand;
        private ICommand _UpdateCommand;
        private ICommand _CloseCommand;
        private ICommand _StopTaskCommand;

        /// <summary>
        /// Folder holding the legacy files; while it is null or empty, import, sync, export and
        /// update are all disabled.
        /// </summary>
        private string _DataFolder;
        /// <summary>
        /// Controllers used by the selected-controller import and export; ExportFromDataFolder
        /// replaces it with every stored controller.
        /// </summary>
        private IList<ControllerInfo> _ControllersToImport;

        /// <summary>
        /// Both importers live as long as the view model, and their running counters are what the
        /// progress monitor polls; the Access importer's success count also feeds the completion
        /// message.
        /// </summary>
        private AccessImporter _AccessImporter;
        private WizardImporter _WizardImporter;

        /// <summary>
        /// Chooses the whole-folder or selected-controllers path in DoImport, and limits the wipe
        /// in Import to the whole-folder case.
        /// </summary>
        private ImportMode _Mode;
        /// <summary>
        /// Tells DoMonitorImportProgress which importer's counters to read; DoImport and DoExport
        /// switch it just before each importer call.
        /// </summary>
        private ImportSource _Source;

        private bool _IsBusy;
        /// <summary>
        /// True during an import and false during an export; it only feeds ModeDescription.
        /// </summary>
        private bool _IsImporting;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public DatabaseImportViewModel(IDatabaseImportView view)
            : base(view)
        {
            // Starts with the import title; Import and Export overwrite TaskTitle on every run.
            CurrentProgressStatus = new ProgressStatus(TitleDatabaseImport);
            _AccessImporter = new AccessImporter();
            _WizardImporter = new WizardImporter();

            // The commands are built before DataFolder is loaded; their can-execute checks read
            // DataFolder only when they are queried.
            WireCommands();
            // Loads the stored folder setting; PreActivate loads it again before every activation.
            DataFolder = DaliHelper.GetAccessDbFolder();
            _IsBusy = false;
        }

        #endregion

        #region Properties

        public ICommand SelectFolderCommand
        {
            get { return _SelectFolderCommand; }
            set
            {
                if (_SelectFolderCommand != value)
                {
                    _SelectFolderCommand = value;
                    RaisePropertyChanged(() => SelectFolderCommand);
                }
            }
        }

        public ICommand ImportCommand
        {
            get { return _ImportCommand; }
            set
            {
                if (_ImportCommand != value)
                {
                    _ImportCommand = value;
                    RaisePropertyChanged(() => ImportCommand);
                }
            }
        }

        public ICommand SyncCommand
        {
            get { return _SyncCommand; }
            set
            {
                if (_SyncCommand != value)
                {
                    _SyncCommand = value;
                    RaisePropertyChanged(() => SyncCommand);
                }
            }
        }

        public ICommand ExportCommand
        {
            get { return _ExportCommand; }
            set
            {
                if (_ExportCommand != value)
                {
                    _ExportCommand = value;
                    RaisePropertyChanged(() => ExportCommand);
                }
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                if (_UpdateCommand != value)
                {
                    _UpdateCommand = value;
                    RaisePropertyChanged(() => UpdateCommand);
                }
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

        public ICommand StopTaskCommand
        {
            get { return _StopTaskCommand; }
            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }
        }

        public string DataFolder
        {
            get { return _DataFolder; }
            set
            {
                if (_DataFolder != value)
                {
                    _DataFolder = value;
                    RaisePropertyChanged(() => DataFolder);
                }
            }
        }
        /// <summary>
        /// The setter raises no PropertyChanged, unlike the other properties; callers set the list
        /// and then call ImportSelectedControllers or ExportSelectedControllers.
        /// </summary>
        public IList<ControllerInfo> ControllersToImport
        {
            get { return _ControllersToImport; }
            set { _ControllersToImport = value; }
        }

        /// <summary>
        /// Shared by the background task, the monitor ticks and OnPropertyChanged; the Message left
        /// on it at the end is what the completion handler displays.
        /// </summary>
        public IProgressStatus CurrentProgressStatus { get; protected set; }

        /// <summary>
        /// Toggled from the background task; OnPropertyChanged reacts to its change back to false
        /// to report completion.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            protected set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        public bool IsStoppable { get { return false; } }

        /// <summary>
        /// Prefix for the monitor's messages, e.g. "Importing 3 of 12 Database(s)" or "Exporting 3
        /// of 12 Database(s)".
        /// </summary>
        protected string ModeDescription
        {
            get
            {
                return _IsImporting ? "Importing" : "Exporting";
            }
        }

        #endregion

        public override bool IsInTreeView
        {
            get
            {
                return false;
            }
        }

        #region Logic

        #region Enums

        /// <summary>
        /// DataFolder imports everything found in DataFolder; SelectedControllers restricts both
        /// importers to ControllersToImport.
        /// </summary>
        private enum ImportMode
        {
            DataFolder,
            SelectedControllers,
        }

        /// <summary>
        /// Access selects the database counters and Wizard the XML configuration counters in
        /// DoMonitorImportProgress.
        /// </summary>
        private enum ImportSource
        {
            Access,
            Wizard
        }


        #endregion

        /// <summary>
        /// Export and Update reuse the import can-execute check, so these three and sync all need
        /// only a non-empty DataFolder; folder selection, close and stop are always enabled.
        /// </summary>
        protected override void WireCommands()
        {
            _SelectFolderCommand = new DelegateCommand(ShowSelectFolderDialog);
            _ImportCommand = new DelegateCommand(ImportFromDataFolder, CanImportFromDataFolder);
            _SyncCommand = new DelegateCommand(SyncFromDataFolder, CanSyncFromDataFolder);
            _ExportCommand = new DelegateCommand(ExportFromDataFolder, CanImportFromDataFolder);
            _UpdateCommand = new DelegateCommand(Update, CanImportFromDataFolder);
            _CloseCommand = new DelegateCommand(Cancel);
            _StopTaskCommand = new DelegateCommand(TryStop);
        }

        public override void PreActivate()
        {
            // Re-reading the stored setting discards a folder that was edited but not saved the
            // last time the view was closed.
            DataFolder = DaliHelper.GetAccessDbFolder();
            base.PreActivate();
        }

        private void ShowSelectFolderDialog()
        {
            // Opens the picker at the current folder; a cancelled selection leaves DataFolder as
            // it was.
            FileSelectionResult result = FileSelectionServiceHelper.DefaultService.ShowFolderSelection(DataFolder);
            if (result.SelectionSuccessful)
            {
                this.DataFolder = result.SelectedPath;
            }
        }

        /// <summary>
        /// Sends a stop request only to the Access importer, then marks the shared progress status
        /// as interrupted.
        /// </summary>
        private void TryStop()
        {
            _AccessImporter.TryStop();
            CurrentProgressStatus.Interrupt();
        }

        private void ImportFromDataFolder()
        {
            if (CanImportFromDataFolder())
            {
                // Only a Yes proceeds; the folder is stored as the setting before the import
                // starts, so a later PreActivate shows it.
                var confirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(this.ViewCore, DatabaseImportWarningMsg);
                if (confirmed)
                {
                    DaliHelper.UpdateAccessDbFolder(this.DataFolder);
                    _Mode = ImportMode.DataFolder;
                    // forceImport true together with DataFolder mode makes Import clear the comm
                    // service and delete every stored controller before importing.
                    Import(true);
                    // Subscribes after Import has launched its task; the handler instance is kept
                    // in the field so OnPropertyChanged can remove exactly this delegate once
                    // IsBusy falls back to false.
                    eventHandler = new PropertyChangedEventHandler(OnPropertyChanged);
                    PropertyChanged += eventHandler;
                }
            }
        }

     

        /// <summary>
        /// Sync asks no question and calls Import(false), so stored controllers are kept and both
        /// importers run without forcing.
        /// </summary>
        private void SyncFromDataFolder()
        {
            if (CanSyncFromDataFolder())
            {
                DaliHelper.UpdateAccessDbFolder(this.DataFolder);
                _Mode = ImportMode.DataFolder;
                Import(false);
                eventHandler = new PropertyChangedEventHandler(OnPropertyChanged);
                PropertyChanged += eventHandler;
            }
        }

        private void ExportFromDataFolder()
        {
            if (CanImportFromDataFolder())
            {
                var confirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(this.ViewCore, DatabaseExportWarningMsg);
                if (confirmed)
                {
                    DaliHelper.UpdateAccessDbFolder(this.DataFolder);

                    // An export from the folder always covers every stored controller; DoExport
                    // does not read _Mode, so it is left as it was.
                    ControllersToImport = ControllerInfo.FindAll();
                    Export();
                    eventHandler = new PropertyChangedEventHandler(OnPropertyChanged);
                    PropertyChanged += eventHandler;
                }
            }
        }

        protected PropertyChangedEventHandler eventHandler;

        /// <summary>
        /// Only the change of IsBusy to false counts; the handler unsubscribes first so it runs
        /// once per operation, and it shows the progress message unless that is empty. Example:
        /// after 5 controllers import, it shows "Import completed. 5 controller(s) imported.".
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy" && !IsBusy)
            {
                PropertyChanged -= eventHandler;
                if (CurrentProgressStatus.Message != string.Empty)
                {
                    MessageServiceHelper.DefaultService.ShowMessage(this.ViewCore, CurrentProgressStatus.Message);
                }
            }
        }

        /// <summary>
        /// Public entry point for importing ControllersToImport; it does nothing when the list is
        /// null or empty or DataFolder is empty. It asks nothing and subscribes no completion
        /// message, and although forceImport is true, Import wipes only in DataFolder mode, so
        /// stored controllers stay.
        /// </summary>
        public void ImportSelectedControllers()
        {
            if (this.ControllersToImport != null && this.ControllersToImport.Count > 0)
            {
                if (CanImportFromDataFolder())
                {
                    _Mode = ImportMode.SelectedControllers;
                    Import(true);
                }
            }                               
        }

        /// <summary>
        /// Returns at once and does the work on a Task.Factory task: IsBusy true, the optional wipe
        /// with its own "Database Cleanup" progress, then the import title, monitor start,
        /// DoImport, completion and monitor stop. The monitor starts only after the wipe, so its
        /// polled updates do not interleave with the cleanup's own updates.
        /// </summary>
        private void Import(bool forceImport)
        {
            _IsImporting = true;
            RepetitiveTask monitor = new RepetitiveTask(DoMonitorImportProgress, 100, false);

            Task.Factory.StartNew(() =>
            {
                this.IsBusy = true;
                try
                {
                    if (forceImport && _Mode == ImportMode.DataFolder)
                    {
                        DaliCommServiceHelper.DefaultService.RemoveAll();
                        DeleteExistingControllers();
                    }

                    CurrentProgressStatus.TaskTitle = TitleDatabaseImport;
                    monitor.Start(true);
                    DoImport(forceImport);
                    // The count comes from the Access importer alone; files handled by the wizard
                    // importer are not added to it.
                    int totalControllerImported = _AccessImporter.TotalDatabaseProcessedSuccessfuly;
                    string completedMsg = string.Format("Import completed. {0} controller(s) imported.", totalControllerImported);
                    CurrentProgressStatus.Complete(completedMsg, ActionStatus.Complete);
                    monitor.Stop();
                }
                catch (Exception ex)
                {
                    // A failure still completes the status, stops polling and shows the exception;
                    // IsBusy is reset afterwards on both paths, so the completion handler still
                    // runs.
                    CurrentProgressStatus.Complete(ActionStatus.Complete);
                    monitor.Stop();
                    MessageServiceHelper.DefaultService.ShowError(ex);
                }
                this.IsBusy = false;
            });
        }
      
        /// <summary>
        /// Deletes the stored controllers one at a time while reporting progress, then raises
        /// AllControllerRemoved.
        /// </summary>
        private void DeleteExistingControllers()
        {
            IList<ControllerInfo> allControllers = ControllerInfo.FindAll();
            int i = 0;
            int controllerCount = allControllers.Count();

            CurrentProgressStatus.TaskTitle = "Database Cleanup";
            CurrentProgressStatus.StartProgressing("Preparing..", 0, 0);
            foreach (ControllerInfo controller in allControllers)
            {
                // The percentage uses i before it is incremented: with 4 controllers the updates
                // read "Removing 0 of 4" at 0 through "Removing 3 of 4" at 75. An empty list never
                // enters the loop, so it never divides by a zero count.
                CurrentProgressStatus.Update(string.Format("Removing {0} of {1} controller(s)..", i, controllerCount), i++ * 100 / controllerCount);
                controller.Delete();
            }
            OnAllControllerRemoved();
        }

        /// <summary>
        /// Same guards as ImportSelectedControllers; exports ControllersToImport with no question
        /// and no completion subscription.
        /// </summary>
        public void ExportSelectedControllers()
        {
            if (this.ControllersToImport != null && this.ControllersToImport.Count > 0)
            {
                if (CanImportFromDataFolder())
                {
                    _Mode = ImportMode.SelectedControllers;
                    Export();
                }
            }
        }

        /// <summary>
        /// The title is set and the monitor started on this thread and inside the task
        /// respectively; an exception is only captured, and its message is shown after IsBusy is
        /// cleared, so a subscribed OnPropertyChanged runs before the error box.
        /// </summary>
        private void Export()
        {
            _IsImporting = false;
            CurrentProgressStatus.TaskTitle = TitleDatabaseExport;
            RepetitiveTask monitor = new RepetitiveTask(DoMonitorImportProgress, 100, false);
            Task.Factory.StartNew(() =>
            {
                this.IsBusy = true;
                string error = string.Empty;
                monitor.Start(true);
                try
                {
                    DoExport();
                    int totalControllerExported = _AccessImporter.TotalDatabaseProcessedSuccessfuly;
                    string completedMsg = string.Format("Export completed. {0} controller(s) exported.", totalControllerExported);
                    CurrentProgressStatus.Complete(completedMsg, ActionStatus.Complete);
                }
                catch (Exception ex)
                {
                    CurrentProgressStatus.Complete(ActionStatus.Complete);
                    error = ex.Message;
                }
                finally
                {
                    // Polling stops whether the export succeeded or threw.
                    monitor.Stop();
                }

                this.IsBusy = false;
                if (!string.IsNullOrEmpty(error))
                {
                    MessageServiceHelper.DefaultService.ShowError(error);
                }

            });
        }

        /// <summary>
        /// Runs on every monitor tick and reads the counters picked by _Source. For Access it shows
        /// "Preparing.." at 0 until the first database is processed; otherwise, e.g. 3 of 12 gives
        /// 3 * 100 / 12 = 25. The wizard branch has no preparing step, and a found count of 0 gives
        /// 0 percent instead of dividing by zero.
        /// </summary>
        private void DoMonitorImportProgress()
        {

            CurrentProgressStatus.IsProgressing = true;
            if (_Source == ImportSource.Access)
            {
                if (_AccessImporter.TotalDatabaseProcessed == 0)
                {
                    CurrentProgressStatus.Update("Preparing..", 0);
                    return;
                }

                string message = string.Format("{0} {1} of {2} Database(s)", ModeDescription, _AccessImporter.TotalDatabaseProcessed, _AccessImporter.TotalDatabaseFound);
                int progress = _AccessImporter.TotalDatabaseFound > 0 ? (_AccessImporter.TotalDatabaseProcessed * 100) / _AccessImporter.TotalDatabaseFound : 0;
                CurrentProgressStatus.Update(message, progress);

            }
            else
            {
                string message = string.Format("{0} {1} of {2} XML Configuration(s)", ModeDescription, _WizardImporter.TotalFileProcessed, _WizardImporter.TotalFileFound);
                int progress = _WizardImporter.TotalFileFound > 0 ? (_WizardImporter.TotalFileProcessed * 100) / _WizardImporter.TotalFileFound : 0;
                CurrentProgressStatus.Update(message, progress);

            }


        }

        /// <summary>
        /// The Access importer runs first, and its finally starts the wizard importer even when
        /// Access throws. The outer finally notifies whatever controllers the Access importer
        /// returned through notifier, which stays the empty list if nothing was assigned, and then
        /// raises DatabaseImportFinished. Any exception still reaches Import afterwards, and one
        /// thrown by the wizard step replaces an earlier Access one.
        /// </summary>
        private void DoImport(bool forceImport)
        {
            IList<ControllerInfo> notifier = new List<ControllerInfo>();
            try
            {
                if (_Mode == ImportMode.DataFolder)
                {
                    try
                    {
                        _Source = ImportSource.Access;
                        _AccessImporter.ImportAll(DataFolder, forceImport, out notifier);
                    }
                    finally
                    {
                        _Source = ImportSource.Wizard;
                        _WizardImporter.ImportAll(DataFolder, forceImport);
                    }
                }
                else
                {
                    try
                    {

                        _Source = ImportSource.Access;
                        // In selected mode only the Access importer receives forceImport; the
                        // wizard importer's ImportControllers takes no flag.
                        _AccessImporter.ImportControllers(ControllersToImport, DataFolder, forceImport, out notifier);
                    }
                    finally
                    {
                        _Source = ImportSource.Wizard;
                        _WizardImporter.ImportControllers(ControllersToImport, DataFolder);
                    }
                }
            }
            finally
            {
                //Notify
                foreach (var controller in notifier)
                {
                    NotifyControllerImported(controller);
                }
                OnDatabaseImportFinished();
            }
        }

        /// <summary>
        /// Removes the controller's node from the main tree view, then, when the license is not at
        /// full capacity, reloads the controller by ControllerId and raises ControllerAdded with
        /// that instance. A failure is logged and swallowed, so the loop in DoImport goes on with
        /// the next controller.
        /// </summary>
        private void NotifyControllerImported(ControllerInfo controller)
        {
            try
            {
                MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
                TreeViewItemViewModel tv = mainViewModel.TreeView;
                tv.RemoveController(controller);

                if (!LicenseManagementService.DefaultService.IsFullCapacity())
                {
                    ControllerInfo PollingController = ControllerInfo.FindById(controller.ControllerId);
                    OnControllerAdded(PollingController);
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to refresh TreeView.", ex);
            }
        }

        /// <summary>
        /// Same order as DoImport: the Access export first, then the wizard export, which runs even
        /// if the first one throws.
        /// </summary>
        private void DoExport()
        {
            try
            {
                _Source = ImportSource.Access;
                _AccessImporter.ExportControllers(ControllersToImport, DataFolder);
            }
            finally
            {
                _Source = ImportSource.Wizard;
                _WizardImporter.ExportControllers(ControllersToImport, DataFolder);
            }
        }
        private bool CanImportFromDataFolder()
        {
            return !string.IsNullOrEmpty(DataFolder);
        }

        private bool CanSyncFromDataFolder()
        {
            return !string.IsNullOrEmpty(DataFolder);
        }

        /// <summary>
        /// Only stores the folder setting, marks the status complete and closes the view; nothing
        /// is imported.
        /// </summary>
        private void Update()
        {
            if (CanImportFromDataFolder())
            {
                DaliHelper.UpdateAccessDbFolder(this.DataFolder);
                CurrentProgressStatus.Complete("DataFolder settings successfully updated.", ActionStatus.Complete);
                this.Deactivate();

            }
        }

        /// <summary>
        /// Asks only when the edited folder differs from the stored one. Yes saves through Update,
        /// Yes or No both close the view, and a null answer keeps the view open with the edit.
        /// </summary>
        private void Cancel()
        {
            string currentDataFolder = DaliHelper.GetAccessDbFolder();
            if (currentDataFolder != DataFolder)
            {
                bool? confirmed = MessageServiceHelper.DefaultService.ShowQuestion(string.Format("Data Folder has been changed. Save changes?"));

                if (confirmed.HasValue)
                {
                    if (confirmed.GetValueOrDefault() == true)
                    {
                        Update();
                    }
                    this.Deactivate();
                }
            }
            else
            {
                this.Deactivate();
            }
        }

        /// <summary>
        /// Subscriber exceptions are logged and not rethrown, so a failing handler cannot break the
        /// import notification loop.
        /// </summary>
        private void OnControllerAdded(ControllerInfo newController)
        {
            try
            {
                NewControllerAddedHandler handler = ControllerAdded;
                if (handler != null)
                {
                    handler(newController);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnControllerAdded()", ex);
            }
        }

        /// <summary>
        /// Logs handler errors instead of throwing, because it runs inside DoImport's finally
        /// block.
        /// </summary>
        private void OnDatabaseImportFinished()
        {
            try
            {
                var handler = DatabaseImportFinished;
                if (handler != null)
                {
                    handler();
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnDatabaseImportFinished()", ex);
            }
        }

        /// <summary>
        /// Logs handler errors, so the wipe in Import still goes on to the import itself.
        /// </summary>
        private void OnAllControllerRemoved()
        {
            try
            {
                var handler = AllControllerRemoved;
                if (handler != null)
                {
                    handler();
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnAllControllerRemoved()", ex);
            }
        }
        #endregion

    }

}
