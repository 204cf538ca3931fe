/*
 * Code-behind for a user control exported through MEF as IDatabaseImportView. It sets no creation
 * policy, and its constructor only loads the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DatabaseImportView.xaml
	/// </summary>
	[Export(typeof(IDatabaseImportView))]
	public partial class DatabaseImportView : UserControl, IDatabaseImportView
	{
		public DatabaseImportView()
		{
			InitializeComponent();
		}
	}
}
