/*
 * Provides the dialog view model for turning legacy mode on or off. It points the help context at
 * this dialog while it is open and restores it when the dialog is hidden. Cancel hides the dialog,
 * and help is delegated to the main view model's command.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Waf.Applications;
    using System.Windows.Input;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;
    using DaliBuilding.Applications.Views;
    using Dali.Data;
    using Dali.Common;
    using Dali.LineControllerPrime;
    using Lorsalix.App.UI.WPF.Helper;

    [Export]
    public class LegacyModeConfigurationViewModel : ViewModel<ILegacyModeConfigurationView>, IHelpContextSensitiveViewModel
    {
        private ICommand _TurnOnLegacyModeCommand;
        private ICommand _TurnOffLegacyModeCommand;
        private ICommand _CancelCommand;

        [ImportingConstructor]
        public LegacyModeConfigurationViewModel(ILegacyModeConfigurationView view)
            : base(view)
        {
            // Cancel goes through this class's Hide, so the temporary help context is cleared
            // along with hiding the view.
            _CancelCommand = new DelegateCommand(() =>
            {
                this.Hide();
            });
        }

        public int HelpContextId
        {
            get { return 21388; }
        }

        /// <summary>
        /// Nothing in this class assigns the on and off commands; they stay null until a caller
        /// sets them through these setters.
        /// </summary>
        public ICommand TurnOnLegacyModeCommand
        {
            get { return _TurnOnLegacyModeCommand; }
            set
            {
                if (_TurnOnLegacyModeCommand != value)
                {
                    _TurnOnLegacyModeCommand = value;
                    RaisePropertyChanged(() => TurnOnLegacyModeCommand);
                }
            }
        }

        public ICommand TurnOffLegacyModeCommand
        {
            get { return _TurnOffLegacyModeCommand; }
            set
            {
                if (_TurnOffLegacyModeCommand != value)
                {
                    _TurnOffLegacyModeCommand = value;
                    RaisePropertyChanged(() => TurnOffLegacyModeCommand);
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
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        public void ShowDialog(object owner)
        {
            // The temporary help context is set before the modal ShowDialog call, so help opened
            // from the dialog shows this dialog's topic.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Hide is declared with new rather than override, so calling Hide through a base-typed
        /// reference skips clearing the help context.
        /// </summary>
        public new void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }
    }
}
