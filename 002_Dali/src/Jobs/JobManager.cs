/*
 * Dispatches queued jobs to a fixed pool of workers. AddJob puts a job into a queue built over a
 * network environment, then calls CheckNextJob. CheckNextJob takes an idle worker, asks the queue
 * for the next job and starts it, or hands the worker back if nothing is waiting. When a worker
 * raises its idle event, it returns to the idle list and the next job is checked, so the queue
 * keeps draining. One lock object guards both worker lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dali.Jobs
{
    public class JobManager
    {

        /// <summary>
        /// Sets how many workers are created, so at most this many jobs run at once.
        /// </summary>
        protected const int SIMULTANEOUS_JOB_COUNT = 2;


        private static JobManager _Instance = null;
        private static int _JobCount = 0;
        protected IEnvironment _Environment = null;
        protected IJobQueue _Queue = null;
        protected IList<IWorker> _IdleWorkers = null;
        protected IList<IWorker> _BusyWorkers = null;

        private object _SyncRoot = new object();

        public JobManager()
        {
            _Environment = new NetworkEnvironment();
            _Queue = new JobQueue(_Environment);

            InitialiseWorkers();

        }
        
        public static JobManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    // Created on first access. The constructor builds the environment, the queue
                    // and the workers.
                    _Instance = new JobManager();
                }
                return _Instance;
            }
        }

        public static int GenerateId()
        {
            // Pre-increment, so the first id returned is 1.
            return ++_JobCount;
        }
        #region IDLE / BUSY WORKERS

        protected void InitialiseWorkers()
        {
            _IdleWorkers = new List<IWorker>();
            for (int i = 0; i < SIMULTANEOUS_JOB_COUNT; i++)
            {
                IWorker worker = new JobWorker();
                worker.OnWorkerIdle += new WorkerIdleEventHandler(worker_OnWorkerIdle);
                _IdleWorkers.Add(worker);
            }
            _BusyWorkers = new List<IWorker>();
        }

        protected void worker_OnWorkerIdle(IWorker worker)
        {
            if (worker != null)
            {
                ReturnWorker(worker);
                CheckNextJob();
            }
        }

        #endregion

        #region ADD A JOB

        public void AddJob(IJob job)
        {
            _Queue.Add(job);
            CheckNextJob();
        }

        public void AddJob(IJob job, int priority)
        {
            _Queue.Add(job, priority);
            CheckNextJob();
        }

        protected void CheckNextJob()
        {
            // GetWorker moves the worker to the busy list before the queue is asked, so a second
            // caller cannot claim the same worker.
            IWorker worker = GetWorker();
            if (worker == null)
            {
                // we are busy already
                return;
            }

            IJob nextJob = _Queue.RequestNextJob();
            if (nextJob != null)
            {
                worker.Job = nextJob;
                worker.BeginExecute();
            }
            else
            {
                // Without this the worker would stay busy with no job and the pool would shrink by
                // one.
                ReturnWorker(worker);
            }
        }

        public IWorker GetWorker()
        {
            lock (_SyncRoot)
            {
                if (_IdleWorkers.Count() > 0)
                {
                    // Workers are taken from the front and returned to the end, so idle workers
                    // are reused in turn.
                    IWorker worker = _IdleWorkers[0];
                    _IdleWorkers.RemoveAt(0);
                    _BusyWorkers.Add(worker);
                    return worker;
                }
            }
            return null;
        }

        public void ReturnWorker(IWorker worker)
        {
            lock (_SyncRoot)
            {
                _BusyWorkers.Remove(worker);
                _IdleWorkers.Add(worker);
            }
        }

        #endregion
    }
}
