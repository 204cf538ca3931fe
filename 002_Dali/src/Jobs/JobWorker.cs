/*
 * Runs one job on its own thread and reports back. BeginExecute needs Job set first: it hooks the
 * job's JobDone and starts Execute on a new thread. When the job finishes, the handler unhooks
 * itself, clears Job and raises OnWorkerIdle on that thread.
 */
using System.Threading;

namespace Dali.Jobs
{
    public class JobWorker : IWorker
    {
        #region IWorker Members

        protected IJob _Job;
        public IJob Job
        {
            get { return _Job; }
            set { _Job = value; }
        }

        public event WorkerIdleEventHandler OnWorkerIdle;

        protected JobDoneEventHandler _JobDoneHandler;
        #endregion

        public JobWorker()
        {
        }

        public JobWorker(IJob job)
        {
            _Job = job;
        }

        public void BeginExecute()
        {
            _JobDoneHandler = new JobDoneEventHandler(Job_JobDone);
            _Job.JobDone += _JobDoneHandler;

            Thread thrd = new Thread(new ThreadStart(_Job.Execute));
            thrd.Start();
        }

        protected void Job_JobDone(AbstractJob job)
        {
            _Job.JobDone -= _JobDoneHandler;
            _Job = null;

            if (OnWorkerIdle != null)
                OnWorkerIdle(this);
        }
    }
}
