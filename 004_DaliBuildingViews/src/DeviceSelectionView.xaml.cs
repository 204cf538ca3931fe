using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;
using Point = Dali.Data.Point;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DeviceSelectionView.xaml
    /// </summary>
    [Export(typeof(IDeviceSelectionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceSelectionView : Window, IDeviceSelectionView
    {
        public DeviceSelectionView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        /// <summary>
        /// Moves the selected rows of one grid into the other list; the view-model's next filter
        /// run leaves the chosen devices out of the available ones.
        /// </summary>
        private void MoveButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (DeviceSelectionViewModel)DataContext;
            bool add = sender == AddButton;
            var source = add ? viewModel.AvailableDevices : viewModel.ChosenDevices;
            var target = add ? viewModel.ChosenDevices : viewModel.AvailableDevices;
            foreach (Point device in (add ? AvailableGrid : ChosenGrid).SelectedItems.Cast<Point>().ToList())
            {
                source.Remove(device);
                target.Add(device);
            }
        }

        #region IDeviceSelectionView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IDeviceSelectionView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
