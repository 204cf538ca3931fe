/*
 * Modal window for advanced switch settings, exported as ISwitchAdvancedSettingsView. The
 * application layer opens it with ShowDialog(owner), later hides it through the interface, and
 * binds it through DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SwitchAdvancedSettingsView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.ISwitchAdvancedSettingsView))]
    public partial class SwitchAdvancedSettingsView : Window, Applications.Views.ISwitchAdvancedSettingsView
    {
        public SwitchAdvancedSettingsView()
        {
            InitializeComponent();

            // HideCloseButton is deferred to SourceInitialized because the native window handle
            // exists only from that event on.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        /// <summary>
        /// A non-Window owner leaves Owner null; the call blocks until the dialog ends.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        #region ISwitchAdvancedSettingsView Members

        void Applications.Views.ISwitchAdvancedSettingsView.Hide()
        {
            this.Hide();
        }

        #endregion

        #region IView Members

        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
