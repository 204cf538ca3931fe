/*
 * Ties a job's source to one controller: locking or unlocking asks the given environment to lock
 * or unlock that controller and passes back its answer unchanged.
 */
using System;
using Dali.Data;

namespace Dali.Jobs
{
    public class ControllerSource : ISource
    {
        private ControllerInfo _Controller;
        public ControllerInfo Controller { get { return _Controller; } }

        public ControllerSource(ControllerInfo controller)
        {
            _Controller = controller;
        }

        #region ISource Members

        public bool Lock(IEnvironment environment)
        {
            return environment.LockController(_Controller);
        }

		/// <summary>
		/// AbstractJob.Execute calls this from its finally block.
		/// </summary>
		public bool Unlock(IEnvironment environment)
        {
			return environment.UnlockController(_Controller);
        }

        #endregion

        internal static ISource Create(ControllerInfo controller)
        {
            throw new NotImplementedException();
        }
    }
}
