/*
 * Code-behind of the IO list control, exported to MEF as IIOListView. Construction only loads its
 * XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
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
    }
}
