// Stand-in for the maker's application library (Lorsalix.App): an observable collection that
// worker threads may change.
namespace Lorsalix.App.Common
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Raises its change events on the synchronisation context it was created on, so a collection
    /// made on the UI thread can be filled from a worker thread.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _Context = SynchronizationContext.Current;
        private readonly object _SyncRoot = new object();

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>Adds the items at the end, in their order.</summary>
        public void InsertRange(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (_SyncRoot) { base.InsertItem(index, item); }
        }

        protected override void RemoveItem(int index)
        {
            lock (_SyncRoot) { base.RemoveItem(index); }
        }

        protected override void SetItem(int index, T item)
        {
            lock (_SyncRoot) { base.SetItem(index, item); }
        }

        protected override void ClearItems()
        {
            lock (_SyncRoot) { base.ClearItems(); }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_Context == null || SynchronizationContext.Current == _Context)
            {
                base.OnCollectionChanged(e);
            }
            else
            {
                _Context.Send(state => base.OnCollectionChanged(e), null);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (_Context == null || SynchronizationContext.Current == _Context)
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                _Context.Send(state => base.OnPropertyChanged(e), null);
            }
        }
    }
}
