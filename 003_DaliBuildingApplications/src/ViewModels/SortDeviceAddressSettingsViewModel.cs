/*
 * Holds the choices made before an address sort starts: sort everything from the lowest address,
 * or start from a user-chosen address. The owning prompt fills in the address bounds and assigns
 * the Start and Cancel commands. This view model only stores the values and raises change
 * notifications.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Waf.Applications;
using System.Waf.Foundation;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Dali.Common;
using Lorsalix.App.UI.WPF.Common;
using Dali.Logic;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SortDeviceAddressSettingsViewModel : ViewModel<ISortDeviceAddressSettingsView>
    {
        #region FIELDS
        private ICommand _StartCommand;
        private ICommand _CancelCommand;

        private bool _IsSortAll;
        private int _StartAddress;
        private int _MinimumStartAddress;
        #endregion

        #region CONSTRUCTOR
        [ImportingConstructor]
        public SortDeviceAddressSettingsViewModel(ISortDeviceAddressSettingsView view)
            : base(view) 
        {
            // Sorting everything is the default choice, so the prompt uses MinimumStartAddress
            // unless the user turns this off.
            _IsSortAll = true;
        }
        #endregion

        #region PROPERTY

        public bool IsSortAll
        {
            get { return _IsSortAll; }
            set
            {
                if (_IsSortAll != value)
                {
                    _IsSortAll = value;
                    RaisePropertyChanged(() => IsSortAll);
                }
            }
        }

        /// <summary>
        /// The prompt sets this to the lowest device address each time it opens. It is read only
        /// when IsSortAll is false.
        /// </summary>
        public int StartAddress
        {
            get { return _StartAddress; }
            set
            {
                if (_StartAddress != value)
                {
                    _StartAddress = value;
                    RaisePropertyChanged(() => StartAddress);
                }
            }
        }

        /// <summary>
        /// The lowest current device address. It is also the start address used when IsSortAll is
        /// true.
        /// </summary>
        public int MinimumStartAddress
        {
            get { return _MinimumStartAddress; }
            set
            {
                if (_MinimumStartAddress != value)
                {
                    _MinimumStartAddress = value;
                    RaisePropertyChanged(() => MinimumStartAddress);
                }
            }
        }

        /// <summary>
        /// Assigned by the owning prompt rather than wired here, so Start runs the prompt's own
        /// sorting logic.
        /// </summary>
        public ICommand StartCommand
        {
            get { return _StartCommand; }
            set
            {
                if (_StartCommand != value)
                {
                    _StartCommand = value;
                    RaisePropertyChanged(() => StartCommand);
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

        /// <summary>
        /// Read from the main view model on every access instead of being stored.
        /// </summary>
        public ICommand ViewHelpCommand
        {
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }
        #endregion
    }
}
