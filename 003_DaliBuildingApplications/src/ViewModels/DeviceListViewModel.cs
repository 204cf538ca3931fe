/*
 * Shows a list of DALI devices for one or more controllers and runs the device work behind it. The
 * devices are held in an observable collection and shown through a collection view that groups,
 * sorts and filters them. Commands scan the bus, change and sort addresses, identify, switch,
 * configure, save, delete and reset devices. Bus work goes through a lazily built
 * AdvancedDeviceManager, whose scan, removal and selection events feed back into the list.
 * Database writes go through Point and its related records, and the gateway is told when control
 * gear is added or removed. Each operation first sets a private Mode value, which the shared
 * completion handlers and Stop then branch on. Long steps run on Task.Factory tasks and report
 * through CurrentProgressStatus.
 */
#region Using Directives

using Dali.Logic;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Lorsalix.App.UI.WPF.Helper;

using AppCommon = Lorsalix.App.Common;
using AppIOCommon = Lorsalix.App.IO.Common;
using AppDALICommon = Lorsalix.App.DALI.Common;
using AppLoggers = Lorsalix.App.Common.Loggers.AppLoggerService;
using AppMessage = DaliBuilding.Applications.Common.MessageServiceHelper;
using AppDAData = Lorsalix.App.Data;
using DALICommon = Dali.Common;
using Dali.Data;
using Point = Dali.Data.Point;
using DeviceType = Lorsalix.App.DALI.Common.DeviceType;

#endregion


namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public partial class DeviceListViewModel : CommsActivatableViewModel<IDeviceListView>
    {
        #region Fields

        /// <summary>
        /// When true, the list can hold devices of several controllers. In that case selecting a
        /// device switches SelectedController to that device's controller, and
        /// RefreshCollectionView leaves ViewId unchanged.
        /// </summary>
        private bool _IsMultiController;

        /// <summary>
        /// Dialog view models are fetched once in the constructor and kept for the life of this
        /// object. Several of them get their confirm commands pointed back at methods of this
        /// class, so the dialog collects input and this class does the bus and database work.
        /// </summary>
        private readonly DeviceScanViewModel _DeviceScanVM;
        private readonly NewDeviceListViewModel _NewDeviceListVM;
        private readonly CreateNewDeviceViewModel _CreateNewDeviceVM;
        private readonly ChangeDeviceAddressViewModel _ChangeDeviceAddressVM;
        private readonly ECGSettingsViewModel _ECGSettingsVM;
        private readonly ECDSwitchSettingsViewModel _ECDSwitchSettingsVM;
        private readonly ECDSensorSettingsViewModel _ECDSensorSettingsVM;
        private readonly SortDeviceAddressPromptViewModel _SortDeviceAddressPromptViewModel;
        private readonly FindDeviceStartAddressPromptViewModel _FindDeviceStartAddressPromptViewModel;
        /// <summary>
        /// Copies behaviour settings from a source switch or sensor record onto a destination
        /// record during paste.
        /// </summary>
        private readonly DALICommon.BehaviourDataCopier _BehaviourDataCopier;

        /// <summary>
        /// Unlike the dialogs above, these two are created on first use by
        /// ShowLegacyModeConfiguration and ShowProfileQuickSettings, and reused after that.
        /// </summary>
        private LegacyModeConfigurationViewModel _LegacyModeConfigurationViewModel;
        private ProfileQuickSettingsPromptViewModel _ProfileQuickSettingsPromptViewModel;

        // Data Source: Devices
        private CollectionView _GroupedDevices;
        /// <summary>
        /// Backing list of every device shown. Assigning Devices replaces it and rebuilds the
        /// grouped view. Scan, delete and address handlers add and remove entries in place, many of
        /// them from background tasks.
        /// </summary>
        private AppCommon.AsyncObservableCollection<Point> _Devices;
        /// <summary>
        /// The rows selected in the grid, refilled by SelectionControllersChanged. _SelectedDevice
        /// is the single focused item and can disagree with this list, which is why the
        /// single-device predicates check both.
        /// </summary>
        private AppCommon.AsyncObservableCollection<Point> _SelectedDevices;

        /// <summary>
        /// Line filter, where DaliLine.None means all lines. Besides filtering, it decides which
        /// lines the wiring test, sort, ballast editor, ECG backup and legacy mode act on.
        /// </summary>
        private AppCommon.DaliLine _SelectedLine;
        /// <summary>
        /// Bus filter: All, Extended (control devices) or NonExtended (control gear).
        /// </summary>
        private AppCommon.DeviceBusType _SelectedBus;
        private Point _SelectedDevice;
        /// <summary>
        /// Picks the identification setting FindNew uses: EnhancedIdentificationMethod when true,
        /// IdentificationMethod otherwise.
        /// </summary>
        private bool _Extended;

        // Sorting
        private PropertyGroupDescription _GroupByLineDescriptor;
        /// <summary>
        /// The view is sorted by the Code property, ascending. _GroupByLineDescriptor adds line
        /// groups through GroupByLineConverter.
        /// </summary>
        private SortDescription _SortDescriptor;

        private WizardImporter _WizardImporter;
        /// <summary>
        /// Code of the device that PutActive last sent an identify request for. PreActivate clears
        /// it.
        /// </summary>
        private string _ActiveDeviceId;
        /// <summary>
        /// Bound to the view. TestWiring and StartSort close it before they start.
        /// </summary>
        private bool _IsSelectorOpen;
        /// <summary>
        /// While true, PutActive does nothing, so selecting rows no longer starts identification on
        /// the bus.
        /// </summary>
        private bool _IdentificationDisabled;

        /// <summary>
        /// Built by InitialiseManager for the current controller and dropped when the controller
        /// changes. Reads normally go through AdvDeviceManager; DoEndIdentification reads the field
        /// directly so it never builds a manager.
        /// </summary>
        private AdvancedDeviceManager _AdvDeviceManager;

        private ICommand _ConfigureCommand;
        private ICommand _ShowScanSettingsCommand;
        private ICommand _ShowNewDeviceListCommand;
        private ICommand _SaveToDatabaseCommand;
        private ICommand _PollStatusCommand;
        private ICommand _ViewDatasheetCommand;
        private ICommand _DeleteCommand;
        private ICommand _CreateNewDeviceCommand;
        private ICommand _ChangeAddressCommand;
        private ICommand _SwapAddressCommand;
        private ICommand _ReplaceDeviceCommand;
        private ICommand _FindNewCommand;
        private ICommand _ClearAllCommand;
        private ICommand _ClearCommand;
        private ICommand _WaitPhysicalSelectCommand;

        private ICommand _AllMaxCommand;
        private ICommand _AllMinCommand;
        private ICommand _AllOffCommand;
        private ICommand _MaxCommand;
        private ICommand _MinCommand;
        private ICommand _OffCommand;
        private ICommand _EditSettingsCommand;

        private ICommand _SetDeviceCommand;
        private ICommand _SetLocationCommand;

        private ICommand _SelectedControllersChangedCommand;
        private ICommand _PutActiveCommand;
        private ICommand _TestWiringCommand;
        private ICommand _SortCommand;
        private ICommand _EditBallastSettingsCommand;
        private ICommand _EditSimilarBallastSettingsCommand;
        private ICommand _CopyConfigurationCommand;
        private ICommand _PasteConfigurationCommand;
        private ICommand _SyncCommand;

        private ICommand _DisableIdentificationCommand;
        private ICommand _EnableIdentificationCommand;

        private ICommand _VerifyCommand;
        private ICommand _FactoryResetCommand;
        private ICommand _BackupBallastCommand;

        private ICommand _ResetLampHoursCommand;
        private ICommand _ClearEmergencyDatesCommand;
        private ICommand _ResetIndividualLampHourCommand;
        private ICommand _ClearIndividualEmergencyDateCommand;

        private ICommand _ShowLegacyModeCommand;
        private ICommand _ShowProfileQuickSettingsCommand;

        #endregion


        #region Constructors

        /// <summary>
        /// Created by MEF with its view. Before any command is wired, it pulls the shared dialog
        /// view models from ViewModelFactory and points their confirm commands at this class. It
        /// also creates the progress status, the empty selection list, the line grouping and the
        /// Code sort.
        /// </summary>
        [ImportingConstructor]
        public DeviceListViewModel(IDeviceListView view) : base(view)
        {
            _ECDSwitchSettingsVM = ViewModelFactory.DefaultFactory.Get<ECDSwitchSettingsViewModel>();
            _ECDSensorSettingsVM = ViewModelFactory.DefaultFactory.Get<ECDSensorSettingsViewModel>();

            _DeviceScanVM = ViewModelFactory.DefaultFactory.Get<DeviceScanViewModel>();
            // The scan dialog only gathers scan options; its start button runs StartScan here.
            _DeviceScanVM.StartScanCommand = new DelegateCommand(StartScan);

            _NewDeviceListVM = ViewModelFactory.DefaultFactory.Get<NewDeviceListViewModel>();
            // Confirming the new device list runs TakeActionToNewDevices, which saves the entries
            // ticked for saving.
            _NewDeviceListVM.ApplyCommand = new DelegateCommand(TakeActionToNewDevices);

            _CreateNewDeviceVM = ViewModelFactory.DefaultFactory.Get<CreateNewDeviceViewModel>();
            // The create dialog's confirm button runs ConfigureNewDevice, which builds and stores
            // the device.
            _CreateNewDeviceVM.CreateNewCommand = new DelegateCommand(ConfigureNewDevice);

            _ECGSettingsVM = ViewModelFactory.DefaultFactory.Get<ECGSettingsViewModel>();
            _ChangeDeviceAddressVM = ViewModelFactory.DefaultFactory.Get<ChangeDeviceAddressViewModel>();
            _SortDeviceAddressPromptViewModel = ViewModelFactory.DefaultFactory.Get<SortDeviceAddressPromptViewModel>();
            // Each address swap done by the sort prompt is written to the database through
            // OnDeviceAddressSwapped.
            _SortDeviceAddressPromptViewModel.OnDeviceAddressSwapped += OnDeviceAddressSwapped;


            _FindDeviceStartAddressPromptViewModel = ViewModelFactory.DefaultFactory.Get<FindDeviceStartAddressPromptViewModel>();
            // The start button of the start address prompt runs FindNew.
            _FindDeviceStartAddressPromptViewModel.StartCommand = new DelegateCommand(FindNew);

            // Starts with an empty status, so members that read CurrentCommunicationStatus before
            // the first status arrives see an object rather than null.
            CurrentCommunicationStatus = new DALICommon.CommunicationStatusInfo();

            _GroupByLineDescriptor = new PropertyGroupDescription();
            _GroupByLineDescriptor.Converter = new GroupByLineConverter();

            _SortDescriptor = new SortDescription("Code", ListSortDirection.Ascending);
            _WizardImporter = new Dali.Logic.WizardImporter();

            _CurrentProgressStatus = new AppCommon.ProgressStatus();
            _SelectedDevices = new AppCommon.AsyncObservableCollection<Point>();

            _BehaviourDataCopier = new DALICommon.BehaviourDataCopier();
        }

        #endregion


        #region Properties

        public override int HelpContextId
        {
            get { return 20562; }
        }

        /// <summary>
        /// Built lazily: a null field triggers InitialiseManager. That call leaves the field null
        /// when no controller is selected or construction throws, so a read can still return null.
        /// Setting it to null forces a rebuild on the next read.
        /// </summary>
        protected AdvancedDeviceManager AdvDeviceManager
        {
            get
            {
                if (_AdvDeviceManager == null)
                {
                    InitialiseManager();
                }

                return _AdvDeviceManager;
            }

            set { _AdvDeviceManager = value; }
        }

        public bool IsMultiController
        {
            get { return _IsMultiController; }

            protected set
            {
                if (_IsMultiController != value)
                {
                    _IsMultiController = value;
                    RaisePropertyChanged(() => IsMultiController);
                }
            }
        }

        /// <summary>
        /// Set at the start of each long operation and read later by completion handlers and Stop.
        /// It is never reset after an operation, so it keeps the value of the last one started.
        /// </summary>
        private Mode DeviceOperationMode { get; set; }

        /// <summary>
        /// A new list means a new collection view. The view wraps the list instance it was built
        /// from, so RefreshCollectionView must run after each assignment.
        /// </summary>
        public AppCommon.AsyncObservableCollection<Point> Devices
        {
            get { return _Devices; }
            set
            {
                _Devices = value;
                RaisePropertyChanged(() => Devices);

                // Raised before the view is rebuilt, so a binding to Devices sees the new list
                // while GroupedDevices briefly still wraps the old one.
                RefreshCollectionView();
            }
        }

        public CollectionView GroupedDevices
        {
            get { return _GroupedDevices; }
            protected set
            {
                if (_GroupedDevices != value)
                {
                    _GroupedDevices = value;
                    RaisePropertyChanged(() => GroupedDevices);
                }
            }
        }

        /// <summary>
        /// Drops the manager before the base class switches controller, so the next
        /// AdvDeviceManager read builds one for the new controller and its socket.
        /// </summary>
        protected override void BeforeSelectedControllerChanged(ControllerInfo newController, ControllerInfo previousController)
        {
            AdvDeviceManager = null;

            base.BeforeSelectedControllerChanged(newController, previousController);
        }

        /// <summary>
        /// Builds a manager as soon as a Connected status arrives. Any other status is only logged,
        /// and creation is left to the lazy getter.
        /// </summary>
        protected override void OnCommunicationStatusRetrieved()
        {
            DALICommon.DaliLogger.Info("Communication received: " + (CurrentCommunicationStatus != null ? CurrentCommunicationStatus.Status.ToString() : "N/A"));

            if (CurrentCommunicationStatus != null && CurrentCommunicationStatus.Status == AppCommon.CommunicationStatus.Connected)
            {
                InitialiseManager();
            }
        }

        /// <summary>
        /// Changing the line re-runs FilterDevices over the view. The manager's line is not changed
        /// here; UseGlobalSettings or UseSelectedSettings set it before each operation.
        /// </summary>
        public AppCommon.DaliLine SelectedLine
        {
            get { return _SelectedLine; }
            set
            {
                if (_SelectedLine != value)
                {
                    _SelectedLine = value;
                    RaisePropertyChanged(() => SelectedLine);

                    RefreshFilter();
                }
            }
        }

        /// <summary>
        /// Pushes the new bus into the scan dialog and re-queries WaitPhysicalSelectCommand,
        /// because IsExtendedModeAndConnected reads _SelectedBus. WireCommands must have run before
        /// this setter is used, since that command field is dereferenced.
        /// </summary>
        public AppCommon.DeviceBusType SelectedBus
        {
            get { return _SelectedBus; }
            set
            {
                if (_SelectedBus != value)
                {
                    _SelectedBus = value;
                    RaisePropertyChanged(() => SelectedBus);
                    _DeviceScanVM.SelectedBus = SelectedBus;
                    RefreshFilter();
                    _WaitPhysicalSelectCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// On a real change, identification of the previous device is ended first, then the new
        /// device is stored. OnSelectedDeviceChanged may then switch controller and schedules a
        /// delayed identify, and the selection-dependent commands are re-queried.
        /// </summary>
        public Point SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                if (_SelectedDevice != value)
                {
                    DoEndIdentification(_SelectedDevice);

                    _SelectedDevice = value;
                    RaisePropertyChanged(() => SelectedDevice);

                    OnSelectedDeviceChanged();                    
                    UpdateCommandsState();
                }

                // Raised even when the value is unchanged, so reassigning the same device still
                // refreshes that binding.
                RaisePropertyChanged(() => IsECGSettingsAvailable);
            }
        }

        public bool Extended
        {
            get { return _Extended; }
            set
            {
                if (_Extended != value)
                {
                    _Extended = value;
                    RaisePropertyChanged(() => Extended);
                }
            }
        }

        public string ActiveDeviceId
        {
            get { return _ActiveDeviceId; }
            set
            {
                if (_ActiveDeviceId != value)
                {
                    _ActiveDeviceId = value;
                    RaisePropertyChanged(() => ActiveDeviceId);
                }
            }
        }

        public bool IsSelectorOpen
        {
            get { return _IsSelectorOpen; }
            set
            {
                if (_IsSelectorOpen != value)
                {
                    _IsSelectorOpen = value;
                    RaisePropertyChanged(() => IsSelectorOpen);
                }
            }
        }

        /// <summary>
        /// True only when a control gear device is focused and its Model is in
        /// Point.ConfigurableECGModels. No selection, or a control device, gives false.
        /// </summary>
        public bool IsECGSettingsAvailable
        {
            get { return _SelectedDevice != null && !_SelectedDevice.IsExtended && Point.ConfigurableECGModels.Contains(_SelectedDevice.Model); }
        }

        // Commands & Docks
        public ICommand ConfigureCommand
        {
            get { return _ConfigureCommand; }
            set
            {
                if (_ConfigureCommand != value)
                {
                    _ConfigureCommand = value;
                    RaisePropertyChanged(() => ConfigureCommand);
                }
            }
        }

        public ICommand ShowScanSettingsCommand
        {
            get { return _ShowScanSettingsCommand; }
            set
            {
                if (_ShowScanSettingsCommand != value)
                {
                    _ShowScanSettingsCommand = value;
                    RaisePropertyChanged(() => ShowScanSettingsCommand);
                }
            }
        }

        public ICommand ShowNewDeviceListCommand
        {
            get { return _ShowNewDeviceListCommand; }
            set
            {
                if (_ShowNewDeviceListCommand != value)
                {
                    _ShowNewDeviceListCommand = value;
                    RaisePropertyChanged(() => ShowNewDeviceListCommand);
                }
            }
        }

        public ICommand SaveToDatabaseCommand
        {
            get { return _SaveToDatabaseCommand; }
            set
            {
                if (_SaveToDatabaseCommand != value)
                {
                    _SaveToDatabaseCommand = value;
                    RaisePropertyChanged(() => SaveToDatabaseCommand);
                }
            }
        }

        public ICommand PollStatusCommand
        {
            get { return _PollStatusCommand; }
            set
            {
                if (_PollStatusCommand != value)
                {
                    _PollStatusCommand = value;
                    RaisePropertyChanged(() => PollStatusCommand);
                }
            }
        }

        public ICommand ViewDatasheetCommand
        {
            get { return _ViewDatasheetCommand; }
            set
            {
                if (_ViewDatasheetCommand != value)
                {
                    _ViewDatasheetCommand = value;
                    RaisePropertyChanged(() => ViewDatasheetCommand);
                }
            }
        }

        public ICommand DeleteCommand
        {
            get { return _DeleteCommand; }
            set
            {
                if (_DeleteCommand != value)
                {
                    _DeleteCommand = value;
                    RaisePropertyChanged(() => DeleteCommand);
                }
            }
        }

        public ICommand CreateNewDeviceCommand
        {
            get { return _CreateNewDeviceCommand; }
            set
            {
                if (_CreateNewDeviceCommand != value)
                {
                    _CreateNewDeviceCommand = value;
                    RaisePropertyChanged(() => CreateNewDeviceCommand);
                }
            }
        }

        /// <summary>
        /// Wired to ShowReplaceDeviceDialog and enabled only for one online device while connected.
        /// </summary>
        public ICommand ReplaceDeviceCommand
        {
            get { return _ReplaceDeviceCommand; }
            set
            {
                if (_ReplaceDeviceCommand != value)
                {
                    _ReplaceDeviceCommand = value;
                    RaisePropertyChanged(() => ReplaceDeviceCommand);
                }
            }
        }

        /// <summary>
        /// Wired to ShowChangeAddressDialog. CanChangeAddress also allows offline devices without a
        /// connection, because their address only lives in the database.
        /// </summary>
        public ICommand ChangeAddressCommand
        {
            get { return _ChangeAddressCommand; }
            set
            {
                if (_ChangeAddressCommand != value)
                {
                    _ChangeAddressCommand = value;
                    RaisePropertyChanged(() => ChangeAddressCommand);
                }
            }
        }

        /// <summary>
        /// Wired to ShowSwapAddressDialog. It needs one online device and a connection, because the
        /// swap checks the bus.
        /// </summary>
        public ICommand SwapAddressCommand
        {
            get { return _SwapAddressCommand; }
            set
            {
                if (_SwapAddressCommand != value)
                {
                    _SwapAddressCommand = value;
                    RaisePropertyChanged(() => SwapAddressCommand);
                }
            }
        }

        public ICommand FindNewCommand
        {
            get { return _FindNewCommand; }
            set
            {
                if (_FindNewCommand != value)
                {
                    _FindNewCommand = value;
                    RaisePropertyChanged(() => FindNewCommand);
                }
            }
        }

        public ICommand ClearAllCommand
        {
            get { return _ClearAllCommand; }
            set
            {
                if (_ClearAllCommand != value)
                {
                    _ClearAllCommand = value;
                    RaisePropertyChanged(() => ClearAllCommand);
                }
            }
        }

        public ICommand ClearCommand
        {
            get { return _ClearCommand; }
            set
            {
                if (_ClearCommand != value)
                {
                    _ClearCommand = value;
                    RaisePropertyChanged(() => ClearCommand);
                }
            }
        }

        /// <summary>
        /// Wired to WaitForPhysicalIdentification. Its can-execute depends on the bus filter, so
        /// SelectedBus re-queries it on every change.
        /// </summary>
        public ICommand WaitPhysicalSelectCommand
        {
            get { return _WaitPhysicalSelectCommand; }
            set
            {
                if (WaitPhysicalSelectCommand != value)
                {
                    _WaitPhysicalSelectCommand = value;
                    RaisePropertyChanged(() => WaitPhysicalSelectCommand);
                }
            }
        }

        public ICommand AllMaxCommand
        {
            get { return _AllMaxCommand; }
            set
            {
                if (_AllMaxCommand != value)
                {
                    _AllMaxCommand = value;
                    RaisePropertyChanged(() => AllMaxCommand);
                }
            }
        }

        public ICommand AllMinCommand
        {
            get { return _AllMinCommand; }
            set
            {
                if (_AllMinCommand != value)
                {
                    _AllMinCommand = value;
                    RaisePropertyChanged(() => AllMinCommand);
                }
            }
        }

        public ICommand AllOffCommand
        {
            get { return _AllOffCommand; }
            set
            {
                if (_AllOffCommand != value)
                {
                    _AllOffCommand = value;
                    RaisePropertyChanged(() => AllOffCommand);
                }
            }
        }

        public ICommand MaxCommand
        {
            get { return _MaxCommand; }
            set
            {
                if (_MaxCommand != value)
                {
                    _MaxCommand = value;
                    RaisePropertyChanged(() => MaxCommand);
                }
            }
        }

        public ICommand MinCommand
        {
            get { return _MinCommand; }
            set
            {
                if (_MinCommand != value)
                {
                    _MinCommand = value;
                    RaisePropertyChanged(() => MinCommand);
                }
            }
        }

        public ICommand OffCommand
        {
            get { return _OffCommand; }
            set
            {
                if (_OffCommand != value)
                {
                    _OffCommand = value;
                    RaisePropertyChanged(() => OffCommand);
                }
            }
        }

        public ICommand SelectedControllersChangedCommand
        {
            get { return _SelectedControllersChangedCommand; }
            set
            {
                if (_SelectedControllersChangedCommand != value)
                {
                    _SelectedControllersChangedCommand = value;
                    RaisePropertyChanged(() => SelectedControllersChangedCommand);
                }
            }
        }


        public ICommand EditSettingsCommand
        {
            get { return _EditSettingsCommand; }
            set
            {
                if (_EditSettingsCommand != value)
                {
                    _EditSettingsCommand = value;
                    RaisePropertyChanged(() => EditSettingsCommand);
                }
            }
        }

        public ICommand SetDeviceCommand
        {
            get { return _SetDeviceCommand; }
            set
            {
                if (_SetDeviceCommand != value)
                {
                    _SetDeviceCommand = value;
                    RaisePropertyChanged(() => SetDeviceCommand);
                }
            }
        }

        public ICommand SetLocationCommand
        {
            get { return _SetLocationCommand; }
            set
            {
                if (_SetLocationCommand != value)
                {
                    _SetLocationCommand = value;
                    RaisePropertyChanged(() => SetLocationCommand);
                }
            }
        }

        public ICommand PutActiveCommand
        {
            get { return _PutActiveCommand; }
            set
            {
                if (_PutActiveCommand != value)
                {
                    _PutActiveCommand = value;
                    RaisePropertyChanged(() => PutActiveCommand);
                }
            }
        }

        public ICommand TestWiringCommand
        {
            get { return _TestWiringCommand; }
            set
            {
                if (_TestWiringCommand != value)
                {
                    _TestWiringCommand = value;
                    RaisePropertyChanged(() => TestWiringCommand);
                }
            }
        }

        public ICommand SortCommand
        {
            get { return _SortCommand; }
            set
            {
                if (_SortCommand != value)
                {
                    _SortCommand = value;
                    RaisePropertyChanged(() => SortCommand);
                }
            }
        }

        public ICommand EditBallastSettingsCommand
        {
            get { return _EditBallastSettingsCommand; }
            set
            {
                if (_EditBallastSettingsCommand != value)
                {
                    _EditBallastSettingsCommand = value;
                    RaisePropertyChanged(() => EditBallastSettingsCommand);
                }
            }
        }

        public ICommand EditSimilarBallastSettingsCommand
        {
            get { return _EditSimilarBallastSettingsCommand; }
            set
            {
                if (_EditSimilarBallastSettingsCommand != value)
                {
                    _EditSimilarBallastSettingsCommand = value;
                    RaisePropertyChanged(() => EditSimilarBallastSettingsCommand);
                }
            }
        }

        public ICommand CopyConfigurationCommand
        {
            get { return _CopyConfigurationCommand; }
            set
            {
                if (_CopyConfigurationCommand != value)
                {
                    _CopyConfigurationCommand = value;
                    RaisePropertyChanged(() => CopyConfigurationCommand);
                }
            }
        }

        public ICommand PasteConfigurationCommand
        {
            get { return _PasteConfigurationCommand; }
            set
            {
                if (_PasteConfigurationCommand != value)
                {
                    _PasteConfigurationCommand = value;
                    RaisePropertyChanged(() => PasteConfigurationCommand);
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

        public ICommand DisableIdentificationCommand
        {
            get { return _DisableIdentificationCommand; }
            set
            {
                if (_DisableIdentificationCommand != value)
                {
                    _DisableIdentificationCommand = value;
                    RaisePropertyChanged(() => DisableIdentificationCommand);
                }
            }
        }

        public ICommand EnableIdentificationCommand
        {
            get { return _EnableIdentificationCommand; }
            set
            {
                if (_EnableIdentificationCommand != value)
                {
                    _EnableIdentificationCommand = value;
                    RaisePropertyChanged(() => EnableIdentificationCommand);
                }
            }
        }

        public ICommand VerifyCommand
        {
            get { return _VerifyCommand; }
            set
            {
                if (_VerifyCommand != value)
                {
                    _VerifyCommand = value;
                    RaisePropertyChanged(() => VerifyCommand);
                }
            }
        }

        public ICommand FactoryResetCommand
        {
            get { return _FactoryResetCommand; }
            set
            {
                if (_FactoryResetCommand != value)
                {
                    _FactoryResetCommand = value;
                    RaisePropertyChanged(() => FactoryResetCommand);
                }
            }
        }

        public ICommand BackupBallastCommand
        {
            get { return _BackupBallastCommand; }
            set
            {
                if (_BackupBallastCommand != value)
                {
                    _BackupBallastCommand = value;
                    RaisePropertyChanged(() => BackupBallastCommand);
                }
            }
        }

        /// <summary>
        /// Shares StartResetLampHours with ResetIndividualLampHourCommand. This one only needs a
        /// connection, while the individual one needs a single online selection.
        /// </summary>
        public ICommand ResetLampHoursCommand
        {
            get { return _ResetLampHoursCommand; }

            set
            {
                if (_ResetLampHoursCommand != value)
                {
                    _ResetLampHoursCommand = value;
                    RaisePropertyChanged(() => ResetLampHoursCommand);
                }
            }
        }

        public ICommand ClearEmergencyDatesCommand
        {
            get { return _ClearEmergencyDatesCommand; }

            set
            {
                if (_ClearEmergencyDatesCommand != value)
                {
                    _ClearEmergencyDatesCommand = value;
                    RaisePropertyChanged(() => ClearEmergencyDatesCommand);
                }
            }
        }

        /// <summary>
        /// Runs the same handler as ResetLampHoursCommand. That handler resets every selected ECG,
        /// not just the focused one.
        /// </summary>
        public ICommand ResetIndividualLampHourCommand
        {
            get { return _ResetIndividualLampHourCommand; }

            set
            {
                if (_ResetIndividualLampHourCommand != value)
                {
                    _ResetIndividualLampHourCommand = value;
                    RaisePropertyChanged(() => ResetIndividualLampHourCommand);
                }
            }
        }

        public ICommand ClearIndividualEmergencyDateCommand
        {
            get { return _ClearIndividualEmergencyDateCommand; }

            set
            {
                if (_ClearIndividualEmergencyDateCommand != value)
                {
                    _ClearIndividualEmergencyDateCommand = value;
                    RaisePropertyChanged(() => ClearIndividualEmergencyDateCommand);
                }
            }
        }

        public ICommand ShowLegacyModeCommand
        {
            get { return _ShowLegacyModeCommand; }

            set
            {
                if (_ShowLegacyModeCommand != value)
                {
                    _ShowLegacyModeCommand = value;
                    RaisePropertyChanged(() => ShowLegacyModeCommand);
                }
            }
        }

        public ICommand ShowProfileQuickSettingsCommand
        {
            get { return _ShowProfileQuickSettingsCommand; }

            set
            {
                if (_ShowProfileQuickSettingsCommand != value)
                {
                    _ShowProfileQuickSettingsCommand = value;
                    RaisePropertyChanged(() => ShowProfileQuickSettingsCommand);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read. "All Lines" maps to DaliLine.None, which FilterDevices
        /// treats as no line filter.
        /// </summary>
        public IList<KeyValuePair<string, AppCommon.DaliLine>> LineTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, AppCommon.DaliLine>>
                {
                    new KeyValuePair<string, AppCommon.DaliLine>("All Lines", AppCommon.DaliLine.None),
                    new KeyValuePair<string, AppCommon.DaliLine>("Line A", AppCommon.DaliLine.LineA),
                    new KeyValuePair<string, AppCommon.DaliLine>("Line B", AppCommon.DaliLine.LineB)
                };
            }
        }

        /// <summary>
        /// "All Devices" maps to DeviceBusType.All, the only bus value that FilterDevices does not
        /// filter on.
        /// </summary>
        public IList<KeyValuePair<string, AppCommon.DeviceBusType>> BusTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, AppCommon.DeviceBusType>>
                {
                    new KeyValuePair<string, AppCommon.DeviceBusType>("All Devices", AppCommon.DeviceBusType.All),
                    new KeyValuePair<string, AppCommon.DeviceBusType>("ECD (Control Device)", AppCommon.DeviceBusType.Extended),
                    new KeyValuePair<string, AppCommon.DeviceBusType>("ECG (Control Gear)", AppCommon.DeviceBusType.NonExtended),
                };
            }
        }

        #endregion


        #region Events

        // For notifying Application Manager that a device is saved to database
        public event DALICommon.SavedToDatabaseHandler SavedToDatabase;

        #endregion


        #region Methods

        /// <summary>
        /// Binds each command to its handler and can-execute predicate. Predicates are re-queried
        /// only when UpdateCommandsState or UpdateCommsCommands raise CanExecuteChanged. Several
        /// handlers check the same condition again inside, such as Max with
        /// IsOneDeviceSelectedAndConnected.
        /// </summary>
        protected override void WireCommands()
        {
            // ConfigureCommand and EditSettingsCommand run the same DoEditSettings. Only
            // ConfigureCommand is limited to exactly one selected device.
            _ConfigureCommand = new DelegateCommand(DoEditSettings, IsOneDeviceSelected);
            _ShowScanSettingsCommand = new DelegateCommand(ShowScanSettingsDialog, IsConnectedToController);
            _ShowNewDeviceListCommand = new DelegateCommand(ShowNewDeviceListDialog);

            _SaveToDatabaseCommand = new DelegateCommand(SaveSelectedToDatabase, CanSaveToDatabase);
            _PollStatusCommand = new DelegateCommand(PollStatus, IsOneDeviceSelectedAndConnected);

            _ViewDatasheetCommand = new DelegateCommand(ViewDatasheet, IsDatasheetAvailable);

            _DeleteCommand = new DelegateCommand(Delete, CanDelete);
            _CreateNewDeviceCommand = new DelegateCommand(CreateNewDevice);
            _ReplaceDeviceCommand = new DelegateCommand(ShowReplaceDeviceDialog, IsOneOnlineDeviceSelectedAndConnected);
            _ChangeAddressCommand = new DelegateCommand(ShowChangeAddressDialog, CanChangeAddress);
            _SwapAddressCommand = new DelegateCommand(ShowSwapAddressDialog, IsOneOnlineDeviceSelectedAndConnected);
            _FindNewCommand = new DelegateCommand(PromptToFindNew, IsConnectedToController);
            _ClearAllCommand = new DelegateCommand(ClearAll, IsConnectedToController);
            _ClearCommand = new DelegateCommand(Clear, IsOneOnlineDeviceSelectedAndConnected);
            _WaitPhysicalSelectCommand = new DelegateCommand(WaitForPhysicalIdentification, IsExtendedModeAndConnected);

            _AllMaxCommand = new DelegateCommand(AllMax, IsConnectedToController);
            _AllMinCommand = new DelegateCommand(AllMin, IsConnectedToController);
            _AllOffCommand = new DelegateCommand(AllOff, IsConnectedToController);
            _MaxCommand = new DelegateCommand(Max, IsOneOnlineDeviceSelectedAndConnected);
            _MinCommand = new DelegateCommand(Min, IsOneOnlineDeviceSelectedAndConnected);
            _OffCommand = new DelegateCommand(Off, IsOneOnlineDeviceSelectedAndConnected);

            _EditSettingsCommand = new DelegateCommand(DoEditSettings);
            // Setting a device needs at least one selected device, all sharing one DeviceType; see
            // IsSimilarDeviceSelected.
            _SetDeviceCommand = new DelegateCommand(SetDevice, IsSimilarDeviceSelected);
            _SetLocationCommand = new DelegateCommand(SetLocation, IsAnyDeviceSelected);
            _SelectedControllersChangedCommand = new DelegateCommand(SelectionControllersChanged);
            // The stop command field belongs to the base class. Stop picks what to cancel from
            // DeviceOperationMode.
            _StopTaskCommand = new DelegateCommand(Stop);
            _TestWiringCommand = new DelegateCommand(TestWiring, IsConnectedToController);
            _SortCommand = new DelegateCommand(StartSort, IsConnectedToController);

            _EditBallastSettingsCommand = new DelegateCommand(EditBallastSettings);
            _EditSimilarBallastSettingsCommand = new DelegateCommand(EditSimilarBallastSettings, IsOneDeviceSelected);

            // Both copy and paste can execute for any supported device, but their handlers act
            // only on control devices.
            _CopyConfigurationCommand = new DelegateCommand(CopyConfiguration, CanCopyConfiguration);
            _PasteConfigurationCommand = new DelegateCommand(PasteConfiguration, CanPasteConfiguration);
            _SyncCommand = new DelegateCommand(Sync, IsConnectedToController);
            _PutActiveCommand = new DelegateCommand(PutActive);

            _DisableIdentificationCommand = new DelegateCommand(DisableIdentification);
            _EnableIdentificationCommand = new DelegateCommand(EnableIdentification);

            _VerifyCommand = new DelegateCommand(StartVerify, IsConnectedToController);
            _FactoryResetCommand = new DelegateCommand(FactoryReset, IsOneOnlineDeviceSelectedAndConnected);
            _BackupBallastCommand = new DelegateCommand(BackupBallastSettings, IsConnectedToController);

            // The all-device and individual lamp hour and emergency date commands share handlers
            // that act on the selected ECGs; only the can-execute rule differs.
            _ResetLampHoursCommand = new DelegateCommand(StartResetLampHours, IsConnectedToController);
            _ClearEmergencyDatesCommand = new DelegateCommand(StartClearEmergencyDates, IsConnectedToController);

            _ResetIndividualLampHourCommand = new DelegateCommand(StartResetLampHours, IsOneOnlineDeviceSelectedAndConnected);
            _ClearIndividualEmergencyDateCommand = new DelegateCommand(StartClearEmergencyDates, IsOneOnlineDeviceSelectedAndConnected);

            _ShowLegacyModeCommand = new DelegateCommand(ShowLegacyModeConfiguration, IsConnectedToController);
            _ShowProfileQuickSettingsCommand = new DelegateCommand(ShowProfileQuickSettings, IsOneOnlineDeviceSelectedAndConnected);
        }

        /// <summary>
        /// Each call with a controller creates a new manager over Line A comms from the current
        /// socket. It subscribes the scan, error, removal and selection handlers of this class and
        /// hands the manager CurrentProgressStatus. With no controller it only logs, and an
        /// exception is logged and swallowed, leaving the previous field value.
        /// </summary>
        protected void InitialiseManager()
        {
            try
            {
                if (_SelectedController != null)
                {
                    var comms = DALICommon.DaliHelper.GetComms(CurrentCommunicationStatus.Socket, AppCommon.DaliLine.LineA, false);
                    _AdvDeviceManager = new AdvancedDeviceManager(_SelectedController, comms);

                    _AdvDeviceManager.DeviceScanCompleted += AdvDeviceManager_ScanCompleted;
                    _AdvDeviceManager.DeviceScanError += DeviceManager_ScanError;
                    _AdvDeviceManager.DeviceRemoved += DeviceManager_DeviceRemoved;
                    _AdvDeviceManager.DeviceSelected += DeviceManager_DeviceSelected;
                    // Sharing the progress object lets manager operations drive the same progress
                    // display this view binds to.
                    _AdvDeviceManager.ProgressStatus = CurrentProgressStatus;
                }
                else
                {
                    DALICommon.DaliLogger.Info("Fail to initialise AdvDeviceManager. No active controller detected.");
                }
            }
            catch (Exception ex)
            {
                DALICommon.DaliLogger.Error("Fail to initialise AdvDeviceManager.", ex);
            }
        }

        /// <summary>
        /// Wraps _Devices in a fresh ListCollectionView with line grouping, Code sort and
        /// FilterDevices as its filter. Each call produces a new instance, so GroupedDevices raises
        /// its change every time.
        /// </summary>
        protected void RefreshCollectionView()
        {
            GroupedDevices = new ListCollectionView(_Devices);

            GroupedDevices.GroupDescriptions.Add(_GroupByLineDescriptor);
            GroupedDevices.SortDescriptions.Add(_SortDescriptor);
            GroupedDevices.Filter = FilterDevices;

            // In single-controller mode the view id becomes the controller's IdentificationId
            // followed by "/ALLDEVICES". In multi-controller mode the id set through
            // UseMultiController is kept.
            if (!_IsMultiController && _SelectedController != null)
            {
                ViewId = string.Format("{0}/ALLDEVICES", _SelectedController.IdentificationId);
            }
        }

        /// <summary>
        /// Keeps a device only when it passes both the line test and the bus test. Objects that are
        /// not Points always pass.
        /// </summary>
        protected bool FilterDevices(object obj)
        {
            var device = obj as Point;
            if (device != null)
            {
                // DaliLine.None turns off the line test. Example: filter LineA and a device on
                // LineB is hidden.
                if (_SelectedLine != AppCommon.DaliLine.None && _SelectedLine != device.LineType)
                {
                    return false;
                }

                // The condition evaluates as (_SelectedBus == Extended) != IsExtended. With the
                // Extended filter this hides non-extended devices, and with NonExtended it hides
                // extended ones. Example: filter NonExtended and IsExtended true gives false !=
                // true, which is true, so the device is hidden.
                if (_SelectedBus != AppCommon.DeviceBusType.All && _SelectedBus == AppCommon.DeviceBusType.Extended != device.IsExtended)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Re-applies the filter to the current view. Before Devices is first assigned there is no
        /// view, and nothing happens.
        /// </summary>
        protected void RefreshFilter()
        {
            if (_GroupedDevices != null)
            {
                _GroupedDevices.Refresh();
            }
        }

        /// <summary>
        /// Runs when the create dialog confirms. Control devices are first built from the factory
        /// template with the firmware text for their type and stored as offline. Control gear, and
        /// any control device whose template save fails, is created through WizardImporter instead.
        /// A created device is added to the list, selected, and reported to the dialog and to
        /// SavedToDatabase listeners.
        /// </summary>
        protected void ConfigureNewDevice()
        {
            try
            {
                if (_CreateNewDeviceVM != null)
                {
                    var newDeviceConfiguration = _CreateNewDeviceVM.GetNewDeviceConfiguration();

                    bool isExtended = newDeviceConfiguration.IsExtended;
                    // Both type and line are cast to byte for the calls below.
                    byte deviceType = (byte)newDeviceConfiguration.DeviceType;
                    byte deviceLine = (byte)newDeviceConfiguration.Line;

                    Dali.Data.Point newDevice;
                    // When the configuration has no GTIN, the per-model default from
                    // GetDefaultGtinValue is used; models it does not list give 0.
                    var gtin = newDeviceConfiguration.gtin.HasValue ? newDeviceConfiguration.gtin.Value : GetDefaultGtinValue(newDeviceConfiguration.Model);

                    // Because of the short-circuit, control gear never calls
                    // TrySaveToDeviceWithDefaultSettings and goes straight to the importer. A
                    // control device reaches the importer only when that call returns false and
                    // sets newDevice to null.
                    if (!isExtended || !TrySaveToDeviceWithDefaultSettings(_SelectedController.SiteId, _SelectedController.ControllerId, _CreateNewDeviceVM.SelectedAddress, Convert.ToString((int)newDeviceConfiguration.Model), gtin, deviceLine, GetLatestFirmware(deviceType), true, out newDevice))
                    {
                        newDevice = _WizardImporter.CreateNewDevice(
                            _SelectedController,
                            _CreateNewDeviceVM.SelectedAddress,
                            _CreateNewDeviceVM.SelectedLine,
                            isExtended,
                            deviceType,
                            (byte)newDeviceConfiguration.SwitchCount,
                            true);
                    }

                    if (newDevice != null)
                    {
                        _Devices.Add(newDevice);
                        // Selecting the new device goes through the setter, so it is identified
                        // after the double-click delay if the view is active.
                        SelectedDevice = newDevice;

                        _CreateNewDeviceVM.NotifyDeviceCreated(newDevice);
                        OnSavedToDatabase(newDevice);
                    }
                    else
                    {
                        AppMessage.DefaultService.ShowError("Failed to create new device.");
                    }
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to create new device.", ex);
            }
        }

        /// <summary>
        /// Maps a device type byte to firmware text built from a fixed firmware number. Types not
        /// listed return an empty string.
        /// </summary>
        protected string GetLatestFirmware(byte deviceType)
        {
            // This list can be expanded in the future when device has been updated.
            switch (deviceType)
            {
                case 0xB5:
                case 0xEB:
                    return AppCommon.FormatHelper.GetDeviceFirmwareText(512);   // v2.0

                case 0xB6:
                case 0xB7:
                case 0xFD:
                    return AppCommon.FormatHelper.GetDeviceFirmwareText(514);  // v2.2
            }

            return string.Empty;
        }

        /// <summary>
        /// Needs both a focused device and exactly one selected row. With two rows selected, the
        /// single-device commands are disabled even though _SelectedDevice is set.
        /// </summary>
        protected bool IsOneDeviceSelected()
        {
            return _SelectedDevice != null && _SelectedDevices.Count() == 1;
        }

        /// <summary>
        /// Like IsOneDeviceSelected, but an offline (database-only) device also fails.
        /// </summary>
        protected bool IsOneOnlineDeviceSelected()
        {
            return _SelectedDevice != null && _SelectedDevices.Count() == 1 && !_SelectedDevice.IsOffline;
        }


        protected bool IsOneDeviceSelectedAndConnected()
        {
            return IsOneDeviceSelected() && IsConnectedToController();
        }

        protected bool IsOneOnlineDeviceSelectedAndConnected()
        {
            return IsOneOnlineDeviceSelected() && IsConnectedToController();
        }

        /// <summary>
        /// Reads IsExtended from the first entry of the multi-selection rather than from
        /// _SelectedDevice, and also requires a controller connection.
        /// </summary>
        protected bool IsOneExtendedDeviceSelected()
        {
            return IsOneDeviceSelected() && _SelectedDevices.First().IsExtended && IsConnectedToController();
        }

        protected bool IsOneOnlineExtendedDeviceSelectedAndConnected()
        {
            return IsOneExtendedDeviceSelected() && !_SelectedDevice.IsOffline && IsConnectedToController();
        }

        protected bool IsAnyDeviceSelected()
        {
            return _SelectedDevices.Any();
        }

        /// <summary>
        /// True when every selected device has the same DeviceType. An empty selection gives zero
        /// distinct types, so false.
        /// </summary>
        protected bool IsSimilarDeviceSelected()
        {
            return _SelectedDevices.Select(pt => pt.DeviceType).Distinct().Count() == 1;
        }

        /// <summary>
        /// Blocked only when the bus filter is NonExtended; All and Extended are allowed while
        /// connected.
        /// </summary>
        protected bool IsExtendedModeAndConnected()
        {
            return _SelectedBus != AppCommon.DeviceBusType.NonExtended && IsConnectedToController();
        }

        /// <summary>
        /// An offline device's address exists only in the database and can change without a
        /// connection; an online device needs one.
        /// </summary>
        protected bool CanChangeAddress()
        {
            return IsOneDeviceSelected() && (_SelectedDevice.IsOffline || IsConnectedToController());
        }

        /// <summary>
        /// Needs a license. The poll runs on a background task, and the progress is marked
        /// succeeded when DoPollStatus returns true.
        /// </summary>
        protected void PollStatus()
        {
            if (AuthoriseLicense(true))
            {
                if (IsConnectedToController())
                {
                    CurrentProgressStatus.StartProgressingAuto("Polling Point Status..");
                    Task.Factory.StartNew(() =>
                    {
                        if (DoPollStatus())
                        {
                            CurrentProgressStatus.Complete(AppCommon.ActionStatus.Succeeded);
                        }
                    });
                }
                else
                {
                    CurrentProgressStatus.Complete("Failed to get Point Status", AppCommon.ActionStatus.Warning);
                }
            }
        }

        /// <summary>
        /// Reads ballast status for the selected line from the gateway and writes it into each
        /// control gear device that passes the current filter, matching on FittingId. A device
        /// without a known status gets DALIStatus null. Every control gear device visited is
        /// stamped with the current time and saved. Returns false when there is no controller, the
        /// gateway returns null, or an exception is thrown.
        /// </summary>
        protected bool DoPollStatus()
        {
            if (SelectedController != null)
            {
                try
                {
                    var dali = DALICommon.DaliCommServiceHelper.DefaultService.Gateway;
                    var ecgStatusList = dali.DCBN_ReadBallastStatus(SelectedController, _SelectedLine);

                    if (ecgStatusList != null)
                    {
                        // A snapshot of the filtered devices, so changes to _Devices while the
                        // loop runs do not affect it.
                        var listOfDevices = _Devices.Where(FilterDevices).ToList();

                        foreach (var point in listOfDevices)
                        {
                            if (!point.IsExtended)
                            {
                                bool isStatusFound = false;
                                // When several status entries share an ID, only the first is used.
                                var matchingEcgs = ecgStatusList.Where(state => state.ID == point.FittingId).ToList();

                                if (matchingEcgs.Any())
                                {
                                    var ecg = matchingEcgs.First();
                                    if (ecg.IsStatusKnown())
                                    {
                                        // Packs two values into one short: the comms error times
                                        // 256 in the high byte plus the status in the low byte.
                                        // Example: CommsError 1 and Status 3 give 1 * 256 + 3 =
                                        // 259.
                                        point.DALIStatus = (short)((ecg.CommsError * 256) + ecg.Status);
                                        point.Level = ecg.Level;
                                        isStatusFound = true;
                                    }

                                    if (!isStatusFound)
                                    {
                                        point.DALIStatus = null;
                                    }
                                }
                                else
                                {
                                    point.DALIStatus = null;
                                }

                                point.LastUpdateTime = DateTime.Now;
                                point.Save();
                            }
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Fail to poll status.", ex);
                    AppMessage.DefaultService.ShowError("Fail to poll status.");
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the datasheet through the shell with Process.Start. When no datasheet is set, the
        /// warning depends on whether DeviceTypeId has a value. A Win32Exception from the shell, as
        /// for a missing file, becomes a warning naming the path.
        /// </summary>
        protected void ViewDatasheet()
        {
            var selectedDatasheet = string.Empty;

            if (IsOneDeviceSelected())
            {
                try
                {
                    selectedDatasheet = SelectedDevice.Datasheet;

                    if (!string.IsNullOrEmpty(selectedDatasheet))
                    {
                        System.Diagnostics.Process.Start(selectedDatasheet);
                    }
                    else if (!SelectedDevice.DeviceTypeId.HasValue)
                    {
                        AppMessage.DefaultService.ShowWarning("This DeviceType of this Device can not be retrieved. Please configure it.");
                    }
                    else
                    {
                        AppMessage.DefaultService.ShowWarning("Datasheet information can not be found. Please configure it from the 'Settings' screen.");
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    AppMessage.DefaultService.ShowWarning("Could not find file: '" + selectedDatasheet + "'");
                }
            }
        }

        protected bool IsDatasheetAvailable()
        {
            return IsOneDeviceSelected() && !String.IsNullOrEmpty(SelectedDevice.Datasheet);
        }

        /// <summary>
        /// After confirmation, deletes on a background task from a snapshot of the selection. A
        /// device leaves the list, and the controller is told, only when its database delete
        /// returns true. DaliException messages are shown and put into the progress display; other
        /// errors are logged and shown with a generic message.
        /// </summary>
        protected void Delete()
        {
            if (IsAnyDeviceSelected())
            {
                bool? hasConfirmed = AppMessage.DefaultService.ShowYesNoQuestion("Are you sure you want to delete these devices from the database?");
                if (hasConfirmed.Value)
                {
                    CurrentProgressStatus.StartProgressingAuto("Removing device(s)..");
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            var devicesToDelete = _SelectedDevices.ToList();
                            foreach (var point in devicesToDelete)
                            {
                                AppLoggers.DefaultService.Debug(string.Format("Deleting device '{0}'..", point.Code));

                                if (point.Delete())
                                {
                                    NotifyControllerOnDeviceRemoved(point);
                                    _Devices.Remove(point);
                                }
                            }

                            CurrentProgressStatus.Complete("Device(s) successfully removed.", AppCommon.ActionStatus.Succeeded);
                        }
                        catch (DALICommon.DaliException dex)
                        {
                            AppMessage.DefaultService.ShowError(dex.Message);
                            CurrentProgressStatus.Complete(dex.Message, AppCommon.ActionStatus.Warning);
                        }
                        catch (Exception ex)
                        {
                            var generalMessage = "Failed to remove device(s).";

                            DALICommon.DaliLogger.Error("Error deleting Point", ex);
                            AppMessage.DefaultService.ShowError(generalMessage);
                            CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// True only for a device that is not yet stored, answered On or OnThenOff, and has a
        /// supported configuration.
        /// </summary>
        protected bool CanSaveToDatabase()
        {
            if (SelectedDevice != null && !SelectedDevice.IsInDatabase)
            {
                if (SelectedDevice.QueryResult == AppCommon.DaliQueryResult.OnThenOff ||
                    SelectedDevice.QueryResult == AppCommon.DaliQueryResult.On)
                {
                    return SelectedDevice.IsConfigurationSupported;
                }
            }

            return false;
        }

        /// <summary>
        /// Only stored devices can be deleted; a scanned device that was never saved cannot.
        /// </summary>
        protected bool CanDelete()
        {
            return SelectedDevice != null && SelectedDevice.IsInDatabase;
        }

        protected bool CanCopyConfiguration()
        {
            return SelectedDevice != null && SelectedDevice.IsConfigurationSupported;
        }

        protected bool CanPasteConfiguration()
        {
            return SelectedDevice != null && SelectedDevice.IsConfigurationSupported;
        }

        /// <summary>
        /// Prepares the create dialog for the filter's line, with Line A used when all lines are
        /// shown. The dialog gets the current list to work out free addresses; when none are free,
        /// an error is shown instead of the dialog.
        /// </summary>
        protected void CreateNewDevice()
        {
            if (_CreateNewDeviceVM != null)
            {
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                var line = SelectedLine == AppCommon.DaliLine.None ? AppCommon.DaliLine.LineA : SelectedLine;
                _CreateNewDeviceVM.Update(line, Devices);

                if (_CreateNewDeviceVM.FreeAddressAvailable)
                {
                    _CreateNewDeviceVM.ShowDialog(mainView);
                }
                else
                {
                    AppMessage.DefaultService.ShowError(mainView, "Can not add new device. No more free address available.");
                }
            }
        }

        /// <summary>
        /// The replace, move and swap dialogs share one ChangeDeviceAddressViewModel. Each opener
        /// seeds it with the selected device's address, line and bus, then sets the confirm command
        /// and mode, so the dialog opened last decides what its confirm button runs.
        /// </summary>
        protected void ShowReplaceDeviceDialog()
        {
            if (AuthoriseLicense(true))
            {
                if (_ChangeDeviceAddressVM != null)
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;

                    // Convert.ToByte throws OverflowException for an address outside 0 to 255.
                    _ChangeDeviceAddressVM.CurrentAddress = Convert.ToByte(SelectedDevice.Address);
                    _ChangeDeviceAddressVM.LineType = SelectedDevice.LineType;
                    _ChangeDeviceAddressVM.IsExtended = SelectedDevice.IsExtended;
                    _ChangeDeviceAddressVM.ChangeCommand = new DelegateCommand(ReplaceDevice);
                    _ChangeDeviceAddressVM.Mode = ChangeDeviceAddressMode.ReplaceDevice;
                    _ChangeDeviceAddressVM.ShowDialog(mainView);
                }
            }
        }

        protected void ShowChangeAddressDialog()
        {
            if (AuthoriseLicense(true))
            {
                if (_ChangeDeviceAddressVM != null)
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;

                    _ChangeDeviceAddressVM.CurrentAddress = Convert.ToByte(SelectedDevice.Address);
                    _ChangeDeviceAddressVM.LineType = SelectedDevice.LineType;
                    _ChangeDeviceAddressVM.IsExtended = SelectedDevice.IsExtended;
                    _ChangeDeviceAddressVM.ChangeCommand = new DelegateCommand(ChangeAddress);
                    _ChangeDeviceAddressVM.Mode = ChangeDeviceAddressMode.MoveDevice;
                    _ChangeDeviceAddressVM.ShowDialog(mainView);
                }
            }
        }

        protected void ShowSwapAddressDialog()
        {
            if (AuthoriseLicense(true))
            {
                if (_ChangeDeviceAddressVM != null)
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;

                    _ChangeDeviceAddressVM.CurrentAddress = Convert.ToByte(SelectedDevice.Address);
                    _ChangeDeviceAddressVM.LineType = SelectedDevice.LineType;
                    _ChangeDeviceAddressVM.IsExtended = SelectedDevice.IsExtended;
                    _ChangeDeviceAddressVM.ChangeCommand = new DelegateCommand(SwapAddressOnly);
                    _ChangeDeviceAddressVM.Mode = ChangeDeviceAddressMode.SwapAddressOnly;
                    _ChangeDeviceAddressVM.ShowDialog(mainView);
                }
            }
        }

        /// <summary>
        /// Only shows the scan options; the scan starts from the dialog's own start command, which
        /// runs StartScan.
        /// </summary>
        protected void ShowScanSettingsDialog()
        {
            if (_DeviceScanVM != null)
            {
                var mainView = ViewModelFactory.DefaultFactory.MainView;

                _DeviceScanVM.ShowDialog(mainView);
            }
        }

        protected void ShowNewDeviceListDialog()
        {
            if (_NewDeviceListVM != null)
            {
                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _NewDeviceListVM.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// Sets ScanLine mode first, so DetectMissingDevice later treats the results as a line
        /// scan. It then hides the dialog, points the manager at the filter's line and bus, and
        /// starts a scan with the dialog's address ranges for both buses. Results arrive later
        /// through AdvDeviceManager_ScanCompleted.
        /// </summary>
        protected void StartScan()
        {
            if (AuthoriseLicense(true))
            {
                DeviceOperationMode = Mode.ScanLine;

                if (_DeviceScanVM != null)
                {
                    _DeviceScanVM.Hide();
                    UseGlobalSettings();

                    var started = AdvDeviceManager.StartScan(_DeviceScanVM.FastScan,
                                                                _DeviceScanVM.VersionExtendedScan,
                                                                _DeviceScanVM.StartAddress,
                                                                _DeviceScanVM.EndAddress,
                                                                _DeviceScanVM.StartAddressExtended,
                                                                _DeviceScanVM.EndAddressExtended);
                    if (!started)
                    {
                        var mainView = ViewModelFactory.DefaultFactory.MainView;
                        AppMessage.DefaultService.ShowError(mainView, "Failed to start scanning. Please try again.");
                    }
                }
            }
        }

        /// <summary>
        /// Ends the progress display with an empty message before the exception is shown.
        /// </summary>
        private void DeviceManager_ScanError(Exception ex)
        {
            CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
            AppMessage.DefaultService.ShowError(ex);
        }

        /// <summary>
        /// Address 255 means every device: each online device passing the current filter is
        /// reported to the controller and taken out of the list, while offline records stay. Any
        /// other address removes the first online device with that line, address and bus.
        /// </summary>
        private void DeviceManager_DeviceRemoved(AppCommon.DaliLine line, byte addressRemoved, bool isExtended)
        {
            if (addressRemoved == 255)
            {
                // The list is copied first, so removing from _Devices inside the loop is allowed.
                var listOfDevices = _Devices.Where(FilterDevices).Where(dev => !(dev.IsOffline)).ToList();
                foreach (var dev in listOfDevices)
                {
                    NotifyControllerOnDeviceRemoved(dev);
                    _Devices.Remove(dev);
                }
            }
            else
            {
                var matchingList = _Devices.Where(d => d.LineType == line && d.Address == addressRemoved && d.IsExtended == isExtended && !d.IsOffline).ToList();
                if (matchingList.Any())
                {
                    var device = matchingList.First();
                    NotifyControllerOnDeviceRemoved(device);
                    _Devices.Remove(device);
                }
            }
        }

        /// <summary>
        /// The success flag is not read; whatever the manager found is merged.
        /// </summary>
        private void AdvDeviceManager_ScanCompleted(bool success)
        {
            RefreshDeviceList();
        }

        /// <summary>
        /// Only asks for confirmation and reports success in the progress display; neither the list
        /// nor the database changes here.
        /// </summary>
        private void ReplaceDevice()
        {
            DeviceOperationMode = Mode.ReplaceDevice;
            var mainView = ViewModelFactory.DefaultFactory.MainView;
            _ChangeDeviceAddressVM.Hide();

            if (_ChangeDeviceAddressVM != null)
            {
                var confirmed = AppMessage.DefaultService.ShowQuestion(mainView, string.Format("Are you sure you want to Replace device '{0}'?", _ChangeDeviceAddressVM.NewAddress));

                if (confirmed.HasValue && confirmed.Value)
                {
                    CurrentProgressStatus.Complete(string.Format("Device '{0}' successfully replaced.", _ChangeDeviceAddressVM.NewAddress), AppCommon.ActionStatus.Succeeded);
                }
            }
        }

        /// <summary>
        /// Runs when the move dialog confirms. It rejects an unchanged address, points the manager
        /// at the device's line and bus, and checks that the source is present. Whether the target
        /// address is taken is judged from the database for offline devices and by a bus query for
        /// online ones. A taken target leads to an offered swap, otherwise a move, both done in a
        /// background task.
        /// </summary>
        private void ChangeAddress()
        {
            try
            {
                DeviceOperationMode = Mode.ChangeAddress;

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                var selectedDevice = SelectedDevice;
                Point deviceWithSameAddress = null;

                if (_ChangeDeviceAddressVM != null)
                {
                    // Example: current 5 and new 5 stop here with a warning, leaving the dialog
                    // open.
                    if (_ChangeDeviceAddressVM.CurrentAddress == _ChangeDeviceAddressVM.NewAddress)
                    {
                        AppMessage.DefaultService.ShowWarning(mainView, "New Address must be different than the Current Address.");
                        return;
                    }

                    _ChangeDeviceAddressVM.Hide();
                    UseSelectedSettings();

                    AppLoggers.DefaultService.Debug("Moving device..");
                    _CurrentProgressStatus.StartProgressingAuto("Moving device..");

                    // An offline device skips the bus query and counts as found.
                    bool foundInDALILine = selectedDevice.IsOffline ||
                                            AdvDeviceManager.QueryAddressStatus(_ChangeDeviceAddressVM.CurrentAddress, selectedDevice.IsExtended) == AppCommon.DaliQueryResult.On;

                    if (foundInDALILine)
                    {
                        // The stored record already at the new address, if any. It is passed on
                        // even for a move, so its database address can be updated afterwards.
                        var devicesWithSameAddress = _Devices.Where(d => d.Address == _ChangeDeviceAddressVM.NewAddress &&
                                                                            d.LineType == _ChangeDeviceAddressVM.LineType &&
                                                                            d.IsExtended == _ChangeDeviceAddressVM.IsExtended).ToList();
                        if (devicesWithSameAddress.Any())
                        {
                            deviceWithSameAddress = devicesWithSameAddress[0];
                        }

                        // For an offline device only the database decides; for an online one only
                        // the bus answer does.
                        bool hasDeviceWithSameAddress = selectedDevice.IsOffline ?
                                                            deviceWithSameAddress != null :
                                                            AdvDeviceManager.QueryAddressStatus(_ChangeDeviceAddressVM.NewAddress, selectedDevice.IsExtended) == AppCommon.DaliQueryResult.On;

                        if (hasDeviceWithSameAddress)
                        {
                            AppLoggers.DefaultService.Debug("Duplicate found!");
                            var wantsToSwap = AppMessage.DefaultService.ShowYesNoQuestion(
                                mainView,
                                string.Format("Device with address '{0}' already exists. Do you want to swap device '{0}' with device '{1}' ?",
                                    _ChangeDeviceAddressVM.NewAddress, _ChangeDeviceAddressVM.CurrentAddress));
                            if (wantsToSwap)
                            {
                                DoSwapAddress(selectedDevice, deviceWithSameAddress);
                            }
                            else
                            {
                                CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                                // Reassigning through the setter is a no-op for an unchanged
                                // device apart from raising IsECGSettingsAvailable.
                                SelectedDevice = selectedDevice;
                            }
                        }
                        else
                        {
                            DoMoveAddress(selectedDevice, deviceWithSameAddress);
                        }
                    }
                    else
                    {
                        AppMessage.DefaultService.ShowError(mainView, "Can not move device. Selected device is not found in the DALI line.");
                        CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                        SelectedDevice = selectedDevice;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to move device.", ex);
                CurrentProgressStatus.Complete("Fail to move device.", AppCommon.ActionStatus.Failed);
                var generalMessage = "Fail to move device.";
                AppMessage.DefaultService.ShowError(generalMessage);
            }
        }

        /// <summary>
        /// Runs when the swap dialog confirms. The source must answer on the bus and a listed
        /// record must exist at the destination. A bus query at the destination then chooses
        /// between a real swap and a move into the free address. In SwapAddressOnly mode,
        /// OnChangeAddressComplete changes no database records.
        /// </summary>
        private void SwapAddressOnly()
        {
            try
            {
                DeviceOperationMode = Mode.SwapAddressOnly;

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                var selectedDevice = SelectedDevice;
                Point deviceDestination = null;

                if (_ChangeDeviceAddressVM != null)
                {
                    if (_ChangeDeviceAddressVM.CurrentAddress == _ChangeDeviceAddressVM.NewAddress)
                    {
                        AppMessage.DefaultService.ShowWarning(mainView, "Destination Address must be different than the Source Address.");
                        return;
                    }

                    _ChangeDeviceAddressVM.Hide();
                    UseSelectedSettings();

                    AppLoggers.DefaultService.Debug("Swapping address on the DALI line..");
                    _CurrentProgressStatus.StartProgressingAuto("Updating address on the DALI line..");

                    // Unlike ChangeAddress, there is no offline shortcut here, so the source must
                    // answer on the bus.
                    bool foundInDALILine = AdvDeviceManager.QueryAddressStatus(_ChangeDeviceAddressVM.CurrentAddress, selectedDevice.IsExtended) == AppCommon.DaliQueryResult.On;

                    if (foundInDALILine)
                    {
                        var devicesWithDestinationAddress = _Devices.Where(d => d.Address == _ChangeDeviceAddressVM.NewAddress &&
                                                                                d.LineType == _ChangeDeviceAddressVM.LineType &&
                                                                                d.IsExtended == _ChangeDeviceAddressVM.IsExtended).ToList();

                        if (devicesWithDestinationAddress.Any())
                        {
                            deviceDestination = devicesWithDestinationAddress[0];

                            // The destination record exists in the list but may not answer on the
                            // bus; in that case the source is simply moved there.
                            bool foundInDALILineWithDestAddress = AdvDeviceManager.QueryAddressStatus(_ChangeDeviceAddressVM.NewAddress, selectedDevice.IsExtended) == AppCommon.DaliQueryResult.On;

                            if (foundInDALILineWithDestAddress)
                            {
                                DoSwapAddress(selectedDevice, deviceDestination);
                            }
                            else
                            {
                                DoMoveAddress(selectedDevice, deviceDestination);
                            }
                        }
                        else
                        {
                            AppMessage.DefaultService.ShowError(mainView, "Swap can not be performed. Destination device is not found.");
                            CurrentProgressStatus.Complete("Swap can not be performed. Destination device is not found.", AppCommon.ActionStatus.Failed);
                        }
                    }
                    else
                    {
                        AppMessage.DefaultService.ShowError(mainView, "Can not update address. Source device is not found in the DALI line.");
                        CurrentProgressStatus.Complete("Can not update address. Source device is not found in the DALI line.", AppCommon.ActionStatus.Failed);
                        SelectedDevice = selectedDevice;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to swap address.", ex);
                CurrentProgressStatus.Complete("Fail to swap address.", AppCommon.ActionStatus.Failed);
                var generalMessage = "Fail to swap address.";
                AppMessage.DefaultService.ShowError(generalMessage);
            }
        }

        /// <summary>
        /// Runs on a background task and reads both addresses from the shared dialog view model at
        /// that time. An offline device skips the bus call and counts as success. DaliException
        /// messages are shown as they are; other errors get a generic message and are logged.
        /// </summary>
        private void DoSwapAddress(Point selectedDevice, Point otherDevice)
        {
           Task.Factory.StartNew(() =>
           {
                try
                {
                    AppLoggers.DefaultService.Debug("Swapping address..");

                    bool success = selectedDevice.IsOffline || AdvDeviceManager.SwapAddress(_ChangeDeviceAddressVM.CurrentAddress, _ChangeDeviceAddressVM.NewAddress);
                    AppLoggers.DefaultService.Debug(string.Format("Address {0:00} and {1:00} successfully swapped.", _ChangeDeviceAddressVM.NewAddress, _ChangeDeviceAddressVM.CurrentAddress));

                    // The new address is passed first and the current one second, matching
                    // OnChangeAddressComplete's newAddress and oldAddress.
                    OnChangeAddressComplete(success, _ChangeDeviceAddressVM.NewAddress, _ChangeDeviceAddressVM.CurrentAddress, selectedDevice, otherDevice);
                }
                catch (Dali.Common.DaliException dex)
                {
                    OnChangeAddressError(dex.Message, selectedDevice);
                }
                catch (Exception ex)
                {
                    OnChangeAddressError("Fail to move address.", selectedDevice);
                    AppLoggers.DefaultService.Error("Fail to move address.", ex);
                }
            });
        }

        /// <summary>
        /// Same flow as DoSwapAddress, but calls MoveAddress, for a target the checks found free on
        /// the bus.
        /// </summary>
        private void DoMoveAddress(Point selectedDevice, Point otherDevice)
        {
           Task.Factory.StartNew(() =>
           {
                try
                {
                    AppLoggers.DefaultService.Debug("Moving address..");

                    bool success = selectedDevice.IsOffline || AdvDeviceManager.MoveAddress(_ChangeDeviceAddressVM.CurrentAddress, _ChangeDeviceAddressVM.NewAddress);

                    AppLoggers.DefaultService.Debug(string.Format("Address {0:00} and {1:00} successfully swapped.", _ChangeDeviceAddressVM.NewAddress, _ChangeDeviceAddressVM.CurrentAddress));

                    OnChangeAddressComplete(success, _ChangeDeviceAddressVM.NewAddress, _ChangeDeviceAddressVM.CurrentAddress, selectedDevice, otherDevice);
                }
                catch (Dali.Common.DaliException dex)
                {
                    OnChangeAddressError(dex.Message, selectedDevice);
                }
                catch (Exception ex)
                {
                    OnChangeAddressError("Fail to move address.", selectedDevice);
                    AppLoggers.DefaultService.Error("Fail to move address.", ex);
                }
            });
        }

        /// <summary>
        /// Records a finished address change according to DeviceOperationMode. SwapAddressOnly only
        /// re-identifies the device. ChangeAddress and SortDeviceAddress give the partner record
        /// the old address and the moved record the new one, save both, re-add them to the list and
        /// raise SavedToDatabase. Any other mode does nothing.
        /// </summary>
        private void OnChangeAddressComplete(bool success, byte newAddress, byte oldAddress, Point selectedDevice, Point otherDevice)
        {
            if (DeviceOperationMode == Mode.SwapAddressOnly)
            {
                if (success)
                {
                    // Re-identifies the focused device so the user can see which fitting now has
                    // the address.
                    PutActive();
                    CurrentProgressStatus.Complete("Address successfully updated.", AppCommon.ActionStatus.Succeeded);
                }
                else
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;
                    AppMessage.DefaultService.ShowError(mainView, "Failed to update address.");
                    CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                }
            }
            else if (DeviceOperationMode == Mode.ChangeAddress || DeviceOperationMode == Mode.SortDeviceAddress)
            {
                if (success)
                {
                    // With no partner record, the move went to a free address, so the controller
                    // is told the device left its old address and then told about it again at the
                    // new one.
                    bool success2 = otherDevice != null;

                    if (success2)
                    {
                        // Example: moving 5 to 9 when a record already has 9. That record becomes
                        // 5 and the selected one becomes 9, so the database mirrors the swap on
                        // the bus.
                        otherDevice.Address = oldAddress;
                        otherDevice.Save();
                    }
                    else
                    {
                        //Mantis Id: 6902. Notify controller to delete the moving device
                        NotifyControllerOnDeviceRemoved(selectedDevice);
                        // NotifyControllerOnDeviceRemoved may clear Enabled as its removal flag,
                        // so it is set back before the record is saved at its new address.
                        selectedDevice.Enabled = true;
                    }

                    selectedDevice.Address = newAddress;
                    selectedDevice.Save();

                    // Refresh grid data table
                    if (success2)
                    {
                        // Removing and re-adding makes the view place the record again under its
                        // new address.
                        _Devices.Remove(otherDevice);
                        _Devices.Add(otherDevice);

                        OnSavedToDatabase(otherDevice);
                    }
                    else
                    {
                        //Mantis Id: 6902. Notify controller to notify new device
                        NotifyControllerOnNewDevice(selectedDevice);
                    }

                    _Devices.Remove(selectedDevice);
                    _Devices.Add(selectedDevice);
                    OnSavedToDatabase(selectedDevice);

                    // Only a plain move reselects the device; a sort leaves the selection alone.
                    if (DeviceOperationMode == Mode.ChangeAddress)
                    {
                        SelectedDevice = selectedDevice;
                    }

                    CurrentProgressStatus.Complete("Device successfully moved.", AppCommon.ActionStatus.Succeeded);
                }
                else
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;
                    AppMessage.DefaultService.ShowError(mainView, "Failed to move device.");
                    CurrentProgressStatus.Complete("Failed to move device.", AppCommon.ActionStatus.Failed);
                }
            }
        }

        /// <summary>
        /// Shared error path for swap and move: shows the message, ends the progress, and reassigns
        /// the selection, which may run on the background task.
        /// </summary>
        private void OnChangeAddressError(string message, Point selectedDevice)
        {
            var mainView = ViewModelFactory.DefaultFactory.MainView;

            AppMessage.DefaultService.ShowError(mainView, message);
            CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
            SelectedDevice = selectedDevice;
        }

        /// <summary>
        /// Re-queries commands that depend on the selection, then the connection-dependent ones.
        /// Called after each selection change; every command field must be wired first.
        /// </summary>
        private void UpdateCommandsState()
        {
            _ConfigureCommand.RaiseCanExecuteChanged();
            _SaveToDatabaseCommand.RaiseCanExecuteChanged();
            _ViewDatasheetCommand.RaiseCanExecuteChanged();
            _DeleteCommand.RaiseCanExecuteChanged();
            _SetDeviceCommand.RaiseCanExecuteChanged();
            _SetLocationCommand.RaiseCanExecuteChanged();
            _CopyConfigurationCommand.RaiseCanExecuteChanged();
            _PasteConfigurationCommand.RaiseCanExecuteChanged();

            UpdateCommsCommands();
        }

        /// <summary>
        /// Re-queries every command whose predicate includes IsConnectedToController, then lets the
        /// base class refresh its own.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            _ShowScanSettingsCommand.RaiseCanExecuteChanged();

            _ReplaceDeviceCommand.RaiseCanExecuteChanged();
            _ChangeAddressCommand.RaiseCanExecuteChanged();
            _SwapAddressCommand.RaiseCanExecuteChanged();

            _ClearCommand.RaiseCanExecuteChanged();
            _WaitPhysicalSelectCommand.RaiseCanExecuteChanged();

            _AllMaxCommand.RaiseCanExecuteChanged();
            _AllMinCommand.RaiseCanExecuteChanged();
            _AllOffCommand.RaiseCanExecuteChanged();
            _MaxCommand.RaiseCanExecuteChanged();
            _MinCommand.RaiseCanExecuteChanged();
            _OffCommand.RaiseCanExecuteChanged();
            _PollStatusCommand.RaiseCanExecuteChanged();

            _FindNewCommand.RaiseCanExecuteChanged();
            _ClearAllCommand.RaiseCanExecuteChanged();

            _TestWiringCommand.RaiseCanExecuteChanged();
            _SortCommand.RaiseCanExecuteChanged();

            _SyncCommand.RaiseCanExecuteChanged();
            _VerifyCommand.RaiseCanExecuteChanged();
            _FactoryResetCommand.RaiseCanExecuteChanged();
            _BackupBallastCommand.RaiseCanExecuteChanged();
            _ResetLampHoursCommand.RaiseCanExecuteChanged();
            _ClearEmergencyDatesCommand.RaiseCanExecuteChanged();

            _ResetIndividualLampHourCommand.RaiseCanExecuteChanged();
            _ClearIndividualEmergencyDateCommand.RaiseCanExecuteChanged();

            _ShowLegacyModeCommand.RaiseCanExecuteChanged();
            _ShowProfileQuickSettingsCommand.RaiseCanExecuteChanged();

            base.UpdateCommsCommands();
        }

        /// <summary>
        /// Merges the manager's DevicesFound into the list. A found device matching a listed one on
        /// address, bus and line updates that entry's query result, status, firmware, GTIN and
        /// state, saving it when stored. Unknown devices are added, and those that answered On or
        /// OnThenOff are offered for saving with default control gear settings. Devices the scan
        /// passed without finding are then marked Missing, and the new-device dialog opens if
        /// anything was offered. Errors are logged only.
        /// </summary>
        private void RefreshDeviceList()
        {
            try
            {
                if (AdvDeviceManager != null)
                {
                    var newDevices = new List<NewObject<Point>>();
                    var listOfDevices = AdvDeviceManager.DevicesFound;

                    var newInDatabase = new List<Point>();
                    foreach (var dev in listOfDevices)
                    {
                        var device = dev;
                        var matchingDevices = Devices.Where(d => d.Address == device.Address &&
                                                                 d.IsExtended == device.IsExtended &&
                                                                 d.LineType == device.LineType).ToList();

                        if (matchingDevices.Any())
                        {
                            var existing = matchingDevices.First();

                            existing.QueryResult = device.QueryResult;
                            existing.DALIStatus = device.DALIStatus;
                            existing.FirmwareRevision = device.FirmwareRevision;
                            existing.gtin = device.gtin;
                            // UpdateState takes the scanned device's invalid-data state; the
                            // fields above are copied directly.
                            existing.UpdateState(device.CurrentInvalidDataState);

                            //for CIA
                            if( device.VersionExtended != null)
                                existing.VersionExtended = device.VersionExtended;

                            if (existing.IsInDatabase)
                            {
                                // Unsaved entries only change in memory.
                                existing.Save();
                            }

                            // A found device reported offline is still offered in the new device
                            // list, and the controller is told about it.
                            if (device.IsOffline)
                            {
                                //Mantis Id: 6902. Notify controller to notify new device
                                NotifyControllerOnNewDevice(device);
                                newDevices.Add(new NewObject<Point>(device));
                            }
                        }
                        else
                        {
                            newInDatabase.Add(device);

                            if (device.QueryResult == AppCommon.DaliQueryResult.On
                                || device.QueryResult == AppCommon.DaliQueryResult.OnThenOff)
                            {
                                newDevices.Add(new NewObject<Point>(device));
                                // Sets poll defaults for control gear on the unsaved record; they
                                // are stored only if the user saves it.
                                EnableDefaultSettings(device);
                            }
                        }
                    }

                    // Added in one batch after the loop, so the matching above compares only with
                    // devices listed before this scan.
                    _Devices.InsertRange(newInDatabase);
                    DetectMissingDevice(listOfDevices);

                    PromptToSaveNewDevices(newDevices);
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Error on refresh device list.", ex);
            }
        }

        /// <summary>
        /// Applies the same line and bus rule as FilterDevices, evaluated directly on _Devices
        /// rather than through the view.
        /// </summary>
        protected IList<Point> GetDevicesMatchingGlobalSetting()
        {
            var lineTypeToSearch = SelectedLine;
            bool isExtended = (SelectedBus == AppCommon.DeviceBusType.Extended);

            var query = from dev in _Devices
                        where (SelectedLine == AppCommon.DaliLine.None || dev.LineType == lineTypeToSearch) &&
                            (SelectedBus == AppCommon.DeviceBusType.All || dev.IsExtended == isExtended)
                        select dev;

            return query.ToList();
        }

        /// <summary>
        /// Runs only after a line scan. Each device passing the filter, whose address lies in the
        /// scan dialog's StartAddress to EndAddress range and which the scan had already reached,
        /// is marked Missing when no found device shares its address, bus and line.
        /// </summary>
        protected void DetectMissingDevice(IList<Point> devicesFound)
        {
            if (DeviceOperationMode == Mode.ScanLine)
            {
                var listOfDevicesToCompare = GetDevicesMatchingGlobalSetting();

                foreach (var dev in listOfDevicesToCompare)
                {
                    var device = dev;
                    if (device.Address >= _DeviceScanVM.StartAddress && device.Address <= _DeviceScanVM.EndAddress)
                    {
                        // Without this check, a scan stopped early would mark devices it never
                        // reached as Missing.
                        if (HasBeenScanned(device, AdvDeviceManager))
                        {
                            var matchingList = devicesFound.Where(d => d.Address == device.Address &&
                                                                    d.IsExtended == device.IsExtended &&
                                                                    d.LineType == device.LineType).ToList();

                            if (!matchingList.Any())
                            {
                                device.QueryResult = AppCommon.DaliQueryResult.Missing;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Judges from the manager's position whether the scan has passed a device, treating the
        /// scan as ordered by line, then bus value, then address. A lower line, or the same line
        /// with a lower bus value, counts as passed. On the same line and bus, an address counts
        /// only below the start address plus AddressesScanned.
        /// </summary>
        protected bool HasBeenScanned(Point device, AdvancedDeviceManager advDeviceManager)
        {
            if (device.Line < (int)AdvDeviceManager.ActiveLine)
            {
                return true;
            }
            else if (device.Line == (int)AdvDeviceManager.ActiveLine)
            {
                var deviceBus = device.IsExtended ? AppCommon.DeviceBusType.Extended : AppCommon.DeviceBusType.NonExtended;
                if ((int)deviceBus < (int)AdvDeviceManager.ActiveBus)
                {
                    return true;
                }

                if (deviceBus == AdvDeviceManager.ActiveBus)
                {
                    // Example: StartAddress 10 and 5 addresses scanned give 15, so address 12
                    // counts as passed and 15 does not. The extended start address is used when
                    // the active bus is Extended.
                    var productAddress = AdvDeviceManager.ActiveBus == AppCommon.DeviceBusType.Extended ? _DeviceScanVM.StartAddressExtended + AdvDeviceManager.AddressesScanned : _DeviceScanVM.StartAddress + AdvDeviceManager.AddressesScanned;
                    return (device.Address < productAddress);
                }
            }

            return false;
        }

        /// <summary>
        /// An empty list does nothing. Otherwise the dialog is loaded with the devices, its
        /// defaults are reset, and it is opened through ShowNewDeviceListCommand.
        /// </summary>
        protected void PromptToSaveNewDevices(IList<NewObject<Point>> newDevices)
        {
            if (newDevices.Any())
            {
                _NewDeviceListVM.NewDevices = newDevices;
                _NewDeviceListVM.ResetToDefaultValues();

                _NewDeviceListVM.Select();
                CommandHelper.Execute(ShowNewDeviceListCommand, null);
            }
        }

        /// <summary>
        /// Keeps only entries ticked for saving whose configuration is supported. The others are
        /// dropped without a message.
        /// </summary>
        private void TakeActionToNewDevices()
        {
            if (_NewDeviceListVM != null)
            {
                var newDevices = _NewDeviceListVM.NewDevices;
                _NewDeviceListVM.Hide();

                var newDevicesToSave = (from d in newDevices
                                        where d.ShouldSaveToDatabase
                                            && d.Object.IsConfigurationSupported
                                        select d).ToList();

                CurrentProgressStatus.StartProgressingAuto("Saving device(s) to database..");
                SaveNewDevicesToDatabase(newDevicesToSave);
            }
        }

        /// <summary>
        /// Saves one device at a time on a background task and counts successes; failures are
        /// reported together. Example: 5 ticked and 3 saved shows "Fail to save 2 device(s) to
        /// database." The progress ends as succeeded even after failures. An exception escaping the
        /// task is logged through TaskHelper.Finally and ends the progress as failed.
        /// </summary>
        private void SaveNewDevicesToDatabase(IList<NewObject<Point>> newDevicesToSave)
        {
            AppCommon.TaskHelper.Finally(Task.Factory.StartNew(() =>
            {
                var successCount = 0;
                foreach (var newDevice in newDevicesToSave)
                {
                    var success = SaveToDatabase(newDevice.Object);
                    if (success)
                    {
                        successCount += 1;
                    }
                }

                if (newDevicesToSave.Count != successCount)
                {
                    var message = string.Format("Fail to save {0} device(s) to database.", newDevicesToSave.Count - successCount);
                    AppMessage.DefaultService.ShowError(message);
                }

                CurrentProgressStatus.Complete(AppCommon.ActionStatus.Succeeded);
            }), (Exception ex) =>
            {
                AppLoggers.DefaultService.Error("Fail to save to database.", ex);
                CurrentProgressStatus.Complete("Fail to save to database.", AppCommon.ActionStatus.Failed);
            }, null);
        }

        private void SaveSelectedToDatabase()
        {
            if (SelectedDevice != null)
            {
                SaveToDatabase(SelectedDevice);
            }
        }

        /// <summary>
        /// Control devices are first stored from the factory template as online records. On
        /// success, the scanned entry in the list is replaced by the new record, which takes over
        /// its scanned extended version and, for slave-switch models, its slave type. Control gear,
        /// and control devices whose template save fails, are imported as they are through
        /// WizardImporter. Control gear then gets its poll defaults saved, and each success is
        /// reported to the controller and to SavedToDatabase listeners. Exceptions are logged and
        /// shown, and the method returns false.
        /// </summary>
        private bool SaveToDatabase(Point newDevice)
        {
            bool success = false;
            if (newDevice != null)
            {
                try
                {
                    Point newDeviceWithSettings;

                    // A device with no GTIN uses the per-model default from GetDefaultGtinValue,
                    // where unlisted models give 0.
                    var gtin = newDevice.gtin.HasValue ? newDevice.gtin.Value : GetDefaultGtinValue(newDevice.Model);
                    if (newDevice.IsExtended && TrySaveToDeviceWithDefaultSettings(newDevice.SiteId, newDevice.ControllerId, newDevice.Address,
                                                          Convert.ToString((int)newDevice.Model), gtin,
                                                          (byte)newDevice.Line, newDevice.FirmwareRevisionText, false,
                                                          out newDeviceWithSettings))
                    {
                        success = true;
                        
                        newDeviceWithSettings.VersionExtended = newDevice.VersionExtended;
          
                        //Mantis Id: 6875, 6909. To remove temporary point, add new point and copy other mode settings
                        _Devices.Remove(newDevice);                

                        // Copy SlaveType for models that support a slave switch.
                        if (ECDSwitch.SupportSlaveSwitch(newDevice.Model, newDevice.gtin))
                        {
                            newDeviceWithSettings.SlaveType = newDevice.SlaveType;

                            if (newDeviceWithSettings.Switches != null && newDeviceWithSettings.Switches.Any())
                            {
                                newDeviceWithSettings.Switches.First().Save();
                            }
                        }

                        // From here on, newDevice refers to the stored record, so the poll
                        // defaults and notifications below act on it and not on the scanned entry.
                        newDevice = newDeviceWithSettings;
                        _Devices.Add(newDevice);
                    }

                    if (!success)
                    {
                        success = _WizardImporter.ImportBaseToDB(SelectedController, newDevice.LineType, newDevice);
                    }

                    if (EnableDefaultSettings(newDevice))
                    {
                        newDevice.Save();
                    }

                    if (success)
                    {
                        //Mantis Id: 6902. To notify controller to notify new device
                        NotifyControllerOnNewDevice(newDevice);

                        OnSavedToDatabase(newDevice);
                    }
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Fail to save to database.", ex);
                    AppMessage.DefaultService.ShowError("Fail to save to database.");
                }
            }

            return success;
        }

        //Mantis Id: 6902. To notify controller to notify new device
        protected void NotifyControllerOnNewDevice(Point newDevice)
        {
            if (!IsConnectedToController())
                return;

            if (newDevice != null && !newDevice.IsExtended)
            {
                try
                {
                    AppLoggers.DefaultService.Debug(string.Format("Notifying controller on new device: '{0}'.", newDevice.Code));
                    var dali = DALICommon.DaliCommServiceHelper.DefaultService.Gateway;

                    if (dali != null)
                    {
                        var devicesToNotify = Point.FindById(
                        newDevice.SiteId,
                        newDevice.ControllerId,
                        newDevice.Address,
                        newDevice.IsExtended,
                        newDevice.LineType);

                        if (devicesToNotify != null)
                            dali.DCBN_DownloadPoints(newDevice.ControllerId, devicesToNotify);
                    }
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Fail to notify controller on new device.", ex);
                }
            }
        }

        /// <summary>
        /// Does nothing when disconnected, or for control devices and offline records. Otherwise it
        /// clears Enabled on the in-memory record, without saving it, before the download. Callers
        /// that keep the record, such as OnChangeAddressComplete, set Enabled back.
        /// </summary>
        protected void NotifyControllerOnDeviceRemoved(Point removedDevice)
        {
            if (!IsConnectedToController())
                return;

            if (removedDevice == null || removedDevice.IsOffline)
                return;

            if (!removedDevice.IsExtended)
            {
                try
                {
                    AppLoggers.DefaultService.Debug(string.Format("Notifying controller on device removed: '{0}'.", removedDevice.Code));
                    var dali = DALICommon.DaliCommServiceHelper.DefaultService.Gateway;

                    if (dali != null)
                    {
                        removedDevice.Enabled = false;  // Flag to remove the device
                        dali.DCBN_DownloadPoints(removedDevice.ControllerId, removedDevice);
                    }
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Fail to notify controller on device removed.", ex);
                }
            }
        }

        /// <summary>
        /// Creates a point from the factory template for the type and GTIN, stamps site,
        /// controller, address, offline flag, line and GTIN on it, and stores it. It then stores
        /// each of its switches and sensors together with a link record to the point. A missing
        /// service, a template that is not a Point, or any exception gives false and a null device.
        /// </summary>
        protected bool TrySaveToDeviceWithDefaultSettings(int siteId, int controllerId, short deviceAddress, string deviceType, int gtin, byte line,
                                                             string firmwareRev, bool isOffline, out Point newDevice)
        {
            try
            {
                var factorySettingService = AppDAData.FactorySettings.FactorySettingsProductionService.DefaultService;
                if (factorySettingService != null)
                {
                    var newPoint = factorySettingService.Create(deviceType, gtin, firmwareRev, true) as Point;
                    if (newPoint != null)
                    {
                        newPoint.SiteId = siteId;
                        newPoint.ControllerId = controllerId;
                        newPoint.Address = deviceAddress;
                        newPoint.IsOffline = isOffline;
                        newPoint.Line = (short)line;
                        newPoint.gtin = gtin;

                        int firmwareValue;
                        // Firmware text that fails to parse leaves the template's revision in
                        // place, and the switches and sensors below copy that value.
                        if (AppCommon.FormatHelper.TryParseFirmwareNo(firmwareRev, out firmwareValue))
                        {
                            newPoint.FirmwareRevision = firmwareValue;
                        }

                        // The point is saved before the loops, whose link records read its
                        // PointId.
                        newPoint.Save();
                        foreach (var ecdSwitch in newPoint.Switches)
                        {
                            ecdSwitch.FirmwareRevision = newPoint.FirmwareRevision;
                            ecdSwitch.Save();

                            var deviceSwitch = new DeviceSwitch();
                            deviceSwitch.DeviceId = newPoint.PointId;
                            deviceSwitch.SwitchId = ecdSwitch.SwitchId;
                            deviceSwitch.Save();
                        }

                        foreach (var ecdSensor in newPoint.Sensors)
                        {
                            ecdSensor.FirmwareRevision = newPoint.FirmwareRevision;
                            ecdSensor.Save();

                            var deviceSensor = new DeviceSensor();
                            deviceSensor.DeviceId = newPoint.PointId;
                            deviceSensor.SensorId = ecdSensor.SensorId;
                            deviceSensor.Save();
                        }

                        newDevice = newPoint;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Error when saving device with default template.", ex);
            }

            newDevice = null;
            return false;
        }

        /// <summary>
        /// Returns a fixed GTIN for the three sensor models and 0 for every other model.
        /// </summary>
        private int GetDefaultGtinValue(DeviceModel model)
        {
            switch (model)
            {
                case DeviceModel.Sensor:
                    return 46204006;
                case DeviceModel.SensorPIR:
                    return 46204020;
                case DeviceModel.SensorPE:
                    return 46204021;
            }

            return 0;
        }

        /// <summary>
        /// For control gear, turns status polling on and level polling and priority off, and
        /// returns true so the caller saves. Control devices are left untouched and give false.
        /// </summary>
        private bool EnableDefaultSettings(Point newDevice)
        {
            if (!newDevice.IsExtended)
            {
                newDevice.PollStatus = true;
                newDevice.PollLevel = false;
                newDevice.Priority = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets the prompt to start at address 0 each time before showing it. Its start button
        /// runs FindNew.
        /// </summary>
        private void PromptToFindNew()
        {
            if (_FindDeviceStartAddressPromptViewModel != null)
            {
                _FindDeviceStartAddressPromptViewModel.MinimumStartAddress = 0;
                _FindDeviceStartAddressPromptViewModel.StartAddress = 0;

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _FindDeviceStartAddressPromptViewModel.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// Searches for unaddressed devices from the chosen start address, using the identification
        /// method picked by Extended, and passes the offline records to the manager. When the
        /// search starts, this view adopts the manager's progress object. Otherwise the progress
        /// ends and an error is shown.
        /// </summary>
        private void FindNew()
        {
            if (AuthoriseLicense(true))
            {
                if (_FindDeviceStartAddressPromptViewModel != null)
                {
                    _FindDeviceStartAddressPromptViewModel.Hide();
                    DeviceOperationMode = Mode.ScanUnaddressedDevice;

                    AppCommon.DeviceIndentification method = Extended ?
                                                        Settings.Default.EnhancedIdentificationMethod :
                                                        Settings.Default.IdentificationMethod;
                    byte startingAddress = (byte)_FindDeviceStartAddressPromptViewModel.StartAddress;

                    UseGlobalSettings();

                    var listUnaddressedDevices = _Devices.Where(dev => dev.IsOffline).ToList();
                    var started = AdvDeviceManager.StartFindNew(startingAddress, method, listUnaddressedDevices);
                    if (started)
                    {
                        CurrentProgressStatus = AdvDeviceManager.ProgressStatus;
                    }
                    else
                    {
                        CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                    }

                    if (!started)
                    {
                        var mainView = ViewModelFactory.DefaultFactory.MainView;
                        AppMessage.DefaultService.ShowError(mainView, "Failed to start scanning. Please try again.");
                    }
                }
            }
        }

        /// <summary>
        /// After confirmation, clears with address 255, which DeviceManager_DeviceRemoved treats as
        /// every device on the filter's line and bus.
        /// </summary>
        private void ClearAll()
        {
            if (AuthoriseLicense(true))
            {
                var result = AppMessage.DefaultService.ShowYesNoQuestion("Are you sure you want to clear address from ALL devices then remove them from the database?");

                if (result)
                {
                    UseGlobalSettings();
                    DoClear(255);
                }
            }
        }

        /// <summary>
        /// Needs exactly one focused device while connected. Its address is shown in the question
        /// and then cleared on that device's own line and bus.
        /// </summary>
        private void Clear()
        {
            if (AuthoriseLicense(true))
            {
                if (IsOneDeviceSelectedAndConnected())
                {
                    var deviceToClear = _SelectedDevice;
                    var message = string.Format("Are you sure you want to clear address '{0}' then remove it from the database?", deviceToClear.Address);
                    var result = AppMessage.DefaultService.ShowYesNoQuestion(message);

                    if (result)
                    {
                        UseSelectedSettings();

                        // The cast keeps the low 8 bits of the stored short address.
                        var addressToClear = (byte)deviceToClear.Address;
                        DoClear(addressToClear);
                    }
                }
            }
        }

        /// <summary>
        /// Sets ClearAddress mode and asks the manager to remove the short address. The list
        /// changes later, when the manager raises DeviceRemoved. If the request does not start, the
        /// progress ends and an error is shown.
        /// </summary>
        private void DoClear(byte addressToClear)
        {
            DeviceOperationMode = Mode.ClearAddress;
            CurrentProgressStatus.StartProgressingAuto("Clearing address..");
            var started = AdvDeviceManager.StartRemoveShortAddress(addressToClear, true);
            if (!started)
            {
                CurrentProgressStatus.Complete(string.Empty, AppCommon.ActionStatus.Succeeded);
                AppMessage.DefaultService.ShowError("Failed to clear address. Please try again.");
            }
        }

        /// <summary>
        /// Points the manager at the device's line and bus and starts identification with the
        /// method configured for its bus. No device, no connection, or a configured method of None
        /// give false and send nothing.
        /// </summary>
        private bool DoIdentification(Point deviceToIdentify)
        {
            if (deviceToIdentify != null)
            {
                if (IsConnectedToController())
                {
                    UseSelectedSettings();

                    AppCommon.DeviceIndentification method = deviceToIdentify.IsExtended ? Settings.Default.EnhancedIdentificationMethod : Settings.Default.IdentificationMethod;
                    if (method != AppCommon.DeviceIndentification.None)
                    {
                        AdvDeviceManager.StartIdentify(deviceToIdentify, method);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the field, not the property, so ending identification never builds a manager. A
        /// null device or no manager does nothing.
        /// </summary>
        private void DoEndIdentification(Point device)
        {
            if (device != null && _AdvDeviceManager != null)
            {
                _AdvDeviceManager.EndIdentify();
            }
        }

        /// <summary>
        /// Sets the manager's line and bus on the calling thread. The background task then sets
        /// WaitPhysicalIdentification mode, so Stop can cancel the wait, and starts waiting. A
        /// device the manager reports arrives at DeviceManager_DeviceSelected.
        /// </summary>
        private void WaitForPhysicalIdentification()
        {
            if (AuthoriseLicense(true))
            {
                UseGlobalSettings();
                Task.Factory.StartNew(() =>
                {
                    DeviceOperationMode = Mode.WaitPhysicalIdentification;
                    CurrentProgressStatus.StartProgressingAuto("Waiting for physical identification..");
                    AdvDeviceManager.StartWaitPhysicalEnhancedIdentification();
                });
            }
        }

        /// <summary>
        /// Points the manager at the filter's line and bus; operations over many devices call this
        /// before they start.
        /// </summary>
        private void UseGlobalSettings()
        {
            AdvDeviceManager.SelectedLine = SelectedLine;
            AdvDeviceManager.SelectedBus = SelectedBus;
        }

        /// <summary>
        /// Points the manager at the focused device's line and bus. With no selection or no
        /// connection, the manager keeps its previous line and bus.
        /// </summary>
        private void UseSelectedSettings()
        {
            if (SelectedDevice != null && IsConnectedToController())
            {
                AdvDeviceManager.SelectedLine = SelectedDevice.LineType;
                AdvDeviceManager.SelectedBus = SelectedDevice.IsExtended ? AppCommon.DeviceBusType.Extended : AppCommon.DeviceBusType.NonExtended;
            }
        }

        /// <summary>
        /// Handles a control device reported as selected on the bus. A listed extended device at
        /// that line and address is highlighted and named by its Code. Otherwise a name is built
        /// from the line and address and also shown in a message box.
        /// </summary>
        private void DeviceManager_DeviceSelected(AppCommon.DaliLine line, byte address)
        {
            var deviceId = string.Empty;
            var deduced = false;

            var matchingList = _Devices.Where(d => d.Address == address && d.IsExtended && d.Line == (int)line).ToList();

            if (matchingList.Any())
            {
                var point = matchingList.First();
                deviceId = point.Code;
                SilentlyHighlight(point);
            }
            else
            {
                // Example: Line B, address 7 gives "EB07". Any line other than LineA produces the
                // letter B.
                deviceId = string.Format("E{0}{1:00}", (line == AppCommon.DaliLine.LineA ? "A" : "B"), address);
                deduced = true;
            }

            var message = string.Format("Control Device '{0}' is selected.", deviceId);
            CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Succeeded);
            
            if (deduced)
            {
                AppMessage.DefaultService.ShowMessage(message);
            }
        }

        /// <summary>
        /// Sets the field and raises the change without the setter. This way the previous
        /// identification is not ended, no controller switch or delayed identify starts, and
        /// IsECGSettingsAvailable is not raised.
        /// </summary>
        private void SilentlyHighlight(Point deviceToHighlight)
        {
            _SelectedDevice = deviceToHighlight;
            RaisePropertyChanged(() => SelectedDevice);
            UpdateCommandsState();
        }

        /// <summary>
        /// Uses the filter's line but forces the control gear bus, then sends command 5 to address
        /// 255. Max, Min and Off send the same values 5, 6 and 0 to one address.
        /// </summary>
        private void AllMax()
        {
            if (AuthoriseLicense(true))
            {
                UseGlobalSettings();
                AdvDeviceManager.SelectedBus = AppCommon.DeviceBusType.NonExtended;
                AdvDeviceManager.SendCommand(255, 5); // Max
            }
        }

        private void AllMin()
        {
            if (AuthoriseLicense(true))
            {
                UseGlobalSettings();
                AdvDeviceManager.SelectedBus = AppCommon.DeviceBusType.NonExtended;
                AdvDeviceManager.SendCommand(255, 6); // Min
            }
        }

        private void AllOff()
        {
            if (AuthoriseLicense(true))
            {
                UseGlobalSettings();
                AdvDeviceManager.SelectedBus = AppCommon.DeviceBusType.NonExtended;
                AdvDeviceManager.SendCommand(255, 0); // Off
            }
        }

        /// <summary>
        /// Sends to the focused device's address on its own line and bus. The byte cast keeps the
        /// low 8 bits of the address.
        /// </summary>
        private void Max()
        {
            if (AuthoriseLicense(true))
            {
                if (IsOneDeviceSelectedAndConnected())
                {
                    UseSelectedSettings();
                    AdvDeviceManager.SendCommand((byte)SelectedDevice.Address, 5);
                }
            }
        }

        private void Min()
        {
            if (AuthoriseLicense(true))
            {
                if (IsOneDeviceSelectedAndConnected())
                {
                    UseSelectedSettings();
                    AdvDeviceManager.SendCommand((byte)SelectedDevice.Address, 6);
                }
            }
        }

        private void Off()
        {
            if (AuthoriseLicense(true))
            {
                if (IsOneDeviceSelectedAndConnected())
                {
                    UseSelectedSettings();
                    AdvDeviceManager.SendCommand((byte)SelectedDevice.Address, 0);
                }
            }
        }

        /// <summary>
        /// Catches anything EditSettings throws; the error is logged, shown, and recorded as a
        /// failed progress step.
        /// </summary>
        private void DoEditSettings()
        {
            try
            {
                EditSettings(_SelectedDevice);
            }
            catch (Exception ex)
            {
                string message = string.Format("Fail to open configuration for '{0}'.", _SelectedDevice != null ? _SelectedDevice.Code : string.Empty);
                AppLoggers.DefaultService.Error(message, ex);
                CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                AppMessage.DefaultService.ShowError(message);
            }
        }

        /// <summary>
        /// Refuses unsupported or unsaved devices with a warning, then loads the matching editor.
        /// Listed control device types get the switch or sensor editor, and control gear gets the
        /// ECG editor. Other control device types, or an editor that could not be loaded, end in
        /// "Unable to configure".
        /// </summary>
        public void EditSettings(Point deviceToEdit)
        {
            if (deviceToEdit == null)
            {
                return;
            }

            bool success = false;

            // Check if device is supported.
            if (!deviceToEdit.IsConfigurationSupported)
            {
                AppMessage.DefaultService.ShowWarning(string.Format("Device '{0}' is unsupported due to newer firmware.", deviceToEdit.Code));
                return;
            }

            if (!deviceToEdit.IsInDatabase)
            {
                AppMessage.DefaultService.ShowWarning(string.Format("Before configuring '{0}', please save it to the database.", deviceToEdit.Code));
                return;
            }

            if (deviceToEdit.IsExtended)
            {
                // Only ECDSwitch and the three sensor types are handled. Any other extended type
                // leaves success false.
                switch ((DeviceType)deviceToEdit.DeviceType)
                {
                    case DeviceType.ECDSwitch:
                        success = EditSwitch(deviceToEdit);
                        break;

                    case DeviceType.ECDSensor:
                    case DeviceType.ECDSensorWide:
                    case DeviceType.ECDSensorWideLux:
                        success = EditSensor(deviceToEdit);
                        break;
                }
            }
            else
            {
                success = EditControlGear(deviceToEdit);
            }

            if (!success)
            {
                AppMessage.DefaultService.ShowWarning(string.Format("Unable to configure '{0}'", deviceToEdit.Code));
            }
        }

        /// <summary>
        /// Loads the switch editor with the device and its switches. With activateConfigVm false
        /// the editor is filled but not shown, which paste and sync use to save through it.
        /// </summary>
        private bool EditSwitch(Point deviceToEdit, bool activateConfigVm = true)
        {
            var ecdSwitches = deviceToEdit.Switches;
            if (_ECDSwitchSettingsVM != null)
            {
                var switchModels = DataModel<ECDSwitch>.CreateList(ecdSwitches);

                _ECDSwitchSettingsVM.ECDModel = new DataModel<Point>(deviceToEdit);
                _ECDSwitchSettingsVM.SelectedController = _SelectedController;
                _ECDSwitchSettingsVM.UpdateSwitches(switchModels);

                if (activateConfigVm)
                {
                    Activate(_ECDSwitchSettingsVM);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the sensor editor with the device's first sensor only. A device without sensors
        /// gives false.
        /// </summary>
        private bool EditSensor(Point deviceToEdit, bool activateConfigVm = true)
        {
            if (_ECDSensorSettingsVM != null)
            {
                var ecdSensor = deviceToEdit.Sensors.Any() ? deviceToEdit.Sensors[0] : null;

                if (ecdSensor != null)
                {
                    _ECDSensorSettingsVM.ECDModel = new DataModel<Point>(deviceToEdit);
                    _ECDSensorSettingsVM.SelectedController = _SelectedController;
                    _ECDSensorSettingsVM.SensorModel = DataModelFactory<ECDSensor>.CreateNew(ecdSensor);

                    if (activateConfigVm)
                    {
                        Activate(_ECDSensorSettingsVM);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads the ECG editor with the device and controller and activates it. The editor is
        /// shown whenever it exists.
        /// </summary>
        private bool EditControlGear(Point deviceToEdit)
        {
            if (_ECGSettingsVM != null)
            {
                _ECGSettingsVM.ECGModel = new DataModel<Point>(deviceToEdit);
                _ECGSettingsVM.SelectedController = _SelectedController;

                Activate(_ECGSettingsVM);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears ActiveDeviceId each time the view becomes active, so no stale device is shown as
        /// identified.
        /// </summary>
        public override void PreActivate()
        {
            base.PreActivate();
            ActiveDeviceId = string.Empty;
        }

        /// <summary>
        /// Ends identification of the focused device before the base class decides whether the view
        /// may deactivate.
        /// </summary>
        public override bool PreDeactivate()
        {
            DoEndIdentification(SelectedDevice);
            return base.PreDeactivate();
        }

        /// <summary>
        /// The dialog gets the live selection list, not a copy.
        /// </summary>
        public void SetDevice()
        {
            SetDeviceViewModel setDeviceVM = ViewModelFactory.DefaultFactory.Get<SetDeviceViewModel>();
            if (setDeviceVM != null)
            {
                setDeviceVM.SelectedDevices = _SelectedDevices;
                setDeviceVM.Reset();

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                setDeviceVM.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// Offers the distinct locations stored for the focused device's site and controller,
        /// preselects that device's location, and applies the choice to every selected device.
        /// </summary>
        public void SetLocation()
        {
            SetLocationViewModel setLocationVM = ViewModelFactory.DefaultFactory.Get<SetLocationViewModel>();
            if (setLocationVM != null && _SelectedDevice != null)
            {

                var point = _SelectedDevice;
                var uniqueLocations = Point.GetUniqueLocations(point.SiteId, point.ControllerId);
                setLocationVM.SelectedItems = _SelectedDevices.ToList<ILocatable>();
                setLocationVM.Reset(uniqueLocations, point.Location);

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                setLocationVM.ShowDialog(mainView);
            }
        }

        /// <summary>
        /// Receives the grid's selected items and copies them into _SelectedDevices. A parameter
        /// that is not an IList is ignored; an item that is not a Point makes Cast throw.
        /// </summary>
        private void SelectionControllersChanged(object param)
        {
            var parameterList = param as IList;
            if (parameterList != null)
            {
                var selectedControllers = parameterList.Cast<Point>().ToList();
                _SelectedDevices.Clear();

                foreach (var device in selectedControllers)
                {
                    _SelectedDevices.Add(device);
                }

                UpdateCommandsState();
            }
        }

        protected void OnSavedToDatabase(Point point)
        {
            if (point != null && SavedToDatabase != null)
            {
                SavedToDatabase(point);
            }
        }

        /// <summary>
        /// Starts identification of the focused online device when the view is active and
        /// identification is enabled, and records its Code once the request is sent.
        /// OnSelectedDeviceChanged calls it after a delay on a background task, and a finished
        /// address swap calls it too.
        /// </summary>
        protected void PutActive()
        {
            if (IsViewActive && !_IdentificationDisabled)
            {
                var selected = _SelectedDevice;
                if (selected != null && !selected.IsOffline)
                {
                    if (DoIdentification(selected))
                    {
                        ActiveDeviceId = (selected == null) ? string.Empty : selected.Code;
                    }
                }
            }
        }

        protected void DisableIdentification()
        {
            _IdentificationDisabled = true;
        }

        protected void EnableIdentification()
        {
            _IdentificationDisabled = false;
        }

        /// <summary>
        /// Needs a license. When all lines are shown it switches to Line A, then asks for
        /// confirmation. Clearing the selection through the setter ends identification of the old
        /// device. The test starts in WiringTest mode, so Stop can end it, and the view then
        /// follows the manager's progress object.
        /// </summary>
        private void TestWiring()
        {
            try
            {
                if (AuthoriseLicense(true))
                {
                    // Note: Wiring test can only be performed on DALI line A or B one at a time.
                    if (_SelectedLine == AppCommon.DaliLine.None)
                    {
                        SelectedLine = AppCommon.DaliLine.LineA;
                    }

                    var proceed = AppMessage.DefaultService.ShowYesNoQuestion(string.Format("Wiring test will perform a flash identification on every device(s) on {0}. Are you sure you want to proceed?", _SelectedLine));
                    if (!proceed)
                    {
                        return;
                    }

                    // Setting null also makes the delayed PutActive from OnSelectedDeviceChanged
                    // find no device.
                    SelectedDevice = null;
                    UseGlobalSettings();

                    IsSelectorOpen = false;

                    DeviceOperationMode = Mode.WiringTest;
                    AdvDeviceManager.StartTestWiring();
                    CurrentProgressStatus = AdvDeviceManager.ProgressStatus;
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Failed to perform wiring test.", ex);
                AppMessage.DefaultService.ShowError("Failed to perform wiring test.");
            }
        }

        /// <summary>
        /// Sorting works on one line of control gear, so an all-lines filter becomes Line A and an
        /// All or Extended bus filter becomes NonExtended before verifying.
        /// </summary>
        protected void StartSort()
        {
            IsSelectorOpen = false;

            if (_SelectedLine == AppCommon.DaliLine.None)
            {
                SelectedLine = AppCommon.DaliLine.LineA;
            }

            if (_SelectedBus == AppCommon.DeviceBusType.All || _SelectedBus == AppCommon.DeviceBusType.Extended)
            {
                SelectedBus = AppCommon.DeviceBusType.NonExtended;
            }

            StartVerifyThenSort();
        }

        /// <summary>
        /// On a background task, verifies the filtered devices with the manager and then runs Sort
        /// through CommandHelper.Execute. Errors show the exception.
        /// </summary>
        protected void StartVerifyThenSort()
        {
            if (AuthoriseLicense(true))
            {
                Task.Factory.StartNew(() =>
                {
                    CurrentProgressStatus = AdvDeviceManager.ProgressStatus;

                    try
                    {
                        var listOfDevices = _Devices.Where(FilterDevices).ToList();
                        AdvDeviceManager.Verify(listOfDevices, true, true);

                        // Note: Make sure sorting is called on the main UI thread.
                        CommandHelper.Execute(Sort);
                    }
                    catch (Exception ex)
                    {
                        AppMessage.DefaultService.ShowError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Verifies the filtered devices. For each device whose Model matches ActualModel: an
        /// offline record that answered On is made online, saved, sent to the controller and
        /// offered as a new device, while an online record is saved. Other devices are not saved. A
        /// Verify result of false, or an exception, shows "Failed to verify."
        /// </summary>
        protected void StartVerify()
        {
            if (AuthoriseLicense(true))
            {
                Task.Factory.StartNew(() =>
                {
                    var success = false;
                    CurrentProgressStatus = AdvDeviceManager.ProgressStatus;

                    try
                    {
                        var listOfDevices = _Devices.Where(FilterDevices).ToList();
                        success = AdvDeviceManager.Verify(listOfDevices, false, true);

                        // Note: verification results are handled here.
                        var offlineList = new List<NewObject<Point>>();
                        foreach (var point in listOfDevices)
                        {
                            if (point.IsOffline && point.QueryResult == AppCommon.DaliQueryResult.On && point.Model == point.ActualModel)
                            {
                                point.IsOffline = false;
                                point.Save();

                                NotifyControllerOnNewDevice(point);

                                // The new-device dialog receives a placeholder with the id,
                                // address and type, flagged offline, not the stored record itself.
                                var pt = new Point()
                                {
                                    PointId = point.PointId,
                                    Address = point.Address,
                                    DeviceType = point.DeviceType,
                                    IsOffline = true
                                };

                                offlineList.Add(new NewObject<Point>(pt));

                            }
                            else if (!point.IsOffline && point.Model == point.ActualModel)
                            {
                                point.Save();
                            }
                        }

                        PromptToSaveNewDevices(offlineList);
                    }
                    catch (Exception ex)
                    {
                        DALICommon.DaliLogger.Error("Failed to verify.", ex);
                    }

                    if (!success)
                    {
                        CurrentProgressStatus.Complete("Failed to verify.", AppCommon.ActionStatus.Failed);
                        AppMessage.DefaultService.ShowError("Failed to verify.");
                    }
                });
            }
        }

        /// <summary>
        /// The online, connected single selection and the license are checked again here before the
        /// confirmation is shown.
        /// </summary>
        private void FactoryReset()
        {
            if (IsOneOnlineDeviceSelectedAndConnected() && AuthoriseLicense(true))
            {
                var message = string.Format("Are you sure you want to reset '{0}' to factory settings?", _SelectedDevice.Code);
                var result = AppMessage.DefaultService.ShowYesNoQuestion(message);

                if (result)
                {
                    StartFactoryReset();
                }
            }
        }

        /// <summary>
        /// Reads the selection when the task starts, then resets that device through the manager
        /// call for its bus. For control gear, it also overwrites the stored ECG settings with the
        /// default settings.
        /// </summary>
        private void StartFactoryReset()
        {
            Task.Factory.StartNew(() =>
            {
                var device = _SelectedDevice;
                if (device != null)
                {
                    var message = string.Format("Resetting '{0}' to factory settings..", device.Code);
                    AppLoggers.DefaultService.Debug(message);
                    CurrentProgressStatus.StartProgressingAuto(message);

                    try
                    {
                        if (device.IsExtended)
                        {
                            AdvDeviceManager.FactoryResetECD(device.LineType, (byte)device.Address);
                        }
                        else
                        {
                            AdvDeviceManager.FactoryResetECG(device.LineType, (byte)device.Address);

                            // Note: factory reset is also performed on gateway, so make sure database is in sync
                            var settings = ECGSettings.FindByPointId(device.PointId);
                            if (settings != null)
                            {
                                // The stored settings are updated in place, so the record keeps
                                // its identity while its values become the defaults.
                                var defaultEcg = ECGSettings.CreateDefaultSettings().Extract();
                                settings.Update(defaultEcg);
                                settings.Save();
                            }
                        }

                        message = string.Format("Factory Reset to '{0}' completed.", device.Code);
                        AppLoggers.DefaultService.Debug(message);
                        CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Succeeded);
                    }
                    catch (Exception ex)
                    {
                        var generalMessage = string.Format("Failed to perform factory reset to '{0}'.", device.Code);
                        DALICommon.DaliLogger.Error(generalMessage, ex);
                        CurrentProgressStatus.Complete(generalMessage, AppCommon.ActionStatus.Failed);
                        AppMessage.DefaultService.ShowError(ex);
                    }
                }
            });
        }

        private void BackupBallastSettings()
        {
            if (IsConnectedToController() && AuthoriseLicense(true))
            {
                var message = string.Format("Are you sure you want to backup ECG settings on {0}?", _SelectedLine == AppCommon.DaliLine.None ? "all DALI lines" : Convert.ToString(_SelectedLine));
                var result = AppMessage.DefaultService.ShowYesNoQuestion(message);

                if (result)
                {
                    StartBackupBallastSettings();
                }
            }
        }

        /// <summary>
        /// Backs up each online control gear device passing the filter with one gateway call per
        /// FittingId, advancing the progress per device. When no device qualifies, no progress is
        /// started. An exception stops the loop, so later devices are skipped.
        /// </summary>
        private void StartBackupBallastSettings()
        {
            Task.Factory.StartNew(() =>
            {
                var listOfDevices = _Devices.Where(FilterDevices).Where(dev => !dev.IsOffline && !dev.IsExtended).ToList();

                if (listOfDevices.Any(dev => !dev.IsOffline))
                {
                    var message = "Starting ECG backup..";
                    CurrentProgressStatus.StartProgressing(message, 0, listOfDevices.Count);

                    try
                    {
                        var dali = DALICommon.DaliCommServiceHelper.DefaultService.Gateway;
                        foreach (var point in listOfDevices)
                        {
                            // FittingId is cast to byte, keeping its low 8 bits.
                            dali.DCBN_ExtractBallastData(SelectedController, (byte)point.FittingId);
                            message = string.Format("Performing backup on '{0}'..", point.Code);
                            CurrentProgressStatus.UpdateAndAdvance(message);
                        }

                        message = string.Format("ECG backup completed on {0}.", _SelectedLine == AppCommon.DaliLine.None ? "all DALI lines" : Convert.ToString(_SelectedLine));
                        CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Succeeded);
                    }
                    catch (Exception ex)
                    {
                        var generalMessage = "Failed to perform ECG backup.";
                        DALICommon.DaliLogger.Error(generalMessage, ex);
                        CurrentProgressStatus.Complete(generalMessage, AppCommon.ActionStatus.Failed);
                        AppMessage.DefaultService.ShowError(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Reuses OnChangeAddressComplete, with deviceA as the moved record keeping deviceA.Address
        /// and deviceB taking deviceB.Address, so both are saved and re-added. If deviceB is not a
        /// Point, the cast gives null and the no-partner branch runs.
        /// </summary>
        private void OnDeviceAddressSwapped(AppIOCommon.IDALIDevice deviceA, AppIOCommon.IDALIDevice deviceB)
        {
            OnChangeAddressComplete(true, (byte)deviceA.Address, (byte)deviceB.Address, deviceA as Point, deviceB as Point);
        }

        /// <summary>
        /// Collects the filtered devices that answered On, ordered by address, and hands them with
        /// the controller, the manager's inner manager and the line to the sort prompt. Swaps the
        /// prompt makes come back through OnDeviceAddressSwapped.
        /// </summary>
        protected void Sort()
        {
            DeviceOperationMode = Mode.SortDeviceAddress;

            var normalDevicesWeAre = (from dev in _Devices.Where(FilterDevices)
                                      where dev.QueryResult == AppCommon.DaliQueryResult.On
                                      orderby dev.Address
                                      select dev as AppIOCommon.IDALIDevice).ToList();

            if (!normalDevicesWeAre.Any())
            {
                AppMessage.DefaultService.ShowError("Can not continue sorting. No device found.");
                return;
            }

            var proceed = true;
            // Compares the visible row count with the devices that answered On. Example: 12
            // filtered rows with 10 answering On asks first; 10 and 10 goes straight on.
            if (_GroupedDevices.Count != normalDevicesWeAre.Count)
            {
                string message = string.Format("Some device(s) recorded in the database are missing from the DALI line. {0}{0}Proceed with sorting?", Environment.NewLine);
                proceed = AppMessage.DefaultService.ShowYesNoQuestion(message);
            }

            if (proceed)
            {
                _SortDeviceAddressPromptViewModel.StartSorting(_SelectedController, AdvDeviceManager.ActualManager, normalDevicesWeAre, _SelectedLine);
            }
        }

        /// <summary>
        /// Opens the ballast editor for the filtered devices that share the focused device's
        /// DeviceType and DeviceTypeId, ordered by address and flagged as not covering all devices.
        /// </summary>
        protected void EditSimilarBallastSettings()
        {
            var selectedDevice = _SelectedDevice;

            if (selectedDevice != null)
            {
                try
                {
                    if (!Point.ConfigurableECGModels.Contains(selectedDevice.Model))
                    {
                        AppMessage.DefaultService.ShowError("This device is not supported by the editor");
                        return;
                    }
                    var ballasts = (from dev in _Devices.Where(FilterDevices)
                                    where dev.DeviceType == selectedDevice.DeviceType
                                    where dev.DeviceTypeId == selectedDevice.DeviceTypeId
                                    select dev).ToList();

                    var ballastsToEdit = (from dev in ballasts
                                          orderby dev.Address
                                          select dev).ToList();

                    EditBallastSettings(_SelectedLine, ballastsToEdit, false);
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Fail to open ballast editor.", ex);
                    AppMessage.DefaultService.ShowError("Fail to open ballast editor.");
                }
            }
        }

        /// <summary>
        /// Edits every configurable ECG model in the filtered view, flagged as all devices.
        /// </summary>
        protected void EditBallastSettings()
        {
            try
            {
                var listOfBallast = GetAllBallast();
                EditBallastSettings(_SelectedLine, listOfBallast, true);
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to open ballast editor.", ex);
                AppMessage.DefaultService.ShowError("Fail to open ballast editor.");
            }
        }

        /// <summary>
        /// A null or empty list does nothing. When all lines are shown it switches the filter to
        /// the focused device's line, or Line A, because the editor is given a single active line
        /// taken from _SelectedLine.
        /// </summary>
        protected void EditBallastSettings(AppCommon.DaliLine line, IList<Point> devicesToEdit, bool isAllDeviceIncluded)
        {
            if (devicesToEdit == null || !devicesToEdit.Any())
            {
                return;
            }

            try
            {
                if (line == AppCommon.DaliLine.None)
                {
                    var point = _SelectedDevice;
                    SelectedLine = point != null ? point.LineType : AppCommon.DaliLine.LineA;
                }

                var ballastEditorVM = ViewModelFactory.DefaultFactory.Get<BallastEditorViewModel>();
                if (ballastEditorVM != null)
                {
                    var mainView = ViewModelFactory.DefaultFactory.MainView;

                    ballastEditorVM.ActiveLine = _SelectedLine;
                    ballastEditorVM.Ballasts = devicesToEdit;
                    ballastEditorVM.SelectedController = _SelectedController;
                    ballastEditorVM.IsAllDeviceIncluded = isAllDeviceIncluded;
                    ballastEditorVM.ShowDialog(mainView);
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to open ballast editor.", ex);
                AppMessage.DefaultService.ShowError("Fail to open ballast editor.");
            }
        }

        /// <summary>
        /// Returns null before the list is first loaded; EditBallastSettings then returns without
        /// opening anything.
        /// </summary>
        protected IList<Point> GetAllBallast()
        {
            if (_Devices == null)
            {
                return null;
            }

            return (from dev in _Devices.Where(FilterDevices)
                    where Point.ConfigurableECGModels.Contains(dev.Model)
                    orderby dev.Address
                    select dev).ToList();
        }

        /// <summary>
        /// Stores only the point id and the tag "Point" in the copy-paste helper. Paste reads the
        /// source back from the database, so the source's stored settings at paste time are what
        /// get copied.
        /// </summary>
        protected void CopyConfiguration()
        {
            if (_SelectedDevice != null && _SelectedDevice.IsExtended)
            {
                var clipboardObj = new DALICommon.CopyPaste.CopyPasteInfo();
                clipboardObj.Id = _SelectedDevice.PointId.ToString();
                clipboardObj.Type = "Point";
                DALICommon.CopyPaste.CopyPasteHelper.DefaultService.Copy(clipboardObj);
            }
        }

        /// <summary>
        /// Pastes to every selected device, not only the focused one. The clipboard must hold a
        /// "Point" entry whose id still exists in the database.
        /// </summary>
        protected void PasteConfiguration()
        {
            if (_SelectedDevice != null && _SelectedDevice.IsExtended)
            {
                if (!DALICommon.CopyPaste.CopyPasteHelper.DefaultService.IsClipboardEmpty())
                {
                    var sourceClip = DALICommon.CopyPaste.CopyPasteHelper.DefaultService.GetClipboard();
                    if (sourceClip.Type == "Point")
                    {
                        Point source = Dali.Data.Point.FindByPointId(Convert.ToInt32(sourceClip.Id));
                        if (source != null)
                        {
                            PasteToSelectedDevices(source);
                        }
                        else
                        {
                            AppMessage.DefaultService.ShowWarning("Source object can not be found in the database");
                        }
                    }
                    else
                    {
                        AppMessage.DefaultService.ShowWarning("Clipboard stores different type of object");
                    }
                }
                else
                {
                    AppMessage.DefaultService.ShowWarning("Clipboard is empty");
                }
            }
        }

        /// <summary>
        /// After confirmation, pastes on a background task to a snapshot of the selection, choosing
        /// switch or sensor paste by the source model. Each per-device warning or error is
        /// collected and shown in one warning at the end.
        /// </summary>
        protected void PasteToSelectedDevices(Point source)
        {
            bool result = AppMessage.DefaultService.ShowYesNoQuestion("Are you sure you want to paste the behaviour?");
            if (!result)
                return;

            AppCommon.TaskHelper.Finally(Task.Factory.StartNew(() =>
            {
                StringBuilder sb = new StringBuilder();
                var devices = _SelectedDevices.ToList();

                if (source != null && _SelectedDevices.Any())
                {
                    foreach (Point dev in devices)
                    {
                        string messageBox;
                        try
                        {
                            AppLoggers.DefaultService.Debug(string.Format("Copying configuration to '{0}'..", dev.Code));
                            switch (source.Model)
                            {
                                case (DeviceModel.Switch):
                                case (DeviceModel.DC0402):
                                    PasteSwitch(source, dev, out messageBox);
                                    break;
                                case (DeviceModel.Sensor):
                                case (DeviceModel.SensorPIR):
                                case (DeviceModel.SensorPE):
                                    PasteSensor(source, dev, out messageBox);
                                    break;
                                default:
                                    messageBox = string.Format("Copy-paste does not support '{0}'.", DALICommon.DeviceModelHelper.GetDescription(source.Model));
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            messageBox = string.Format("Fail to paste configuration to '{0}'.", dev.Code);
                            AppLoggers.DefaultService.Error(messageBox, ex);
                        }

                        if (!string.IsNullOrEmpty(messageBox))
                        {
                            sb.AppendLine(messageBox);
                        }
                    }

                    if (sb.Length > 0)
                    {
                        // showing warning message
                        string text = string.Format("Paste completed with the following warning: {0}{0}{1}", Environment.NewLine, sb);
                        AppMessage.DefaultService.ShowWarning(text);
                    }
                }
            }), (Exception ex) =>
            {
                AppLoggers.DefaultService.Error("Fail to paste configuration.", ex);
            }, null);
        }

        /// <summary>
        /// Requires the same model. The destination is loaded into the switch editor without
        /// showing it, behaviour is copied from each source switch to the editor's switch at the
        /// same position, and the editor saves. The main view follows the editor's progress while
        /// this runs. Returns the editor's result and warning.
        /// </summary>
        protected bool PasteSwitch(Point source, Point destination, out string warningMessage)
        {
            if (source.Model != destination.Model)
            {
                warningMessage = string.Format("Unable to paste. Device '{0}' is not a switch.", destination.Code);
                return false;
            }

            AppLoggers.DefaultService.Debug("Device compatible! Copying configuration..");
            EditSwitch(destination, false);

            MainViewModel mainVm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            mainVm.UseCustomProgressTracker(_ECDSwitchSettingsVM.CurrentProgressStatus);

            for (int i = 0; i < _ECDSwitchSettingsVM.Switches.Count; i++)
            {
                var destinationSwitch = _ECDSwitchSettingsVM.Switches[i];
                var sourceSwitch = source.Switches[i];
                _BehaviourDataCopier.Copy<ECDSwitch>(sourceSwitch, destinationSwitch.Data);
            }

            AppLoggers.DefaultService.Debug("Saving/syncing changes..");
            bool success = _ECDSwitchSettingsVM.SaveChanges(false, out warningMessage);

            mainVm.RemoveCustomProgressTracker();

            return success;
        }

        /// <summary>
        /// Same pattern as PasteSwitch for sensors. Here behaviour is copied into the destination's
        /// own sensor records by position, and this view also adopts the editor's progress object.
        /// </summary>
        protected bool PasteSensor(Point source, Point destination, out string warningMessage)
        {
            if (source.Model != destination.Model)
            {
                warningMessage = string.Format("Unable to paste. Device '{0}' is not a {1}.", destination.Code, DALICommon.DeviceModelHelper.GetDescription(source.Model));
                return false;
            }

            AppLoggers.DefaultService.Debug("Device compatible! Copying configuration..");
            EditSensor(destination, false);
            CurrentProgressStatus = _ECDSensorSettingsVM.CurrentProgressStatus;
            MainViewModel mainVm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            mainVm.UseCustomProgressTracker(CurrentProgressStatus);

            for (int i = 0; i < destination.Sensors.Count; i++)
            {
                var destinationSensor = destination.Sensors[i];
                var sourceSensor = source.Sensors[i];
                _BehaviourDataCopier.Copy<ECDSensor>(sourceSensor, destinationSensor);
            }

            AppLoggers.DefaultService.Debug("Saving/syncing changes..");
            var success = _ECDSensorSettingsVM.SaveChanges(false, out warningMessage);

            mainVm.RemoveCustomProgressTracker();
            return success;
        }

        #region Sync
        private void Sync()
        {
            var deviceToSync = _Devices.Where(FilterDevices).ToList();
        }

        /// <summary>
        /// Loads the device into the switch editor without showing it and saves through it, with
        /// the main view following the editor's progress.
        /// </summary>
        protected bool SyncSwitch(Point device, out string warningMessage)
        {
            EditSwitch(device, false);

            MainViewModel mainVm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            mainVm.UseCustomProgressTracker(_ECDSwitchSettingsVM.CurrentProgressStatus);

            var success = _ECDSwitchSettingsVM.SaveChanges(false, out warningMessage);

            mainVm.RemoveCustomProgressTracker();
            return success;
        }

        protected bool SyncSensor(Point device, out string warningMessage)
        {
            EditSensor(device, false);
            CurrentProgressStatus = _ECDSensorSettingsVM.CurrentProgressStatus;

            MainViewModel mainVm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            mainVm.UseCustomProgressTracker(CurrentProgressStatus);

            var success = _ECDSensorSettingsVM.SaveChanges(false, out warningMessage);

            return success;
        }
        #endregion

        /// <summary>
        /// Cancels according to the last operation mode. Scans stop the manager, and the wiring
        /// test and the wait for physical identification have their own stop calls. Any other mode
        /// is ignored.
        /// </summary>
        protected void Stop()
        {
            switch (DeviceOperationMode)
            {
                case Mode.ScanLine:
                case Mode.ScanUnaddressedDevice:
                    AdvDeviceManager.Stop();
                    break;

                case Mode.WiringTest:
                    AdvDeviceManager.StopTestWiring();
                    break;

                case Mode.WaitPhysicalIdentification:
                    AdvDeviceManager.StopWaitPhysicalEnhancedIdentification(false, "User cancelled");
                    break;
            }
        }

        /// <summary>
        /// An empty viewId keeps the current ViewId.
        /// </summary>
        public void UseMultiController(bool isMultiController, string viewId = "")
        {
            IsMultiController = isMultiController;

            if (!string.IsNullOrEmpty(viewId))
            {
                ViewId = viewId;
            }
        }

        /// <summary>
        /// In multi-controller mode, the device's controller is loaded when it differs from the
        /// current one. On a background task, PutActive then runs after one system double-click
        /// interval. PutActive reads _SelectedDevice at that moment, so after a quick change of
        /// selection the newer device is the one identified.
        /// </summary>
        private void OnSelectedDeviceChanged()
        {
            if (_SelectedDevice != null && _IsMultiController)
            {
                if (_SelectedController == null || _SelectedController.ControllerId != _SelectedDevice.ControllerId)
                {
                    SelectedController = ControllerInfo.FindById(_SelectedDevice.ControllerId);
                }
            }

            Task.Factory.StartNew(() =>
            {
                try
                {
                    System.Threading.Thread.Sleep(System.Windows.Forms.SystemInformation.DoubleClickTime);
                    PutActive();
                }
                catch (Exception ex)
                {
                    AppLoggers.DefaultService.Error("Error on OnSelectedDeviceChanged().", ex);
                }
            });
        }

        /// <summary>
        /// Works on the multi-selection: control devices are dropped, then offline ones, with a
        /// warning when either step leaves nothing. After confirmation the rest are reset in the
        /// background.
        /// </summary>
        private void StartResetLampHours()
        {
            if (IsConnectedToController() && SelectedController != null && _SelectedDevices != null)
            {
                var listOfDevices = _SelectedDevices.Where(dev => !dev.IsExtended).ToList();
                if (!listOfDevices.Any())
                {
                    AppMessage.DefaultService.ShowWarning("Please select at least one ECG.");
                    return;
                }

                listOfDevices = listOfDevices.Where(dev => !dev.IsOffline).ToList();
                if (!listOfDevices.Any())
                {
                    AppMessage.DefaultService.ShowWarning("Unable to reset lamp hours for OFFLINE device(s).");
                    return;
                }

                var result = AppMessage.DefaultService.ShowYesNoQuestion("Are you sure you want to reset lamp hours for the selected device(s)?");

                if (result)
                {
                    ResetECGCounter(listOfDevices, ECGCounterType.LampHour);
                }
            }
        }

        /// <summary>
        /// Same filtering as StartResetLampHours, resetting the emergency date instead.
        /// </summary>
        private void StartClearEmergencyDates()
        {
            if (IsConnectedToController() && SelectedController != null && _SelectedDevices != null)
            {
                var listOfDevices = _SelectedDevices.Where(dev => !dev.IsExtended).ToList();
                if (!listOfDevices.Any())
                {
                    AppMessage.DefaultService.ShowWarning("Please select at least one ECG.");
                    return;
                }

                listOfDevices = listOfDevices.Where(dev => !dev.IsOffline).ToList();
                if (!listOfDevices.Any())
                {
                    AppMessage.DefaultService.ShowWarning("Unable to clear emergency dates for OFFLINE device(s).");
                    return;
                }

                var result = AppMessage.DefaultService.ShowYesNoQuestion("Are you sure you want to clear emergency dates for the selected device(s)?");

                if (result)
                {
                    ResetECGCounter(listOfDevices, ECGCounterType.EmergencyDate);
                }
            }
        }

        /// <summary>
        /// For each device, sets the reset flag, downloads the point to the selected controller,
        /// then clears the flag again, so the flag is set only during that one download. The first
        /// error stops the loop and fails the progress.
        /// </summary>
        private void ResetECGCounter(IList<Point> devices, ECGCounterType type)
        {
            Task.Factory.StartNew(() =>
            {
                CurrentProgressStatus.StartProgressing("Starting..", devices.Count, 0);
                var actionName = type == ECGCounterType.EmergencyDate ? "Clear emergency dates" : "Reset lamp hours";

                try
                {
                    var gateway = DALICommon.DaliCommServiceHelper.DefaultService.Gateway;

                    foreach (var point in devices)
                    {
                        var message = string.Format("{0} on '{1}'..", actionName, point.Code);
                        CurrentProgressStatus.UpdateAndAdvance(message);

                        ResetCounter(point, type, true);
                        gateway.DCBN_DownloadPoints(_SelectedController.ControllerId, point);
                        ResetCounter(point, type, false);
                    }

                    CurrentProgressStatus.Complete(string.Format("{0} completed.", actionName), AppCommon.ActionStatus.Succeeded);
                }
                catch (Exception ex)
                {
                    var generalMessage = string.Format("{0} failed.", actionName);
                    AppLoggers.DefaultService.Error(generalMessage, ex);
                    AppMessage.DefaultService.ShowError(generalMessage);
                    CurrentProgressStatus.Complete(generalMessage, AppCommon.ActionStatus.Failed);
                }
            });
        }

        /// <summary>
        /// Sets or clears the flag matching the counter type.
        /// </summary>
        private void ResetCounter(Point device, ECGCounterType type, bool flag)
        {
            switch (type)
            {
                case ECGCounterType.EmergencyDate:
                    device.FlagToClearEmergencyDate(flag);
                    break;
                case ECGCounterType.LampHour:
                    device.FlagToResetLampHour(flag);
                    break;
            }
        }

        /// <summary>
        /// Created once, with its on and off buttons pointed at TurnOnLegacyMode and
        /// TurnOffLegacyMode, and reused after that.
        /// </summary>
        private void ShowLegacyModeConfiguration()
        {
            try
            {
                if (_LegacyModeConfigurationViewModel == null)
                {
                    _LegacyModeConfigurationViewModel = ViewModelFactory.DefaultFactory.Get<LegacyModeConfigurationViewModel>();
                    _LegacyModeConfigurationViewModel.TurnOnLegacyModeCommand = new DelegateCommand(TurnOnLegacyMode);
                    _LegacyModeConfigurationViewModel.TurnOffLegacyModeCommand = new DelegateCommand(TurnOffLegacyMode);
                }

                var mainView = ViewModelFactory.DefaultFactory.MainView;
                _LegacyModeConfigurationViewModel.ShowDialog(mainView);
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to open Legacy Mode configuration dialog.", ex);
                AppMessage.DefaultService.ShowError("Fail to open Legacy Mode configuration dialog.");
            }
        }

        /// <summary>
        /// Hides the dialog at once and runs the broadcast on a background task.
        /// </summary>
        private void TurnOnLegacyMode()
        {
            if (_LegacyModeConfigurationViewModel != null)
            {
                _LegacyModeConfigurationViewModel.Hide();
            }

            Task.Factory.StartNew(() =>
            {
                BroadcastToggleLegacyMode(true);
            });
        }

        private void TurnOffLegacyMode()
        {
            if (_LegacyModeConfigurationViewModel != null)
            {
                _LegacyModeConfigurationViewModel.Hide();
            }

            Task.Factory.StartNew(() =>
            {
                BroadcastToggleLegacyMode(false);
            });
        }

        /// <summary>
        /// Works per line as chosen by the filter: None covers both Line A and Line B, otherwise
        /// only the filter's line. A line whose broadcast succeeds has its stored sensors updated,
        /// and failed lines are listed in one error. Example: enabling on all lines with Line B
        /// failing updates only Line A records and ends the progress as failed.
        /// </summary>
        private void BroadcastToggleLegacyMode(bool isLegacyMode)
        {
            CurrentProgressStatus.StartProgressingAuto("Updating Legacy Mode status..");

            try
            {
                var action = isLegacyMode ? "enable" : "disable";
                StringBuilder failMessageBox = new StringBuilder();

                if (_SelectedLine == AppCommon.DaliLine.None || _SelectedLine == AppCommon.DaliLine.LineA)
                {
                    var successA = BroadcastToggleLegacyMode(isLegacyMode, AppCommon.DaliLine.LineA);
                    if (successA)
                    {
                        UpdateLegacyModeInDatabase(isLegacyMode, AppCommon.DaliLine.LineA);
                    }
                    else
                    {
                        failMessageBox.AppendLine(string.Format("Fail to {0} Legacy Mode on {1}.", action, AppCommon.DaliLine.LineA));
                    }
                }

                if (_SelectedLine == AppCommon.DaliLine.None || _SelectedLine == AppCommon.DaliLine.LineB)
                {
                    var successB = BroadcastToggleLegacyMode(isLegacyMode, AppCommon.DaliLine.LineB);
                    if (successB)
                    {
                        UpdateLegacyModeInDatabase(isLegacyMode, AppCommon.DaliLine.LineB);
                    }
                    else
                    {
                        failMessageBox.AppendLine(string.Format("Fail to {0} Legacy Mode on {1}.", action, AppCommon.DaliLine.LineB));
                    }
                }

                if (failMessageBox.Length > 0)
                {
                    AppMessage.DefaultService.ShowError(failMessageBox.ToString());

                    CurrentProgressStatus.Complete("Fail to update Legacy Mode status.", AppCommon.ActionStatus.Failed);
                }
                else
                {
                    // Example: "enable" plus "d" gives "Legacy Mode enabled.".
                    CurrentProgressStatus.Complete(string.Format("Legacy Mode {0}d.", action), AppCommon.ActionStatus.Succeeded);
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to update Legacy Mode status.", ex);
                CurrentProgressStatus.Complete("Fail to update Legacy Mode status.", AppCommon.ActionStatus.Failed);
                AppMessage.DefaultService.ShowError("Fail to update Legacy Mode status.");
            }
        }

        /// <summary>
        /// Stores the legacy mode broadcast to a line on the sensors of that line's extended
        /// devices.
        /// </summary>
        private void UpdateLegacyModeInDatabase(bool isLegacyMode, AppCommon.DaliLine line)
        {
            foreach (var point in Point.FindByLine(_SelectedController.SiteId, _SelectedController.ControllerId, line, true))
            {
                foreach (var sensor in point.Sensors)
                {
                    sensor.IsLegacyMode = isLegacyMode;
                    sensor.Save();
                }
            }
        }

        /// <summary>
        /// Writes the legacy mode value, 1 or 0, to address 255 over a connection for that line. A
        /// missing or closed socket returns false without a message. An exception is logged and
        /// shown, and marks the progress failed before returning false.
        /// </summary>
        private bool BroadcastToggleLegacyMode(bool isLegacyMode, AppCommon.DaliLine line)
        {
            try
            {
                var socket = DALICommon.DaliHelper.GetComms(CurrentCommunicationStatus.Socket, line, true);
                if (socket != null && socket.IsConnected())
                {
                    var legacyModeValue = isLegacyMode ? 1 : 0;
                    socket.SensorLegacyModeWrite(255, Convert.ToByte(legacyModeValue));
                   
                    var message = string.Format("Legacy mode on 'CTRL:{0:000}/{1}' toggled to: {2}.", _SelectedController.ControllerId, line, isLegacyMode);
                    AppLoggers.DefaultService.Debug(message);
                   
                    return true;
                }
            }
            catch (Exception ex)
            {
                var message = string.Format("Fail to toggle legacy mode on 'CTRL:{0:000}/{1}' to: {2}.", _SelectedController.ControllerId, line, isLegacyMode);
                
                AppLoggers.DefaultService.Error(message, ex);
                CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                AppMessage.DefaultService.ShowError(message);
            }

            return false;
        }

        /// <summary>
        /// Created once with this view's progress object and with commands that activate or query a
        /// profile. The dialog opens only when a device is focused, with its title and profile text
        /// reset.
        /// </summary>
        private void ShowProfileQuickSettings()
        {
            try
            {
                if (_ProfileQuickSettingsPromptViewModel == null)
                {
                    _ProfileQuickSettingsPromptViewModel = ViewModelFactory.DefaultFactory.Get<ProfileQuickSettingsPromptViewModel>();
                    _ProfileQuickSettingsPromptViewModel.CurrentProgressStatus = _CurrentProgressStatus;
                    _ProfileQuickSettingsPromptViewModel.ActivateProfileCommand = new DelegateCommand(StartActivateECDProfile);
                    _ProfileQuickSettingsPromptViewModel.QueryProfileCommand = new DelegateCommand(StartQueryProfile);
                }

                if (_SelectedDevice != null)
                {
                    _ProfileQuickSettingsPromptViewModel.Title = string.Format("Set Profile for '{0}'", _SelectedDevice.Code);
                    _ProfileQuickSettingsPromptViewModel.SetCurrentProfileText(string.Empty);
                    var mainView = ViewModelFactory.DefaultFactory.MainView;
                    _ProfileQuickSettingsPromptViewModel.ShowDialog(mainView); 
                }
            }
            catch (Exception ex)
            {
                AppLoggers.DefaultService.Error("Fail to open profile configuration dialog.", ex);
                AppMessage.DefaultService.ShowError("Fail to open profile configuration dialog.");
            }
        }

        private void StartActivateECDProfile(object param)
        {
            Task.Factory.StartNew(() =>
            {
                ActivateECDProfile(param);
            });
        }

        /// <summary>
        /// Profiles are numbered from 1 in the dialog and from 0 on the device: choosing profile 3
        /// sends 2 through ProfileSet. The selection is read once, so a later selection change does
        /// not redirect the call.
        /// </summary>
        private void ActivateECDProfile(object param)
        {
            if (_SelectedDevice != null && _ProfileQuickSettingsPromptViewModel != null)
            {
                var selectedDevice = _SelectedDevice;
                try
                {
                    AppLoggers.DefaultService.Debug(string.Format("Activating profile '{0}' on '{1}'..", param, selectedDevice.Code));
                    _ProfileQuickSettingsPromptViewModel.SetCurrentProfileText(string.Empty);

                    var activeProfile = Convert.ToByte(param);
                    var socket = DALICommon.DaliHelper.GetComms(CurrentCommunicationStatus.Socket, selectedDevice.LineType, true);
                    if (socket != null && socket.IsConnected())
                    {
                        socket.ProfileSet((byte)selectedDevice.Address, (byte)(activeProfile - 1));
                        AppLoggers.DefaultService.Debug(string.Format("Profile '{0}' on '{1}' activated.", activeProfile, selectedDevice.Code));
                        _ProfileQuickSettingsPromptViewModel.SetCurrentProfileText(string.Format("Profile {0}", activeProfile));
                    }
                    else
                    {
                        var message = string.Format("Fail to activate profile on '{0}'. Connection failed.", param);
                        AppLoggers.DefaultService.Debug(message);
                        CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                        AppMessage.DefaultService.ShowError(message);
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("Fail to activate profile '{0}' on '{1}'.", param, selectedDevice.Code);
                    AppLoggers.DefaultService.Error(message, ex);
                    CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                    AppMessage.DefaultService.ShowError(message);
                }
            }
        }

        private void StartQueryProfile()
        {
            Task.Factory.StartNew(() =>
            {
                QueryProfile();
            });
        }

        /// <summary>
        /// The reverse of ActivateECDProfile: a device answer of 2 is shown as "Profile 3".
        /// </summary>
        private void QueryProfile()
        {
            if (_SelectedDevice != null)
            {
                var selectedDevice = _SelectedDevice;
                try
                {
                    AppLoggers.DefaultService.Debug(string.Format("Querying current profile on '{0}'..", selectedDevice.Code));
                    _ProfileQuickSettingsPromptViewModel.SetCurrentProfileText(string.Empty);

                    var socket = DALICommon.DaliHelper.GetComms(CurrentCommunicationStatus.Socket, selectedDevice.LineType, true);
                    if (socket != null && socket.IsConnected())
                    {
                        int activeProfile = socket.ProfileGet((byte)selectedDevice.Address) + 1;
                        AppLoggers.DefaultService.Debug(string.Format("Active profile on '{0}': {1}.", selectedDevice.Code, activeProfile));
                        _ProfileQuickSettingsPromptViewModel.SetCurrentProfileText(string.Format("Profile {0}", activeProfile));
                    }
                    else
                    {
                        var message = string.Format("Fail to query profile on '{0}'. Connection failed.", selectedDevice.Code);
                        AppLoggers.DefaultService.Debug(message);
                        CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                        AppMessage.DefaultService.ShowWarning(message);
                    }
                }
                catch (Exception ex)
                {
                    var message = string.Format("Fail to query profile on '{0}'.", selectedDevice.Code);
                    AppLoggers.DefaultService.Error(message, ex);
                    CurrentProgressStatus.Complete(message, AppCommon.ActionStatus.Failed);
                    AppMessage.DefaultService.ShowError(message);
                }
            }
        }

        #endregion


        #region Nested Types

        /// <summary>
        /// Which counter ResetCounter flags on a device.
        /// </summary>
        private enum ECGCounterType
        {
            LampHour = 0,
            EmergencyDate = 1,
        }

        /// <summary>
        /// The kind of the last operation started, stored in DeviceOperationMode.
        /// OnChangeAddressComplete, DetectMissingDevice and Stop branch on it.
        /// </summary>
        private enum Mode
        {
            ScanLine = 0,
            ScanUnaddressedDevice = 1,
            ReplaceDevice = 2,
            ChangeAddress = 3,
            SwapAddressOnly = 4,
            ClearAddress = 5,
            WaitPhysicalIdentification = 6,
            WiringTest = 7,
            SortDeviceAddress = 8,
        }

        #endregion
    }
}
