// Stand-in for the maker's application library (Lorsalix.App): property change notification.
namespace Lorsalix.App.Common
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    public abstract class BasePropertyAwareObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SendPropertyChanged<T>(Expression<Func<T>> property)
        {
            SendPropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
