/*
 * Drives a two-stage modal dialog that renumbers DALI device addresses on a line. StartSorting
 * stores the device manager, devices and line, then opens the dialog on the settings view. The
 * settings view's Start command runs ProceedStartSorting, which filters the devices by the chosen
 * start address and switches ActiveView to the sort dial. The sort itself runs on a background
 * task through a new DaliDeviceSortManager, with the line held in hush mode until the manager
 * reports completion or the task faults. Hide clears the help context, cancels any running sort
 * and closes the dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Waf.Applications;
using Dali.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Lorsalix.App.UI.WPF.Common;
using Dali.Data;
using Lorsalix.App.IO.Common;
using Lorsalix.App.DALI.Logic;
using Lorsalix.App.DALI.Common;
using Lorsalix.App.Common;
using Dali.Logic;
using System.Collections;
using System.Threading.Tasks;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SortDeviceAddressPromptViewModel : ViewModel<ISortDeviceAddressPromptView>, IHelpContextSensitiveViewModel
    {
        #region FIELDS
        /// <summary>
        /// One player is created per dialog and passed to every sort manager this view model
        /// builds.
        /// </summary>
        private readonly IAudioPlayer _AudioPlayer;
        /// <summary>
        /// The dial shows sort progress and holds the active SortManager, which is stopped before a
        /// new one replaces it.
        /// </summary>
        private SortDeviceAddressDialViewModel _SortDialViewModel;
        private ICommand _CancelCommand;
        private ICommand _ViewHelpCommand;

        /// <summary>
        /// The manager, device list and line are stored by the public StartSorting so that
        /// ProceedStartSorting can use them later, when the user presses Start.
        /// </summary>
        private IDeviceManager _DeviceManager;

        private IList<IDALIDevice> _UnsortedDevices;
        private DaliLine _Line;

        private bool _WaitingToStartSortingProcess;
        /// <summary>
        /// Switches between the settings view, while waiting to start, and the dial view once
        /// sorting begins.
        /// </summary>
        private IView _ActiveView;
        private readonly SortDeviceAddressSettingsViewModel _SortDeviceAddressSettingsViewModel;

        /// <summary>
        /// Public delegate that ManagerOnDeviceAddressSwapped forwards each swap reported by the
        /// sort manager to, when it is set.
        /// </summary>
        public DaliDeviceAddressSwappedHandler OnDeviceAddressSwapped;
        #endregion

        #region CONSTRUCTOR
        [ImportingConstructor]
        public SortDeviceAddressPromptViewModel(ISortDeviceAddressPromptView view)
            : base(view)
        {
            // The settings view model's Start and Cancel commands are pointed back at this dialog,
            // so the settings view's buttons move it to sorting or close it.
            _SortDialViewModel = ViewModelFactory.DefaultFactory.Get<SortDeviceAddressDialViewModel>();
            _AudioPlayer = new AudioPlayer();
            _SortDeviceAddressSettingsViewModel = ViewModelFactory.DefaultFactory.Get<SortDeviceAddressSettingsViewModel>();
            _SortDeviceAddressSettingsViewModel.StartCommand = new AppDelegateCommand(ProceedStartSorting);
            _SortDeviceAddressSettingsViewModel.CancelCommand = new AppDelegateCommand(Hide);
            WireCommands();
        }
        #endregion

        #region PROPERTY
        public SortDeviceAddressDialViewModel SortDialViewModel
        {
            get { return _SortDialViewModel; }
            set
            {
                if (_SortDialViewModel != value)
                {
                    _SortDialViewModel = value;
                    RaisePropertyChanged(() => SortDialViewModel);
                }
            }
        }

        /// <summary>
        /// A fixed id that ShowDialog pushes to the help service as a temporary context while the
        /// dialog is open.
        /// </summary>
        public int HelpContextId
        {
            get { return 21387; }
        }

        public IView ActiveView
        {
            get { return _ActiveView; }
            set
            {
                if (_ActiveView != value)
                {
                    _ActiveView = value;
                    RaisePropertyChanged(() => ActiveView);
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

        public ICommand ViewHelpCommand
        {
            get { return _ViewHelpCommand; }
            set
            {
                if (_ViewHelpCommand != value)
                {
                    _ViewHelpCommand = value;
                    RaisePropertyChanged(() => ViewHelpCommand);
                }
            }
        }

        /// <summary>
        /// True while the settings view is showing; ProceedStartSorting sets it back to false when
        /// the dial takes over.
        /// </summary>
        public bool WaitingToStartSortingProcess
        {
            get { return _WaitingToStartSortingProcess; }
            set
            {
                if (_WaitingToStartSortingProcess != value)
                {
                    _WaitingToStartSortingProcess = value;
                    RaisePropertyChanged(() => WaitingToStartSortingProcess);
                }
            }
        }
        #endregion

        #region PUBLIC METHOD
        /// <summary>
        /// The device list must hold at least one device, because Min throws
        /// InvalidOperationException on an empty sequence.
        /// </summary>
        public void StartSorting(ControllerInfo controller, IDeviceManager deviceManager, IList<IDALIDevice> unsortedDevices, DaliLine line)
        {
            _DeviceManager = deviceManager;
            _UnsortedDevices = unsortedDevices;
            _Line = line;

            WaitingToStartSortingProcess = true;
            // The lowest current address becomes both the default start address and the floor
            // offered in the settings view. For example, devices at 3, 5 and 9 give 3 for both
            // values.
            byte minAddress = (byte)unsortedDevices.Select(dev => dev.Address).Min();
            _SortDeviceAddressSettingsViewModel.StartAddress = minAddress;
            _SortDeviceAddressSettingsViewModel.MinimumStartAddress = minAddress;
            ActiveView = _SortDeviceAddressSettingsViewModel.View as IView;

            var owner = ViewModelFactory.DefaultFactory.MainView;

            // The dialog is modal, so this call returns only after the view is hidden.
            ShowDialog(owner);
        }

        #endregion

        #region PRIVATE METHOD
        /// <summary>
        /// Exceptions thrown by subscribers are logged here, so they do not reach the sort manager
        /// that raised the event.
        /// </summary>
        private void ManagerOnDeviceAddressSwapped(IDALIDevice deviceA, IDALIDevice deviceB)
        {
            try
            {
                if (OnDeviceAddressSwapped != null)
                {
                    OnDeviceAddressSwapped(deviceA, deviceB);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on ManagerOnDeviceAddressSwapped()", ex);
            }
        }

        /// <summary>
        /// The success flag and message are not examined; the line leaves hush mode on every
        /// completion.
        /// </summary>
        private void ManagerOnDeviceSortCompleted(bool success, String message)
        {
            try
            {
                DisableHushMode();
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on ManagerOnDeviceSortCompleted()", ex);
            }
        }

        protected void WireCommands()
        {
            _CancelCommand = new DelegateCommand(Hide);
            _ViewHelpCommand = ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand;
        }

        /// <summary>
        /// The temporary help id set here is cleared again in Hide.
        /// </summary>
        public void ShowDialog(object owner)
        {
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Hide is also the settings view's Cancel command, so cancelling before a sort starts runs
        /// the same cleanup.
        /// </summary>
        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            _SortDialViewModel.CancelSort();
            ViewCore.Hide();
        }

        /// <summary>
        /// With IsSortAll set, the lowest address is used and every device qualifies. Otherwise,
        /// only devices at or above the chosen StartAddress are sorted. For example, devices at 3,
        /// 5 and 9 with StartAddress 5 sort 5 and 9, while StartAddress 10 leaves none, so the
        /// error is shown and the settings view stays active.
        /// </summary>
        void ProceedStartSorting()
        {
            int startSortAddress = (_SortDeviceAddressSettingsViewModel.IsSortAll)
                ? _SortDeviceAddressSettingsViewModel.MinimumStartAddress
                : _SortDeviceAddressSettingsViewModel.StartAddress;
            var unsortedDevices = _UnsortedDevices.Where(dev => dev.Address >= startSortAddress).ToList();
            if (!unsortedDevices.Any())
            {
                MessageServiceHelper.DefaultService.ShowError("Can not continue sorting. No device found.");
                return;
            }

            ActiveView = _SortDialViewModel.View as IView;
            WaitingToStartSortingProcess = false;

            // The filtered list is never empty here, so the Min call inside the task always has a
            // value.
            StartSorting(_DeviceManager, unsortedDevices, _Line);
        }

        private void StartSorting(IDeviceManager deviceManager, IList<IDALIDevice> unsortedDevices, DaliLine line)
        {
            // Runs off the UI thread so the dialog stays responsive. An exception thrown inside
            // this task is logged and reported, and the line leaves hush mode.
            Task.Factory.StartNew(new Action(() =>
            {
                // stop previous sorting
                if (_SortDialViewModel.SortManager != null)
                {
                    _SortDialViewModel.SortManager.StopSort();
                }

                // Each run gets a fresh manager that is subscribed to both events before sorting
                // starts.
                var manager = new DaliDeviceSortManager(deviceManager, _SortDialViewModel, _AudioPlayer);

                manager.OnDeviceAddressSwapped += ManagerOnDeviceAddressSwapped;
                manager.OnDeviceSortCompleted += ManagerOnDeviceSortCompleted;

                // The start address is recomputed from the filtered list, so with StartAddress 5
                // the sort begins at 5, not at the line's lowest address.
                byte minAddress = (byte)unsortedDevices.Select(dev => dev.Address).Min();

                if (_SortDialViewModel.CurrentTestResult != null)
                {
                    // Any previous result is marked complete before being retargeted at the new
                    // address and line.
                    _SortDialViewModel.CurrentTestResult.Complete("Initialising..", ActionStatus.Failed);
                    _SortDialViewModel.CurrentTestResult.TargetAddress = minAddress;
                    _SortDialViewModel.CurrentTestResult.TargetLine = line;
                }

                GotoHushMode();

                // The manager is stored on the dial before Sort runs, so the next start or Hide
                // can stop or cancel it.
                _SortDialViewModel.SortManager = manager;
                _SortDialViewModel.Sort(unsortedDevices, line, minAddress);
            }
            )).ContinueWith(t =>
            {
                // This continuation runs only when the task faults. It logs the error, tries to
                // lift hush mode and reports the innermost exception's message to the user.
                DaliLogger.Error("Error on StartSorting()", t.Exception);
                try
                {
                    DisableHushMode();
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error on StartSorting()", ex);
                }
                MessageServiceHelper.DefaultService.ShowError("Can not continue sorting. " + t.Exception.GetBaseException().Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Hush is applied only when the manager is the concrete DeviceManager; other
        /// implementations of the interface are left as they are.
        /// </summary>
        private void GotoHushMode()
        {
            DeviceManager dm = _DeviceManager as DeviceManager;
            if (dm != null)
            {
                dm.Hush();
            }
        }

        private void DisableHushMode()
        {
            DeviceManager dm = _DeviceManager as DeviceManager;
            if (dm != null)
            {
                dm.DisableHush();
            }
        }
        #endregion
    }
}
