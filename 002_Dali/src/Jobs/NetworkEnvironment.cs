/*
 * Tracks in memory which controllers are locked, so a second lock request for a controller that is
 * already held fails. Every public method locks the status dictionary before calling the private
 * helpers, which keeps check-and-set steps on different threads from interleaving. The helpers
 * assume that lock is already held.
 */
using System;
using System.Collections.Generic;
using Dali.Common;
using Dali.Data;

namespace Dali.Jobs
{
    public class NetworkEnvironment : IEnvironment
    {
        /// <summary>
        /// Keyed by controller id as a string; true means locked, and an id never seen counts as
        /// unlocked.
        /// </summary>
        protected IDictionary<String, bool> _ControllerLockStatus;

        #region IEnvironment Members

        public NetworkEnvironment()
        {
            _ControllerLockStatus = new Dictionary<String, bool>();
        }

        public bool LockController(ControllerInfo controller)
        {
            lock (this._ControllerLockStatus)
            {
                return _LockController(controller.ControllerId.ToString());
            }
        }

        public bool UnlockController(ControllerInfo controller)
        {
            lock (this._ControllerLockStatus)
            {
                return _UnlockController(controller.ControllerId.ToString());
            }
        }

        public bool GetControllerLockStatus(string controllerId)
        {
            lock (this._ControllerLockStatus)
            {
                return _GetControllerLockStatus(controllerId);
            }
        }
		#endregion

        private bool _LockController(string controllerId)
        {
            // Succeeds for a new or unlocked id, and returns false without changing anything if
            // the id is already locked.
            if (!_ControllerLockStatus.ContainsKey(controllerId))
            {
                _ControllerLockStatus.Add(controllerId, true);
                return true;
            }
            else
            {
                if (!_ControllerLockStatus[controllerId])
                {
                    _ControllerLockStatus[controllerId] = true;
                    return true;
                }
                return false;
            }
        }

        private bool _UnlockController(string controllerId)
        {
            // Unlocking can be repeated and always reports success, even for an id that was never
            // locked.
            if (!_ControllerLockStatus.ContainsKey(controllerId))
                _ControllerLockStatus.Add(controllerId, false);
            else
                _ControllerLockStatus[controllerId] = false;
            return true;
        }

        private bool _GetControllerLockStatus(string controllerId)
        {
            // Querying an unknown id adds it as unlocked, so reads also grow the dictionary.
            if (!_ControllerLockStatus.ContainsKey(controllerId))
                _ControllerLockStatus.Add(controllerId, false);
            return _ControllerLockStatus[controllerId];
        }

        public bool LockControllers(IList<Data.ControllerInfo> controllers)
        {
            lock (_ControllerLockStatus)
            {
				// All-or-nothing: if any controller is held, for example ids 1 and 2 with 2
				// locked, this returns false and 1 stays unlocked. Only when none is held does the
				// second pass lock them all.
				foreach (ControllerInfo con in controllers)
                {
                    int conId = con.ControllerId;
                    string strConId = conId.ToString();
                    if (_GetControllerLockStatus(strConId))
                        return false;
                }

				foreach (ControllerInfo con in controllers)
                {
                    var conId = con.ControllerId.ToString();
                    _LockController(conId);
                }
            }
            return true;
        }

        public bool UnlockControllers(IList<ControllerInfo> controllers)
        {
            lock (_ControllerLockStatus)
            {
				foreach (ControllerInfo con in controllers)
                {
                    var strConId = con.ControllerId.ToString();
                    _UnlockController(strConId);
                }
            }
            return true;
        }
    }
}
