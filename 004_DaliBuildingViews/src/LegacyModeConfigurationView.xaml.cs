/*
 * A modal dialog window exported through MEF as ILegacyModeConfigurationView, so callers can open
 * it with an owner and hide it through the interface alone.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for LegacyModeConfigurationView.xaml
    /// </summary>
    [Export(typeof(ILegacyModeConfigurationView))]
    public partial class LegacyModeConfigurationView : Window, ILegacyModeConfigurationView
    {
        public LegacyModeConfigurationView()
        {
            InitializeComponent();
            // HideCloseButton runs on SourceInitialized, after the native window handle exists,
            // rather than in the constructor.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region ILegacyModeConfigurationView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void ILegacyModeConfigurationView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
