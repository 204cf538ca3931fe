/*
 * Abstract base for screens that work with controllers through
 * DaliCommServiceHelper.DefaultService. Depending on OperationMode it tracks one
 * SelectedController or a TargetControllers list, which it mirrors into a
 * TargetControllerListViewModel. Setting SelectedController runs the before and after hooks and
 * then either re-reports the current status or calls BeginUseController. BeginUseController
 * subscribes to the service's CommunicationAttemptFinished event and marks the status as
 * connecting. The handler stores the reported status, calls UpdateCommsCommands and raises
 * CommunicationRetrieved. PreActivate and PreDeactivate attach and detach that subscription, and
 * AuthoriseLicense gates operations on the license service's result.
 */
using System;
using System.Collections.Generic;
using Dali.Data;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.LineControllerPrime;
using System.Waf.Applications;
using System.Linq.Expressions;
using DaliBuilding.Applications.Common;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Subclasses must supply HelpContextId and WireCommands; the remaining virtual methods are
    /// optional hooks with empty bodies.
    /// </summary>
    public abstract class CommsActivatableViewModel<T> : ActivatableViewModel<T>, ICommsActivatableViewModel,
        ICommunicativeViewModel

        where T : System.Waf.Applications.IView
    {
        /// <summary>
        /// Read once from the service at construction and not refreshed afterwards.
        /// </summary>
        protected DCBMPrime _Gateway;
        protected ControllerOperationMode _OperationMode;
        protected bool _IsEditMode;
        /// <summary>
        /// Tracks the Status of CurrentCommunicationStatus, or None when that is null, and is
        /// updated only inside its setter.
        /// </summary>
        protected CommunicationStatus _LastStatus;
        protected CommunicationStatusInfo _CurrentCommunicationStatus;
        protected ControllerInfo _SelectedController;
        protected int _TargetControllerCount;
        protected IList<ControllerInfo> _TargetControllers;

        protected TargetControllerListViewModel _TargetControllerListVM;

        /// <summary>
        /// Read and written under SyncRoot so that the service event handler is attached at most
        /// once.
        /// </summary>
        protected bool _IsMonitoringCommunication;

        public event CommunicationRetrievedHandler CommunicationRetrieved;

        protected object SyncRoot = new object();

        private System.Windows.Input.ICommand _RefreshCommunicationStatusCommand;

        public abstract int HelpContextId { get; }

        protected abstract override void WireCommands();

        protected CommsActivatableViewModel(T view) : base(view) 
        {
            IDaliCommService dali = DaliCommServiceHelper.DefaultService;

            _Gateway = dali.Gateway;
            _LastStatus = CommunicationStatus.None;

            _CurrentCommunicationStatus = null;
            // This goes through the setter, which raises a change notification only if Manual
            // differs from the field's default value.
            OperationMode = ControllerOperationMode.Manual;

            // This list view model receives every list assigned through the TargetControllers
            // setter.
            _TargetControllerListVM = ViewModelFactory.DefaultFactory.Get<TargetControllerListViewModel>();

            _RefreshCommunicationStatusCommand = new DelegateCommand(RefreshCommunicationStatus);
        }

        public CommunicationStatusInfo CurrentCommunicationStatus
        {
            get { return _CurrentCommunicationStatus; }
            protected set
            {
                if (_CurrentCommunicationStatus != value)
                {
                    _CurrentCommunicationStatus = value;
                    RaisePropertyChanged<CommunicationStatusInfo>(() => CurrentCommunicationStatus);

                    // _LastStatus is computed after the notification, so PropertyChanged handlers
                    // still see the previous value.
                    _LastStatus = _CurrentCommunicationStatus != null ? 
                        _CurrentCommunicationStatus.Status : CommunicationStatus.None;
                }
            }
        }

        public ControllerOperationMode OperationMode
        {
            get { return _OperationMode; }
            protected set
            {
                if (_OperationMode != value)
                {
                    _OperationMode = value;
                    RaisePropertyChanged<ControllerOperationMode>(() => OperationMode);
                }
            }
        }

        public bool IsEditMode
        {
            get { return _IsEditMode; }
            set
            {
                if (_IsEditMode != value)
                {
                    _IsEditMode = value;
                    RaisePropertyChanged<bool>(() => IsEditMode);
                }
            }
        }

        public ControllerInfo SelectedController
        {
            get { return _SelectedController; }
            set
            {
                // The old controller is captured before assignment so that UpdateComms can tell
                // whether the controller actually changed.
                ControllerInfo oldController = _SelectedController;

                if (_SelectedController != value)
                {
                    BeforeSelectedControllerChanged(value, oldController);
                    _SelectedController = value;
                    RaisePropertyChanged<ControllerInfo>(() => SelectedController);

                    // This writes the field directly and bypasses the TargetControllers setter, so
                    // neither the list view model nor TargetControllerCount is updated here.
                    _TargetControllers = new List<ControllerInfo>() { _SelectedController };
                    AfterSelectedControllerChanged(value);
                }
                // UpdateComms runs even when the same value is assigned again, so reselecting the
                // current controller re-checks communication.
                UpdateComms(oldController);
            }
        }

        private void UpdateComms(ControllerInfo oldController)
        {
            // If the controller differs by id, or there is no Connected status, control passes to
            // BeginUseController, which does nothing for null and marks offline controllers
            // without connecting.
            if(!IsControllerChanged(oldController) && IsConnectedToController())
            {
                if (_LastStatus != CommunicationStatus.Connected)
                    RaiseCommunicationRetrievedEvent();
            }
            else
            {
                BeginUseController(_SelectedController, oldController);
            }
        }

        private bool IsControllerChanged(ControllerInfo oldController)
        {
            // When either side is null, the result is a change unless both are null; for example,
            // old null and new controller 5 gives true.
            if (oldController == null || _SelectedController == null)
                return (_SelectedController != oldController);

            // Comparison is by ControllerId, so two distinct ControllerInfo objects with the same
            // id count as the same controller.
            return (oldController.ControllerId != _SelectedController.ControllerId);
        }

        public IList<ControllerInfo> TargetControllers
        {
            get { return _TargetControllers; }
            set
            {
                // We need to split the below this way ... because the check below should be done before the 
                // assignment operation itself as it's the way to determine what property is actully being changed.
                if (_TargetControllers != value)
                {
                    _TargetControllers = value;
                    RaisePropertyChanged<IList<ControllerInfo>>(() => TargetControllers);

                    // This keeps the list view model pointing at the same list instance.
                    _TargetControllerListVM.Controllers = _TargetControllers;
                }

                // The count is recomputed even when the same reference is assigned, so reassigning
                // a list that grew in place refreshes TargetControllerCount; a null list counts as
                // 0.
                TargetControllerCount = _TargetControllers != null ? _TargetControllers.Count : 0;
            }
        }

        public int TargetControllerCount
        {
            get { return _TargetControllerCount; }
            set
            {
                if (_TargetControllerCount != value)
                {
                    _TargetControllerCount = value;
                    RaisePropertyChanged<int>(() => TargetControllerCount);
                }
            }
        }

        public TargetControllerListViewModel TargetControllerListVM
        {
            get { return _TargetControllerListVM; }
            set
            {
                if (_TargetControllerListVM != value)
                {
                    _TargetControllerListVM = value;
                    RaisePropertyChanged<TargetControllerListViewModel>(() => TargetControllerListVM);
                }
            }
        }

        public System.Windows.Input.ICommand RefreshCommunicationStatusCommand
        {
            get { return _RefreshCommunicationStatusCommand; }
            set
            {
                if (_RefreshCommunicationStatusCommand != value)
                {
                    _RefreshCommunicationStatusCommand = value;
                    RaisePropertyChanged<System.Windows.Input.ICommand>(() => RefreshCommunicationStatusCommand);
                }
            }
        }

        public bool IsConnectedToController()
        {
            // A null status counts as not connected, as does any status other than Connected,
            // including InProgress.
            return (CurrentCommunicationStatus != null &&
                    CurrentCommunicationStatus.Status == CommunicationStatus.Connected);
        }

        public bool IsConnectedToController(object param)
        {
            return IsConnectedToController();
        }

        protected virtual void BeforeSelectedControllerChanged(ControllerInfo newController, ControllerInfo previousController)
        {
        }

        protected virtual void AfterSelectedControllerChanged(ControllerInfo newController)
        {
        }

        protected void BeginUseController(ControllerInfo newController, ControllerInfo previousController)
        {
            // With no controller, nothing happens; an offline controller gets the offline status
            // without subscribing or attempting a connection.
            if (newController == null)
                return;
            if (newController.IsOffline)
            {
                CurrentCommunicationStatus = CommunicationStatusInfo.StatusInfoOffline;
                return;
            }

            // The handler is subscribed before the attempt starts, so it is already attached when
            // the service reports the result.
            StartMonitoringCommunication();

            // This mirrors the test in UpdateComms, so a call from there always proceeds to the
            // attempt; other callers skip the attempt when already connected to the same
            // controller.
            if (IsControllerChanged(previousController) || !IsConnectedToController())
            {
                DoBeginUseController(newController);
            }
        }

        private void DoBeginUseController(ControllerInfo newController)
        {
            // Assigning proper status, will instruct UI to update it
            CurrentCommunicationStatus = CommunicationStatusInfo.STATUS_INFO_CONNECTING;

            // The id is handed to the service; the outcome arrives later through
            // service_CommunicationAttemptFinished.
            int controllerId = newController.ControllerId;
            DaliCommServiceHelper.DefaultService.BeginUseController(controllerId);
        }

        protected void RefreshCommunicationStatus()
        {
            // A refresh needs an online selected controller and an existing status that is not
            // InProgress, so it never overlaps a running attempt and does nothing before any
            // status has been set.
            if (_SelectedController != null && !_SelectedController.IsOffline &&
                CurrentCommunicationStatus != null && CurrentCommunicationStatus.Status != CommunicationStatus.InProgress)
                DoBeginUseController(_SelectedController);
        }
        
        protected void UseController(ControllerInfo newController)
        {
            if (newController != null)
            {
                // The switch happens only when the id differs. The status comes straight from the
                // service's UseController return value, and the field is set directly, bypassing
                // the hooks, the target list and UpdateComms.
                if (_SelectedController == null || _SelectedController.ControllerId != newController.ControllerId)
                {
                    int controllerId = newController.ControllerId;
                    CurrentCommunicationStatus = DaliCommServiceHelper.DefaultService.UseController(controllerId);

                    _SelectedController = newController;
                    RaisePropertyChanged<ControllerInfo>(() => SelectedController);
                }

                // The event is raised even when the controller was already selected, so listeners
                // always get the current status.
                RaiseCommunicationRetrievedEvent();
            }
        }

        protected void service_CommunicationAttemptFinished(CommunicationStatusInfo statusInfo)
        {
            CurrentCommunicationStatus = statusInfo;

            // Commands are refreshed before listeners are notified, so listeners see up-to-date
            // command state.
            UpdateCommsCommands();
            RaiseCommunicationRetrievedEvent();
        }

        private void RaiseCommunicationRetrievedEvent()
        {
            // The subclass hook runs before external CommunicationRetrieved subscribers.
            OnCommunicationStatusRetrieved();

            if (CommunicationRetrieved != null)
            {
                // Subscribers receive the current status, which can be null.
                CommunicationRetrieved(_CurrentCommunicationStatus);
            }
        }

        protected virtual void OnCommunicationStatusRetrieved()
        {
        }

        protected virtual void UpdateCommsCommands()
        {
        }

        public override void PreActivate()
        {
            // The subscription is made before the base activation runs.
            StartMonitoringCommunication();

            base.PreActivate();
        }

        public override bool PreDeactivate()
        {
            StopMonitoringCommunication();

            // Once unsubscribed, this view model no longer receives the finish report for the
            // running attempt. Clearing the status makes IsConnectedToController false, so a later
            // selection starts a new attempt.
            if (CurrentCommunicationStatus != null && CurrentCommunicationStatus.Status == CommunicationStatus.InProgress)
                CurrentCommunicationStatus = null;

            return base.PreDeactivate();
        }

        public void SwitchMode(ControllerOperationMode mode)
        {
            if (OperationMode != mode)
            {
                // change operation mode
                OperationMode = mode;

                // Manual mode drops the target list and its count; any other mode drops the
                // selected controller. Both are written directly, so no change notifications are
                // raised and the list view model keeps its old list.
                if (mode == ControllerOperationMode.Manual)
                {
                    _TargetControllers = null;
                    _TargetControllerCount = 0;
                }
                else
                {
                    _SelectedController = null;
                }
            }
        }

        protected void StartMonitoringCommunication()
        {
            // The lock makes the check and the subscription one step, so concurrent calls
            // subscribe only once.
            lock (SyncRoot)
            {
                if (!_IsMonitoringCommunication)
                {
                    _IsMonitoringCommunication = true;

                    IDaliCommService dali = DaliCommServiceHelper.DefaultService;
                    dali.CommunicationAttemptFinished += service_CommunicationAttemptFinished;
                }
            }
        }

        protected void StopMonitoringCommunication()
        {
            lock (SyncRoot)
            {
                if (_IsMonitoringCommunication)
                {
                    _IsMonitoringCommunication = false;

                    IDaliCommService dali = DaliCommServiceHelper.DefaultService;
                    dali.CommunicationAttemptFinished -= service_CommunicationAttemptFinished;
                }
            }
        }
            
        protected bool UseAnotherController(ControllerInfo anotherController)
        {
            // This is a synchronous switch that returns true only for Connected; it changes
            // neither CurrentCommunicationStatus nor SelectedController.
            var commStatus = DaliCommServiceHelper.DefaultService.UseController(anotherController.ControllerId);
            return (commStatus.Status == CommunicationStatus.Connected);
        }

        // Used after communication with another controller completed
        protected bool UseDefaultController()
        {
            // With no selected controller, it returns false without calling the service.
            if (_SelectedController != null)
            {
                var commStatus = DaliCommServiceHelper.DefaultService.UseController(_SelectedController.ControllerId);
                return (commStatus.Status == CommunicationStatus.Connected);
            }
            return false;
        }

        protected bool AuthoriseLicense(bool notifyError = true)
        {
            LicenseInfo licInfo = CheckLicenseInfoByDongle();

            // The main window title is refreshed with the license name on every call, whatever the
            // check returned.
            ViewModelFactory.DefaultFactory.MainViewModelInstance.Title = LicenseManagementService.DefaultService.RetrieveLicenseName();

            if (licInfo != LicenseInfo.licenced)
            {
                if (notifyError)
                {
                    // Any other non-licensed value returns false without showing a message.
                    switch (licInfo)
                    {
                        case LicenseInfo.dev_key_code_timeout:
                            MessageServiceHelper.DefaultService.ShowError("Unlicensed timeout. Contact your Lumenor representative.");
                            break;
                        case LicenseInfo.noKeyFind:
                            MessageServiceHelper.DefaultService.ShowError("Dongle not found. Contact your Lumenor representative.");
                            break;
                        case LicenseInfo.unauthorised:
                            MessageServiceHelper.DefaultService.ShowError(string.Format("Unauthorised use: invalid controller date/time detected. Please perform a clock sync.{0}{0}The BETA software requires controller date to be valid for licensing purpose. Note that this restriction only applies during the BETA period.", Environment.NewLine));
                            break;
                    }
                }
                return false;
            }

            return true;
        }

        protected LicenseInfo CheckLicenseInfo()
        {
            DateTime dt = DaliCommServiceHelper.DefaultService.LastKnownControllerDate;
            // A last known controller date on or after the expiry date is unauthorised; a date one
            // day before it passes.
            if(dt >= Controllers.ApplicationController.BetaExpiryDate)
                return LicenseInfo.unauthorised;

            return LicenseInfo.licenced;
        }

        protected LicenseInfo CheckLicenseInfoByDongle()
        {
            // With no license service available, the check reports licensed.
            if (LicenseManagementService.DefaultService != null)
                return LicenseManagementService.DefaultService.RetrieveLicenseInfo();
            return LicenseInfo.licenced;
        }
    }
}
