/*
 * Modal dialog exported as ICreateNewDeviceView. It hides its close button once its handle exists,
 * ShowDialog(object) sets the owner and blocks, and the interface Hide forwards to Window.Hide.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    // Interaction logic for CreateNewDeviceView.xaml
    [Export(typeof(ICreateNewDeviceView))]
    public partial class CreateNewDeviceView : Window, ICreateNewDeviceView
    {
        public CreateNewDeviceView()
        {
            InitializeComponent();
            SourceInitialized += delegate
            {
                //Hide system close button
                this.HideCloseButton();
            };
        }


        #region ICreateNewDeviceView Members

        public void ShowDialog(object owner)
        {
            // An owner that is null or not a Window leaves the dialog unowned.
            Owner = owner as Window;
            ShowDialog();
        }

        void ICreateNewDeviceView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
