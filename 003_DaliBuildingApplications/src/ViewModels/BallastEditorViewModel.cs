/*
 * Backs the ballast editor dialog. It loads stored settings for a list of DALI points and lets the
 * user pick a target: the selected devices, all devices, the whole line, or one of 16 groups. It
 * then pushes settings, arc levels, indirect commands or forced min/max limits to that target
 * through the gateway's socket. Setting Ballasts rebuilds a per-address cache of BMBallast values
 * and a list of selectable items, and the first item's cached values become EditedBallastInfo,
 * which the settings and scene child editors share. TargetId and each item's Selected flag update
 * each other, and _IsSelectingGroup stops that loop while one side is changing the other. Query,
 * modify, burn-in, backup and restore run on Task.Factory threads, report through
 * CurrentProgressStatus, and write what they learn back to the ECGSettings table and the cache.
 */
namespace DaliBuilding.Applications.ViewModels
{
    #region Using Directives

    using Lorsalix.App.Common;
    using Lorsalix.App.Common.Loggers;
    using Lorsalix.App.UI.WPF.Helper;
    using DaliBuilding.Applications.Common;
    using Dali.Common;
    using Dali.Data;
    using Dali.LineControllerPrime;
    using DrameDex;
    using DaliBuilding.Applications.Views;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Waf.Applications;
    using System.Windows.Input;

    #endregion


    /// <summary>
    /// Exported for MEF composition; the container builds the editor through the importing
    /// constructor below, passing in the view to bind.
    /// </summary>
    [Export]
    public class BallastEditorViewModel : CommsActivatableViewModel<IBallastEditorView>
    {
        #region Constructor

        [ImportingConstructor]
        public BallastEditorViewModel(IBallastEditorView view)
            : base(view)
        {
            // Both child editors come from the shared factory and receive the edited ballast model
            // through UpdateEditor whenever EditedBallastInfo changes.
            _SettingsEditor = ViewModelFactory.DefaultFactory.Get<BallastSettingsEditorViewModel>();
            _ScenesEditor = ViewModelFactory.DefaultFactory.Get<BallastSceneEditorViewModel>();
            // Cache of BMBallast values keyed by DALI short address. OnBallastsChanged fills it,
            // and the save, restore and burn-in paths overwrite its entries.
            _BallastsInfo = new Dictionary<int, BMBallast>();
            _CurrentProgressStatus = new ProgressStatus();
            _Title = EditorDialogTitle;

            _AdvancedControlViewModel = ViewModelFactory.DefaultFactory.Get<ECGAdvancedControlViewModel>();
            // The advanced-control panel's commands are rewired to this editor's handlers, so arc
            // level, indirect commands and Force Set/Clear act on this editor's current target and
            // selection.
            _AdvancedControlViewModel.SendIndirectCommandCommand = new DelegateCommand(SendIndirectCommand);
            _AdvancedControlViewModel.SetArcLevelCommand = new DelegateCommand(SetArcLevel);
            _AdvancedControlViewModel.ForceSetCommand = new DelegateCommand(EnableBurnIn);
            _AdvancedControlViewModel.ForceClearCommand = new DelegateCommand(DisableBurnIn);
            _AdvancedControlViewModel.IsBurnInEnabled = true;

            // Only one of these two options sits at index 0 of the option list at a time, and
            // RefreshBroadcastOption swaps them when IsAllDeviceIncluded changes.
            _BroadcastTargetOption = new KeyValuePair<string, int>("Broadcast DALI Line", TargetBroadcast);
            _AllDevicesTargetOption = new KeyValuePair<string, int>("All Device(s)", TargetAllAvailableDevices);
            // Group entries carry zero-based values 0 to 15, so any TargetId below
            // TargetSelectedDevices (0xFE) means a group. For example, "Group 3" has the value 2.
            _TargetOptions = new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, int>>
            {
                _AllDevicesTargetOption,
                new KeyValuePair<string, int>("Selected Device(s)", TargetSelectedDevices),
                new KeyValuePair<string, int>("Group 1", 0),
                new KeyValuePair<string, int>("Group 2", 1),
                new KeyValuePair<string, int>("Group 3", 2),
                new KeyValuePair<string, int>("Group 4", 3),
                new KeyValuePair<string, int>("Group 5", 4),
                new KeyValuePair<string, int>("Group 6", 5),
                new KeyValuePair<string, int>("Group 7", 6),
                new KeyValuePair<string, int>("Group 8", 7),
                new KeyValuePair<string, int>("Group 9", 8),
                new KeyValuePair<string, int>("Group 10", 9),
                new KeyValuePair<string, int>("Group 11", 10),
                new KeyValuePair<string, int>("Group 12", 11),
                new KeyValuePair<string, int>("Group 13", 12),
                new KeyValuePair<string, int>("Group 14", 13),
                new KeyValuePair<string, int>("Group 15", 14),
                new KeyValuePair<string, int>("Group 16", 15),
            };
        }

        public override int HelpContextId
        {
            // Pushed as a temporary help context in ShowDialog and cleared again in Hide.
            get { return 21388; }
        }

        /// <summary>
        /// 0x100 is outside the byte range, so it cannot equal a group value or 0xFE or 0xFF. Code
        /// that casts _TargetId to byte only reaches that cast for group values.
        /// </summary>
        private const int TargetAllAvailableDevices = 0x100;

        private const int TargetBroadcast = 0xFF;

        private const int TargetSelectedDevices = 0xFE;

        private const string EditorDialogTitle = @"Ballast Editor";

        private readonly BallastSettingsEditorViewModel _SettingsEditor;

        private readonly BallastSceneEditorViewModel _ScenesEditor;

        /// <summary>
        /// Backed by an ObservableCollection, so the remove and insert in RefreshBroadcastOption
        /// reach a bound list control.
        /// </summary>
        private readonly IList<KeyValuePair<string, int>> _TargetOptions;

        private readonly KeyValuePair<string, int> _BroadcastTargetOption;

        private readonly KeyValuePair<string, int> _AllDevicesTargetOption;

        private readonly ECGAdvancedControlViewModel _AdvancedControlViewModel;

        private IList<Dali.Data.Point> _Ballasts;

        private IList<Selectable<Dali.Data.Point>> _SelectableBallast;

        private DataModel<BMBallast> _EditedBallastInfo;

        /// <summary>
        /// The item whose cached settings are being edited. The TargetSelectedDevices branch of
        /// OnTargetIdChanged keeps this item ticked when it clears the others.
        /// </summary>
        private Selectable<Dali.Data.Point> _LastSelectedBallast;

