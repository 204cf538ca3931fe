/*
 * Exports the XAML-defined view to MEF as ICustomZoneListView; its constructor only loads the
 * markup.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	[Export(typeof(ICustomZoneListView))]
	public partial class CustomZoneListView : ICustomZoneListView
	{
		public CustomZoneListView()
		{
			InitializeComponent();
		}
	}
}
