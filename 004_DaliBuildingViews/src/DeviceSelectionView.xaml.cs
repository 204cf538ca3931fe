using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DeviceSelectionView.xaml
    /// </summary>
    [Export(typeof(IDeviceSelectionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DeviceSelectionView : Window, IDeviceSelectionView
    {
        public DeviceSelectionView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }

        #region IDeviceSelectionView Members

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IDeviceSelectionView.Hide()
        {
            Hide();
        }

        #endregion
    }
}
