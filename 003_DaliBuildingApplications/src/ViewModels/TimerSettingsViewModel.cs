/*
 * Edits one controller timer, and optionally a group's action at that timer, then writes the
 * result to the database and, when it can, to the connected controller. UpdateTimer passes in both
 * models. Setting the timer model names the view and rebuilds the list of free timer numbers.
 * Update saves whichever model is new or edited, rebuilds the group's time zones and downloads the
 * timer when a controller is selected, licensed and connected. It then raises at most one timer
 * event so the tree can follow. Save runs Update and then Hide on a background task, and Hide asks
 * before discarding edits and then steps back to an earlier view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Common.TreeView;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Edits a timer of a controller and, when opened from a group, the group's action at that
    /// timer. Saved timers are sent to the connected controller.
    /// </summary>
    [Export]
    public class TimerSettingsViewModel : CommsActivatableViewModel<ITimerSettingsView>
    {
        #region DEFINITIONS

        /// <summary>
        /// Update raises at most one of NewTimerAdded and TimerIdUpdated per save, and may also
        /// raise NewGroupTimerAdded in the same save.
        /// </summary>
        public event NewTimerAddedHandler NewTimerAdded;
        public event NewGroupTimerActionAddedHandler NewGroupTimerAdded;
        public event TimerIdUpdatedHandler TimerIdUpdated;

        #endregion DEFINITIONS


        #region FIELDS

        /// <summary>
        /// Taken from the factory in the constructor; Update checks it for null before renaming the
        /// tree item.
        /// </summary>
        protected MainViewModel _MainVM;

        private DataModel<Timer> _TimerModel;
        private DataModel<GroupTimer> _GroupTimerModel;
        /// <summary>
        /// Holds (display code, timer number) pairs offered as number choices. It starts empty and
        /// RefreshTimerIdSelections replaces it whole rather than changing it in place.
        /// </summary>
        private IList<KeyValuePair<string, int>> _TimerIdSelections;

        private ICommand _SaveCommand;
        private ICommand _UpdateCommand;
        private ICommand _CancelCommand;

        #endregion FIELDS


        #region CTOR

        [ImportingConstructor]
        public TimerSettingsViewModel(ITimerSettingsView view)
            : base(view)
        {
            _MainVM = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            _TimerIdSelections = new List<KeyValuePair<string, int>>();
        }

        #endregion CTOR


        #region ICommsActivatableViewModel Implementation

        /// <summary>
        /// The group schedule topic when opened from a group, else the timer topic.
        /// </summary>
        public override int HelpContextId
        {
            get
            {
                return (int)(_GroupTimerModel != null
                    ? HelpContextConstant.HelpContextIdValue.GroupSchedule
                    : HelpContextConstant.HelpContextIdValue.GeneralTimer);
            }
        }

        #endregion ICommsActivatableViewModel Implementation


        #region PROPERTIES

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

        public ICommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                if (_UpdateCommand != value)
                {
                    _UpdateCommand = value;
                    RaisePropertyChanged(() => UpdateCommand);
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

        public DataModel<Timer> TimerModel
        {
            get { return _TimerModel; }
            protected set
            {
                if (_TimerModel != value)
                {
                    _TimerModel = value;
                    RaisePropertyChanged(() => TimerModel);

                    // A null model leaves the earlier ViewId, title and number list as they were.
                    if (_TimerModel != null)
                    {
                        ViewId = TimerTreeViewItem.GenerateKey(_TimerModel.Data.SiteId, _TimerModel.Data.ControllerId, _TimerModel.Data.Code);
                        // The title is the view key, a colon, a space and the timer's description.
                        ViewTitle = string.Format("{0}: {1}", ViewId, _TimerModel.Data.Description);
                        // The timer's own number is passed so it stays selectable even though it
                        // is taken. A new timer without a number passes 0, which matches none of 1
                        // to 128.
                        RefreshTimerIdSelections(_TimerModel.Data.Id ?? 0);
                    }
                }
            }
        }

        /// <summary>
        /// The group's action at this timer; null when the timer is edited on its own.
        /// </summary>
        public DataModel<GroupTimer> GroupTimerModel
        {
            get { return _GroupTimerModel; }
            protected set
            {
                if (_GroupTimerModel != value)
                {
                    _GroupTimerModel = value;
                    RaisePropertyChanged(() => GroupTimerModel);
                }
            }
        }

        /// <summary>
        /// The free timer numbers of the controller (1 to 128) and the timer's own, as
        /// (code, number) pairs.
        /// </summary>
        public IList<KeyValuePair<string, int>> TimerIdSelections
        {
            get { return _TimerIdSelections; }
            set
            {
                if (_TimerIdSelections != value)
                {
                    _TimerIdSelections = value;
                    RaisePropertyChanged(() => TimerIdSelections);
                }
            }
        }

        #endregion PROPERTIES


        #region METHODS

        protected override void WireCommands()
        {
            // Save stores and closes on a background task, Update stores and keeps the editor
            // open, and Cancel goes through Hide, which asks before throwing edits away.
            SaveCommand = new DelegateCommand(() => Save());
            UpdateCommand = new DelegateCommand(() => Update());
            CancelCommand = new DelegateCommand(() => Hide());
        }

        /// <summary>
        /// Sets the timer to edit, and the group's action at it (null when there is none).
        /// </summary>
        public void UpdateTimer(DataModel<Timer> timerModel, DataModel<GroupTimer> groupTimerModel)
        {
            // The group model is set first, so handlers of the TimerModel change already see the
            // matching group model and help topic.
            GroupTimerModel = groupTimerModel;
            TimerModel = timerModel;
        }

        public override void PreActivate()
        {
            base.PreActivate();
            // Runs after the base preparation on every activation, so the view opens on its
            // default tab each time.
            ViewCore.ActivateDefaultTab();
        }

        public void Save()
        {
            // Runs on a thread-pool task, so Save returns before the database and controller work
            // ends. Any exception from Update or Hide is caught here, shown to the user, marked as
            // a failed progress step and logged.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Update();
                    // Reached only when Update did not throw, so a failed save leaves the editor
                    // open.
                    Hide();
                }
                catch (Exception ex)
                {
                    string infoMessage = string.Format("Failed to update Timer '{0}'.", _TimerModel.Data.Code);
                    MessageServiceHelper.DefaultService.ShowError(infoMessage);
                    CurrentProgressStatus.Complete(infoMessage, ActionStatus.Failure);
                    DaliLogger.Error(infoMessage, ex);
                }
            });
        }

        /// <summary>
        /// Saves the timer (and the group's action at it) when edited or new, then sends the timer
        /// (and the group's time zones) to the connected controller.
        /// </summary>
        public void Update()
        {
            // A timer that was never stored counts as changed even when unedited, so a new timer
            // is written on its first save. A group action counts only when edited.
            bool isTimerDirty = _TimerModel != null && (_TimerModel.IsDirty || !_TimerModel.Data.IsInDatabase);
            bool isGroupTimerDirty = _GroupTimerModel != null && _GroupTimerModel.IsDirty;

            if (isTimerDirty || isGroupTimerDirty)
            {
                CurrentProgressStatus.StartProgressingAuto("Updating Database..");

                bool isSyncedToController = false;
                // These flags are read before the code is rewritten and before anything is saved.
                // They choose which event or tree update follows at the end.
                bool isNewTimer = !_TimerModel.Data.IsInDatabase;
                bool isDescriptionModified = _TimerModel.Data.Description != _TimerModel.CachedData.Description;
                bool isIdModified = _TimerModel.Data.Id != _TimerModel.CachedData.Id;

                // The code follows the number: TIM001 for timer 1.
                _TimerModel.Data.Code = string.Format("TIM{0:000}", _TimerModel.Data.Id);
                // Saved after the code is set, so the stored code matches the chosen number.
                _TimerModel.Save();

                bool isNewGroupTimer = false;
                Group group = null;
                if (_GroupTimerModel != null)
                {
                    isNewGroupTimer = !_GroupTimerModel.Data.IsInDatabase;
                    // The group action takes the timer's TimerId, read only after the timer's
                    // save.
                    _GroupTimerModel.Data.TimerId = _TimerModel.Data.TimerId;
                    _GroupTimerModel.Save();

                    // The group's time zone masks are made again from its stored actions, as its
                    // own save makes them.
                    group = Group.FindByControllerId(_TimerModel.Data.ControllerId).Single(g => g.GroupId == _GroupTimerModel.Data.GroupId);
                    // The Single call above throws when no group of the controller, or more than
                    // one, has that GroupId. When Update runs from Save, that error is caught and
                    // reported there.
                    group.Save();
                }

                // The checks run left to right: with no controller selected, AuthoriseLicense and
                // IsConnectedToController are not called, and the database save stands without a
                // sync.
                if (_SelectedController != null && AuthoriseLicense(false) && IsConnectedToController())
                {
                    CurrentProgressStatus.Status = "Syncing to Controller..";
                    DCBMPrime gateway = DaliCommServiceHelper.DefaultService.Gateway;
                    // The timer number is sent as a byte; numbers 1 to 128 from the selection list
                    // fit.
                    gateway.DCBN_DownloadTimer(_SelectedController, (byte)_TimerModel.Data.Id);

                    // The group's time zones go as the group editor sends them: cleared, then 1 to
                    // 100.
                    if (group != null)
                    {
                        // Needs group.Id to have a value, or Value throws.
                        gateway.DCBN_ClearGlueTimezones(_SelectedController, (byte)group.Id.Value);
                        // The byte counter stops at 100, before it could wrap past 255, so every
                        // sync with a group makes 100 download calls after the clear.
                        for (byte timezoneCode = 1; timezoneCode <= 100; timezoneCode++)
                        {
                            gateway.DCBN_DownloadGlueTZ(_SelectedController, group, timezoneCode, false);
                        }
                    }
                    // Set only when every gateway call above returned without throwing.
                    isSyncedToController = true;
                }

                // For controller 3 and timer 12 this reads "Timer 'CTRL:3/TIM012' successfully
                // synced.", or ends in "updated" when only the database changed.
                string updatedMessage = string.Format("Timer 'CTRL:{0}/{1}' successfully {2}.", _TimerModel.Data.ControllerId, _TimerModel.Data.Code, isSyncedToController ? "synced" : "updated");
                CurrentProgressStatus.Complete(updatedMessage, ActionStatus.Success);

                // Only one branch runs: a new timer wins over a number change, which wins over a
                // description change. A renamed existing timer is renamed in the tree directly,
                // without an event.
                if (isNewTimer)
                {
                    OnNewTimerAdded(_TimerModel.Data);
                }
                else if (isIdModified)
                {
                    // The previous number comes from the cached copy, or 0 when it has none.
                    OnTimerIdUpdated(_TimerModel.CachedData.Id ?? 0, _TimerModel.Data);
                }
                else if (isDescriptionModified && _MainVM != null)
                {
                    _MainVM.TreeView.UpdateItemName(_TimerModel.Data);
                }

                // Independent of the timer branches, so a new timer with a new group action raises
                // both events.
                if (isNewGroupTimer)
                {
                    OnNewGroupTimerAdded(_GroupTimerModel.Data);
                }
            }
        }

        /// <summary>
        /// Returns false when the user keeps unsaved changes; otherwise the edits are undone.
        /// </summary>
        protected bool TryCancel()
        {
            // Unlike Update, this counts a never-stored but unedited timer as clean, so closing it
            // asks nothing.
            bool isDirty = (_TimerModel != null && _TimerModel.IsDirty) || (_GroupTimerModel != null && _GroupTimerModel.IsDirty);

            if (isDirty)
            {
                // Answering No returns false and keeps both models as edited.
                if (!MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?"))
                {
                    return false;
                }

                // Both models are rolled back, not only the edited one.
                if (_TimerModel != null)
                    _TimerModel.CancelEdit();
                if (_GroupTimerModel != null)
                    _GroupTimerModel.CancelEdit();
            }
            return true;
        }

        public void Hide()
        {
            if (TryCancel())
            {
                // When ActivatePrevious(false) returns false and this view is still shown, the
                // tree selection moves up one level instead.
                if (!ActivatePrevious(false) && IsViewActive)
                {
                    // Read from the factory's MainViewModelInstance rather than the _MainVM field;
                    // the step is skipped when it is null.
                    MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainViewModel != null)
                        mainViewModel.TreeView.SelectUpOneLevel();
                }
            }
        }

        protected void RefreshTimerIdSelections(int activeTimerId)
        {
            // With no controller selected, the list stays as it was.
            if (_SelectedController != null)
            {
                try
                {
                    IList<Timer> loadedTimers = Timer.FindByController(_SelectedController.SiteId, _SelectedController.ControllerId);
                    IList<KeyValuePair<string, int>> selections = new List<KeyValuePair<string, int>>();

                    // If the controller holds timers 1, 2 and 5 and the active number is 2, the
                    // list is TIM002, TIM003, TIM004, then TIM006 to TIM128. With an active number
                    // of 0, TIM002 is left out as well.
                    for (int timerId = 1; timerId <= 128; timerId++)
                    {
                        if (timerId == activeTimerId || loadedTimers.All(tim => tim.Id != timerId))
                        {
                            selections.Add(new KeyValuePair<string, int>(string.Format("TIM{0:000}", timerId), timerId));
                        }
                    }

                    // A new list object is assigned each time, so the setter always raises
                    // PropertyChanged once.
                    TimerIdSelections = selections;
                }
                catch (Exception ex)
                {
                    // If the lookup fails, the error is logged and the previous list stays.
                    AppLoggerService.DefaultService.Error("Fail to populate timer list.", ex);
                }
            }
        }

        /// <summary>
        /// Each On method raises its event only when it has subscribers.
        /// </summary>
        protected void OnNewTimerAdded(Timer newTimer)
        {
            if (NewTimerAdded != null)
                NewTimerAdded(newTimer);
        }

        protected void OnNewGroupTimerAdded(GroupTimer newGroupTimer)
        {
            if (NewGroupTimerAdded != null)
                NewGroupTimerAdded(newGroupTimer);
        }

        protected void OnTimerIdUpdated(int previousTimerId, Timer timer)
        {
            if (TimerIdUpdated != null)
                TimerIdUpdated(previousTimerId, timer);
        }

        #endregion METHODS
    }
}
