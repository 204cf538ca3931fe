/*
 * A user control exported through MEF as IOfflineMapSummaryView; its content comes from the XAML
 * that InitializeComponent loads when the constructor runs.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for OfflineMapSummaryView.xaml
    /// </summary>
    [Export(typeof(IOfflineMapSummaryView))]
    public partial class OfflineMapSummaryView : UserControl, IOfflineMapSummaryView
    {
        public OfflineMapSummaryView()
        {
            InitializeComponent();
        }
    }
}
