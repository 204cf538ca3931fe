/*
 * Edits one lighting group and pushes its settings to the controller. Setting GroupModel fills the
 * schedule, input, output, point and network-value collections and the selector label, and
 * CurrentMode picks which of those collections the modify and sync commands work on. The modify
 * commands open the shared object selector bound to the live child list, and _ChildEdited
 * remembers that list until the dialog is saved or cancelled. Save runs Update on a background
 * task, which syncs only the parts that changed, while the sync command forces the current mode's
 * part. Gateway downloads are wrapped between DCBN_Inhibit and DCBN_ResetInhibit when connected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System.Waf.Applications;
using System.Waf.Foundation;
using Point = Dali.Data.Point;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported for MEF, so the container creates the instance and passes the view through the
    /// importing constructor.
    /// </summary>
    [Export]
    public class GroupSettingsViewModel : CommsActivatableViewModel<IGroupSettingsView>
    {
        #region Define

        /// <summary>
        /// Stored SelectorId value that means the group has no selector; ClearSelector writes the
        /// same value as the literal -1.
        /// </summary>
        private const int NO_SELECTOR = -1;

        #endregion

        #region Fields

        /// <summary>
        /// Decides which child collection ModifySelection and Sync act on; General means no
        /// collection is being picked.
        /// </summary>
        private GroupSettingsMode _CurrentMode;
        /// <summary>
        /// Label for the current mode, also passed to the object selector as the kind of object
        /// being edited.
        /// </summary>
        private string _CurrentModeDesc;

        /// <summary>
        /// Wraps the group; Data holds the working values and CachedData the last loaded ones,
        /// which the change checks compare against.
        /// </summary>
        private DataModel<Group> _GroupModel;
        private bool _IsSelectionAvailable;

        private IChildCollection _SelectedGroupSchedules;
        private IChildCollection _SelectedGroupInputs;
        private IChildCollection _SelectedGroupOutputs;
        private IChildCollection _SelectedGroupDevices;
        private IChildCollection _SelectedGroupNetworkValues;
        private Input _SelectedInput;
        private Output _SelectedOutput;
        private Timer _SelectedSchedule;
        private Point _SelectedDevice;
        private NetworkValue _SelectedNetworkValue;

        /// <summary>
        /// Set just before the timer settings view is activated, so PreDeactivate skips the discard
        /// prompt and PreActivate keeps the current tab and mode on return.
        /// </summary>
        private bool _IsEditingSchedule;
        private string _GroupSelectorId;
        /// <summary>
        /// One instance is created in the constructor and refilled by UpdateChildren, so bindings
        /// keep pointing at the same object.
        /// </summary>
        private CompositeCollection _DevicesIncluded;

        /// <summary>
        /// The child list the object selector is editing; it is non-null only between a
        /// Modify*Selection call and the dialog's save or cancel handler.
        /// </summary>
        private IChildCollection _ChildEdited;

        private ICommand _SaveCommand;
        private ICommand _ApplyCommand;
        private ICommand _CancelCommand;
        private ICommand _ModifyCommand;
        private ICommand _EditScheduleCommand;
        private ICommand _TurnOnCommand;
        private ICommand _TurnOffCommand;
        private ICommand _SyncCommand;
        private ICommand _SetSelectorCommand;
        private ICommand _ClearSelectorCommand;

        /// <summary>
        /// The object selector and timer settings view models come from the factory, and this class
        /// rebinds the selector's commands in PreActivate.
        /// </summary>
        private readonly ObjectSelectorViewModel _ObjectSelectorVM;
        private readonly TimerSettingsViewModel _TimerSettingsViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterised constructor
        /// </summary>
        /// <param name="view"></param>
        [ImportingConstructor]
        public GroupSettingsViewModel(IGroupSettingsView view) : base(view)
        {
            _ObjectSelectorVM = ViewModelFactory.DefaultFactory.Get<ObjectSelectorViewModel>();
            _TimerSettingsViewModel = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();
            // Timers created in the timer settings view reach this group's schedule list through
            // this handler.
            _TimerSettingsViewModel.NewGroupTimerAdded += TimerSettingsVM_NewGroupTimerAdded;
            _DevicesIncluded = new CompositeCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A mode change ends any schedule editing, refreshes the label and selection flag, and
        /// re-evaluates every command.
        /// </summary>
        public GroupSettingsMode CurrentMode
        {
            get { return _CurrentMode; }
            set
            {
                if (_CurrentMode != value)
                {
                    _CurrentMode = value;
                    this.RaisePropertyChanged(() => CurrentMode);
                    _IsEditingSchedule = false;
                    CurrentModeDesc = GenerateCurrentModeDescription();
                    // Selection is only possible in a list mode; CanEdit reads this flag to enable
                    // the modify command.
                    IsSelectionAvailable = CurrentMode != GroupSettingsMode.General;
                    UpdateCommandState();
                }
            }
        }

        public override int HelpContextId
        {
            get { return 20578; }
        }

        /// <summary>
        /// Maps each list mode to its label; General, or any mode not listed, gives an empty
        /// string.
        /// </summary>
        private string GenerateCurrentModeDescription()
        {
            string result = string.Empty;

            switch (CurrentMode)
            {
                case GroupSettingsMode.Schedule:
                    result = "Schedules";
                    break;
                case GroupSettingsMode.Input:
                    result = "Inputs";
                    break;
                case GroupSettingsMode.Output:
                    result = "Outputs";
                    break;
                case GroupSettingsMode.Device:
                    result = "Points";
                    break;
                case GroupSettingsMode.NetworkVariable:
                    result = "NVs";
                    break;
            }

            return result;
        }

        public string CurrentModeDesc
        {
            get { return _CurrentModeDesc; }
            set
            {
                if (_CurrentModeDesc != value)
                {
                    _CurrentModeDesc = value;
                    this.RaisePropertyChanged(() => CurrentModeDesc);
                }
            }
        }
        
        /// <summary>
        /// Assigning a different model refreshes the view id, title and selector label, then
        /// rebuilds the child collections. For example, IdentificationId "G1" and Description
        /// "Hall" give the title "G1: Hall".
        /// </summary>
        public DataModel<Group> GroupModel
        {
            get { return _GroupModel; }
            set
            {
                if (_GroupModel != value)
                {
                    _GroupModel = value;
                    this.RaisePropertyChanged(() => GroupModel);

                    if (_GroupModel != null)
                    {
                        ViewId = _GroupModel.Data.IdentificationId;
                        ViewTitle = string.Format("{0}: {1}", _GroupModel.Data.IdentificationId, _GroupModel.Data.Description);
                        
                        // SelectorId is nullable; both null and NO_SELECTOR count as no selector
                        // and give an empty label.
                        if (_GroupModel.Data.SelectorId != null && _GroupModel.Data.SelectorId != NO_SELECTOR)
                        {
                            int daliIndex = DaliFormatHelper.GetDALIIndex(_GroupModel.Data.SelectorId.Value, true);

                            // The label is "P", then the line letter, then the index padded to two
                            // digits. For example, line A with index 5 gives "PA05", and line B
                            // with index 12 gives "PB12". The value is set through GroupSelectorId,
                            // so the view and the clear command are notified.
                            GroupSelectorId = string.Format("P{0}{1:00}",
                                _GroupModel.Data.LineType == DaliLine.A ? "A" : "B", daliIndex);
                        }
                        else
                        {
                            GroupSelectorId = string.Empty;
                        }
                    }
                    else
                    {
                        // Only ViewId is reset here; ViewTitle and GroupSelectorId keep their
                        // earlier values, while UpdateChildren clears the collections.
                        ViewId = string.Empty;
                    }

                    // Runs for every new value, including null.
                    UpdateChildren();
                }
            }
        }
        
        public bool IsSelectionAvailable
        {
            get { return _IsSelectionAvailable; }
            protected set
            {
                if (_IsSelectionAvailable != value)
                {
                    _IsSelectionAvailable = value;
                    this.RaisePropertyChanged(() => IsSelectionAvailable);
                }
            }
        }

        /// <summary>
        /// The modify command is enabled in any list mode, and in General mode only while edit mode
        /// is off.
        /// </summary>
        public bool CanEdit()
        {
            return IsSelectionAvailable || !_IsEditMode;
        }

        /// <summary>
        /// The five child collections are set only by UpdateChildren; each setter notifies only
        /// when the reference changes.
        /// </summary>
        public IChildCollection SelectedGroupSchedules
        {
            get { return _SelectedGroupSchedules; }
            set
            {
                if (_SelectedGroupSchedules != value)
                {
                    _SelectedGroupSchedules = value;
                    this.RaisePropertyChanged(() => SelectedGroupSchedules);
                }
            }
        }

        public IChildCollection SelectedGroupInputs
        {
            get { return _SelectedGroupInputs; }
            set
            {
                if (_SelectedGroupInputs != value)
                {
                    _SelectedGroupInputs = value;
                    this.RaisePropertyChanged(() => SelectedGroupInputs);
                }
            }
        }

        public IChildCollection SelectedGroupOutputs
        {
            get { return _SelectedGroupOutputs; }
            set
            {
                if (_SelectedGroupOutputs != value)
                {
                    _SelectedGroupOutputs = value;
                    this.RaisePropertyChanged(() => SelectedGroupOutputs);
                }
            }
        }

        public IChildCollection SelectedGroupDevices
        {
            get { return _SelectedGroupDevices; }
            set
            {
                if (_SelectedGroupDevices != value)
                {
                    _SelectedGroupDevices = value;
                    this.RaisePropertyChanged(() => SelectedGroupDevices);
                }
            }
        }

        public IChildCollection SelectedGroupNetworkValues
        {
            get { return _SelectedGroupNetworkValues; }
            set
            {
                if (_SelectedGroupNetworkValues != value)
                {
                    _SelectedGroupNetworkValues = value;
                    this.RaisePropertyChanged(() => SelectedGroupNetworkValues);
                }
            }
        }
        
        public Input SelectedInput
        {
            get { return _SelectedInput; }
            set
            {
                if (_SelectedInput != value)
                {
                    _SelectedInput = value;
                    this.RaisePropertyChanged(() => SelectedInput);
                }
            }
        }

        public Output SelectedOutput
        {
            get { return _SelectedOutput; }
            set
            {
                if (_SelectedOutput != value)
                {
                    _SelectedOutput = value;
                    this.RaisePropertyChanged(() => SelectedOutput);
                }
            }
        }

        public Timer SelectedSchedule
        {
            get { return _SelectedSchedule; }
            set
            {
                if (_SelectedSchedule != value)
                {
                    _SelectedSchedule = value;
                    this.RaisePropertyChanged(() => SelectedSchedule);
                }
            }
        }

        /// <summary>
        /// The set-selector command depends on a point being selected, so a change here
        /// re-evaluates the commands.
        /// </summary>
        public Point SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                if (_SelectedDevice != value)
                {
                    _SelectedDevice = value;
                    this.RaisePropertyChanged(() => SelectedDevice);

                    UpdateCommandState();
                }
            }
        }

        public NetworkValue SelectedNetworkValue
        {
            get { return _SelectedNetworkValue; }
            set
            {
                if (_SelectedNetworkValue != value)
                {
                    _SelectedNetworkValue = value;
                    this.RaisePropertyChanged(() => SelectedNetworkValue);
                }
            }
        }

        /// <summary>
        /// CanClearSelector reads this label, so the clear command is re-evaluated on every change.
        /// </summary>
        public string GroupSelectorId
        {
            get { return _GroupSelectorId; }
            set
            {
                if (_GroupSelectorId != value)
                {
                    _GroupSelectorId = value;
                    this.RaisePropertyChanged(() => GroupSelectorId);
                    CommandHelper.RaiseCanExecuteChanged(_ClearSelectorCommand);
                }
            }
        }

        public CompositeCollection DevicesIncluded
        {
            get { return _DevicesIncluded; }
            set
            {
                if (_DevicesIncluded != value)
                {
                    _DevicesIncluded = value;
                    this.RaisePropertyChanged(() => DevicesIncluded);
                }
            }
        }

        /// <summary>
        /// The command properties are backed by fields that WireCommands assigns directly, so no
        /// change notification is raised when they are created.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    this.RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        public ICommand TurnOnCommand
        {
            get { return _TurnOnCommand; }
            set
            {
                if (_TurnOnCommand != value)
                {
                    _TurnOnCommand = value;
                    this.RaisePropertyChanged(() => TurnOnCommand);
                }
            }
        }

        public ICommand TurnOffCommand
        {
            get { return _TurnOffCommand; }
            set
            {
                if (_TurnOffCommand != value)
                {
                    _TurnOffCommand = value;
                    this.RaisePropertyChanged(() => TurnOffCommand);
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
                    this.RaisePropertyChanged(() => SyncCommand);
                }
            }
        }

        public ICommand SetSelectorCommand
        {
            get { return _SetSelectorCommand; }
            set
            {
                if (_SetSelectorCommand != value)
                {
                    _SetSelectorCommand = value;
                    this.RaisePropertyChanged(() => SetSelectorCommand);
                }
            }
        }

        public ICommand ClearSelectorCommand
        {
            get { return _ClearSelectorCommand; }
            set
            {
                if (_ClearSelectorCommand != value)
                {
                    _ClearSelectorCommand = value;
                    this.RaisePropertyChanged(() => ClearSelectorCommand);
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
                    this.RaisePropertyChanged(() => ApplyCommand);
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
                    this.RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public ICommand ModifyCommand
        {
            get { return _ModifyCommand; }
            set
            {
                if (_ModifyCommand != value)
                {
                    _ModifyCommand = value;
                    this.RaisePropertyChanged(() => ModifyCommand);
                }
            }
        }

        public ICommand EditScheduleCommand
        {
            get { return _EditScheduleCommand; }
            set
            {
                if (_EditScheduleCommand != value)
                {
                    _EditScheduleCommand = value;
                    this.RaisePropertyChanged(() => EditScheduleCommand);
                }
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Pairs each command with its action and enable rule. Save, Cancel and EditSchedule are
        /// always enabled. Turn on, turn off and sync need a controller connection, set selector
        /// needs a selected point, and clear selector needs a non-empty label.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(Save);
            _ModifyCommand = new DelegateCommand(ModifySelection, CanEdit);
            // Cancel only navigates away; the discard prompt comes from PreDeactivate through
            // TryCancel.
            _CancelCommand = new DelegateCommand(Hide);
            _EditScheduleCommand = new DelegateCommand(EditSchedule);
            _TurnOnCommand = new DelegateCommand(TurnOn, IsConnectedToController);
            _TurnOffCommand = new DelegateCommand(TurnOff, IsConnectedToController);
            _SyncCommand = new DelegateCommand(StartSync, IsConnectedToController);
            _SetSelectorCommand = new DelegateCommand(SetSelector, IsAnyDeviceSelected);
            _ClearSelectorCommand = new DelegateCommand(ClearSelector, CanClearSelector);
        }

        protected bool IsAnyDeviceSelected()
        {
            return _SelectedDevice != null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the enable state of the selection commands and then the connection-dependent
        /// ones.
        /// </summary>
        protected void UpdateCommandState()
        {
            CommandHelper.RaiseCanExecuteChanged(_CancelCommand);
            CommandHelper.RaiseCanExecuteChanged(_ModifyCommand);
            CommandHelper.RaiseCanExecuteChanged(_SetSelectorCommand);
            CommandHelper.RaiseCanExecuteChanged(_ClearSelectorCommand);

            UpdateCommsCommands();
        }

        /// <summary>
        /// Re-evaluates the three commands whose enable rule is IsConnectedToController.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            CommandHelper.RaiseCanExecuteChanged(_TurnOnCommand);
            CommandHelper.RaiseCanExecuteChanged(_TurnOffCommand);
            CommandHelper.RaiseCanExecuteChanged(_SyncCommand);
        }

        /// <summary>
        /// Fills the child collections and DevicesIncluded only when the group exists and has an
        /// Id; otherwise the collections are set to null.
        /// </summary>
        protected void UpdateChildren()
        {
            if (GroupModel != null)
            {
                if (GroupModel.Data.Id != null)
                {
                    // The group Id is converted with GetDALIIndex (flag false) and used to find
                    // the extended devices that belong to this group on its line.
                    int id = DaliFormatHelper.GetDALIIndex(GroupModel.Data.Id.Value, false);
                    ChildCollection<Group, Point> pointSelected= GroupModel.Data.PointSelected;
                    IList<Point> availableDevices= Point.FindExtendedDeviceInGroup(GroupModel.Data.SiteId,
                        GroupModel.Data.ControllerId,id,
                        GroupModel.Data.LineType);

                    SelectedGroupInputs = GroupModel.Data.InputSelected;
                    SelectedGroupOutputs = GroupModel.Data.OutputSelected;
                    SelectedGroupSchedules = GroupModel.Data.TimerSelected;
                    SelectedGroupDevices = pointSelected;
                    SelectedGroupNetworkValues = GroupModel.Data.NetworkValueSelected;

                    // The CompositeCollection lets one list show the group's selected points first
                    // and the extended devices found for the group after them.
                    var outerCollection = new CollectionContainer { Collection = pointSelected.Children };
                    var innerCollection= new CollectionContainer { Collection = availableDevices };

                    // Cleared before adding, so repeated calls do not stack old containers.
                    _DevicesIncluded.Clear();
                    _DevicesIncluded.Add(outerCollection);
                    _DevicesIncluded.Add(innerCollection);

                    // Returning here skips the reset below.
                    return;
                }
            }

            // DevicesIncluded is not touched on this path and keeps whatever it held.
            SelectedGroupInputs = null;
            SelectedGroupOutputs = null;
            SelectedGroupSchedules = null;
            SelectedGroupDevices = null;
            SelectedGroupNetworkValues = null;
        }

        /// <summary>
        /// Runs Update and then Hide on a worker task. Hide is reached only if Update does not
        /// throw; on an exception the error is shown, the progress is marked failed and the
        /// exception is logged, and the view stays open.
        /// </summary>
        protected void Save()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Update();
                    Hide();
                }
                catch (Exception ex)
                {
                    string error = string.Format("Failed to update Group '{0}'.", _GroupModel.Data.Code);
                    MessageServiceHelper.DefaultService.ShowError(error);
                    CurrentProgressStatus.Complete(error, ActionStatus.Error);
                    DaliLogger.Error(error, ex);
                }
            });
        }

        /// <summary>
        /// Looks up the group's controller, stores it in SelectedController for the gateway calls
        /// that follow, and sends the group a command.
        /// </summary>
        protected void TurnOn()
        {
            DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
            if (GroupModel.Data.Id == null)
            {
                return;
            }
            SelectedController = ControllerInfo.FindById(GroupModel.Data.ControllerId);
            // The group Id is cast to a byte address for the gateway command; a group with no Id
            // sends nothing.
            gateway.DCBN_DaliCommand(SelectedController, (byte) GroupModel.Data.Id.Value, 0x80, 0x05, false);
        }

        /// <summary>
        /// Same path as TurnOn; the only difference is the last data byte of the gateway command.
        /// </summary>
        protected void TurnOff()
        {
            DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
            if (GroupModel.Data.Id == null)
            {
                return;
            }
            SelectedController = ControllerInfo.FindById(GroupModel.Data.ControllerId);
            gateway.DCBN_DaliCommand(SelectedController, (byte) GroupModel.Data.Id.Value, 0x80, 0x00, false);
        }

        /// <summary>
        /// Runs Sync on a worker task. Sync calls DCBN_Inhibit but has no finally block, so if a
        /// step throws, this catch issues the matching ResetInhibit. A failure of that reset is
        /// only logged, so the error message is still shown.
        /// </summary>
        protected void StartSync()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Sync();
                }
                catch (Exception ex)
                {
                    string error = string.Format("Failed to sync Group '{0}'.", _GroupModel.Data.Code);
                    DaliLogger.Error(error, ex);
                    CurrentProgressStatus.Complete(error, ActionStatus.Error);

                    try
                    {
                        DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;

                        if (gateway != null && IsConnectedToController())
                        {
                            gateway.DCBN_ResetInhibit(SelectedController);
                        }
                    }
                    catch (Exception resetEx)
                    {
                        DaliLogger.Error(error, resetEx);
                    }

                    MessageServiceHelper.DefaultService.ShowError(error);
                }
            });
        }

        /// <summary>
        /// Forces a sync of the current mode's part, wrapped between DCBN_Inhibit and
        /// DCBN_ResetInhibit when the gateway exists and is connected. In General mode nothing is
        /// synced or saved and the progress just completes.
        /// </summary>
        protected void Sync()
        {
            bool isResetInhibitait = true;
            DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
            CurrentProgressStatus.StartProgressingAuto("Syncing to Controller..");


            if (gateway != null && IsConnectedToController())
            {
                gateway.DCBN_Inhibit(SelectedController);
            }

            switch (CurrentMode)
            {
                case GroupSettingsMode.Input:
                case GroupSettingsMode.Output:
                case GroupSettingsMode.NetworkVariable:
                    // Inputs, outputs and network values share one glue download, so any of the
                    // three modes syncs all three collections.
                    SyncGlue(true);
                    break;

                case GroupSettingsMode.Schedule:
                    SyncGlueTimezones(true);
                    break;

                case GroupSettingsMode.Device:
                    SyncPoint(true);
                    break;

                default:
                    isResetInhibitait = false;
                    break;
            }

            if (gateway != null && IsConnectedToController())
            {
                gateway.DCBN_ResetInhibit(SelectedController);
            }

            if (isResetInhibitait)
            {
                // Builds the message from the mode name and the connection state. For example,
                // Output while offline gives "Output successfully updated.", and NetworkVariable
                // while connected gives "NV successfully synced.".
                string mode = CurrentMode == GroupSettingsMode.NetworkVariable ? "NV" : CurrentMode.ToString();
                string status = IsConnectedToController() ? "synced" : "updated";

                // The model is saved after the child collections have been synced.
                _GroupModel.Save();
                CurrentProgressStatus.Complete(string.Format("{0} successfully {1}.", mode, status), ActionStatus.Successful);
            }
            else
            {
                CurrentProgressStatus.Complete(ActionStatus.Successful);
            }
        }

        /// <summary>
        /// Needs the input, output and network-value collections to be non-null, which
        /// UpdateChildren provides for a group with an Id. Without forceSync, it runs only when
        /// IsGlueChanged reports a change.
        /// </summary>
        protected void SyncGlue(bool forceSync = false)
        {
            // Computed before the child collections are synced, so the selector settings are saved
            // only when the selector differs from the cached value.
            bool changed = GroupModel.Data.SelectorId != GroupModel.CachedData.SelectorId;

            if (forceSync || IsGlueChanged())
            {
                CurrentProgressStatus.Status = "Syncing to Controller..";
                _SelectedGroupInputs.Sync();
                _SelectedGroupOutputs.Sync();
                _SelectedGroupNetworkValues.Sync();

                if (changed)
                {
                    GroupModel.Data.SaveSelectorSettings();
                }

                // The glue is downloaded only when connected; offline, only the local data is
                // synced.
                GroupModel.Data.SyncChildren();

                if (IsConnectedToController())
                {
                    DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
                    gateway.DCBN_DownloadGlue(SelectedController, GroupModel.Data);
                }
            }
        }

        /// <summary>
        /// Reports a change when the group has never been synced, the selector differs from the
        /// cached copy, or any of the three glue collections is dirty.
        /// </summary>
        protected bool IsGlueChanged()
        {
            bool changed = GroupModel.Data.SelectorId != GroupModel.CachedData.SelectorId;

            return GroupModel.Data.LastSynced == null || changed ||
                   _SelectedGroupInputs.IsDirty || _SelectedGroupOutputs.IsDirty || _SelectedGroupNetworkValues.IsDirty;
        }

        /// <summary>
        /// Syncs the schedule collection and, when connected, clears the group's timezones on the
        /// controller and then downloads them again.
        /// </summary>
        protected void SyncGlueTimezones(bool forceSync = false)
        {
            if (forceSync || IsGlueTimezoneChanged())
            {
                CurrentProgressStatus.Status = "Syncing to Controller..";
                _SelectedGroupSchedules.Sync();
                GroupModel.Data.SyncChildren();

                // The connection check here reads CurrentCommunicationStatus.IsConnected directly,
                // while the other sync methods call IsConnectedToController.
                if (CurrentCommunicationStatus.IsConnected)
                {
                    DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;

                    gateway.DCBN_ClearGlueTimezones(SelectedController, (byte) GroupModel.Data.Id.Value);

                    // The byte counter runs from 1 to 100 inclusive, giving exactly 100 download
                    // calls, each for one timezone code.
                    for (byte timezoneCode = 1; timezoneCode <= 100; timezoneCode++)
                    {
                        gateway.DCBN_DownloadGlueTZ(SelectedController, GroupModel.Data, timezoneCode, false);
                    }
                }
            }
        }

        /// <summary>
        /// True when the group has never been synced or its schedule list has unsaved changes.
        /// </summary>
        protected bool IsGlueTimezoneChanged()
        {
            return GroupModel.Data.LastSynced == null || _SelectedGroupSchedules.IsDirty;
        }

        /// <summary>
        /// Syncs the group's point list and, when connected, downloads the group to the controller.
        /// </summary>
        protected void SyncPoint(bool forceSync = false)
        {
            if (forceSync || IsPointChanged())
            {
                CurrentProgressStatus.Status = "Syncing to Controller..";
                _SelectedGroupDevices.Sync();
                GroupModel.Data.SyncChildren();

                if (IsConnectedToController())
                {
                    DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
                    gateway.DCBN_DownloadGroup(SelectedController, GroupModel.Data, false);
                }
            }
        }

        /// <summary>
        /// True when the group has never been synced or its point list has unsaved changes.
        /// </summary>
        protected bool IsPointChanged()
        {
            return GroupModel.Data.LastSynced == null || _SelectedGroupDevices.IsDirty;
        }

        /// <summary>
        /// Only non-extended points may act as selector. Changing the label also changes
        /// Data.SelectorId, which makes IsGlueChanged true, so the next glue sync saves the
        /// selector settings.
        /// </summary>
        protected void SetSelector()
        {
            if (SelectedDevice.IsExtended)
            {
                MessageServiceHelper.DefaultService.ShowError("You can only use an ECG as the Group selector.");
                return;
            }

            // Choosing the point that is already the selector changes nothing.
            if (_GroupSelectorId != SelectedDevice.Code)
            {
                GroupSelectorId = SelectedDevice.Code;
                GroupModel.Data.SelectorId = DaliFormatHelper.GetControllerIndex(SelectedDevice.Address, SelectedDevice.Line, true);
            }
        }

        /// <summary>
        /// The cleared selector differs from the cached value, so the next glue sync saves it.
        /// </summary>
        protected void ClearSelector()
        {
            GroupSelectorId = string.Empty;
            GroupModel.Data.SelectorId = -1;
        }

        protected bool CanClearSelector()
        {
            return !string.IsNullOrEmpty(GroupSelectorId);
        }

        /// <summary>
        /// Does nothing unless the group exists and has an Id, so Save then simply hides the view.
        /// The change flags are computed once at entry and decide whether the controller is
        /// inhibited, whether group details are downloaded, and whether the inhibit is reset.
        /// </summary>
        public void Update()
        {
            string statusMessage = string.Empty;
            DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;

            if (GroupModel != null)
            {
                if (GroupModel.Data.Id != null)
                {
                    CurrentProgressStatus.StartProgressingAuto("Updating Database..");
                    bool isDescriptionChanged = GroupModel.Data.Description != GroupModel.CachedData.Description;
                    bool needToSyncGroupDetails = isDescriptionChanged ||
                                                  IsGlueChanged() ||
                                                  IsGlueTimezoneChanged() ||
                                                  IsPointChanged();

                    if (needToSyncGroupDetails)
                    {
                        if (gateway != null && IsConnectedToController())
                        {
                            gateway.DCBN_Inhibit(SelectedController);
                        }
                    }

                    try
                    {
                        // Each sync runs unforced, so only the parts whose own check reports a
                        // change are synced.
                        SyncGlue();
                        SyncGlueTimezones();
                        SyncPoint();

                        // The first save stores the synced data; the second save, inside the
                        // connected branch, stores the new LastSynced stamp.
                        GroupModel.Save();

                        if (needToSyncGroupDetails && gateway != null && IsConnectedToController())
                        {
                            CurrentProgressStatus.Status = "Syncing to Controller..";

                            // The description is downloaded only when it differs from the cached
                            // copy, while the glue target is downloaded whenever any detail needed
                            // syncing.
                            if (isDescriptionChanged)
                            {
                                gateway.DCBN_DownloadGroupDescription(SelectedController, (byte)GroupModel.Data.Id.Value);
                            }

                            gateway.DCBN_DownloadGlueTarget(SelectedController, (byte)GroupModel.Data.Id.Value);

                            // LastSynced is set only after a connected download, so a group saved
                            // while offline keeps a null stamp and every change check keeps
                            // reporting a change.
                            GroupModel.Data.LastSynced = DateTime.Now;
                            GroupModel.Save();

                            statusMessage = string.Format("Group 'CTRL:{0}/{1}' successfully synced.", GroupModel.Data.ControllerId, GroupModel.Data.Code);
                        }
                        else
                        {
                            statusMessage = string.Format("Group 'CTRL:{0}/{1}' successfully updated.", GroupModel.Data.ControllerId, GroupModel.Data.Code);
                        }
                    }
                    finally
                    {
                        // The reset uses the same condition as the inhibit above, so it runs only
                        // when the controller was inhibited here while connected.
                        if (needToSyncGroupDetails)
                        {
                            if (gateway != null && IsConnectedToController())
                            {
                                gateway.DCBN_ResetInhibit(SelectedController);
                            }
                        }

                        // statusMessage stays empty only when a step above threw. The progress
                        // then shows a failure and the exception still reaches Save's catch.
                        if (!string.IsNullOrEmpty(statusMessage))
                        {
                            CurrentProgressStatus.Complete(statusMessage, ActionStatus.Successful);
                        }
                        else
                        {
                            CurrentProgressStatus.Complete("Fail to save Group.", ActionStatus.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when leaving is allowed. If the model or any child collection is dirty, the
        /// user is asked, and a yes reverts the model through CancelEdit. A no returns false and
        /// blocks the deactivation.
        /// </summary>
        protected bool TryCancel()
        {
            if ((GroupModel != null &&
                 GroupModel.IsDirty) ||
                (SelectedGroupInputs != null &&
                 SelectedGroupInputs.IsDirty) ||
                (SelectedGroupOutputs != null &&
                 SelectedGroupOutputs.IsDirty) ||
                (SelectedGroupSchedules != null &&
                 SelectedGroupSchedules.IsDirty) ||
                (SelectedGroupDevices != null &&
                 SelectedGroupDevices.IsDirty) ||
                 (SelectedGroupNetworkValues != null &&
                 SelectedGroupNetworkValues.IsDirty))
            {
                bool isDiscardChange = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore,
                                                                                         "Data is modified. Discard all changes?");
                if (!isDiscardChange)
                {
                    return false;
                }

                GroupModel.CancelEdit();
            }

            return true;
        }

        /// <summary>
        /// When ActivatePrevious returns false, the tree selection moves up one level, if a main
        /// view model exists.
        /// </summary>
        public void Hide()
        {
            if (!ActivatePrevious(false))
            {
                MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;

                if (mainViewModel != null)
                {
                    mainViewModel.TreeView.SelectUpOneLevel();
                }
            }
        }

        /// <summary>
        /// On a normal entry the first tab is shown and the mode is reset to General; on a return
        /// from schedule editing both are kept. The selector's save and cancel commands are rebound
        /// at each activation, so the dialog calls this view model's handlers.
        /// </summary>
        public override void PreActivate()
        {
            if (!_IsEditingSchedule)
            {
                ViewCore.ActivateFirstTab();
                CurrentMode = GroupSettingsMode.General;
            }

            _IsEditingSchedule = false;
            IsEditMode = true;

            _ObjectSelectorVM.SaveCommand = new DelegateCommand(SaveObjectSelectionChanges);
            _ObjectSelectorVM.CancelCommand = new DelegateCommand(CancelObjectSelectionChanges);
            base.PreActivate();
        }

        /// <summary>
        /// Leaving to edit a schedule skips the discard check; any other exit depends on TryCancel.
        /// </summary>
        public override bool PreDeactivate()
        {
            if (_IsEditingSchedule)
            {
                return true;
            }

            return TryCancel();
        }

        /// <summary>
        /// Needs a group and a selected schedule. The group's own timer entry is passed only when
        /// the schedule list is a GroupTimerCollection. The flag is set before Activate so that
        /// PreDeactivate sees it.
        /// </summary>
        protected void EditSchedule()
        {
            if (GroupModel != null && SelectedSchedule != null)
            {
                _TimerSettingsViewModel.SelectedController = _SelectedController;
                var scheduleModel = new DataModel<Timer>(SelectedSchedule);
                var groupTimers = SelectedGroupSchedules as GroupTimerCollection;

                if (groupTimers != null)
                {
                    GroupTimer timer = groupTimers.Get(SelectedSchedule.TimerId);
                    var groupTimerModel = new DataModel<GroupTimer>(timer);

                    _TimerSettingsViewModel.UpdateTimer(scheduleModel, groupTimerModel);
                }

                _IsEditingSchedule = true;
                Activate(_TimerSettingsViewModel, true);
            }
        }

        /// <summary>
        /// In General mode this turns on edit mode and turns off selection, which makes CanEdit
        /// false and disables this command. Every other mode opens the object selector for its
        /// collection.
        /// </summary>
        protected void ModifySelection()
        {
            switch (CurrentMode)
            {
                case GroupSettingsMode.General:
                    IsEditMode = true;
                    IsSelectionAvailable = false;
                    UpdateCommandState();
                    break;
                case GroupSettingsMode.Schedule:
                    ModifyScheduleSelection();
                    break;
                case GroupSettingsMode.Input:
                    ModifyInputSelection();
                    break;
                case GroupSettingsMode.Output:
                    ModifyOutputSelection();
                    break;
                case GroupSettingsMode.Device:
                    ModifyDeviceSelection();
                    break;
                case GroupSettingsMode.NetworkVariable:
                    ModifyNVSelection();
                    break;
            }
        }

        /// <summary>
        /// The pattern shared by every Modify*Selection method: set a temporary help context, load
        /// every object of the kind on the controller, drop the ones the group already has by id,
        /// sort, and show the dialog. For example, if timers 1, 2 and 3 exist and the group has 2,
        /// the available list is 1 and 3.
        /// </summary>
        protected void ModifyScheduleSelection()
        {
            if (_ObjectSelectorVM != null && GroupModel != null)
            {
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(20944);
                var availableObjects = Timer.FindByController(GroupModel.Data.SiteId, GroupModel.Data.ControllerId);
                var selectedTimers = SelectedGroupSchedules as ChildCollection<Group, Timer>;

                if (selectedTimers != null)
                {
                    var filtered = availableObjects.Where(tim =>
                                                          selectedTimers.Children.All(
                                                              timer => timer.TimerId != tim.TimerId)).OrderBy(tim => tim.Id).ToList();
                    _ChildEdited = selectedTimers;
                    _ObjectSelectorVM.EditedObjectType = CurrentModeDesc;
                    _ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(filtered);
                    // The chosen list is the group's live Children collection, so the dialog edits
                    // the group directly, and a cancel reverts it through CancelChanges.
                    _ObjectSelectorVM.ChosenObjectsEdited = selectedTimers.Children;
                    _ObjectSelectorVM.ShowDialog(ViewCore);
                }
            }
        }

        protected void ModifyInputSelection()
        {
            if (_ObjectSelectorVM != null && GroupModel != null)
            {
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(20945);
                var availableObjects = Input.FindByController(GroupModel.Data.SiteId, GroupModel.Data.ControllerId);
                var selectedInputs = SelectedGroupInputs as ChildCollection<Group, Input>;

                if (selectedInputs != null)
                {
                    var filtered = availableObjects.Where(inp =>
                                                          selectedInputs.Children.All(
                                                              input => input.InputId != inp.InputId)).OrderBy(inp => inp.InputNo).ToList();
                    // Remembering the collection lets the dialog's save and cancel handlers find
                    // it.
                    _ChildEdited = selectedInputs;
                    _ObjectSelectorVM.EditedObjectType = CurrentModeDesc;
                    _ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(filtered);
                    _ObjectSelectorVM.ChosenObjectsEdited = selectedInputs.Children;
                    _ObjectSelectorVM.ShowDialog(ViewCore);
                }
            }
        }

        protected void ModifyOutputSelection()
        {
            if (_ObjectSelectorVM != null && GroupModel != null)
            {
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(20935);
                var availableObjects = Output.FindByController(GroupModel.Data.SiteId, GroupModel.Data.ControllerId);
                var selectedOutputs = SelectedGroupOutputs as ChildCollection<Group, Output>;

                if (selectedOutputs != null)
                {
                    var filtered = availableObjects.Where(otp =>
                                                          selectedOutputs.Children.All(
                                                              output => output.OutputId != otp.OutputId)).OrderBy(otp => otp.OutputNo).ToList();
                    _ChildEdited = selectedOutputs;
                    _ObjectSelectorVM.EditedObjectType = CurrentModeDesc;
                    _ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(filtered);
                    _ObjectSelectorVM.ChosenObjectsEdited = selectedOutputs.Children;
                    _ObjectSelectorVM.ShowDialog(ViewCore);
                }
            }
        }

        protected void ModifyDeviceSelection()
        {
            if (_ObjectSelectorVM != null && GroupModel != null)
            {
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(20943);
                // Only non-extended points on the group's line are offered, the same rule that
                // SetSelector enforces, and they are sorted by address.
                var availableObjects =
                    Point.FindByControllerId(GroupModel.Data.ControllerId, GroupModel.Data.LineType).Where(
                        point => !point.IsExtended).ToList();
                var selectedPoints = SelectedGroupDevices as ChildCollection<Group,Point>;

                if (selectedPoints != null)
                {
                    var filtered = availableObjects.Where(pt =>
                                                          selectedPoints.Children.All(
                                                              point => point.PointId != pt.PointId)).OrderBy(pt => pt.Address).ToList();
                    _ChildEdited = selectedPoints;
                    _ObjectSelectorVM.EditedObjectType = CurrentModeDesc;
                    _ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(filtered);
                    _ObjectSelectorVM.ChosenObjectsEdited = selectedPoints.Children;
                    _ObjectSelectorVM.ShowDialog(ViewCore);
                }
            }
        }

        protected void ModifyNVSelection()
        {
            if (_ObjectSelectorVM != null && GroupModel != null)
            {
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(20942);
                var availableObjects = NetworkValue.FindByController(GroupModel.Data.SiteId, GroupModel.Data.ControllerId);
                var selectedNVs = SelectedGroupNetworkValues as ChildCollection<Group, NetworkValue>;

                if (selectedNVs != null)
                {
                    // Network values are compared by NetworkValueId and sorted by NetworkValueNo.
                    List<NetworkValue> filtered = availableObjects.Where(nv =>
                                                          selectedNVs.Children.All(
                                                              networkValue => networkValue.NetworkValueId != nv.NetworkValueId)).OrderBy(nv => nv.NetworkValueNo).ToList();
                    _ChildEdited = selectedNVs;
                    _ObjectSelectorVM.EditedObjectType = CurrentModeDesc;
                    _ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(filtered);
                    _ObjectSelectorVM.ChosenObjectsEdited = selectedNVs.Children;
                    _ObjectSelectorVM.ShowDialog(ViewCore);
                }
            }
        }

        /// <summary>
        /// The dialog has already changed the live Children list, so saving only forgets the edited
        /// collection, clears the temporary help context and closes the dialog. The data is stored
        /// later by Save or Sync.
        /// </summary>
        protected void SaveObjectSelectionChanges()
        {
            if (_ChildEdited != null)
            {
                _ChildEdited = null;
                HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
                _ObjectSelectorVM.Hide();
            }
        }

        /// <summary>
        /// Reverts the edits made in the dialog before closing it; when no collection is being
        /// edited, the call does nothing.
        /// </summary>
        protected void CancelObjectSelectionChanges()
        {
            if (_ChildEdited != null)
            {
                _ChildEdited.CancelChanges();
                _ChildEdited = null;
                HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
                _ObjectSelectorVM.Hide();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Adds the new timer to this group's schedule list only when that list is a
        /// GroupTimerCollection; a null timer is ignored.
        /// </summary>
        protected void TimerSettingsVM_NewGroupTimerAdded(GroupTimer newGroupTimer)
        {
            if (newGroupTimer != null)
            {
                var groupTimers = SelectedGroupSchedules as GroupTimerCollection;

                if (groupTimers != null)
                {
                    groupTimers.Add(newGroupTimer);
                }
            }
        }

        #endregion
    }
}
