// Stand-in for the WPF Application Framework (System.Waf.Foundation): the base of the objects
// that tell their property changes, with weak event listeners.
namespace System.Waf.Foundation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using System.Reflection;

    public abstract class Model : INotifyPropertyChanged
    {
        private readonly List<WeakPropertyChangedListener> _WeakListeners = new List<WeakPropertyChangedListener>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Listens to the source's PropertyChanged without the source keeping this object alive:
        /// the source holds only a weak reference to the handler's target.
        /// </summary>
        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            if (handler == null) { throw new ArgumentNullException("handler"); }
            _WeakListeners.Add(new WeakPropertyChangedListener(source, handler));
        }

        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            if (handler == null) { throw new ArgumentNullException("handler"); }
            WeakPropertyChangedListener listener = _WeakListeners.Find(l => l.Matches(source, handler));
            if (listener != null)
            {
                listener.Detach();
                _WeakListeners.Remove(listener);
            }
        }
    }

    /// <summary>Forwards a source's PropertyChanged to a handler whose target is held weakly.</summary>
    internal sealed class WeakPropertyChangedListener
    {
        private readonly INotifyPropertyChanged _Source;
        private readonly WeakReference _Target;
        private readonly MethodInfo _Method;

        public WeakPropertyChangedListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            _Source = source;
            _Target = handler.Target == null ? null : new WeakReference(handler.Target);
            _Method = handler.Method;
            _Source.PropertyChanged += OnPropertyChanged;
        }

        public bool Matches(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            return ReferenceEquals(_Source, source) && _Method == handler.Method
                && (_Target == null ? handler.Target == null : ReferenceEquals(_Target.Target, handler.Target));
        }

        public void Detach()
        {
            _Source.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object target = _Target == null ? null : _Target.Target;
            if (_Target != null && target == null)
            {
                Detach();
                return;
            }
            _Method.Invoke(target, new object[] { sender, e });
        }
    }
}
