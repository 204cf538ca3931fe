using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;
using System.Windows.Input;

namespace DaliBuilding.Views
{
/// <summary>
/// Interaction logic for DiscoverSyncView.xaml
/// </summary>
	[Export(typeof(IDiscoverySyncView))]
	public partial class DiscoverSyncView : Window, IDiscoverySyncView
	{
        public DiscoverSyncView()
		{
			InitializeComponent();

            // Deferred to SourceInitialized because the native window handle does not exist until
            // then.
            this.SourceInitialized += (x, y) => this.HideCloseButton();
		}

        public void ShowDialog(object owner)
        {
            // A non-Window owner yields null, leaving the dialog without an owner.
            this.Owner = owner as Window; // Make sure its modal window
            this.ShowDialog();
        }

        void IDiscoverySyncView.Hide()
        {
            // Hide rather than Close keeps this instance reusable for a later ShowDialog.
            this.Hide();
        }
        //Handle event preview mouse down. this help user fast-edit the grid, just need one mouse click to switch from stting mode to 
        //editing mode
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The XAML style attaches this handler only to DataGridCell, so the cast matches that
            // setter.
            var cell = sender as DataGridCell;
            DataGridHelper.GridColumnFastEdit(cell, e);
        }

    }
}
