/*
 * Modal window exported through MEF as IDeviceScanView. A caller opens it with ShowDialog(owner)
 * and dismisses it through the interface's Hide.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;
using Xceed.Wpf.Toolkit;


namespace DaliBuilding.Views
{
/// <summary>
/// Interaction logic for DeviceScanView.xaml
/// </summary>
    [Export(typeof(IDeviceScanView))]
	public partial class DeviceScanView : Window, IDeviceScanView
	{
		public DeviceScanView()
		{
            InitializeComponent();
            
            // HideCloseButton is deferred to SourceInitialized, which fires once the native window
            // handle exists.
            this.SourceInitialized += (x, y) => this.HideCloseButton();
		}

        public void ShowDialog(object owner)
        {
            // If owner is not a Window, the cast yields null and the dialog opens without an
            // owner.
            this.Owner = owner as Window; // Make sure its modal window
            this.ShowDialog();
        }

        void IDeviceScanView.Hide()
        {
            this.Hide();
        }
    }
}
