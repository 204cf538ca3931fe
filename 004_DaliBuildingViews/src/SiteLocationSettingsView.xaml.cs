/*
 * A user control exported through MEF as ISiteLocationSettingsView; it adds no code of its own
 * beyond loading its XAML through InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SiteLocationSettingsView.xaml
    /// </summary>
    [Export(typeof(ISiteLocationSettingsView))]
    public partial class SiteLocationSettingsView : UserControl, ISiteLocationSettingsView
    {
        public SiteLocationSettingsView()
        {
            InitializeComponent();
        }
    }
}
