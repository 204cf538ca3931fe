namespace Dali.Common
{
    using System;
    using System.Data.SqlClient;
    using Dali.Data;
    /// <summary>
    /// Represents a connection manager capable of reusing and sharing an open connection.
    /// </summary>
    public class ConnectionManager : IDisposable
    {
        // An object to use for synchronization locking.
        private static object LockObject
        {
            get 
            {
                // A thread-static field has no value on a new thread, so the lock object is
                // created lazily on each thread's first use.
                if (_lockObject == null) 
                {
                    _lockObject = new Object();
                }

                return _lockObject;
            }
        }

        // The connection manager singleton instance.
        [ThreadStatic]
        private static ConnectionManager _manager = null;
        /// <summary>
        /// Thread-static, so each thread gets its own lock object and its own manager; the lock
        /// never coordinates between threads.
        /// </summary>
        [ThreadStatic]
        private static Object _lockObject;
        // The instance of a SqlConnection object. All class instances will share this.
        private readonly SqlConnection _Connection;
        // The reference count.
        private int _ReferenceCount;

        // Disable default constructor usage.
        private ConnectionManager()
        {
            // Create a new connection.
            _Connection = new SqlConnection(this.GetConnectionString());
            // If Open throws, the assignment in GetManager never happens and _manager keeps its
            // previous value.
            _Connection.Open();
        }

        // Gets the connection string.
        private string GetConnectionString()
        {
            return DaliHelper.GetConnectionString();
        }
        #region Properties

        /// <summary>
        /// Returns the single connection of this connection manager.
        /// </summary>
        public SqlConnection Connection
        {
            get { return _Connection; }
        }


        #endregion

        #region Class Methods
        /// <summary>
        /// Adds a reference to this class. This will be matched by a DeRef which will result in the
        /// singleton instance being freed when the reference count reaches zero.
        /// </summary>
        private void AddRef() 
        {
            // bump the ref count.
            _ReferenceCount++;
        }

        /// <summary>
        /// Destroys a reference to this class. Same as disposing.
        /// </summary>
        private void DeRef() 
        {
            lock (LockObject)
            {
                // drop the reference count.
                _ReferenceCount--;

                // once the reference count gets to zero, clear the connection.
                if (_ReferenceCount == 0) 
                {
                    // Close the connection.
                    _Connection.Dispose();

                    // Remove the singleton instance.
                    _manager = null;
                }
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Finalizer

        /// <summary>
        /// Finalizes this instance.
        /// </summary>
        ~ConnectionManager()
        {
            // Passing false skips DeRef, so finalization never changes the count or closes the
            // connection.
            Dispose(false);
        }

        #endregion

        #region IDisposable Members
    
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Decrement our reference count.
                DeRef();
            }
        }
        #endregion

        /// <summary>
        /// Creates a new instance, or returns a reference to the singleton instance of this class.
        /// </summary>
        /// <returns></returns>
        public static ConnectionManager GetManager() 
        {
            lock (LockObject)
            {
                // If we are already instantiated, return the instance.
                if (_manager != null)
                {
                    // Each GetManager call adds one reference and must be matched by one Dispose.
                    // For example, two calls give a count of 2. The first Dispose leaves the
                    // connection open, and the second closes it.
                    _manager.AddRef();
                    return _manager;
                }

                // If not, create a new instance and return it.
                _manager = new ConnectionManager();
                // A new instance starts with a count of zero, so this first reference brings it to
                // one.
                _manager.AddRef();
                return _manager;
            }
        }

        /// <summary>
        /// Gets the data context.
        /// </summary>
        /// <returns></returns>
        public DALIBuildings GetDataContext()
        {
            // Every context shares this one connection, so finish with it before the last Dispose
            // closes that connection.
            return new DALIBuildings(this._Connection);
        }
    }
}
