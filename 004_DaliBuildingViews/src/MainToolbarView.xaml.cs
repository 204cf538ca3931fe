/*
 * Toolbar user control exported to MEF as IMainToolbarView for the application layer.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for MainToolbarView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.IMainToolbarView))]
    public partial class MainToolbarView : UserControl, Applications.Views.IMainToolbarView
    {
        public MainToolbarView()
        {
            InitializeComponent();
        }

        #region IView Members

        /// <summary>
        /// Forwards to FrameworkElement.DataContext, so the XAML bindings resolve against whatever
        /// object the application layer sets here.
        /// </summary>
        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
