/*
 * A modal window exported through MEF as IPromptNumericView for entering a number; it is bound
 * through IView.DataContext, shown modally over an owner, and keeps keyboard focus on its value
 * box.
 */
namespace DaliBuilding.Views
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(IPromptNumericView))]
    public partial class PromptNumericView : Window, IPromptNumericView
    {
        #region Constructors
        public PromptNumericView()
        {
            InitializeComponent();
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Runs on every activation, so the value box gets focus when the dialog opens and
            // again whenever the user switches back to it; base.OnActivated runs first so
            // Activated handlers still fire.
            PromptValueTextBox.Focus();
        }

        #region View Implementation

        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        void IPromptNumericView.Hide()
        {
            this.Hide();
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
