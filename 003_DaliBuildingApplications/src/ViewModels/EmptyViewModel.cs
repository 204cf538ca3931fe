/*
 * Activatable view model with no commands or state of its own, wrapping an IEmptyView and
 * reporting a fixed help context id.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels {
    [Export]
    public class EmptyViewModel : ActivatableViewModel<IEmptyView>, IHelpContextSensitiveViewModel {
        [ImportingConstructor]
        public EmptyViewModel(IEmptyView view) : base(view) {
        }
        
        public int HelpContextId { get { return 20471; } } // System Tree

        protected override void WireCommands() {}
    }
}
