/*
 * Exports the XAML-defined view to MEF as ICommandSettingsView; the constructor only loads the
 * markup.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	// Interaction logic for CommandSettingsView.xaml
	[Export(typeof (ICommandSettingsView))]
	public partial class CommandSettingsView : ICommandSettingsView
	{
		public CommandSettingsView()
		{
			InitializeComponent();
		}
	}
}
