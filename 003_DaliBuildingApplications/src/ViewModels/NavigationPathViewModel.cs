/*
 * Backs a breadcrumb-style list of navigation path items. Activating an item selects the tree node
 * whose id equals the item's ViewId in the main view model's tree, which moves the application to
 * that view.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Waf.Applications;
    using System.Windows.Input;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;
    using DaliBuilding.Applications.Views;
    using Dali.Common;

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NavigationPathViewModel : ViewModel<INavigationPathView>
    {
        protected IList<NavigationPathItem> _Paths;
        protected ICommand _GotoCommand;

        [ImportingConstructor]
        public NavigationPathViewModel(INavigationPathView view)
            : base(view)
        {
            WireCommands();
        }

        public IList<NavigationPathItem> Paths
        {
            get { return _Paths; }
            set
            {
                if (_Paths != value)
                {
                    _Paths = value;
                    RaisePropertyChanged(() => Paths);
                }
            }
        }

        public ICommand GotoCommand
        {
            get { return _GotoCommand; }
            set
            {
                if (_GotoCommand != value)
                {
                    _GotoCommand = value;
                    RaisePropertyChanged(() => GotoCommand);
                }
            }
        }

        protected void WireCommands()
        {
            _GotoCommand = new DelegateCommand((p) =>
             {
                 this.Goto(p);
             });
        }

        /// <summary>
        /// Every lookup step is guarded, so a parameter that is not a NavigationPathItem, a missing
        /// main view model, or an unknown ViewId all do nothing instead of throwing.
        /// </summary>
        protected void Goto(object param)
        {
            NavigationPathItem pathItem = param as NavigationPathItem;
            if (pathItem != null)
            {
                MainViewModel mvm = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                if (mvm != null)
                {
                    ITreeViewItem node = mvm.TreeView.GetNodeById(pathItem.ViewId);
                    if (node != null)
                    {
                        // Navigation happens only through selecting the tree node; this class does
                        // not change views itself.
                        node.Select();
                    }
                }
            }
        }
    }
}
