/*
 * A user control exported to MEF as ISequenceListView whose layout comes from XAML. The WAF view
 * DataContext is forwarded to the control's own DataContext, so a view model can be bound to it.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SequenceListView.xaml
    /// </summary>
    [Export(typeof(ISequenceListView))]
    public partial class SequenceListView : UserControl, ISequenceListView
    {
        public SequenceListView()
        {
            InitializeComponent();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
