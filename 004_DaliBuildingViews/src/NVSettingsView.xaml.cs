/*
 * A user control exported through MEF as INVSettingsView; with no PartCreationPolicy, imports that
 * don't ask otherwise share one instance.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for NVSettingsView.xaml
    /// </summary>
    [Export(typeof(INVSettingsView))]
    public partial class NVSettingsView : UserControl, INVSettingsView
    {
        public NVSettingsView()
        {
            InitializeComponent();
        }
    }
}