        /// <summary>
        /// Holds a group value (0 to 15), TargetSelectedDevices, TargetBroadcast or
        /// TargetAllAvailableDevices. Every send path branches on it.
        /// </summary>
        private int _TargetId;

        /// <summary>
        /// Set while the code itself changes Selected flags, so OnSelectionChange and the
        /// LastSelectedBallast setter do not react to those changes as if the user had made them.
        /// </summary>
        private bool _IsSelectingGroup;

        private string _Title;

        /// <summary>
        /// Chooses whether "everything ticked" maps to TargetBroadcast or to
        /// TargetAllAvailableDevices, both in the first option and in OnSelectionChange.
        /// </summary>
        private bool _IsAllDeviceIncluded;

        private bool _IsBackupSelectorOpen;

        private readonly IDictionary<int, BMBallast> _BallastsInfo;

        private ICommand _HideCommand;

        private ICommand _SelectedBallastsChangedCommand;

        private ICommand _QueryBallastCommand;

        private ICommand _ModifyBallastCommand;

        private ICommand _ControlCommand;

        private ICommand _StartBackupCommand;

        private ICommand _StartRestoreCommand;

        #endregion


        #region Properties

        public BallastSettingsEditorViewModel SettingsEditor
        {
            get { return _SettingsEditor; }
        }

        public BallastSceneEditorViewModel ScenesEditor
        {
            get { return _ScenesEditor; }
        }

        /// <summary>
        /// Line byte used for broadcast and group sends. Per-device sends use each point's own Line
        /// instead.
        /// </summary>
        public DaliLine ActiveLine { get; set; }

        public IList<Dali.Data.Point> Ballasts
        {
            get { return _Ballasts; }
            set
            {
                // The setter compares references, so assigning the same list instance again does
                // not rebuild the cache.
                if (_Ballasts != value)
                {
                    _Ballasts = value;
                    RaisePropertyChanged(() => Ballasts);
                    OnBallastsChanged();
                }
            }
        }

        public IList<Selectable<Dali.Data.Point>> SelectableBallast
        {
            get { return _SelectableBallast; }
            set
            {
                if (_SelectableBallast != value)
                {
                    // Detaches from the old items before the swap, so items from a replaced list
                    // stop raising OnSelectionChange.
                    UnlistenForSelectionChange(_SelectableBallast);
                    _SelectableBallast = value;
                    RaisePropertyChanged(() => SelectableBallast);

                    ListenForSelectionChange(_SelectableBallast);
                }
            }
        }

        public DataModel<BMBallast> EditedBallastInfo
        {
            get { return _EditedBallastInfo; }
            set
            {
                if (_EditedBallastInfo != value)
                {
                    _EditedBallastInfo = value;
                    RaisePropertyChanged(() => EditedBallastInfo);

                    // Hands the new model to both child editors so they edit the same instance.
                    UpdateEditor();
                }
            }
        }

        public IList<KeyValuePair<string, int>> TargetOptions
        {
            get { return _TargetOptions; }
        }

        public Selectable<Dali.Data.Point> LastSelectedBallast
        {
            get { return _LastSelectedBallast; }
            set
            {
                if (_LastSelectedBallast != value)
                {
                    _LastSelectedBallast = value;
                    RaisePropertyChanged(() => LastSelectedBallast);

                    // Reacts only to picks the user makes. TargetId changes first, and when it
                    // really changes, OnTargetIdChanged unticks every item except this one. The
                    // item is then ticked and its cached values are loaded. If TargetId was
                    // already TargetSelectedDevices, the setter skips OnTargetIdChanged and other
                    // ticks stay as they are.
                    if (_LastSelectedBallast != null && !_IsSelectingGroup)
                    {
                        this.TargetId = TargetSelectedDevices;
                        _LastSelectedBallast.Selected = true;
                        UpdateEditedBallastInfo();
                    }
                }
            }
        }

