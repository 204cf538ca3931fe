/*
 * Code-behind of the device settings dialog, exported as IDeviceSettingsView with a new window for
 * each import. It removes its close button and opens modally over an owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DeviceSettingsView.xaml
    /// </summary>
    [Export(typeof(IDeviceSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceSettingsView : Window, IDeviceSettingsView
    {
        public DeviceSettingsView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IDeviceSettingsView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IDeviceSettingsView.Close()
        {
            // Close, unlike the Hide of the other dialogs, ends this window, so the instance
            // cannot be shown again; a fresh import gives a new one.
            Close();
        }

        #endregion
    }
}
