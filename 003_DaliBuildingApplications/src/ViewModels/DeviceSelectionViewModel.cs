/*
 * Lets a user pick devices from a list that is rebuilt whenever a controller filter changes. The
 * constructor configures a controller filter view model for automatic filtering and subscribes to
 * its update event, which starts ApplyFilter on a background task. InitSelection hands in the full
 * device list, the collection to fill with available devices and the collection of devices already
 * chosen. ApplyFilter then clears the available list and refills it with devices of the filtered
 * controllers that are not already chosen and that match the selected device type. A flag guarded
 * by a lock lets only one filter pass run at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each import, so each dialog owns its own
    /// filter state and device lists.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceSelectionViewModel : ActivatableViewModel<IDeviceSelectionView>, IHelpContextSensitiveViewModel
    {
        private ControllerFilterViewModel _FilterViewModel;
        private string _Title;
        private IList<Point> _AllDevices;
        private ObservableCollection<Point> _AvailableDevices;
        private ObservableCollection<Point> _ChosenDevices;
        private ICommand _SelectCommand;
        private ICommand _CloseCommand;
        /// <summary>
        /// _SyncRoot guards _FilteringInProgress, which TryLock and Unlock use to keep ApplyFilter
        /// passes from overlapping.
        /// </summary>
        private object _SyncRoot = new object();
        private bool _FilteringInProgress;

        [ImportingConstructor]
        public DeviceSelectionViewModel(IDeviceSelectionView view)
            : base(view)
        {
            _FilterViewModel = ViewModelFactory.DefaultFactory.Get<ControllerFilterViewModel>();
            _FilterViewModel.FilterTitle = "Controller Filter";
            _FilterViewModel.ApplyFilterCommandText = "Refresh Available Device(s) List";
            _FilterViewModel.ApplyFilterCommandTooltip = "Refresh available device(s) list based on the controller filter";
            _FilterViewModel.IsAutoFilter = true;
            // Every filter update re-runs ApplyFilter on a background task through
            // StartApplyFilter.
            _FilterViewModel.OnControllerFilterUpdated += OnControllerFilterUpdated;
        }

        #region Properties
        public ControllerFilterViewModel FilterViewModel
        {
            get { return _FilterViewModel; }
            set
            {
                if (_FilterViewModel != value)
                {
                    _FilterViewModel = value;
                    RaisePropertyChanged(() => FilterViewModel);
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

        public ObservableCollection<Point> AvailableDevices
        {
            get { return _AvailableDevices; }
            set
            {
                _AvailableDevices = value;
                RaisePropertyChanged(() => AvailableDevices);
            }
        }
        public ObservableCollection<Point> ChosenDevices
        {
            get { return _ChosenDevices; }
            set
            {
                _ChosenDevices = value;
                RaisePropertyChanged(() => ChosenDevices);
            }
        }

        public ICommand SelectCommand
        {
            get { return _SelectCommand; }
            set {
                if (_SelectCommand != value)
                {
                    _SelectCommand = value;
                    RaisePropertyChanged(() => SelectCommand);
                }
            }
        }

        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }
        #endregion

        #region IHelpContextSensitiveViewModel Members
        public int HelpContextId
        {
            get { return 20471; }
        }
        #endregion

        #region Methods
        protected override void WireCommands()
        {
            _CloseCommand = new DelegateCommand(Hide);
        }

        /// <summary>
        /// Supplies a fresh AsyncObservableCollection as the available list, because ApplyFilter
        /// fills it from a background task. The first filter pass starts only after the filter has
        /// been reset by the other overload.
        /// </summary>
        public void InitSelection(bool isExtendedDevice, IList<Point> allDevices, ObservableCollection<Point> selectedObjects, IList<DeviceModel> allowedDeviceModels)
        {
            var deviceList = new AsyncObservableCollection<Point>();
            this.InitSelection(isExtendedDevice, allDevices, deviceList, selectedObjects, allowedDeviceModels);
            this.StartApplyFilter();
        }
        /// <summary>
        /// Appends eligible devices from every available site without clearing AvailableDevices
        /// first. It reads from Point.FindBySiteId rather than from the _AllDevices list that
        /// ApplyFilter uses.
        /// </summary>
        protected void PopulateAvailableDeviceList()
        {
            var siteIds = ControllerInfo.FindAvailableSites();

            foreach (var siteId in siteIds)
            {
                var ecgs = Point.FindBySiteId(siteId, false).Where(dev => this.IsDeviceAvailableAndEligible(dev)).ToList();
                foreach (var ecg in ecgs)
                {
                    this.AvailableDevices.Add(ecg);
                }
            }
        }

        /// <summary>
        /// Stores references to the caller's collections, not copies. Devices added by ApplyFilter
        /// therefore appear in the caller's availableDevices, and eligibility checks read the
        /// caller's current selectedObjects. This overload does not start filtering itself.
        /// </summary>
        public void InitSelection(bool isExtendedDevice, IList<Point> allDevices, ObservableCollection<Point> availableDevices, ObservableCollection<Point> selectedObjects, 
            IList<DeviceModel> allowedDeviceModels)
        {
            _AllDevices = allDevices;
            this.AvailableDevices = availableDevices;
            this.ChosenDevices = selectedObjects;

            _FilterViewModel.EnableDeviceFilter(isExtendedDevice, allowedDeviceModels);
            _FilterViewModel.Reset();
        }

        public void ShowDialog(object owner)
        {
            // The temporary help context lasts while the dialog is open; Hide, which CloseCommand
            // also runs, clears it.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(this.HelpContextId);
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            this.ViewCore.Hide();
        }

        protected void StartApplyFilter()
        {
            Task.Factory.StartNew(ApplyFilter);
        }

        /// <summary>
        /// Returns true only to the caller that flips the flag from false to true. A pass requested
        /// while another is running gets false and does nothing, so that request is dropped rather
        /// than queued.
        /// </summary>
        protected bool TryLock()
        {
            lock (_SyncRoot)
            {
                if (!this._FilteringInProgress)
                {
                    _FilteringInProgress = true;
                    return true;
                }
            }

            return false;
        }

        protected void Unlock()
        {
            lock (_SyncRoot)
            {
                _FilteringInProgress = false;
            }
        }

        protected void ApplyFilter()
        {
            try
            {
                if (TryLock() && AvailableDevices != null)
                {
                    var allControllers = _FilterViewModel.GetFilteredControllers();
                    // Clearing first makes each pass a full rebuild instead of appending to the
                    // previous result.
                    AvailableDevices.Clear();

                    foreach (var controller in allControllers)
                    {
                        var contId = controller.ControllerId;
                        IList<Point> ecgs = _AllDevices.Where(dev => dev.ControllerId == contId)
                            .OrderBy(dev => dev.Line).ThenBy(dev => dev.Address).ToList();

                        foreach (var ecg in ecgs)
                        {
                            if (IsDeviceAvailableAndEligible(ecg))
                            {
                                AvailableDevices.Add(ecg);
                            }
                        }
                    }

                    Unlock();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown to the user, and the flag is cleared so later
                // filter updates can run again.
                Lorsalix.App.Common.Loggers.AppLoggerService.DefaultService.Error("Fail to apply filter when editing report template.", ex);
                MessageServiceHelper.DefaultService.ShowError("Fail to apply filter.");
                Unlock();
            }
        }

        protected bool IsDeviceAvailableAndEligible(Point ecg)
        {
            // A device equal to one already in ChosenDevices, compared by Equals through
            // IsDeviceEqual, is never offered again.
            return !ChosenDevices.Any(devObj => this.IsDeviceEqual(devObj, ecg)) && MatchesDeviceTypeCriteria(ecg);
        }

        protected bool MatchesDeviceTypeCriteria(Point ecg)
        {
            // Rejects a device when the selected model is not 255 and differs from the device's
            // DeviceType. It also rejects a non-extended device whose Description differs from a
            // non-empty selected description. With model 255 and an empty description every device
            // passes, and extended devices always skip the description test.
            if (((int)_FilterViewModel.SelectedDeviceType.Model != 255 && (int)_FilterViewModel.SelectedDeviceType.Model != ecg.DeviceType) ||
                (!ecg.IsExtended &&
                !string.IsNullOrEmpty(this._FilterViewModel.SelectedDeviceType.Description) &&
                this._FilterViewModel.SelectedDeviceType.Description != ecg.Description)
                )
            {
                return false;
            }

            return true;
        }

        protected bool IsDeviceEqual(Point ecg1, Point ecg2)
        {
            return ecg1.Equals(ecg2);
        }

        #endregion

        #region Events Handling
        private void OnControllerFilterUpdated()
        {
            this.StartApplyFilter();
        }
        #endregion
    }
}
