/*
 * Lists the custom zones of one site and drives their creation, editing and deletion through a
 * shared settings view model. RefreshList loads the zones for _SelectedSiteId, sorted by name,
 * into CustomZones, whose setter also builds ViewId from the same site id. Add and Edit pass a
 * DataModel to the settings view model and activate it. The constructor binds that view model's
 * SaveCommand to Save here, so saving runs in this class: it writes the zone and its group
 * inclusions, then updates the list and the main tree view. Selection changes refresh the enabled
 * state of Edit and Delete.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;
using Dali.Data;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// ViewModel handling CustomZone addition, deletion, edit, and any other related activity.
    /// </summary>
    [Export]
    public class CustomZoneListViewModel : ActivatableViewModel<ICustomZoneListView>, IHelpContextSensitiveViewModel
    {
        #region Fields

        /// <summary>
        /// Drives the enabled state of Edit and Delete and is the target of both; null means
        /// nothing is selected.
        /// </summary>
        protected CustomZone _SelectedCustomZone;
        /// <summary>
        /// Filled by RefreshList; Save and Delete then add or remove single entries instead of
        /// reloading.
        /// </summary>
        protected AsyncObservableCollection<CustomZone> _CustomZones;
        /// <summary>
        /// Scopes the zones RefreshList loads, the SiteID given to new zones and the text of ViewId
        /// and the view titles.
        /// </summary>
        protected int _SelectedSiteId;

        // Commands
        protected ICommand _AddCommand;
        protected ICommand _EditCommand;
        protected ICommand _DeleteCommand;

        /// <summary>
        /// One settings view model instance is reused for both adding and editing, so each Add or
        /// Edit replaces its CustomZoneModel.
        /// </summary>
        protected CustomZoneSettingsViewModel _CustomZoneSettingsVM;
        /// <summary>
        /// Used only by Save, to rename the matching tree view item after a zone's name changes.
        /// </summary>
        protected MainViewModel _MainVm;

        #endregion

        #region Constructor

        /// <summary>
        /// Both collaborators come from the default factory, so this class and the main window
        /// share the same settings and main view model instances.
        /// </summary>
        [ImportingConstructor]
        public CustomZoneListViewModel(ICustomZoneListView view) : base(view)
        {
            _CustomZoneSettingsVM = ViewModelFactory.DefaultFactory.Get<CustomZoneSettingsViewModel>();
            // Replaces the settings view model's save command, so its Save button calls Save in
            // this class, which reads the model back from the settings view model.
            _CustomZoneSettingsVM.SaveCommand = new DelegateCommand(Save);
            _MainVm = ViewModelFactory.DefaultFactory.Get<MainViewModel>();

            CurrentProgressStatus = new ProgressStatus();
        }

        #endregion

        #region Events

        #endregion

        #region Properties

        /// <summary>
        /// Returns the same help id as CustomZoneSettingsViewModel.
        /// </summary>
        public int HelpContextId
        {
            get { return 20471; }
        }

        public CustomZone SelectedCustomZone
        {
            get { return _SelectedCustomZone; }
            set
            {
                if (_SelectedCustomZone != value)
                {
                    _SelectedCustomZone = value;
                    RaisePropertyChanged(() => SelectedCustomZone);
                    // Edit and Delete are enabled only while a zone is selected, so each selection
                    // change must re-query their CanExecute.
                    UpdateCommandsState();
                }
            }
        }

        public AsyncObservableCollection<CustomZone> CustomZones
        {
            get { return _CustomZones; }
            set
            {
                if (_CustomZones != value)
                {
                    _CustomZones = value;
                    RaisePropertyChanged(() => CustomZones);
                    // ViewId uses the site id current when the list is assigned, so SelectedSiteId
                    // must be set before RefreshList; for site 3 it reads "SITE:3/ALLCUSTOMZONES".
                    ViewId = string.Format("SITE:{0}/ALLCUSTOMZONES", _SelectedSiteId);
                }
            }
        }

        public int SelectedSiteId
        {
            get { return _SelectedSiteId; }
            set
            {
                if (_SelectedSiteId != value)
                {
                    _SelectedSiteId = value;
                    // Changing the site does not reload the list; RefreshList must be called
                    // separately.
                    RaisePropertyChanged(() => SelectedSiteId);
                }
            }
        }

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

        public ICommand EditCommand
        {
            get { return _EditCommand; }
            set
            {
                if (_EditCommand != value)
                {
                    _EditCommand = value;
                    RaisePropertyChanged(() => EditCommand);
                }
            }
        }

        public ICommand DeleteCommand
        {
            get { return _DeleteCommand; }
            set
            {
                if (_DeleteCommand != value)
                {
                    _DeleteCommand = value;
                    RaisePropertyChanged(() => DeleteCommand);
                }
            }
        }

        #endregion

        #region Methods

        protected override void WireCommands()
        {
            // Add has no CanExecute check and is always enabled.
            _AddCommand = new DelegateCommand(Add);
            // Both commands share IsAnySelected as their CanExecute check, and UpdateCommandsState
            // re-raises it on each selection change.
            _EditCommand = new DelegateCommand(Edit, IsAnySelected);
            _DeleteCommand = new DelegateCommand(Delete, IsAnySelected);
        }

        /// <summary>
        /// Re-populates CustomZone's group list.
        /// </summary>
        protected void RefreshList()
        {
            // load all custom zones based on the selected site
            IList<CustomZone> czs = CustomZone.FindBySite(_SelectedSiteId).OrderBy(cz => cz.Name).ToList();

            // Assigning through the property, not the field, notifies the view and also updates
            // ViewId.
            CustomZones = new AsyncObservableCollection<CustomZone>(czs);
        }

        /// <summary>
        /// Determines whether any custom zone in the list is selected.
        /// </summary>
        /// <returns>true of a custom zone is selected; false if it's not.</returns>
        protected bool IsAnySelected()
        {
            return _SelectedCustomZone != null;
        }

        /// <summary>
        /// Prepares the required data for addition of CusotmZone item.
        /// </summary>
        protected void Add()
        {
            // prepare data
            CustomZone cz = new CustomZone
                {
                    SiteID = _SelectedSiteId, 
                    Name = "New Custom Zone"
                };
            _CustomZoneSettingsVM.CustomZoneModel = new DataModel<CustomZone>(cz);
            _CustomZoneSettingsVM.ViewTitle = string.Format("Create new Custom Zone for 'SITE:{0}'",
                                                            _SelectedSiteId);

            // activate view
            Activate(_CustomZoneSettingsVM, true);
        }

        /// <summary>
        /// Prepares the active CustomZone data for editing.
        /// </summary>
        protected void Edit()
        {
            // Repeats the CanExecute check so a direct call with no selection does nothing.
            if (IsAnySelected())
            {
                // Wraps the selected zone itself, which is the same object held in CustomZones.
                _CustomZoneSettingsVM.CustomZoneModel = new DataModel<CustomZone>(_SelectedCustomZone);
                _CustomZoneSettingsVM.ViewTitle = string.Format(
                    "Custom Zone 'SITE:{0}/{1}'", 
                    _SelectedSiteId, _SelectedCustomZone.Name);
                Activate(_CustomZoneSettingsVM, true);
            }
        }

        /// <summary>
        /// Deletes the selected CustomZone data.
        /// </summary>
        protected void Delete()
        {
            if (IsAnySelected())
            {
                // show validation
                string msg = string.Format("Are you sure you want to delete CustomZone '{0}'?", 
                    _SelectedCustomZone.Name.Trim());
                // Because of short-circuit evaluation, the database delete runs only after the
                // user answers yes.
                bool wantToDel = MessageServiceHelper.DefaultService.ShowYesNoQuestion(msg);

                if (wantToDel && _SelectedCustomZone.Delete())
                {
                    msg = string.Format("CustomZone '{0}' successfully removed.", _SelectedCustomZone.Name);
                    CurrentProgressStatus.Complete(msg, ActionStatus.Successful);
                    // The entry is removed from the list only after the database delete reports
                    // success; on failure the list is left unchanged.
                    _CustomZones.Remove(_SelectedCustomZone);
                }
            }
        }

        /// <summary>
        /// Saves custom zone data and all of its inclusions to database.
        /// </summary>
        protected void Save()
        {
            // Requires that Add or Edit has already set CustomZoneModel; otherwise czModel is
            // null.
            DataModel<CustomZone> czModel = _CustomZoneSettingsVM.CustomZoneModel;
            var groupToIncludeCollection = _CustomZoneSettingsVM.IncludedGroups;
            
            // Both flags are captured before Save writes anything. A zone whose ID is zero or
            // below counts as new, for example one built by Add.
            bool isNew = czModel.Data.ID <= 0;
            bool nameChanged = czModel.Data.Name != czModel.CachedData.Name;

            // save data, its inclusions to db and show result
            bool saved = czModel.Save();
            // Group inclusions are synced only after the zone itself saved.
            bool synced = saved && groupToIncludeCollection.Sync();
            if (synced)
            {
                string msg = string.Format("CustomZone '{0}' successfully {1}.", 
                    czModel.Data.Name, isNew ? "added" : "updated");
                _CustomZoneSettingsVM.CurrentProgressStatus.Complete(msg, ActionStatus.Successful);
            }
            // A failed zone save leaves the list, the tree and the settings view untouched.
            if (!saved)
            {
                return;
            }

            // update tree view
            if (isNew)
            {
                // The new zone is appended to the end of the list, not placed in the name order
                // that RefreshList gives.
                _CustomZones.Add(czModel.Data);
            }
            if (nameChanged)
            {
                _MainVm.TreeView.UpdateItemName(czModel.Data);
            }
            // If the inclusion sync failed, the settings view stays open so the user can retry.
            if (!synced)
            {
                return;
            }

            _CustomZoneSettingsVM.Hide();
        }

        /// <summary>
        /// Updates commands' state.
        /// </summary>
        protected void UpdateCommandsState()
        {
            // Raised for all three commands, although only Edit and Delete have a CanExecute
            // condition.
            CommandHelper.RaiseCanExecuteChanged(_AddCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditCommand);
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
        }

        #endregion
    }
}
