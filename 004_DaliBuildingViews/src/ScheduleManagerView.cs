namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(IScheduleManagerView))]

    public partial class ScheduleManagerView : UserControl, IScheduleManagerView
    {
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

        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
