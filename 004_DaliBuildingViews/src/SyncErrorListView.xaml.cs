/*
 * A window exported to MEF as ISyncErrorListView that is shown modally over an owner. Its close
 * button is hidden once SourceInitialized signals that the native window exists.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SyncErrorListView.xaml
    /// </summary>
    [Export(typeof(ISyncErrorListView))]
    public partial class SyncErrorListView : Window, ISyncErrorListView
    {
        public SyncErrorListView()
        {
            InitializeComponent();
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window leaves Owner null. The parameterless Window.ShowDialog
            // then blocks until the window closes.
            Owner = owner as Window;
            ShowDialog();
        }

        void ISyncErrorListView.Hide()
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
