/*
 * A user control exported through MEF as INVListView, with its content loaded from XAML by
 * InitializeComponent.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for NVListView.xaml
    /// </summary>
    [Export(typeof(INVListView))]
    public partial class NVListView : UserControl, INVListView
    {
        public NVListView()
        {
            InitializeComponent();
        }
    }
}
