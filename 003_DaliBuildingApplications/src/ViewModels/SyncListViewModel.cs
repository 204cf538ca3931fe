/*
 * Keeps a queue of controller sync entries and drives a SyncManager through them one controller at
 * a time. AddToQueue locks the controller in the shared availability manager, appends the entry
 * and starts a sync only if the manager is idle. The manager's started and completed events update
 * the matching entry's progress; on completion they unlock the controller and start the first
 * entry whose IsCancellable is true. Commands let the user reorder, cancel, clear finished entries
 * and view warning details, and after each queue or selection change every command re-queries
 * whether it can run. SyncQueued, SyncStarted and SyncCompleted are raised again for other
 * listeners, and cancellations are also reported through SyncCompleted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Logic;
using DaliBuilding.Applications.Views;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SyncListViewModel : ActivatableViewModel<ISyncListView>, IProgressTrackable
    {
        /// <summary>
        /// Set the first time LinkLicenseService hands the default license service to the sync
        /// manager, so that happens at most once per instance.
        /// </summary>
        private bool _IsLicenseServiceLinked;

        /// <summary>
        /// Taken only by GetNextController; adds, removes and swaps elsewhere in the class do not
        /// lock it.
        /// </summary>
        protected object _SyncRoot = new object();

        protected SyncManager _SyncManager;

        protected AsyncObservableCollection<ControllerSyncInfo> _ControllerInfos;
        protected ControllerSyncInfo _SelectedControllerInfo;
        protected ControllerAvailabilityManager _AvailabilityManager;
        protected ControllerSyncInfo _ActiveControllerSyncInfo;

        public event SyncQueuedHandler SyncQueued;
        public event SyncStartedHandler SyncStarted;
        public event SyncCompletedHandler SyncCompleted;

        /// <summary>
        /// Created once in the constructor; STATUS_NOT_STARTED is the same instance assigned to
        /// every newly queued entry.
        /// </summary>
        protected readonly IProgressStatus STATUS_NOT_STARTED;
        protected readonly IProgressStatus STATUS_COMPLETED;

        protected ICommand _CancelCommand;
        protected ICommand _CancelAllCommand;
        protected ICommand _MoveUpCommand;
        protected ICommand _MoveDownCommand;
        protected ICommand _ClearCommand;
        protected ICommand _ViewErrorDetailsCommand;

        [ImportingConstructor]
        public SyncListViewModel(ISyncListView view) : base(view)
        {
            // Progress Tracking
            _ActiveControllerSyncInfo = null;
            CurrentProgressStatus = new ProgressStatus();
            // One manager per view model; AddToQueue checks its IsSyncing flag, so entries wait
            // here instead of starting in parallel.
            _SyncManager = new SyncManager();
            _SyncManager.SyncStarted += SyncManager_SyncStarted;
            _SyncManager.SyncCompleted += SyncManager_SyncCompleted;

            // The lock table comes from the main view model, so a lock taken here by AddToQueue is
            // visible to the rest of the application.
            _AvailabilityManager = ViewModelFactory.DefaultFactory.MainViewModelInstance.AvailabilityManager;
            _ControllerInfos = new AsyncObservableCollection<ControllerSyncInfo>();
            STATUS_NOT_STARTED = new ProgressStatus()
            {
                PercentCompleted = 0
            };
            STATUS_COMPLETED = new ProgressStatus()
            {
                PercentCompleted = 100,
                Status = "Completed"
            };
        }

        protected void SyncManager_SyncStarted(int siteId, int controllerId)
        {
            // A controller can appear more than once, e.g. a finished entry for controller 7 still
            // listed and a new one for 7 queued; the !Completed filter picks the pending one.
            var infos = _ControllerInfos.Where(si => si.Controller.ControllerId == controllerId && !si.Completed).ToList();
            if (infos.Any())
            {
                var currInfo = infos.First();

                //Progress Tracking
                currInfo.CurrentProgressStatus = _SyncManager.CurrentProgressStatus;
                currInfo.IsProgressing = true;
                _ActiveControllerSyncInfo = currInfo;
            }

            // Fire helper event
            if (SyncStarted != null)
            {
                // Raised even when no matching entry was found.
                SyncStarted(siteId, controllerId);
            }
        }

        protected void SyncManager_SyncCompleted(int siteId, int controllerId, bool success, string message, IList<SyncErrorInfo> errorDetails)
        {
            // Any failure while updating the entry is only logged; the finally block still starts
            // the next sync and raises the event, so one bad update does not stall the queue.
            try
            {
                var infos = _ControllerInfos.Where(si => si.Controller.ControllerId == controllerId && !si.Completed).ToList();
                if (infos.Any())
                {
                    var currInfo = infos.First();
                    string status;
                    if (success)
                    {
                        // Success with a non-empty error list gives "Completed with warning(s)";
                        // success with null or an empty list gives "Completed"; failure shows the
                        // manager's message as the status.
                        var hasDevicesWithErrors = errorDetails != null && errorDetails.Any();
                        status = hasDevicesWithErrors ? "Completed with warning(s)" : "Completed";
                    }
                    else
                    {
                        status = message;
                    }
                    // A new status object replaces the manager's CurrentProgressStatus that
                    // SyncManager_SyncStarted attached to the entry.
                    currInfo.CurrentProgressStatus = new ProgressStatus()
                    {
                        PercentCompleted = 100,
                        Status = status
                    };
                    currInfo.IsProgressing = false;
                    currInfo.Completed = true;
                    currInfo.Success = success;
                    currInfo.WarningDetails = errorDetails;
                    // Releases the lock taken in AddToQueue so the controller can be locked again
                    // by a later sync or another feature.
                    _AvailabilityManager.Unlock(currInfo.Controller);
                    UpdateCommandsState();
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on SyncCompleted.", ex);
            }
            finally
            {
                // The next entry is chosen by list position, so reordering with Move changes which
                // controller syncs next; Sync is called here without checking IsSyncing.
                var nextInfo = GetNextController();
                if (nextInfo != null)
                {
                    _SyncManager.Sync(nextInfo);
                }

                // Fire helper event
                if (SyncCompleted != null)
                {
                    SyncCompleted(siteId, controllerId, success, message, errorDetails);
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose IsCancellable is true, or null when none is, including
        /// when the list is empty.
        /// </summary>
        protected ControllerSyncInfo GetNextController()
        {
            lock (_SyncRoot)
            {
                var infos = _ControllerInfos.Where(si => si.IsCancellable).ToList();
                return
                    infos.Any()
                        ? infos.First()
                        : null;
            }
        }

        /// <summary>
        /// Like the other command properties, raises PropertyChanged only when a different instance
        /// is assigned; WireCommands assigns all of them.
        /// </summary>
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

        public ICommand CancelAllCommand
        {
            get
            {
                return _CancelAllCommand;
            }
            set
            {
                if (_CancelAllCommand != value)
                {
                    _CancelAllCommand = value;

                    RaisePropertyChanged(() => CancelAllCommand);
                }
            }
        }

        public AsyncObservableCollection<ControllerSyncInfo> ControllerInfos
        {
            get
            {
                return _ControllerInfos;
            }
            protected set
            {
                if (_ControllerInfos != value)
                {
                    _ControllerInfos = value;

                    RaisePropertyChanged(() => ControllerInfos);
                }
            }
        }

        /// <summary>
        /// Every can-execute check reads the selection, so changing it refreshes all command
        /// states.
        /// </summary>
        public ControllerSyncInfo SelectedControllerInfo
        {
            get
            {
                return _SelectedControllerInfo;
            }
            set
            {
                if (_SelectedControllerInfo != value)
                {
                    _SelectedControllerInfo = value;

                    RaisePropertyChanged(() => SelectedControllerInfo);

                    UpdateCommandsState();
                }
            }
        }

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

        public ICommand ClearCommand
        {
            get
            {
                return _ClearCommand;
            }
            set
            {
                if (_ClearCommand != value)
                {
                    _ClearCommand = value;

                    RaisePropertyChanged(() => ClearCommand);
                }
            }
        }

        public ICommand ViewErrorDetailsCommand
        {
            get
            {
                return _ViewErrorDetailsCommand;
            }
            set
            {
                if (_ViewErrorDetailsCommand != value)
                {
                    _ViewErrorDetailsCommand = value;

                    RaisePropertyChanged(() => ViewErrorDetailsCommand);
                }
            }
        }

        /// <summary>
        /// Pairs each command with its action and its can-execute check; until this runs the
        /// command fields are null.
        /// </summary>
        protected override void WireCommands()
        {
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CancelAllCommand = new DelegateCommand(CancelAll, CanCancelAll);
            ClearCommand = new DelegateCommand(ClearAll, CanClearAll);
            ViewErrorDetailsCommand = new DelegateCommand(ViewErrorDetails, CanViewErrorDetails);
        }

        /// <summary>
        /// Asks each of the six commands to re-evaluate its can-execute method; called after every
        /// queue or selection change so buttons match the current list.
        /// </summary>
        protected void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_CancelCommand);
            CommandHelper.RaiseCanExecuteChanged(_CancelAllCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveUpCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveDownCommand);
            CommandHelper.RaiseCanExecuteChanged(_ClearCommand);
            CommandHelper.RaiseCanExecuteChanged(_ViewErrorDetailsCommand);
        }

        /// <summary>
        /// Throws for a null entry or controller. When the Sync lock cannot be taken the entry is
        /// not added and false is returned with a message built from the controller id and the
        /// availability reported by TryLock.
        /// </summary>
        public bool AddToQueue(ControllerSyncInfo newInfo, out string failureMessage)
        {
            failureMessage = string.Empty;
            if (newInfo == null)
            {
                throw new ArgumentNullException("newInfo");
            }
            if (newInfo.Controller == null)
            {
                throw new ArgumentException("No controller provided");
            }

            ControllerAvailability availability;
            if (_AvailabilityManager.TryLock(newInfo.Controller, ControllerAvailability.Sync, out availability))
            {
                // Progress Tracking
                newInfo.CurrentProgressStatus = STATUS_NOT_STARTED;

                // Appended at the end, so it runs after every earlier entry unless it is moved.
                _ControllerInfos.Add(newInfo);

                if (SyncQueued != null)
                {
                    SyncQueued(newInfo.Controller.SiteId, newInfo.Controller.ControllerId);
                }

                // Linked before the first Sync call so the license restriction applies to that
                // run; when no default service exists yet, later calls try again.
                LinkLicenseService();
                // When a sync is already running, the entry waits until SyncManager_SyncCompleted
                // picks it up.
                if (!_SyncManager.IsSyncing)
                {
                    _SyncManager.Sync(newInfo);
                }

                UpdateCommandsState();
                return true;
            }
            else
            {
                failureMessage = string.Format("Unable to sync CTRL:{0}. Reason: '{1}'.", newInfo.Controller.ControllerId, availability);
                return false;
            }
        }

        protected void Move(ControllerSyncInfo selected, bool isMoveUp)
        {
            // The index is taken before the selection is cleared, because clearing it does not
            // change the list.
            var selectedIndex = _ControllerInfos.IndexOf(selected);
            // The setter only notifies when the value changes, so clearing and then restoring the
            // selection forces PropertyChanged and a command refresh for the new position.
            SelectedControllerInfo = null;

            // Example: moving up from index 3 swaps indexes 3 and 2; moving down from 3 swaps 3
            // and 4.
            var newIndex = selectedIndex + (isMoveUp ? -1 : 1);
            _ControllerInfos.Swap(selectedIndex, newIndex);

            SelectedControllerInfo = selected;
        }

        protected void MoveUp()
        {
            // Checked again here because the command's action can be called without the
            // can-execute check.
            if (_SelectedControllerInfo != null && CanMoveUp())
            {
                Move(_SelectedControllerInfo, true);
            }
        }

        /// <summary>
        /// True only for a cancellable selected entry that is not first and whose predecessor is
        /// not completed, so a waiting entry cannot move ahead of a finished one; index 0 gives
        /// false.
        /// </summary>
        protected bool CanMoveUp()
        {
            if (_SelectedControllerInfo != null && _SelectedControllerInfo.IsCancellable)
            {
                var idx = _ControllerInfos.IndexOf(_SelectedControllerInfo);
                return idx > 0 && !_ControllerInfos[idx - 1].Completed;
            }
            return false;
        }

        protected void MoveDown()
        {
            if (_SelectedControllerInfo != null && CanMoveDown())
            {
                Move(_SelectedControllerInfo, false);
            }
        }

        /// <summary>
        /// True for a cancellable selected entry that is not last: with 4 entries, index 3 gives
        /// false and index 2 gives true.
        /// </summary>
        protected bool CanMoveDown()
        {
            if (_SelectedControllerInfo != null && _SelectedControllerInfo.IsCancellable)
            {
                var idx = _ControllerInfos.IndexOf(_SelectedControllerInfo);
                var currentCount = _ControllerInfos.Count;
                return idx < currentCount - 1;
            }
            return false;
        }

        /// <summary>
        /// Removes the entry, releases its lock and reports it through SyncCompleted as failed with
        /// "Aborted by User" and no error details; it does not call the sync manager or start
        /// another entry.
        /// </summary>
        protected void DoCancel(ControllerSyncInfo infoToCancel)
        {
            _ControllerInfos.Remove(infoToCancel);
            _AvailabilityManager.Unlock(infoToCancel.Controller);

            // Fire helper event
            if (SyncCompleted != null)
            {
                SyncCompleted(infoToCancel.Controller.SiteId, infoToCancel.Controller.ControllerId, false, "Aborted by User", null);
            }
        }

        protected void Cancel()
        {
            if (_SelectedControllerInfo != null)
            {
                DoCancel(_SelectedControllerInfo);

                UpdateCommandsState();
            }
        }

        protected bool CanCancel()
        {
            return _SelectedControllerInfo != null && _SelectedControllerInfo.IsCancellable;
        }

        /// <summary>
        /// The list is copied with ToList first because DoCancel removes entries from the
        /// collection during the loop.
        /// </summary>
        protected void CancelAll()
        {
            var syncInfos = _ControllerInfos.Where(csi => csi.IsCancellable).ToList();
            foreach (var syncInfo in syncInfos)
            {
                DoCancel(syncInfo);
            }
            UpdateCommandsState();
        }

        /// <summary>
        /// Enabled while at least one entry is cancellable, regardless of the selection.
        /// </summary>
        protected bool CanCancelAll()
        {
            return _ControllerInfos.Any(csi => csi.IsCancellable);
        }

        protected void ClearAll()
        {
            // Only finished entries that are no longer in progress are removed. Completion already
            // released the lock, so none is released here: the controller may since have been
            // locked again by a new sync or by an upgrade.
            var completedList = _ControllerInfos.Where(csi => !csi.IsProgressing && csi.Completed).ToList();
            // Iterates over a copy, since removing from the collection while enumerating the query
            // directly would modify it mid-loop.
            foreach (var syncInfo in completedList)
            {
                _ControllerInfos.Remove(syncInfo);
            }
            UpdateCommandsState();
        }

        /// <summary>
        /// Uses the same filter as ClearAll, so the command is enabled exactly when ClearAll would
        /// remove something.
        /// </summary>
        protected bool CanClearAll()
        {
            return _ControllerInfos.Any(csi => !csi.IsProgressing && csi.Completed);
        }

        /// <summary>
        /// Opens the error list dialog over the main view, titled with the selected controller's id
        /// and filled with its warning details; does nothing when the factory returns no view
        /// model.
        /// </summary>
        protected void ViewErrorDetails()
        {
            if (_SelectedControllerInfo != null)
            {
                var errorListVM = ViewModelFactory.DefaultFactory.Get<SyncErrorListViewModel>();
                if (errorListVM != null)
                {
                    errorListVM.Title = string.Format("Failed device(s) on CTRL:{0}", _SelectedControllerInfo.Controller.ControllerId);
                    errorListVM.ErrorDetails = _SelectedControllerInfo.WarningDetails;
                    var mainView = ViewModelFactory.DefaultFactory.MainView;
                    errorListVM.ShowDialog(mainView);
                }
            }
        }

        /// <summary>
        /// Enabled only when the selected entry's result state is Warning.
        /// </summary>
        protected bool CanViewErrorDetails()
        {
            return _SelectedControllerInfo != null && _SelectedControllerInfo.ResultState == ControllerSyncInfoResult.Warning;
        }

        protected void LinkLicenseService()
        {
            // Both conditions are needed: the service may not exist yet on early calls, and once
            // linked it is never passed to the manager again.
            if (LicenseManagementService.DefaultService != null && !_IsLicenseServiceLinked)
            {
                _IsLicenseServiceLinked = true;
                _SyncManager.UpdateLicenseRestriction(LicenseManagementService.DefaultService);
            }
        }
    }
}
