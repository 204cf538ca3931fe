/*
 * Code-behind of the dialog listing available groups, exported as IGroupAvailableView. It removes
 * its close button, opens modally over an owner and is hidden when done.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GroupAvailableView.xaml
    /// </summary>
    [Export(typeof(IGroupAvailableView))]
    public partial class GroupAvailableView : Window, IGroupAvailableView
    {
        public GroupAvailableView()
        {
            InitializeComponent();
            // The close button is removed once the window's source is initialised, when the native
            // window exists.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IGroupAvailableView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IGroupAvailableView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
