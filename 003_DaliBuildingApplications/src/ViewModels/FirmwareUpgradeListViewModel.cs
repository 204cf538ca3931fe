using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;

using Dali.Common;
using Dali.Common.Async;
using Dali.Data;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Logic;

using System.Waf.Applications;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Creates the merged Device and Firmware Upgrade Queue ViewModel.
    /// </summary>
    [Export]
    public class FirmwareUpgradeListViewModel : ActivatableViewModel<IFirmwareUpgradeListView>, IProgressTrackable
    {
        //---------------------
        // Private Variables
        //---------------------
        private readonly UpgradeManager _UpgradeManager;
        /// <summary>
        /// Shared with the main view model, so locks taken here are seen by every other user of the
        /// controller.
        /// </summary>
        private readonly ControllerAvailabilityManager _AvailabilityManager;

        private AsyncObservableCollection<IUpgradableObject> _UpgradeObjects;
        private IUpgradableObject _SelectedUpgradeObject;

        private ICommand _CancelCommand;
        private ICommand _CancelAllCommand;
        private ICommand _MoveUpCommand;
        private ICommand _MoveDownCommand;
        private ICommand _ClearCommand;

        #region Public Events

        /// <summary>
        /// Raised with site and controller id once a controller is locked, so the main view model
        /// can drop and reload its cached data.
        /// </summary>
        public event ControllerUpgradeQueuedHandler UpgradeQueued;

        public event ControllerUpgradeCompletedHandler UpgradeCompleted;

        #endregion

        /// <summary>
        /// Guards only the pick-and-start of the next controller; adds, removes and moves on the
        /// collection are not taken under it.
        /// </summary>
        private object _SyncRoot = new object();

        #region Constructor

        /// <summary>
        /// Creates the merged Device and Firmware Upgrade Queue ViewModel.
        /// </summary>
        [ImportingConstructor]
        public FirmwareUpgradeListViewModel(IFirmwareUpgradeListView view)
            : base(view)
        {
            this.CurrentProgressStatus = new ProgressStatus();

            _UpgradeObjects = new AsyncObservableCollection<IUpgradableObject>();
            // Each list view model owns its own upgrade manager.
            _UpgradeManager = new UpgradeManager();
            _AvailabilityManager = ViewModelFactory.DefaultFactory.MainViewModelInstance.AvailabilityManager;
        }
        #endregion

        #region Properties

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

        public ICommand CancelAllCommand
        {
            get { return _CancelAllCommand; }
            set
            {
                if (_CancelAllCommand != value)
                {
                    _CancelAllCommand = value;
                    RaisePropertyChanged(() => CancelAllCommand);
                }
            }
        }

        public ICommand MoveUpCommand
        {
            get { return _MoveUpCommand; }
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
            get { return _MoveDownCommand; }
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
            get { return _ClearCommand; }
            set
            {
                if (_ClearCommand != value)
                {
                    _ClearCommand = value;
                    RaisePropertyChanged(() => ClearCommand);
                }
            }
        }

        public AsyncObservableCollection<IUpgradableObject> UpgradeObjects
        {
            get { return _UpgradeObjects; }
            set
            {
                if (_UpgradeObjects != value)
                {
                    _UpgradeObjects = value;
                    RaisePropertyChanged(() => UpgradeObjects);
                }
            }
        }

        public IUpgradableObject SelectedUpgradeObject
        {
            get { return _SelectedUpgradeObject; }
            set
            {
                if (_SelectedUpgradeObject != value)
                {
                    _SelectedUpgradeObject = value;
                    RaisePropertyChanged(() => SelectedUpgradeObject);
                }
                // Runs even when the value is unchanged, so re-selecting the same item still
                // refreshes the command states.
                UpdateCommandsState();
            }
        }
        #endregion
        
        #region ActivatableViewModel Impliments

        protected override void WireCommands()
        {
            //Upgrade Queue Commands
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            CancelCommand = new DelegateCommand(Cancel, CanCancel);
            CancelAllCommand = new DelegateCommand(CancelAll, CanCancelAll);
            ClearCommand = new DelegateCommand(ClearAll, CanClearAll);
        }

        #endregion

        protected void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_CancelCommand);
            CommandHelper.RaiseCanExecuteChanged(_CancelAllCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveUpCommand);
            CommandHelper.RaiseCanExecuteChanged(_MoveDownCommand);
            CommandHelper.RaiseCanExecuteChanged(_ClearCommand);
        }

        #region Queue Management Methods

        /// <summary>
        /// Adds an item (<see cref="IUpgradableObject"/>) to the Upgrade Queue.
        /// </summary>
        /// <param name="obj">Item to be added. Could be fot eg: <see cref="DeviceUpgrade"/> or <see cref="ControllerUpgrade"/></param>
        /// <param name="errorMessage">Error message. Will be empty if operation succeeded</param>
        /// <returns>Returns true if operation succeeded, false if operation failed. Failure reason can be found in <paramref name="errorMessage"/></returns>
        public bool AddToQueue(IUpgradableObject obj, out string errorMessage)
        {
            // Set first so the out value is defined on every path; a non-controller item always
            // leaves it empty.
            errorMessage = string.Empty;

            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            bool isAccepted = true;
            if (obj is ControllerUpgrade)
            {
                // Only controller upgrades need the availability lock; other upgradable objects
                // are accepted without one.
                isAccepted = TryLock(obj as ControllerUpgrade, out errorMessage);
            }

            //Add the object in the Upgrade Queue only when the object is requested for upgrade successfully.
            //If the object could not be locked for upgrade, do not allow it to be added to the queue.
            if (isAccepted)
            {
                // Added to the queue before the upgrade is asked to start, so the finish callback
                // can find the item in the list.
                UpgradeObjects.Add(obj);
                _UpgradeManager.TryUpgrade(obj, UpgradeFinishedCallback);
                UpdateCommandsState();
            }
            return isAccepted;

        }

        /// <summary>
        /// Interacts with ControllerAvailabilityManager Lock Module<br/>
        /// Fires an event forcing the cached value of Controller to be released and reloaded.<br/>
        /// </summary>
        /// <param name="obj"><see cref="ControllerUpgrade"/> request that needs to be locked.</param>
        /// <param name="failureMessage">Error message. Will be empty if operation succeeded</param>
        /// <returns>Returns true if operation succeeded, false if operation failed. Failure reason can be found in <paramref name="failureMessage"/></returns>
        protected bool TryLock(ControllerUpgrade obj, out string failureMessage)
        {
            ControllerAvailability availability;

            // A failed lock gives the reason in availability, which goes into the error text; no
            // event is raised then.
            if (_AvailabilityManager.TryLock(obj.Data, ControllerAvailability.UpgradeMode, out availability))
            {
                //Fire an event to release and reload cached values for controller in Main VM
                if (UpgradeQueued != null)
                {
                    UpgradeQueued(obj.Data.SiteId, obj.Data.ControllerId);
                }
            }
            else
            {
                failureMessage = string.Format("Unable to upgrade CTRL:{0}. Reason: '{1}'."
                    , obj.Data.ControllerId, availability);

                return false;
            }

            failureMessage = string.Empty;
            return true;
        }
        #endregion

        #region Move Commands

        protected void Move(IUpgradableObject selected, bool isMoveUp)
        {
            // IndexOf runs before the selection is cleared; clearing it triggers the setter and
            // its command refresh.
            int oldIndex = UpgradeObjects.IndexOf(selected);

            //Clear the selected device
            //We need to do this to prevent the blank line from being dislayed
            //We saved the selected element object above so it is OK to reset
            SelectedUpgradeObject = null;

            //Move the selected device up by one
            int newIndex = oldIndex + (isMoveUp ? -1 : 1);

            // Callers check CanMoveUp or CanMoveDown first, so newIndex stays inside the list.
            UpgradeObjects.Swap(oldIndex, newIndex);

            //Re-select the device
            SelectedUpgradeObject = selected;
        }

        protected void MoveUp()
        {
            if (_SelectedUpgradeObject != null)
            {
                if (CanMoveUp())
                {
                    Move(_SelectedUpgradeObject, true);
                }
            }
        }

        protected bool CanMoveUp()
        {
            if (_SelectedUpgradeObject != null)
            {
                if (_SelectedUpgradeObject.IsCancellable)
                {
                    int index = UpgradeObjects.IndexOf(_SelectedUpgradeObject);
                    // An item cannot move above a completed entry, so finished upgrades stay ahead
                    // of pending ones.
                    return (index > 0 && !UpgradeObjects[index - 1].Completed);
                }
            }
            return false;
        }

        protected void MoveDown()
        {
            if (_SelectedUpgradeObject != null)
            {
                if (CanMoveDown())
                {
                    Move(_SelectedUpgradeObject, false);
                }
            }
        }

        protected bool CanMoveDown()
        {
            if (_SelectedUpgradeObject != null)
            {
                if (_SelectedUpgradeObject.IsCancellable)
                {
                    int index = UpgradeObjects.IndexOf(_SelectedUpgradeObject);
                    // Moving down has no matching completed check; only the list end stops it.
                    return (index < UpgradeObjects.Count - 1);
                }
            }
            return false;
        }

        #endregion

        #region Cancel Commands

        /// <summary>
        /// Does Cancel Of the specified item.
        /// After removing it from the upgrade queue, <see cref="Unlock"/> it
        /// </summary>
        protected void DoCancel(IUpgradableObject infoToCancel)
        {
            // Removed from the queue before unlocking, so handlers of UpgradeCompleted no longer
            // see the item in the list.
            UpgradeObjects.Remove(infoToCancel);
            // Cancelling reports success as false with a fixed message, which lets listeners tell
            // it from a finished upgrade.
            Unlock(infoToCancel, false, "Aborted by User");
        }

        protected void Cancel()
        {
            if (_SelectedUpgradeObject != null)
            {
                DoCancel(_SelectedUpgradeObject);
                UpdateCommandsState();
            }
        }

        protected bool CanCancel()
        {
            return (_SelectedUpgradeObject != null && _SelectedUpgradeObject.IsCancellable);
        }

        protected void CancelAll()
        {
            // Copied into a list first because DoCancel removes items from the collection being
            // filtered.
            IList<IUpgradableObject> junkUpgradeObjects = UpgradeObjects.Where(csi => csi.IsCancellable).ToList();

            foreach (IUpgradableObject csi in junkUpgradeObjects)
            {
                DoCancel(csi);
            }
            UpdateCommandsState();
        }

        protected bool CanCancelAll()
        {
            return (UpgradeObjects.Any(csi => csi.IsCancellable));
        }

        #endregion

        #region Clear Commands

        protected void ClearAll()
        {
            // Only items that are not running and have failed or completed are cleared; pending
            // ones stay queued.
            IList<IUpgradableObject> junkUpgradeObjects = UpgradeObjects.Where(csi => csi.IsProgressing == false && (csi.Failed || csi.Completed)).ToList();

            foreach (IUpgradableObject csi in junkUpgradeObjects)
            {
                UpgradeObjects.Remove(csi);
            }
            UpdateCommandsState();
        }

        protected bool CanClearAll()
        {
            // Uses the same filter as ClearAll so the button is enabled exactly when ClearAll
            // would remove something.
            return (UpgradeObjects.Any(csi => csi.IsProgressing == false && (csi.Failed || csi.Completed)));
        }

        #endregion

        /// <summary>
        /// Unlocks an object <see cref="IUpgradableObject"/> so that it can be locked again on subsequent occasions.<br/>
        /// If the object is <see cref="ControllerUpgrade"/>, fires an event forcing the cached value of Controller to be released and reloaded.<br/>
        /// Since this object is locked by <see cref="FirmwareUpgradeListViewModel.AddToQueue"/>, it should be unlocked by <see cref="DoCancel"/> or <see cref="UpgradeFinishedCallback"/>
        /// </summary>
        /// <param name="obj">Object to unlock.</param>
        /// <param name="success">Indicates whether the <paramref name="obj"/> was successfully upgraded.</param>
        /// <param name="message">Upgrade Finished Messasge</param>
        protected void Unlock(IUpgradableObject obj, bool success, string message)
        {
            // Only controller upgrades hold a lock, so other upgradable objects need nothing here.
            if (obj is ControllerUpgrade)
            {
                var job = obj as ControllerUpgrade;

                //Unlock the Controller
                _AvailabilityManager.Unlock(job.Data);

                //Fire an event to release and reload cached values of the Controller in the Main VM
                if (UpgradeCompleted != null)
                {
                    UpgradeCompleted(job.Data.SiteId, job.Data.ControllerId, success, message);
                }
            }
        }

        #region Controller Upgrade Methods

        /// <summary>
        /// Callback function that is exceuted when the <see cref="Delegate"/> ends invoking.<br/>
        /// Checks that <paramref name="ar"/> is an instance of <see cref="ControllerFirmwareUpgradeContext"/> and only then proceeds with <see cref="OnControllerUpgradeFinished"/>
        /// </summary>
        /// <param name="ar">The status of an asynchronous operation.</param>
        protected void UpgradeFinishedCallback(IAsyncResult ar)
        {
            // Runs on the worker thread that finished the upgrade; any exception is swallowed so
            // it cannot escape there.
            try
            {
                // Only controller upgrade contexts go on; other async results end here unhandled.
                if (ar.AsyncState is ControllerFirmwareUpgradeContext)
                {
                    OnControllerUpgradeFinished(ar);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Callback function to execute when a <see cref="ControllerUpgrade"/> ends invoking.<br/>
        /// Calls <see cref="UpdateCommandsState"/> and <see cref="Unlock"/> and then proceeds with <see cref="UpgradeNextController"/>
        /// </summary>
        /// <param name="ar">The status of an asynchronous operation.</param>
        protected void OnControllerUpgradeFinished(IAsyncResult ar)
        {
            // Checked again so the method also works when called directly.
            ControllerFirmwareUpgradeContext context = ar.AsyncState as ControllerFirmwareUpgradeContext;
            if (context == null)
            {
                return;
            }

            bool success = true;
            string message = "Completed";
            //Waits for thread to complete
            try
            {
                context.Delegate.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                success = false;
                message = ex.Message;
            }

            UpdateCommandsState();

            //Unlock the controller.
            Unlock(context.ControllerToUpgrade, success, message);

            //Proceed to upgrade next controller in queue
            UpgradeNextController();
        }

        /// <summary>
        /// Proceeds with upgrade of the next controller in the Merged Upgrade Queue.
        /// </summary>
        protected void UpgradeNextController()
        {
            ControllerUpgrade nextObj;
            // Pick and start happen together under the lock so two finishing callbacks cannot
            // start the same next item.
            lock (_SyncRoot)
            {
                nextObj = GetNextControllerToUpgrade();
                if (nextObj != null)
                {
                    _UpgradeManager.TryUpgrade(nextObj, UpgradeFinishedCallback);
                }
            }
        }

        /// <summary>
        /// Gets the first <see cref="ControllerUpgrade"/> from the Merged Upgrade Queue.
        /// </summary>
        protected ControllerUpgrade GetNextControllerToUpgrade()
        {
            // The first cancellable controller upgrade in list order, so Move changes which
            // controller runs next.
            var candidates = UpgradeObjects.Where(si => si.IsCancellable && si is ControllerUpgrade);

            if (candidates.Any())
            {
                return (candidates.First() as ControllerUpgrade);
            }
            return null;
        }
        #endregion
    }
}
