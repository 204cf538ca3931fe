/*
 * Tracks when a value was last refreshed and reports it as expired once a timeout passes, 30
 * seconds by default. Update runs the supplied delegate and stamps the time only if the delegate
 * returns normally. Any exception is swallowed, so a failed refresh leaves the property expired.
 */
using System;

namespace Dali.Jobs.Cache
{
    public class CacheableProperty : ICacheableProperty
    {
        private const int DEFAULT_TIMEOUT = 30; //seconds

        private int _Timeout;
        private UpdateCacheDelegate _UpdateOperation;

        public DateTime LastUpdateTime { get; set; }

        public CacheableProperty(UpdateCacheDelegate updateOperation)
        {
            _Timeout = DEFAULT_TIMEOUT;
            _UpdateOperation = updateOperation;
        }

        public CacheableProperty(int timeout, UpdateCacheDelegate updateOperation)
        {
            _Timeout = timeout;
            _UpdateOperation = updateOperation;
        }

        /// <summary>
        /// LastUpdateTime starts at DateTime.MinValue, so a new instance reports expired until its
        /// first successful Update. Local time is used.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                return DateTime.Now.Subtract(LastUpdateTime).TotalSeconds > _Timeout;
            }
        }

        public void Update()
        {
            try
            {
                if(_UpdateOperation != null)
                {
                    _UpdateOperation.Invoke();
                    // For a delegate that only queues work, as in GroupCache, this stamps the time
                    // of queuing, not of completion.
                    LastUpdateTime = DateTime.Now;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
