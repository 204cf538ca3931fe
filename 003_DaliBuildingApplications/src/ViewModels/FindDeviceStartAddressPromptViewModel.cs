/*
 * Holds the state behind a modal prompt for a start address and a minimum start address, both
 * exposed as change-notifying properties for the view to bind. ShowDialog sets a temporary help
 * context before it shows the view, and Hide clears that context before it hides the view, so the
 * two calls belong together. The cancel command goes through Hide, so closing with it also
 * restores the help context.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.UI.WPF.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported to MEF and built through the importing constructor, which receives the view that
    /// this model drives through ViewCore.
    /// </summary>
    [Export]
    public class FindDeviceStartAddressPromptViewModel : ViewModel<IFindDeviceStartAddressPromptView>, IHelpContextSensitiveViewModel
    {
        //--------------
        // Private Attributes
        //--------------
        int _StartAddress;
        int _MinimumStartAddress;
        private ICommand _StartCommand;
        private ICommand _CancelCommand;

        [ImportingConstructor]
        public FindDeviceStartAddressPromptViewModel(IFindDeviceStartAddressPromptView view)
            : base(view)
        {
            // Runs in the constructor so CancelCommand is already set when a binding first reads
            // it; WireCommands assigns the field directly and raises no change notification.
            WireCommands();
        }

        public int HelpContextId
        {
            // Fixed id that ShowDialog pushes as the temporary help context while the prompt is
            // open.
            get { return 21382; }
        }

        //--------------
        // Properties
        //--------------
        public int StartAddress
        {
            get { return _StartAddress; }
            set
            {
                // Change notification fires only when the value differs, so setting the same
                // address again raises nothing.
                if (_StartAddress != value)
                {
                    _StartAddress = value;
                    RaisePropertyChanged(() => StartAddress);
                }
            }
        }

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

        public ICommand ViewHelpCommand
        {
            // Read through on every get, so the dialog uses the main view model's current help
            // command rather than one of its own.
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        //--------------
        // Methods
        //--------------
        protected void WireCommands()
        {
            _CancelCommand = new AppDelegateCommand(Hide);
        }

        public void ShowDialog(object owner)
        {
            // Set before the view is shown so help asked for during the dialog uses this context;
            // Hide clears it again.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }
    }
}
