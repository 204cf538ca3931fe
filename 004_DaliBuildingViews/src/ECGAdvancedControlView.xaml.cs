/*
 * Code-behind for a user control exported through MEF as IECGAdvancedControlView. The NonShared
 * policy gives each import a new instance, and the constructor only loads the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECGAdvancedControlView.xaml
    /// </summary>
    [Export(typeof(IECGAdvancedControlView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ECGAdvancedControlView : UserControl, IECGAdvancedControlView
    {
        public ECGAdvancedControlView()
        {
            InitializeComponent();
        }
    }
}
