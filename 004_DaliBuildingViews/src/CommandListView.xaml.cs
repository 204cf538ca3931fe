/*
 * Exports the XAML-defined view to MEF as ICommandListView; the constructor only loads the markup.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	// Interaction logic for CommandListView.xaml
	[Export(typeof (ICommandListView))]
	public partial class CommandListView : ICommandListView
	{
		public CommandListView()
		{
			InitializeComponent();
		}
	}
}
