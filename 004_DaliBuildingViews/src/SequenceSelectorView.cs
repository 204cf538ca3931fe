/*
 * A UserControl exported through MEF as ISequenceSelectorView; with NonShared creation each import
 * receives a separate instance, bound through IView.DataContext.
 */
namespace DaliBuilding.Views
{
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using DaliBuilding.Applications.Views;
    using System.Waf.Applications;

    [Export(typeof(ISequenceSelectorView))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class SequenceSelectorView : UserControl, ISequenceSelectorView
    {
        #region Constructors

        public SequenceSelectorView()
        {
            InitializeComponent();
        }
        #endregion

        #region View Implementation

        /// <summary>
        /// Forwards to the control's DataContext, so assigning here supplies the source for the
        /// view's bindings.
        /// </summary>
        object IView.DataContext
        {
            get { return DataContext; }
            set { DataContext = value; }
        }

        #endregion
    }
}
