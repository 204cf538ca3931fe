/*
 * Modal dialog exported as ICreateDatabaseParamView. It hides its close button once its handle
 * exists, and ShowDialog(object) sets the owner and blocks. Each activation moves focus to
 * NewDatabaseNameTextBox, and the interface Hide forwards to Window.Hide.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
	// Interaction logic for CreateDatabaseParamView.xaml
	[Export(typeof(ICreateDatabaseParamView))]
	public partial class CreateDatabaseParamView : Window, ICreateDatabaseParamView
	{
		public CreateDatabaseParamView()
		{
			InitializeComponent();
			SourceInitialized += delegate
			{
				//Hide system close button
				this.HideCloseButton();
			};
		}

		#region ICreateDatabaseParamView Members

		public void ShowDialog(object owner)
		{
			// If the owner is null or is not a Window, the dialog opens without an owner.
			Owner = owner as Window;
			ShowDialog();
		}

		#endregion

		// Make sure User input in this dialog, the Name Input should be focus
		[SuppressMessage("Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "System.Windows.Input.FocusManager.FocusedElement", Justification = "Because the View is only for WPF")]
		protected override void OnActivated(EventArgs e)
		{
			// The base call keeps the Activated event raised. Because activation repeats, focus
			// returns to the name box each time the user comes back to the dialog.
			base.OnActivated(e);
			NewDatabaseNameTextBox.Focus();
		}

		#region ICreateDatabaseParamView Members

		void ICreateDatabaseParamView.Hide()
		{
			Hide();
		}

		#endregion
	}
}
