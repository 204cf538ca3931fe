/*
 * Code-behind of the controller filter control, exported to MEF as IControllerFilterView.
 * NonShared gives each import its own instance, and construction only loads the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ControllerFilterView.xaml
    /// </summary>
    [Export(typeof(IControllerFilterView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ControllerFilterView : UserControl, IControllerFilterView
    {
        public ControllerFilterView()
        {
            InitializeComponent();
        }
    }
}
