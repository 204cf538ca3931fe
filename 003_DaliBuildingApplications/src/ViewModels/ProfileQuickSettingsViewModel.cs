/*
 * Holds the bindable state for the profile quick settings view: the activate, query and stop
 * commands and the text naming the current profile. It performs no actions of its own. Its
 * commands come from outside: the prompt view model assigns ActivateProfileCommand and
 * QueryProfileCommand when it initialises, and its SetCurrentProfileText sets CurrentProfileText.
 * Each setter raises a change notification only when the value differs.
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
    public class ProfileQuickSettingsViewModel : ViewModel<IProfileQuickSettingsView>, IProgressTrackable
    {
        [ImportingConstructor]
        public ProfileQuickSettingsViewModel(IProfileQuickSettingsView view)
            : base(view)
        {
        }

        /// <summary>
        /// Both of these properties have protected setters, so only this class or a subclass can
        /// change them.
        /// </summary>
        public bool IsBusy { get; protected set; }

        public IProgressStatus CurrentProgressStatus { get; protected set; }

        private ICommand _ActivateProfileCommand;
        /// <summary>
        /// The prompt view model assigns this from its own command when it initialises, so both
        /// views trigger the same action.
        /// </summary>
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

        private string _CurrentProfileText;
        /// <summary>
        /// Written by the prompt's SetCurrentProfileText; an identical string raises no
        /// notification.
        /// </summary>
        public string CurrentProfileText
        {
            get { return _CurrentProfileText; }
            set
            {
                if (_CurrentProfileText != value)
                {
                    _CurrentProfileText = value;
                    RaisePropertyChanged(() => CurrentProfileText);
                }
            }
        }
    }
}
