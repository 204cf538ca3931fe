/*
 * User control for switch profile settings, exported as ISwitchProfileSettingsView with a
 * NonShared creation policy, so each MEF import receives its own instance and several profile
 * views can exist at once, each with its own DataContext.
 */
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Xceed.Wpf.Toolkit;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SwitchProfileSettingsView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.ISwitchProfileSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SwitchProfileSettingsView : UserControl, Applications.Views.ISwitchProfileSettingsView
    {
        public SwitchProfileSettingsView()
        {
            InitializeComponent();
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
