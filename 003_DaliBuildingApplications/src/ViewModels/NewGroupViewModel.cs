using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// View model that provides information needed to create a new group
    /// </summary>
    [Export]
    public class NewGroupViewModel : ViewModel<INewGroupView>, IProgressTrackable, IHelpContextSensitiveViewModel
    {
        #region Declaration(s)
        private bool _IsBusy;
        private int _NewGroupId;
        private string _NewDescription;
        private DaliLine _SelectedLine;

        private IList<Group> _ExistingGroups;
        private IList<KeyValuePair<string, DaliLine>> _LineOptions;
        private IList<KeyValuePair<string, int>> _AvailableGroupOptions;

        private ICommand _AddCommand;
        private ICommand _CancelCommand;
        private ICommand _StopTaskCommand;
        private ICommand _ViewHelpCommand;

        #endregion Declaration(s)

        #region Constructor

        [ImportingConstructor]
        public NewGroupViewModel(INewGroupView view): base(view)
        {
            // Initialize any necessary resources
            CurrentProgressStatus = new ProgressStatus();

            // Wired directly because this class derives from plain ViewModel, not the activatable
            // base.
            WireCommands();

            _IsBusy = false;

            // Default Values:
            _SelectedLine = DaliLine.LineA;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the current progress status being tracked.
        /// </summary>
        public IProgressStatus CurrentProgressStatus { get; protected set; }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        /// <summary>
        /// Gets or sets the new group ID.
        /// </summary>
        public int NewGroupId
        {
            get { return _NewGroupId; }
            set
            {
                if (_NewGroupId != value)
                {
                    _NewGroupId = value;
                    RaisePropertyChanged(() => NewGroupId);
                    RaisePropertyChanged(() => NewGroupCode);
                    RaisePropertyChanged(() => IsAnyAvailableGroupSelected);
                }
            }
        }

        /// <summary>
        /// Gets the new group code that will be added. Code formed by group line code + group ID.
        /// </summary>
        public string NewGroupCode
        {
            // Computed on every read; its change notice is raised when NewGroupId
            // changes.
            get { return GenerateGroupCode(_NewGroupId); }
        }

        /// <summary>
        /// Gets or sets the new description of the group
        /// </summary>
        public string NewDescription
        {
            get { return _NewDescription; }
            set
            {
                if (_NewDescription != value)
                {
                    _NewDescription = value;
                    RaisePropertyChanged(() => NewDescription);
                    // The add command's state depends on the description, so it is re-evaluated on
                    // every edit.
                    CommandHelper.RaiseCanExecuteChanged(_AddCommand);
                }
            }
        }

        public DaliLine SelectedLine
        {
            get { return _SelectedLine; }
            set
            {
                if (_SelectedLine != value)
                {
                    _SelectedLine = value;
                    RaisePropertyChanged(() => SelectedLine);
                    // Changing the line discards the chosen ID and selects the first free ID on
                    // the new line.
                    RefreshAvailableGroupOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of existing group that is currently established for the DALI network.
        /// </summary>
        public IList<Group> ExistingGroups
        {
            get { return _ExistingGroups; }
            set 
            { 
                // No equality check here, so setting the same list again still rebuilds the
                // options and resets NewGroupId to the first free slot.
                _ExistingGroups = value;
                RaisePropertyChanged(() => ExistingGroups);

                RefreshAvailableGroupOptions();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the new group ID is an available choice.
        /// </summary>
        public bool IsAnyAvailableGroupSelected
        {
            // Only the -1 marker set when no slot is free makes this false.
            get { return NewGroupId >= 0; }
        }

        /// <summary>
        /// Gets the ID for the pop-up help view associated with this view.
        /// </summary>
        public int HelpContextId
        {
            get { return 20962; }
        }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>The add command.</value>
        public ICommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                if (_AddCommand != value)
                {
                    _AddCommand = value;
                    RaisePropertyChanged(() => AddCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>The cancel command.</value>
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
        /// Gets or sets the stop task command.
        /// </summary>
        /// <value>The stop task command.</value>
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

        /// <summary>
        /// Gets or sets the help view command.
        /// </summary>
        /// <value>The help context command.</value>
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
        #endregion Properties

        #region WireCommands

        protected void WireCommands()
        {
            _CancelCommand = new DelegateCommand(Hide);
            // Shares the main view model's help command. This runs in the constructor, so the main
            // view model must already exist when this one is created.
            _ViewHelpCommand = ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand;
        }

        #endregion

        public IList<KeyValuePair<string, DaliLine>> LineOptions 
        {
            get
            {
                return new List<KeyValuePair<string, DaliLine>>()
                {
                    new KeyValuePair<string, DaliLine>("Line A", DaliLine.LineA),
                    new KeyValuePair<string, DaliLine>("Line B", DaliLine.LineB),
                };
            }

        }

        public IList<KeyValuePair<string, int>> AvailableGroupOptions 
        {
            get { return _AvailableGroupOptions; } 
        }

        /// <summary>
        /// Shows a dialog (input confirmation).
        /// </summary>
        /// <param name="owner">The parent window for the modal dialog box.</param>
        public void ShowDialog(object owner)
        {
            // The help context is swapped while the dialog is open. Hide restores it, so closing
            // by any path other than Hide leaves it set.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);

            // Default Values:
            NewDescription = string.Empty;

            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Hides the view.
        /// </summary>
        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();

            ViewCore.Hide();
        }

        #region Methods

        protected void RefreshAvailableGroupOptions()
        {
            // Updates the available group option based on the selected line 
            _AvailableGroupOptions = new List<KeyValuePair<string, int>>();

            // With no existing groups, all 64 slots of the line are offered.
            bool isGroupExists = ((_ExistingGroups != null) && _ExistingGroups.Any());
            // The loop covers the 64 group slots of the selected line, given as controller indexes
            // from GetControllerIndex.
            int loopStart = DaliFormatHelper.GetControllerIndex(0, (short)_SelectedLine, true);
            int loopEnd = DaliFormatHelper.GetControllerIndex(63, (short)_SelectedLine, true);

            bool isExists;
            for (int index = loopStart; index <= loopEnd; index++)
            {
                if (isGroupExists)
                {
                    // Existing groups are matched on the combined ID, so on line B they must
                    // already be stored as 64 to 127.
                    isExists = _ExistingGroups.Any(grp => grp.Id == index);
                    if (!isExists)
                    {
                        AddOptions(index);
                    }
                }
                else
                {
                    AddOptions(index);
                }
            }

            // The list is rebuilt as a new object, and NewGroupId is set after the change notice,
            // so the view first rebinds the options and then the selection.
            RaisePropertyChanged(() => AvailableGroupOptions);
            // Picks the lowest free ID so a valid choice is preselected. -1 marks that the line is
            // full, and IsAnyAvailableGroupSelected then reads false.
            if (_AvailableGroupOptions.Any())
            {
                // Default value: choose top item
                NewGroupId = _AvailableGroupOptions[0].Value;
            }
            else
            {
                // Default value: invalid
                NewGroupId = -1;
            }
        }

        protected void AddOptions(int groupId)
        {
            // Gets the formatted group code
            string groupCode = GenerateGroupCode(groupId, true);

            // Adds to the group option
            _AvailableGroupOptions.Add(new KeyValuePair<string, int>(groupCode, groupId));
        }

        /// <summary>
        /// Generates formatted group code starting with line prefix, group ID with initial zero if necessary. 
        /// </summary>
        protected string GenerateGroupCode(int groupId, bool isLongName = false)
        {
            DaliLine grpLine;
            int formattedGrpId;

            // Converts the group Id into line A-B group ID. 

            // Group A00 - A63 dupliates with B00 - B63
            // so to enable unique group ID (otherwise the database cannot store the group 
            // witht the same key), it is converted into 0-127

            if (groupId < Group.MAX_GROUP_NO)
            {
                // First 64 index is reserved for Line A
                grpLine = DaliLine.LineA;
            }
            else
            {
                // Next subsequent 64 index is reserved for Line B
                grpLine = DaliLine.LineB;
            }

            // Format group code
            if (grpLine == DaliLine.LineA)
            {
                // Line A
                if (!isLongName)
                {
                    // Below 10, the ID is padded to two digits, so 5 gives "GA05".
                    return string.Format("GA{0:00}", groupId);
                }
                else
                {
                    // The long form repeats the number unpadded, for example "GA05: Group 5".
                    return string.Format("GA{0:00}: Group {0}", groupId);
                }
                
            }
            else
            {
                // Line B
                formattedGrpId = groupId - Group.MAX_GROUP_NO;
                if (!isLongName)
                {
                    return string.Format("GB{0:00}", formattedGrpId);
                }
                else
                {
                    // The line B long form shows the shifted ID, so 70 gives "GB06: Group 6".
                    return string.Format("GB{0:00}: Group {0}", formattedGrpId);
                }              
            }
        }

        #endregion Methods
    }

}
