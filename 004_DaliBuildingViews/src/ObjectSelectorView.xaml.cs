/*
 * A modal dialog window exported through MEF as IObjectSelectorView; without a PartCreationPolicy,
 * imports that don't ask for NonShared share one window instance.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ObjectSelectorView.xaml
    /// </summary>
    [Export(typeof(IObjectSelectorView))]
    public partial class ObjectSelectorView : Window, IObjectSelectorView
    {
        public ObjectSelectorView()
        {
            InitializeComponent();
            // Deferred to SourceInitialized so HideCloseButton runs once the native window handle
            // exists.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IObjectSelectorView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IObjectSelectorView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
