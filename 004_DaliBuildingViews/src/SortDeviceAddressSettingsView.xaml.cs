/*
 * User control for the sort device address settings, exported to MEF as
 * ISortDeviceAddressSettingsView so the application layer can locate it by interface and bind it
 * to a view model through IView.DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SortDeviceAddressSettingsView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.ISortDeviceAddressSettingsView))]
    public partial class SortDeviceAddressSettingsView : UserControl, Applications.Views.ISortDeviceAddressSettingsView
    {
        public SortDeviceAddressSettingsView()
        {
            InitializeComponent();
        }

        #region IView Members

        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion

    }
}
