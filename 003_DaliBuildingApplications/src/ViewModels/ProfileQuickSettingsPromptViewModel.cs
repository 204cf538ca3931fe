/*
 * Wraps the profile quick settings view model in a modal dialog with its own help context and
 * close command. Initialise fetches the inner view model from the factory on first use only. It
 * passes the prompt's ActivateProfileCommand and QueryProfileCommand to that view model and
 * creates CloseCommand. Because the commands are copied once, they must be assigned on this prompt
 * before the first ShowDialog. Hide clears the temporary help context that ShowDialog set.
 * SetCurrentProfileText forwards text to the inner view model once it exists.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;
using System.Waf.Applications;
using System.Waf.Foundation;
using Lorsalix.App.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class ProfileQuickSettingsPromptViewModel : ViewModel<IProfileQuickSettingsPromptView>, IProgressTrackable, IHelpContextSensitiveViewModel
    {
        [ImportingConstructor]
        public ProfileQuickSettingsPromptViewModel(IProfileQuickSettingsPromptView view)
            : base(view)
        {
        }

        private string _Title;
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

        public bool IsBusy { get; protected set; }

        /// <summary>
        /// Unlike the inner view model, this property has a public setter, so owners can assign the
        /// progress status directly.
        /// </summary>
        public IProgressStatus CurrentProgressStatus { get; set; }

        public int HelpContextId
        {
            get { return 20831; }
        }

        private ICommand _StopTaskCommand;
        public ICommand StopTaskCommand
        {
            get { return _StopTaskCommand; }
            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }
        }

        public ICommand ViewHelpCommand
        {
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        private ICommand _ActivateProfileCommand;
        public ICommand ActivateProfileCommand
        {
            get { return _ActivateProfileCommand; }
            set
            {
                if (_ActivateProfileCommand != value)
                {
                    _ActivateProfileCommand = value;
                    RaisePropertyChanged(() => ActivateProfileCommand);
                }
            }
        }

        private ICommand _QueryProfileCommand;
        public ICommand QueryProfileCommand
        {
            get { return _QueryProfileCommand; }
            set
            {
                if (_QueryProfileCommand != value)
                {
                    _QueryProfileCommand = value;
                    RaisePropertyChanged(() => QueryProfileCommand);
                }
            }
        }

        private ICommand _CloseCommand;
        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

        private ProfileQuickSettingsViewModel _ProfileQuickSettings;
        public ProfileQuickSettingsViewModel ProfileQuickSettings
        {
            get { return _ProfileQuickSettings; }
            set
            {
                if (_ProfileQuickSettings != value)
                {
                    _ProfileQuickSettings = value;
                    RaisePropertyChanged(() => ProfileQuickSettings);
                }
            }
        }

        protected void Initialise()
        {
            // Runs its body only once. Later changes to this prompt's activation or query commands
            // are not forwarded to the inner view model.
            if (_ProfileQuickSettings == null)
            {
                _ProfileQuickSettings = ViewModelFactory.DefaultFactory.Get<ProfileQuickSettingsViewModel>();

                // reuse the top level profile activation commands
                _ProfileQuickSettings.ActivateProfileCommand = _ActivateProfileCommand;
                _ProfileQuickSettings.QueryProfileCommand = _QueryProfileCommand;
                // The backing field was assigned directly, so the notification is raised here by
                // hand.
                RaisePropertyChanged(() => ProfileQuickSettings);

                // Assigned through the property so the close button binding is notified.
                CloseCommand = new DelegateCommand(Hide);
            }
        }

        public void ShowDialog(object owner)
        {
            Initialise();
            // Uses this dialog's HelpContextId, 20831, while it is open.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            // Clears the help context before hiding, so the default context applies again
            // afterwards.
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }

        public void SetCurrentProfileText(string text)
        {
            // Before the first ShowDialog the inner view model does not exist, so the text is
            // dropped rather than stored.
            if (_ProfileQuickSettings != null)
            {
                _ProfileQuickSettings.CurrentProfileText = text;
            }
        }
    }
}
