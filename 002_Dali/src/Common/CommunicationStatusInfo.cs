using System;
using Lorsalix.App.Common;
using DrameDex;

namespace Dali.Common
{
    /// <summary>
    /// Containing status relevant information regarding communication between Dali points and the controller via IP connection.?
    /// </summary>
    public class CommunicationStatusInfo : BasePropertyAwareObject
    {
        /// <summary>
        /// Shared instance for the connecting state. It is a mutable public static field, so
        /// calling Update or UpdateStatus on it changes the state seen by every holder of this
        /// reference.
        /// </summary>
        public static CommunicationStatusInfo STATUS_INFO_CONNECTING = new CommunicationStatusInfo()
                                                                           {
                                                                               Status = CommunicationStatus.Connecting
                                                                           };

        /// <summary>
        /// Shared instance for the offline state. Like STATUS_INFO_CONNECTING, it is one mutable
        /// object shared by all users, so it should not be updated in place.
        /// </summary>
        public static CommunicationStatusInfo StatusInfoOffline = new CommunicationStatusInfo()
                                                                      {
                                                                          Status = CommunicationStatus.Offline
                                                                      };

        /// <summary>
        /// Gets or sets IP communication socket.
        /// </summary>
        protected DaliSocket _Socket;

        /// <summary>
        /// Gets or sets  communication status.
        /// </summary>
        protected CommunicationStatus _Status;

        /// <summary>
        /// Gets or sets communication status.
        /// </summary>
        protected bool _IsConnected;

        /// <summary>
        /// Gets or sets communication status description.
        /// </summary>
        protected string _Description;

        /// <summary>
        /// Gets or sets last update timestamp.
        /// </summary>
        protected DateTime _LastUpdate;

        ///<summary>
        /// Gets or sets DALI controller run mode.
        ///</summary>
        private ControllerRunMode _RunMode;

        /// <summary>
        /// Get or set IP communication socket.
        /// </summary>
        public DaliSocket Socket
        {
            get
            {
                return _Socket;
            }

            set
            {
                if (_Socket != value)
                {
                    _Socket = value;
                    SendPropertyChanged(() => Socket);
                }
            }
        }

        /// <summary>
        /// Gets or sets  communication status.
        /// </summary>
        public CommunicationStatus Status
        {
            get
            {
                return _Status;
            }

            // Private, so status changes only go through Update or UpdateStatus, which keep
            // IsConnected, LastUpdate and RunMode consistent with it.
            private set
            {
                if (_Status != value)
                {
                    _Status = value;
                    SendPropertyChanged(() => Status);

                    // Description is only rewritten when the status actually changes. Any status
                    // not listed here gets an empty description.
                    switch (_Status)
                    {
                        case CommunicationStatus.Ready:
                            Description = "ONLINE";
                            break;
                        case CommunicationStatus.Offline:
                            Description = "OFFLINE";
                            break;
                        case CommunicationStatus.Restricted:
                            Description = "RESTRICTED";
                            break;
                        case CommunicationStatus.Connecting:
                            Description = "Connecting...";
                            break;
                        default:
                            Description = string.Empty;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets communication status.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }

            protected set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    SendPropertyChanged(() => IsConnected);
                }
            }
        }

        /// <summary>
        /// Gets or sets communication status description.
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }

            protected set
            {
                if (_Description != value)
                {
                    _Description = value;
                    SendPropertyChanged(() => Description);
                }
            }
        }

        /// <summary>
        /// Gets or sets last update timestamp.
        /// </summary>
        public DateTime LastUpdate
        {
            get
            {
                return _LastUpdate;
            }

            set
            {
                if (_LastUpdate != value)
                {
                    _LastUpdate = value;
                    SendPropertyChanged(() => LastUpdate);
                }
            }
        }

        ///<summary>
        /// Gets or sets DALI controller run mode.
        ///</summary>
        public ControllerRunMode RunMode
        {
            get
            {
                return _RunMode;
            }

            private set
            {
                if (_RunMode != value)
                {
                    _RunMode = value;
                    SendPropertyChanged(() => RunMode);
                }
            }
        }

        /// <summary>
        /// The socket is assigned before the status, so listeners that react to the Status change
        /// already see the new socket.
        /// </summary>
        public void Update(DaliSocket socket, CommunicationStatus status, ControllerRunMode runMode = ControllerRunMode.None)
        {
            Socket = socket;
            UpdateStatus(status, runMode);
        }

        /// <summary>
        /// Status is set first because IsConnected and RunMode below are derived from the new
        /// _Status value.
        /// </summary>
        public void UpdateStatus(CommunicationStatus status, ControllerRunMode runMode = ControllerRunMode.None)
        {
            Status = status;
            // LastUpdate is stamped on every call, even when the status has not changed, so it
            // records the last report rather than the last change.
            LastUpdate = DateTime.Now;
            // Only Ready counts as connected. Restricted, Connecting and Offline all leave
            // IsConnected false.
            IsConnected = _Status == CommunicationStatus.Ready;

            // Make sure runmode is None if status is not Ready.
            RunMode = _Status == CommunicationStatus.Ready ? runMode : ControllerRunMode.None;
        }
    }
}
