/*
 * Lists the holidays of the selected controller and lets the user add, delete or edit them, either
 * for one controller or in bulk across controllers at the same site, level or location. Every edit
 * goes through one shared HolidaySettingsViewModel: each path sets its mode, controller, target
 * list and holiday model, then activates it. Holidays created there come back through the
 * NewHolidayAdded event and are appended to the list. Changing the selected holiday re-queries
 * every command's CanExecute. Bulk paths ask the controller proxy for candidates, keep those that
 * do or do not already have the same holiday id, and ask the user to confirm any that are skipped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common.License.DataProxy;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class HolidayListViewModel : CommsActivatableViewModel<IHolidayListView>
    {
        /// <summary>
        /// Backing list bound to the view; its count is what caps new holidays at 20 in CanAddNew.
        /// </summary>
        protected AsyncObservableCollection<Holiday> _Holidays;
        /// <summary>
        /// Current row in the list; every command except AddNew needs it to be non-null before it
        /// can run.
        /// </summary>
        protected Holiday _SelectedHoliday;

        /// <summary>
        /// A single settings view model is reused for add, single edit and bulk edit, so each
        /// caller must reset its mode and inputs before activating it.
        /// </summary>
        private readonly HolidaySettingsViewModel _HolidaySettingsViewModel;
		private ICommand _AddNewCommand;
		private ICommand _EditSettingCommand;
        private ICommand _DeleteCommand;
        private ICommand _EditBySiteCommand;
		private ICommand _EditByLevelCommand;
		private ICommand _EditByLocationCommand;
        private ICommand _EditThenCreateBySiteCommand;
        private ICommand _EditThenCreateByLevelCommand;
        private ICommand _EditThenCreateByLocationCommand;

        /// <summary>
        /// MEF builds this instance and injects the view, which is handed to the base view model.
        /// </summary>
        [ImportingConstructor]
        public HolidayListViewModel(IHolidayListView view)
            : base(view)
        {
            // The handler added here is how holidays saved in the settings screen reach this list
            // without reloading it.
            _HolidaySettingsViewModel = ViewModelFactory.DefaultFactory.Get<HolidaySettingsViewModel>();
            _HolidaySettingsViewModel.NewHolidayAdded += 
                new NewHolidayAddedHandler(HolidaySettingsVM_NewHolidayAdded); 
        }

        public override int HelpContextId
        {
            get { return 20557; }
        }

        #region Properties

        public AsyncObservableCollection<Holiday> Holidays
        {
            get { return _Holidays; }
            // Replacing the list does not re-query command state, so AddNew's enabled flag follows
            // only later selection or add events.
            set
            {
                _Holidays = value;
                RaisePropertyChanged(() => Holidays);
                // ViewId is refreshed only when a controller is selected; otherwise it keeps its
                // previous value.
                if (_SelectedController != null)
                {
                    ViewId = string.Format("{0}/ALLHOLIDAYS", _SelectedController.IdentificationId);
                }
            }
        }

        public Holiday SelectedHoliday
        {
            get { return _SelectedHoliday; }
            set
            {
                // The equality guard avoids raising PropertyChanged and re-querying all nine
                // commands when the same item is set again.
                if (_SelectedHoliday != value)
                {
                    _SelectedHoliday = value;
                    RaisePropertyChanged(() => SelectedHoliday);
                    // Selection decides CanDelete and CanEditHolidaySettings, so the view must
                    // re-ask every command whether it can execute.
                    UpdateCommandsState();
                }
            }
        }

        public ICommand AddNewCommand
        {
            get { return _AddNewCommand; }
            set
            {
                if (_AddNewCommand != value)
                {
                    _AddNewCommand = value;
                    RaisePropertyChanged(() => AddNewCommand);
                }
            }
        }

        public ICommand EditSettingCommand
        {
            get { return _EditSettingCommand; }
            set
            {
                if (_EditSettingCommand != value)
                {
                    _EditSettingCommand = value;
                    RaisePropertyChanged(() => EditSettingCommand);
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

        public ICommand EditBySiteCommand
        {
            get { return _EditBySiteCommand; }
            set
            {
                if (_EditBySiteCommand != value)
                {
                    _EditBySiteCommand = value;
                    RaisePropertyChanged(() => EditBySiteCommand);
                }
            }
        }

        public ICommand EditByLevelCommand
        {
            get { return _EditByLevelCommand; }
            set
            {
                if (_EditByLevelCommand != value)
                {
                    _EditByLevelCommand = value;
                    RaisePropertyChanged(() => EditByLevelCommand);
                }
            }
        }

        public ICommand EditByLocationCommand
        {
            get { return _EditByLocationCommand; }
            set
            {
                if (_EditByLocationCommand != value)
                {
                    _EditByLocationCommand = value;
                    RaisePropertyChanged(() => EditByLocationCommand);
                }
            }
        }

        public ICommand EditThenCreateBySiteCommand
        {
            get { return _EditThenCreateBySiteCommand; }
            set
            {
                if (_EditThenCreateBySiteCommand != value)
                {
                    _EditThenCreateBySiteCommand = value;
                    RaisePropertyChanged(() => EditThenCreateBySiteCommand);
                }
            }
        }

        public ICommand EditThenCreateByLevelCommand
        {
            get { return _EditThenCreateByLevelCommand; }
            set
            {
                if (_EditThenCreateByLevelCommand != value)
                {
                    _EditThenCreateByLevelCommand = value;
                    RaisePropertyChanged(() => EditThenCreateByLevelCommand);
                }
            }
        }

        public ICommand EditThenCreateByLocationCommand
        {
            get { return _EditThenCreateByLocationCommand; }
            set
            {
                if (_EditThenCreateByLocationCommand != value)
                {
                    _EditThenCreateByLocationCommand = value;
                    RaisePropertyChanged(() => EditThenCreateByLocationCommand);
                }
            }
        }

        #endregion

        #region Functions and Commands
        /// <summary>
        /// Commands are stored straight into the fields, so no PropertyChanged is raised for the
        /// command properties here. All six site, level and location edit commands share
        /// CanEditHolidaySettings, so they are enabled exactly when a holiday is selected.
        /// </summary>
        protected override void WireCommands()
        {
            _AddNewCommand = new DelegateCommand(AddNew, CanAddNew);
			_EditSettingCommand = new DelegateCommand(EditHolidaySettings, CanEditHolidaySettings);
            _DeleteCommand = new DelegateCommand(Delete, CanDelete);
            _EditBySiteCommand = new DelegateCommand(EditBySite, CanEditHolidaySettings);
            _EditByLevelCommand = new DelegateCommand(EditByLevel, CanEditHolidaySettings);
            _EditByLocationCommand = new DelegateCommand(EditByLocation, CanEditHolidaySettings);
            _EditThenCreateBySiteCommand = new DelegateCommand(EditThenCreateBySite, CanEditHolidaySettings);
            _EditThenCreateByLevelCommand = new DelegateCommand(EditThenCreateByLevel, CanEditHolidaySettings);
            _EditThenCreateByLocationCommand = new DelegateCommand(EditThenCreateByLocation, CanEditHolidaySettings);
        }

		private void AddNew()
		{
            // CanAddNew is checked again because the method may be called while the list is
            // already at 20 entries.
            if ((SelectedController != null) && (_Holidays != null) && CanAddNew())
			{
                bool idFound = false;
                int id = 0;

                // Takes the lowest id from 1 to 20 that no holiday uses; for example, with
                // existing ids 1, 2 and 4 the loop stops at 3. If all 20 are taken, idFound stays
                // false and nothing opens.
                for (int i = 1; ((i <= 20) && !idFound); i++)
				{
                    if (_Holidays.Count(hol => hol.Id == i) == 0)
					{
                        idFound = true;
                        id = i;
					}
				}

                if (idFound)
                {
                    DataModel<Holiday> holidayModel = new DataModel<Holiday>(new Holiday());
                    holidayModel.Data.SiteId = SelectedController.SiteId;
                    holidayModel.Data.ControllerId = SelectedController.ControllerId;
                    holidayModel.Data.Id = id;
                    // The code is the id padded to two digits, so id 3 gives "HOL03" and id 12
                    // gives "HOL12".
                    holidayModel.Data.Code = string.Format("HOL{0:00}", id);
                    holidayModel.Data.StartDate = DateTime.Today;
                    holidayModel.Data.Duration = 1;
                    // Normal mode sets the settings screen to a single controller; the new holiday
                    // is not added to the list here but through the NewHolidayAdded event once it
                    // is saved there.
                    _HolidaySettingsViewModel.SwitchMode(ControllerOperationMode.Normal);
                    _HolidaySettingsViewModel.SelectedController = _SelectedController;
                    _HolidaySettingsViewModel.HolidayModel = holidayModel;
                    Activate(_HolidaySettingsViewModel, true);
                }
			}
		}

        private bool CanAddNew()
        {
            return ((_Holidays != null) && (_Holidays.Count() < 20));
        }

        protected void Delete()
        {
            if (_SelectedHoliday != null)
            {
                // The confirmation comes first, and because of the short-circuit below,
                // Holiday.Delete runs only after the user answers yes.
                bool conde = MessageServiceHelper.DefaultService.ShowYesNoQuestion(String.Format(
                    "Are you sure you want to delete '{0}' permanently?", _SelectedHoliday.Code));
                // The row leaves the list only when the user agrees and Delete reports success; a
                // failed delete keeps the row and the selection.
                if (conde && _SelectedHoliday.Delete())
                {
                    _Holidays.Remove(SelectedHoliday);
                    // Clearing through the property, not the field, also disables Delete and the
                    // edit commands.
                    SelectedHoliday = null;
                }

            }
        }

        protected bool CanDelete()
        {
            return (_SelectedHoliday != null);
        }

        private void EditHolidaySettings()
		{
			if (SelectedHoliday != null)
			{
                _HolidaySettingsViewModel.SwitchMode(ControllerOperationMode.Normal);
                _HolidaySettingsViewModel.SelectedController = SelectedController;
                // The selected holiday is wrapped, not copied into a new Holiday, so the settings
                // screen edits the same instance shown in the list.
                _HolidaySettingsViewModel.HolidayModel = new DataModel<Holiday>(SelectedHoliday);
                Activate(_HolidaySettingsViewModel, true);
                
			}
		}

        /// <summary>
        /// Passing false targets the controllers that do not yet have this holiday id, in addition
        /// to the edited controller.
        /// </summary>
        protected void EditThenCreateBySite()
        {
            DoEditBySite(false);
        }

        /// <summary>
        /// Passing true targets only the controllers that already have this holiday id, in addition
        /// to the edited controller.
        /// </summary>
        protected void EditBySite()
        {
            DoEditBySite(true);
        }
        
        protected void DoEditBySite(bool similarOnly)
        {
            if (_SelectedHoliday != null)
            {
                // Attempt to get the controllers that are in the same site
                if (this.SelectedHoliday.Id.HasValue)
                {
                    // Site candidates come from the holiday's own SiteId, while the level and
                    // location variants use the selected controller's BuildingLevel and Address.
                    IControllerProxy proxy = DataProxyHelper.DefaultControllerProxy;
                    IList<ControllerInfo> controllers =
                        proxy.FindBySite(this.SelectedHoliday.SiteId, false);
                    this.EditMultipleSequenceSettings(controllers, similarOnly);
                }
            }
        }
        
        protected void EditThenCreateByLevel()
        {
            this.DoEditByLevel(false);
        }
        
        protected void EditByLevel()
        {
            this.DoEditByLevel(true);
        }
        
        /// <summary>
        /// A controller without a BuildingLevel cannot be matched by level, so nothing happens in
        /// that case.
        /// </summary>
        protected void DoEditByLevel(bool similarOnly)
		{
            if (_SelectedHoliday != null && 
                _SelectedHoliday.Id.HasValue && 
                this.SelectedController != null &&
                this.SelectedController.BuildingLevel.HasValue)
            {
                IControllerProxy proxy = DataProxyHelper.DefaultControllerProxy;
                IList<ControllerInfo> controllers =
                    proxy.FindByLevel(this.SelectedController.BuildingLevel.Value, false);
                this.EditMultipleSequenceSettings(controllers, similarOnly);
            }
		}

        protected void EditThenCreateByLocation()
        {
            this.DoEditByLocation(false);
        }
        
        protected void EditByLocation()
        {
            this.DoEditByLocation(true);
        }

        /// <summary>
        /// Location means the same level and the same Address as the selected controller, so
        /// BuildingLevel must have a value here as well.
        /// </summary>
        protected void DoEditByLocation(bool similarOnly)
        {
            if (_SelectedHoliday != null && 
                _SelectedHoliday.Id.HasValue && 
                this.SelectedController != null &&
                this.SelectedController.BuildingLevel.HasValue)
            {
                IControllerProxy proxy = DataProxyHelper.DefaultControllerProxy;
                IList<ControllerInfo> controllers =
                    proxy.FindByAddress(this.SelectedController.BuildingLevel.Value, this.SelectedController.Address, false);
                this.EditMultipleSequenceSettings(controllers, similarOnly);
            }
        }
        
        /// <summary>
        /// The edited controller is always kept. Any other controller is kept when "has a holiday
        /// with this id" equals similarOnly. With A being the edited controller, B having the
        /// holiday and C lacking it, true gives A and B and false gives A and C. The result is
        /// ordered by level, address and then controller id.
        /// </summary>
        protected IList<ControllerInfo> FilterBySimilarity(
            IList<ControllerInfo> controllers,
            int editedControllerId,
            byte holidayId,
            bool similarOnly)
        {
            // Filter out the controllers to edit, then sort them
            IList<ControllerInfo> results = controllers.
                Where(ctrl => ctrl.ControllerId == editedControllerId ||
                    ((Holiday.FindById(ctrl.ControllerId, holidayId) != null) == similarOnly)).
                OrderBy(ctrl => ctrl.BuildingLevel).
                ThenBy(ctrl => ctrl.Address).
                ThenBy(ctrl => ctrl.ControllerId).
                ToList();
            return results;
        }
        
        /// <summary>
        /// A null or empty candidate list does nothing. Any exception from filtering, holiday
        /// lookups or activation is logged and shown as a generic error instead of propagating to
        /// the command.
        /// </summary>
        protected void EditMultipleSequenceSettings(
            IList<ControllerInfo> controllers,
            bool similarOnly)
        {
            try
            {
                if (controllers != null && controllers.Any())
                {
                    IList<ControllerInfo> selectedControllers =
                        this.FilterBySimilarity(
                            controllers,
                            this.SelectedController.ControllerId,
                            (byte)this._SelectedHoliday.Id.Value,
                            similarOnly);

                    // A count mismatch means some candidates were filtered out, and the user must
                    // accept skipping them before the bulk edit starts.
                    if (selectedControllers.Count != controllers.Count)
                    {
                        if (!this.WarnUserOfConflictingSequence(
                            _SelectedHoliday.Code,
                            similarOnly,
                            controllers,
                            selectedControllers))
                        {
                            // Cancel edit
                            return;
                        }
                    }

                    // Bulk mode is set before the inputs are assigned, and the model is set last,
                    // just as in the single edit paths.
                    _HolidaySettingsViewModel.SwitchMode(
                        ControllerOperationMode.Bulk);
                    _HolidaySettingsViewModel.SelectedController = this.SelectedController;
                    _HolidaySettingsViewModel.TargetControllers = selectedControllers;
                    // Passes the filter choice on so the settings screen knows whether it is
                    // updating existing holidays or creating them on the targets.
                    _HolidaySettingsViewModel.CopyOnlyToSimilarHoliday = similarOnly;
                    _HolidaySettingsViewModel.HolidayModel = new DataModel<Holiday>(_SelectedHoliday);
                    Activate(_HolidaySettingsViewModel, true);
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to edit multiple holidays.", ex);
                MessageServiceHelper.DefaultService.ShowError("Fail to edit holiday(s).");
            }
        }
        
        /// <summary>
        /// Returns true only when the user chooses to proceed; the false return also cancels the
        /// edit in the caller.
        /// </summary>
        protected bool WarnUserOfConflictingSequence(
            string holidayCode,
            bool similarOnly,
            IList<ControllerInfo> allControllers,
            IList<ControllerInfo> filteredControllers)
        {
            // Get the ids of the skipped controllers
            if (allControllers.Count < filteredControllers.Count)
            {
                // A filtered list larger than the source cannot come from FilterBySimilarity, so
                // the edit is refused instead of computing a skipped list.
                AppLoggerService.DefaultService.Warn(
                    "Filtering controller failed; returned list has more objects.");
                return false;
            }

            StringBuilder builder = new StringBuilder();
            // The header wording follows the filter: true skips controllers lacking the holiday,
            // false skips those that already have it.
            if (similarOnly)
            {
                builder.AppendFormat(
                    "The following controllers does not have '{0}':", holidayCode);
            }
            else
            {
                builder.AppendFormat(
                    "The following controllers already have '{0}' configured:", holidayCode);
            }
            builder.AppendLine(string.Empty);
            
            // Skipped controllers are matched by ControllerId, not by reference, so filtered
            // objects that are different instances still match.
            IList<ControllerInfo> skippedControllers = allControllers.
                Where(ctrl => filteredControllers.All(filtered => filtered.ControllerId != ctrl.ControllerId)).
                ToList();

            foreach (ControllerInfo skippedController in skippedControllers)
            {
                // Each skipped controller takes one line; for instance level 2, address 5 and
                // controller 17 give "LVL:2/5/CTRL:17". The level shown is ActualBuildingLevel,
                // while sorting and lookup use BuildingLevel.
                builder.AppendFormat("LVL:{0}/{1}/CTRL:{2}",
                    skippedController.ActualBuildingLevel,
                    skippedController.Address,
                    skippedController.ControllerId);
                builder.AppendLine(string.Empty);
            }
            builder.AppendLine(string.Empty);
            builder.Append("The controllers above will be skipped. Do you want to proceed?");
            
            return MessageServiceHelper.DefaultService.ShowYesNoQuestion(builder.ToString());
        }
        
        private bool CanEditHolidaySettings()
		{
			return (SelectedHoliday != null);
		}

        /// <summary>
        /// Called by the settings view model after it adds a holiday; null is ignored so the list
        /// holds only real entries.
        /// </summary>
        protected void HolidaySettingsVM_NewHolidayAdded(Holiday newHoliday)
        {
            if (newHoliday != null)
            {
                _Holidays.Add(newHoliday);
                // Re-querying after the add lets AddNew become disabled once the list reaches 20
                // holidays.
                UpdateCommandsState();
            }
        }

		/// <summary>
		/// Raises CanExecuteChanged on all nine commands so bound controls re-evaluate their
		/// enabled state after selection or list changes.
		/// </summary>
		private void UpdateCommandsState()
		{
			CommandHelper.RaiseCanExecuteChanged(_AddNewCommand);
			CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditBySiteCommand);
			CommandHelper.RaiseCanExecuteChanged(_EditByLevelCommand);
			CommandHelper.RaiseCanExecuteChanged(_EditByLocationCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditThenCreateBySiteCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditThenCreateByLevelCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditThenCreateByLocationCommand);
		}
        #endregion
    }
}
