using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECGSettingsView.xaml
    /// </summary>
    [Export(typeof(IECGSettingsView))]
    public partial class ECGSettingsView : UserControl, IECGSettingsView
    {
        public ECGSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the general tab, whatever tab was selected before.
        /// </summary>
        public void ActivateFirstTab()
        {
            tabGeneral.IsSelected = true;
        }
    }
}
