/*
 * Code-behind of the firmware upgrade list control, exported to MEF as IFirmwareUpgradeListView.
 * The class adds nothing beyond loading its XAML.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for FirmwareUpgradeListView.xaml
    /// </summary>
    [Export(typeof(IFirmwareUpgradeListView))]
    public partial class FirmwareUpgradeListView : UserControl, IFirmwareUpgradeListView
    {
        public FirmwareUpgradeListView()
        {
            InitializeComponent();
        }
    }
}
