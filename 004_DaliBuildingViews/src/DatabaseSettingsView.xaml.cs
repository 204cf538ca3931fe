/*
 * Code-behind for a user control exported through MEF as IDatabaseSettingsView. It sets no
 * creation policy, and its constructor does nothing but load the XAML layout.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;
using System.Windows;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for DatabaseSettingsView.xaml
    /// </summary>
    [Export(typeof(IDatabaseSettingsView))]
    public partial class DatabaseSettingsView : UserControl, IDatabaseSettingsView
    {
        public DatabaseSettingsView()
        {
            InitializeComponent();
        }
    }
}
