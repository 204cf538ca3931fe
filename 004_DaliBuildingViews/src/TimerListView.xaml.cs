/*
 * A user control exported to MEF as ITimerListView whose layout is in XAML. The WAF view's
 * DataContext forwards to the control's DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for TimerListView.xaml
    /// </summary>
    [Export(typeof(ITimerListView))]
    public partial class TimerListView : UserControl, ITimerListView
    {
        public TimerListView()
        {
            InitializeComponent();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
