/*
 * Modal window for switch sequence settings, exported as ISwitchSequenceSettingsView. The
 * application layer opens it with ShowDialog(owner), hides it through the interface, and binds it
 * through DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SwitchSequenceSettingsView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.ISwitchSequenceSettingsView))]
    public partial class SwitchSequenceSettingsView : Window, Applications.Views.ISwitchSequenceSettingsView
    {
        public SwitchSequenceSettingsView()
        {
            InitializeComponent();

            // Waits for SourceInitialized because the native window handle, which HideCloseButton
            // works on, exists only from that event on.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        /// <summary>
        /// An owner that is not a WPF Window leaves Owner null, so the dialog has no owner; the
        /// call blocks until the dialog ends.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        #region ISwitchSequenceSettingsView Members

        void Applications.Views.ISwitchSequenceSettingsView.Hide()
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
