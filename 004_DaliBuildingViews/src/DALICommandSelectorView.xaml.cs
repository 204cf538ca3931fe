/*
 * Code-behind for a user control exported through MEF as IDALICommandSelectorView. The NonShared
 * policy gives each import a new instance, and the constructor only loads the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;
using System.Windows;

namespace DaliBuilding.Views
{
	/// <summary>
	/// Interaction logic for DALICommandSelectorView.xaml
	/// </summary>
    [Export(typeof(IDALICommandSelectorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class DALICommandSelectorView : UserControl, IDALICommandSelectorView
    {
        public DALICommandSelectorView()
        {
            InitializeComponent();
        }
    }
}
