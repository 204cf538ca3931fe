/*
 * Drives a modal prompt that shows a message, collects a text answer and records whether the user
 * confirmed. ShowDialog marks the prompt as cancelled and clears the answer before showing. OK
 * clears the cancelled flag and hides the view, while Cancel only hides it. After the dialog
 * returns, a caller reads IsUserCancelled and Answer.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;


namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class UserPromptViewModel : ViewModel<IUserPromptView>
    {
        #region Variables

        protected string _Message;
        protected string _Answer;
        protected string _OKMessage;
        protected ICommand _OKCommand;
        protected ICommand _CancelCommand;

        #endregion


        #region Constructor

        [ImportingConstructor]
        public UserPromptViewModel(IUserPromptView view)
            : base(view)
        {
            // The commands exist as soon as the view model is constructed. OKMessage defaults to
            // "OK" until a caller changes it.
            WireCommands();

            OKMessage = "OK";
        }

        #endregion


        #region Properties

        public string Message
        {
            get { return _Message; }
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }
        public string Answer
        {
            get { return _Answer; }
            set
            {
                if (_Answer != value)
                {
                    _Answer = value;
                    RaisePropertyChanged(() => Answer);
                }
            }
        }
        public string OKMessage
        {
            get { return _OKMessage; }
            set
            {
                if (_OKMessage != value)
                {
                    _OKMessage = value;
                    RaisePropertyChanged(() => OKMessage);
                }
            }
        }

        /// <summary>
        /// Raises no change notification, unlike the other properties.
        /// </summary>
        public bool IsUserCancelled
        {
            get;
            set;
        }

        public ICommand OKCommand
        {
            get { return _OKCommand; }
            set
            {
                if (_OKCommand != value)
                {
                    _OKCommand = value;
                    RaisePropertyChanged(() => OKCommand);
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


        #region Public/Protected Methods

        protected void WireCommands()
        {
            OKCommand = new DelegateCommand(OK);
            CancelCommand = new DelegateCommand(Hide);
        }

        public void ShowDialog(object owner)
        {
            // Starting as cancelled means any path that does not run OK, such as Cancel, leaves
            // this flag true.
            IsUserCancelled = true;

            // Clears the answer, so a value from an earlier showing does not carry over.
            ResetAnswer();

            ViewCore.ShowDialog(owner);
        }
        protected void ResetAnswer()
        {
            Answer = string.Empty;
        }

        protected void OK()
        {
            // The flag is cleared before hiding, so it is already false when the caller resumes
            // after ShowDialog.
            IsUserCancelled = false;

            Hide();
        }
        protected void Hide()
        {
            ViewCore.Hide();
        }

        #endregion
    }
}
