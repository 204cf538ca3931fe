/*
 * Backs a settings view that edits a controller's location and time data and syncs controller
 * clocks. When the selected controller changes, OnSelectedControllerChanged does three things: it
 * rebuilds the location and time-offset lists, loads the controller's stored values into the
 * bindable properties, and then clears the change flag that those same setters raise. Edits go
 * back to the controller through StoreLocation, which only copies, or SaveLocation, which copies
 * and calls Save. A clock sync goes either to the connected controller through the gateway, or to
 * a set of controllers picked in a selection dialog. The multi-controller sync runs on a
 * background task that switches the comm service to each controller in turn and can be stopped
 * between controllers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using System.Threading.Tasks;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared means the MEF container creates a new instance for each import, so every consumer
    /// gets its own editing state and its own sync dialog.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SettingsViewModel : CommsDerivedViewModel<ISettingsView>
    {
        #region Private Members

        /// <summary>
        /// Selection dialog reused for every multi-controller sync; it is set up once in the
        /// constructor and repopulated by UpdateClockMultiple before each showing.
        /// </summary>
        private ControllerSelectionViewModel _SyncClockControllerSelectionVM;

        /// <summary>
        /// Progress sink shared by the clock and save operations; it is assigned from outside, and
        /// every use here dereferences it directly, so it has to be set before any command runs.
        /// </summary>
        private IProgressStatus _CurrentProgressStatus;

        protected String _NameST;
        protected String _NameDT;
        protected String _TimeZoneDesc;

        /// <summary>
        /// Latitude and longitude are held as magnitudes and the sign lives in the hemisphere flags
        /// below, e.g. -33.9 is stored as 33.9 with _IsSouth set.
        /// </summary>
        protected double _Latitude;
        protected double _Longitude;

        /// <summary>
        /// RefreshLocationDetails keeps each pair complementary; StoreLocation and SaveLocation
        /// read only _IsNorth and _IsEast.
        /// </summary>
        protected bool _IsNorth;
        protected bool _IsSouth;
        protected bool _IsEast;
        protected bool _IsWest;

        protected int _TimeBias;

        protected String _LocationText;
        protected Location _SelectedLocation;

        protected IList<KeyValuePair<String, Location>> _LocationOptions;
        protected IList<KeyValuePair<String, int>> _TimeOffsetOptions;

        /// <summary>
        /// Dirty flag raised by every location-related setter; SaveLocation writes nothing while it
        /// is false, and Reset clears it after a load.
        /// </summary>
        private bool _IsLocationChanged;

        /// <summary>
        /// Cancellation flag for the background sync loop; CancelUpdateClockMultiple sets it and
        /// the loop reads it before each controller.
        /// </summary>
        private bool _ShouldCancelUpdateClockMultiple;

        private bool _IsEditable;

        private bool _IsClockSyncable;
        #endregion

        #region Commands

        private ICommand _UpdateClockCommand;
        private ICommand _UpdateClockMultipleCommand;
        private ICommand _CopyCommand;
        private ICommand _SaveLocationCommand;

        private ICommand _CancelUpdateClockMultipleCommand;

        private ICommand _EditLocationSettingsCommand;


        #endregion

        #region Constructors

        /// <summary>
        /// The sync dialog is configured before the commands are wired: multi-selection is on and
        /// its Apply command routes to ProceedSyncClock, so confirming the dialog is what starts
        /// the sync.
        /// </summary>
        [ImportingConstructor]
        public SettingsViewModel(ISettingsView view)
            : base(view)
        {
            // Get Selection VM and set commands.
            _SyncClockControllerSelectionVM = ViewModelFactory.DefaultFactory.Get<ControllerSelectionViewModel>();
            _SyncClockControllerSelectionVM.Title = "Sync Clock";
            _SyncClockControllerSelectionVM.ApplyText = "Sync";
            _SyncClockControllerSelectionVM.ActionText = "Sync?";
            _SyncClockControllerSelectionVM.Width = 530;
            _SyncClockControllerSelectionVM.Height = 300;
            _SyncClockControllerSelectionVM.HelpContextId = 21985;
            _SyncClockControllerSelectionVM.ApplyCommand = new DelegateCommand(ProceedSyncClock);
            _SyncClockControllerSelectionVM.IsMultiSelection = true;

            // Commands are assigned to the backing fields directly, which bypasses the property
            // setters and their change notification.
            WireCommands();
        }

        #endregion

        #region Properties

        /// <summary>
        /// This setter and the others below notify only when the value actually differs.
        /// </summary>
        public IProgressStatus CurrentProgressStatus
        {
            get { return _CurrentProgressStatus; }
            set
            {
                if (_CurrentProgressStatus != value)
                {
                    _CurrentProgressStatus = value;
                    RaisePropertyChanged(() => CurrentProgressStatus);
                }
            }
        }

        public ICommand UpdateClockCommand
        {
            get { return _UpdateClockCommand; }
            set
            {
                if (_UpdateClockCommand != value)
                {
                    _UpdateClockCommand = value;
                    RaisePropertyChanged(() => UpdateClockCommand);
                }
            }
        }

        public ICommand UpdateClockMultipleCommand
        {
            get { return _UpdateClockMultipleCommand; }
            set
            {
                if (_UpdateClockMultipleCommand != value)
                {
                    _UpdateClockMultipleCommand = value;
                    RaisePropertyChanged(() => UpdateClockMultipleCommand);
                }
            }
        }

        public ICommand CancelUpdateClockMultipleCommand
        {
            get { return _CancelUpdateClockMultipleCommand; }
            set
            {
                if (_CancelUpdateClockMultipleCommand != value)
                {
                    _CancelUpdateClockMultipleCommand = value;
                    RaisePropertyChanged(() => CancelUpdateClockMultipleCommand);
                }
            }
        }

        public ICommand SaveLocationCommand
        {
            get { return _SaveLocationCommand; }
            set
            {
                if (_SaveLocationCommand != value)
                {
                    _SaveLocationCommand = value;
                    RaisePropertyChanged(() => SaveLocationCommand);
                }
            }
        }

        public ICommand EditLocationSettingsCommand
        {
            get { return _EditLocationSettingsCommand; }
            set
            {
                if (_EditLocationSettingsCommand != value)
                {
                    _EditLocationSettingsCommand = value;
                    RaisePropertyChanged(() => EditLocationSettingsCommand);
                }
            }
        }

        /// <summary>
        /// This setter and the other location setters below raise IsLocationChanged on any real
        /// change, including changes made by code while a controller is being loaded.
        /// </summary>
        public String NameST
        {
            get { return _NameST; }
            set
            {
                if (_NameST != value)
                {
                    _NameST = value;
                    RaisePropertyChanged(() => NameST);
                    IsLocationChanged = true;
                }
            }
        }

        public String NameDT
        {
            get { return _NameDT; }
            set
            {
                if (_NameDT != value)
                {
                    _NameDT = value;
                    RaisePropertyChanged(() => NameDT);
                    IsLocationChanged = true;
                }
            }
        }

        public String TimeZoneDesc
        {
            get { return _TimeZoneDesc; }
            set
            {
                if (_TimeZoneDesc != value)
                {
                    _TimeZoneDesc = value;
                    RaisePropertyChanged(() => TimeZoneDesc);
                    IsLocationChanged = true;
                }
            }
        }

        public double Latitude
        {
            get { return _Latitude; }
            set
            {
                if (_Latitude != value)
                {
                    _Latitude = value;
                    RaisePropertyChanged(() => Latitude);
                    IsLocationChanged = true;
                }
            }
        }

        public double Longitude
        {
            get { return _Longitude; }
            set
            {
                if (_Longitude != value)
                {
                    _Longitude = value;
                    RaisePropertyChanged(() => Longitude);
                    IsLocationChanged = true;
                }
            }
        }

        public bool IsNorth
        {
            get { return _IsNorth; }
            set
            {
                if (_IsNorth != value)
                {
                    _IsNorth = value;
                    RaisePropertyChanged(() => IsNorth);
                    IsLocationChanged = true;
                }
            }
        }

        public bool IsSouth
        {
            get { return _IsSouth; }
            set
            {
                if (_IsSouth != value)
                {
                    _IsSouth = value;
                    RaisePropertyChanged(() => IsSouth);
                    IsLocationChanged = true;
                }
            }
        }

        public bool IsEast
        {
            get { return _IsEast; }
            set
            {
                if (_IsEast != value)
                {
                    _IsEast = value;
                    RaisePropertyChanged(() => IsEast);
                    IsLocationChanged = true;
                }
            }
        }

        public bool IsWest
        {
            get { return _IsWest; }
            set
            {
                if (_IsWest != value)
                {
                    _IsWest = value;
                    RaisePropertyChanged(() => IsWest);
                    IsLocationChanged = true;
                }
            }
        }

        public int TimeBias
        {
            get { return _TimeBias; }
            set
            {
                if (_TimeBias != value)
                {
                    _TimeBias = value;
                    RaisePropertyChanged(() => TimeBias);
                    IsLocationChanged = true;
                }
            }
        }

        public String LocationText
        {
            get { return _LocationText; }
            set
            {
                if (_LocationText != value)
                {
                    _LocationText = value;
                    RaisePropertyChanged(() => LocationText);
                    IsLocationChanged = true;
                }
            }
        }

        /// <summary>
        /// Choosing a location also pushes its coordinates and time bias into the editor through
        /// OnSelectedLocationChanged, after the notification and the dirty flag are raised.
        /// </summary>
        public Location SelectedLocation
        {
            get { return _SelectedLocation; }
            set
            {
                if (_SelectedLocation != value)
                {
                    _SelectedLocation = value;
                    RaisePropertyChanged(() => SelectedLocation);
                    IsLocationChanged = true;

                    OnSelectedLocationChanged();
                }
            }
        }

        public IList<KeyValuePair<String, Location>> LocationOptions
        {
            get { return _LocationOptions; }
            set
            {
                if (_LocationOptions != value)
                {
                    _LocationOptions = value;
                    RaisePropertyChanged(() => LocationOptions);
                }
            }
        }

        public IList<KeyValuePair<String, int>> TimeOffsetOptions
        {
            get { return _TimeOffsetOptions; }
            set
            {
                if (_TimeOffsetOptions != value)
                {
                    _TimeOffsetOptions = value;
                    RaisePropertyChanged(() => TimeOffsetOptions);
                }
            }
        }


        #endregion

        #region Protected Methods

        /// <summary>
        /// UpdateClock is enabled only while IsConnectedToController returns true; the other
        /// commands have no enable condition.
        /// </summary>
        protected void WireCommands()
        {
            _UpdateClockCommand = new DelegateCommand(UpdateClock, IsConnectedToController);
            _UpdateClockMultipleCommand = new DelegateCommand(UpdateClockMultiple);

            _CancelUpdateClockMultipleCommand = new DelegateCommand(CancelUpdateClockMultiple);
            _SaveLocationCommand = new DelegateCommand(SaveLocation);
        }

        protected void UpdateCommandState()
        {
            UpdateCommsCommands();
        }

        /// <summary>
        /// Only the single-controller clock command depends on the connection, so it is the only
        /// one whose CanExecute is re-evaluated here.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            CommandHelper.RaiseCanExecuteChanged(_UpdateClockCommand);
        }

        /// <summary>
        /// Rebuilds the location list on each call, sorted by TimeBias and keyed by each location's
        /// ToString text; OnSelectedControllerChanged matches that key against the controller's
        /// Location string.
        /// </summary>
        protected void GenerateOptions()
        {
            // Location Options.
            IList<KeyValuePair<String, Location>> options = new List<KeyValuePair<String, Location>>();

            List<Location> locations = Location.FindAll().OrderBy(lct => lct.TimeBias).ToList();
            if (locations != null)
            {
                foreach (Location location in locations)
                {
                    options.Add(new KeyValuePair<String, Location>(location.ToString(), location));
                }
            }

            LocationOptions = options;

            // TimeOffset Options.
            if (_TimeOffsetOptions == null)
            {
                IList<KeyValuePair<String, int>> options2 = new List<KeyValuePair<String, int>>();
                // The offset list is built once per instance: steps of 30 from -600 to 1140
                // inclusive give 59 entries, each labelled through
                // DaliFormatHelper.ConvertToTimeOffset.
                for (int i = -600; i <= 1140; i += 30)
                {
                    options2.Add(new KeyValuePair<String, int>(DaliFormatHelper.ConvertToTimeOffset(i), i));
                }

                TimeOffsetOptions = options2;
            }

        }

        /// <summary>
        /// Sets the connected controller's clock through the gateway of the default comm service;
        /// the connection is checked here as well as in CanExecute, and nothing happens when not
        /// connected.
        /// </summary>
        protected void UpdateClock()
        {
            try
            {
                if (IsConnectedToController())
                {
                    DCBMPrime dcbm = DaliCommServiceHelper.DefaultService.Gateway;
                    dcbm.DCBM_Set_Clock(_SelectedController);

                    CurrentProgressStatus.Complete("Controller clock successfully updated.", ActionStatus.Successful);
                }
            }
            catch (Exception er)
            {
                // Any failure is logged, reported as failed in the progress status and shown to
                // the user.
                DaliLogger.Error("Error updating controller clock.", er);

                CurrentProgressStatus.Complete("Error updating controller clock.", ActionStatus.Failed);

                MessageServiceHelper.DefaultService.ShowError("Error updating controller clock.");
            }
        }

        /// <summary>
        /// Offers every known controller, each wrapped in a NewObject, as a fresh list on each
        /// call; the dialog's Apply command then calls ProceedSyncClock.
        /// </summary>
        protected void UpdateClockMultiple()
        {
            // Generate Controller Selection
            IList<NewObject<ControllerInfo>> selection = new List<NewObject<ControllerInfo>>();
            ControllerInfo.FindAll().ToList().ForEach(ctrl =>
            {
                selection.Add(new NewObject<ControllerInfo>(ctrl));
            });
            _SyncClockControllerSelectionVM.ControllerSelection = selection;

            // Show Selection View
            Object owner = ViewModelFactory.DefaultFactory.MainView;
            _SyncClockControllerSelectionVM.ShowDialog(owner);
        }

        /// <summary>
        /// Hides the dialog and runs the multi-controller sync on a background task, so the caller
        /// returns immediately.
        /// </summary>
        protected void ProceedSyncClock()
        {
            if (_SyncClockControllerSelectionVM != null)
            {
                _SyncClockControllerSelectionVM.Hide();
                // Cleared before starting so that a cancel from an earlier run does not stop this
                // one.
                _ShouldCancelUpdateClockMultiple = false;

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        CurrentProgressStatus.IsInterruptible = true;

                        CurrentProgressStatus.StartProgressing("Starting..", 0, 0);

                        // Only entries whose ShouldSaveToDatabase flag is set are synced; copying
                        // them into a list fixes the set and count for the loop.
                        IList<NewObject<ControllerInfo>> selection = _SyncClockControllerSelectionVM.ControllerSelection.Where(no => no.ShouldSaveToDatabase).ToList();

                        IList<ControllerInfo> failedControllers = new List<ControllerInfo>();

                        int controllerCount = selection.Count();

                        // The default comm service is switched to each controller in turn with
                        // UseController, which is why the view's own controller is restored after
                        // the loop.
                        IDaliCommService backupCommService = DaliCommServiceHelper.DefaultService;

                        // Cancellation is checked before each controller, so a controller already
                        // in progress always finishes; with an empty selection the body never runs
                        // and the division below is never reached.
                        for (int i = 0; (i < controllerCount) && (!_ShouldCancelUpdateClockMultiple); i++)
                        {
                            NewObject<ControllerInfo> info = selection[i];

                            // The counter is zero-based, shown before that controller is synced,
                            // and the id is padded to three digits: the second of 4 controllers,
                            // with id 7, reads "Syncing Clock to 'CTRL:007' [1/4 Controllers]..".
                            string progressDescription = string.Format("Syncing Clock to 'CTRL:{2:000}' [{0}/{1} Controllers]..", i, controllerCount, info.Object.ControllerId);
                            // Integer percentage done before this controller: with 3 controllers
                            // the values are 0, 33 and 66.
                            int progressValue = (i * 100) / controllerCount;

                            CurrentProgressStatus.Update(progressDescription, progressValue);

                            // A failure on one controller is recorded and logged without stopping
                            // the rest of the loop.
                            try
                            {
                                CommunicationStatusInfo commStatus = backupCommService.UseController(info.Object.ControllerId);

                                // Controllers that cannot be selected are listed as failed without
                                // any attempt to set their clock.
                                if (commStatus.Status == CommunicationStatus.Success)
                                {
                                    backupCommService.Gateway.DCBM_Set_Clock(info.Object);
                                }
                                else
                                {
                                    failedControllers.Add(info.Object);
                                }
                            }
                            catch (System.Exception er)
                            {
                                failedControllers.Add(info.Object);
                                DaliLogger.Error("Error when updating clock.", er);
                            }
                        }

                        // Set back to user controller.
                        if (_SelectedController != null)
                        {
                            // Switches the service back to the controller selected in this view,
                            // so later single-controller commands reach it again.
                            backupCommService.UseController(_SelectedController.ControllerId);
                        }

                        // Reported as completed even when some controllers failed;
                        // PromptSyncErrorMessage lists those separately.
                        CurrentProgressStatus.Complete("Clock Sync Completed.", ActionStatus.Successful);

                        PromptSyncErrorMessage(failedControllers);
                    }
                    catch (System.Exception er)
                    {
                        DaliLogger.Error("Failed to Sync Clock.", er);

                        CurrentProgressStatus.Complete("Failed to Sync Clock.", ActionStatus.Failed);

                        MessageServiceHelper.DefaultService.ShowError("Failed to Sync Clock.");
                    }

                    // Runs after both success and failure because it sits outside the try/catch.
                    CurrentProgressStatus.IsInterruptible = false;
                });
            }
        }

        /// <summary>
        /// Only raises the flag; the running loop stops before its next controller, and
        /// "Stopping.." stays as the status until the task completes the progress.
        /// </summary>
        protected void CancelUpdateClockMultiple()
        {
            _ShouldCancelUpdateClockMultiple = true;

            CurrentProgressStatus.Status = "Stopping..";
        }

        /// <summary>
        /// Does nothing for an empty list; otherwise shows one error that lists each failed
        /// controller's IdentificationId on its own " - " line.
        /// </summary>
        protected void PromptSyncErrorMessage(IList<ControllerInfo> failedControllers)
        {
            if (failedControllers.Any())
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("Failed to sync clock on the following Controller(s):");
                foreach (ControllerInfo controller in failedControllers)
                {
                    builder.Append(" - ");
                    builder.AppendLine(controller.IdentificationId);
                }

                MessageServiceHelper.DefaultService.ShowError(builder.ToString());
            }
        }

        /// <summary>
        /// Loads the newly selected controller into the editor; a missing latitude, longitude or
        /// time bias becomes 0, which RefreshLocationDetails shows as North and East.
        /// </summary>
        protected override void OnSelectedControllerChanged()
        {
            if (_SelectedController != null)
            {
                double latitude = _SelectedController.Latitude.HasValue ? _SelectedController.Latitude.Value : 0;
                double longitude = _SelectedController.Longitude.HasValue ? _SelectedController.Longitude.Value : 0;
                int timeBias = _SelectedController.TimeBias.HasValue ? _SelectedController.TimeBias.Value : 0;

                // Generate Location Options.
                GenerateOptions();
                var options = _LocationOptions;
                // Looks for a location whose display text equals the controller's Location string;
                // if none matches, only the free text is set and SelectedLocation keeps its
                // previous value.
                var queriedLocations = options.Where<KeyValuePair<String, Location>>(location => location.Key == _SelectedController.Location).ToList();
                if (queriedLocations.Any())
                {
                    LocationText = _SelectedController.Location;
                    // Setting SelectedLocation first fills coordinates from the list entry; the
                    // RefreshLocationDetails call below then overwrites them with the controller's
                    // own stored values.
                    SelectedLocation = queriedLocations.First().Value;
                }
                else
                {
                    LocationText = _SelectedController.Location;
                }

                NameST = _SelectedController.StandardText;
                NameDT = _SelectedController.SummerText;

                RefreshLocationDetails(latitude, longitude, timeBias);

                // The time zone text comes from the machine's current time zone daylight name, not
                // from the controller.
                TimeZoneDesc = TimeZone.CurrentTimeZone.DaylightName;

                // Every setter above marks the location as changed, so the flag is cleared last,
                // making a freshly loaded controller count as unedited.
                Reset();
            }
        }

        /// <summary>
        /// Does nothing when the selection is cleared to null, leaving the current fields as they
        /// are.
        /// </summary>
        protected void OnSelectedLocationChanged()
        {
            if (_SelectedLocation != null)
            {
                RefreshLocationDetails(_SelectedLocation.Latitude, _SelectedLocation.Longitude, _SelectedLocation.TimeBias);
            }
        }

        /// <summary>
        /// Splits signed coordinates into magnitude and hemisphere: latitude -33.9 and longitude
        /// 151.2 give Latitude 33.9 with IsSouth and Longitude 151.2 with IsEast; zero counts as
        /// North or East.
        /// </summary>
        protected void RefreshLocationDetails(double latitude, double longitude, int timeBias)
        {
            // Update properties.
            Latitude = Math.Abs(latitude);
            Longitude = Math.Abs(longitude);

            IsNorth = latitude >= 0;
            // IsSouth and IsWest are derived from the flags just set, so each pair stays opposite.
            IsSouth = !IsNorth;
            IsEast = longitude >= 0;
            IsWest = !IsEast;

            TimeBias = timeBias;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The protected setter means only this class and derived classes can set the flag
        /// directly; Reset is the public way to clear it.
        /// </summary>
        public bool IsLocationChanged
        {
            get { return _IsLocationChanged; }
            protected set
            {
                if (_IsLocationChanged != value)
                {
                    _IsLocationChanged = value;
                    RaisePropertyChanged(() => IsLocationChanged);
                }
            }
        }

        /// <summary>
        /// This class only stores and publishes the flag; nothing here reads it.
        /// </summary>
        public bool IsEditable
        {
            get { return _IsEditable; }
            set
            {
                if (_IsEditable != value)
                {
                    _IsEditable = value;
                    RaisePropertyChanged(() => IsEditable);
                }
            }
        }

        public bool IsClockSyncable
        {
            get { return _IsClockSyncable; }
            set
            {
                if (_IsClockSyncable != value)
                {
                    _IsClockSyncable = value;
                    RaisePropertyChanged(() => IsClockSyncable);
                }
            }
        }

        /// <summary>
        /// Copies the edited values into the selected controller without saving and regardless of
        /// IsLocationChanged; coordinates are rebuilt by passing each magnitude and its North/East
        /// flag to UtilHelper.Sign. _SelectedController is dereferenced, so it must be set.
        /// </summary>
        public void StoreLocation()
        {
            double latitude = UtilHelper.Sign(_Latitude, _IsNorth);
            double longitude = UtilHelper.Sign(Longitude, _IsEast);

            _SelectedController.Location = _LocationText;
            _SelectedController.StandardText = _NameST;
            _SelectedController.SummerText = _NameDT;
            _SelectedController.Latitude = latitude;
            _SelectedController.Longitude = longitude;
            _SelectedController.TimeBias = _TimeBias;
        }

        /// <summary>
        /// Marks the current values as the unedited baseline.
        /// </summary>
        public void Reset()
        {
            IsLocationChanged = false;
        }

        /// <summary>
        /// Same copy as StoreLocation followed by Save, but only when something was edited; before
        /// saving, the status text becomes "Saving..", and a failure is logged and completes the
        /// progress as failed.
        /// </summary>
        protected void SaveLocation()
        {
            if (IsLocationChanged)
            {
                try
                {
                    CurrentProgressStatus.Status = "Saving..";

                    double latitude = UtilHelper.Sign(_Latitude, _IsNorth);
                    double longitude = UtilHelper.Sign(Longitude, _IsEast);

                    _SelectedController.Location = _LocationText;
                    _SelectedController.StandardText = _NameST;
                    _SelectedController.SummerText = _NameDT;
                    _SelectedController.Latitude = latitude;
                    _SelectedController.Longitude = longitude;
                    _SelectedController.TimeBias = _TimeBias;

                    _SelectedController.Save();
                }
                catch (Exception er)
                {
                    DaliLogger.Error("Error updating Controller's Location.", er);

                    CurrentProgressStatus.Complete("Failed to update location.", ActionStatus.Failed);
                }
            }
        }

        #endregion

    }
}