        public int TargetId
        {
            get { return _TargetId; }
            set
            {
                if (_TargetId != value)
                {
                    _TargetId = value;
                    RaisePropertyChanged(() => TargetId);
                    // Applies the new target to the item ticks; see OnTargetIdChanged.
                    OnTargetIdChanged();
                }
            }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public bool IsAllDeviceIncluded
        {
            get { return _IsAllDeviceIncluded; }
            set
            {
                if (_IsAllDeviceIncluded != value)
                {
                    _IsAllDeviceIncluded = value;
                    RaisePropertyChanged(() => IsAllDeviceIncluded);
                    // Only the first option is swapped here; TargetId keeps its current value.
                    RefreshBroadcastOption();
                }
            }
        }

        public bool IsBackupSelectorOpen
        {
            get { return _IsBackupSelectorOpen; }
            set
            {
                if (_IsBackupSelectorOpen != value)
                {
                    _IsBackupSelectorOpen = value;
                    RaisePropertyChanged(() => IsBackupSelectorOpen);
                }
            }
        }

        #endregion


        #region Private Methods

        private void RefreshBroadcastOption()
        {
            if (_TargetOptions != null)
            {
                // First option is broadcast or all devices.
                _TargetOptions.RemoveAt(0);
                // Worked example: when IsAllDeviceIncluded becomes true, index 0 changes from "All
                // Device(s)" (0x100) to "Broadcast DALI Line" (0xFF).
                _TargetOptions.Insert(0, _IsAllDeviceIncluded ? _BroadcastTargetOption : _AllDevicesTargetOption);
            }
        }

        #endregion


        #region Advanced Control

        public ECGAdvancedControlViewModel AdvancedControlViewModel
        {
            get { return _AdvancedControlViewModel; }
        }

        #endregion


        #region Commands

        /// <summary>
        /// Gets the command for hiding this <see cref="BallastEditorViewModel"/>
        /// </summary>
        public ICommand HideCommand
        {
            get { return _HideCommand; }
            set
            {
                if (_HideCommand != value)
                {
                    _HideCommand = value;
                    RaisePropertyChanged(() => HideCommand);
                }
            }
        }

        /// <summary>
        /// Gets the command for reporting any changes in the selected Ballast instances
        /// </summary>
        public ICommand SelectedBallastsChangedCommand
        {
            get { return _SelectedBallastsChangedCommand; }
            set
            {
                if (_SelectedBallastsChangedCommand != value)
                {
                    _SelectedBallastsChangedCommand = value;
                    RaisePropertyChanged(() => SelectedBallastsChangedCommand);
                }
            }
        }

        /// <summary>
        /// Gets the command for querying the info form the currently selected <see cref="Dali.Data.Point"/>
        /// </summary>
        public ICommand QueryBallastCommand
        {
            get { return _QueryBallastCommand; }
            set
            {
                if (_QueryBallastCommand != value)
                {
                    _QueryBallastCommand = value;
                    RaisePropertyChanged(() => QueryBallastCommand);
                }
            }
        }

        /// <summary>
        /// Gets the command for setting the ballast info to the currently selected <see cref="Dali.Data.Point"/>
        /// </summary>
        public ICommand ModifyBallastCommand
        {
            get { return _ModifyBallastCommand; }
            set
            {
                if (_ModifyBallastCommand != value)
                {
                    _ModifyBallastCommand = value;
                    RaisePropertyChanged(() => ModifyBallastCommand);
                }
            }
        }

        public ICommand ControlCommand
        {
            get { return _ControlCommand; }
            set
            {
                if (_ControlCommand != value)
                {
                    _ControlCommand = value;
                    RaisePropertyChanged(() => ControlCommand);
                }
            }
        }

        public ICommand StartBackupCommand
        {
            get { return _StartBackupCommand; }
            set
            {
                if (_StartBackupCommand != value)
                {
                    _StartBackupCommand = value;
                    RaisePropertyChanged(() => StartBackupCommand);
                }
            }
        }

        public ICommand StartRestoreCommand
        {
            get { return _StartRestoreCommand; }
            set
            {
                if (_StartRestoreCommand != value)
                {
                    _StartRestoreCommand = value;
                    RaisePropertyChanged(() => StartRestoreCommand);
                }
            }
        }

        public ICommand ViewHelpCommand
        {
            // Forwards to the main view model's help command, so help is opened the same way as
            // elsewhere.
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        #endregion


        /// <summary>
        /// Assigns the backing fields directly, so no PropertyChanged is raised here. The
        /// predicates passed as the second argument are rechecked each time UpdateCommsCommands
        /// runs.
        /// </summary>
        protected override void WireCommands()
        {
            _HideCommand = new DelegateCommand(Hide);
            _SelectedBallastsChangedCommand = new DelegateCommand(SelectionBallastsChanged);
            _QueryBallastCommand = new DelegateCommand(QueryBallast, CanQueryBallast);
            _ModifyBallastCommand = new DelegateCommand(ModifySelectedBallasts);
            // DoNothing is the execute action, so this command's only effect is being enabled or
            // disabled by IsConnectedAndOnline.
            _ControlCommand = new DelegateCommand(DoNothing, IsConnectedAndOnline);
            _StartBackupCommand = new DelegateCommand(StartBackupBallastSettings, IsConnectedAndOnline);
            _StartRestoreCommand = new DelegateCommand(StartRestoreBallastSettings, IsConnectedAndOnline);
        }

        /// <summary>
        /// The temporary help context is set before the modal call, so child windows opened from
        /// the dialog use the same help topic.
        /// </summary>
        public void ShowDialog(object owner)
        {
            // Set help here so it apply to all child windows.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Clears the field directly, which skips the setter's side effects. Because the field is
        /// then null, the TargetSelectedDevices branch of OnTargetIdChanged unticks every item, but
        /// only if TargetId actually changes.
        /// </summary>
        public void Hide()
        {
            _LastSelectedBallast = null;
            TargetId = TargetSelectedDevices;

            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }

        /// <summary>
        /// The parameter is ignored; a selection change only needs the commands' enablement
        /// rechecked.
        /// </summary>
        private void SelectionBallastsChanged(object param)
        {
            UpdateCommandsState();
        }

        #region Listen to Selectable<Point> Events

        /// <summary>
        /// Both child editors receive the same DataModel instance, so edits made in either one end
        /// up in the model that ModifySelectedBallasts sends.
        /// </summary>
        protected void UpdateEditor()
        {
            _SettingsEditor.BallastInfo = _EditedBallastInfo;
            _ScenesEditor.BallastInfo = _EditedBallastInfo;
        }

        /// <summary>
        /// Subscribes OnSelectionChange to each item's property changes through weak listeners;
        /// UnlistenForSelectionChange removes the same handler from each item.
        /// </summary>
        protected void ListenForSelectionChange(IList<Selectable<Dali.Data.Point>> devices)
        {
            if (devices != null)
            {
                foreach (var d in devices)
                    AddWeakEventListener(d, OnSelectionChange);
            }
        }

        protected void UnlistenForSelectionChange(IList<Selectable<Dali.Data.Point>> devices)
        {
            if (devices != null)
            {
                foreach (var d in devices)
                    RemoveWeakEventListener(d, OnSelectionChange);
            }
        }

        /// <summary>
        /// Only the Selected property counts, and only when the change comes from the user. If
        /// every item is now ticked, the target becomes broadcast or all-devices; otherwise it
        /// becomes selected devices, and OnTargetIdChanged then unticks everything except
        /// LastSelectedBallast. For example, unticking one member while a group is the target
        /// leaves only LastSelectedBallast ticked.
        /// </summary>
        private void OnSelectionChange(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!_IsSelectingGroup && propertyChangedEventArgs.PropertyName == @"Selected")
            {
                // With IsAllDeviceIncluded false and all three of three items ticked, TargetId
                // becomes 0x100.
                if (_SelectableBallast.All(selectable => selectable.Selected))
                    TargetId = _IsAllDeviceIncluded ? TargetBroadcast : TargetAllAvailableDevices;
                else
                    TargetId = TargetSelectedDevices;
            }
        }

        #endregion


        /// <summary>
        /// Rebuilds the cache and the selectable list from the stored settings. Only the first
        /// point for each address is kept; later points with the same address are skipped and never
        /// shown.
        /// </summary>
        protected void OnBallastsChanged()
        {
            try
            {
                _BallastsInfo.Clear();
                IList<Selectable<Dali.Data.Point>> selectables = new List<Selectable<Dali.Data.Point>>();
                if (_Ballasts != null)
                {
                    foreach (var ballast in _Ballasts)
                    {
                        // Get the BallastInfo from the database instead of from the controller. The device could be offline so the real values is unknown.
                        var settings = ECGSettings.FindByPointId(ballast.PointId) ?? ECGSettings.CreateDefaultSettings();
                        var info = settings.Extract();

                        // Cache the settings by their address.
                        if (!_BallastsInfo.Keys.Any(addr => ballast.Address == addr))
                        {
                            _BallastsInfo.Add(ballast.Address, info);
                            selectables.Add(new Selectable<Dali.Data.Point> { Object = ballast });
                        }
                    }

                    if (selectables.Any())
                    {
                        // This runs before the new list is published. The setter ticks the first
                        // item and loads its cached values, but OnTargetIdChanged still sees the
                        // previous list (or returns early if there is none).
                        LastSelectedBallast = selectables.First();
                        // The title follows the first point's line type: VSD8LineA gives "Ballast
                        // Editor - Line A", and any other type gives "Line B".
                        Title = string.Format("{0} - {1}", EditorDialogTitle, LastSelectedBallast.Object.LineType == DaliLine.VSD8LineA ? "Line A" : "Line B");
                    }
                    else
                    {
                        Title = EditorDialogTitle;
                    }

                    // This is a no-op when the LastSelectedBallast setter above has already set
                    // the same value.
                    TargetId = TargetSelectedDevices;
                }

                // This runs before SelectableBallast is reassigned, so the can-execute checks here
                // still read the previous list.
                UpdateCommandsState();
                SelectableBallast = selectables;
            }
            catch (Exception ex)
            {
                // On failure the view gets an empty list. Cache entries added before the exception
                // remain.
                SelectableBallast = new List<Selectable<Dali.Data.Point>>();
                AppLoggerService.DefaultService.Error("Fail to populate ballast editor.", ex);
            }
        }

        /// <summary>
        /// Takes the cached entry for the current item's address; the indexer throws if that
        /// address was never cached. The entry is wrapped in a new DataModel, so the reference
        /// check in EditedBallastInfo always passes and both child editors are refreshed.
        /// </summary>
        protected void UpdateEditedBallastInfo()
        {
            if (_LastSelectedBallast == null)
                return;

            var info = _BallastsInfo[_LastSelectedBallast.Object.Address];

            // Update the shared DCBMPrime data instance.
            EditedBallastInfo = new DataModel<BMBallast>(info);
        }

        /// <summary>
        /// Does nothing while there are no items. The flag keeps the Selected changes below from
        /// coming back through OnSelectionChange and changing TargetId again.
        /// </summary>
        protected void OnTargetIdChanged()
        {
            if (_SelectableBallast == null || !_SelectableBallast.Any())
                return;

            _IsSelectingGroup = true;
            switch (_TargetId)
            {
                case TargetBroadcast:
                case TargetAllAvailableDevices:
                    {
                        foreach (var ballast in _SelectableBallast)
                            ballast.Selected = true;

                        break;
                    }

                case TargetSelectedDevices:
                    {
                        foreach (var ballast in _SelectableBallast)
                        {
                            if (ballast != _LastSelectedBallast)
                                ballast.Selected = false;
                        }

                        break;
                    }

                default:
                    {
                        // Turns the zero-based option value into the one-based id used for lookup;
                        // for example, "Group 5" has the value 4, which becomes SelectGroup(5).
                        var groupId = (byte)(_TargetId + 1);
                        SelectGroup(groupId);
                        break;
                    }
            }

            // The group path has already cleared the flag in SelectGroup's finally block; this
            // line clears it for the other branches.
            _IsSelectingGroup = false;
        }

        /// <summary>
        /// Ticks exactly those items whose address appears in the group's point children. If the
        /// group id is not found, every item is unticked. If the group is found but has no
        /// PointSelected, the ticks are left unchanged.
        /// </summary>
        protected void SelectGroup(byte groupId)
        {
            _IsSelectingGroup = true;

            try
            {
                var group = Group.FindByID(_SelectedController.ControllerId, groupId);
                if (group != null)
                {
                    var ballastGroup = group.PointSelected;
                    if (ballastGroup != null)
                    {
                        var selected = ballastGroup.Children;
                        foreach (var selection in _SelectableBallast)
                            selection.Selected = selected.Any(pt => pt.Address == selection.Object.Address);
                    }
                }
                else
                {
                    foreach (var ballast in _SelectableBallast)
                        ballast.Selected = false;
                }
            }
            finally
            {
                _IsSelectingGroup = false;
            }
        }

        /// <summary>
        /// The current item is copied to a local before the worker starts, so a later selection
        /// change does not affect the query already running. When not connected, nothing is read
        /// and the query counts as successful. When the data read back is not Valid, the finally
        /// block reports a failure. An exception goes through both the catch and the failure branch
        /// of finally, so each one reports it.
        /// </summary>
        protected void QueryBallast()
        {
            var selectedBallast = _LastSelectedBallast;
            if (_SelectedController != null && selectedBallast != null)
            {

                Task.Factory.StartNew(() =>
                {
                    var successful = false;
                    try
                    {
                        CurrentProgressStatus.StartProgressingAuto(string.Format("Querying Ballast '{0}'..", selectedBallast.Object.Code));
                        if (IsConnectedToController())
                        {
                            var commService = DaliCommServiceHelper.DefaultService;
                            var dcbm = commService.Gateway;
                            var info = dcbm.DCBN_ExtractBallastData(SelectedController, (byte)selectedBallast.Object.FittingId);
                            if (info.Valid)
                            {
                                successful = true;
                                // Valid data is written to the settings table and the cache
                                // through SaveBallastSettings, which also refreshes the editors if
                                // this point is the one being edited.
                                SaveBallastSettings(selectedBallast.Object, info);
                            }
                        }
                        else
                        {
                            successful = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        var msg = string.Format("Fail to query ECG '{0}'.", selectedBallast.Object.Code);
                        AppLoggerService.DefaultService.Error(msg, ex);
                        CurrentProgressStatus.Complete(msg, ActionStatus.Error);
                        MessageServiceHelper.DefaultService.ShowError(msg);
                    }
                    finally
                    {
                        if (successful)
                        {
                            CurrentProgressStatus.Complete(ActionStatus.Success);
                        }
                        else
                        {
                            CurrentProgressStatus.Complete("Failed to query ECG.", ActionStatus.Error);
                            MessageServiceHelper.DefaultService.ShowError("Failed to retrieve ECG info. Please try again.");
                        }
                    }
                });
            }
        }

        protected bool IsConnectedAndOnline()
        {
            // True when connected and at least one ticked item is online; with nothing ticked it
            // is false.
            return IsConnectedToController() && GetSelectedBallasts().Any(ballast => !ballast.IsOffline);
        }

        protected bool CanQueryBallast()
        {
            var selected = GetSelectedBallasts();
            // Querying needs exactly one ticked item, and that item must be online.
            return IsConnectedToController() && selected.Count() == 1 && !selected.First().IsOffline;
        }

        protected IList<Dali.Data.Point> GetSelectedBallasts()
        {
            // Returns a new list of the ticked points, in list order, taken at the moment of the
            // call.
            return _SelectableBallast.Where(sel => sel.Selected).Select(sel => sel.Object).ToList();
        }

        /// <summary>
        /// Sends the edited configuration to the current target on a worker thread, then saves it
        /// to every ticked point's stored settings. Nothing is done when no item is ticked.
        /// </summary>
        protected void ModifySelectedBallasts()
        {
            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        IList<Dali.Data.Point> selected = GetSelectedBallasts();
                        if (!selected.Any())
                            return;

                        // The same configuration goes to every target, and it includes whatever
                        // changes were made in the child editors.
                        BMBallast configurationToUse = _EditedBallastInfo.Data;

                        // Progress steps: with TargetSelectedDevices, one step per ticked device
                        // plus one for saving, so three devices give 4. Every other target gets 2
                        // steps.
                        var totalLoad = _TargetId == TargetSelectedDevices ? selected.Count() + 1 : 2;
                        CurrentProgressStatus.StartProgressing("Preparing..", 0, totalLoad);
                        var sent = true;
                        switch (_TargetId)
                        {
                            case TargetBroadcast:
                                sent = ModifyBallastByBroadcast(configurationToUse);
                                break;

                            case TargetSelectedDevices:
                            case TargetAllAvailableDevices:
                                sent = ModifyBallastBySelection(selected, configurationToUse);
                                break;

                            default:
                                // The zero-based group value is passed as the address without the
                                // +1 that OnTargetIdChanged applies.
                                sent = ModifyBallastByGroup(configurationToUse, (byte)_TargetId);
                                break;
                        }

                        CurrentProgressStatus.UpdateAndAdvance("Saving changes to database..");
                        SaveSelectedBallasts(selected, configurationToUse);

                        // The settings are kept in the database, but a failed send is reported as
                        // a failure rather than a sync.
                        if (!sent)
                            throw new InvalidOperationException("Fail to send ballast configuration.");
                        // ModifyBallast returns true without sending when there is no connection,
                        // so in that case the run ends with the "saved to database" message.
                        CurrentProgressStatus.Complete(IsConnectedToController() ? "Ballast settings successfully synced." : "Ballast settings successfully saved to database.", ActionStatus.Success);
                    }
                    catch (Exception ex)
                    {
                        var errorMessage = @"Fail to modify ballast configuration.";
                        AppLoggerService.DefaultService.Error(errorMessage, ex);
                        MessageServiceHelper.DefaultService.ShowError(errorMessage);
                        CurrentProgressStatus.Complete(errorMessage, ActionStatus.Error);
                    }
                }
            );
        }

