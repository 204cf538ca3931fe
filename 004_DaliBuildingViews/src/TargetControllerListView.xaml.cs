/*
 * A user control exported to MEF as ITargetControllerListView. NonShared gives every import its
 * own instance, so each importer can bind its own view model through the forwarded DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for TargetControllerListView.xaml
    /// </summary>
    [Export(typeof(ITargetControllerListView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class TargetControllerListView : UserControl, ITargetControllerListView
    {
        public TargetControllerListView()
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
