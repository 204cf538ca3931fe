/*
 * A modal prompt window exported through MEF as IProfileQuickSettingsPromptView; the caller binds
 * it through IView.DataContext, shows it modally over an owner and dismisses it with Hide.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(IProfileQuickSettingsPromptView))]
    public partial class ProfileQuickSettingsPromptView : Window, IProfileQuickSettingsPromptView
    {
        #region Constructors
        public ProfileQuickSettingsPromptView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        #region View Implementation

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            // This is Window's own parameterless ShowDialog, not a recursive call; it blocks until
            // the dialog ends, and its result is discarded.
            ShowDialog();
        }

        void IProfileQuickSettingsPromptView.Hide()
        {
            // Explicit interface members can't be reached by name, so this binds to Window.Hide,
            // which hides the window without closing it and leaves the instance able to be shown
            // again.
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
