using System.ComponentModel.Composition;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;
using System.Collections.Generic;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exposes mechanisms to add/edit CustomZone.
    /// </summary>
    [Export]
    public class CustomZoneSettingsViewModel : ActivatableViewModel<ICustomZoneSettingsView>, IHelpContextSensitiveViewModel
    {
        #region Fields

        private DataModel<CustomZone> _CustomZoneModel;
        private ChildCollection<CustomZone, Group> _IncludedGroups;

        // Commands
        protected ICommand _SaveCommand;
        protected ICommand _CancelCommand;
        protected ICommand _EditListCommand;

        // Child view-model(s)
        private readonly CustomZoneInclusionViewModel _CustomZoneInclusionViewModel;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public CustomZoneSettingsViewModel(ICustomZoneSettingsView view) : base(view)
        {
            // The inclusion dialog is created once and reused for every zone; its OK and cancel
            // commands are bound here.
            _CustomZoneInclusionViewModel = ViewModelFactory.DefaultFactory.Get<CustomZoneInclusionViewModel>();
            _CustomZoneInclusionViewModel.OkCommand = new DelegateCommand(ProceedInclude);
            _CustomZoneInclusionViewModel.CancelCommand = new DelegateCommand(CancelChanges);

            CurrentProgressStatus = new ProgressStatus();
        }

        #endregion

        #region Events

        #endregion

        #region Properties

        public int HelpContextId
        {
            get { return 20471; }
        }

        public DataModel<CustomZone> CustomZoneModel
        {
            get { return _CustomZoneModel; }
            set
            {
                if (_CustomZoneModel != value)
                {
                    _CustomZoneModel = value;
                    RaisePropertyChanged(() => CustomZoneModel);
                    // Inclusions, dialog title and ViewId are refreshed on every model swap so
                    // they never refer to the previous zone.
                    OnCustomZoneModelChanged();
                }
            }
        }

        public ChildCollection<CustomZone, Group> IncludedGroups
        {
            get { return _IncludedGroups; }
            set
            {
                if (_IncludedGroups != value)
                {
                    _IncludedGroups = value;
                    RaisePropertyChanged(() => IncludedGroups);
                }
            }
        }

        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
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
        
        public ICommand EditListCommand
        {
            get { return _EditListCommand; }
            set
            {
                if (_EditListCommand != value)
                {
                    _EditListCommand = value;
                    RaisePropertyChanged(() => EditListCommand);
                }
            }
        }        

        #endregion

        #region Methods

        protected override void WireCommands()
        {
            // SaveCommand is not wired here; the list view-model supplies it so it can update its
            // own list after saving.
            _CancelCommand = new DelegateCommand(Hide);
            _EditListCommand = new DelegateCommand(EditList);
        }

        /// <summary>
        /// Implements the operation to perform when the CustomZone value changed.
        /// </summary>
        protected void OnCustomZoneModelChanged()
        {
            // only update relevant viewmodels if custom zone is not null and set it's inclusion
            if (_CustomZoneModel != null)
            {
                // The zone's own child collection is exposed, so dialog edits change the zone's
                // groups until they are saved or cancelled.
                IncludedGroups = _CustomZoneModel.Data.GroupsIncluded;
                _CustomZoneInclusionViewModel.Title = string.Format(
                    "Include Group(s) to Custom Zone '{0}'",
                    _CustomZoneModel.Data.Name);

                // ViewId follows the zone's ID, so a new zone is keyed by its unsaved ID.
                ViewId = CustomZoneTreeViewItem.GenerateKey(_CustomZoneModel.Data.ID);
            }
        }

        /// <summary>
        /// Response to the edit-list command by populateing all possible candidates of CustomZone inclusion.
        /// </summary>
        protected void EditList()
        {
            // The second argument selects the groups available to this zone as candidates, kept
            // apart from the current inclusions.
            IList<Group> candidates = Group.FindByCustomZone(_CustomZoneModel.Data.ID, false);
            _CustomZoneInclusionViewModel.UpdateGroups(_IncludedGroups.Children, candidates);

            object wnd = ViewModelFactory.DefaultFactory.MainView;
            // The dialog is owned by the main window so it stays modal over the application.
            _CustomZoneInclusionViewModel.ShowDialog(wnd);
        }

        protected void ProceedInclude()
        {
            // OK only closes the dialog; the changed inclusions stay pending until Save syncs them
            // or a cancel discards them.
            _CustomZoneInclusionViewModel.Hide();
        }

        protected void CancelChanges()
        {
            // Cancelling the dialog discards every pending inclusion change, including ones kept
            // from earlier OK'd dialogs.
            _IncludedGroups.CancelChanges();
            _CustomZoneInclusionViewModel.Hide();
        }

        /// <summary>
        /// Cancels changes or discards it by returning back to the previous active view.
        /// </summary>
        public void Hide()
        {
            if (TryCancel())
            {
                // back to original or previous view(sender)
                ActivatePrevious(true);
            }
        }

        /// <summary>
        /// Tries to cancel all changes by stating user agreement to avoid loses of data or notify 
        /// user of any data modification.
        /// </summary>
        /// <returns>true to indicate edit process is valid to start; false to discard and stay on current edit mode.</returns>
        protected bool TryCancel()
        {
            // show warning message and undo data and its state if model is modified and user don't agree cancel changes
            if (_CustomZoneModel.IsDirty || _IncludedGroups.IsDirty)
            {
                // Unsaved changes to either the zone fields or its inclusions trigger the prompt;
                // answering no keeps the user in the editor.
                bool wantCancel = MessageServiceHelper.DefaultService.ShowYesNoQuestion(base.ViewCore, "Data is modified. Discard all changes?");
                if (!wantCancel)
                {
                    return false;
                }
                else
                {
                    // discard all changes; reset to original data
                    _CustomZoneModel.CancelEdit();
                    // The zone fields and the inclusions are both rolled back so a later reopen
                    // shows the stored state.
                    _IncludedGroups.CancelChanges();
                }
            }

            return true;
        }

        public override bool PreDeactivate()
        {
            base.PreDeactivate();
            // Deactivation, such as navigating elsewhere, goes through the same discard prompt and
            // is vetoed when the user declines.
            return TryCancel();
        }

        #endregion
    }
}
