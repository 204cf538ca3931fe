/*
 * A modal dialog window exported through MEF as INewDeviceListView, opened with an owner and
 * hidden through the interface.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for NewDeviceListView.xaml
    /// </summary>
    [Export(typeof(INewDeviceListView))]
    public partial class NewDeviceListView : Window, INewDeviceListView
    {
        public NewDeviceListView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region INewDeviceListView Members

        /// <summary>
        /// An owner that is not a Window becomes null, so the dialog opens unowned; the inner
        /// ShowDialog() is Window's own blocking overload, not this method.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void INewDeviceListView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
