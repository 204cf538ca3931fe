/*
 * Wraps an object of type T with a Selected flag that raises a property change notification only
 * when the flag actually changes.
 */
using System;
using System.Linq.Expressions;
using Lorsalix.App.Common;

public class Selectable<T> : BasePropertyAwareObject
{
    private bool _Selected;
    public bool Selected
    {
        get { return _Selected; }
        set
        {
            if (_Selected != value)
            {
                _Selected = value;
                SendPropertyChanged(() => Selected);
            }
        }
    }

    public T Object { get; set; }
}