        /// <summary>
        /// With a null configuration, each point is saved with its own cached entry; the burn-in
        /// paths use this after changing those entries. Otherwise every point is saved with the
        /// same configuration.
        /// </summary>
        protected void SaveSelectedBallasts(IList<Dali.Data.Point> selected, BMBallast configurationToUse)
        {
            AppLoggerService.DefaultService.Debug(@"Saving ballast(s) configuration settings to database..");
            foreach (var ballast in selected)
            {
                var ballastToSave = configurationToUse ?? _BallastsInfo[ballast.Address];
                SaveBallastSettings(ballast, ballastToSave);
            }
        }

        protected bool ModifyBallastByBroadcast(BMBallast ballastInfo)
        {
            CurrentProgressStatus.UpdateAndAdvance("Updating ballast(s)..");
            // Broadcast sends target type 0 and address 0 on ActiveLine.
            return ModifyBallast(0, (byte)this.ActiveLine, 0, ballastInfo);
        }

        /// <summary>
        /// Uses target type 2 with each point's address and line. It keeps going after a device
        /// fails and returns false if any send failed.
        /// </summary>
        protected bool ModifyBallastBySelection(IList<Dali.Data.Point> selected, BMBallast ballastInfo)
        {
            var allSent = true;
            foreach (var ballast in selected)
            {
                CurrentProgressStatus.UpdateAndAdvance(string.Format("Updating ballast '{0}'..", ballast.Code));
                if (!ModifyBallast((byte)ballast.Address, (byte)ballast.Line, 2, ballastInfo))
                    allSent = false;
            }

            return allSent;
        }

