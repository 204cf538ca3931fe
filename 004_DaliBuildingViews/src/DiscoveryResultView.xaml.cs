/*
 * Code-behind for a user control exported through MEF as IDiscoveryResultView. It sets no creation
 * policy, and its constructor only loads the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.ViewModels;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DiscoveryResultView.xaml
	/// </summary>
	[Export(typeof(IDiscoveryResultView))]
	public partial class DiscoveryResultView : UserControl, IDiscoveryResultView
	{
        public DiscoveryResultView()
		{
			InitializeComponent();
		}
    }
}
