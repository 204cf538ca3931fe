/*
 * Code-behind for a user control exported through MEF as IDeviceTypeSettingsView. The NonShared
 * policy gives each import its own instance, and the constructor only loads the XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DeviceTypeSettingsView.xaml
	/// </summary>
    [Export(typeof(IDeviceTypeSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceTypeSettingsView : UserControl, IDeviceTypeSettingsView
    {
        public DeviceTypeSettingsView()
		{
			InitializeComponent();
		}
    }
}
