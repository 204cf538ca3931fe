using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GroupSettingsView.xaml
    /// </summary>
    [Export(typeof(IGroupSettingsView))]
    public partial class GroupSettingsView : UserControl, IGroupSettingsView
    {
        public GroupSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the general tab, whatever tab was selected before.
        /// </summary>
        public void ActivateFirstTab()
        {
            tabGeneral.IsSelected = true;
        }
    }
}
