/*
 * Code-behind of a placeholder control exported to MEF as IEmptyView. It has no
 * PartCreationPolicy, so MEF's default sharing applies.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for EmptyView.xaml
    /// </summary>
    [Export(typeof(IEmptyView))]
    public partial class EmptyView : UserControl, IEmptyView
    {
        public EmptyView()
        {
            InitializeComponent();
        }
    }
}
