using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DeviceListView.xaml
    /// </summary>
    [Export(typeof(IDeviceListView))]
    public partial class DeviceListView : UserControl, IDeviceListView
    {
        public DeviceListView()
        {
            // DataGridResult is only set after InitializeComponent has run.
            InitializeComponent();
        }

        /// <summary>
        /// Hands the grid's selected rows to the selection command bound to its Tag.
        /// </summary>
        private void DataGridResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var command = DataGridResult.Tag as ICommand;
            if (command != null)
            {
                command.Execute(DataGridResult.SelectedItems);
            }
        }
    }
}
