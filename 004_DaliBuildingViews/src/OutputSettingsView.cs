/*
 * A UserControl exported through MEF as the IOutputSettingsView implementation; its constructor
 * loads the XAML layout, and the view model reaches it through IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(IOutputSettingsView))]

    public partial class OutputSettingsView : UserControl, IOutputSettingsView
    {
        #region Constructors

        public OutputSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Forwards to the control's own DataContext, so a value set through IView becomes the
        /// source for every binding in the XAML.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