        protected bool ModifyBallastByGroup(BMBallast ballastInfo, byte groupId)
        {
            CurrentProgressStatus.UpdateAndAdvance(string.Format("Updating ballast(s) in Group {0:00}..", groupId + 1));
            // A group send uses target type 1, with the zero-based group value as the address. The
            // progress text adds 1, so value 2 shows "Group 03".
            return ModifyBallast(groupId, (byte)this.ActiveLine, 1, ballastInfo);
        }

        /// <summary>
        /// Points not in the database return null and nothing is saved. When no stored row exists,
        /// a default row tied to the point is created. When a row exists and the incoming max and
        /// min are both 0xFE (254), stored limits that were lower are kept as the originals first.
        /// For example, stored 254/82 with incoming 254/254 sets the originals to 254 and 82.
        /// </summary>
        protected ECGSettings SaveBallastSettings(Dali.Data.Point ballast, BMBallast ballastInfo)
        {
            if (!ballast.IsInDatabase)
                return null;

            var settings = ECGSettings.FindByPointId(ballast.PointId);
            if (settings == null)
            {
                // No settings new.. most probably this is a new ballast so no settings were saved in the database.
                settings = ECGSettings.CreateDefaultSettings();
                settings.PointId = ballast.PointId;
            }
            // Detect if the ballast is in burn-in mode.. if it does, we should not overwrite the database.
            else if (ballastInfo.Maximum.Value == 0xFE && ballastInfo.Minimum.Value == 0xFE)
            {
                // Only copy the settings if the ballast is NOT in burn in mode..
                if (settings.MaxLevel < 0xFE || settings.MinLevel < 0xFE)
                {
                    AppLoggerService.DefaultService.Debug(string.Format("Ballast '{0}' is likely on a burn-in mode. Cache database value: MAX={1} and MIN={2}.",
                        ballast.Code, settings.MaxLevel, settings.MinLevel));
                    ballastInfo.OriginalMaximumValue = settings.MaxLevel;
                    ballastInfo.OriginalMinimumValue = settings.MinLevel;
                }
            }

            // The row and the cache are both updated from the same values, so the next
            // OnBallastsChanged or UpdateEditedBallastInfo sees what was just saved.
            settings.Copy(ballastInfo);
            settings.Save();

            UpdateCache(ballast, settings);
            return settings;
        }

