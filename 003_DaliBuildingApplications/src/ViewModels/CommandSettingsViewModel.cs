/*
 * Edits one command (an ActionList held in a DataModel) as an ordered list of steps shown in a
 * view. Assigning CommandModel builds the Steps collection from the model's steps, sets the view
 * id and title, and reloads the groups offered by the shared step-settings view model. The delete,
 * move and edit commands then act on Steps and SelectedStep. Update writes Steps back into the
 * model and saves it when dirty. If a controller is connected, it also downloads the command
 * there, then reports progress and raises NewCommandAdded on a first save. Hide and deactivation
 * go through TryCancel, which asks before discarding unsaved edits, except while a step is being
 * edited.
 */
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Waf.Applications;
using Dali.Common;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Exported for composition; the view arrives through the importing constructor below.
    /// </summary>
    [Export]
    public class CommandSettingsViewModel : CommsActivatableViewModel<ICommandSettingsView>
    {
        #region Event

        #region NewCommandAdded
        /// <summary>
        /// Raised from Update with the saved ActionList, but only when the command was not yet in
        /// the database before that save.
        /// </summary>
        public event NewCommandAddedHandler NewCommandAdded;
        #endregion

        #endregion

        #region Variables

        /// <summary>
        /// Command being edited; StoreStepSettings assigns _Steps to its Data.Steps, so the model
        /// reflects reordering or resets only after that call.
        /// </summary>
        protected DataModel<ActionList> _CommandModel;
        /// <summary>
        /// Working list of steps bound to the view; Move reorders it in place, and it is written
        /// back to the model before each save or cancel check.
        /// </summary>
        protected AsyncObservableCollection<CommandStep> _Steps;
        protected CommandStep _SelectedStep;
        /// <summary>
        /// Set by EditSetting and cleared by PreActivate; while true, PreDeactivate lets this view
        /// go without the discard prompt.
        /// </summary>
        private bool _IsConfiguringCommandStep;

        protected ICommand _SaveCommand;
        protected ICommand _UpdateCommand;
        protected ICommand _CancelCommand;
        protected ICommand _EditSettingCommand;
        protected ICommand _DeleteCommand;
        protected ICommand _MoveUpCommand;
        protected ICommand _MoveDownCommand;

        #endregion

        #region Sub ViewModels

        /// <summary>
        /// Step editor shared with EditSetting, which hands it the selected step, and with
        /// ReloadAvailableGroups, which feeds it the controller's groups.
        /// </summary>
        protected StepSettingsViewModel _StepSettingsViewModel;

        #endregion

        #region Constructor

        [ImportingConstructor]
        public CommandSettingsViewModel(ICommandSettingsView view)
            : base(view)
        {
            _StepSettingsViewModel = ViewModelFactory.DefaultFactory.Get<StepSettingsViewModel>();
        }

        #endregion

        #region Properties

        #region HelpContextId

        public override int HelpContextId
        {
            get
            {
                return 20568;
            }
        }

        #endregion

        #region SaveCommand

        public ICommand SaveCommand
        {
            get
            {
                return _SaveCommand;
            }
            set
            {
                // Notifies only on a real change so bindings are not refreshed needlessly; the
                // other command properties follow the same pattern.
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        #endregion

        #region UpdateCommand

        public ICommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                if (_UpdateCommand != value)
                {
                    _UpdateCommand = value;
                    RaisePropertyChanged(() => UpdateCommand);
                }
            }
        }

        #endregion

        #region CancelCommand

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

        #region EditSettingCommand

        public ICommand EditSettingCommand
        {
            get
            {
                return _EditSettingCommand;
            }
            set
            {
                if (_EditSettingCommand != value)
                {
                    _EditSettingCommand = value;
                    RaisePropertyChanged(() => EditSettingCommand);
                }
            }
        }

        #endregion

        #region DeleteCommand

        public ICommand DeleteCommand
        {
            get
            {
                return _DeleteCommand;
            }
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

        #region MoveUpCommand

        public ICommand MoveUpCommand
        {
            get
            {
                return _MoveUpCommand;
            }
            set
            {
                if (_MoveUpCommand != value)
                {
                    _MoveUpCommand = value;
                    RaisePropertyChanged(() => MoveUpCommand);
                }
            }
        }

        #endregion

        #region MoveDownCommand

        public ICommand MoveDownCommand
        {
            get
            {
                return _MoveDownCommand;
            }
            set
            {
                if (_MoveDownCommand != value)
                {
                    _MoveDownCommand = value;
                    RaisePropertyChanged(() => MoveDownCommand);
                }
            }
        }

        #endregion

        #region CommandModel

        public DataModel<ActionList> CommandModel
        {
            get
            {
                return _CommandModel;
            }
            set
            {
                if (_CommandModel != value)
                {
                    _CommandModel = value;
                    RaisePropertyChanged(() => CommandModel);

                    // A null model sets Steps to null; otherwise Steps is built from the model's
                    // current steps, keeping their order.
                    Steps = _CommandModel != null ? new AsyncObservableCollection<CommandStep>(_CommandModel.Data.Steps) : null;

                    if (_CommandModel != null)
                    {
                        ViewId = _CommandModel.Data.IdentificationId;
                        // Example: IdentificationId 5 and Description "Lobby" give the title "5:
                        // Lobby".
                        ViewTitle = string.Format("{0}: {1}", _CommandModel.Data.IdentificationId, _CommandModel.Data.Description);
                    }

                    // Runs even when the model becomes null, in which case ReloadAvailableGroups
                    // leaves the step editor's groups as they were.
                    ReloadAvailableGroups();
                }
            }
        }

        #endregion

        #region Steps

        public AsyncObservableCollection<CommandStep> Steps
        {
            get { return _Steps; }
            set
            {
                if (_Steps != value)
                {
                    _Steps = value;
                    RaisePropertyChanged(() => Steps);
                }
            }
        }

        #endregion

        #region SelectedStep

        public CommandStep SelectedStep
        {
            get
            {
                return _SelectedStep;
            }
            set
            {
                if (_SelectedStep != value)
                {
                    _SelectedStep = value;
                    RaisePropertyChanged(() => SelectedStep);
                }

                // Runs even when the value is unchanged, so re-selecting the same step still
                // refreshes the Delete and move buttons.
                UpdateCommandsState();
            }
        }

        #endregion

        #endregion

        #region Methods

        // Override Methods
        #region WireCommands

        protected override void WireCommands()
        {
            // Cancel maps to Hide, which prompts before discarding. Only Delete and the two move
            // commands have CanExecute checks, and UpdateCommandsState refreshes them.
            SaveCommand = new DelegateCommand(Save);
            UpdateCommand = new DelegateCommand(Update);
            CancelCommand = new DelegateCommand(Hide);
            EditSettingCommand = new DelegateCommand(EditSetting);
            DeleteCommand = new DelegateCommand(Delete, CanDelete);
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
        }

        #endregion

        // Public Methods
        #region Save

        public void Save()
        {
            // Update and then Hide run in sequence inside one task, so Hide starts only after
            // Update returns, while Save itself returns without waiting for either.
            Task.Factory.StartNew(() =>
            {
                Update();
                Hide();
            });
        }

        #endregion

        #region Update

        public void Update()
        {
            // Steps is written back first so the saved data includes the current order and
            // contents of the working list.
            StoreStepSettings();

            if (CommandModel != null && CommandModel.IsDirty)
            {
                // Read before Save so that NewCommandAdded reflects whether the command existed
                // before this save.
                var isNewCommand = !CommandModel.Data.IsInDatabase;
                CommandModel.Save();

                if (IsConnectedToController())
                {
                    // Pushes the saved list to the selected controller by its Id cast to byte.
                    // With a connection the message reports the command as synced; without one it
                    // is reported only as updated.
                    DaliCommServiceHelper.DefaultService.Gateway.DCBN_DownloadList(SelectedController, (byte)CommandModel.Data.Id);

                    var messageOnDownloadSuccess = string.Format("Command 'CTRL:{0}/{1}' successfully synced.", CommandModel.Data.ControllerId, CommandModel.Data.Code);

                    CurrentProgressStatus.Complete(messageOnDownloadSuccess, ActionStatus.Success);
                }
                else
                {
                    var messageOnDownloadSuccess = string.Format("Command 'CTRL:{0}/{1}' successfully updated.", CommandModel.Data.ControllerId, CommandModel.Data.Code);

                    CurrentProgressStatus.Complete(messageOnDownloadSuccess, ActionStatus.Success);
                }

                // Raise Cmd added event
                if (isNewCommand)
                {
                    OnNewCommandAdded(CommandModel.Data);
                }
            }
        }

        #endregion

        #region TryCancel

        protected bool TryCancel()
        {
            StoreStepSettings();

            if (CommandModel != null && CommandModel.IsDirty)
            {
                // Only a No answer (false) keeps the edits and stops the close; any other answer
                // rolls the model back with CancelEdit and lets the caller proceed.
                var modified = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                if (modified == false)
                {
                    return false;
                }

                CommandModel.CancelEdit();
            }

            return true;
        }

        #endregion

        #region Hide

        public void Hide()
        {
            if (TryCancel())
            {
                // When ActivatePrevious reports that no earlier view could be shown, the main tree
                // selection moves up one level instead, so the user is not left on a closed view.
                if (!ActivatePrevious(false))
                {
                    // If cannot activate previous, then activate its parent view
                    var mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainViewModel != null)
                    {
                        mainViewModel.TreeView.SelectUpOneLevel();
                    }
                }
            }
        }

        #endregion

        #region StoreStepSettings

        protected void StoreStepSettings()
        {
            if (_CommandModel != null)
            {
                // Called before every save and every cancel check so the model sees the current
                // order and contents of Steps.
                _CommandModel.Data.Steps = _Steps;
            }
        }

        #endregion

        #region EditSetting

        protected void EditSetting()
        {
            if (_SelectedStep != null)
            {
                // The editor gets a new DataModel wrapping the selected step, and the step is
                // marked enabled, so configuring a step makes it active.
                _StepSettingsViewModel.IsTargetted = true;

                _StepSettingsViewModel.SelectedStepModel = new DataModel<CommandStep>(_SelectedStep);
                _StepSettingsViewModel.SelectedStepModel.Data.IsEnabled = true;

                // Flag confirm that we are going to configure the steps solely, regardless of any data changes
                _IsConfiguringCommandStep = true;

                // The flag set just before this stops PreDeactivate from asking to discard changes
                // when this view gives way to the step editor.
                Activate(_StepSettingsViewModel, true);
            }
        }

        #endregion

        #region Delete

        protected void Delete()
        {
            if (_SelectedStep != null)
            {
                // Deletes by calling Reset on the step rather than removing it from Steps, so the
                // count and positions of the steps stay the same.
                _SelectedStep.Reset();
            }
        }

        protected bool CanDelete()
        {
            // Only an enabled selected step can be deleted, so a step that is not enabled leaves
            // the Delete button disabled.
            return _SelectedStep != null && _SelectedStep.IsEnabled == true;
        }

        #endregion

        #region MoveUp

        protected void Move(CommandStep selected, bool isMoveUp)
        {
            // Example: moving the step at index 2 up gives endIndex 1. The two steps swap their
            // StepNo values and then their positions, so each list position keeps the StepNo it
            // had.
            var startIndex = this._Steps.IndexOf(selected);

            //We manually disable the current selection to avoid unwanted Step Config View to be displayed
            this.SelectedStep = null;

            // Callers check CanMoveUp or CanMoveDown first, which keeps endIndex inside the list.
            var endIndex = startIndex + (isMoveUp ? -1 : 1);


            // The original StepNo is held here because the next line overwrites it.
            int startingIndex = this._Steps[startIndex].StepNo;

            this._Steps[startIndex].StepNo = this._Steps[endIndex].StepNo;
            this._Steps[endIndex].StepNo = startingIndex;

            // After the swap, SelectedStep is set back, which raises the change notification again
            // and rechecks the move commands at the step's new index.
            _Steps.Swap(startIndex, endIndex);

            //After the swap, let's manually set back the selected Step
            this.SelectedStep = selected;
        }

        protected void MoveUp()
        {
            if (_SelectedStep != null && CanMoveUp())
            {
                Move(_SelectedStep, true);
            }
        }

        protected bool CanMoveUp()
        {
            if (_SelectedStep != null)
            {
                var index = this._Steps.IndexOf(_SelectedStep);
                // Example: the first step (index 0) cannot move up, and a step that is not found
                // in Steps gives -1, which also fails.
                return index > 0;
            }

            return false;
        }

        #endregion

        #region MoveDown

        protected void MoveDown()
        {
            if (_SelectedStep != null && CanMoveDown())
            {
                Move(_SelectedStep, false);
            }
        }

        protected bool CanMoveDown()
        {
            if (_SelectedStep != null)
            {
                var index = this._Steps.IndexOf(_SelectedStep);
                // Example: with 4 steps, only indices 0 to 2 can move down.
                return index < this._Steps.Count - 1;
            }

            return false;
        }

        #endregion

        #region ReloadAvailableGroups

        protected void ReloadAvailableGroups()
        {
            if (_CommandModel != null)
            {
                // Looks up groups for the command's controller, passing a fixed DaliLine value,
                // and gives them to the step editor so its group choices match this command.
                var availableGroups = Group.FindByControllerId(_CommandModel.Data.ControllerId, (DaliLine)99);
                _StepSettingsViewModel.AvailableGroups = availableGroups;
            }
        }

        #endregion

        #region OnNewCommandAdded

        protected void OnNewCommandAdded(ActionList newCommand)
        {
            if (NewCommandAdded != null)
            {
                NewCommandAdded(newCommand);
            }
        }

        #endregion

        #region UpdateCommandsState

        private void UpdateCommandsState()
        {
            // Asks the three commands that have CanExecute checks to re-query them, so their
            // buttons follow the current selection.
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveUpCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveDownCommand);
        }

        #endregion

        // Override Methods
        #region PreActivate

        public override void PreActivate()
        {
            base.PreActivate();
            // Each activation clears the flag set by EditSetting, so the discard prompt applies
            // again once this view is active.
            _IsConfiguringCommandStep = false;
        }

        #endregion

        #region PreDeactivate

        /// <summary>
        /// Returning false keeps this view active; outside step editing, that happens only when
        /// TryCancel finds dirty data and the user declines to discard it.
        /// </summary>
        public override bool PreDeactivate()
        {
            // While a step is being configured, allow deactivation without prompting
            if (_IsConfiguringCommandStep)
            {
                return true;
            }
            else
            {
                // Continue with deactivation calling TryCancel
                return TryCancel();
            }
        }

        #endregion

        #endregion
    }
}
