using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using Dali.Data;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The controllers an edit is applied to, shown inside each screen that talks to controllers.
    /// NonShared, as its view is, so each screen has a list of its own.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TargetControllerListViewModel : ViewModel<ITargetControllerListView>
    {
        private IList<ControllerInfo> _Controllers;

        [ImportingConstructor]
        public TargetControllerListViewModel(ITargetControllerListView view)
            : base(view)
        {
        }

        public IList<ControllerInfo> Controllers
        {
            get { return _Controllers; }
            set
            {
                if (_Controllers != value)
                {
                    _Controllers = value;
                    RaisePropertyChanged(() => Controllers);
                }
            }
        }
    }
}
