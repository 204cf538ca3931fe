/*
 * Step settings user control exported to MEF as IStepSettingsView, whose bindings resolve against
 * the view model set through IView.DataContext.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for StepSettingsView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.IStepSettingsView))]
    public partial class StepSettingsView : UserControl, Applications.Views.IStepSettingsView
    {
        public StepSettingsView()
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
