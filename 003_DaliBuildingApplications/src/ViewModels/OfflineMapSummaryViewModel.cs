/*
 * Holds two controller records, an offline one and an actual one, for a summary view. It has no
 * logic beyond raising PropertyChanged when either record is replaced.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.ComponentModel.Composition;
    using System.Waf.Applications;
    using Dali.Data;
    using DaliBuilding.Applications.Views;

    [Export]
    public class OfflineMapSummaryViewModel : ViewModel<IOfflineMapSummaryView>
    {
        #region Fields

        /// <summary>
        /// Filled only from outside through the properties; the view model never assigns them
        /// itself.
        /// </summary>
        ControllerInfo _OfflineController;
        ControllerInfo _ActualController;

        #endregion Fields

        #region Constructors

        [ImportingConstructor]
        public OfflineMapSummaryViewModel(IOfflineMapSummaryView view)
            : base(view)
        {
        }

        #endregion Constructors

        #region Properties

        public ControllerInfo OfflineController
        {
            get { return _OfflineController; }
            set
            {
                // The inequality test skips the notification when the same value is assigned
                // again.
                if (_OfflineController != value)
                {
                    _OfflineController = value;
                    RaisePropertyChanged(() => OfflineController);
                }
            }
        }

        public ControllerInfo ActualController
        {
            get { return _ActualController; }
            set
            {
                if (_ActualController != value)
                {
                    _ActualController = value;
                    RaisePropertyChanged(() => ActualController);
                }
            }
        }

        #endregion Properties

    }
}
