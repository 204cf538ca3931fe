/*
 * Code-behind for a user control exported through MEF as IECGExtendedQuerySettingsView. It sets no
 * creation policy, and its constructor only loads the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECGExtendedQuerySettingsView.xaml
    /// </summary>
    [Export(typeof(IECGExtendedQuerySettingsView))]
    public partial class ECGExtendedQuerySettingsView : UserControl, IECGExtendedQuerySettingsView
    {
        public ECGExtendedQuerySettingsView()
        {
            InitializeComponent();
        }

    }
}
