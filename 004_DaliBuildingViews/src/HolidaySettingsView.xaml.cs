/*
 * Code-behind of the holiday settings control, exported to MEF as IHolidaySettingsView.
 * Construction only loads its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for HolidaySettingsView.xaml
    /// </summary>
    [Export(typeof(IHolidaySettingsView))]
    public partial class HolidaySettingsView : UserControl, IHolidaySettingsView
    {
        public HolidaySettingsView()
        {
            InitializeComponent();
        }
    }
}
