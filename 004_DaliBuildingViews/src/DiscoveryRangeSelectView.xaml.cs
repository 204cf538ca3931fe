/*
 * Modal window exported through MEF as IDiscoveryRangeSelectView. Callers open it with
 * ShowDialog(owner) and dismiss it with the interface's Hide. Every time it is activated, keyboard
 * focus goes to StartAddress1TextBox.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DiscoveryRangeSelectView.xaml
	/// </summary>
    [Export(typeof(IDiscoveryRangeSelectView))]
    public partial class DiscoveryRangeSelectView : Window, IDiscoveryRangeSelectView
    {
        public DiscoveryRangeSelectView()
		{
			InitializeComponent();
            // Deferred to SourceInitialized so that HideCloseButton runs after the native window
            // handle exists.
            this.SourceInitialized += (x, y) => this.HideCloseButton();
		}

        public void ShowDialog(object owner)
        {
            // A non-Window owner casts to null, which leaves the dialog unowned.
            this.Owner = owner as Window; // Make sure its modal window
            this.ShowDialog();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // OnActivated runs on every activation, not only the first show, so focus returns to
            // this box whenever the window regains activation.
            StartAddress1TextBox.Focus(); // set StartAddress1TextBox textbox as start elevent when showdialog
        }

        void IDiscoveryRangeSelectView.Hide()
        {
            this.Hide();
        }
   }
}
