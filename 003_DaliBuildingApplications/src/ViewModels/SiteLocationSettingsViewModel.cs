/*
 * Hosts a SettingsViewModel as an editor for one site's location and time settings rather than a
 * single controller's. Each activation reloads the site's stored LocationSettings, turns them into
 * an offline placeholder ControllerInfo and hands that to the inner editor as its selected
 * controller. Saving runs on a background task: the edited values are written to the site's
 * LocationSettings, then copied into every controller of the site and saved one by one, and
 * finally the view is closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;
using Dali.Common;
using Dali.Data;
using System.Threading.Tasks;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SiteLocationSettingsViewModel : CommsActivatableViewModel<ISiteLocationSettingsView>
    {
        #region Private Members

        /// <summary>
        /// Site being edited; RefreshCurrentLocationSettings looks the settings up by this id, so
        /// it needs to be set before activation.
        /// </summary>
        private int _SiteId;

        private LocationSettings _SelectedLocationSettings;

        /// <summary>
        /// Inner editor whose bindable fields are the source of the saved values; it is created on
        /// first activation.
        /// </summary>
        private SettingsViewModel _LocationSettingsViewModel;

        #endregion

        #region Command Members

        private ICommand _SaveLocationCommand;

        private ICommand _CancelCommand;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public SiteLocationSettingsViewModel(ISiteLocationSettingsView view)
            : base(view)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Changing the site also moves ViewId to the site's tree-view key from
        /// SiteTreeViewItem.GenerateKey.
        /// </summary>
        public int SiteId
        {
            get { return _SiteId; }
            set
            {
                if (_SiteId != value)
                {
                    _SiteId = value;

                    RaisePropertyChanged(() => SiteId);

                    ViewId = SiteTreeViewItem.GenerateKey(_SiteId);
                }
            }
        }

        public SettingsViewModel LocationSettingsViewModel
        {
            get { return _LocationSettingsViewModel; }
            set
            {
                if (_LocationSettingsViewModel != value)
                {
                    _LocationSettingsViewModel = value;
                    RaisePropertyChanged(() => LocationSettingsViewModel);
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

        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates the editor once, editable and without clock sync. On every activation it then
        /// reloads the site's settings and passes the placeholder controller to the editor before
        /// the base activation runs.
        /// </summary>
        public override void PreActivate()
        {
            if (_LocationSettingsViewModel == null)
            {
                LocationSettingsViewModel = ViewModelFactory.DefaultFactory.Get<SettingsViewModel>();
                LocationSettingsViewModel.IsEditable = true;
                LocationSettingsViewModel.IsClockSyncable = false;
            }

            RefreshCurrentLocationSettings();

            LocationSettingsViewModel.SelectedController = _SelectedController;

            base.PreActivate();
        }

        protected override void WireCommands()
        {
            _SaveLocationCommand = new DelegateCommand(SaveLocation);
            _CancelCommand = new DelegateCommand(Hide);
        }


        public override int HelpContextId
        {
            get { return 20471; }
        }

        /// <summary>
        /// Builds an offline placeholder controller with ControllerId 1 that carries only the
        /// site's location fields, so the controller-based editor can show site values.
        /// </summary>
        protected void RefreshCurrentLocationSettings()
        {
            // Falls back to a new, empty LocationSettings when the site has none, so a later save
            // has an object to fill.
            _SelectedLocationSettings = LocationSettings.FindBySiteId(_SiteId);
            if (_SelectedLocationSettings == null)
            {
                _SelectedLocationSettings = new LocationSettings();
            }

            // Set Controller for selected site
            SelectedController = new ControllerInfo
            {
                SiteId = _SiteId,
                ControllerId = 1,
                IsOffline = true,
                Location = _SelectedLocationSettings.Location,
                Longitude = _SelectedLocationSettings.Longitude,
                Latitude = _SelectedLocationSettings.Latitude,
                TimeBias = _SelectedLocationSettings.TimeBias,
                StandardText = _SelectedLocationSettings.StandardText,
                SummerText = _SelectedLocationSettings.SummerText
            };
        }

        /// <summary>
        /// Returns at once; the save itself runs on a background task.
        /// </summary>
        protected void SaveLocation()
        {
            Task.Factory.StartNew(DoSaveLocation);
        }

        /// <summary>
        /// Does nothing unless the inner editor reports an edit. Settings are saved before the
        /// controllers, so an error part way through leaves the settings and any controllers
        /// already saved holding the new values, and the view stays open with the error shown.
        /// </summary>
        protected void DoSaveLocation()
        {
            if (_LocationSettingsViewModel.IsLocationChanged)
            {
                try
                {
                    CurrentProgressStatus.StartProgressingAuto("Updating location settings..");

                    AppLoggerService.DefaultService.Debug(String.Format("Updating location settings for Site: {0}..", _SiteId));
                    AppLoggerService.DefaultService.Debug(String.Format("New Location: '{0}'.", _LocationSettingsViewModel.LocationText));

                    // Update Site Location Settings
                    double latitude = UtilHelper.Sign(_LocationSettingsViewModel.Latitude, _LocationSettingsViewModel.IsNorth);
                    // Signed coordinates are rebuilt from the editor's magnitudes and North/East
                    // flags, the same way SettingsViewModel does it.
                    double longitude = UtilHelper.Sign(_LocationSettingsViewModel.Longitude, _LocationSettingsViewModel.IsEast);

                    _SelectedLocationSettings.SiteId = _SiteId;
                    _SelectedLocationSettings.Location = _LocationSettingsViewModel.LocationText;
                    _SelectedLocationSettings.StandardText = _LocationSettingsViewModel.NameST;
                    _SelectedLocationSettings.SummerText = _LocationSettingsViewModel.NameDT;
                    _SelectedLocationSettings.Latitude = latitude;
                    _SelectedLocationSettings.Longitude = longitude;
                    _SelectedLocationSettings.TimeBias = _LocationSettingsViewModel.TimeBias;
                    _SelectedLocationSettings.Save();

                    // Update Controllers under the Site
                    IList<ControllerInfo> controllers = ControllerInfo.FindBySite(_SiteId);
                    // Every controller in the site receives the same values as the site settings,
                    // and each is saved separately.
                    foreach (ControllerInfo controller in controllers)
                    {
                        controller.Location = _SelectedLocationSettings.Location;
                        controller.StandardText = _SelectedLocationSettings.StandardText;
                        controller.SummerText = _SelectedLocationSettings.SummerText;
                        controller.Latitude = _SelectedLocationSettings.Latitude;
                        controller.Longitude = _SelectedLocationSettings.Longitude;
                        controller.TimeBias = _SelectedLocationSettings.TimeBias;
                        controller.Save();
                    }

                    CurrentProgressStatus.Complete("Location settings successfully updated.", ActionStatus.Successful);

                    // The view closes only after every save has succeeded.
                    Hide();
                }
                catch (Exception er)
                {
                    AppLoggerService.DefaultService.Error("Error updating Controller's Location.", er);

                    CurrentProgressStatus.Complete("Failed to update location settings.", ActionStatus.Failed);

                    MessageServiceHelper.DefaultService.ShowError("Failed to update location settings.");
                }
            }
        }

        /// <summary>
        /// Closing means deactivating the view; the Cancel command uses this as well.
        /// </summary>
        protected void Hide()
        {
            Deactivate();
        }

        #endregion
    }
}
