/*
 * A modal feedback window exported to MEF as IUserFeedbackView. It hides its close button once
 * created and puts keyboard focus in the comment box whenever it is activated.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Applications.Views;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for UserFeedbackView.xaml
    /// </summary>
    [Export(typeof(IUserFeedbackView))]
    public partial class UserFeedbackView : Window, IUserFeedbackView
    {
        public UserFeedbackView()
        {
            InitializeComponent();
            this.SourceInitialized += (x, y) => this.HideCloseButton();
        }
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // This runs on every activation, not only the first, so focus returns to the comment
            // box each time the user switches back to this window.
            UserCommentTextBox.Focus();
        }

        void IUserFeedbackView.Hide()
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
