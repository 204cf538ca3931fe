/*
 * A UserControl exported through MEF as ISearchGroupByLocationView; NonShared creation gives each
 * import its own instance, bound through IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(ISearchGroupByLocationView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SearchGroupByLocationView : UserControl, ISearchGroupByLocationView
    {
        #region Constructors

        public SearchGroupByLocationView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Sets and reads the control's inherited DataContext, so child controls bind to whatever
        /// object is assigned here.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
