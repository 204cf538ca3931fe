/*
 * A user control exported to MEF as ITimerSettingsView whose ActivateDefaultTab selects the tab
 * named tabGeneral in its XAML. DataContext is forwarded for view model binding.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for TimerSettingsView.xaml
    /// </summary>
    [Export(typeof(ITimerSettingsView))]

    public partial class TimerSettingsView : UserControl, ITimerSettingsView
    {

        public TimerSettingsView()
        {
            InitializeComponent();
        }

      
        public void ActivateDefaultTab()
        {
            tabGeneral.IsSelected = true;
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
