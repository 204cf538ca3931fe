/*
 * Cache entry for one group. Its GroupStatus property refreshes by queuing a RefreshGroupStatusJob
 * with JobManager, and CacheUpdate is raised when that job reports JobDone. _JobDoneHandler also
 * marks a job as in flight: while it is set, further refresh requests are ignored, so each cache
 * has at most one pending job.
 */
using System.Collections.Generic;
using Dali.Data;


namespace Dali.Jobs.Cache
{
    public class GroupCache : ICacheableObject
    {
        private object _SyncRoot = new object();

        public event CacheUpdatedHandler CacheUpdate = null;

        private JobDoneEventHandler _JobDoneHandler;

        public object Instance
        {
            get 
            {
                return GroupInstance;
            }
        }

        public Group GroupInstance { get; set; }

        public ICacheableProperty GroupStatus { get; protected set; }


        public GroupCache(Group group)
        {
            GroupInstance = group;

            GroupStatus = new CacheableProperty(new UpdateCacheDelegate(UpdateGroupStatus));
        }

        protected void UpdateGroupStatus()
        {
            lock(_SyncRoot)
            {
                // A refresh requested while a job is already pending does nothing.
                if(_JobDoneHandler == null)
                {
                    var groups = new List<Group>() { GroupInstance };
                    var job = new RefreshGroupStatusJob(JobManager.GenerateId(), groups);
                    _JobDoneHandler = new JobDoneEventHandler(job_JobDone);
                    job.JobDone += _JobDoneHandler;
                    JobManager.Instance.AddJob(job);
                }
            }
        }

        /// <summary>
        /// The handler is detached and cleared under the lock, which allows the next refresh.
        /// Listeners are notified afterwards, outside the lock.
        /// </summary>
        protected void job_JobDone(AbstractJob job)
        {
            lock(_SyncRoot)
            {
                //Remove Event Handlers to prevent continual subscriptions
                job.JobDone -= _JobDoneHandler; 
                _JobDoneHandler = null;
            }
            OnCacheUpdated();
        }


        protected void OnCacheUpdated()
        {
            if (CacheUpdate != null)
            {
                CacheUpdate(this);
            }
        }
    }
}
