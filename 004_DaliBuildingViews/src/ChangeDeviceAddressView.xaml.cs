/*
 * Modal dialog exported to MEF as IChangeDeviceAddressView. It hides its close button once its
 * handle exists, and ShowDialog(object) attaches an owner and then blocks. Each time the window is
 * activated, focus goes back to NewAddressTextBox.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
	// Interaction logic for ChangeDeviceAddressView.xaml
	[Export(typeof(IChangeDeviceAddressView))]
	public partial class ChangeDeviceAddressView : Window, IChangeDeviceAddressView
	{
		public ChangeDeviceAddressView()
		{
			InitializeComponent();
			// SourceInitialized is raised once the native window handle has been created and
			// before the window is shown, so the handler runs before the user sees the window.
			SourceInitialized += delegate
			{
				//Hide system close button
				this.HideCloseButton();
			};
		}

		#region IChangeDeviceAddressView Members

		public void ShowDialog(object owner)
		{
			// If the owner is null or is not a Window, Owner becomes null and the dialog opens
			// unowned instead of throwing.
			Owner = owner as Window;
			ShowDialog();
		}

		void IChangeDeviceAddressView.Hide()
		{
			Hide();
		}

		#endregion

		// Make sure the New Address Input has focus when dialog is shown
		[SuppressMessage("Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Windows.Input.FocusManager.FocusedElement", Justification = "Because the View is only for WPF")]
		protected override void OnActivated(EventArgs e)
		{

			// The base call comes first so the Activated event is still raised. Because this runs
			// on every activation, focus also comes back to the text box after the user switches
			// away and returns.
			base.OnActivated(e);
			NewAddressTextBox.Focus();
		}
	}
}
