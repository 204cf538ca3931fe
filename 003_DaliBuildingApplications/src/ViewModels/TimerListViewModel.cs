/*
 * Lists the timers of the selected controller and lets the user add, edit or delete them. Add and
 * Edit both pass a timer to the shared TimerSettingsViewModel, switch its mode, set its controller
 * and activate it. A new timer joins this list only when that view model raises NewTimerAdded.
 * Delete asks for confirmation and deletes the timer. If the controller is connected and licensed,
 * Delete also sends it the timer number to clear it there. The list holds at most 128 timers,
 * numbered from 1 to 128.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class TimerListViewModel : CommsActivatableViewModel<ITimerListView>
    {
        /// <summary>
        /// Replaced as a whole through Timers. It stays null until set, and that keeps Add
        /// disabled.
        /// </summary>
        protected AsyncObservableCollection<Timer> _Timers;
        /// <summary>
        /// Edit and Delete act on this timer and are enabled only while it is set.
        /// </summary>
        protected Timer _SelectedTimer;

        private readonly TimerSettingsViewModel _TimerSettingsViewModel;
        private ICommand _AddNewCommand;
        private ICommand _EditSettingCommand;
        private ICommand _DeleteCommand;

        [ImportingConstructor]
        public TimerListViewModel(ITimerListView view)
            : base(view)
        {
            // The settings view model is shared with the tree and the group editor; timers it
            // creates are added to this list through NewTimerAdded.
            _TimerSettingsViewModel = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();
            _TimerSettingsViewModel.NewTimerAdded += TimerSettingsVM_NewTimerAdded;
        }

        public override int HelpContextId
        {
            get { return (int)HelpContextConstant.HelpContextIdValue.ListTimer; }
        }

        #region Properties

        public AsyncObservableCollection<Timer> Timers
        {
            get { return _Timers; }
            set
            {
                // Raises a change even when the same collection is assigned. It does not refresh
                // the commands.
                _Timers = value;
                RaisePropertyChanged(() => Timers);
                if (_SelectedController != null)
                {
                    // Names the view after the controller; for example, identification "C7" gives
                    // "C7/ALLTIMERS". When no controller is selected, ViewId is left unchanged.
                    ViewId = string.Format("{0}/ALLTIMERS", _SelectedController.IdentificationId);
                }
            }
        }

        public Timer SelectedTimer
        {
            get { return _SelectedTimer; }
            set
            {
                if (_SelectedTimer != value)
                {
                    _SelectedTimer = value;
                    RaisePropertyChanged(() => SelectedTimer);
                    // The selection gates Edit and Delete, so every change re-queries all three
                    // commands.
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

        #endregion

        #region Functions and Commands

        protected override void WireCommands()
        {
            // Edit and Delete share one check, that a timer is selected. Add needs a list that
            // still has room.
            _AddNewCommand = new DelegateCommand(AddNew, CanAddNew);
            _EditSettingCommand = new DelegateCommand(EditTimerSettings, IsAnySelected);
            _DeleteCommand = new DelegateCommand(Delete, IsAnySelected);
        }

        private void AddNew()
        {
            if ((SelectedController != null) && CanAddNew())
            {
                // The lowest timer number from 1 to 128 not yet used on this controller.
                int id = Enumerable.Range(1, 128).FirstOrDefault(i => _Timers.All(tim => tim.Id != i));

                // FirstOrDefault returns 0 when every number from 1 to 128 is taken, and then
                // nothing is created. With timers 1, 2 and 4 present, id is 3.
                if (id > 0)
                {
                    // The new timer is added to the list only when the settings screen raises
                    // NewTimerAdded.
                    DataModel<Timer> timerModel = new DataModel<Timer>(
                        Timer.CreateNew(SelectedController.SiteId, SelectedController.ControllerId, id));
                    // Normal mode is used for a new timer, and Edit mode for an existing one in
                    // EditTimerSettings. The mode, controller and timer are all set before
                    // Activate opens the screen.
                    _TimerSettingsViewModel.SwitchMode(ControllerOperationMode.Normal);
                    _TimerSettingsViewModel.SelectedController = _SelectedController;
                    _TimerSettingsViewModel.UpdateTimer(timerModel, null);
                    Activate(_TimerSettingsViewModel, true);
                }
            }
        }

        private bool CanAddNew()
        {
            // At 128 timers Add is disabled, matching the 1 to 128 range that AddNew searches.
            return (_Timers != null) && (_Timers.Count < 128);
        }

        private void EditTimerSettings()
        {
            if (SelectedTimer != null)
            {
                // Uses the same steps as AddNew, but in Edit mode with the selected timer wrapped
                // in a new DataModel.
                _TimerSettingsViewModel.SwitchMode(ControllerOperationMode.Edit);
                _TimerSettingsViewModel.SelectedController = _SelectedController;
                _TimerSettingsViewModel.UpdateTimer(new DataModel<Timer>(SelectedTimer), null);
                Activate(_TimerSettingsViewModel, true);
            }
        }

        private bool IsAnySelected()
        {
            return _SelectedTimer != null;
        }

        protected void Delete()
        {
            // Kept in a local variable because SelectedTimer is cleared below, while the code and
            // number are still needed afterwards.
            Timer timer = _SelectedTimer;
            if (timer != null)
            {
                bool confirmed = MessageServiceHelper.DefaultService.ShowYesNoQuestion(string.Format(
                    "Are you sure you want to delete '{0}' permanently?", timer.Code));
                // Nothing changes if the user answers no or if timer.Delete returns false.
                if (confirmed && timer.Delete())
                {
                    // A connected controller is sent the timer number with no timer, which clears
                    // it there.
                    if (IsConnectedToController() && AuthoriseLicense(false))
                    {
                        DaliCommServiceHelper.DefaultService.Gateway.DCBN_DownloadTimer(SelectedController, (byte)timer.Id);
                    }
                    // The timer is removed from the list whether or not a controller was reached.
                    _Timers.Remove(timer);
                    // Clearing the selection disables Edit and Delete and re-queries Add, which
                    // turns Add back on if the list had been full.
                    SelectedTimer = null;
                    CurrentProgressStatus.Complete(string.Format("Timer '{0}' successfully deleted.", timer.Code), ActionStatus.Successful);
                }
            }
        }

        protected void TimerSettingsVM_NewTimerAdded(Timer newTimer)
        {
            // A null timer from the settings screen is ignored.
            if (newTimer != null)
            {
                _Timers.Add(newTimer);
                // The new timer may bring the list to 128, so Add is re-queried.
                UpdateCommandsState();
            }
        }

        private void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_AddNewCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
        }

        #endregion
    }
}
