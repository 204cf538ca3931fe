using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for IOListView.xaml
    /// </summary>
    [Export(typeof(IIOListView))]
    public partial class IOListView : UserControl, IIOListView
    {
        public IOListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the selected rows, as a list, to the command bound to the grid's Tag.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataGrid = (DataGrid)sender;
            var command = dataGrid.Tag as ICommand;
            if (command != null)
            {
                command.Execute(dataGrid.SelectedItems);
            }
        }
    }
}
