/*
 * Manages the action lists of the selected controller, with ids 1 to 20. Lists can be added,
 * edited, deleted, and started or stopped on the controller through the gateway. Adding and
 * editing both hand a DataModel to one shared CommandSettingsViewModel and activate it. New lists
 * come back through its NewCommandAdded event, which appends and selects them. Deleting runs on a
 * separate task: it asks for confirmation, deletes from the database, tells the controller, then
 * drops the list from ActionLists. Command enabled states are refreshed through
 * UpdateCommandsState when the selection changes or a list is added, and the controller commands
 * also through UpdateCommsCommands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class CommandListViewModel : CommsActivatableViewModel<ICommandListView>
    {
        #region protected properties - Not directly affected
        /// <summary>
        /// AddNew searches this collection for free ids and CanAddNew counts it, so it must be
        /// assigned before anything can be added.
        /// </summary>
        protected AsyncObservableCollection<ActionList> _ActionLists;
        protected ActionList _SelectedActionList;
        protected ICommand _AddNewCommand;
        protected ICommand _EditSettingCommand;
        protected ICommand _DeleteCommand;
        protected ICommand _StartListCommand;
        protected ICommand _StopListCommand;
        protected ICommand _StopAllListCommand;
        /// <summary>
        /// One settings view model serves both adding and editing. Its SelectedController and
        /// CommandModel are overwritten before every activation.
        /// </summary>
        protected CommandSettingsViewModel _CommandSettingsViewModel;
        #endregion

        [ImportingConstructor]
        public CommandListViewModel(ICommandListView view) : base(view)
        {
            _CommandSettingsViewModel = ViewModelFactory.DefaultFactory.Get<CommandSettingsViewModel>();
            // Lists created in the settings editor reach this view model through this event
            // handler.
            _CommandSettingsViewModel.NewCommandAdded += CommandSettingsVM_NewCommandAdded;
        }

        #region public properties - Commands, DataModel,...

        public override int HelpContextId
        {
            get { return 20567; }
        }

        public AsyncObservableCollection<ActionList> ActionLists
        {
            get { return _ActionLists; }
            set
            {
                // No equality check here, so every assignment raises the notification, even with
                // the same collection.
                _ActionLists = value;
                RaisePropertyChanged(() => ActionLists);

                // ViewId is the controller's IdentificationId followed by "/ALLCOMMANDS"; an id of
                // "C1" gives "C1/ALLCOMMANDS". With no controller selected, ViewId keeps its
                // previous value.
                if (_SelectedController != null)
                {
                    ViewId = string.Format("{0}/{1}", _SelectedController.IdentificationId, "ALLCOMMANDS");
                }
            }
        }

        public ActionList SelectedActionList
        {
            get { return _SelectedActionList; }
            set
            {
                if (_SelectedActionList != value)
                {
                    _SelectedActionList = value;
                    RaisePropertyChanged(() => SelectedActionList);

                    // Editing and deleting depend on having a selection, so the command states are
                    // refreshed after the notification.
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

        public ICommand StartListCommand
        {
            get { return _StartListCommand; }
            set
            {
                if (_StartListCommand != value)
                {
                    _StartListCommand = value;
                    RaisePropertyChanged(() => StartListCommand);
                }
            }
        }

        public ICommand StopListCommand
        {
            get { return _StopListCommand; }
            set
            {
                if (_StopListCommand != value)
                {
                    _StopListCommand = value;
                    RaisePropertyChanged(() => StopListCommand);
                }
            }
        }

        public ICommand StopAllListCommand
        {
            get { return _StopAllListCommand; }
            set
            {
                if (_StopAllListCommand != value)
                {
                    _StopAllListCommand = value;
                    RaisePropertyChanged(() => StopAllListCommand);
                }
            }
        }
        #endregion
        
        #region private methods - Private
        protected override void WireCommands()
        {
            // Edit and delete are enabled by a selection, add by the list limit, and the three
            // controller commands by the base class's connection check. Stopping all lists needs
            // no selection.
            _AddNewCommand = new DelegateCommand(AddNew, CanAddNew);
            _EditSettingCommand = new DelegateCommand(EditActionListSettings, IsAnySelected);
            _DeleteCommand = new DelegateCommand(StartDelete, IsAnySelected);
            _StartListCommand = new DelegateCommand(StartList, IsConnectedToController);
            _StopListCommand = new DelegateCommand(StopList, IsConnectedToController);
            _StopAllListCommand = new DelegateCommand(StopAllList, IsConnectedToController);
        }

        private void AddNew()
        {
            // SelectedController is checked again here because CanAddNew looks only at the
            // collection.
            if (SelectedController != null && CanAddNew())
            {
                bool foundId = false;
                int foundId2 = 0;
                // Takes the lowest id from 1 to 20 that no existing list uses. With ids 1, 2 and 4
                // present, ids 1 and 2 are taken, 3 is free, and the loop stops with foundId2 at
                // 3.
                for (int id = 1; id <= 20 && !foundId; id++)
                {
                    if (_ActionLists.Count(act => act.Id == id) == 0)
                    {
                        foundId = true;
                        foundId2 = id;
                    }
                }
                // If all twenty ids are in use, nothing is created and no message is shown.
                if (foundId)
                {
                    DataModel<ActionList> dataModel = new DataModel<ActionList>(
                                new ActionList()
                                {
                                    Actions = "0000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000"    // Set to no command to begin with.
                                }
                            );
                    // The new list carries the controller's site and controller ids, and its code
                    // is LST followed by the id in two digits, so id 3 gives LST03. It is not
                    // saved here; the settings view model activated below receives it for editing.
                    dataModel.Data.SiteId = SelectedController.SiteId;
                    dataModel.Data.ControllerId = SelectedController.ControllerId;
                    dataModel.Data.Id = foundId2;
                    dataModel.Data.Code = string.Format("{0}{1:00}", "LST", foundId2);
                    dataModel.Data.Flags = (short)ActionListFlags.FirstCommand;
                    dataModel.Data.Enabled = true;

                    _CommandSettingsViewModel.SelectedController = _SelectedController;
                    _CommandSettingsViewModel.CommandModel = dataModel;
                    Activate(_CommandSettingsViewModel, true);
                }
            }
        }

        /// <summary>
        /// False while ActionLists is unset. If some existing ids fall outside 1 to 20, Count can
        /// be below 20 with no free id in range, and AddNew then does nothing.
        /// </summary>
        private bool CanAddNew()
        {
            return _ActionLists != null && _ActionLists.Count < 20;
        }

        /// <summary>
        /// Each edit wraps the selected list in a new DataModel. The controller is set on the
        /// settings view model before the model, then the settings view is activated.
        /// </summary>
        private void EditActionListSettings()
        {
            if (SelectedActionList != null)
            {
                _CommandSettingsViewModel.SelectedController = _SelectedController;
                _CommandSettingsViewModel.CommandModel = new DataModel<ActionList>(SelectedActionList);
                Activate(_CommandSettingsViewModel, true);
            }
        }

        private bool IsAnySelected()
        {
            return _SelectedActionList != null;
        }

        /// <summary>
        /// Delete runs on a separate task instead of the calling thread. Failures inside its try
        /// block are caught and reported there.
        /// </summary>
        private void StartDelete()
        {
            Task.Factory.StartNew(() =>
                {
                    Delete();
                });
        }

        private void Delete()
        {
            // The selection is read once so that a selection change while the task runs cannot
            // switch which list is deleted partway through.
            ActionList actionList = _SelectedActionList;
            if (actionList != null)
            {
                bool confirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(
                    string.Format("Are you sure you want to delete '{0}' permanently?", actionList.Code));
                if (!confirmed)
                {
                    return;
                }

                try
                {
                    string text = string.Format("Deleting '{0}'..", actionList.Code);
                    AppLoggerService.DefaultService.Debug(text);
                    CurrentProgressStatus.StartProgressingAuto(text);
                    // The controller is notified, and the list is removed from ActionLists, only
                    // after the database delete returns true. A false result reports failure and
                    // leaves the list in place.
                    if (actionList.Delete())
                    {
                        AppLoggerService.DefaultService.Debug("CommandList deleted from database.");
                        NotifyControllerOnCommandListRemoved(actionList.Id);

                        text = string.Format("Command '{0}' successfully deleted.", actionList.Code);
                        CurrentProgressStatus.Complete(text, ActionStatus.Successful);

                        // The collection is changed here from the worker task.
                        _ActionLists.Remove(actionList);
                    }
                    else
                    {
                        text = string.Format("Failed to delete Command '{0}'.", actionList.Code);
                        CurrentProgressStatus.Complete(text, ActionStatus.Failed);
                        MessageServiceHelper.DefaultService.ShowError(text);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the controller step also land here after the database delete
                    // has already succeeded. In that case the list stays in ActionLists and the
                    // error is shown.
                    string error = string.Format("Failed to delete Command '{0}'.", actionList.Code);
                    DaliLogger.Error(error, ex);
                    CurrentProgressStatus.Complete(error, ActionStatus.Failed);
                    MessageServiceHelper.DefaultService.ShowError(error);
                }
            }
        }

        /// <summary>
        /// Sends the controller a new ActionList with only its Id set, through DCBN_DownloadList.
        /// When no gateway is available the controller is not told, and no error is raised.
        /// </summary>
        private void NotifyControllerOnCommandListRemoved(int commandListId)
        {
            DCBMPrime dcbmPrime = DaliCommServiceHelper.DefaultService.Gateway;
            if (dcbmPrime != null)
            {
                AppLoggerService.DefaultService.Debug("Deleting CommandList from controller..");
                ActionList actionList = new ActionList()
                    {
                        Id = commandListId
                    };
                dcbmPrime.DCBN_DownloadList(SelectedController, actionList);
                AppLoggerService.DefaultService.Debug("CommandList deleted from controller.");
            }
        }

        /// <summary>
        /// Sends the selected list's id, cast to a byte, with true to start it. Ids from AddNew
        /// stay within 1 to 20, so the cast keeps the value.
        /// </summary>
        private void StartList()
        {
            if (_SelectedActionList != null && IsConnectedToController())
            {
                DCBMPrime dcbmPrime = DaliCommServiceHelper.DefaultService.Gateway;
                dcbmPrime.DCBN_SendActionList(_SelectedController, (byte)_SelectedActionList.Id, true);
                CurrentProgressStatus.Complete("Start List command sent.", ActionStatus.Successful);
            }
        }

        /// <summary>
        /// Same message as StartList, but with false to stop the selected list.
        /// </summary>
        private void StopList()
        {
            if (_SelectedActionList != null && IsConnectedToController())
            {
                DCBMPrime dcbmPrime = DaliCommServiceHelper.DefaultService.Gateway;
                dcbmPrime.DCBN_SendActionList(_SelectedController, (byte)_SelectedActionList.Id, false);
                CurrentProgressStatus.Complete("Stop List command sent.", ActionStatus.Successful);
            }
        }

        /// <summary>
        /// Sends id 0 with false, which the status text reports as stopping all lists. No selection
        /// is needed.
        /// </summary>
        private void StopAllList()
        {
            if (IsConnectedToController())
            {
                DCBMPrime dcbmPrime = DaliCommServiceHelper.DefaultService.Gateway;
                dcbmPrime.DCBN_SendActionList(_SelectedController, 0, false);
                CurrentProgressStatus.Complete("Stop All List command sent.", ActionStatus.Successful);
            }
        }

        /// <summary>
        /// Appends through the ActionLists getter, so the collection must already be assigned.
        /// Selecting the list refreshes command states only when the selection actually changes.
        /// The explicit UpdateCommandsState call covers the case where the list was already
        /// selected.
        /// </summary>
        protected void CommandSettingsVM_NewCommandAdded(ActionList newActionList)
        {
            if (newActionList != null)
            {
                ActionLists.Add(newActionList);
                SelectedActionList = newActionList;
                UpdateCommandsState();
            }
        }

        /// <summary>
        /// Covers add, edit and delete, then the controller commands through the overridden
        /// UpdateCommsCommands.
        /// </summary>
        private void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_AddNewCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
            UpdateCommsCommands();
        }

        /// <summary>
        /// Raises CanExecuteChanged on the three controller commands, then lets the base class
        /// refresh its own commands.
        /// </summary>
        protected override void UpdateCommsCommands()
        {
            CommandHelper.RaiseCanExecuteChanged(_StartListCommand);
            CommandHelper.RaiseCanExecuteChanged(_StopAllListCommand);
            CommandHelper.RaiseCanExecuteChanged(_StopListCommand);
            base.UpdateCommsCommands();
        }
        #endregion
    }
}