        /// <summary>
        /// The identity check must run before the cache entry is replaced. If the old entry is the
        /// very object being edited, the editors get a fresh wrapper of the saved values. A null
        /// settings object changes nothing.
        /// </summary>
        protected void UpdateCache(Dali.Data.Point ballast, ECGSettings settings)
        {
            if (settings != null)
            {
                var info = settings.Extract();

                // Check if we need to update the current value.
                if (_EditedBallastInfo != null
                    && _BallastsInfo.ContainsKey(ballast.Address)
                    && _BallastsInfo[ballast.Address] == _EditedBallastInfo.Data)
                {
                    EditedBallastInfo = new DataModel<BMBallast>(info);
                }

                _BallastsInfo[ballast.Address] = info;
            }
        }

        /// <summary>
        /// With a controller selected and connected, it sends 22 stores: max, min, the two fade
        /// values, system-fail, power-on, then 16 scenes. An exception logs the error and returns
        /// false, and the remaining stores are not sent. With no connection it sends nothing and
        /// returns true.
        /// </summary>
        protected bool ModifyBallast(byte targetAddress, byte line, byte targetType, BMBallast ballastInfo)
        {
            if (SelectedController != null && IsConnectedToController())
            {
                try
                {
                    StoreConfiguration(targetAddress, line, targetType, 0x2A, ballastInfo.Maximum.Value);
                    StoreConfiguration(targetAddress, line, targetType, 0x2B, ballastInfo.Minimum.Value);
                    StoreConfiguration(targetAddress, line, targetType, 0x2E, ballastInfo.FadeTime);
                    StoreConfiguration(targetAddress, line, targetType, 0x2F, ballastInfo.FadeRate);
                    StoreConfiguration(targetAddress, line, targetType, 0x2C, ballastInfo.SystemFail.Value);
                    StoreConfiguration(targetAddress, line, targetType, 0x2D, ballastInfo.PowerOnLevel.Value);
                    // Scene i goes with command byte 0x40 + i, so scenes 0 to 15 use 0x40 to 0x4F.
                    // Scenes must hold at least 16 entries.
                    for (int loopIndex = 0; loopIndex < 16; loopIndex++)
                        StoreConfiguration(targetAddress, line, targetType, (byte)(0x40 + loopIndex), ballastInfo.Scenes[loopIndex].Value);

                    return true;
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Fail to modify ballast configurations.", ex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Points the socket at the line, then makes two sends: the AT_COMMAND frame carrying the
        /// value, then the addressed frame carrying the command byte. Responses are ignored, and it
        /// always returns true, so failures surface only as exceptions. The 10 ms pause means a
        /// full ModifyBallast takes at least 220 ms per target.
        /// </summary>
        protected bool StoreConfiguration(byte targetAddress, byte line, byte targetType, byte command, byte value)
        {
            const byte getSetCommand = 163;

            byte[] response;
            var dcbm = DaliCommServiceHelper.DefaultService.Gateway;

            dcbm.DALISocket.Loop = line;
            dcbm.DALISocket.DaliSend(DaliSocket.AT_COMMAND, getSetCommand, true, value, out response);
            dcbm.DALISocket.DaliSend(targetType, targetAddress, false, command, out response);
            System.Threading.Thread.Sleep(10);

            return true;
        }

        protected void UpdateCommandsState()
        {
            UpdateCommsCommands();
        }

        /// <summary>
        /// Rechecks the enablement of the five connection-dependent commands before the base
        /// class's own update.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            CommandHelper.RaiseCanExecuteChanged(_QueryBallastCommand);
            CommandHelper.RaiseCanExecuteChanged(_ModifyBallastCommand);
            CommandHelper.RaiseCanExecuteChanged(_ControlCommand);
            CommandHelper.RaiseCanExecuteChanged(_StartBackupCommand);
            CommandHelper.RaiseCanExecuteChanged(_StartRestoreCommand);
            base.UpdateCommsCommands();
        }

        #region Ballast Control Commands

        /// <summary>
        /// The parameter must be a string holding a decimal byte. For example, "5" sends indirect
        /// command 5, while "300", "abc" or an empty value sends nothing.
        /// </summary>
        protected void SendIndirectCommand(object param)
        {
            var data = param as string;
            byte command;
            
            if (!string.IsNullOrEmpty(data) && byte.TryParse(data, out command))
                SendCommandToSelection(false, command);
        }

        protected void SetArcLevel()
        {
            // Sends DesiredArcLevel as a direct arc-power value to the current target.
            SendCommandToSelection(true, _AdvancedControlViewModel.DesiredArcLevel);
        }

        /// <summary>
        /// Selected and all-devices targets send to each ticked point with target type 2. Broadcast
        /// and group targets make one send on ActiveLine.
        /// </summary>
        protected void SendCommandToSelection(bool direct, byte command)
        {
            if (TargetId == TargetSelectedDevices || TargetId == TargetAllAvailableDevices)
            {
                foreach (var selectedBallast in GetSelectedBallasts())
                    SendCommand(2, (byte)selectedBallast.Address, (byte)selectedBallast.Line, direct, command);
            }
            else
            {
                // Broadcast sends address type and address 0. A group uses address type 1 with
                // its zero-based group value as the address.
                var addressType = TargetId == TargetBroadcast ? (byte)0 : (byte)1;
                var address = TargetId == TargetBroadcast ? (byte)0 : (byte)TargetId;
                SendCommand(addressType, address, (byte)this.ActiveLine, direct, command);
            }
        }

        /// <summary>
        /// Does nothing when not connected or when there is no gateway; the response is not read.
        /// </summary>
        protected void SendCommand(byte addressType, byte address, byte line, bool direct, byte command)
        {
            if (IsConnectedToController())
            {
                var commService = DaliCommServiceHelper.DefaultService;
                var dcbm = commService.Gateway;
                if (dcbm != null)
                {
                    dcbm.DALISocket.Loop = line;

                    byte[] response;
                    dcbm.DALISocket.DaliSend(addressType, address, direct, command, out response);
                }
            }
        }

        /// <summary>
        /// Execute action for ControlCommand; running it has no effect.
        /// </summary>
        protected void DoNothing()
        {
        }

        #endregion


        #region Burn-in

        /// <summary>
        /// The confirmation runs on the calling thread, and only after a yes does the work move to
        /// a worker thread.
        /// </summary>
        protected void EnableBurnIn()
        {
            var msg = string.Format("Issuing a Force Set to DALI devices sets them to a level. " +
                                    "No dimming of the device can occur.{0}{0}" +
                                    "Do you really want to Force Set the selected device(s)?",
                                     Environment.NewLine);

            var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msg);
            if (!proceed)
                return;

            Task.Factory.StartNew(InternalEnableBurnIn);
        }

        /// <summary>
        /// Same flow as EnableBurnIn: confirm on the calling thread, then clear the forced limits
        /// on a worker thread.
        /// </summary>
        protected void DisableBurnIn()
        {
            var msg = string.Format("Issuing a Force Clear to DALI devices resets dimming range. " +
                                    "This enables dimming of the devices to occur (if supported).{0}{0}" +
                                    "Do you really want to Force Clear the selected device(s)?",
                                     Environment.NewLine);

            var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msg);
            if (!proceed)
                return;
            Task.Factory.StartNew(InternalDisableBurnIn);
        }

