/*
 * Backs the settings screen for one sensor device: it pairs a point record (ECDModel) with its
 * sensor data (SensorModel), shows up to four sensor profiles through four reusable profile view
 * models, and moves settings between the device, the screen and the database. Setting ECDModel
 * picks the supported features from the device model, and setting SensorModel then binds each
 * profile to its view model and hooks property listeners, so ECDModel should be set first. An
 * ECDSensorManager is created only once communication reports Connected, and all reads, writes and
 * lux reads go through it on background tasks that share CurrentProgressStatus. Saving decides
 * from LastUpdateSource, the offline flag and the dirty state whether to write to the device, and
 * always tries the database save afterwards. The _IsReadingFromDevice flag, set during a device
 * read, makes any edit made by that read count as device-sourced, which in turn stops the next
 * save from writing it back.
 */
using System;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Helpers;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System.ComponentModel.Composition;
using System.Waf.Foundation;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported so the composition container can create the view model, with the view passed in
    /// through the importing constructor.
    /// </summary>
    [Export]
	public class ECDSensorSettingsViewModel : CommsActivatableViewModel<IECDSensorSettingsView>
	{
        /// <summary>
        /// Point record for the device. It supplies Model, LineType, Code, ControllerId, Address,
        /// IsOffline and LastUpdateSource, which decide feature support, the comms line and the
        /// save/sync path.
        /// </summary>
        protected DataModel<Point> _ECDModel;
        /// <summary>
        /// Sensor data being edited, holding the profiles and the switch settings. Its IsDirty
        /// state decides whether a normal save writes to the device.
        /// </summary>
        protected DataModel<ECDSensor> _SensorModel;
        /// <summary>
        /// Four profile view models created once in the constructor and rebound to each new sensor
        /// by UpdateProfiles rather than recreated.
        /// </summary>
        protected IList<SensorProfileSettingsViewModel> _ActiveSensorProfiles;
        /// <summary>
        /// Profile the user is working on. Copy, lux reading and the sequence and advanced editors
        /// all act on it and do nothing when it is null.
        /// </summary>
        protected SensorProfileSettingsViewModel _ActiveSensorProfileVM;
        /// <summary>
        /// Null until a Connected communication status arrives. Device reads, writes and lux reads
        /// are skipped while it is null.
        /// </summary>
        protected ECDSensorManager _SensorManager;
        /// <summary>
        /// True only while ReadFromDevice's background read is running. SensorModel_PropertyChanged
        /// uses it to tag dirty changes as coming from the device.
        /// </summary>
        protected bool _IsReadingFromDevice;

        /// <summary>
        /// Feature flags filled by UpdateSupportAvailability from the device model and copied into
        /// every profile view model when profiles are bound.
        /// </summary>
        private bool _SupportPIR;
        private bool _SupportPE;
        private bool _SupportAdvancedSettings;
        private bool _SupportSwitch;

        #region Commands
        /// <summary>
        /// Backing fields for the commands built in WireCommands. Sync, read-from-device and
        /// read-lux are the only ones with a CanExecute check.
        /// </summary>
        protected ICommand _SaveCommand;
        protected ICommand _SyncCommand;
		protected ICommand _CancelCommand;
        protected ICommand _ReadFromDeviceCommand;
        protected ICommand _ShowCopyProfileDialogCommand;
        protected ICommand _ShowCopyTargetDialogCommand;
        protected ICommand _EditUserSequence1Command;
        protected ICommand _EditUserSequence2Command;
        protected ICommand _ShowAdvancedCommand;
        protected ICommand _ReadLuxCommand;
        protected ICommand _ShowLoadTemplateCommand;
        protected ICommand _ShowSaveTemplateCommand;
        #endregion

        #region ViewModels
        /// <summary>
        /// One selector dialog is shared by both copy actions. CurrentCopyMode tells
        /// ProceedCopyProfile whether to copy whole profiles or only their targets.
        /// </summary>
        protected ObjectCheckSelectorViewModel _ObjectSelectorVM;
        protected SwitchAdvancedSettingsViewModel _SwitchAdvancedSettingsVM;
        protected SwitchSequenceSettingsViewModel _SwitchSequenceSettingsVM;
        #endregion

        /// <summary>
        /// Set just before the selector dialog opens and read when the user applies it.
        /// </summary>
        protected CopyMode CurrentCopyMode;

        [ImportingConstructor]
        public ECDSensorSettingsViewModel(IECDSensorSettingsView view)
            : base(view)
		{
			// Single progress object shared by this view model, the sensor manager and every
			// background task here.
			CurrentProgressStatus = new ProgressStatus();

            // The list has a fixed size of four from the start, so sensors with more profiles have
            // only their first four shown.
            ActiveSensorProfiles = CreateVMforProfiles();
            _ObjectSelectorVM = ViewModelFactory.DefaultFactory.Get<ObjectCheckSelectorViewModel>();
            // Placeholder title. ShowCopyProfileDialog and PromptCopyTargetSettings overwrite it
            // before each showing.
            _ObjectSelectorVM.Title = "Copy Settings to Other Profile(s)";

            _SwitchSequenceSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchSequenceSettingsViewModel>();
            _SwitchAdvancedSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchAdvancedSettingsViewModel>();
        }

        /// <summary>
        /// Chooses a help topic from the device model. If there is no point yet, or the model is
        /// not one of the three sensor kinds, it falls back to the generic sensor settings topic.
        /// </summary>
        public override int HelpContextId
        {
            get 
            {
                // Both checks are needed because the getter can be read before a point has been
                // assigned.
                if (_ECDModel != null && _ECDModel.Data != null)
                {
                    switch (_ECDModel.Data.Model)
                    {
                            // All-In-One SB2/3 and Outdoor Sensor V2
                        case DeviceModel.Sensor:
                            // Both outdoor V1 variants share one help page, while the V2 family
                            // gets its own.
                            return (int)HelpIdentifier.V2SensorSettings;
                            // Outdoor Sensor V1
                        case DeviceModel.SensorPIR:
                            return (int)HelpIdentifier.V1SensorSettings;
                        case DeviceModel.SensorPE:
                            return (int)HelpIdentifier.V1SensorSettings;
                    }
                }
                return (int)HelpIdentifier.SensorSettings;
            }
        }

        /// <summary>
        /// Save runs a normal save and Sync forces a device write. Only the device-facing commands
        /// are gated on an online point and a live controller connection.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(SyncChanges);
            // A forced sync rewrites everything to the device, so it is offered only while the
            // controller is connected and the point is not offline.
            _SyncCommand = new DelegateCommand(ForceSync, IsConnectedAndNotOffline);
            _CancelCommand = new DelegateCommand(Hide);
            _ReadFromDeviceCommand = new DelegateCommand(ReadFromDevice, IsConnectedAndNotOffline);
            _ShowCopyProfileDialogCommand = new DelegateCommand(ShowCopyProfileDialog);
            _ShowCopyTargetDialogCommand = new DelegateCommand(PromptCopyTargetSettings);
            _EditUserSequence1Command = new DelegateCommand(EditUserSequence1);
            _EditUserSequence2Command = new DelegateCommand(EditUserSequence2);
            _ShowAdvancedCommand = new DelegateCommand(ShowAdvanced);
            _ReadLuxCommand = new DelegateCommand(ReadLux, IsConnectedAndNotOffline);
            _ShowLoadTemplateCommand = new DelegateCommand(ShowLoadTemplate);
            _ShowSaveTemplateCommand = new DelegateCommand(ShowSaveTemplate);
        }

        /// <summary>
        /// A manager is built only on a Connected status. Any other status keeps whatever manager
        /// already exists.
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
        /// Guards the device-facing commands. It reads _ECDModel.Data without a null check, so the
        /// point's data must be present whenever _ECDModel is set.
        /// </summary>
        protected bool IsConnectedAndNotOffline()
        {
            return _ECDModel != null && !_ECDModel.Data.IsOffline && IsConnectedToController();
        }

        /// <summary>
        /// Replaces the manager every time a Connected status arrives. Nothing happens until both a
        /// controller and a point are known.
        /// </summary>
        protected void InitialiseManager()
        {
            if (_SelectedController != null && _ECDModel != null)
            {
                // The comms object is chosen by the current socket and the point's line type, so
                // the manager talks on the line the device sits on.
                var comms = DaliHelper.GetComms(CurrentCommunicationStatus.Socket, _ECDModel.Data.LineType);
                _SensorManager = new ECDSensorManager();
                _SensorManager.StartUpdateSource(_SelectedController, _ECDModel.Data.LineType, comms);
            }
        }

        /// <summary>
        /// Assigning a new point refreshes the view id, the feature flags and the manager's line.
        /// It then re-evaluates the comms commands, including when the value is null, so they
        /// disable without a point.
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
                        ViewId = _ECDModel.Data.IdentificationId;
                        // Feature flags must be set here, before SensorModel is assigned, because
                        // UpdateProfiles copies them into the profile view models.
                        UpdateSupportAvailability(_ECDModel);

                        if (_SensorManager != null)
                        {
                            // An existing manager is pointed at the new point's line instead of
                            // being rebuilt. A point set before the connection arrives is picked
                            // up later by InitialiseManager.
                            _SensorManager.QueryHelper.UpdateLine(_ECDModel.Data.LineType);
                        }
                    }

                    // Connectivity and the offline flag may have changed with the point, so the
                    // CanExecute state is re-raised.
                    UpdateCommsCommands();
                }
            }
        }

        /// <summary>
        /// Swapping sensors first detaches every listener from the old model, its data and its
        /// profiles, so edits to the old sensor no longer reach this view model. The new sensor is
        /// then bound to the profile view models before its listeners are attached.
        /// </summary>
        public DataModel<ECDSensor> SensorModel
        {
            get { return _SensorModel; }
            set
            {
                if (_SensorModel != value)
                {
                    if (_SensorModel != null)
                    {
                        RemoveWeakEventListener(_SensorModel, SensorModel_PropertyChanged);
                        RemoveWeakEventListener(_SensorModel.Data, Sensor_PropertyChanged);
                        // The profiles list of the outgoing sensor is used here, so the same
                        // profile objects that were subscribed get unsubscribed.
                        RemoveListenerProfile(_SensorModel.Data.Profiles);
                    }

                    _SensorModel = value;
                    RaisePropertyChanged(() => SensorModel);
                    // Binds profiles using the current feature flags and _ECDModel, which is why
                    // the point has to be assigned first.
                    UpdateProfiles(_SensorModel);

                    AddWeakEventListener(_SensorModel, SensorModel_PropertyChanged);
                    AddWeakEventListener(_SensorModel.Data, Sensor_PropertyChanged);
                    // Each profile is watched individually so a detection-mode change can force
                    // matching on/off modes.
                    AddListenerProfile(_SensorModel.Data.Profiles);
                }
            }
        }

        /// <summary>
        /// Fixed set of four profile view models, exposed for the view to display.
        /// </summary>
        public IList<SensorProfileSettingsViewModel> ActiveSensorProfiles
        {
            get { return _ActiveSensorProfiles; }
            set
            {
                if (_ActiveSensorProfiles != value)
                {
                    _ActiveSensorProfiles = value;
                    RaisePropertyChanged(() => ActiveSensorProfiles);
                }
            }
        }

        /// <summary>
        /// Change notification lets the view follow the selected profile. Every profile-scoped
        /// action reads this property at the moment it runs.
        /// </summary>
        public SensorProfileSettingsViewModel ActiveSensorProfileVM
        {
            get { return _ActiveSensorProfileVM; }
            set
            {
                if (_ActiveSensorProfileVM != value)
                {
                    _ActiveSensorProfileVM = value;
                    RaisePropertyChanged(() => ActiveSensorProfileVM);
                }
            }
        }

        protected ECDSensorManager SensorManager
        {
            get { return _SensorManager; }
            set
            {
                if (_SensorManager != value)
                {
                    _SensorManager = value;
                    RaisePropertyChanged(() => SensorManager);
                }
            }
        }

        /// <summary>
        /// The feature flags below only raise change notifications when the value actually changes,
        /// so repeated assignment from the same model is silent.
        /// </summary>
        public bool SupportPIR
        {
            get { return _SupportPIR; }
            set
            {
                if (_SupportPIR != value)
                {
                    _SupportPIR = value;
                    RaisePropertyChanged(() => SupportPIR);
                }
            }
        }

        public bool SupportPE
        {
            get { return _SupportPE; }
            set
            {
                if (_SupportPE != value)
                {
                    _SupportPE = value;
                    RaisePropertyChanged(() => SupportPE);
                }
            }
        }

        public bool SupportAdvancedSettings
        {
            get { return _SupportAdvancedSettings; }
            set
            {
                if (_SupportAdvancedSettings != value)
                {
                    _SupportAdvancedSettings = value;
                    RaisePropertyChanged(() => SupportAdvancedSettings);
                }
            }
        }

        public bool SupportSwitch
        {
            get { return _SupportSwitch; }
            set
            {
                if (_SupportSwitch != value)
                {
                    _SupportSwitch = value;
                    RaisePropertyChanged(() => SupportSwitch);
                }
            }
        }

        // Commands

        #region Commands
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

        public ICommand EditUserSequence1Command
        {
            get { return _EditUserSequence1Command; }
            set
            {
                if (_EditUserSequence1Command != value)
                {
                    _EditUserSequence1Command = value;
                    RaisePropertyChanged(() => EditUserSequence1Command);
                }
            }
        }

        public ICommand EditUserSequence2Command
        {
            get { return _EditUserSequence2Command; }
            set
            {
                if (_EditUserSequence2Command != value)
                {
                    _EditUserSequence2Command = value;
                    RaisePropertyChanged(() => EditUserSequence2Command);
                }
            }
        }

        public ICommand ShowAdvancedCommand
        {
            get { return _ShowAdvancedCommand; }
            set
            {
                if (_ShowAdvancedCommand != value)
                {
                    _ShowAdvancedCommand = value;
                    RaisePropertyChanged(() => ShowAdvancedCommand);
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
        #endregion

        // VMs

        protected IList<SensorProfileSettingsViewModel> CreateVMforProfiles()
        {
            // Builds exactly four profile view models, each sharing this view model's read-lux
            // command. Unused ones keep their previous binding if a sensor has fewer profiles.
            IList<SensorProfileSettingsViewModel> profileVMs = new List<SensorProfileSettingsViewModel>();

            for (int i = 0; i < 4; i++)
            {
                var svm = ViewModelFactory.DefaultFactory.Get<SensorProfileSettingsViewModel>();
                svm.ReadLuxCommand = _ReadLuxCommand;
                profileVMs.Add(svm);
            }
            return profileVMs;
        }

        protected void UpdateProfiles(DataModel<ECDSensor> ecdSensor)
        {
            if (ecdSensor == null)
            {
                return;
            }
            // Tracking on the sensor model is paused while the view models are rebound and resumed
            // after the loop.
            ecdSensor.SuspendTracking();

            // Update Switch
            DataModel<ECDSwitch> switchModel = null;
            // Only switch-capable models get a switch model. Without it, every profile is bound
            // with null switch models.
            if (_SupportSwitch)
            {
                switchModel = new DataModel<ECDSwitch>(ecdSensor.Data.Switch);
                // The sequence editor's delay configuration mode is taken from the switch data
                // each time a sensor is bound.
                _SwitchSequenceSettingsVM.DelayConfigMode = switchModel.Data.GetDelayConfigMode();
            }

            // Binding Corresponding Models to VMs
            var sensorProfiles = ecdSensor.Data.Profiles;
            // Iterates the sensor's profiles but only binds those with a matching view model, so
            // index 4 and above are skipped.
            for (int i = 0; i < sensorProfiles.Count(); i++)
            {
                if (i < _ActiveSensorProfiles.Count())
                {
                    ECDSensorProfile profile = sensorProfiles[i];

                    var profileVM = _ActiveSensorProfiles[i];        // Already prepared during initialisation
                    if (profileVM != null)
                    {
                        var profileModel = new DataModel<ECDSensorProfile>(profile);
                        // Captions are one-based: index 0 becomes "Profile 1" and index 3 becomes
                        // "Profile 4".
                        profileVM.Caption = string.Format("Profile {0}", (i + 1));
                        profileVM.SupportPIR = _SupportPIR;
                        profileVM.SupportPE = _SupportPE;
                        // Twilight PIR needs both PIR and PE support and a firmware revision of at
                        // least 514. For example, a model supporting both with revision 513 gets
                        // false, and with 514 gets true.
                        profileVM.SupportTwilightPIR = _SupportPIR && _SupportPE && (ecdSensor.Data.FirmwareRevision >= 514);
                        // A profile gets the switch profile with the same index only when one
                        // exists. Otherwise the switch arguments are null while _SupportSwitch is
                        // still passed through.
                        if (switchModel != null && i < switchModel.Data.Profiles.Count())
                        {
                            var switchProfileModel = new DataModel<ECDSwitchProfile>(switchModel.Data.Profiles[i]);
                            profileVM.UpdateSensorProfile(_ECDModel, ecdSensor, profileModel, switchModel, switchProfileModel, _SupportSwitch);
                        }
                        else
                        {
                            profileVM.UpdateSensorProfile(_ECDModel, ecdSensor, profileModel, null, null, _SupportSwitch);
                        }
                    }
                }
            }
            ecdSensor.ResumeTracking();
        }

        /// <summary>
        /// Sets the three flags as a group for each known device model. Any other model value
        /// leaves the flags from the previous point unchanged.
        /// </summary>
        private void UpdateSupportAvailability(DataModel<Point> ecdModel)
        {
            if (ecdModel != null)
            {
                switch (ecdModel.Data.Model)
                {
                    // All-In-One SB2/3 and Outdoor Sensor V2
                    case DeviceModel.Sensor:
                        // The V2 family supports PIR, PE and the switch.
                        SupportPIR = true;
                        SupportPE = true;
                        SupportSwitch = true;
                        break;
                    // Outdoor Sensor V1
                    case DeviceModel.SensorPIR:
                        SupportPIR = true;
                        SupportPE = false;
                        SupportSwitch = false;
                        break;
                    // SBDWO
                    case DeviceModel.SensorPE:
                        SupportPIR = false;
                        SupportPE = true;
                        SupportSwitch = false;
                        break;
                }
            }
        }

        // Event Notifications

        private void SensorModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Every change of IsDirty stamps the point with where the change came from: Device
            // during a device read and Software otherwise. SaveChanges skips the device write and
            // DoSave stamps LastSynced when the source is Device.
            if (propertyChangedEventArgs.PropertyName == "IsDirty" && _ECDModel != null)
            {
				_ECDModel.Data.LastUpdateSource = _IsReadingFromDevice ? SyncSource.Device : SyncSource.Software;
            }
        }

        private void Sensor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "PermissionMode" && _SensorModel != null)
            {
                // PermissionMode is stored as a short, so it is compared against the enum value
                // cast to short. The result is pushed to all four profile view models.
                var isStandaloneMode = _SensorModel.Data.PermissionMode == (short)EPermissionMode.Standalone;
                UpdateStandaloneMode(isStandaloneMode);
            }
        }

        /// <summary>
        /// Subscribes to each profile. A null list is ignored, and the list must be the same one
        /// later handed to RemoveListenerProfile.
        /// </summary>
        private void AddListenerProfile(IList<ECDSensorProfile> profiles)
        {
            if (profiles != null)
            {
                foreach (var profile in profiles)
                {
                    AddWeakEventListener(profile, SensorProfile_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Mirror of AddListenerProfile. It unsubscribes each profile of the given list and does
        /// nothing for a null list.
        /// </summary>
        private void RemoveListenerProfile(IList<ECDSensorProfile> profiles)
        {
            if (profiles != null)
            {
                foreach (var profile in profiles)
                {
                    RemoveWeakEventListener(profile, SensorProfile_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Force PIR settiings on changing the detection mode from PE only to PIR or PE & PIR.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyChangedEventArgs"></param>
        private void SensorProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only DetectionMode changes are handled. The forcing applies only while the view is
            // active and no progress is running, so values changed by a running read or write are
            // left as they arrive.
            if (propertyChangedEventArgs.PropertyName == "DetectionMode")
            {
                try
                {
                    var sensorProfile = sender as ECDSensorProfile;
                    if (sensorProfile != null && IsViewActive &&
                        _CurrentProgressStatus != null && !_CurrentProgressStatus.IsProgressing &&
                        sensorProfile.DetectionMode == DetectionMode.BothPIREnable)
                    {
                        // Switching to BothPIREnable sets OffMode and OnMode to their PIR-enabled
                        // values at once.
                        sensorProfile.OffMode = OffMode.SwitchOffAndPIREnable;
                        sensorProfile.OnMode = OnMode.PIREnableOnlyAndSwitchOffOnPhotoSensorEnable;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed so a bad profile update does not break
                    // property notification.
                    AppLoggerService.DefaultService.Error("Fail to force settings on change of sensor detection mode", ex);
                }
            }
        }

        // Actions
        #region Actions
        protected void ForceSync()
        {
            // Forced variant: sync is attempted even when the sensor is not dirty, and the stored
            // point is not passed to the manager.
            Save(true);
        }

        protected void SyncChanges()
        {
            // Normal save: the device write happens only when the sensor has unsaved changes.
            Save(false);
        }

        protected void Save(bool forceSync = false)
        {
            // The whole save runs on a background task. Any warning is shown as an error, and the
            // screen closes only when the database save succeeded.
            Task.Factory.StartNew(() =>
            {
                string warningMessage;
                var successSave = SaveChanges(forceSync, out warningMessage);

                if (!String.IsNullOrEmpty(warningMessage))
                {
                    MessageServiceHelper.DefaultService.ShowError(warningMessage);
                }
                if (successSave)
                {
                    Hide();
                }
            });
        }

        /// <summary>
        /// Save with more options and return all status via arguments
        /// </summary>
        /// <param name="forceSync">True to sync without checking current state</param>
        /// <param name="warningMessage">Warning Message from the operation</param>
        /// <returns></returns>
        public bool SaveChanges(bool forceSync, out string warningMessage)
        {
            // Trace for a connected, licensed, online point whose LastUpdateSource is Software and
            // whose sensor is dirty: isSyncNeeded is true, DoSync runs and DoSave runs in finally.
            // If the source were Device, only DoSave would run and no warning is produced.
            warningMessage = string.Empty;
            // The license check is silent here. An unlicensed configuration skips the device write
            // without a warning, but still saves to the database.
            bool isConfigurationManaged = AuthoriseLicense(notifyError: false);
            bool successSync = false;
            bool successSave = true;
            // No sync is needed when the data last came from the device or the point is offline.
            // Otherwise a sync is needed when the sensor is dirty or a sync is forced.
            bool isSyncNeeded = ((_ECDModel.Data.LastUpdateSource != SyncSource.Device && !_ECDModel.Data.IsOffline) &&
                        (_SensorModel.IsDirty || forceSync));
            // The sensor model is captured once so the sync and the save use the same instance.
            var sensorModelToSave = _SensorModel;
            try
            {
                if (isSyncNeeded)
                {
                    if (isConfigurationManaged)
                    {
                        if (IsConnectedToController())
                        {
                            successSync = DoSync(forceSync, sensorModelToSave);
                            if (!ECDModel.Data.IsOffline && !successSync)
                            {
                                // The offline flag is checked again after the write, and the
                                // failure warning is set only when the point is still online.
                                warningMessage = string.Format("Failed to sync to '{0}'.", _ECDModel.Data.Code);
                            }
                        }
                        else
                        {
                            // With no controller connection the sync is skipped and the warning
                            // names the controller id and point code.
                            warningMessage = string.Format("Unable to sync to 'CTRL:{0}/{1}'.", _ECDModel.Data.ControllerId, _ECDModel.Data.Code);
                        }
                    }
                }
            }
            catch (DaliException ex)
            {
                // Only DaliException is turned into a warning. Other exceptions still run the
                // finally block and then propagate to the caller.
                warningMessage = ex.Message;
            }
            finally
            {
                // The database save sits in finally, so it runs whether the sync succeeded, failed
                // or threw.
                successSave = DoSave(sensorModelToSave);
                if (successSave)
                {
                    if (isSyncNeeded && !successSync && !String.IsNullOrEmpty(warningMessage))
                    {
                        // When a needed sync failed but the database save worked, the note is
                        // appended to the existing warning so the user knows the edits were kept.
                        warningMessage += " Changes successfully saved to database.";
                    }
                }
                else
                {
                    warningMessage += (successSync ? "Changes successfully synced to the Sensor. Failed to save changes to database." : " Failed to save changes to database.");
                }

                // Progress always completes as Success. The "synced" wording is used only when a
                // sync was needed and worked, and "updated" is used otherwise.
                CurrentProgressStatus.Complete((isSyncNeeded && successSync)
                    ? string.Format("Sensor '{0}' successfully synced.", _ECDModel.Data.Code)
                    : string.Format("Sensor '{0}' successfully updated.", _ECDModel.Data.Code),
                ActionStatus.Success);
            }
            // The result reflects only the database save. Save uses it to decide whether to close
            // the screen.
            return successSave;
        }

        /// <summary>
        /// Save the model to Database
        /// </summary>
        /// <param name="sensorModel"></param>
        /// <returns></returns>
        protected bool DoSave(DataModel<ECDSensor> sensorModel)
        {
            // Any exception is logged and reported as false, so SaveChanges can append its
            // database failure text.
            try
            {
                // Data that came from the device is taken to already match it, so the point is
                // stamped with the current time as its last sync and saved as well.
                if (_ECDModel.Data.LastUpdateSource == SyncSource.Device)
                {
                    _ECDModel.Data.LastSynced = DateTime.Now;
                    _ECDModel.Save();
                }
                // The sensor's own save result becomes the result of the method.
                var successSaveSensor = sensorModel.Save();
                return successSaveSensor;
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to save Sensor changes to the database.", ex);
                return false;
            }
        }

        /// <summary>
        /// Sync the ECDModel and EcdSensorModel to Device
        /// </summary>
        /// <param name="forceSync">Force sync without check existing settings</param>
        /// <param name="sensorModel"></param>
        /// <returns></returns>
        protected bool DoSync(bool forceSync, DataModel<ECDSensor> sensorModel)
        {
            // The stored copy of the point is fetched fresh from the database by id. It is
            // replaced with null when the sync is forced or the point has never been synced.
            Point originalPoint = Point.FindByPointId(_ECDModel.Data.PointId);
            if (forceSync || !originalPoint.LastSynced.HasValue)
            {
                originalPoint = null;
            }

            // The sensorModel argument is not passed on. The manager writes _ECDModel.Data against
            // the chosen original point.
            return WriteToDevice(originalPoint);
        }

        protected bool WriteToDevice(Point originalPoint)
        {
            // Returns false without touching the device when there is no manager or no point.
            if (_SensorManager != null && _ECDModel != null)
            {
                // The manager reports into the shared progress object, which is started with a
                // title naming the sensor before the write begins.
                _SensorManager.CurrentProgressStatus = CurrentProgressStatus;
                CurrentProgressStatus.TaskTitle = string.Format("Writing Sensor '{0}'", _ECDModel.Data.Code);
                CurrentProgressStatus.StartProgressing("Starting..");
                if (_SensorManager.Write(_ECDModel.Data, originalPoint))
                {
                    return true;
                }
            }
            return false;
        }

        protected bool TryCancel()
        {
            // A clean or missing sensor lets the caller proceed at once. A dirty one asks the user
            // first.
            if (_SensorModel != null && _SensorModel.IsDirty)
            {
                var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                // Declining keeps the edits and returns false, which blocks both Hide and
                // PreDeactivate.
                if (!proceed) return false;

                // Accepting reverts the sensor model to its last saved state before leaving.
                _SensorModel.CancelEdit();
            }
            return true;
        }

        protected void Hide()
        {
            // Leaves only when pending edits were resolved and this view is the active one. It
            // falls back to moving the tree selection up one level when there is no previous view
            // to return to.
            if (TryCancel() && IsViewActive)
            {
                if (!ActivatePrevious())
                {
                    MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainViewModel != null)
                    {
                        mainViewModel.TreeView.SelectUpOneLevel();
                    }
                }
            }
        }
        #endregion

        public override void PreActivate()
        {
            // A fresh activation never starts in reading mode, and the selector dialog is
            // reconfigured for copying.
            base.PreActivate();
            _IsReadingFromDevice = false;
            ReadjustSelectorVm();
        }

        public override bool PreDeactivate()
        {
            // Deactivation is refused if the user chooses to keep unsaved changes.
            return TryCancel();
        }

        protected void ReadjustSelectorVm()
        {
            if (_ObjectSelectorVM != null)
            {
                // The selector's texts, size and apply command are reset on each activation, so
                // they are back to the copy settings even if the dialog was reconfigured
                // elsewhere.
                _ObjectSelectorVM.ApplyText = "Copy";
                _ObjectSelectorVM.ActionText = "Copy?";
                _ObjectSelectorVM.Width = 320;
                _ObjectSelectorVM.Height = 350;
                _ObjectSelectorVM.IsIdNeeded = false;
                _ObjectSelectorVM.ApplyCommand = new DelegateCommand(ProceedCopyProfile);
            }
        }

        public override void PostActivate()
        {
            base.PostActivate();
            // Each activation opens on the first tab. Each profile then shows its PIR tab when PIR
            // is supported and its PE tab otherwise.
            ViewCore.ActivateFirstTab();
            if (_ActiveSensorProfiles != null && _ActiveSensorProfiles.Count > 0)
            {
                foreach (var profile in _ActiveSensorProfiles)
                {
                    if (_SupportPIR)
                    {
                        profile.ActivatePIRSensorTab();
                    }
                    else
                    {
                        profile.ActivatePESensorTab();
                    }
                }
            }
        }

        protected override void UpdateCommsCommands()
        {
            // Besides the base commands, the three connection-gated commands re-query CanExecute
            // so they enable or disable with the connection.
            base.UpdateCommsCommands();

            CommandHelper.RaiseCanExecuteChanged(_SyncCommand);
            CommandHelper.RaiseCanExecuteChanged(_ReadFromDeviceCommand);
            CommandHelper.RaiseCanExecuteChanged(_ReadLuxCommand);
        }

        #region Non Toolbar Actions

        /// <summary>
        /// Read data from device
        /// </summary>
        protected void ReadFromDevice()
        {
            // Needs both a manager and a point, otherwise nothing happens. The progress object is
            // set up on the calling thread before the background read starts.
            if (_SensorManager != null && _ECDModel != null)
            {
                _IsReadingFromDevice = true;
                _SensorManager.CurrentProgressStatus = CurrentProgressStatus;
                CurrentProgressStatus.TaskTitle = string.Format("Reading Sensor '{0}'", _ECDModel.Data.Code);
                CurrentProgressStatus.StartProgressing("Starting..");
                // The point is marked as device-sourced before reading, so a following save stores
                // the read values without writing them back to the device.
                _ECDModel.Data.LastUpdateSource = SyncSource.Device;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // A false result shows a warning and completes progress as failed. A
                        // DaliException shows an error instead, and other exceptions are not
                        // caught here.
                        if (_SensorManager.Read(_ECDModel.Data))
                        {
                            CurrentProgressStatus.Complete(string.Format("Read Sensor '{0}' completed.", _ECDModel.Data.Code), ActionStatus.Success);
                        }
                        else
                        {
                            var failMsg = string.Format("Failed to read Sensor '{0}'.", _ECDModel.Data.Code);
                            MessageServiceHelper.DefaultService.ShowWarning(failMsg);
                            CurrentProgressStatus.Complete(failMsg, ActionStatus.Fail);
                        }
                    }
                    catch (DaliException ex)
                    {
                        MessageServiceHelper.DefaultService.ShowError(ex);
                        CurrentProgressStatus.Complete(ex.Message, ActionStatus.Fail);
                    }
                    finally
                    {
                        // The flag is cleared in finally so a failed read does not leave later
                        // edits tagged as device-sourced.
                        _IsReadingFromDevice = false;
                    }
                });
            }
        }

        protected void ShowCopyProfileDialog()
        {
            if (_ObjectSelectorVM != null)
            {
                // Whole-profile copy mode. ProceedCopyProfile copies every setting of the active
                // profile into each selected profile.
                CurrentCopyMode = CopyMode.Profile;
                _ObjectSelectorVM.Title = "Copy profile to other profile(s)";
                ShowProfileSelectorDialog();
            }
        }

        protected void PromptCopyTargetSettings()
        {
            if (_ObjectSelectorVM != null)
            {
                // Targets-only copy mode. Only the target entries are copied, index by index.
                CurrentCopyMode = CopyMode.TargetOnly;
                _ObjectSelectorVM.Title = "Copy targets to other profile(s)";
                ShowProfileSelectorDialog();
            }
        }

        protected void ShowProfileSelectorDialog()
        {
            // Without an active profile there is nothing to copy from, so the dialog does not
            // open. The options are rebuilt each time so they exclude the current profile.
            if (_ObjectSelectorVM != null && _ActiveSensorProfileVM != null)
            {
                _ObjectSelectorVM.ObjectsSelection = GetOtherProfiles();
                _ObjectSelectorVM.ResetToDefaultValues();
                _ObjectSelectorVM.Select();
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _ObjectSelectorVM.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// Lists every profile of the active view model's sensor except the active one, matched by
        /// reference. For example, with profile 2 active and four profiles, the options are
        /// "Profile 1", "Profile 3" and "Profile 4".
        /// </summary>
        protected IList<ISelectableObject> GetOtherProfiles()
        {
            IList<ISelectableObject> options = new List<ISelectableObject>();
            if (_ActiveSensorProfileVM != null)
            {
                var sensorModel = _ActiveSensorProfileVM.SensorModel;
                for (int i = 0; i < sensorModel.Data.Profiles.Count(); i++)
                {
                    var profile = sensorModel.Data.Profiles[i];
                    if (_ActiveSensorProfileVM.SensorProfileModel.Data != profile)
                    {
                        var profileName = string.Format("Profile {0}", (i + 1));
                        ISelectableObject selectableProfileOption = new SelectableObject<ECDSensorProfile>() { Description = profileName, RawObject = profile};
                        options.Add(selectableProfileOption);
                    }
                }
            }
            return options;
        }

        protected void ProceedCopyProfile()
        {
            // The dialog is hidden before copying. Progress is reported as finished even when
            // nothing was selected.
            _ObjectSelectorVM.Hide();
            if (_ObjectSelectorVM.ObjectsSelection != null
                && _ActiveSensorProfileVM != null
                && _ActiveSensorProfileVM.SensorProfileModel != null)
            {
                var originalProfile = _ActiveSensorProfileVM.SensorProfileModel.Data;
                var otherProfileOptions = _ObjectSelectorVM.ObjectsSelected;

                if (otherProfileOptions != null)
                {
                    foreach (ISelectableObject option in otherProfileOptions)
                    {
                        var selectableProfileOption = option as SelectableObject<ECDSensorProfile>;
                        if (selectableProfileOption != null)
                        {
                            var targetProfile = selectableProfileOption.RawObject;
                            if (CurrentCopyMode == CopyMode.Profile)
                            {
                                DataCopierService.DefaultService.Copy(originalProfile, targetProfile);
                            }
                            else
                            {
                                // Targets are paired by index up to the shorter list. For example,
                                // a source with 3 targets and a destination with 2 copies only
                                // indices 0 and 1.
                                for (int i = 0; i < originalProfile.Targets.Count && i < targetProfile.Targets.Count; i++)
                                {
                                    DataCopierService.DefaultService.Copy(originalProfile.Targets[i], targetProfile.Targets[i]);
                                }
                            }
                            
                        }
                    }
                }
            }

            CurrentProgressStatus.Complete("Copy Profile Finished.", ActionStatus.Success);
        }

        /// <summary>
        /// User sequence 1 is index 0 of the switch's user sequences. A missing sequence is passed
        /// to the editor as null.
        /// </summary>
        protected void EditUserSequence1()
        {
            _SwitchSequenceSettingsVM.Title = "Edit User Sequence 1";
            _SwitchSequenceSettingsVM.SelectedSequenceModel = GetUserSequenceModel(0);
            _SwitchSequenceSettingsVM.HelpContextId = (int)HelpIdentifier.UserSeqEditor;
            var mainView = ViewModelFactory.DefaultFactory.MainView;
            _SwitchSequenceSettingsVM.ShowDialog(mainView);
        }

        /// <summary>
        /// User sequence 2 is index 1, and the editor is otherwise configured the same way as for
        /// sequence 1.
        /// </summary>
        protected void EditUserSequence2()
        {
            _SwitchSequenceSettingsVM.Title = "Edit User Sequence 2";
            _SwitchSequenceSettingsVM.SelectedSequenceModel = GetUserSequenceModel(1);
            _SwitchSequenceSettingsVM.HelpContextId = (int)HelpIdentifier.UserSeqEditor;
            var mainView = ViewModelFactory.DefaultFactory.MainView;
            _SwitchSequenceSettingsVM.ShowDialog(mainView);
        }

        protected void EditProfileSequence()
        {
            // Opens the sequence editor on the active profile's own switch sequence. It does
            // nothing when the profile has no switch profile, as on models without switch support.
            if (_ActiveSensorProfileVM != null && 
                _ActiveSensorProfileVM.SwitchProfileModel != null)
            {
                var sequence = _ActiveSensorProfileVM.SwitchProfileModel.Data.Sequence;
                _SwitchSequenceSettingsVM.Title = "Edit Profile Sequence";
                _SwitchSequenceSettingsVM.SelectedSequenceModel = new DataModel<ECDSequence>(sequence);
                _SwitchSequenceSettingsVM.HelpContextId = (int)HelpIdentifier.ProSeqEditor;
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _SwitchSequenceSettingsVM.ShowDialog(mainView);
            }
        }

        protected void ShowAdvanced()
        {
            // The advanced dialog gets the shared switch model and a fresh wrapper around its
            // timing data. It needs an active profile that has a switch model.
            if (_ActiveSensorProfileVM != null &&
                _ActiveSensorProfileVM.SwitchModel != null)
            {
                var timing = _ActiveSensorProfileVM.SwitchModel.Data.Timing;
                _SwitchAdvancedSettingsVM.SwitchModel = _ActiveSensorProfileVM.SwitchModel;
                _SwitchAdvancedSettingsVM.SwitchTimingModel = new DataModel<ECDSwitchTiming>(timing);
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _SwitchAdvancedSettingsVM.ShowDialog(mainView);
            }
        }

        protected void ShowLoadTemplate()
        {
            // Nothing is loaded without a point, because the template is checked against the
            // point's device model.
            if (_ECDModel == null) return;

            var result = FileSelectionServiceHelper.DefaultService.ShowExistingFileSelection(string.Empty, "XML Files (*.xml)|*.xml");

            if (result.SelectionSuccessful)
            {
                Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus.StartProgressingAuto("Loading template..");
                    try
                    {
                        // Deserialisation is given the current device model. A null result is
                        // treated as an invalid template, and a valid one is copied into the
                        // sensor data being edited.
                        var deserialsedSensor = DeviceTemplateManager.DeserialiseEcdSensor(result.SelectedPath, _ECDModel.Data.Model);
                        if (deserialsedSensor != null)
                        {
                            DataCopierService.DefaultService.Copy(deserialsedSensor, _SensorModel.Data);
                            CurrentProgressStatus.Complete(string.Format("Successfully load template '{0}'", Path.GetFileName(result.SelectedPath)), ActionStatus.Success);
                        }
                        else
                        {
                            CurrentProgressStatus.Complete(ActionStatus.Success);
                            MessageServiceHelper.DefaultService.ShowError("Fail to load. Template is invalid.");
                        }
                    }
                    catch (DaliException ex)
                    {
                        // A DaliException shows its own message. Any other exception is logged and
                        // shown as a generic error.
                        CurrentProgressStatus.Complete(ActionStatus.Success);
                        MessageServiceHelper.DefaultService.ShowError(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        DaliLogger.Error("Error on ShowLoadTemplate()", ex);
                        CurrentProgressStatus.Complete(ActionStatus.Success);
                        MessageServiceHelper.DefaultService.ShowError("Unknown Error");
                    }
                });
            }
        }

        protected void ShowSaveTemplate()
        {
            // _ECDModel is read here without a null check, so a point must be set before this
            // runs.
            var deviceModel = _ECDModel.Data.Model.ToString();
            // The suggested name joins controller id, point code and device model. For example,
            // controller 3, code "S1" and model Sensor give "template_3_S1_Sensor.xml".
            var fileName = string.Concat("template_", _ECDModel.Data.ControllerId, "_", _ECDModel.Data.Code, "_", deviceModel, ".xml");
            // The dialog starts in a "templates" folder under the application's base directory.
            var initialDirectory = string.Format("{0}\\templates", AppDomain.CurrentDomain.BaseDirectory);
            var result = FileSelectionServiceHelper.DefaultService.ShowSaveFileSelection(fileName, initialDirectory, "XML Files (*.xml)|*.xml");

            if (result.SelectionSuccessful)
            {
                Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus.StartProgressingAuto("Saving template..");
                    try
                    {
                        // The point's data is what gets serialised. A false result or an exception
                        // shows an error message.
                        if (DeviceTemplateManager.SerialiseEcdSensor(_ECDModel.Data, result.SelectedPath))
                        {
                            CurrentProgressStatus.Complete(string.Format("Successfully save template as '{0}'", Path.GetFileName(result.SelectedPath)), ActionStatus.Success);
                        }
                        else
                        {
                            CurrentProgressStatus.Complete(ActionStatus.Success);
                            MessageServiceHelper.DefaultService.ShowError("Failed to save template.");
                        }
                    }
                    catch (Exception ex)
                    {
                        CurrentProgressStatus.Complete(ActionStatus.Success);
                        MessageServiceHelper.DefaultService.ShowError(ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Wraps one of the active switch's user sequences by zero-based index, or returns null
        /// when there is no active profile, no switch model or too few sequences.
        /// </summary>
        protected DataModel<ECDSequence> GetUserSequenceModel(int userSequenceNo)
        {
            if (_ActiveSensorProfileVM != null &&
                _ActiveSensorProfileVM.SwitchModel != null)
            {
                var userSequences = _ActiveSensorProfileVM.SwitchModel.Data.UserSequences;
                // The count test keeps the index in range. For example, index 1 needs at least two
                // user sequences.
                if (userSequences != null && userSequences.Count >= (userSequenceNo + 1))
                {
                    return new DataModel<ECDSequence>(userSequences[userSequenceNo]);
                }
            }
            return null;
        }

        protected void ReadLux()
        {
            // Needs a manager, a point and an active profile. The read runs on a background task
            // with auto progress.
            if (_SensorManager != null && _ECDModel != null && _ActiveSensorProfileVM != null)
            {
                Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus.StartProgressingAuto("Reading Current Lux Level..");
                    try
                    {
                        // The point address is cast to byte for the bus call, and the reading is
                        // written into the active profile's data.
                        _SensorManager.ReadLux((byte)_ECDModel.Data.Address, _ActiveSensorProfileVM.SensorProfileModel.Data);
                        CurrentProgressStatus.Complete(ActionStatus.Success);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, reported through progress as failed and shown to
                        // the user.
                        DaliLogger.Error("Error on ReadLux()", ex);
                        CurrentProgressStatus.Complete(ex.Message, ActionStatus.Fail);
                        MessageServiceHelper.DefaultService.ShowError(ex.Message);
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Applies the standalone flag to all four profile view models, bound or not.
        /// </summary>
        private void UpdateStandaloneMode(bool isStandaloneMode)
        {
            foreach (var profile in _ActiveSensorProfiles)
            {
                profile.IsStandaloneMode = isStandaloneMode;
            }
        }

        /// <summary>
        /// Selects how ProceedCopyProfile copies: Profile copies the whole profile, and TargetOnly
        /// copies only the targets by index.
        /// </summary>
        protected enum CopyMode
        {
            Profile,
            TargetOnly
        }
    }
}
