/*
 * A modal prompt window exported to MEF as IUserPromptView whose close button is hidden once the
 * native window exists. ShowDialog accepts any object as owner but uses it only if it is a Window.
 */
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for UserPromptView.xaml
    /// </summary>
    [Export(typeof(IUserPromptView))]
    public partial class UserPromptView : Window, IUserPromptView
    {
        public UserPromptView()
        {
            InitializeComponent();
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IUserPromptView.Hide()
        {
            this.Hide();
        }

        object System.Waf.Applications.IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }
    }
}
