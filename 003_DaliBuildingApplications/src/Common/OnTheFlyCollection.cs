using System;
using System.Collections.Generic;
using System.Linq;
using Lorsalix.App.Common;
using Dali.Common;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// An observable collection that monitors only last changes
    /// </summary>
    public class OnTheFlyCollection<T> where T : class, INotifyPropertyChanged, IData, new()
    {
        /// <summary>
        /// Root object for thread lock
        /// </summary>
        protected object SyncRoot = new object();

        /// <summary>
        /// The original collection being passed in
        /// </summary>
        private readonly IList<T> _OriginalObjects;

        /// <summary>
        /// List of modified models. Modified means IsDirty == true
        /// </summary>
        private readonly IList<DataModel<T>> _ObjectModels;

        /// <summary>
        /// The actual object collection.
        /// </summary>
        private readonly AsyncObservableCollection<T> _Objects;

        /// <summary>
        /// Add data
        /// </summary>
        private readonly List<T> _AddedObjects;

        /// <summary>
        /// Deleted Data
        /// </summary>
        private readonly List<T> _DeletedObjects;

        /// <summary>
        /// Inidicates whether changes has been made to this collection
        /// </summary>
        private bool _IsDirty;

        /// <summary>
        /// Create a new on the fly observable collection
        /// </summary>
        /// <param name="collection"></param>
        public OnTheFlyCollection(IList<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            _AddedObjects = new List<T>();
            _DeletedObjects = new List<T>();

            _OriginalObjects = collection;
            _Objects = new AsyncObservableCollection<T>(collection);
            _Objects.CollectionChanged += Objects_CollectionChanged;

            foreach (T item in collection)
            {
                item.PropertyChanged += Item_OnPropertyChanged;
            }

            _ObjectModels = DataModel<T>.CreateList(collection);
        }

        /// <summary>
        /// Determine whether if the object has been modified
        /// </summary>
        public bool IsDirty
        {
            get { return _IsDirty; }
            set
            {
                _IsDirty = value;
            }
        }


        /// <summary>
        /// Handles collection changed event in real-time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Objects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _IsDirty = true;
            if (e.NewItems != null)
            {
                foreach (Object item in e.NewItems)
                {
                    T message = item as T;
                    if (message != null)
                    {
                        Add(message);
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                lock (SyncRoot)
                {
                    _AddedObjects.Clear();
                    foreach (T item in _OriginalObjects)
                    {
                        if (!_Objects.Contains(item) && !_DeletedObjects.Contains(item))
                        {
                            _DeletedObjects.Add(item);
                        }
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object item in e.OldItems)
                {
                    T message = item as T;
                    if (message != null)
                    {
                        Remove(message);
                    }
                }
            }
        }

        /// <summary>
        /// When the last property has been changed, we will let everyone know this is dirty
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="propertyChangedEventArgs"></param>
        private void Item_OnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            _IsDirty = true;
        }

        /// <summary>
        /// Add object to the collection
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        protected bool Add(T child)
        {
            lock (SyncRoot)
            {
                if (_DeletedObjects.Contains(child))
                {
                    _DeletedObjects.Remove(child);
                }

                if (!_OriginalObjects.Contains(child))
                {
                    _AddedObjects.Add(child);
                }
            }

            return true;
        }

        /// <summary>
        /// Remove object from the collection
        /// </summary>
        /// <param name="child"></param>
        /// <returns></returns>
        protected bool Remove(T child)
        {
            lock (SyncRoot)
            {
                if (_AddedObjects.Contains(child))
                {
                    _AddedObjects.Remove(child);
                }

                if (_OriginalObjects.Contains(child))
                {
                    _DeletedObjects.Add(child);
                }
            }

            return true;
        }

        /// <summary>
        /// Direct access to objects in the underlying observable collection
        /// </summary>
        public IList<T> Objects
        {
            get { return _Objects; }
        }

        /// <summary>
        /// All added objects
        /// </summary>
        public IList<T> AddedObjects
        {
            get
            {
                return _AddedObjects.AsReadOnly();
            }
        }

        /// <summary>
        /// Read only list of deleted datas
        /// </summary>
        public IList<T> DeletedObjects
        {
            get
            {
                return _DeletedObjects.AsReadOnly();
            }
        }

        /// <summary>
        /// Read-only list of modified data models.
        /// </summary>
        public IList<DataModel<T>> ModifiedObjects
        {
            get
            {
                return _ObjectModels.Where(data => data.IsDirty).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Reset changes
        /// </summary>
        public void Reset()
        {
            lock (SyncRoot)
            {
                // The list as it stands becomes the baseline, so that a later edit or removal of
                // an added item, or a removed item added back, is tracked.
                foreach (T item in _AddedObjects)
                {
                    _OriginalObjects.Add(item);
                    _ObjectModels.Add(DataModelFactory<T>.CreateNew(item));
                    item.PropertyChanged += Item_OnPropertyChanged;
                }
                foreach (T item in _DeletedObjects)
                {
                    _OriginalObjects.Remove(item);
                }
                _AddedObjects.Clear();
                _DeletedObjects.Clear();

                foreach (var modifiedData in ModifiedObjects)
                {
                    modifiedData.CancelEdit();
                }

                // Cleared last: restoring the modified items raises their PropertyChanged.
                _IsDirty = false;
            }
           
        }
    }
}
