/*
 * Drives a dialog for changing a device address in one of three modes: moving a device, replacing
 * it with an unaddressed device, or swapping only the address. RefreshText derives the title,
 * message, labels, submit caption and source-address flag from Mode. It runs in the constructor
 * and again each time ShowDialog opens the view, so Mode has to be set before ShowDialog for the
 * text to match. ShowDialog sets a temporary help context id and Hide clears it, so the two calls
 * are paired. WireCommands creates only the cancel command, which calls Hide. Each NewAddress
 * change raises CanExecuteChanged for the command held in ChangeCommand.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class ChangeDeviceAddressViewModel : ActivatableViewModel<IChangeDeviceAddressView>, IHelpContextSensitiveViewModel
    {
        private ChangeDeviceAddressMode _Mode;
        private string _Title;
        private string _MessageText;
        private string _SourceText;
        private string _PromptText;
        private string _SubmitText;
        private bool _IsSourceNeeded;
        private Dali.Data.Device _SelectedECD;
        private byte _CurrentAddress;
        private byte _NewAddress;
        private DaliLine _LineType;
        private bool _IsExtended;
        private ICommand _ChangeCommand;
        private ICommand _CancelCommand;
        
        [ImportingConstructor]
        public ChangeDeviceAddressViewModel(IChangeDeviceAddressView view)
            : base(view)
        {
            // This gives text for the default value of the Mode field before any caller sets Mode.
            RefreshText();
        }

        public int HelpContextId
        {
            get { return 21384; }
        }

        #region public properties - Commands, DataModel,...
        /// <summary>
        /// Setting Mode does not refresh the captions by itself; they change only when RefreshText
        /// next runs, which happens inside ShowDialog.
        /// </summary>
        public ChangeDeviceAddressMode Mode
        {
            get { return _Mode; }
            set
            {
                if (_Mode != value)
                {
                    _Mode = value;
                    RaisePropertyChanged(() => Mode);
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

        public string MessageText
        {
            get { return _MessageText; }
            set
            {
                if (_MessageText != value)
                {
                    _MessageText = value;
                    RaisePropertyChanged(() => MessageText);
                }
            }
        }

        public string SourceText
        {
            get { return _SourceText; }
            set
            {
                if (_SourceText != value)
                {
                    _SourceText = value;
                    RaisePropertyChanged(() => SourceText);
                }
            }
        }

        public string PromptText
        {
            get { return _PromptText; }
            set
            {
                if (_PromptText != value)
                {
                    _PromptText = value;
                    RaisePropertyChanged(() => PromptText);
                }
            }
        }

        public bool IsSourceNeeded
        {
            get { return _IsSourceNeeded; }
            set
            {
                if (_IsSourceNeeded != value)
                {
                    _IsSourceNeeded = value;
                    RaisePropertyChanged(() => IsSourceNeeded);
                }
            }
        }

        public string SubmitText
        {
            get { return _SubmitText; }
            set
            {
                if (_SubmitText != value)
                {
                    _SubmitText = value;
                    RaisePropertyChanged(() => SubmitText);
                }
            }
        }

        public Dali.Data.Device SelectedECD
        {
            get { return _SelectedECD; }
            set
            {
                if (_SelectedECD != value)
                {
                    _SelectedECD = value;
                    RaisePropertyChanged(() => SelectedECD);
                }
            }
        }

        public byte CurrentAddress
        {
            get { return _CurrentAddress; }
            set
            {
                if (_CurrentAddress != value)
                {
                    _CurrentAddress = value;
                    RaisePropertyChanged(() => CurrentAddress);
                }
            }
        }

        public byte NewAddress
        {
            get { return _NewAddress; }
            set
            {
                if (_NewAddress != value)
                {
                    _NewAddress = value;
                    RaisePropertyChanged(() => NewAddress);
                    // Each NewAddress change raises CanExecuteChanged for the command in
                    // _ChangeCommand. A command whose enabled state depends on the address, like
                    // the check in CanChange, is then queried again.
                    CommandHelper.RaiseCanExecuteChanged(_ChangeCommand);
                }
            }
        }

        public DaliLine LineType
        {
            get { return _LineType; }
            set
            {
                if (_LineType != value)
                {
                    _LineType = value;
                    RaisePropertyChanged(() => LineType);
                }
            }
        }

        public bool IsExtended
        {
            get { return _IsExtended; }
            set
            {
                if (_IsExtended != value)
                {
                    _IsExtended = value;
                    RaisePropertyChanged(() => IsExtended);
                }
            }
        }

        public ICommand ChangeCommand
        {
            get { return _ChangeCommand; }
            set
            {
                if (_ChangeCommand != value)
                {
                    _ChangeCommand = value;
                    RaisePropertyChanged(() => ChangeCommand);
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
        /// Hands back the main view model's help command rather than holding one of its own, so it
        /// is read from the factory's current main instance on every get.
        /// </summary>
        public ICommand ViewHelpCommand
        {
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The help context is set first so that help opened while the dialog is up points at this
        /// dialog. The text is then refreshed for the current Mode, and owner is passed to the
        /// view's ShowDialog.
        /// </summary>
        public void ShowDialog(object owner)
        {
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            RefreshText();
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Hide is also the action behind CancelCommand.
        /// </summary>
        public void Hide()
        {
            // Ensure to clear temporary context Id when hiding dialog.
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }
        #endregion

        #region private methods - Private

        protected override void WireCommands()
        {
            // Only the cancel command is created here. It routes to Hide, so cancelling also
            // clears the temporary help context.
            _CancelCommand = new DelegateCommand(Hide);
        }

        protected void Change()
        {
        }

        /// <summary>
        /// True only when the two addresses differ. For example, current 5 and new 5 gives false,
        /// while current 5 and new 7 gives true.
        /// </summary>
        protected bool CanChange()
        {
            return CurrentAddress != NewAddress;
        }

        /// <summary>
        /// If Mode matches none of the three cases, all text stays as it was except SubmitText,
        /// which is reset to the current Title.
        /// </summary>
        protected void RefreshText()
        {
            switch (Mode)
            {
                case ChangeDeviceAddressMode.MoveDevice:
                    Title = "Move Device";
                    MessageText = "Move or swap a device to another address.";
                    SourceText = "Current Address:";
                    PromptText = "New Address:";
                    IsSourceNeeded = true;
                    break;
                case ChangeDeviceAddressMode.ReplaceDevice:
                    Title = "Replace Device";
                    MessageText = "Replace a device with a new unaddressed device.";
                    // ReplaceDevice does not touch SourceText, so any earlier source label stays
                    // in place while IsSourceNeeded is set to false.
                    PromptText = "New Address:";
                    IsSourceNeeded = false;
                    break;
                case ChangeDeviceAddressMode.SwapAddressOnly:
                    Title = "Swap Address ONLY";
                    MessageText = "Swap ONLY the address of a device with another device, leave the database configuration as it is.";
                    SourceText = "Source Address:";
                    PromptText = "Destination Address:";
                    IsSourceNeeded = true;
                    break;
            }
            // Runs after the switch in every case, so the submit caption always reads the same as
            // the dialog title.
            SubmitText = Title;
        }
        #endregion
    }
}
