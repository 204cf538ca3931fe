using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// View model that provides command to control repeater network value information
    /// </summary>
    [Export]
    public class NVListViewModel : CommsActivatableViewModel<INVListView>
    {
        #region Declaration(s)
        private AsyncObservableCollection<NetworkValue> _NVs = new AsyncObservableCollection<NetworkValue>();
        private AsyncObservableCollection<NetworkValue> _SelectedNVs;
        private NetworkValue _SelectedNV;
        private NVSettingsViewModel _NVSettingsViewModel;

        private ICommand _EditSettingCommand;
        private ICommand _DisableCommand;
        private ICommand _SetLocationCommand;
        private ICommand _SelectedItemsChangedCommand;

        #endregion Declaration(s)

        #region Constructor

        [ImportingConstructor]
        public NVListViewModel(INVListView view)
            : base(view)
        {
            _NVSettingsViewModel = ViewModelFactory.DefaultFactory.Get<NVSettingsViewModel>();
            // Initialize this before wire commands
            _SelectedNVs = new AsyncObservableCollection<NetworkValue>();
        }
        #endregion Constructor

        /// <summary>
        /// Gets the ID for the pop-up help view associated with this view.
        /// </summary>
        public override int HelpContextId
        {
            get { return 20563; }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the edit setting command.
        /// </summary>
        /// <value>The edit setting command.</value>
        public ICommand EditSettingCommand
        {
            get { return _EditSettingCommand; }
            set
            {
                if (_EditSettingCommand != value)
                {
                    _EditSettingCommand = value;
                    RaisePropertyChanged(() => EditSettingCommand);
                }
            }
        }

        public ICommand DisableCommand
        {
            get { return _DisableCommand; }
            set
            {
                if( _DisableCommand != value)
                {
                    _DisableCommand = value;
                    RaisePropertyChanged(() => DisableCommand);
                }
            }
        }

        public AsyncObservableCollection<NetworkValue> NVs
        {
            get { return _NVs; }
            set
            {
                if (_NVs != value)
                {
                    _NVs = value;
                    RaisePropertyChanged(() => NVs);
                    // ViewId is only updated when a controller is already selected. Otherwise it
                    // keeps its previous value.
                    if (_SelectedController != null)
                    {
                        ViewId = string.Format("{0}/ALLNVS", _SelectedController.IdentificationId);
                    }
                }
            }
        }

        public NetworkValue SelectedNV
        {
            get { return _SelectedNV; }
            set
            {
                if (_SelectedNV != value)
                {
                    _SelectedNV = value;
                    RaisePropertyChanged(() => SelectedNV);
                    UpdateCommandsState();
                }
            }
        }

        /// <summary>
        /// Gets or Sets the set location command
        /// </summary>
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

        /// <summary>
        /// Gets or sets a command to execute when the multi-selection changes
        /// </summary>
        public ICommand SelectedItemsChangedCommand
        {
            get { return _SelectedItemsChangedCommand; }
            set
            {
                if (_SelectedItemsChangedCommand != value)
                {
                    _SelectedItemsChangedCommand = value;
                    RaisePropertyChanged(() => SelectedItemsChangedCommand);
                }
            }
        }
        #endregion Properties

        #region Command Definitions

        /// <summary>
        /// Virtual method to set commands
        /// </summary>
        protected override void WireCommands()
        {
            _EditSettingCommand = new DelegateCommand(EditNVSettings, CanEditNVSettings);
            _SetLocationCommand = new DelegateCommand(SetLocation, CanEditNVSettings);
            _SelectedItemsChangedCommand = new DelegateCommand(SelectedItemsChanged);
        }

        #endregion Command Definitions

        /// <summary>
        /// Private method to update the state of command
        /// </summary>
        private void UpdateCommandsState()
        {
            // The edit and set location commands share the same condition and are both re-queried.
            CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);
            CommandHelper.RaiseCanExecuteChanged(_SetLocationCommand);
        }

        #region Command Implementation(s)

        /// <summary>
        /// Command to edit the selected repeater setting
        /// </summary>
        private void EditNVSettings()
        {
            if (SelectedNV != null && _NVSettingsViewModel != null)
            {
                // The settings view model gets a DataModel wrapper around the NV, not the list
                // item itself.
                _NVSettingsViewModel.UpdateData(SelectedController, new DataModel<NetworkValue>(SelectedNV));

                Activate(_NVSettingsViewModel);
            }
        }

        /// <summary>
        /// Command to determine if the NV settings can be edited
        /// </summary>
        /// <returns>True if the selected NV is not null</returns>
        private bool CanEditNVSettings()
        {
            return SelectedNV != null;
        }

        public void SetLocation()
        {
            SetLocationViewModel vm = ViewModelFactory.DefaultFactory.Get<SetLocationViewModel>();

            if (vm != null && _SelectedNV != null)
            {
                // Queries unique locations of devices from the database
                var locationList = NetworkValue.GetUniqueLocations(_SelectedNV.SiteId, _SelectedNV.ControllerId);
                
                // Location is applied to every multi-selected NV, while the starting location and
                // the site and controller for the lookup come from the single SelectedNV only.
                vm.SelectedItems = _SelectedNVs.ToList<ILocatable>();
                vm.Reset(locationList, _SelectedNV.Location);

                var owner = ViewModelFactory.DefaultFactory.MainView;

                // Show Modal
                vm.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Command to determine if multi-select event has occurred
        /// </summary>
        /// <param name="param">The parameter</param>
        private void SelectedItemsChanged(object param)
        {
            IList selectedNVs = param as IList;
            if (selectedNVs != null)
            {
                // Throws InvalidCastException if the view passes items that are not NetworkValue.
                IList<NetworkValue> nvList = selectedNVs.Cast<NetworkValue>().ToList();

                // The collection is refilled in place, not replaced, so any holder of its
                // reference sees the new selection. A parameter that is not an IList is ignored.
                _SelectedNVs.Clear();

                foreach (var nv in nvList)
                {
                    _SelectedNVs.Add(nv);
                }
                UpdateCommandsState();
            }
        }
        #endregion Command Implementation(s)

        #region Protected Methods
        /// <summary>
        /// Method to determine if any NV is selected
        /// </summary>
        /// <returns>True if a network value is selected</returns>
        protected bool IsAnySelected()
        {
            return _SelectedNV != null;
        }
        #endregion Protected Methods

    }

}
