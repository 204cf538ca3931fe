/*
 * Runs controller discoveries through one DiscoveryManager and lists what it finds until the user
 * saves some of them. A find command or DiscoverByTargetAddress goes first through StartDiscovery,
 * which sets IsBusy and empties the list. The manager then reports each controller through
 * ControllerDiscovered and the end of the run through DiscoveryCompleted, which clears IsBusy.
 * Save and SaveAll pass their controllers to TrySave, which checks each one against the stored
 * controller with the same id. A different MAC address sends it to the offline plan confirmation
 * or to the id settings dialog; the rest are stored through SaveToDatabase, which raises
 * ControllerAdded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The controllers found by a discovery (all, with or without alarm, by level, by IP range).
    /// Found controllers are listed, not stored; saving one stores it and raises ControllerAdded.
    /// The main window shows it when the tree selects the discovery result node.
    /// </summary>
    [Export]
    public class DiscoveryResultViewModel : ActivatableViewModel<IDiscoveryResultView>, IProgressTrackable
    {
        #region FIELDS

        /// <summary>
        /// One manager for every kind of discovery, so CanDiscover sees a run of any kind. Made
        /// before the base constructor wires the commands, as the stop command takes it.
        /// </summary>
        private readonly DiscoveryManager _DiscoveryManager = new DiscoveryManager();

        /// <summary>
        /// Holds at most one entry per MAC address, since ControllerDiscovered replaces a repeat;
        /// it is emptied in place at the start of each discovery rather than replaced.
        /// </summary>
        private AsyncObservableCollection<ControllerInfo> _DiscoveredControllers;
        private ControllerInfo _SelectedController;
        /// <summary>
        /// This class only ever sets it to true, so it stays true after the first found controller
        /// even when a later discovery clears the list.
        /// </summary>
        private bool _IsDiscoveryResultAvailable;

        private ICommand _FindAllCommand;
        private ICommand _FindWithAlarmCommand;
        private ICommand _FindWithoutAlarmCommand;
        private ICommand _FindByLevelCommand;
        private ICommand _SaveCommand;
        private ICommand _SaveAllCommand;

        /// <summary>
        /// Raised by OnControllerAdded after each successful store, both from the save commands and
        /// from a confirmed offline plan; a Save that throws raises nothing.
        /// </summary>
        public event NewControllerAddedHandler ControllerAdded;

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// The command lambdas read _DiscoveredControllers only when they run, so the list does not
        /// need to exist yet when the commands are wired.
        /// </summary>
        [ImportingConstructor]
        public DiscoveryResultViewModel(IDiscoveryResultView view)
            : base(view)
        {
            CurrentProgressStatus = new ProgressStatus();
            _DiscoveredControllers = new AsyncObservableCollection<ControllerInfo>();

            // Subscribed once for the life of the view model; because the manager is shared, both
            // handlers serve every kind of discovery.
            _DiscoveryManager.ControllerDiscovered += DiscoveryManager_ControllerDiscovered;
            _DiscoveryManager.DiscoveryCompleted += DiscoveryManager_DiscoveryCompleted;
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Only the constructor assigns the backing field, so bindings keep the same collection
        /// across discoveries.
        /// </summary>
        public AsyncObservableCollection<ControllerInfo> DiscoveredControllers
        {
            get { return _DiscoveredControllers; }
        }

        public ControllerInfo SelectedController
        {
            get { return _SelectedController; }
            set
            {
                if (_SelectedController != value)
                {
                    _SelectedController = value;
                    RaisePropertyChanged(() => SelectedController);
                    // Save and SaveAll depend on the selection, so their can-execute state is
                    // re-queried on every change.
                    UpdateCommandsState();
                }
            }
        }

        /// <summary>
        /// Set once the first controller is found; the tree then shows its discovery result node.
        /// </summary>
        public bool IsDiscoveryResultAvailable
        {
            get { return _IsDiscoveryResultAvailable; }
            protected set
            {
                if (_IsDiscoveryResultAvailable != value)
                {
                    _IsDiscoveryResultAvailable = value;
                    RaisePropertyChanged(() => IsDiscoveryResultAvailable);
                }
            }
        }

        /// <summary>
        /// WireCommands assigns the backing field directly, so the initial command raises no change
        /// notification; this setter notifies only when a different instance is assigned.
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
        /// Takes the discovery level (the building level plus 20) as its parameter.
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

        public ICommand SaveAllCommand
        {
            get { return _SaveAllCommand; }
            set
            {
                if (_SaveAllCommand != value)
                {
                    _SaveAllCommand = value;
                    RaisePropertyChanged(() => SaveAllCommand);
                }
            }
        }

        #endregion

        #region PUBLIC METHOD

        /// <summary>
        /// Only one discovery runs at a time.
        /// </summary>
        public bool CanDiscover()
        {
            // Reads the manager's busy flag, not this view model's IsBusy, so it reflects the
            // listener itself.
            return !_DiscoveryManager.IsBusy;
        }

        /// <summary>
        /// Queries every address from prefix.start to prefix.end; blocks until the replies are in.
        /// </summary>
        public void DiscoverByTargetAddress(string prefix, int start, int end)
        {
            // The list is cleared and IsBusy is set before the blocking call, so results reported
            // during it land in an empty list.
            StartDiscovery(string.Format("Discovering controllers on {0}.{1}-{2}..", prefix, start, end));
            _DiscoveryManager.FindByTargetAddress(prefix, start, end, false);
        }

        /// <summary>
        /// Stores the controller and tells the tree and the controller list of it.
        /// </summary>
        public void SaveToDatabase(ControllerInfo controller)
        {
            // A null controller is ignored, and ControllerAdded is not raised for it.
            if (controller == null)
            {
                return;
            }

            // Storing comes first so that ControllerAdded fires only when Save did not throw; the
            // exception reaches the caller, and TrySave catches it.
            controller.Save();
            OnControllerAdded(controller);
        }

        #endregion

        #region PRIVATE METHOD

        protected override void WireCommands()
        {
            // The find commands carry no can-execute predicate, so the commands themselves do not
            // refuse a second run; CanDiscover is the check for a run in progress.
            _FindAllCommand = new DelegateCommand(() => Discover("Discovering all controllers..", () => _DiscoveryManager.FindAll(false)));
            _FindWithAlarmCommand = new DelegateCommand(() => Discover("Discovering controllers with alarm..", () => _DiscoveryManager.FindWithAlarm(false)));
            _FindWithoutAlarmCommand = new DelegateCommand(() => Discover("Discovering controllers without alarm..", () => _DiscoveryManager.FindWithoutAlarm(false)));
            // The parameter goes through Convert.ToInt32, so a parameter of "23" calls
            // FindByLevel(23) with the title "Discovering controllers on level 23..". A
            // non-numeric string throws FormatException when the command runs.
            _FindByLevelCommand = new DelegateCommand(level => Discover(string.Format("Discovering controllers on level {0}..", level),
                () => _DiscoveryManager.FindByLevel(Convert.ToInt32(level), false)));
            _SaveCommand = new DelegateCommand(Save, CanSave);
            _SaveAllCommand = new DelegateCommand(SaveAll, CanSaveAll);
            // The method group binds to the manager instance at this point, which is why the
            // manager must exist before WireCommands runs.
            _StopTaskCommand = new DelegateCommand(_DiscoveryManager.StopListening);
        }

        /// <summary>
        /// Only the save commands are refreshed; the find commands have no predicate to re-query.
        /// </summary>
        private void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_SaveCommand);
            CommandHelper.RaiseCanExecuteChanged(_SaveAllCommand);
        }

        /// <summary>
        /// StartDiscovery runs before find, so the busy flag, the empty list and the progress title
        /// are in place before the manager starts reporting.
        /// </summary>
        private void Discover(string title, Action find)
        {
            StartDiscovery(title);
            find();
        }

        /// <summary>
        /// A new discovery starts with an empty result list.
        /// </summary>
        private void StartDiscovery(string title)
        {
            // CanSave and CanSaveAll read _IsBusy, so saving stays disabled until
            // DiscoveryManager_DiscoveryCompleted resets it.
            IsBusy = true;
            // Clearing the selection through the property also re-queries the save commands.
            SelectedController = null;
            _DiscoveredControllers.Clear();
            UpdateCommandsState();
            CurrentProgressStatus.StartProgressingAuto(title);
        }

        private void Save()
        {
            // A single controller is wrapped in a list so that it goes through the same id checks
            // in TrySave as SaveAll.
            if (_SelectedController != null)
            {
                TrySave(new List<ControllerInfo> { _SelectedController });
            }
        }

        private bool CanSave()
        {
            return !_IsBusy && _SelectedController != null;
        }

        private void SaveAll()
        {
            // TrySave works on a snapshot of the list, not on the live collection.
            TrySave(_DiscoveredControllers.ToList());
        }

        private bool CanSaveAll()
        {
            return !_IsBusy && _DiscoveredControllers.Any();
        }

        /// <summary>
        /// A found controller whose id a stored controller of another identity holds is not saved
        /// over it: one of the offline plan waits for the plan to be confirmed, any other is given
        /// a new id first.
        /// </summary>
        private void TrySave(IList<ControllerInfo> controllers)
        {
            // Pairs each found controller with the stored one of the same id and keeps only the
            // pairs whose MAC addresses differ. Take a found id 5 with MAC A: with no stored id 5,
            // or a stored id 5 with MAC A, it is saved below. A stored id 5 with MAC B makes it
            // held.
            var held = controllers.Select(ctrl => new { Found = ctrl, Stored = ControllerInfo.FindById(ctrl.ControllerId) })
                .Where(pair => pair.Stored != null && pair.Stored.MACAddress != pair.Found.MACAddress).ToList();
            // Held controllers whose stored counterpart is offline are confirmed together in one
            // dialog.
            var planned = held.Where(pair => pair.Stored.IsOffline).Select(pair => pair.Found).ToList();
            if (planned.Any())
            {
                ConfirmOfflinePlan(planned);
            }
            // Every other held controller opens its own modal id settings dialog in turn, with
            // both the current and the proposed new id set to its found id; none of these is saved
            // in this method.
            foreach (var pair in held.Where(pair => !pair.Stored.IsOffline))
            {
                var idSettingsVm = ViewModelFactory.DefaultFactory.Get<ControllerIdSettingsViewModel>();
                idSettingsVm.EditedController = pair.Found;
                idSettingsVm.CurrentControllerId = idSettingsVm.NewControllerId = pair.Found.ControllerId;
                idSettingsVm.ShowDialog(ViewModelFactory.DefaultFactory.MainView);
            }

            // Held controllers are matched by reference, so only unheld ones are stored here. Each
            // is tried on its own, so one failure does not stop the rest, and the progress status
            // ends on the last result.
            foreach (var controller in controllers.Where(ctrl => held.All(pair => pair.Found != ctrl)))
            {
                try
                {
                    SaveToDatabase(controller);
                    CurrentProgressStatus.Complete(string.Format("CTRL:{0} is saved.", controller.ControllerId), ActionStatus.Successful);
                }
                catch (Exception ex)
                {
                    // A failure is logged with its exception, marked as failed in the progress
                    // status and shown to the user, and then the loop continues.
                    string message = string.Format("Failed to save CTRL:{0}.", controller.ControllerId);
                    DaliLogger.Error(message, ex);
                    CurrentProgressStatus.Complete(message, ActionStatus.Failed);
                    MessageServiceHelper.DefaultService.ShowError(message);
                }
            }
        }

        /// <summary>
        /// The confirmed controllers of the plan are stored as found and online, and the tree hears
        /// them online.
        /// </summary>
        private void ConfirmOfflinePlan(IList<ControllerInfo> planned)
        {
            var syncVm = ViewModelFactory.DefaultFactory.Get<DiscoverySyncViewModel>();
            syncVm.OfflineControllers = planned;
            // The command is set before ShowDialog, so it is in place when the dialog opens; Hide
            // runs only after every confirmed controller has been handled.
            syncVm.ConfirmCommand = new DelegateCommand(() =>
            {
                foreach (var selection in syncVm.GetConfirmedControllers())
                {
                    // IsOffline is cleared before storing so the saved record is online;
                    // ActualController is the one stored, and OfflineController is the one marked
                    // online.
                    selection.ActualController.IsOffline = false;
                    SaveToDatabase(selection.ActualController);
                    ControllerServiceHelper.DefaultService.MarkAsOnline(selection.OfflineController);
                }
                syncVm.Hide();
            });
            syncVm.ShowDialog();
        }

        /// <summary>
        /// Runs on the listener thread. A controller found again replaces its earlier entry.
        /// </summary>
        private void DiscoveryManager_ControllerDiscovered(ControllerInfo controller)
        {
            // Matching is by MAC address, not by id. A second reply from MAC A removes the first
            // entry and appends the new one, so the count stays the same.
            var previous = _DiscoveredControllers.FirstOrDefault(ctrl => ctrl.MACAddress == controller.MACAddress);
            if (previous != null)
            {
                _DiscoveredControllers.Remove(previous);
            }
            _DiscoveredControllers.Add(controller);

            IsDiscoveryResultAvailable = true;
            // The count shown is the number of distinct MAC addresses listed so far.
            CurrentProgressStatus.Status = string.Format("{0} controller(s) found..", _DiscoveredControllers.Count);
        }

        private void DiscoveryManager_DiscoveryCompleted(bool success, string errorMessage)
        {
            // Clearing IsBusy and re-querying the save commands re-enables saving whatever the
            // outcome.
            IsBusy = false;
            UpdateCommandsState();

            if (success)
            {
                CurrentProgressStatus.Complete(string.Format("Discovery completed: {0} controller(s) found.", _DiscoveredControllers.Count), ActionStatus.Successful);
            }
            else
            {
                // On failure the manager's message goes both into the progress status and into an
                // error box; the controllers found before the failure stay in the list.
                CurrentProgressStatus.Complete(errorMessage, ActionStatus.Failed);
                MessageServiceHelper.DefaultService.ShowError(errorMessage);
            }
        }

        private void OnControllerAdded(ControllerInfo controller)
        {
            // The delegate is copied first so that an unsubscribe between the null check and the
            // call cannot leave it null.
            NewControllerAddedHandler handler = ControllerAdded;
            if (handler != null)
            {
                handler(controller);
            }
        }

        #endregion
    }
}
