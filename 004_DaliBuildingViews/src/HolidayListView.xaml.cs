/*
 * Code-behind of the holiday list control, exported to MEF as IHolidayListView. Construction only
 * loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for HolidayListView.xaml
    /// </summary>
    [Export(typeof(IHolidayListView))]
    public partial class HolidayListView : UserControl, IHolidayListView
    {
        public HolidayListView()
        {
            InitializeComponent();
        }
    }
}
