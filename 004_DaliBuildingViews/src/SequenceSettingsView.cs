/*
 * A UserControl exported through MEF as ISequenceSettingsView; it takes its data through
 * IView.DataContext and can be reset to its general tab through ActivateDefaultTab.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(ISequenceSettingsView))]
    public partial class SequenceSettingsView : UserControl, ISequenceSettingsView
    {
        #region Constructors

        public SequenceSettingsView()
        {
            InitializeComponent();
        }

        #endregion

        public void ActivateDefaultTab()
        {
            // Selecting the TabItem switches the TabControl to the general tab, whatever tab was
            // showing before.
            this.tabGeneral.IsSelected = true;
        }

        #region View Implementation

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion





    }
}
