/*
 * Holds jobs in one list per priority inside a SortedList ordered from the highest priority to the
 * lowest. RequestNextJob scans the priorities in that order, and each list in insertion order,
 * handing out and removing the first job whose Take accepts the environment. Jobs that decline
 * stay queued and are offered again on later requests. A single lock object guards the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dali.Jobs
{
    public abstract class AbstractJobQueue : IJobQueue
    {
        private object _SyncRoot = new object();
        private SortedList<int, IList<IJob>> _PrioritisedQueue;
        private IEnvironment _Environment;

        private class PriorityComparer : IComparer<int>
        {
            /// <summary>
            /// Reverses the natural order so that higher priorities sort first. For example,
            /// Compare(10, 50) = 40 &gt; 0, so 50 comes before 10.
            /// </summary>
            public int Compare(int x, int y)
            {
                return y - x;
            }
        }


        public AbstractJobQueue(IEnvironment environment)
        {
            _Environment = environment;
            var priorityComparer = new PriorityComparer();
            _PrioritisedQueue = new SortedList<int, IList<IJob>>(priorityComparer);
        }

        protected IList<IJob> GetQueue(int priority)
        {
            lock (_SyncRoot)
            {
                // Creates the list for a priority the first time it is used. Emptied lists are
                // kept afterwards.
                if (!_PrioritisedQueue.ContainsKey(priority))
                {
                    var newQueue = new List<IJob>();
                    _PrioritisedQueue.Add(priority, newQueue);
                }
                return _PrioritisedQueue[priority];
            }
        }

        public void Add(IJob job, int priority)
        {
            var pqCollection = GetQueue(priority);
            lock (_SyncRoot)
            {
                pqCollection.Add(job);
            }
        }

        public void Add(IJob job)
        {
            // Jobs added without a priority go in at 50.
            Add(job, 50);
        }


        /// <summary>
        /// Search Queue for an valid Job to return otherwise return null
        /// </summary>
        /// <returns></returns>
        public IJob RequestNextJob()
        {

            lock (_SyncRoot)
            {
                foreach (int priority in _PrioritisedQueue.Keys)
                {
                    var prioriQueue = _PrioritisedQueue[priority];
                    for (int i=0; i < prioriQueue.Count(); i++ )
                    {
                       
                        //can environment handle the job please take?
                        IJob job = prioriQueue[i]; 
                        // Take runs while the lock is held, and is called for each job in turn
                        // until one accepts.
                        if (job.Take(_Environment))
                        {
                            prioriQueue.Remove(job);
                            return job;

                        }
                    }
                }
            }
            // Also returned when jobs are queued but none of them accepts the environment.
            return null; //while no job is available return null indicates idle queue
        }

        /// <summary>
        /// Sums every priority list, including jobs that Take has so far declined.
        /// </summary>
        public int Count
        {
            get
            {
               int result = 0;
               foreach (int priority in _PrioritisedQueue.Keys)
               {
                    var prioriQueue = _PrioritisedQueue[priority];
                    result += prioriQueue.Count;
               }
               return result;
            }
        }
    }
}
