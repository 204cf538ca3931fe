/*
 * Holds the toolbar's bindable state: the current view mode, whether the database is connected,
 * and the commands its buttons run. It creates and runs no command itself. Each command stays null
 * until its owner assigns it through the property. Each setter raises a change notification only
 * when the new value differs, so bindings pick up commands assigned after the toolbar is shown.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The main toolbar: its commands are handed in by the main view model; it holds the view
    /// mode (building or network) the tree shows and whether the database is connected.
    /// </summary>
    [Export]
    public class MainToolbarViewModel : ViewModel<IMainToolbarView>
    {
        #region FIELDS

        /// <summary>
        /// Starts as ViewMode.Network and changes only through CurrentViewMode.
        /// </summary>
        private ViewMode _CurrentViewMode;
        /// <summary>
        /// False until the owner sets IsConnectedToDB; nothing in this class reads it.
        /// </summary>
        private bool _IsConnectedToDB;

        /// <summary>
        /// Every command field is null until it is assigned through its property, so a button bound
        /// to it has nothing to run until then.
        /// </summary>
        private ICommand _ViewHelpCommand;
        private ICommand _FindAllCommand;
        private ICommand _FindWithAlarmCommand;
        private ICommand _FindWithoutAlarmCommand;
        private ICommand _FindByLevelCommand;
        private ICommand _FindByTargetAddressCommand;
        private ICommand _SearchGroupByLocationCommand;
        private ICommand _ExitCommand;
        private ICommand _ShowQuickSearchCommand;
        private ICommand _CreateNewControllerCommand;
        private ICommand _ViewScheduleManagerCommand;

        #endregion

        #region CONSTRUCTOR

        [ImportingConstructor]
        public MainToolbarViewModel(IMainToolbarView view)
            : base(view)
        {
            // The tree starts in network mode.
            _CurrentViewMode = ViewMode.Network;
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Enum values compare by value, so setting the current mode again raises nothing.
        /// </summary>
        public ViewMode CurrentViewMode
        {
            get { return _CurrentViewMode; }
            set
            {
                if (_CurrentViewMode != value)
                {
                    _CurrentViewMode = value;
                    RaisePropertyChanged(() => CurrentViewMode);
                }
            }
        }

        /// <summary>
        /// Setting the same value again raises no notification, so the toolbar hears only real
        /// connection changes.
        /// </summary>
        public bool IsConnectedToDB
        {
            get { return _IsConnectedToDB; }
            set
            {
                if (_IsConnectedToDB != value)
                {
                    _IsConnectedToDB = value;
                    RaisePropertyChanged(() => IsConnectedToDB);
                }
            }
        }

        /// <summary>
        /// Commands compare by reference: assigning the same instance again raises nothing, while a
        /// new instance raises a change even if it does the same thing.
        /// </summary>
        public ICommand ViewHelpCommand
        {
            get { return _ViewHelpCommand; }
            set
            {
                if (_ViewHelpCommand != value)
                {
                    _ViewHelpCommand = value;
                    RaisePropertyChanged(() => ViewHelpCommand);
                }
            }
        }

        /// <summary>
        /// Takes whatever command the owner hands in; this class does not check it against any
        /// discovery state or the database connection.
        /// </summary>
        public ICommand FindAllCommand
        {
            get { return _FindAllCommand; }
            set
            {
                if (_FindAllCommand != value)
                {
                    _FindAllCommand = value;
                    RaisePropertyChanged(() => FindAllCommand);
                }
            }
        }

        public ICommand FindWithAlarmCommand
        {
            get { return _FindWithAlarmCommand; }
            set
            {
                if (_FindWithAlarmCommand != value)
                {
                    _FindWithAlarmCommand = value;
                    RaisePropertyChanged(() => FindWithAlarmCommand);
                }
            }
        }

        public ICommand FindWithoutAlarmCommand
        {
            get { return _FindWithoutAlarmCommand; }
            set
            {
                if (_FindWithoutAlarmCommand != value)
                {
                    _FindWithoutAlarmCommand = value;
                    RaisePropertyChanged(() => FindWithoutAlarmCommand);
                }
            }
        }

        /// <summary>
        /// No parameter is attached here; any level argument comes from the binding that invokes
        /// the command.
        /// </summary>
        public ICommand FindByLevelCommand
        {
            get { return _FindByLevelCommand; }
            set
            {
                if (_FindByLevelCommand != value)
                {
                    _FindByLevelCommand = value;
                    RaisePropertyChanged(() => FindByLevelCommand);
                }
            }
        }

        /// <summary>
        /// Like the other commands, it is only held here; what it asks for and what it runs are
        /// decided by the command that is assigned.
        /// </summary>
        public ICommand FindByTargetAddressCommand
        {
            get { return _FindByTargetAddressCommand; }
            set
            {
                if (_FindByTargetAddressCommand != value)
                {
                    _FindByTargetAddressCommand = value;
                    RaisePropertyChanged(() => FindByTargetAddressCommand);
                }
            }
        }

        public ICommand SearchGroupByLocationCommand
        {
            get { return _SearchGroupByLocationCommand; }
            set
            {
                if (_SearchGroupByLocationCommand != value)
                {
                    _SearchGroupByLocationCommand = value;
                    RaisePropertyChanged(() => SearchGroupByLocationCommand);
                }
            }
        }

        /// <summary>
        /// Exiting is whatever the assigned command does; this class adds no confirmation or state
        /// of its own.
        /// </summary>
        public ICommand ExitCommand
        {
            get { return _ExitCommand; }
            set
            {
                if (_ExitCommand != value)
                {
                    _ExitCommand = value;
                    RaisePropertyChanged(() => ExitCommand);
                }
            }
        }

        public ICommand ShowQuickSearchCommand
        {
            get { return _ShowQuickSearchCommand; }
            set
            {
                if (_ShowQuickSearchCommand != value)
                {
                    _ShowQuickSearchCommand = value;
                    RaisePropertyChanged(() => ShowQuickSearchCommand);
                }
            }
        }

        public ICommand CreateNewControllerCommand
        {
            get { return _CreateNewControllerCommand; }
            set
            {
                if (_CreateNewControllerCommand != value)
                {
                    _CreateNewControllerCommand = value;
                    RaisePropertyChanged(() => CreateNewControllerCommand);
                }
            }
        }

        public ICommand ViewScheduleManagerCommand
        {
            get { return _ViewScheduleManagerCommand; }
            set
            {
                if (_ViewScheduleManagerCommand != value)
                {
                    _ViewScheduleManagerCommand = value;
                    RaisePropertyChanged(() => ViewScheduleManagerCommand);
                }
            }
        }

        #endregion
    }
}
