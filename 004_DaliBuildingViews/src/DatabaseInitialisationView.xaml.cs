/*
 * Code-behind for a user control exported through MEF as IDatabaseInitialisationView. It sets no
 * creation policy, and its constructor only loads the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DatabaseInitialisationView.xaml
	/// </summary>
	[Export(typeof(IDatabaseInitialisationView))]
	public partial class DatabaseInitialisationView : UserControl, IDatabaseInitialisationView
	{
		public DatabaseInitialisationView()
		{
			InitializeComponent();
		}
	}
}
