namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;
    using DaliBuilding.Common;

    [Export(typeof(IScheduleManagerView))]

    public partial class ScheduleManagerView : UserControl, IScheduleManagerView
    {
        #region Fields
        private Window _DialogWindow;
        #endregion

        #region Constructors

        /// <summary>
        /// No creation policy is set, so MEF shares one instance unless an import asks for a new
        /// one.
        /// </summary>
        public ScheduleManagerView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// The view is a UserControl, shown in the main window when activated; as a dialog it is
        /// hosted in a window of its own, whose close button is hidden as in the other dialogs.
        /// </summary>
        public void ShowDialog(object owner)
        {
            _DialogWindow = new Window { Owner = owner as Window, Content = this };
            _DialogWindow.SourceInitialized += (x, y) => _DialogWindow.HideCloseButton();
            _DialogWindow.ShowDialog();
        }

        /// <summary>
        /// Closes the hosting window and takes the view out of it, so it can be shown again.
        /// </summary>
        void IScheduleManagerView.Hide()
        {
            if (_DialogWindow != null)
            {
                _DialogWindow.Close();
                _DialogWindow.Content = null;
                _DialogWindow = null;
            }
        }

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
