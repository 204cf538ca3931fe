using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECGExtendedQuerySettingsView.xaml
    /// </summary>
    [Export(typeof(IECGExtendedSettingsView))]
    public partial class ECGExtendedQuerySettingsView : UserControl, IECGExtendedSettingsView
    {
        /// <summary>
        /// Exported as IECGExtendedSettingsView, not a name matching this class; imports must
        /// request that interface.
        /// </summary>
        public ECGExtendedQuerySettingsView()
        {
            InitializeComponent();
        }

    }
}
