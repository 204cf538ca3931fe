/*
 * Holds the state behind an advanced control view for an ECG: four commands, a burn-in flag and an
 * embedded arc power editor whose scene value gives the level to send. The class never creates the
 * commands itself; they are assigned from outside through the property setters, and each setter
 * raises PropertyChanged only when the new value differs from the stored one. The constructor
 * builds and configures the editor, and DesiredArcLevel reads its current scene on each access.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using Lorsalix.App.DALI.Common.ExtendedQuery;
using DaliBuilding.Applications.Views;

using Dali.Data;



namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// View model for ECG Advanced Control
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ECGAdvancedControlViewModel : ViewModel<IECGAdvancedControlView>
    {
        #region Private fields

        /// <summary>
        /// These command fields stay null until assigned through their public properties, since
        /// nothing in this class creates them.
        /// </summary>
        private ICommand _SendIndirectCommandCommand;
        private ICommand _SetArcLevelCommand;
        ICommand _ForceSetCommand;
        ICommand _ForceClearCommand;
        private ArcPowerEditorViewModel _ArcPowerLevelViewModel;
        private bool _IsBurnInEnabled;

        #endregion // Private fields

        #region Constructors

        [ImportingConstructor]
        public ECGAdvancedControlViewModel(IECGAdvancedControlView view)
            : base(view)
        {
            // The editor comes from the default factory and starts enabled, with availability not
            // applicable and a scene of level 0, so DesiredArcLevel reads 0 until the editor's
            // scene changes.
            _ArcPowerLevelViewModel = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
            _ArcPowerLevelViewModel.IsEnabled = true;
            _ArcPowerLevelViewModel.AvailabilityApplicable = false;
            _ArcPowerLevelViewModel.Scene = new ArcPowerLevel( 0 );
        }

        #endregion

        #region Public Helpers

        public ICommand SendIndirectCommandCommand
        {
            get { return _SendIndirectCommandCommand; }
            set
            {
                // For ICommand this is a reference comparison, so assigning the same instance
                // again raises no PropertyChanged.
                if (_SendIndirectCommandCommand != value)
                {
                    _SendIndirectCommandCommand = value;
                    RaisePropertyChanged(() => SendIndirectCommandCommand);
                }
            }
        }

        public ICommand SetArcLevelCommand
        {
            get { return _SetArcLevelCommand; }
            set
            {
                if (_SetArcLevelCommand != value)
                {
                    _SetArcLevelCommand = value;
                    RaisePropertyChanged(() => SetArcLevelCommand);
                }
            }
        }

        public ArcPowerEditorViewModel ArcPowerLevelViewModel
        {
            get { return _ArcPowerLevelViewModel; }
            set
            {
                // Replacing the editor changes what DesiredArcLevel returns, but only
                // ArcPowerLevelViewModel is announced, not DesiredArcLevel.
                if (_ArcPowerLevelViewModel != value)
                {
                    _ArcPowerLevelViewModel = value;
                    RaisePropertyChanged(() => ArcPowerLevelViewModel);
                }
            }
        }

        public bool IsBurnInEnabled
        {
            get { return _IsBurnInEnabled; }
            set
            {
                if (_IsBurnInEnabled != value)
                {
                    _IsBurnInEnabled = value;
                    RaisePropertyChanged(() => IsBurnInEnabled);
                }
            }
        }

        public byte DesiredArcLevel
        {
            // Has no setter and raises no change notification of its own; with a null editor or a
            // null scene it yields 0, otherwise the scene's Value, for example 0 right after
            // construction.
            get { return ((_ArcPowerLevelViewModel == null || _ArcPowerLevelViewModel.Scene == null ) ? (byte) 0 : _ArcPowerLevelViewModel.Scene.Value); }
        }

        public ICommand ForceSetCommand
        {
            get { return _ForceSetCommand; }
            set
            {
                if (_ForceSetCommand != value)
                {
                    _ForceSetCommand = value;
                    RaisePropertyChanged( () => ForceSetCommand );
                }
            }
        }

        public ICommand ForceClearCommand
        {
            get { return _ForceClearCommand; }
            set
            {
                if (_ForceClearCommand != value)
                {
                    _ForceClearCommand = value;
                    RaisePropertyChanged( () => ForceClearCommand );
                }
            }
        }

        #endregion
    }
}
