/*
 * Holds the texts, current value, bounds and commands for a modal prompt that asks for a whole
 * number. Each property setter compares with the stored value and raises PropertyChanged only on a
 * real change, so the bound view is not notified for repeated writes. A caller sets the properties
 * and commands, calls ShowDialog, and later calls Hide. No command is created here.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class PromptNumericViewModel : ActivatableViewModel<IPromptNumericView>
    {
        string _Title;

        [ImportingConstructor]
        public PromptNumericViewModel(IPromptNumericView view)
            : base(view)
        {
        }

        string _PromptMessage;
        string _PromptText;
        /// <summary>
        /// The entered number; nothing in this class limits it to the MinValue to MaxValue range.
        /// </summary>
        int _PromptValue;

        /// <summary>
        /// Bounds offered to the view; both start at 0 and are not checked against each other or
        /// against PromptValue.
        /// </summary>
        int _MaxValue;
        int _MinValue;

        string _SubmitText;

        ICommand _OkCommand;
        ICommand _CancelCommand;

        public string Title
        {
            get { return _Title; }
            set
            {
                // String comparison is by value, so setting an equal string raises no
                // notification.
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string PromptMessage
        {
            get { return _PromptMessage; }
            set
            {
                if (_PromptMessage != value)
                {
                    _PromptMessage = value;
                    RaisePropertyChanged(() => PromptMessage);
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

        public int PromptValue
        {
            get { return _PromptValue; }
            set
            {
                // Plain int equality, so writing the same number twice is silent; e.g. from 0,
                // setting 5 raises once and setting 5 again raises nothing.
                if (_PromptValue != value)
                {
                    _PromptValue = value;
                    RaisePropertyChanged(() => PromptValue);
                }
            }
        }

        public int MaxValue
        {
            get { return _MaxValue; }
            set
            {
                if (_MaxValue != value)
                {
                    _MaxValue = value;
                    RaisePropertyChanged(() => MaxValue);
                }
            }
        }

        public int MinValue
        {
            get { return _MinValue; }
            set
            {
                if (_MinValue != value)
                {
                    _MinValue = value;
                    RaisePropertyChanged(() => MinValue);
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

        public ICommand OkCommand
        {
            get { return _OkCommand; }
            set
            {
                // Commands compare by reference; the caller supplies them through these setters
                // because WireCommands below creates none.
                if (_OkCommand != value)
                {
                    _OkCommand = value;
                    RaisePropertyChanged(() => OkCommand);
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
        
        protected override void WireCommands()
        {
        }

        #region UI Interaction

        public void ShowDialog(object owner)
        {
            // Passes owner straight to the view; unlike the profile settings dialog, no help
            // context is pushed here.
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            // Hides the view without touching any help context or command state.
            ViewCore.Hide();
        }

        #endregion
    }
}
