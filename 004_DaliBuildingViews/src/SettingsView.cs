/*
 * A UserControl exported through MEF as ISettingsView; NonShared creation gives each import its
 * own instance, bound through IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(ISettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SettingsView : UserControl, ISettingsView
    {
        #region Constructors

        public SettingsView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Forwards to the control's DataContext, the source for all bindings in its XAML layout.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
