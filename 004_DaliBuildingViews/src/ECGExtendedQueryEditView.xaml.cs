/*
 * Modal window exported through MEF as IECGExtendedQueryEditView. A caller opens it with
 * ShowDialog(owner) and dismisses it through the interface's Hide.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for ECGExtendedQueryEditView.xaml
    /// </summary>
    [Export(typeof(IECGExtendedQueryEditView))]
    public partial class ECGExtendedQueryEditView : Window, IECGExtendedQueryEditView
    {
        public ECGExtendedQueryEditView()
        {
            InitializeComponent();
            // HideCloseButton is attached to SourceInitialized so it runs once the native window
            // handle exists.
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }

        public void ShowDialog(object owner)
        {
            // An owner that is not a Window becomes null here, so the dialog opens with no owner.
            this.Owner = owner as Window; // Make sure its modal window
            this.ShowDialog();
        }

        void IECGExtendedQueryEditView.Hide()
        {
            this.Hide();
        }
    }
}
