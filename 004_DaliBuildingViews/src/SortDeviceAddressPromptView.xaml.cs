/*
 * Modal prompt window exported as ISortDeviceAddressPromptView. It runs HideCloseButton once its
 * native handle exists, reports every activation through the OnViewActivated callback, and is
 * shown with ShowDialog(owner) and hidden through the interface.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DaliBuilding.Common;

namespace DaliBuilding.Views
{
    /// <summary>
    /// Interaction logic for SortDeviceAddressPromptView.xaml
    /// </summary>
    [Export(typeof(Applications.Views.ISortDeviceAddressPromptView))]
    public partial class SortDeviceAddressPromptView : Window, Applications.Views.ISortDeviceAddressPromptView
    {

        /// <summary>
        /// Set by the caller; invoked on every Activated event, not only the first, and skipped
        /// while null.
        /// </summary>
        public Action OnViewActivated { get; set; }

        public SortDeviceAddressPromptView()
        {
            InitializeComponent();

            SourceInitialized += (x, y) => this.HideCloseButton();
            Activated += OnActivated;
        }

        /// <summary>
        /// An owner that is not a WPF Window leaves Owner null; the call blocks until the dialog
        /// ends.
        /// </summary>
        public void ShowDialog(object owner)
        {
            Owner = owner as Window;
            ShowDialog();
        }

        private void OnActivated(object sender, EventArgs eventArgs)
        {
            if (OnViewActivated != null)
                OnViewActivated();
        }

        #region ISortDeviceAddressPromptView Members

        void Applications.Views.ISortDeviceAddressPromptView.Hide()
        {
            this.Hide();
        }

        #endregion

        #region IView Members

        object System.Waf.Applications.IView.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }

        #endregion
    }
}
