/*
 * Code-behind of the input profile control, exported as IInputProfileView. NonShared gives each
 * import its own instance, and construction only loads the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for InputProfileView.xaml
    /// </summary>
    [Export(typeof(IInputProfileView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class InputProfileView : UserControl, IInputProfileView
    {
        public InputProfileView()
        {
            InitializeComponent();
        }
    }
}
