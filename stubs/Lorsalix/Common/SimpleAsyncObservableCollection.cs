// Stand-in for the maker's application library (Lorsalix.App): an observable collection whose
// change events reach the thread it was created on.
namespace Lorsalix.App.Common
{
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Threading;

    /// <summary>
    /// Like AsyncObservableCollection without the lock: meant to be changed by one thread at a time,
    /// it raises CollectionChanged on the synchronisation context it was created on.
    /// </summary>
    public class SimpleAsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _Context = SynchronizationContext.Current;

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
    }
}
