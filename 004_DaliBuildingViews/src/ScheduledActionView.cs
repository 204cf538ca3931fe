/*
 * A UserControl exported through MEF as IScheduledActionView; being NonShared, each import gets a
 * new instance, and each one is bound through IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(IScheduledActionView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class ScheduledActionView : UserControl, IScheduledActionView
    {
        #region Constructors

        public ScheduledActionView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Forwards to the control's DataContext, which becomes the binding source for this
        /// instance's XAML.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
