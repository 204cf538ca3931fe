/*
 * A user control exported through MEF as ISortDeviceAddressDialView; with no PartCreationPolicy
 * set, imports that don't ask for NonShared share one instance.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SortDeviceAddressDialView.xaml
    /// </summary>
    [Export(typeof(ISortDeviceAddressDialView))]
    public partial class SortDeviceAddressDialView : UserControl, ISortDeviceAddressDialView
    {
        public SortDeviceAddressDialView()
        {
            InitializeComponent();
        }
    }
}
