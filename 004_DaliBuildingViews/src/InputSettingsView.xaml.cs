using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for InputSettingsView.xaml
    /// </summary>
    [Export(typeof(IInputSettingsView))]
    public partial class InputSettingsView : UserControl, IInputSettingsView
    {
        public InputSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Goes back to the office hours profile, the first of the four.
        /// </summary>
        public void ResetView()
        {
            tabOfficeHours.IsSelected = true;
        }
    }
}
