/*
 * A NonShared UserControl exported through MEF as ISensorProfileSettingsView; besides binding
 * through IView.DataContext, it lets callers bring its occupancy or light level tab to the front.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(ISensorProfileSettingsView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SensorProfileSettingsView : UserControl, ISensorProfileSettingsView
    {
        #region Constructors

        public SensorProfileSettingsView()
        {
            InitializeComponent();
        }

        #endregion

        public void ActivatePIRSensorTab()
        {
            // Setting IsSelected on a TabItem makes its TabControl switch to that tab and deselect
            // the previously selected one.
            this.tabOccupancy.IsSelected = true;
        }

        public void ActivatePESensorTab()
        {
            // Selects the light level tab the same way, replacing whichever tab was selected
            // before.
            this.tabLightLevel.IsSelected = true;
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
