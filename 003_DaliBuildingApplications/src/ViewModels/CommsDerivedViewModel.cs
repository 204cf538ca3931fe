/*
 * Base for view models that take their communication status from a parent view model instead of
 * fetching it themselves. DeriveFrom subscribes to the parent's CommunicationRetrieved event. Each
 * notification stores the status, lets the subclass refresh its commands through
 * UpdateCommsCommands, and then re-raises the event to this model's own subscribers, so a status
 * can pass down a chain of derived models. Underive detaches from the parent, and
 * IsConnectedToController reads the stored status.
 */
using System.Linq.Expressions;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels
{
    public abstract class CommsDerivedViewModel<T> : ViewModel<T>, ICommunicativeViewModel where T : IView
    {
        #region Event

        #region CommunicationRetrieved
        public event CommunicationRetrievedHandler CommunicationRetrieved;
        #endregion

        #endregion

        #region Variables

        /// <summary>
        /// Parent subscribed to in DeriveFrom, kept so Underive can remove the same handler from
        /// it.
        /// </summary>
        private ICommunicativeViewModel _ParentCommsViewModel;

        #region SelectedController

        /// <summary>
        /// Last status received from the parent; it stays null until the first notification, and
        /// IsConnectedToController treats null as not connected.
        /// </summary>
        protected CommunicationStatusInfo _CurrentCommunicationStatus;

        protected ControllerInfo _SelectedController;

        #endregion

        #endregion

        #region Constructor

        protected CommsDerivedViewModel(T view)
            : base(view)
        {
        }

        #endregion

        #region Properties

        #region SelectedController

        public ControllerInfo SelectedController
        {
            get { return _SelectedController; }
            set
            {
                if (_SelectedController != value)
                {
                    _SelectedController = value;
                    RaisePropertyChanged(() => SelectedController);
                    // The subclass hook runs only on an actual change, after the property
                    // notification has been raised.
                    OnSelectedControllerChanged();
                }
            }
        }

        #endregion

        #region CurrentCommunicationStatus

        public CommunicationStatusInfo CurrentCommunicationStatus
        {
            get
            {
                return _CurrentCommunicationStatus;
            }
            // Only this class and its subclasses set the status; here it is set from the parent's
            // notification.
            protected set
            {
                if (_CurrentCommunicationStatus != value)
                {
                    _CurrentCommunicationStatus = value;
                    RaisePropertyChanged(() => CurrentCommunicationStatus);
                }
            }
        }

        #endregion

        #endregion

        #region Methods

        #region UpdateCommsCommands

        protected virtual void UpdateCommsCommands()
        {
        }

        #endregion

        #region DeriveFrom

        public void DeriveFrom(ICommunicativeViewModel parentCommsViewModel)
        {
            if (parentCommsViewModel != null)
            {
                _ParentCommsViewModel = parentCommsViewModel;
                // A null parent is ignored and leaves any existing link in place.
                parentCommsViewModel.CommunicationRetrieved += OnCommunicationRetrieved;
            }
        }

        #endregion

        #region Underive

        public void Underive()
        {
            if (_ParentCommsViewModel != null)
            {
                _ParentCommsViewModel.CommunicationRetrieved -= OnCommunicationRetrieved;
                _ParentCommsViewModel = null;
            }
        }

        #endregion

        #region OnCommunicationRetrieved

        private void OnCommunicationRetrieved(CommunicationStatusInfo newCommunicationStatus)
        {
            CurrentCommunicationStatus = newCommunicationStatus;
            // The status is stored before the subclass updates its commands and before the event
            // is forwarded, so both see the new value.
            UpdateCommsCommands();

            OnCommunicationRetrieved();
        }

        #endregion

        #region OnCommunicationRetrieved

        private void OnCommunicationRetrieved()
        {
            if (CommunicationRetrieved != null)
            {
                CommunicationRetrieved(_CurrentCommunicationStatus);
            }
        }

        #endregion

        #region OnSelectedControllerChanged

        protected virtual void OnSelectedControllerChanged()
        {
        }

        #endregion

        #region IsConnectedToController

        public bool IsConnectedToController()
        {
            // True only when a status exists and reports Connected.
            return CurrentCommunicationStatus != null ? CurrentCommunicationStatus.Status == CommunicationStatus.Connected : false;
        }

        #endregion

        #endregion
    }
}
