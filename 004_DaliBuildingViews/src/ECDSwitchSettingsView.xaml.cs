/*
 * User control exported through MEF as IECDSwitchSettingsView. ActivateDefaultTab selects the tab
 * that holds the first item of tabControlSwitches, provided that tab's container has been
 * generated.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECDSwitchSettingsView.xaml
    /// </summary>
    [Export(typeof(IECDSwitchSettingsView))]
    public partial class ECDSwitchSettingsView : UserControl, IECDSwitchSettingsView
    {
        public ECDSwitchSettingsView()
        {
            InitializeComponent();
        }

        public void ActivateDefaultTab()
        {
            if (this.tabControlSwitches.Items.Count > 0)
            {
                object item = this.tabControlSwitches.Items[0];
                // ContainerFromItem returns null if the container for this item has not been
                // generated yet, for example before layout.
                TabItem tab = this.tabControlSwitches.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                // With a null container or no items, the method returns without changing the
                // selected tab.
                if (tab != null)
                {
                    tab.IsSelected = true;
                }
            }
        }
    }
}
