/*
 * Code-behind for a user control exported through MEF as IDeviceListView. It sets no creation
 * policy, and its constructor does nothing but load the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DeviceListView.xaml
    /// </summary>
    [Export(typeof(IDeviceListView))]
    public partial class DeviceListView : UserControl, IDeviceListView
    {
        public DeviceListView()
        {
            InitializeComponent();
        }
    }
}
