using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GroupQuickSearchView.xaml
    /// </summary>
    [Export(typeof(IGroupQuickSearchView))]
    public partial class GroupQuickSearchView : UserControl, IGroupQuickSearchView
    {
        public GroupQuickSearchView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the caret in the query box so the user can type straight away.
        /// </summary>
        public void SetDefaultFocus()
        {
            QueryTextBox.Focus();
        }
    }
}
