/*
 * A modal window exported through MEF as ISetLocationView; it is bound through IView.DataContext,
 * shown modally over an owner window and dismissed through the interface's Hide.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(ISetLocationView))]
    public partial class SetLocationView : Window, ISetLocationView
    {
        #region Constructors
        public SetLocationView()
        {
            InitializeComponent();
            // Runs once the native window handle exists, which is not yet the case while the
            // constructor runs.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        #region View Implementation

        public void ShowDialog(object owner)
        {
            // Owner stays null when the given owner is null or not a Window.
            Owner = owner as Window;
            ShowDialog();
        }

        void ISetLocationView.Hide()
        {
            // Hides without closing, so the same window can be shown again with ShowDialog.
            this.Hide();
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