        /// <summary>
        /// Copies each ticked point's current cached max and min into its originals so Force Clear
        /// can restore them later. An address with no cache entry first gets a default entry, which
        /// is added to the cache.
        /// </summary>
        protected void CacheBallastMaxMinSettings(IList<Dali.Data.Point> selected)
        {
            foreach (var device in selected)
            {
                BMBallast ballastInfo;
                if (_BallastsInfo.ContainsKey(device.Address))
                {
                    ballastInfo = _BallastsInfo[device.Address];
                }
                else
                {
                    ballastInfo = ECGSettings.CreateDefaultSettings().Extract();
                    _BallastsInfo[device.Address] = ballastInfo;
                }
                
                ballastInfo.OriginalMaximumValue = (short)ballastInfo.Maximum.Value;
                ballastInfo.OriginalMinimumValue = (short)ballastInfo.Minimum.Value;
            }
        }

        /// <summary>
        /// Returns false when no info is given or when not connected. When connected, enabling sets
        /// max and min to 0xFE. Disabling restores the stored originals if both exist, and
        /// otherwise uses 254 and 82. The passed object is changed only on the connected path. For
        /// example, originals 200/100 send min 100 and then max 200.
        /// </summary>
        protected bool SetBurnInStatus(bool enabled, byte targetAddress, byte line, byte targetType, BMBallast ballastInfo)
        {
            if (ballastInfo == null)
            {
                var debugMsg = string.Format("Fail to update burn-in status to '{0:00}'! No ballast info provided.", targetAddress);
                AppLoggerService.DefaultService.Debug(debugMsg);
                return false;
            }

            if (SelectedController != null && IsConnectedToController())
            {
                try
                {
                    var msg = string.Format("Updating burn-in status '{0}' to '{1:00}'..", enabled, targetAddress);
                    AppLoggerService.DefaultService.Debug(msg);
                    if (enabled)
                    {
                        ballastInfo.Maximum.Value = 0xFE;
                        ballastInfo.Minimum.Value = 0xFE;
                    }
                    else
                    {
                        if (ballastInfo.OriginalMaximumValue.HasValue && ballastInfo.OriginalMinimumValue.HasValue)
                        {
                            AppLoggerService.DefaultService.Debug(string.Format("Restoring to MAX: '{0}' and MIN: '{1}'..", ballastInfo.OriginalMaximumValue, ballastInfo.OriginalMinimumValue));
                            ballastInfo.Maximum.Value = (byte)ballastInfo.OriginalMaximumValue.Value;
                            ballastInfo.Minimum.Value = (byte)ballastInfo.OriginalMinimumValue.Value;
                        }
                        else
                        {
                            AppLoggerService.DefaultService.Debug("Restoring using the default MAX and MIN value (254 and 82)..");
                            ballastInfo.Maximum.Value = 0xFE;
                            ballastInfo.Minimum.Value = 82;
                        }
                    }

                    // The last MAX-MIN value being sent is the final result.
                    // Send MIN the first always because sending the max value
                    // when it lower than MIN value will cause glitch.
                    if (enabled)
                    {
                        this.StoreConfiguration(targetAddress, line, targetType, 0x2A, ballastInfo.Maximum.Value);
                        this.StoreConfiguration(targetAddress, line, targetType, 0x2B, ballastInfo.Minimum.Value);
                    }
                    else
                    {
                        this.StoreConfiguration(targetAddress, line, targetType, 0x2B, ballastInfo.Minimum.Value);
                        this.StoreConfiguration(targetAddress, line, targetType, 0x2A, ballastInfo.Maximum.Value);
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    var errMsg = string.Format("Fail to update ballast burn-in status to '{0:00}'.", targetAddress);
                    AppLoggerService.DefaultService.Error(errMsg, ex);
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Validate the devices for backup or restore. Only devices which is ONLINE will be processed.
        /// </summary>
        /// <param name="selections"></param>
        /// <returns></returns>
        private bool ValidateBackupSelection(out IList<Dali.Data.Point> selections)
        {
            IList<Dali.Data.Point> devices = GetSelectedBallasts();
            selections = devices.Where(dev => !dev.IsOffline && !dev.IsExtended).ToList();
            // Group values 0 to 15 are below TargetSelectedDevices, so only group targets are
            // refused here.
            if (TargetId < TargetSelectedDevices)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Selection by group is not supported. Please use other options.");
                return false;
            }

            if (!selections.Any())
            {
               MessageServiceHelper.DefaultService.ShowWarning("No device is available for backup/restore. Please note that OFFLINE device is not supported.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the selector popup first, then validates and asks for confirmation. The worker
        /// then makes one extract call per device, advancing progress once per device. The
        /// extracted data is not kept, and nothing is written to the table or cache on this path.
        /// </summary>
        private void StartBackupBallastSettings()
        {
            IList<Dali.Data.Point> devicesToBackup;

            IsBackupSelectorOpen = false;
            if (!ValidateBackupSelection(out devicesToBackup))
                return;

            var msg = string.Format("This action will create ECG settings backup in the controller.{1}{1}Do you really want to backup the settings of {0} ECG(s)?", devicesToBackup.Count, Environment.NewLine);
            var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msg);
            if (!proceed)
                return;

            Task.Factory.StartNew(() =>
            {
                // Validation has already required at least one device, so this check passes
                // whenever the task runs.
                if (devicesToBackup.Any())
                {
                    msg = "Starting ECG backup..";
                    CurrentProgressStatus.StartProgressing(msg, 0, devicesToBackup.Count);

                    try
                    {
                        var dcbm = DaliCommServiceHelper.DefaultService.Gateway;
                        foreach (var device in devicesToBackup)
                        {
                            msg = string.Format("Performing backup on '{0}'..", device.Code);
                            CurrentProgressStatus.UpdateAndAdvance(msg);
                            dcbm.DCBN_ExtractBallastData(SelectedController, (byte)device.FittingId);
                        }

                        msg = string.Format("Backup of {0} ECG(s) successfully created.", devicesToBackup.Count);
                        CurrentProgressStatus.Complete(msg, ActionStatus.Success);
                    }
                    catch (Exception ex)
                    {
                        DaliLogger.Error("Failed to perform ECG backup.", ex);
                        CurrentProgressStatus.Complete("Failed to perform ECG backup.", ActionStatus.Error);
                        MessageServiceHelper.DefaultService.ShowError(ex);
                    }
                }
            });
        }

        /// <summary>
        /// For each device, it restores the backup, reads the device back and, when the data is
        /// Valid, writes it to the table and the cache. EditedBallastInfo is not rebuilt here. An
        /// exception ends the loop early, marks progress as failed and is not logged.
        /// </summary>
        private void StartRestoreBallastSettings()
        {
            IList<Dali.Data.Point> devicesToRestore;
                        
            IsBackupSelectorOpen = false;
            if (!ValidateBackupSelection(out devicesToRestore))
                return;

            var msg = string.Format("This action will restore the ECG settings backup from the controller.{1}{1}Do you really want to restore the settings of {0} ECG(s)?", devicesToRestore.Count, Environment.NewLine);
            var proceed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msg);
            if (!proceed)
                return;

            Task.Factory.StartNew(() =>
            {
                try
                {
                    CurrentProgressStatus.StartProgressing("Starting ECG restore..", 0, devicesToRestore.Count);
                    var dcbm = DaliCommServiceHelper.DefaultService.Gateway;

                    foreach (var device in devicesToRestore)
                    {
                        CurrentProgressStatus.UpdateAndAdvance(string.Format("Restoring ECG '{0}'..", device.Code));
                        dcbm.DCBN_RestoreBallastData(SelectedController, (byte)device.FittingId);

                        CurrentProgressStatus.Status = string.Format("Querying new ECG configuration '{0}'..", device.Code);
                        var info = dcbm.DCBN_ExtractBallastData(SelectedController, (byte)device.FittingId);
                        if (info.Valid)
                        {
                            var settings = ECGSettings.FindByPointId(device.PointId);
                            if (settings == null)
                            {
                                settings = ECGSettings.CreateDefaultSettings();
                                settings.PointId = device.PointId;
                            }

                            settings.Copy(info);
                            settings.Save();

                            // The cache entry is replaced directly, so the next
                            // UpdateEditedBallastInfo for this address loads the restored values.
                            _BallastsInfo[device.Address] = info;
                        }
                    }

                    CurrentProgressStatus.Complete(string.Format("Settings successfully restored to {0} ECG(s).", devicesToRestore.Count), ActionStatus.Success);
                }
                catch (Exception)
                {
                    CurrentProgressStatus.Complete("Failed to restore Ballast", ActionStatus.Error);
                }
            });
        }

        #endregion


        /// <summary>
        /// Uses the edited model as the info for every send, so SetBurnInStatus sets that object's
        /// max and min to 0xFE. Each ticked point is then saved with its own cache entry. An
        /// exception, including one from a missing edited model, is logged and shown.
        /// </summary>
        private void InternalEnableBurnIn()
        {
            try
            {
                BMBallast ballastInfo = _EditedBallastInfo.Data;
                bool allSuccess = true;
                IList<Dali.Data.Point> selected = GetSelectedBallasts();

                if (!selected.Any())
                    return;

                // Even if there is not controller is connected, we should update the cached value. Save FIRST before setting burn in!
                CacheBallastMaxMinSettings(selected);

                if (_TargetId == TargetSelectedDevices || _TargetId == TargetAllAvailableDevices)
                {
                    foreach (var info in selected)
                    {
                        // Per-device sends use target type 0x02 with each point's own address and
                        // line.
                        if (!SetBurnInStatus(true, (byte)info.Address, (byte)info.Line, 0x02, ballastInfo))
                            allSuccess = false;
                    }
                }
                else
                {
                    // Broadcast uses 0 as both the target type and the address. A group uses
                    // target type 1 with its zero-based group value as the address.
                    var targetType = _TargetId == TargetBroadcast ? (byte)0 : (byte)1;
                    var address = _TargetId == TargetBroadcast ? (byte)0 : (byte)_TargetId;
                    allSuccess = SetBurnInStatus(true, address, (byte)this.ActiveLine, targetType, ballastInfo);
                }

                SaveSelectedBallasts(selected, null);

                if (!allSuccess)
                    MessageServiceHelper.DefaultService.ShowError("Fail to enable ballast burn-in.");
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to enable ballast burn-in.", ex);
                CurrentProgressStatus.Complete("Fail to enable ballast burn-in.", ActionStatus.Error);
                MessageServiceHelper.DefaultService.ShowError("Fail to enable ballast burn-in.");
            }
        }

        /// <summary>
        /// Restores each ticked device from its own cached originals. For broadcast or group
        /// targets, one send using the edited model's values goes first. The indexer at the
        /// per-device step needs a cache entry for every ticked address. Each device is then saved
        /// with its own cache entry.
        /// </summary>
        private void InternalDisableBurnIn()
        {
            try
            {
                BMBallast ballastInfo = _EditedBallastInfo.Data;
                bool allSuccess = true;
                IList<Dali.Data.Point> selected = GetSelectedBallasts();

                if (!selected.Any())
                    return;

                // For broadcast or group, a single command first resets the limits on
                // the whole target. Each device is then restored below with its own originals.
                if (_TargetId != TargetSelectedDevices && _TargetId != TargetAllAvailableDevices)
                {
                    // Restore the min/max value first before when it's broadcasting..
                    AppLoggerService.DefaultService.Debug("Sending default MAX-MIN value to disable burn-in..");
                    var targetType = _TargetId == TargetBroadcast ? (byte)0 : (byte)1;
                    var address = _TargetId == TargetBroadcast ? (byte)0 : (byte)_TargetId;
                    allSuccess = SetBurnInStatus(false, address, (byte)this.ActiveLine, targetType, ballastInfo);
                }

                BMBallast restoredBallastInfo;
                foreach (var info in selected)
                {
                    // Send restored MIN and MAX info.
                    restoredBallastInfo = _BallastsInfo[info.Address];
                    // Each device gets its own min-then-max pair, even after a broadcast or group
                    // reset, so devices with different originals end up with their own limits.
                    if (!SetBurnInStatus(false, (byte)info.Address, (byte)info.Line, 0x02, restoredBallastInfo))
                        allSuccess = false;
                }

                SaveSelectedBallasts(selected, null);

                if (!allSuccess)
                    MessageServiceHelper.DefaultService.ShowError("Fail to disable ballast burn-in.");
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to disable ballast burn-in.", ex);
                CurrentProgressStatus.Complete("Fail to disable ballast burn-in.", ActionStatus.Error);
                MessageServiceHelper.DefaultService.ShowError("Fail to disable ballast burn-in.");
            }
        }
    }
}
