// Stand-in for the maker's application library (Lorsalix.App.UI.WPF.Helper): running work and
// command updates on the user interface thread, the MEF composer and the application's name.
namespace Lorsalix.App.UI.WPF.Helper
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition.Hosting;
    using System.Reflection;
    using System.Threading;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Lorsalix.App.Common.Loggers;

    /// <summary>Holds the synchronisation context of the user interface thread.</summary>
    public static class ThreadContextHelper
    {
        public static SynchronizationContext UserInterfaceContext { get; set; }
    }

    /// <summary>
    /// Runs actions and commands on the user interface thread (synchronously), logging what they
    /// throw. Until Initialise is given a context, or on that thread, they run where they are called.
    /// </summary>
    public static class CommandHelper
    {
        private static SynchronizationContext _Context;

        public static void Initialise(SynchronizationContext context)
        {
            _Context = context;
        }

        public static void Execute(Action action)
        {
            Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Failed to execute " + action.Method.Name, ex);
                }
            });
        }

        public static void Execute(ICommand command, object parameter)
        {
            Execute(() =>
            {
                if (command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            });
        }

        /// <summary>Tells the command's listeners on the user interface thread to ask CanExecute again.</summary>
        public static void RaiseCanExecuteChanged(ICommand command)
        {
            DelegateCommand delegateCommand = command as DelegateCommand;
            if (delegateCommand != null)
            {
                Run(delegateCommand.RaiseCanExecuteChanged);
            }
        }

        private static void Run(Action action)
        {
            if (_Context == null || SynchronizationContext.Current == _Context)
            {
                action();
            }
            else
            {
                _Context.Send(state => action(), null);
            }
        }
    }

    public static class CommandExtensions
    {
        public static void RaiseCanExecuteChanged(this ICommand command)
        {
            CommandHelper.RaiseCanExecuteChanged(command);
        }
    }

    public static class ListExtensions
    {
        /// <summary>Exchanges the items at the two positions.</summary>
        public static void Swap<T>(this IList<T> list, int firstIndex, int secondIndex)
        {
            T first = list[firstIndex];
            list[firstIndex] = list[secondIndex];
            list[secondIndex] = first;
        }
    }

    /// <summary>Composes objects from the application's MEF container.</summary>
    public class ObjectComposer
    {
        private readonly CompositionContainer _Container;

        public ObjectComposer(CompositionContainer container)
        {
            _Container = container;
        }

        public static ObjectComposer DefaultInstance { get; set; }
    }

    /// <summary>What the running program says of itself.</summary>
    public static class ApplicationInfo
    {
        /// <summary>The product name of the program's assembly, else its name.</summary>
        public static string ProductName
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                return product != null ? product.Product : assembly.GetName().Name;
            }
        }
    }
}
