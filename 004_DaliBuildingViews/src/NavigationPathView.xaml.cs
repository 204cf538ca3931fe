/*
 * A user control exported through MEF as INavigationPathView; NonShared means each import builds a
 * new instance, so it can sit in several places at once.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for NavigationPathView.xaml
    /// </summary>
    [Export(typeof(INavigationPathView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class NavigationPathView : UserControl, INavigationPathView
    {
        public NavigationPathView()
        {
            InitializeComponent();
        }
    }
}
