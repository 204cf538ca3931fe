/*
 * Edits the switch settings of one device point: four SwitchSettingsViewModel tabs are built at
 * construction, and UpdateSwitches binds them to the point's switch data. The point must be set
 * through ECDModel before UpdateSwitches runs, because the switch-count fix, the slave support
 * flag and the captions all read it. Edits are saved to the database and, when the point is online
 * and licensed, written to the device through an ECDSwitchManager. That manager only exists once a
 * Connected communication status has arrived. While a read is running, _IsReadingFromDevice makes
 * dirty changes mark the point's LastUpdateSource as Device, and SaveChanges then skips the device
 * write. Profile copying between switches and XML template load and save run on worker tasks and
 * report through CurrentProgressStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;

using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Data;
using Dali.Common;

using DaliBuilding.Applications.Views;
using DaliBuilding.Applications.Common;
using Dali.Logic;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported to the composition container; the importing constructor receives the view.
    /// </summary>
    [Export]
    public class ECDSwitchSettingsViewModel : CommsActivatableViewModel<IECDSwitchSettingsView>
    {
        /// <summary>
        /// Set by UpdateSwitches when the point's SwitchCount is above 1; GetOtherProfiles uses it
        /// to choose the profile description format.
        /// </summary>
        protected bool _IsMultipleSwitch;
        /// <summary>
        /// Switch data last passed to UpdateSwitches; template loading copies into these entries by
        /// index.
        /// </summary>
        protected IList<DataModel<ECDSwitch>> _Switches;
        /// <summary>
        /// Filled with exactly four entries in the constructor; every loop over indices 0 to 3
        /// relies on that count.
        /// </summary>
        protected IList<SwitchSettingsViewModel> _SwitchesVM;
        /// <summary>
        /// Set from outside, typically by the view; copy dialogs do nothing while it is null.
        /// </summary>
        protected SwitchSettingsViewModel _ActiveSwitchVM;

        protected DataModel<Point> _ECDModel;
        /// <summary>
        /// Created by InitialiseManager; read and write do nothing while it is null.
        /// </summary>
        protected ECDSwitchManager _SwitchManager;

        /// <summary>
        /// True from the start of ReadFromDevice until its worker task finishes, and cleared again
        /// in PreActivate.
        /// </summary>
        protected bool _IsReadingFromDevice = false;

        /// <summary>
        /// Recomputed each time ECDModel is set to a non-null point; IsSlaveSwitch and
        /// GenerateHeaderCaption depend on it.
        /// </summary>
        private bool _SupportSlaveDevice;
        /// <summary>
        /// EditedSwitch of the most recent non-slave switch processed by
        /// UpdateMasterSlaveReference. With slave support and four switches, index 0 sets it, index
        /// 1 uses it as its master, and indices 2 and 3 then overwrite it.
        /// </summary>
        private DataModel<ECDSwitch> _MasterSwitch;
        /// <summary>
        /// Settings view model of the switch at index 1 when slave support is on; UpdateSlaveSwitch
        /// configures it.
        /// </summary>
        private SwitchSettingsViewModel _SlaveSwitchSettingsViewModel;

        /// <summary>
        /// The command fields below are assigned directly in WireCommands, so that assignment
        /// raises no PropertyChanged.
        /// </summary>
        protected ICommand _SaveCommand;
        protected ICommand _SyncCommand;
        protected ICommand _CancelCommand;
        protected ICommand _ReadFromDeviceCommand;
        protected ICommand _ShowCopyProfileDialogCommand;
        protected ICommand _ShowCopyTargetDialogCommand;
        protected ICommand _ShowLoadTemplateCommand;
        protected ICommand _ShowSaveTemplateCommand;

        /// <summary>
        /// Dialog model shared by both copy commands; ReadjustSelectorVm points its apply command
        /// at ProceedCopyProfile.
        /// </summary>
        protected ObjectCheckSelectorViewModel _ObjectSelectorVM;
        /// <summary>
        /// Written by the two Prompt methods before the dialog opens and read by ProceedCopyProfile
        /// when the user applies.
        /// </summary>
        protected CopyMode CurrentCopyMode;

        /// <summary>
        /// CreateVMforSwitches runs here, so the four tab view models exist before any point or
        /// switch data is supplied.
        /// </summary>
        [ImportingConstructor]
        public ECDSwitchSettingsViewModel(IECDSwitchSettingsView view) : base(view)
        {
            CreateVMforSwitches();
            _ObjectSelectorVM = ViewModelFactory.DefaultFactory.Get<ObjectCheckSelectorViewModel>();
        }

        /// <summary>
        /// Chooses the help topic from the point's device model and falls back to the general id
        /// when there is no point or the model is neither of the two listed.
        /// </summary>
        public override int HelpContextId
        {
            get
            {
                if (_ECDModel != null && _ECDModel.Data != null)
                {
                    switch (_ECDModel.Data.Model)
                    {
                        case DeviceModel.DC0402:
                            return 21884;
                        case DeviceModel.Switch:
                            return 21886;
                    }
                }

                return 20471;
            }
        }

        public bool IsMultipleSwitch
        {
            get { return _IsMultipleSwitch; }
            set
            {
                if (_IsMultipleSwitch != value)
                {
                    _IsMultipleSwitch = value;
                    RaisePropertyChanged(() => IsMultipleSwitch);
                }
            }
        }

        /// <summary>
        /// Setting a different point refreshes ViewId and slave support, and re-targets an existing
        /// manager to the point's line type. UpdateCommsCommands runs even when the value becomes
        /// null, so Sync and Read are re-evaluated in both cases.
        /// </summary>
        public DataModel<Point> ECDModel
        {
            get { return _ECDModel; }
            set
            {
                if (_ECDModel != value)
                {
                    _ECDModel = value;
                    RaisePropertyChanged(() => ECDModel);

                    if (_ECDModel != null)
                    {
                        // Data is read without a null check, so a non-null model is expected to
                        // carry data.
                        ViewId = _ECDModel.Data.IdentificationId;

                        // Dc0402 - rev0.2.10 is the first rev with multiple switches 
                        SupportSlaveDevice = CompatibilityHelper.IsCompatible(DaliProperty.Master, (int)DeviceModel.DC0402, 
                            _ECDModel.Data.FirmwareRevision, _ECDModel.Data.gtin);

                        // Only an existing manager is updated; if none exists yet,
                        // InitialiseManager later builds one from the current line type.
                        if (_SwitchManager != null)
                            _SwitchManager.QueryHelper.UpdateLine(_ECDModel.Data.LineType);
                    }

                    UpdateCommsCommands();
                }
            }
        }

        /// <summary>
        /// InitialiseManager assigns the field directly, so replacing the manager there raises no
        /// PropertyChanged.
        /// </summary>
        protected ECDSwitchManager SwitchManager
        {
            get { return _SwitchManager; }
            set
            {
                if (_SwitchManager != value)
                {
                    _SwitchManager = value;
                    RaisePropertyChanged(() => SwitchManager);
                }
            }
        }

        /// <summary>
        /// Because captions and slave detection read this flag, UpdateSwitches must run after
        /// ECDModel has set it.
        /// </summary>
        public bool SupportSlaveDevice
        {
            get { return _SupportSlaveDevice; }
            protected set
            {
                if (_SupportSlaveDevice != value)
                {
                    _SupportSlaveDevice = value;
                    RaisePropertyChanged(() => SupportSlaveDevice);
                }
            }
        }

        public DataModel<ECDSwitch> MasterSwitch
        {
            get { return _MasterSwitch; }
            protected set
            {
                if (_MasterSwitch != value)
                {
                    _MasterSwitch = value;
                    RaisePropertyChanged(() => MasterSwitch);
                }
            }
        }

        /// <summary>
        /// Each command property raises PropertyChanged only when a different instance is assigned.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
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

        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public ICommand ReadFromDeviceCommand
        {
            get { return _ReadFromDeviceCommand; }
            set
            {
                if (_ReadFromDeviceCommand != value)
                {
                    _ReadFromDeviceCommand = value;
                    RaisePropertyChanged(() => ReadFromDeviceCommand);
                }
            }
        }

        public ICommand ShowCopyProfileDialogCommand
        {
            get { return _ShowCopyProfileDialogCommand; }
            set
            {
                if (_ShowCopyProfileDialogCommand != value)
                {
                    _ShowCopyProfileDialogCommand = value;
                    RaisePropertyChanged(() => ShowCopyProfileDialogCommand);
                }
            }
        }

        public ICommand ShowCopyTargetDialogCommand
        {
            get { return _ShowCopyTargetDialogCommand; }
            set
            {
                if (_ShowCopyTargetDialogCommand != value)
                {
                    _ShowCopyTargetDialogCommand = value;
                    RaisePropertyChanged(() => ShowCopyTargetDialogCommand);
                }
            }
        }

        public ICommand ShowLoadTemplateCommand
        {
            get { return _ShowLoadTemplateCommand; }
            set
            {
                if (_ShowLoadTemplateCommand != value)
                {
                    _ShowLoadTemplateCommand = value;
                    RaisePropertyChanged(() => ShowLoadTemplateCommand);
                }
            }
        }

        public ICommand ShowSaveTemplateCommand
        {
            get { return _ShowSaveTemplateCommand; }
            set
            {
                if (_ShowSaveTemplateCommand != value)
                {
                    _ShowSaveTemplateCommand = value;
                    RaisePropertyChanged(() => ShowSaveTemplateCommand);
                }
            }
        }

        public IList<DataModel<ECDSwitch>> Switches
        {
            get { return _Switches; }
            protected set
            {
                if (_Switches != value)
                {
                    _Switches = value;
                    RaisePropertyChanged(() => Switches);
                }
            }
        }

        public IList<SwitchSettingsViewModel> SwitchesVM
        {
            get { return _SwitchesVM; }
            protected set
            {
                if (_SwitchesVM != value)
                {
                    _SwitchesVM = value;
                    RaisePropertyChanged(() => SwitchesVM);
                }
            }
        }

        public SwitchSettingsViewModel ActiveSwitchVM
        {
            get { return _ActiveSwitchVM; }
            set
            {
                if (_ActiveSwitchVM != value)
                {
                    _ActiveSwitchVM = value;
                    RaisePropertyChanged(() => ActiveSwitchVM);
                }
            }
        }

        /// <summary>
        /// A new list is built on every get; the values 0 to 3 match the indices of SwitchesVM.
        /// </summary>
        public IList<KeyValuePair<string, int>> SwitchOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("Switch 1", 0),
                    new KeyValuePair<string, int>("Switch 2", 1),
                    new KeyValuePair<string, int>("Switch 3", 2),
                    new KeyValuePair<string, int>("Switch 4", 3)
                };
            }
        }

        /// <summary>
        /// Each value is the enum cast to short, the same type as ECDSwitch.SlaveType. Only the
        /// Dual entry uses a literal label instead of the enum name.
        /// </summary>
        public IList<KeyValuePair<string, short>> SlaveTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, short>>
                {
                    new KeyValuePair<string, short>(SwitchSlaveType.Default.ToString(), (short)SwitchSlaveType.Default),
                    new KeyValuePair<string, short>("Dual", (short)SwitchSlaveType.Dual),
                    new KeyValuePair<string, short>(SwitchSlaveType.Long.ToString(), (short)SwitchSlaveType.Long),
                    new KeyValuePair<string, short>(SwitchSlaveType.NoChange.ToString(), (short)SwitchSlaveType.NoChange)
                };
            }
        }

        /// <summary>
        /// Only Sync and Read from Device have a CanExecute predicate; the other commands are
        /// always executable.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(SyncChanges);
            _SyncCommand = new DelegateCommand(ForceSync, IsConnectedAndNotOffline);
            _CancelCommand = new DelegateCommand(Cancel);
            _ReadFromDeviceCommand = new DelegateCommand(ReadFromDevice, IsConnectedAndNotOffline);
            _ShowCopyProfileDialogCommand = new DelegateCommand(PromptCopyProfileSettings);
            _ShowCopyTargetDialogCommand = new DelegateCommand(PromptCopyTargetSettings);
            _ShowLoadTemplateCommand = new DelegateCommand(ShowLoadTemplate);
            _ShowSaveTemplateCommand = new DelegateCommand(ShowSaveTemplate);
        }

        /// <summary>
        /// A manager is built only when a status arrives with Connected; any other status leaves
        /// the current manager as it is.
        /// </summary>
        protected override void OnCommunicationStatusRetrieved()
        {
            if (CurrentCommunicationStatus != null && 
                CurrentCommunicationStatus.Status == CommunicationStatus.Connected)
            {
                InitialiseManager();
            }
        }

        /// <summary>
        /// The null check comes first, so the point's data is only read once a point exists.
        /// </summary>
        protected bool IsConnectedAndNotOffline()
        {
            return _ECDModel != null && !_ECDModel.Data.IsOffline && IsConnectedToController();
        }

        /// <summary>
        /// Each call replaces any previous manager with a new one bound to the selected controller,
        /// the point's line type and a comms object from the current socket. Nothing happens
        /// without both a controller and a point.
        /// </summary>
        protected void InitialiseManager()
        {
            if (_SelectedController != null && _ECDModel != null)
            {
                var comms = DaliHelper.GetComms(CurrentCommunicationStatus.Socket, _ECDModel.Data.LineType);
                _SwitchManager = new ECDSwitchManager();
                _SwitchManager.StartUpdateSource(_SelectedController, _ECDModel.Data.LineType, comms);
            }
        }

        /// <summary>
        /// Null switches leave everything unchanged. Example with slave support on and two
        /// switches: index 0 becomes Master, is enabled and sets MasterSwitch. Index 1 becomes
        /// Slave and takes its configuration from the master's SlaveType. Indices 2 and 3 are
        /// deactivated.
        /// </summary>
        public void UpdateSwitches(IList<DataModel<ECDSwitch>> switches)
        {
            if (switches != null)
            {
                // The count fix runs before SwitchCount is read, so the corrected value decides
                // IsMultipleSwitch.
                TryFixSwitchCount(_ECDModel);
                int switchCount = _ECDModel.Data.SwitchCount;
                IsMultipleSwitch = switchCount > 1;
                Switches = switches;

                // Always four passes regardless of how many switches were supplied; extra tab view
                // models are deactivated below.
                for (int index = 0; index < 4; index++)
                {
                    var switchSettingsVm = _SwitchesVM[index];
                    // Captions are regenerated because SupportSlaveDevice may have changed since
                    // the constructor created them.
                    switchSettingsVm.Caption = GenerateHeaderCaption(index);

                    if (index < switches.Count())
                    {
                        bool isSlaveSwitch = IsSlaveSwitch(index);
                        DataModel<ECDSwitch> ecdSwitch = switches[index];
                        switchSettingsVm.UpdateSwitch(_ECDModel, ecdSwitch, IsMultipleSwitch, isSlaveSwitch);

                        switchSettingsVm.IsAdvancedTimingSupported = ECDSwitch.SupportAdvancedTiming(index);

                        // Without slave support every present switch is enabled. With it, only
                        // non-slave switches are enabled here, and the slave keeps its current
                        // Enabled value.
                        if (!_SupportSlaveDevice)
                        {
                            switchSettingsVm.Enabled = true;
                        }
                        else
                        {
                            if (!isSlaveSwitch)
                                switchSettingsVm.Enabled = true;

                            UpdateMasterSlaveReference(switchSettingsVm, isSlaveSwitch);
                        }
                    }
                    else
                    {
                        // Tabs beyond the supplied switch count are deactivated.
                        switchSettingsVm.Deactivate();
                    }
                }
            }
        }

        /// <summary>
        /// For points with the one gtin value tested here that report more than one switch, forces
        /// SwitchCount to 1. Tracking is suspended around the write only if it was not already
        /// suspended, so the previous tracking state is restored afterwards.
        /// </summary>
        private void TryFixSwitchCount(DataModel<Point> ecdSwitch)
        {
            if (ecdSwitch.Data.gtin == 46204004 && ecdSwitch.Data.SwitchCount > 1)
            {
                bool wasSuspended = ecdSwitch.IsTrackingSuspended;
                if (!wasSuspended)
                    ecdSwitch.SuspendTracking();

                ecdSwitch.Data.SwitchCount = 1;

                if (!wasSuspended)
                    ecdSwitch.ResumeTracking();
            }
        }

        /// <summary>
        /// A null view model is ignored. The slave path uses MasterSwitch as set by an earlier
        /// index, so with the slave at index 1 its master comes from index 0. While the master's
        /// SlaveType is applied to the slave, the slave's tracking is suspended.
        /// </summary>
        protected void UpdateMasterSlaveReference(SwitchSettingsViewModel switchSettingsVm, bool isSlaveSwitch)
        {
            if (switchSettingsVm == null)
                return;

            if (isSlaveSwitch)
            {
                _SlaveSwitchSettingsViewModel = switchSettingsVm;

                if (MasterSwitch != null)
                {
                    _SlaveSwitchSettingsViewModel.EditedSwitch.SuspendTracking();
                    UpdateSlaveSwitch(MasterSwitch.Data.SlaveType);
                    _SlaveSwitchSettingsViewModel.EditedSwitch.ResumeTracking();
                }
            }
            else
            {
                MasterSwitch = switchSettingsVm.EditedSwitch;
            }
        }

        /// <summary>
        /// Called from PreActivate; Save and Cancel remove the listener again. The listener is
        /// weak, so it does not keep this view model alive.
        /// </summary>
        protected void AddMasterSlaveListener()
        {
            if (MasterSwitch != null)
            {
                AddWeakEventListener(MasterSwitch.Data, OnMasterSwitchPropertyChanged);
            }
        }

        protected void RemoveMasterSlaveListener()
        {
            if (MasterSwitch != null)
            {
                RemoveWeakEventListener(MasterSwitch.Data, OnMasterSwitchPropertyChanged);
            }
        }

        /// <summary>
        /// Only SlaveType changes are acted on: the slave tab is reconfigured and the user may be
        /// warned.
        /// </summary>
        private void OnMasterSwitchPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "SlaveType" && _MasterSwitch != null)
            {
                UpdateSlaveSwitch(_MasterSwitch.Data.SlaveType);
                WarnUserToPhysicallyDisconnectCable();
            }
        }

        /// <summary>
        /// Warns only when the view is active, no progress operation such as a read or write is
        /// running, the new type is NoChange and the point is online. The caller has already
        /// checked that _MasterSwitch is not null.
        /// </summary>
        protected void WarnUserToPhysicallyDisconnectCable()
        {
            if (IsViewActive && 
                _CurrentProgressStatus != null && !_CurrentProgressStatus.IsProgressing &&
                _MasterSwitch.Data.SlaveType == (short)SwitchSlaveType.NoChange &&
                _ECDModel != null && !_ECDModel.Data.IsOffline)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Please physically disconnect the slave switch");
            }
        }

        /// <summary>
        /// The short is turned into its decimal string and parsed back. Enum.TryParse accepts any
        /// numeric string within range, even one that matches no named member, so only a missing
        /// slave view model stops the update.
        /// </summary>
        protected void UpdateSlaveSwitch(short selectedSlaveSwitchType)
        {
            SwitchSlaveType slaveType;
            if (_SlaveSwitchSettingsViewModel != null && 
                Enum.TryParse(selectedSlaveSwitchType.ToString(), out slaveType))
            {
                _SlaveSwitchSettingsViewModel.ConfigureSlaveSettings(slaveType);

                // Choosing NoChange also returns the main view to its default tab.
                if (slaveType == SwitchSlaveType.NoChange)
                    CommandHelper.Execute(ViewCore.ActivateDefaultTab);
            }
        }

        /// <summary>
        /// Called from the constructor while SupportSlaveDevice is still false, so the initial
        /// captions are "Switch 1" to "Switch 4". A weak listener on each view model tracks IsDirty
        /// changes.
        /// </summary>
        protected void CreateVMforSwitches()
        {
            _SwitchesVM = new List<SwitchSettingsViewModel>();

            for (int index = 0; index < 4; index++)
            {
                var switchSettingsVm = ViewModelFactory.DefaultFactory.Get<SwitchSettingsViewModel>();
                switchSettingsVm.Caption = GenerateHeaderCaption(index);
                AddWeakEventListener(switchSettingsVm, SwitchVM_PropertyChanged);
                _SwitchesVM.Add(switchSettingsVm);
            }
        }

        protected bool IsSlaveSwitch(int switchNo)
        {
            // Only switch 2 can be slave switch
            return _SupportSlaveDevice && switchNo == 1;
        }

        /// <summary>
        /// Example: index 2 gives "Master" with slave support and "Switch 3" without it; index 1
        /// gives "Slave" with slave support.
        /// </summary>
        protected string GenerateHeaderCaption(int switchNo)
        {
            if (_SupportSlaveDevice)
            {
                return (IsSlaveSwitch(switchNo)) ? "Slave" : "Master";
            }
            return string.Format("Switch {0}", switchNo + 1);
        }

        /// <summary>
        /// Any IsDirty change on a tab records the edit source on the point: Device during a read,
        /// otherwise Database. SaveChanges then uses this source to decide whether a device write
        /// is needed.
        /// </summary>
        private void SwitchVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "IsDirty" && _ECDModel != null)
            {
                _ECDModel.Data.LastUpdateSource = _IsReadingFromDevice ? SyncSource.Device : SyncSource.Database;
            }
        }

        /// <summary>
        /// Save with forceSync set, so the device write happens even without dirty switches and
        /// DoSync sends no original point.
        /// </summary>
        protected void ForceSync()
        {
            Save(true);
        }

        protected void SyncChanges()
        {
            Save();
        }

        /// <summary>
        /// The master listener is removed first, then saving runs on a worker task. A non-empty
        /// message is shown as an error even when the database save worked. The view hides only
        /// when the database save succeeded, and hiding still goes through TryCancel.
        /// </summary>
        protected void Save(bool forceSync = false)
        {
            RemoveMasterSlaveListener();

            Task.Factory.StartNew(() => {
                string warningMessage;
                bool isSaved = SaveChanges(forceSync, out warningMessage);
                if (!string.IsNullOrEmpty(warningMessage))
                {

                    MessageServiceHelper.DefaultService.ShowError(warningMessage);
                }
                if (isSaved)
                {
                    Hide();
                }
            });
        }

        /// <summary>
        /// A device write is needed only when the point is online, its last update source is not
        /// Device, and some switch is dirty or forceSync is set. Example: online, Database source,
        /// one dirty switch, licensed and connected, but the write fails. The message becomes
        /// "Failed to sync to 'code'."; the database save then succeeds, the saved-to-database note
        /// is appended, and the progress reads "successfully updated".
        /// </summary>
        public bool SaveChanges(bool forceSync, out string warningMessage)
        {
            warningMessage = String.Empty;
            // The licence is checked before anything else. Without it, a needed write is skipped
            // silently, with no warning, and only the database save runs.
            bool hasLicense = AuthoriseLicense(false);
            bool isSynced = false;
            bool isSavedOk = true;

            var needSync = (_ECDModel.Data.LastUpdateSource != SyncSource.Device && !_ECDModel.Data.IsOffline);
            needSync = needSync && (IsAnySwitchDirty() || forceSync);

            try
            {
                if (needSync)
                {
                    if (hasLicense)
                    {
                        if (IsConnectedToController())
                        {
                            isSynced = DoSync(forceSync);

                            // Offline status is checked again after the write, and a failure
                            // warning is produced only for a point that is still online.
                            if (!ECDModel.Data.IsOffline && !isSynced)
                            {
                                warningMessage = String.Format("Failed to sync to '{0}'.", _ECDModel.Data.Code);
                            }
                        }
                        else
                        {
                            warningMessage = String.Format("Unable to sync to 'CTRL:{0}/{1}'.",
                                    _ECDModel.Data.ControllerId, _ECDModel.Data.Code);
                        }
                    }
                }
            }
            catch (DaliException ex)
            {
                warningMessage = ex.Message;
            }
            finally
            {
                // The database save runs in every case, including after a failed write or a thrown
                // exception.
                isSavedOk = DoSave();

                // The saved-to-database note is added only when a needed write did not happen and
                // a warning already exists. If the database save fails instead, a failure note is
                // appended that mentions whether the device write succeeded.
                if (isSavedOk && needSync != false && !isSynced && !String.IsNullOrEmpty(warningMessage))
                {
                    warningMessage = warningMessage + " Changes successfully saved to database.";
                }
                else if (!isSavedOk)
                {
                    warningMessage = warningMessage + (isSynced ?
                        "Changes successfully synced to the Switch. Failed to save changes to database." :
                        " Failed to save changes to database.");
                }

                // Progress is always completed as Successful; the text says "synced" only when a
                // needed write succeeded.
                CurrentProgressStatus.Complete(needSync && isSynced != false ?
                            string.Format("Switch '{0}' successfully synced.", _ECDModel.Data.Code) :
                            string.Format("Switch '{0}' successfully updated.", _ECDModel.Data.Code), ActionStatus.Successful);
            }
            // Only the database result is returned, so Save can hide the view even after a failed
            // device write.
            return isSavedOk;
        }

        /// <summary>
        /// The point itself is saved, with LastSynced stamped, only when its last update source is
        /// Device. Switch models are saved only for tabs whose IsActive is false and whose
        /// EditedSwitch is dirty. Any exception is logged and turned into a false result.
        /// </summary>
        protected bool DoSave()
        {
            bool saveSuccess = true;
            try
            {
                if (_ECDModel.Data.LastUpdateSource == SyncSource.Device)
                {
                    _ECDModel.Data.LastSynced = DateTime.Now;
                    _ECDModel.Save();
                }

                for (int index = 0; index < 4; index++)
                {
                    var eachSwitchViewModel = _SwitchesVM[index];

                    if (!eachSwitchViewModel.IsActive && 
                        eachSwitchViewModel.EditedSwitch != null && 
                        eachSwitchViewModel.EditedSwitch.IsDirty)
                    {
                        eachSwitchViewModel.EditedSwitch.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to save Switch changes to the database.", ex);
                saveSuccess = false;
            }
            return saveSuccess;
        }

        protected bool DoSync(bool forceSync)
        {
            // Based on the Point object we stored earlier, recreate a point that relates to the ECDModel object
            Point originalPoint = Point.FindByPointId(_ECDModel.Data.PointId);

            // If we're forcing a write to the device or the point was never synced, null out the original point
            if (forceSync || !originalPoint.LastSynced.HasValue)
            {
                originalPoint = null;
            }

            // WriteToDevice returns false without writing when there is no manager or no point.
            return WriteToDevice(originalPoint);
        }

        /// <summary>
        /// Returns true at once when nothing is dirty. Otherwise the user is asked: No returns
        /// false and keeps the edits, Yes cancels the edits on every tab and returns true.
        /// </summary>
        protected bool TryCancel()
        {
            if (IsAnySwitchDirty())
            {
                bool result = MessageServiceHelper.DefaultService.ShowYesNoQuestion(
                    ViewCore, "Data is modified. Discard all changes?");

                if (!result)
                    return false;

                CancelEditAllSwitches();
            }
            return true;
        }

        /// <summary>
        /// The listener is removed before Hide, which may still ask whether to discard edits.
        /// </summary>
        protected void Cancel()
        {
            RemoveMasterSlaveListener();
            Hide();
        }

        /// <summary>
        /// When the view is active and no previous view can be activated, the tree selection moves
        /// one level up instead.
        /// </summary>
        protected void Hide()
        {
            if (TryCancel())
            {
                if (IsViewActive && !ActivatePrevious())
                {
                    var mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainViewModel != null)
                    {
                        mainViewModel.TreeView.SelectUpOneLevel();
                    }
                }
            }
        }

        /// <summary>
        /// Only tabs whose IsActive is false are checked, and the loop stops at the first dirty
        /// switch.
        /// </summary>
        protected bool IsAnySwitchDirty()
        {
            for (int index = 0; index < 4; index++)
            {
                var eachSwitchViewModel = _SwitchesVM[index];
                if (!eachSwitchViewModel.IsActive)
                {
                    DataModel<ECDSwitch> eachSwitch = eachSwitchViewModel.EditedSwitch;
                    if (eachSwitch.IsDirty)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reverts edits on the same set of tabs that IsAnySwitchDirty checks.
        /// </summary>
        protected void CancelEditAllSwitches()
        {
            for (int index = 0; index < 4; index++)
            {
                var eachSwitchViewModel = _SwitchesVM[index];
                if (!eachSwitchViewModel.IsActive)
                {
                    DataModel<ECDSwitch> eachSwitch = eachSwitchViewModel.EditedSwitch;
                    eachSwitch.CancelEdit();
                }
            }
        }

        /// <summary>
        /// Re-queries CanExecute for the two connection-gated commands on top of the base refresh.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            base.UpdateCommsCommands();
            CommandHelper.RaiseCanExecuteChanged(_SyncCommand);
            CommandHelper.RaiseCanExecuteChanged(_ReadFromDeviceCommand);
        }

        /// <summary>
        /// The point's source is set to Device before the worker starts. A save after a read
        /// therefore skips the device write, and DoSave stamps LastSynced on the point.
        /// </summary>
        protected void ReadFromDevice()
        {
            if (_SwitchManager != null && _ECDModel != null)
            {
                // The read runs on a worker task. The flag stays set until the task completes so
                // that dirty edits caused by the read count as device edits. A DaliException also
                // resets it.
                _IsReadingFromDevice = true;
                // The manager reports through this view model's progress status, so its progress
                // appears in the same place.
                _SwitchManager.CurrentProgressStatus = CurrentProgressStatus;

                CurrentProgressStatus.TaskTitle = string.Format("Reading Switch '{0}'", _ECDModel.Data.Code);
                CurrentProgressStatus.StartProgressing("Starting..");

                _ECDModel.Data.LastUpdateSource = SyncSource.Device;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A false result from the read is shown as a warning and recorded as a
                        // Failed progress.
                        if (_SwitchManager.Read(_ECDModel.Data))
                        {
                            CurrentProgressStatus.Complete(string.Format("Read Switch '{0}' completed.", _ECDModel.Data.Code), ActionStatus.Successful);
                        }
                        else
                        {
                            string statusInfo = string.Format("Failed to read Switch '{0}'.", _ECDModel.Data.Code);
                            MessageServiceHelper.DefaultService.ShowWarning(statusInfo);
                            CurrentProgressStatus.Complete(statusInfo, ActionStatus.Failed);
                        }
                        _IsReadingFromDevice = false;
                    }
                    catch (DaliException ex)
                    {
                        _IsReadingFromDevice = false;
                        MessageServiceHelper.DefaultService.ShowError(ex);
                        CurrentProgressStatus.Complete(ex.Message, ActionStatus.Failed);
                    }
                });
            }
        }

        /// <summary>
        /// Runs synchronously on the calling thread, which is Save's worker task. It returns true
        /// only when the manager's write reports success.
        /// </summary>
        protected bool WriteToDevice(Point originalPoint)
        {
            if (_SwitchManager != null && _ECDModel != null)
            {
                _SwitchManager.CurrentProgressStatus = CurrentProgressStatus;
                CurrentProgressStatus.TaskTitle = string.Format("Writing Switch '{0}'", _ECDModel.Data.Code);
                CurrentProgressStatus.StartProgressing("Starting..");
                if (_SwitchManager.Write(_ECDModel.Data, originalPoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The mode is set before the dialog opens, so ProceedCopyProfile copies whole profiles.
        /// </summary>
        protected void PromptCopyProfileSettings()
        {
            if (_ObjectSelectorVM != null)
            {
                CurrentCopyMode = CopyMode.Profile;
                _ObjectSelectorVM.Title = "Copy profile to other profile(s)";
                ShowProfileSelectorDialog();
            }
        }

        /// <summary>
        /// Same dialog as the profile copy, but ProceedCopyProfile then copies only the targets.
        /// </summary>
        protected void PromptCopyTargetSettings()
        {
            if (_ObjectSelectorVM != null)
            {
                CurrentCopyMode = CopyMode.TargetOnly;
                _ObjectSelectorVM.Title = "Copy targets to other profile(s)";
                ShowProfileSelectorDialog();
            }
        }

        /// <summary>
        /// Needs an active switch tab. The selection list is rebuilt and reset each time, then the
        /// dialog is shown with the main view as owner.
        /// </summary>
        protected void ShowProfileSelectorDialog()
        {
            if (_ObjectSelectorVM != null && _ActiveSwitchVM != null)
            {
                _ObjectSelectorVM.ObjectsSelection = GetOtherProfiles();
                _ObjectSelectorVM.ResetToDefaultValues();
                _ObjectSelectorVM.Select();
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _ObjectSelectorVM.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// The file is chosen on the calling thread and loaded on a worker task. DC0402 points with
        /// more than one switch and Switch points load a device template; a single-switch DC0402
        /// loads a one-switch template. Other models leave the result false and show the
        /// invalid-template error.
        /// </summary>
        protected void ShowLoadTemplate()
        {
            var result = FileSelectionServiceHelper.DefaultService.ShowExistingFileSelection(string.Empty, "XML Files (*.xml)|*.xml");

            if (result.SelectionSuccessful)
            {
                Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus.StartProgressingAuto("Loading template..");

                    try
                    {
                        bool isSerialisationSuccessful = false;

                        if (_ECDModel.Data.Model == DeviceModel.DC0402)
                        {
                            if (_ECDModel.Data.SwitchCount > 1)
                                isSerialisationSuccessful = DeserialiseDc0402(result.SelectedPath);
                            else
                                isSerialisationSuccessful = DeserialiseSwitch(result.SelectedPath);
                        }
                        else if (_ECDModel.Data.Model == DeviceModel.Switch)
                        {
                            isSerialisationSuccessful = DeserialiseDc0402(result.SelectedPath);
                        }

                        if (!isSerialisationSuccessful)
                        {
                            // The progress is closed as Successful before the error appears.
                            CurrentProgressStatus.Complete(ActionStatus.Successful);
                            MessageServiceHelper.DefaultService.ShowError("Fail to load. Template is invalid.");
                        }
                            
                    }
                    catch (DaliException dEx)
                    {
                        CurrentProgressStatus.Complete(ActionStatus.Successful);
                        MessageServiceHelper.DefaultService.ShowError(dEx.Message);
                    }
                    catch (Exception ex)
                    {
                        DaliLogger.Error("Error on ShowLoadTemplate()", ex);
                        CurrentProgressStatus.Complete(ActionStatus.Successful);
                        MessageServiceHelper.DefaultService.ShowError("Unknown Error");
                    }
                });
            }
        }

        /// <summary>
        /// The single switch from the template is copied into every entry of Switches; null means
        /// the template did not parse.
        /// </summary>
        protected bool DeserialiseSwitch(string selectedPath)
        {
            var ecdSwitch = DeviceTemplateManager.DeserialiseEcdSwitch(selectedPath);
            if (ecdSwitch != null)
            {
                foreach (var sw in _Switches)
                {
                    DataCopierService.DefaultService.Copy(ecdSwitch, sw.Data);
                }
                CurrentProgressStatus.Complete(string.Format("Successfully load template '{0}'", Path.GetFileName(selectedPath)), ActionStatus.Successful);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A device template is copied index by index up to the shorter list; for example, four
        /// template switches and two point switches copy two. If no list can be read, a
        /// single-switch template is offered for the first switch after a confirmation.
        /// </summary>
        protected bool DeserialiseDc0402(string selectedPath)
        {
            var ecdSwitchList = DeviceTemplateManager.DeserialiseDevice(selectedPath) as IList<ECDSwitch>;
            if (ecdSwitchList != null)
            {
                for (int index = 0; index < ecdSwitchList.Count && index < _Switches.Count; index++)
                {
                    DataCopierService.DefaultService.Copy(ecdSwitchList[index], _Switches[index].Data);
                }

                CurrentProgressStatus.Complete(string.Format("Successfully load template '{0}'", Path.GetFileName(selectedPath)), ActionStatus.Successful);
                return true;
            }
            else
            {
                var ecdSwitch = DeviceTemplateManager.DeserialiseEcdSwitch(selectedPath);
                if (ecdSwitch != null)
                {
                    bool result = MessageServiceHelper.DefaultService.ShowYesNoQuestion("WARNING: Template only contains configuration for the first switch. Load anyway?");
                    if (result)
                    {
                        // The first switch keeps its current SlaveType because the template's
                        // value is overwritten before the copy.
                        ecdSwitch.SlaveType = _Switches[0].Data.SlaveType;
                        DataCopierService.DefaultService.Copy(ecdSwitch, _Switches[0].Data);
                        // Marked Failed to flag that only the first switch was loaded; the method
                        // still returns true.
                        CurrentProgressStatus.Complete(string.Format("Template '{0}' loaded with warning.", Path.GetFileName(selectedPath)), ActionStatus.Failed);
                        return true;
                    }
                }
            }
            // Reached when nothing parses or the user declines the partial load.
            return false;
        }

        /// <summary>
        /// Example default name: controller 3, code SW1, model DC0402 gives
        /// "template_3_SW1_DC0402.xml", proposed in the templates folder under the application base
        /// directory.
        /// </summary>
        protected void ShowSaveTemplate()
        {
            string modelStr = _ECDModel.Data.Model.ToString();
            string defaultFileName = "template_" + _ECDModel.Data.ControllerId + "_" + _ECDModel.Data.Code + "_" + modelStr + ".xml";

            var folderPath = string.Format(@"{0}\templates", AppDomain.CurrentDomain.BaseDirectory);

            var result = FileSelectionServiceHelper.DefaultService.ShowSaveFileSelection(defaultFileName, folderPath, "XML Files (*.xml)|*.xml");

            if (result.SelectionSuccessful)
            {
                Task.Factory.StartNew(() =>
                    {
                        CurrentProgressStatus.StartProgressingAuto("Saving template..");

                        try
                        {
                            bool isSerialisationSuccessful = false;

                            // The serialiser choice mirrors loading: a device template for
                            // multi-switch DC0402 and Switch points, a single-switch template
                            // otherwise. Other models stay false and report a failure.
                            switch (_ECDModel.Data.Model)
                            {
                                case DeviceModel.DC0402:
                                    isSerialisationSuccessful = _ECDModel.Data.SwitchCount > 1 ? 
                                        DeviceTemplateManager.SerialiseDevice(_ECDModel.Data, result.SelectedPath) : 
                                        DeviceTemplateManager.SerialiseEcdSwitch(_ECDModel.Data, result.SelectedPath);
                                    break;

                                case DeviceModel.Switch:
                                    isSerialisationSuccessful = DeviceTemplateManager.SerialiseDevice(_ECDModel.Data, result.SelectedPath);
                                    break;
                            }

                            if (isSerialisationSuccessful)
                            {
                                CurrentProgressStatus.Complete(string.Format("Successfully save template as '{0}'",
                                                   Path.GetFileName(result.SelectedPath)), ActionStatus.Successful);
                            }
                            else
                            {
                                CurrentProgressStatus.Complete(ActionStatus.Successful);
                                MessageServiceHelper.DefaultService.ShowError("Failed to save template.");
                            }
                        }
                        catch (Exception ex)
                        {
                            CurrentProgressStatus.Complete(ActionStatus.Successful);
                            MessageServiceHelper.DefaultService.ShowError(ex.Message);
                        }
                    });
            }
        }

        /// <summary>
        /// Lists every profile on tabs whose IsActive is false, except the profile being edited on
        /// the active tab (compared by reference). Example: with multiple switches, the first
        /// profile of index 1 is "Switch 2 - Profile 1"; otherwise it is "Profile 1". The list is
        /// empty when there is no active profile.
        /// </summary>
        protected IList<ISelectableObject> GetOtherProfiles()
        {
            IList<ISelectableObject> objects = new List<ISelectableObject>();

            if (_ActiveSwitchVM != null && _ActiveSwitchVM.ActiveSwitchProfile != null)
            {
                var activeSwitchProfileVm = _ActiveSwitchVM.ActiveSwitchProfile;

                for (int switchIdx = 0; switchIdx < _SwitchesVM.Count(); switchIdx++)
                {
                    var viewModel = _SwitchesVM[switchIdx];
                    if (viewModel.IsActive)
                        continue;

                    var chkSwitch = viewModel.EditedSwitch;

                    for (int index = 0; index < chkSwitch.Data.Profiles.Count(); index++)
                    {
                        var profile = chkSwitch.Data.Profiles[index];
                        if (activeSwitchProfileVm.SwitchProfileEdited.Data == profile)
                            continue;

                        string desc = (_IsMultipleSwitch) ?
                            string.Format("Switch {0} - Profile {1}", switchIdx + 1, index + 1) : string.Format("Profile {0}", index + 1);

                        ISelectableObject newProfileToBeCopied = new SelectableObject<ECDSwitchProfile>()
                        {
                            Description = desc,
                            RawObject = profile
                        };
                        objects.Add(newProfileToBeCopied);
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// The dialog is hidden first. In Profile mode each selected profile receives a full copy
        /// of the source. In TargetOnly mode targets are copied pairwise up to the shorter target
        /// list. The progress is completed even when nothing was copied.
        /// </summary>
        protected void ProceedCopyProfile()
        {
            _ObjectSelectorVM.Hide();

            var activeSwitchProfileVm = _ActiveSwitchVM.ActiveSwitchProfile;
            if (_ObjectSelectorVM.ObjectsSelection != null && 
                activeSwitchProfileVm != null && 
                activeSwitchProfileVm.SwitchProfileEdited != null)
            {
                var source = activeSwitchProfileVm.SwitchProfileEdited.Data;
                var collection = _ObjectSelectorVM.ObjectsSelected;

                if (collection != null)
                {
                    foreach (var target in collection)
                    {
                        var castedTarget = target as SelectableObject<ECDSwitchProfile>;
                        if (castedTarget != null)
                        {
                            var profile = castedTarget.RawObject;

                            if (CurrentCopyMode == CopyMode.Profile)
                            {
                                DataCopierService.DefaultService.Copy(source, profile);
                            }
                            else
                            {
                                for (int index = 0; index < source.Targets.Count && index < profile.Targets.Count; index++)
                                {
                                    DataCopierService.DefaultService.Copy(source.Targets[index], profile.Targets[index]);
                                }
                            }
                        }
                    }
                }
            }
            CurrentProgressStatus.Complete("Copy Profile Finished.", ActionStatus.Successful);
        }

        /// <summary>
        /// Clearing the read flag stops a previous read from marking new edits as device edits.
        /// Tabs return to their defaults, the shared selector is reconfigured and the master
        /// listener is attached.
        /// </summary>
        public override void PreActivate()
        {
            base.PreActivate();
            _IsReadingFromDevice = false;

            ViewCore.ActivateDefaultTab();
            foreach (var eachSwitchViewModel in _SwitchesVM)
            {
                eachSwitchViewModel.ActivateDefaultTab();
            }

            ReadjustSelectorVm();
            AddMasterSlaveListener();
        }

        /// <summary>
        /// The result is TryCancel's, so it is false when the user chooses to keep unsaved edits.
        /// </summary>
        public override bool PreDeactivate()
        {
            base.PreDeactivate();
            return TryCancel();
        }

        /// <summary>
        /// Reapplied on every activation, so the dialog's apply button always runs
        /// ProceedCopyProfile.
        /// </summary>
        protected void ReadjustSelectorVm()
        {
            if (_ObjectSelectorVM != null)
            {
                _ObjectSelectorVM.ApplyText = "Copy";
                _ObjectSelectorVM.ActionText = "Copy?";
                _ObjectSelectorVM.Width = 320;
                _ObjectSelectorVM.Height = 350;
                _ObjectSelectorVM.IsIdNeeded = false;
                _ObjectSelectorVM.ApplyCommand = new DelegateCommand(ProceedCopyProfile);
            }
        }

        /// <summary>
        /// Selects whether ProceedCopyProfile copies whole profiles or only their targets.
        /// </summary>
        protected enum CopyMode
        {
            Profile, TargetOnly
        }
    }
}
