/*
 * A user control exported to MEF as ISyncListView whose layout lives in XAML. The WAF view's
 * DataContext maps straight onto the control's DataContext for view model binding.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SyncListView.xaml
    /// </summary>
    [Export(typeof(ISyncListView))]
    public partial class SyncListView : UserControl, ISyncListView
    {
        public SyncListView()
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
