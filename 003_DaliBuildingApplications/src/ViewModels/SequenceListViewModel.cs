/*
 * Lists the sequences of the selected controller and lets the user add, edit and delete them,
 * either one controller at a time or in bulk across controllers sharing a site, level or location.
 * Every add and edit goes through one shared SequenceSettingsViewModel: the caller sets its mode,
 * controller, optional targets and sequence model, then activates it. New sequences come back into
 * Sequences through its NewSequenceAdded event. Bulk edits fetch candidate controllers from the
 * controller proxy, filter them by whether they already hold a sequence with the same id, and ask
 * before skipping any.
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
using Dali.Common;
using Dali.Common.License.DataProxy;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SequenceListViewModel : CommsActivatableViewModel<ISequenceListView>
    {
        /// <summary>
        /// Null until Sequences is set; AddNew and CanAddNew check for that, and CanAddNew caps the
        /// list at 32 entries.
        /// </summary>
        protected AsyncObservableCollection<Sequence> _Sequences;
        /// <summary>
        /// Delete and every edit-type command need this to be non-null.
        /// </summary>
        protected Sequence _SelectedSequence;

        private readonly SequenceSettingsViewModel _SequenceSettingsViewModel;
		private ICommand _AddNewCommand;
		private ICommand _EditSettingCommand;
        private ICommand _DeleteCommand;
        private ICommand _EditBySiteCommand;
		private ICommand _EditByLevelCommand;
		private ICommand _EditByLocationCommand;
        private ICommand _EditThenCreateBySiteCommand;
        private ICommand _EditThenCreateByLevelCommand;
        private ICommand _EditThenCreateByLocationCommand;

        [ImportingConstructor]
        public SequenceListViewModel(ISequenceListView view)
            : base(view)
        {
            // The settings view model is created once and reused for every add and edit; the
            // NewSequenceAdded subscription lives as long as this view model.
            _SequenceSettingsViewModel = ViewModelFactory.DefaultFactory.Get<SequenceSettingsViewModel>();
            _SequenceSettingsViewModel.NewSequenceAdded += 
                new NewSequenceAddedHandler(SequenceSettingsVM_NewSequenceAdded); 
        }

        public override int HelpContextId
        {
            get { return 20565; }
        }

        #region Properties

        /// <summary>
        /// Unlike the other setters, this one raises a change even for the same list. ViewId
        /// becomes "&lt;IdentificationId&gt;/ALLSEQUENCES" only when a controller is selected at
        /// that moment.
        /// </summary>
        public AsyncObservableCollection<Sequence> Sequences
        {
            get { return _Sequences; }
            set
            {
                _Sequences = value;
                RaisePropertyChanged(() => Sequences);
                if (_SelectedController != null)
                {
                    ViewId = string.Format("{0}/ALLSEQUENCES", _SelectedController.IdentificationId);
                }
            }
        }

        public Sequence SelectedSequence
        {
            get { return _SelectedSequence; }
            set
            {
                if (_SelectedSequence != value)
                {
                    _SelectedSequence = value;
                    RaisePropertyChanged(() => SelectedSequence);
                    // Selection drives the can-execute state of the commands, so all nine are
                    // re-queried.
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
        /// Edit, the three bulk edits and the three bulk creates share CanEditSequenceSettings, so
        /// all seven depend only on a sequence being selected. Their own checks on id, controller
        /// and level happen when they run.
        /// </summary>
        protected override void WireCommands()
        {
            _AddNewCommand = new DelegateCommand(AddNew, CanAddNew);
			_EditSettingCommand = new DelegateCommand(EditSequenceSettings, CanEditSequenceSettings);
            _DeleteCommand = new DelegateCommand(Delete, CanDelete);
            _EditBySiteCommand = new DelegateCommand(EditBySite, CanEditSequenceSettings);
            _EditByLevelCommand = new DelegateCommand(EditByLevel, CanEditSequenceSettings);
            _EditByLocationCommand = new DelegateCommand(EditByLocation, CanEditSequenceSettings);
            _EditThenCreateBySiteCommand = new DelegateCommand(EditThenCreateBySite, CanEditSequenceSettings);
            _EditThenCreateByLevelCommand = new DelegateCommand(EditThenCreateByLevel, CanEditSequenceSettings);
            _EditThenCreateByLocationCommand = new DelegateCommand(EditThenCreateByLocation, CanEditSequenceSettings);
        }

		private void AddNew()
		{
            // Does nothing without a selected controller, a loaded list and room for another
            // sequence.
            if ((SelectedController != null) && (_Sequences != null) && CanAddNew())
			{
                // The lowest sequence number from 1 to 32 not yet used on this controller.
                int id = Enumerable.Range(1, 32).FirstOrDefault(i => _Sequences.All(seq => seq.Id != i));

                // An id of 0 means no number is free, and the settings screen is not opened; with
                // fewer than 32 listed sequences this cannot occur.
                if (id > 0)
                {
                    // The new sequence is added to the list only when the settings screen raises
                    // NewSequenceAdded.
                    DataModel<Sequence> sequenceModel = new DataModel<Sequence>(
                        Sequence.CreateNew(SelectedController.SiteId, SelectedController.ControllerId, id));
                    // Switched back to Normal, since the shared settings view model may have been
                    // left in Bulk by an earlier bulk edit.
                    _SequenceSettingsViewModel.SwitchMode(ControllerOperationMode.Normal);
                    _SequenceSettingsViewModel.SelectedController = _SelectedController;
                    _SequenceSettingsViewModel.SequenceModel = sequenceModel;
                    Activate(_SequenceSettingsViewModel, true);
                }
			}
		}

        private bool CanAddNew()
        {
            // Counts the listed sequences; 32 or more disables adding.
            return ((_Sequences != null) && (_Sequences.Count() < 32));
        }

        protected void Delete()
        {
            // Kept in a local because SelectedSequence is cleared below and the status message
            // still needs its code.
            Sequence sequence = _SelectedSequence;
            if (sequence != null)
            {
                bool conde = MessageServiceHelper.DefaultService.ShowYesNoQuestion(String.Format(
                    "Are you sure you want to delete '{0}' permanently?", sequence.Code));
                // The stored sequence is deleted only after a yes. If Delete returns false, the
                // list, the controller and the selection are left unchanged.
                if (conde && sequence.Delete())
                {
                    // A connected controller is sent the sequence empty, which clears it there.
                    if (IsConnectedToController() && AuthoriseLicense(false))
                    {
                        // Sent only after the stored sequence is gone, and only when a controller
                        // is connected and AuthoriseLicense(false) passes; otherwise the
                        // controller is not contacted here.
                        DaliCommServiceHelper.DefaultService.Gateway.DCBN_DownloadSequence(SelectedController, new Sequence { Id = sequence.Id });
                    }
                    _Sequences.Remove(sequence);
                    // Clearing the selection refreshes all commands through the setter, which also
                    // re-enables adding if the list was full.
                    SelectedSequence = null;
                    CurrentProgressStatus.Complete(string.Format("Sequence '{0}' successfully deleted.", sequence.Code), ActionStatus.Successful);
                }
            }
        }

        protected bool CanDelete()
        {
            return (_SelectedSequence != null);
        }

        private void EditSequenceSettings()
		{
			if (SelectedSequence != null)
			{
                // Normal mode again, since an earlier bulk edit may have left the shared settings
                // view model in Bulk.
                _SequenceSettingsViewModel.SwitchMode(ControllerOperationMode.Normal);
                _SequenceSettingsViewModel.SelectedController = SelectedController;
                _SequenceSettingsViewModel.SequenceModel = new DataModel<Sequence>(SelectedSequence);
                Activate(_SequenceSettingsViewModel, true);
                
			}
		}

        /// <summary>
        /// With similarOnly false, the sequence is created on controllers that lack it; EditBySite
        /// passes true, which changes only controllers that already have a sequence with the same
        /// id.
        /// </summary>
        protected void EditThenCreateBySite()
        {
            DoEditBySite(false);
        }

        protected void EditBySite()
        {
            DoEditBySite(true);
        }
        
        protected void DoEditBySite(bool similarOnly)
        {
            // The site comes from the selected sequence, not from the selected controller.
            if (_SelectedSequence != null)
            {
                // Attempt to get the controllers that are in the same site
                if (this.SelectedSequence.Id > 0)
                {
                    IControllerProxy proxy = DataProxyHelper.DefaultControllerProxy;
                    IList<ControllerInfo> controllers =
                        proxy.FindBySite(this.SelectedSequence.SiteId, false);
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
        
        protected void DoEditByLevel(bool similarOnly)
		{
            // A building level is required because the controllers are looked up by it; without
            // one, the command does nothing.
            if (_SelectedSequence != null && 
                _SelectedSequence.Id > 0 && 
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

        protected void DoEditByLocation(bool similarOnly)
        {
            // Same guard as DoEditByLevel; the lookup here narrows to controllers at this
            // controller's level and address.
            if (_SelectedSequence != null && 
                _SelectedSequence.Id > 0 && 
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
        /// The edited controller is always kept; any other is kept when having a sequence with this
        /// id matches similarOnly, at one Sequence.FindByID lookup per controller. With controller
        /// 7 edited, 8 holding the id and 9 not, similarOnly true keeps 7 and 8, and false keeps 7
        /// and 9. The result is ordered by building level, then address, then id.
        /// </summary>
        protected IList<ControllerInfo> FilterBySimilarity(
            IList<ControllerInfo> controllers,
            int editedControllerId,
            byte sequenceId,
            bool similarOnly)
        {
            // Filter out the controllers to edit, then sort them
            IList<ControllerInfo> results = controllers.
                Where(ctrl => ctrl.ControllerId == editedControllerId ||
                    ((Sequence.FindByID(ctrl.ControllerId, sequenceId) != null) == similarOnly)).
                OrderBy(ctrl => ctrl.BuildingLevel).
                ThenBy(ctrl => ctrl.Address).
                ThenBy(ctrl => ctrl.ControllerId).
                ToList();
            return results;
        }
        
        protected void EditMultipleSequenceSettings(
            IList<ControllerInfo> controllers,
            bool similarOnly)
        {
            try
            {
                // A null or empty candidate list does nothing and shows no message.
                if (controllers != null && controllers.Any())
                {
                    // The sequence id is cast to byte; ids made by AddNew run from 1 to 32, which
                    // fit.
                    IList<ControllerInfo> selectedControllers =
                        this.FilterBySimilarity(
                            controllers,
                            this.SelectedController.ControllerId,
                            (byte)this._SelectedSequence.Id,
                            similarOnly);

                    // A shorter filtered list means some candidates would be skipped, and the user
                    // must agree before the settings screen opens.
                    if (selectedControllers.Count != controllers.Count)
                    {
                        if (!this.WarnUserOfConflictingSequence(
                            _SelectedSequence.Code,
                            similarOnly,
                            controllers,
                            selectedControllers))
                        {
                            // Cancel edit
                            return;
                        }
                    }

                    // Bulk mode with the target list and CopyOnlyToSimilarSequence flag must be set
                    // before SequenceModel and activation so the settings screen opens with the
                    // multi-controller context.
                    _SequenceSettingsViewModel.SwitchMode(
                        ControllerOperationMode.Bulk);
                    _SequenceSettingsViewModel.SelectedController = this.SelectedController;
                    _SequenceSettingsViewModel.TargetControllers = selectedControllers;
                    _SequenceSettingsViewModel.CopyOnlyToSimilarSequence = similarOnly;
                    _SequenceSettingsViewModel.SequenceModel = new DataModel<Sequence>(_SelectedSequence);
                    Activate(_SequenceSettingsViewModel, true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its details, while the user sees only a generic
                // message.
                AppLoggerService.DefaultService.Error("Fail to edit multiple sequences.", ex);
                MessageServiceHelper.DefaultService.ShowError("Fail to edit sequence(s).");
            }
        }
        
        /// <summary>
        /// Returns true only when the user answers yes; false cancels the bulk edit.
        /// </summary>
        protected bool WarnUserOfConflictingSequence(
            string sequenceCode,
            bool similarOnly,
            IList<ControllerInfo> allControllers,
            IList<ControllerInfo> filteredControllers)
        {
            // Get the ids of the skipped controllers
            if (allControllers.Count < filteredControllers.Count)
            {
                AppLoggerService.DefaultService.Warn(
                    "Filtering controller failed; returned list has more objects.");
                return false;
            }

            StringBuilder builder = new StringBuilder();
            // The wording follows the filter: copying only to similar sequences skips controllers
            // without it, creating skips controllers that already have it.
            if (similarOnly)
            {
                builder.AppendFormat(
                    "The following controllers does not have '{0}':", sequenceCode);
            }
            else
            {
                builder.AppendFormat(
                    "The following controllers already have '{0}' configured:", sequenceCode);
            }
            // Ends the heading line so that the skipped controllers start on their own lines.
            builder.AppendLine(string.Empty);
            
            // Skipped controllers are found by id, not by reference, so a filtered copy of the
            // same controller still counts as kept.
            IList<ControllerInfo> skippedControllers = allControllers.
                Where(ctrl => filteredControllers.All(filtered => filtered.ControllerId != ctrl.ControllerId)).
                ToList();

            foreach (ControllerInfo skippedController in skippedControllers)
            {
                // One line per skipped controller, for example "LVL:2/14/CTRL:31"; it shows
                // ActualBuildingLevel, while the sorting used BuildingLevel.
                builder.AppendFormat("LVL:{0}/{1}/CTRL:{2}",
                    skippedController.ActualBuildingLevel,
                    skippedController.Address,
                    skippedController.ControllerId);
                builder.AppendLine(string.Empty);
            }
            // A blank line separates the list from the question.
            builder.AppendLine(string.Empty);
            builder.Append("The controllers above will be skipped. Do you want to proceed?");
            
            return MessageServiceHelper.DefaultService.ShowYesNoQuestion(builder.ToString());
        }
        
        private bool CanEditSequenceSettings()
		{
			return (SelectedSequence != null);
		}

        /// <summary>
        /// A null sequence is ignored; otherwise it is appended and the commands are re-queried, so
        /// reaching 32 sequences disables adding.
        /// </summary>
        protected void SequenceSettingsVM_NewSequenceAdded(Sequence newSequence)
        {
            if (newSequence != null)
            {
                _Sequences.Add(newSequence);
                UpdateCommandsState();
            }
        }

		/// <summary>
		/// Re-queries all nine commands, since the selection and the list size feed every
		/// predicate.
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
