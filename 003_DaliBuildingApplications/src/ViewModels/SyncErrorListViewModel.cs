/*
 * Backs a dialog that lists sync errors under a title: the caller fills Title and ErrorDetails,
 * opens it with ShowDialog, and CloseCommand hides the view again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Dali.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SyncErrorListViewModel : ViewModel<ISyncErrorListView>
    {
        private string _Title;
        private IList<SyncErrorInfo> _ErrorDetails;

        private ICommand _CloseCommand;

        [ImportingConstructor]
        public SyncErrorListViewModel(ISyncErrorListView view) : base(view)
        {
            // Runs in the constructor so CloseCommand is set before the view binds to it; the
            // field is written directly, so no change notification is raised.
            this.WireCommands();
        }

        public string Title
        {
            get { return this._Title; }
            set
            {
                if (this._Title != value)
                {
                    this._Title = value;
                    this.RaisePropertyChanged(() => this.Title);
                }
            }
        }

        public IList<SyncErrorInfo> ErrorDetails
        {
            get { return this._ErrorDetails; }
            set
            {
                if (this._ErrorDetails != value)
                {
                    this._ErrorDetails = value;
                    this.RaisePropertyChanged(() => this.ErrorDetails);
                }
            }
        }

        public ICommand CloseCommand
        {
            get { return this._CloseCommand; }
            set
            {
                if (this._CloseCommand != value)
                {
                    this._CloseCommand = value;
                    this.RaisePropertyChanged(() => this.CloseCommand);
                }
            }
        }

        protected void WireCommands()
        {
            this._CloseCommand = new DelegateCommand(this.Hide);
        }

        /// <summary>
        /// The owner is passed straight to the view, which decides how the dialog is placed over
        /// it.
        /// </summary>
        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            this.ViewCore.Hide();
        }
    }
}
