/*
 * Serves database objects through an in-memory cache and hands callers a receipt instead of the
 * object. A request finds the cache entry by key, or loads and wraps the object on a miss. It then
 * checks one property of the wrapper: if that property is fresh, the receipt is fulfilled at once;
 * if it has expired, the receipt waits on the wrapper's CacheUpdate event while an update runs.
 * Callers register with ListenOnDataReady.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dali.Data;
using Dali.Jobs.Cache;
using Dali.Common;

namespace Dali.Jobs
{
    public class DataProxy : IDataProxy
    {
		protected IDictionary<string, ICacheableObject> _Cache;

		public DataProxy()
		{
            _Cache = new Dictionary<string, ICacheableObject>();
		}

		#region IDataProxy Members

		public void GetController(int controllerId, DataType wanted)
		{
			throw new NotImplementedException();
		}

		public bool SaveController()
		{
			throw new NotImplementedException();
		}

		public void RegisterForGroup(int controllerId, string code)
		{

		}

        public DataProxyReceipt GetGroup(int controllerId, string code)
        {
            // For example, controller 3 and code "A1" give the key "GRP:CTRL:3:CODE:A1", so each
            // controller/code pair has its own cache entry.
            var key = String.Format("GRP:CTRL:{0}:CODE:{1}", controllerId, code);

            Func<Group> finder = () => Group.FindByCode(controllerId, code);
            Func<Group, ICacheableObject> createCache = (Group grp) => new GroupCache(grp);
            // A group entry's freshness is judged by its GroupStatus property; any other wrapper
            // type yields null, which _DoRequest rejects.
            Func<ICacheableObject, ICacheableProperty> desiredProperty = (ICacheableObject cache) =>
                {
                    if (!(cache is GroupCache)) return null;

                    return ((GroupCache)cache).GroupStatus;
                };

			var receipt = _DoRequest(key, finder, createCache, desiredProperty);

			return receipt;
        }

		public bool SaveGroup()
		{
			throw new NotImplementedException();
		}

		#endregion

		///<summary>
		/// requests for controller data
		///</summary>
		protected DataProxyReceipt _DoRequest<T>(String key, Func<T> finder, Func<T, ICacheableObject> createCache, Func<ICacheableObject, ICacheableProperty> getDesiredProperty)
		{
            ICacheableObject cacheObject = null;
			// Entries are created once and never removed here; a miss that finds nothing throws
			// rather than caching a null.
			if (_Cache.ContainsKey(key))	//already exists
			{
				cacheObject = _Cache[key];
			}
			else //not exists
			{
				var instance = finder();

				if (instance == null)
					throw new DaliException("Object can not be found in the database", true);

                cacheObject = createCache(instance);

                _Cache.Add(key, cacheObject);
			}

			var receipt = new DataProxyReceipt();

			//check if the fetched object is up to date.
            ICacheableProperty property = getDesiredProperty(cacheObject);
            if (property == null) throw new DaliException("Property's expiry time can not be determined.", true);

			// The handler is attached before Update is called, so a notification raised during
			// Update is not missed.
			if (property.IsExpired)
			{
                DaliLogger.Trace(String.Format("Data '{0}' is not fresh. Updating...", key));

				receipt.OriginalHandler = new CacheUpdatedHandler(receipt.NotifyCacheUpdated);
				cacheObject.CacheUpdate += receipt.OriginalHandler;
				
				property.Update();
			}
			else
			{
                DaliLogger.Trace(String.Format("Data '{0}' is retrieved from cache.", key));
                receipt.NotifyDataReady(cacheObject);
			}

			return receipt;
		}
	}

	public class DataProxyReceipt
	{
		protected bool _IsCacheUpdated = false;
        protected ICacheableObject _Cache = null;

		public Boolean CacheUpdated { get { return _IsCacheUpdated; } }

        public CacheUpdatedHandler OriginalHandler { get; set; }

        public void NotifyCacheUpdated(ICacheableObject cache)
		{
			// Detaches itself, so a receipt reacts only to the first cache update after it
			// subscribed.
			if (OriginalHandler != null)
				cache.CacheUpdate -= OriginalHandler;

			NotifyDataReady(cache);
		}
        
        public void NotifyDataReady(ICacheableObject cache)
        {
			_IsCacheUpdated = true;
			_Cache = cache;
            
			DataReadyDelegate[] executingHandlers = null;
            // Handlers are copied and cleared under the lock and then invoked outside it, so each
            // runs once and a handler that throws does not stop the rest.
            lock (handleLock)
            {
				executingHandlers = handlers.ToArray();
                handlers.Clear();
            }

			foreach (DataReadyDelegate d in executingHandlers)
            {
                try
                {
                    if(d != null)
                        d(cache.Instance);
                }
                catch (Exception)
                { }
            }
        }

		public void NotifyDataReadFail()
        {

        }

        public void ListenOnDataReady(DataReadyDelegate handler)
        {
            lock (handleLock)
                handlers.Add(handler);

			// A listener that arrives after the data is ready is served at once by replaying the
			// delivery with the stored cache.
			if(_IsCacheUpdated)
				NotifyDataReady(_Cache);
        }

        private object handleLock = new object();
        private IList<DataReadyDelegate> handlers = new List<DataReadyDelegate>();
	}
}
