/*
 * Exports the XAML-defined view to MEF as IControllerListView; the constructor only loads the
 * markup.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    [Export(typeof(IControllerListView))]
    public partial class ControllerListView : IControllerListView
    {
        public ControllerListView()
        {
            InitializeComponent();
        }
    }
}
