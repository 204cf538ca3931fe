// Stand-in for the WPF Application Framework (System.Waf.Applications): views, view-models,
// data models, controllers and the delegate command.
namespace System.Waf.Applications
{
    using System;
    using System.ComponentModel;
    using System.Waf.Foundation;
    using System.Windows.Input;

    /// <summary>A view; its DataContext is the view-model that drives it.</summary>
    public interface IView
    {
        object DataContext { get; set; }
    }

    /// <summary>A model whose edits mark it dirty.</summary>
    public abstract class DataModel : Model
    {
        public bool IsDirty { get; protected set; }
    }

    /// <summary>The view-model of a view: it becomes the view's DataContext.</summary>
    public abstract class ViewModel : DataModel
    {
        private readonly IView _View;

        protected ViewModel(IView view)
        {
            if (view == null) { throw new ArgumentNullException("view"); }
            _View = view;
            _View.DataContext = this;
        }

        public object View
        {
            get { return _View; }
        }
    }

    public abstract class ViewModel<TView> : ViewModel where TView : IView
    {
        private readonly TView _ViewCore;

        protected ViewModel(TView view)
            : base(view)
        {
            _ViewCore = view;
        }

        protected TView ViewCore
        {
            get { return _ViewCore; }
        }
    }

    /// <summary>The base of the application's controllers.</summary>
    public abstract class Controller
    {
        private readonly ControllerListeners _Listeners = new ControllerListeners();

        protected void AddWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            _Listeners.Add(source, handler);
        }

        protected void RemoveWeakEventListener(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            _Listeners.Remove(source, handler);
        }

        private sealed class ControllerListeners : Model
        {
            public void Add(INotifyPropertyChanged source, PropertyChangedEventHandler handler) { AddWeakEventListener(source, handler); }

            public void Remove(INotifyPropertyChanged source, PropertyChangedEventHandler handler) { RemoveWeakEventListener(source, handler); }
        }
    }

    /// <summary>A command that calls the delegates it is given.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _Execute;
        private readonly Func<object, bool> _CanExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
            : this(execute == null ? null : (Action<object>)(p => execute()), canExecute == null ? null : (Func<object, bool>)(p => canExecute()))
        {
        }

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
        {
            if (execute == null) { throw new ArgumentNullException("execute"); }
            _Execute = execute;
            _CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _CanExecute == null || _CanExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                throw new InvalidOperationException("The command cannot be executed because CanExecute returned false.");
            }
            _Execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Waf.Applications.Services
{
    /// <summary>Shows messages and questions to the user, each with the window that owns it.</summary>
    public interface IMessageService
    {
        void ShowMessage(object owner, string message);

        void ShowWarning(object owner, string message);

        void ShowError(object owner, string message);

        bool? ShowQuestion(object owner, string message);

        bool ShowYesNoQuestion(object owner, string message);
    }
}
