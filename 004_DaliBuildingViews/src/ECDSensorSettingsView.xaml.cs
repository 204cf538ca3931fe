/*
 * User control exported through MEF as IECDSensorSettingsView. ActivateFirstTab selects the tab
 * that holds the first item of tabControlProfiles, provided that tab's container has been
 * generated.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECDSensorSettingsView.xaml
    /// </summary>
    [Export(typeof(IECDSensorSettingsView))]
    public partial class ECDSensorSettingsView : UserControl, IECDSensorSettingsView
    {
        public ECDSensorSettingsView()
        {
            InitializeComponent();
        }

        public void ActivateFirstTab()
        {
            if (this.tabControlProfiles.Items.Count > 0)
            {
                object item = this.tabControlProfiles.Items[0];
                // ContainerFromItem returns null while the item's container has not been generated
                // yet, for example before layout.
                TabItem tab = this.tabControlProfiles.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                // When the container is null, or the control has no items, the call does nothing
                // and the current selection stays.
                if (tab != null)
                {
                    tab.IsSelected = true;
                }
            }
        }
    }
}
