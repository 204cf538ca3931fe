/*
 * A modal dialog window exported through MEF as INewGroupView; its constructor loads the XAML and
 * arranges for HideCloseButton to run once the window handle exists.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for NewGroupView.xaml
    /// </summary>
    [Export(typeof(INewGroupView))]
    public partial class NewGroupView : Window, INewGroupView
    {
        public NewGroupView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region INewGroupView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        /// <summary>
        /// Explicit implementation that forwards the interface's Hide to Window.Hide.
        /// </summary>
        void INewGroupView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
