/*
 * Holds what a user enters to create a new database: server, database name, target folder, and
 * either integrated security or a username and password. These are change-notifying properties
 * bound to a modal view. A caller opens the view with ShowDialog, which first records whether a
 * server connection is needed. The select-folder command runs a folder picker and writes the
 * chosen path back into NewDatabaseFilePath, and the cancel command hides the view.
 * ValidateUserInput checks the server and database names and reports the first problem through the
 * message service.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Lorsalix.App.UI.WPF.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class CreateDatabaseParamViewModel : ActivatableViewModel<ICreateDatabaseParamView>, IHelpContextSensitiveViewModel
    {

        #region Fields
        private string _ServerName;
        private string _NewDatabaseName;
        private string _NewDatabaseFilePath;
        private bool _IsIntegratedSecurity;
        private string _Username;
        private string _Password;
        private bool _IsServerConnectionNeeded;
        private ICommand _CreateCommand;
        private ICommand _SelectFolderCommand;
        private ICommand _CancelCommand;

        #endregion

        #region Constructors
        [ImportingConstructor]
        public CreateDatabaseParamViewModel(ICreateDatabaseParamView view)
            : base(view)
        {
        }
        #endregion

        #region IHelpContextSensitiveViewModel Members

        /// <summary>
        /// Returns a fixed help context id for this dialog; the value does not depend on any state.
        /// </summary>
        public int HelpContextId
        {
            get
            {
                return 20471;
            }
        }

        #endregion

        #region Properties

        public string ServerName
        {
            get
            {
                return _ServerName;
            }
            set
            {
                // Each setter raises PropertyChanged only when the value actually changes, so
                // assigning the same text again does not refresh bindings; every property in this
                // class follows that pattern.
                if (_ServerName != value)
                {
                    _ServerName = value;
                    RaisePropertyChanged(() => ServerName);
                }
            }
        }

        public string NewDatabaseName
        {
            get
            {
                return _NewDatabaseName;
            }
            set
            {
                if (_NewDatabaseName != value)
                {
                    _NewDatabaseName = value;
                    RaisePropertyChanged(() => NewDatabaseName);
                }
            }
        }

        public string NewDatabaseFilePath
        {
            get
            {
                return _NewDatabaseFilePath;
            }
            set
            {
                if (_NewDatabaseFilePath != value)
                {
                    _NewDatabaseFilePath = value;
                    RaisePropertyChanged(() => NewDatabaseFilePath);
                }
            }
        }


        public bool IsIntegratedSecurity
        {
            get
            {
                return _IsIntegratedSecurity;
            }
            set
            {
                if (_IsIntegratedSecurity != value)
                {
                    _IsIntegratedSecurity = value;
                    RaisePropertyChanged(() => IsIntegratedSecurity);
                }
            }
        }

        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                if (_Username != value)
                {
                    _Username = value;
                    RaisePropertyChanged(() => Username);
                }
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                if (_Password != value)
                {
                    _Password = value;
                    RaisePropertyChanged(() => Password);
                }
            }
        }

        /// <summary>
        /// Holds the flag passed to the latest ShowDialog call.
        /// </summary>
        public bool IsServerConnectionNeeded
        {
            get
            {
                return _IsServerConnectionNeeded;
            }
            set
            {
                if (_IsServerConnectionNeeded != value)
                {
                    _IsServerConnectionNeeded = value;
                    RaisePropertyChanged(() => IsServerConnectionNeeded);
                }
            }
        }

        /// <summary>
        /// WireCommands does not assign CreateCommand, so it stays null until a caller sets it
        /// through this setter, which also notifies the view.
        /// </summary>
        public ICommand CreateCommand
        {
            get
            {
                return _CreateCommand;
            }
            set
            {
                if (_CreateCommand != value)
                {
                    _CreateCommand = value;
                    RaisePropertyChanged(() => CreateCommand);
                }
            }
        }

        public ICommand SelectFolderCommand
        {
            get
            {
                return _SelectFolderCommand;
            }
            set
            {
                if (_SelectFolderCommand != value)
                {
                    _SelectFolderCommand = value;
                    RaisePropertyChanged(() => SelectFolderCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return _CancelCommand;
            }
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

        #region API

        /// <summary>
        /// Assigns the backing fields directly instead of going through the setters, so no
        /// PropertyChanged is raised for these two commands here.
        /// </summary>
        protected override void WireCommands()
        {
            _SelectFolderCommand = new DelegateCommand(this.ShowSelectFolderDialog);
            _CancelCommand = new DelegateCommand(this.Hide);
        }

        void ShowSelectFolderDialog()
        {
            // The picker opens at the current path, and only a successful selection overwrites
            // NewDatabaseFilePath, so cancelling keeps the previous folder.
            FileSelectionResult fileSelection = FileSelectionServiceHelper.DefaultService.ShowFolderSelection(this.NewDatabaseFilePath);

            if (fileSelection.SelectionSuccessful)
            {
                this.NewDatabaseFilePath = fileSelection.SelectedPath;
            }
        }

        public void ShowDialog(object owner, bool isServerConnectionNeeded)
        {
            // The flag is set before the modal view opens so its bindings already see the value
            // for this showing.
            this.IsServerConnectionNeeded = isServerConnectionNeeded;
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            this.ViewCore.Hide();
        }

        /// <summary>
        /// Checks the server name first, then the database name, and stops at the first failure
        /// with a single error message. Trim makes whitespace-only input such as "  " count as
        /// empty. The folder path and credentials are not checked here.
        /// </summary>
        public bool ValidateUserInput()
        {
            if (_ServerName.Trim().Equals(string.Empty))
            {
                MessageServiceHelper.DefaultService.ShowError("Server Name can not be empty.");
                return false;
            }

            if (_NewDatabaseName.Trim().Equals(string.Empty))
            {
                MessageServiceHelper.DefaultService.ShowError("Database Name can not be empty.");
                return false;
            }

            return true;
        }
        #endregion
    }
}
