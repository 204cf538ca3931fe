/*
 * A modal settings window exported through MEF as IPointDeviceSettingsView: the caller sets its
 * DataContext through IView, opens it with ShowDialog(owner) and dismisses it through the
 * interface's Hide.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Waf.Applications;
    using DaliBuilding.Applications.Views;
    using DaliBuilding.Common;

    [Export(typeof(IPointDeviceSettingsView))]
    public partial class PointDeviceSettingsView : Window, IPointDeviceSettingsView
    {
        #region Constructors
        public PointDeviceSettingsView()
        {
            InitializeComponent();
            // SourceInitialized is raised once the native window handle exists, so HideCloseButton
            // runs at that point rather than in the constructor, where no handle has been created
            // yet.
            SourceInitialized += (x, y) => this.HideCloseButton();
        }
        
        #endregion

        #region View Implementation

        public void ShowDialog(object owner)
        {
            // An owner that is null or not a Window leaves Owner null, and the dialog then opens
            // unowned.
            Owner = owner as Window;
            ShowDialog();
        }

        void IPointDeviceSettingsView.Hide()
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
