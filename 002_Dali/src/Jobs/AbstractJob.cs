/*
 * Base for jobs that must claim a source before they run. Take stores the environment, asks the
 * source to lock, and records the result in Taken. Execute then runs the subclass's DoExecute only
 * if that claim succeeded. Whatever happens, Execute releases the source, clears Running and
 * Taken, and raises JobDone so a listener such as a worker can react. Take must therefore come
 * before Execute, or the work is skipped.
 */
using System;
using Dali.Data;
using DrameDex;

namespace Dali.Jobs
{
    public abstract class AbstractJob : IJob
    {
        #region IJob Members

        protected int _Id;
        public int Id { get { return _Id; } }

        protected bool _Taken;
        public bool Taken { get { return _Taken; } }

        protected bool _Finished;
        public bool Finished { get { return _Finished; } }

        protected bool _Running;
        public bool Running { get { return _Running; } }

        protected DaliSocket _Socket;
        protected IEnvironment _Environment;
        protected ISource _Source;

        ///<summary>
        /// Source of the job
        ///</summary>
        public ISource Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        /// <summary>
        /// Execute the job
        /// </summary>
        public virtual void Execute()
        {
            try
            {
                // A job that was not taken skips DoExecute but still falls through to the unlock
                // and the JobDone event below.
                if (_Taken)
                {
                    _Running = true;

                    DoExecute();

                    _Finished = true;
                }
            }
            catch (Exception)
            {
                //catch all
            }
			finally
			{
				// Runs even when DoExecute throws, so the controller lock taken in Take is
				// released.
				_Source.Unlock(_Environment);
			}

            _Running = false;
            _Taken = false;
            OnJobDoneHandler();
        }
        
        public event JobDoneEventHandler JobDone;

        protected abstract void DoExecute();

        protected void OnJobDoneHandler()
        {
            if (JobDone != null)
                JobDone(this);
        }

        /// <summary>
        /// Take one job from the source with specified constraint
        /// </summary>
        /// <returns>return true if success, false if failed</returns>
        public virtual bool Take(IEnvironment environment)
        {
            if (_Source == null) throw new ArgumentNullException("Source can not be null");
            if(environment == null) throw new ArgumentNullException("Environment can not be null");

            _Environment = environment;
            // Taken mirrors the lock result, which is false when the source is already held
            // elsewhere.
            _Taken = _Source.Lock(_Environment);
            return _Taken;
        }

        #endregion

        public AbstractJob()
        {
            _Socket = new DaliSocket();
        }
    }
}
