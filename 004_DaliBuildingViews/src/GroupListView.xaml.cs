/*
 * Exposes the group list user control to MEF under IGroupListView; the application layer resolves
 * it by that interface and sets its view model through the explicitly implemented
 * IView.DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GroupListView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.IGroupListView))]
    public partial class GroupListView : UserControl, Applications.Views.IGroupListView
    {
        public GroupListView()
        {
            this.InitializeComponent();
        }

        #region IView Members

        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
