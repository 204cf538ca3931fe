/*
 * A user control exported through MEF as ISchedulerOptionsView, built from its XAML by
 * InitializeComponent, with nothing beyond that in this code.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SchedulerOptionsView.xaml
    /// </summary>
    [Export(typeof(ISchedulerOptionsView))]
    public partial class SchedulerOptionsView : UserControl, ISchedulerOptionsView
    {
        public SchedulerOptionsView()
        {
            InitializeComponent();
        }
    }
}
