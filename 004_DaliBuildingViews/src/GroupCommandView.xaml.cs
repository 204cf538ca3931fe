/*
 * Code-behind of the group command dialog, exported as IGroupCommandView. It removes its close
 * button, opens modally over an owner and is hidden, not closed.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GroupCommandView.xaml
    /// </summary>
    [Export(typeof(IGroupCommandView))]
    public partial class GroupCommandView : Window, IGroupCommandView
    {
        public GroupCommandView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IGroupCommandView Members

        public void ShowDialog(object owner)
        {
            // A non-Window owner becomes null, so the dialog then has no owner.
            Owner = owner as Window;
            ShowDialog();
        }

        void IGroupCommandView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
