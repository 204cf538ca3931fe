/*
 * Hosts an InputProfileActionViewModel for a group command dialog and records whether the user
 * confirmed it. The constructor builds the nested action editor first, because the Action and
 * LineController setters push their values into it. ShowDialog marks the dialog as cancelled and
 * clears Answer before showing the view. Only OK clears IsUserCancelled, so the caller reads the
 * flag after the dialog closes.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels {
    [Export]
    public class GroupCommandViewModel : ViewModel<IGroupCommandView> {
        private InputProfileActionViewModel _CommandAction;
        private InputProfileAction _Action;
        private string _Answer;
        private ICommand _OKCommand;
        private ICommand _CancelCommand;
        private bool _IsActionAvailable;
        private ControllerInfo _Info;

        [ImportingConstructor]
        public GroupCommandViewModel(IGroupCommandView view)
            : base(view) {
            // Must come before the Action assignment below, because that setter dereferences
            // _CommandAction.
            _CommandAction = ViewModelFactory.DefaultFactory.Get<InputProfileActionViewModel>();
            _CommandAction.ParamNo = 1;
            // A non-null action sets IsActionAvailable to true and becomes the editor's
            // ManagedInputProfileAction.
            Action = new InputProfileAction();
            WireCommands();
        }
        public bool IsActionAvailable {
            get { return _IsActionAvailable; }
            set {
                if (_IsActionAvailable != value) {
                    _IsActionAvailable = value;
                    RaisePropertyChanged(() => IsActionAvailable);
                }
            }
        }
        public ControllerInfo LineController {
            get { return _Info; }
            set {
                if (_Info != value) {
                    _Info = value;
                    // The editor is switched to the new controller before listeners are notified.
                    _CommandAction.ChangeController(_Info);
                    RaisePropertyChanged(() => LineController);
                }
            }
        }
        public string Answer {
            get { return _Answer; }
            set {
                if (_Answer != value) {
                    _Answer = value;
                    RaisePropertyChanged(() => Answer);
                }
            }
        }
        public InputProfileAction Action {
            get { return _Action; }
            set {
                if (_Action != value) {
                    _Action = value;
                    RaisePropertyChanged(() => Action);
                    // Assigning null disables the action, but the editor keeps the previous
                    // action.
                    IsActionAvailable = _Action != null;
                    if (_IsActionAvailable)
                        this._CommandAction.ManagedInputProfileAction = _Action;
                }
            }
        }
        public InputProfileActionViewModel CommandAction {
            get { return _CommandAction; }
            set {
                if (_CommandAction != value) {
                    // The replacement editor is not given the current Action or LineController
                    // here.
                    _CommandAction = value;
                    RaisePropertyChanged(() => CommandAction);
                }
            }
        }
        public ICommand OKCommand {
            get { return _OKCommand; }
            set {
                if (_OKCommand != value) {
                    _OKCommand = value;
                    RaisePropertyChanged(() => OKCommand);
                }
            }
        }
        public ICommand CancelCommand {
            get { return _CancelCommand; }
            set {
                if (_CancelCommand != value) {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }
        /// <summary>
        /// True after a showing unless OK was chosen during it.
        /// </summary>
        public bool IsUserCancelled { get; set; }

        public void ShowDialog(object owner) {
            // Starts as cancelled, so closing the view any way other than OK reports a cancel.
            IsUserCancelled = true;
            ResetAnswer();
            ViewCore.ShowDialog(owner);
        }
        protected void ResetAnswer() {
            Answer = string.Empty;
        }
        protected void OK() {
            IsUserCancelled = false;
            Hide();
        }
        protected void Hide() {
            ViewCore.Hide();
        }
        /// <summary>
        /// Called from the constructor. The fields are written without change notification, and
        /// Cancel only hides the view, which leaves IsUserCancelled true.
        /// </summary>
        protected void WireCommands() {
            _OKCommand = new DelegateCommand(OK);
            _CancelCommand = new DelegateCommand(Hide);
        }
    }
}
