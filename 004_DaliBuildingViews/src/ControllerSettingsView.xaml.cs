/*
 * Non-shared MEF view that loads its XAML and can switch back to the General tab on request.
 */
using System.ComponentModel.Composition;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	// Interaction logic for ControllerSettingsView.xaml
	[Export(typeof(IControllerSettingsView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class ControllerSettingsView : IControllerSettingsView
	{
		public ControllerSettingsView()
		{
			InitializeComponent();
		}

		#region IControllerSettingsView Members

		public void ActivateDefaultTab()
		{
			// Selecting a TabItem makes its TabControl display that tab and deselect the one shown
			// before.
			TabGeneral.IsSelected = true;
		}

		#endregion
	}
}
