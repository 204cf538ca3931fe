using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    // Interaction logic for ControllerQuickSettingsView.xaml
    [Export(typeof(IControllerQuickSettingsView))]
    public partial class ControllerQuickSettingsView : Window, IControllerQuickSettingsView
    {
        /// <summary>
        /// The close button is hidden at SourceInitialized, once the native window exists.
        /// </summary>
        public ControllerQuickSettingsView()
        {
            InitializeComponent();
            SourceInitialized += delegate
            {
                //Hide system close button
                this.HideCloseButton();
            };
        }

        #region IControllerQuickSettingsView Members

        public void ShowDialog(object owner)
        {
            // Any owner that is not a Window leaves the dialog without an owner.
            Owner = owner as Window;
            ShowDialog();
        }

        // Make sure the Ip Address Input has focus and the caret is at the end of its value
        public void FocusOnIpAddressInput()
        {
            IpAddressTextBox.Focus();
            IpAddressTextBox.CaretIndex = IpAddressTextBox.Text.Length;
        }

        /// <summary>
        /// The window is hidden, not closed, so it can be shown again.
        /// </summary>
        void IControllerQuickSettingsView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
