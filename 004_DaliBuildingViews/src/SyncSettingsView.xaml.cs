/*
 * A modal window exported to MEF as ISyncSettingsView whose close button is hidden once the native
 * window is created.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SyncSettingsView.xaml
    /// </summary>
    [Export(typeof(ISyncSettingsView))]
    public partial class SyncSettingsView : Window, ISyncSettingsView
    {
        public SyncSettingsView()
        {
            InitializeComponent();
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        /// <summary>
        /// Inside this explicit interface member, this.Hide() binds to Window.Hide rather than back
        /// to the interface member, so it hides the window without recursion.
        /// </summary>
        void ISyncSettingsView.Hide()
        {
            this.Hide();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
