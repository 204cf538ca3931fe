/*
 * Code-behind of the graphic settings dialog, exported as IGraphicSettingsView. It removes its
 * close button, opens modally over an owner and is hidden, not closed.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for GraphicSettingsView.xaml
    /// </summary>
    [Export(typeof(IGraphicSettingsView))]
    public partial class GraphicSettingsView : Window, IGraphicSettingsView
    {
        public GraphicSettingsView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IGraphicSettingsView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            // Blocks the caller while the window is shown modally.
            ShowDialog();
        }

        void IGraphicSettingsView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
