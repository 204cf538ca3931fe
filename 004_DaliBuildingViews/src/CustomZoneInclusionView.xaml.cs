/*
 * Modal dialog exported as ICustomZoneInclusionView. It hides its close button once its handle
 * exists, ShowDialog(object) sets the owner and blocks, and the interface Hide forwards to
 * Window.Hide.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for CustomZoneInclusionView.xaml
    /// </summary>
    [Export(typeof (ICustomZoneInclusionView))]
    public partial class CustomZoneInclusionView : Window, ICustomZoneInclusionView
    {
        public CustomZoneInclusionView()
        {
            InitializeComponent();
            SourceInitialized += delegate
            {
                //Hide system close button
                this.HideCloseButton();
            };
        }

        #region ICustomZoneInclusionView Members

        public void ShowDialog(object owner)
        {
            // An owner that is null or is not a Window leaves Owner null, so the dialog opens
            // without an owner.
            Owner = owner as Window;
            ShowDialog();
        }

        void ICustomZoneInclusionView.Hide()
        {
            Hide();
        }


        #endregion
    }
}
