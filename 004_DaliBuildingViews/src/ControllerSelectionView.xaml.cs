/*
 * Modal dialog exported as IControllerSelectionView with a NonShared policy, so each import gets
 * its own window. It hides its close button once its handle exists, and ShowDialog(object) sets
 * the owner and blocks. Left clicks on grid cells are handed to GridColumnFastEdit.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    // Interaction logic for ControllerSelectionView.xaml
    [Export(typeof(IControllerSelectionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ControllerSelectionView : Window, IControllerSelectionView
    {
        public ControllerSelectionView()
        {
            InitializeComponent();
            SourceInitialized += delegate
            {
                //Hide system close button
                this.HideCloseButton();
            };
        }

        #region IControllerSelectionView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IControllerSelectionView.Hide()
        {
            Hide();
        }

        #endregion

        /// <summary>
        /// This is a Preview (tunnelling) event, so it runs before the cell handles the click
        /// itself. The cell obtained by casting the sender is passed, together with the mouse
        /// arguments, to the GridColumnFastEdit extension.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataGridCell = sender as DataGridCell;
            dataGridCell.GridColumnFastEdit(e);
        }
    }
}
