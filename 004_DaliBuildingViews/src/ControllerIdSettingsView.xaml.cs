/*
 * Modal dialog exported as IControllerIdSettingsView with a NonShared policy, so MEF creates a new
 * window for each import. It hides its close button once its handle exists, and ShowDialog(object)
 * sets the owner and blocks.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
	// Interaction logic for ControllerIdSettingsView.xaml
	[Export(typeof(IControllerIdSettingsView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class ControllerIdSettingsView : Window, IControllerIdSettingsView
	{
		public ControllerIdSettingsView()
		{
			InitializeComponent();
			SourceInitialized += delegate
			{
				//Hide system close button
				this.HideCloseButton();
			};
		}

		#region IControllerIdSettingsView Members

		public void ShowDialog(object owner)
		{
			Owner = owner as Window;
			ShowDialog();
		}

		/// <summary>
		/// The window is closed rather than hidden, and a closed WPF window cannot be shown again.
		/// The NonShared policy allows for this by giving every import a fresh instance.
		/// </summary>
		void IControllerIdSettingsView.Close()
		{
			Close();
		}

		#endregion
	}
}
