/*
 * A UserControl exported through MEF as IProfileQuickSettingsView, with its layout loaded from
 * XAML and its data supplied by whoever sets IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(IProfileQuickSettingsView))]

    public partial class ProfileQuickSettingsView : UserControl, IProfileQuickSettingsView
    {
        #region Constructors

        public ProfileQuickSettingsView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Forwards to FrameworkElement.DataContext, so the object set here is inherited by every
        /// child control's bindings.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
