/*
 * A user control exported to MEF as ISwitchSettingsView, with a new instance for every import. Its
 * ActivateDefaultTab selects the first tab of the profile tab control.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SwitchSettingsView.xaml
    /// </summary>
    [Export(typeof(ISwitchSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SwitchSettingsView : UserControl, ISwitchSettingsView
    {
        public SwitchSettingsView()
        {
            InitializeComponent();
        }
       

        public void ActivateDefaultTab()
        {
            if (tabControlProfiles.Items.Count > 0)
            {
                var firstTab = tabControlProfiles.Items[0];

                // ContainerFromItem yields null while no container has been generated for the
                // first item, and the selection is then left unchanged.
                var item = tabControlProfiles.ItemContainerGenerator.ContainerFromItem(firstTab) as TabItem;
                if (item != null)
                {
                    item.IsSelected = true;
                }

            }
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
