/*
 * A modal window exported through MEF as ISetDeviceView; the caller sets its DataContext through
 * IView, opens it with ShowDialog(owner) and dismisses it with the interface's Hide.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(ISetDeviceView))]
    public partial class SetDeviceView : Window, ISetDeviceView
    {
        #region Constructors
        public SetDeviceView()
        {
            InitializeComponent();
            // HideCloseButton waits for SourceInitialized, the point at which the native window
            // handle has been created.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        #region View Implementation

        public void ShowDialog(object owner)
        {
            // A non-Window owner casts to null, leaving the dialog unowned.
            Owner = owner as Window;
            ShowDialog();
        }

        void ISetDeviceView.Hide()
        {
            // Binds to Window.Hide, since the explicit interface member is not reachable by name;
            // the window is hidden, not closed.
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
