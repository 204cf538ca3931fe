/*
 * Code-behind of the firmware upgrade settings dialog, exported as IFirmwareUpgradeSettingsView.
 * Its close button is removed once the window's source is initialised, and it opens modally over
 * an owner.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeSettingsView.xaml
    /// </summary>
    [Export(typeof(IFirmwareUpgradeSettingsView))]
    public partial class FirmwareUpgradeSettingsView : Window, IFirmwareUpgradeSettingsView
    {
        public FirmwareUpgradeSettingsView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IFirmwareUpgradeSettingsView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IFirmwareUpgradeSettingsView.Hide()
        {
            // Window.Hide takes the window off screen but leaves the object alive rather than
            // closing it.
            Hide();
        }

        #endregion
    }
}
