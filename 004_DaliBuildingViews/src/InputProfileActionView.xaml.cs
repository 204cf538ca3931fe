/*
 * Code-behind of the input profile action control, exported as IInputProfileActionView. NonShared
 * gives each import its own instance, and construction only loads the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for InputProfileActionView.xaml
    /// </summary>
    [Export(typeof(IInputProfileActionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class InputProfileActionView : UserControl, IInputProfileActionView
    {
        public InputProfileActionView()
        {
            InitializeComponent();
        }
    }
}
