/*
 * A modal profile settings window exported through MEF as IProfileSettingsView; it is bound
 * through IView.DataContext, opened modally over an owner and dismissed through the interface's
 * Hide.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(IProfileSettingsView))]
    public partial class ProfileSettingsView : Window, IProfileSettingsView
    {
        #region Constructors
        public ProfileSettingsView()
        {
            InitializeComponent();
            // Deferred to SourceInitialized because the native window handle does not exist while
            // the constructor runs.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        #region View Implementation

        public void ShowDialog(object owner)
        {
            // If owner is not a Window, the cast yields null and the dialog has no owner.
            Owner = owner as Window;
            ShowDialog();
        }

        void IProfileSettingsView.Hide()
        {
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
