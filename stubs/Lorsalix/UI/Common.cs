// Stand-in for the maker's application library (Lorsalix.App.UI.WPF.Common): the application's
// delegate command.
namespace Lorsalix.App.UI.WPF.Common
{
    using System;
    using System.Waf.Applications;

    /// <summary>A delegate command; CommandHelper tells its listeners when CanExecute may have changed.</summary>
    public class AppDelegateCommand : DelegateCommand
    {
        public AppDelegateCommand(Action execute)
            : base(execute)
        {
        }

        public AppDelegateCommand(Action execute, Func<bool> canExecute)
            : base(execute, canExecute)
        {
        }
    }
}
