/*
 * Code-behind of the prompt for a device search start address, exported as
 * IFindDeviceStartAddressPromptView. It removes its close button, opens modally and is hidden
 * rather than closed.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for FindDeviceStartAddressPromptView.xaml
    /// </summary>
    [Export(typeof(IFindDeviceStartAddressPromptView))]
    public partial class FindDeviceStartAddressPromptView : Window, IFindDeviceStartAddressPromptView
    {
        public FindDeviceStartAddressPromptView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IFindDeviceStartAddressPromptView Members

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window sets Owner to null, and the dialog then opens without
            // one.
            Owner = owner as Window;
            ShowDialog();
        }

        void IFindDeviceStartAddressPromptView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
