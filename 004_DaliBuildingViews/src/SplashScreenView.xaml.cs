/*
 * Splash window exported as ISplashScreenView; the application layer shows it modally and closes
 * it through that interface, and sets its DataContext for the bindings.
 */
using System.Windows;
using System.ComponentModel.Composition;

namespace DaliBuilding.Views
{
    [Export(typeof(Applications.Views.ISplashScreenView))]
    public partial class SplashScreenView : Window, Applications.Views.ISplashScreenView
    {
        public SplashScreenView()
        {
            InitializeComponent();
        }

        #region ISplashScreenView Members
        /// <summary>
        /// Returns the window's DialogResult once the modal loop ends; calling Close through the
        /// interface is one way to end it.
        /// </summary>
        bool? Applications.Views.ISplashScreenView.ShowDialog() { return this.ShowDialog(); }
        void Applications.Views.ISplashScreenView.Close() { this.Close(); }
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
