/*
 * A modal dialog window exported through MEF as IObjectCheckSelectorView and marked NonShared, so
 * each import gets a fresh window, which matters because a WPF window can't be shown again once
 * closed.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ObjectCheckSelectorView.xaml
    /// </summary>
    [Export(typeof(IObjectCheckSelectorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ObjectCheckSelectorView : Window, IObjectCheckSelectorView
    {
        public ObjectCheckSelectorView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IObjectCheckSelectorView Members

        public void ShowDialog(object owner)
        {
            // Owner is set before ShowDialog, which blocks until the dialog closes.
            Owner = owner as Window;
            ShowDialog();
        }

        void IObjectCheckSelectorView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
