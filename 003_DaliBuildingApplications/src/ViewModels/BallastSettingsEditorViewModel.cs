/*
 * Edits the per-ballast level settings through four arc power editors for the maximum, minimum,
 * system failure and power-on levels. It also offers lists of fade time and fade rate choices. The
 * constructor creates the editors with availability turned off and editing enabled, then builds
 * the option lists once. Assigning a different BallastInfo raises a change notification and
 * rebinds each editor's Scene to the matching level object on the ballast's Data. A null ballast
 * leaves the editors where they were. Each option pairs the display text from DaliQueryHelper with
 * the byte code it describes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using Lorsalix.App.Common;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BallastSettingsEditorViewModel : CommsActivatableViewModel<IBallastSettingsEditorView>
    {
        private DataModel<BMBallast> _BallastInfo;
        private ArcPowerEditorViewModel _ArcMaxLevelEditor;
        private ArcPowerEditorViewModel _ArcMinLevelEditor;
        private ArcPowerEditorViewModel _ArcSystemFailureEditor;
        private ArcPowerEditorViewModel _ArcPowerOnEditor;
        private IList<KeyValuePair<string, byte>> _FadeRateOptions;
        private IList<KeyValuePair<string, byte>> _FadeTimeOptions;

        [ImportingConstructor]
        public BallastSettingsEditorViewModel(IBallastSettingsEditorView view)
            : base(view)
        {
            _ArcMaxLevelEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
            // AvailabilityApplicable is switched off for all four level editors, which the scene
            // editor view model does not do for its editors.
            _ArcMaxLevelEditor.AvailabilityApplicable = false;
            _ArcMaxLevelEditor.IsEnabled = true;
            _ArcMinLevelEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
            _ArcMinLevelEditor.AvailabilityApplicable = false;
            _ArcMinLevelEditor.IsEnabled = true;
            _ArcSystemFailureEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
            _ArcSystemFailureEditor.AvailabilityApplicable = false;
            _ArcSystemFailureEditor.IsEnabled = true;
            _ArcPowerOnEditor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
            _ArcPowerOnEditor.AvailabilityApplicable = false;
            _ArcPowerOnEditor.IsEnabled = true;
            // PrepareOptions fills the backing fields directly rather than going through the
            // properties, so no change notifications are raised for these initial lists.
            PrepareOptions();
        }

        public override int HelpContextId
        {
            get { return 21388; }
        }

        #region public properties - Commands, DataModel,...
        public DataModel<BMBallast> BallastInfo
        {
            get { return _BallastInfo; }
            set
            {
                // Only a different reference triggers UpdateEditor, so reassigning the same
                // DataModel does not rebind the editors.
                if (_BallastInfo != value)
                {
                    _BallastInfo = value;
                    RaisePropertyChanged(() => BallastInfo);
                    UpdateEditor();
                }
            }
        }

        public ArcPowerEditorViewModel ArcMaxLevelEditor
        {
            get { return _ArcMaxLevelEditor; }
            set
            {
                if (_ArcMaxLevelEditor != null)
                {
                    _ArcMaxLevelEditor = value;
                    RaisePropertyChanged(() => ArcMaxLevelEditor);
                }
            }
        }

        public ArcPowerEditorViewModel ArcMinLevelEditor
        {
            get { return _ArcMinLevelEditor; }
            set
            {
                if (_ArcMinLevelEditor != null)
                {
                    _ArcMinLevelEditor = value;
                    RaisePropertyChanged(() => ArcMinLevelEditor);
                }
            }
        }

        public ArcPowerEditorViewModel ArcSystemFailureEditor
        {
            get { return _ArcSystemFailureEditor; }
            set
            {
                if (_ArcSystemFailureEditor != null)
                {
                    _ArcSystemFailureEditor = value;
                    RaisePropertyChanged(() => ArcSystemFailureEditor);
                }
            }
        }

        public ArcPowerEditorViewModel ArcPowerOnEditor
        {
            get { return _ArcPowerOnEditor; }
            set
            {
                if (_ArcPowerOnEditor != null)
                {
                    _ArcPowerOnEditor = value;
                    RaisePropertyChanged(() => ArcPowerOnEditor);
                }
            }
        }

        public IList<KeyValuePair<string, byte>> FadeRateOptions
        {
            get { return _FadeRateOptions; }
            set
            {
                if (_FadeRateOptions != value)
                {
                    _FadeRateOptions = value;
                    RaisePropertyChanged(() => FadeRateOptions);
                }
            }
        }

        public IList<KeyValuePair<string, byte>> FadeTimeOptions
        {
            get { return _FadeTimeOptions; }
            set
            {
                if (_FadeTimeOptions != value)
                {
                    _FadeTimeOptions = value;
                    RaisePropertyChanged(() => FadeTimeOptions);
                }
            }
        }
        #endregion

        #region private methods - Private
        protected override void WireCommands()
        {
        }

        /// <summary>
        /// Walks codes 0 to 15. Fade time gets all sixteen codes, while fade rate skips code 0. For
        /// example, code 0 adds one fade time entry and no fade rate entry, so FadeTimeOptions ends
        /// with 16 items and FadeRateOptions with 15. The lists keep the ascending code order.
        /// </summary>
        protected void PrepareOptions()
        {
            _FadeTimeOptions = new List<KeyValuePair<string, byte>>();
            _FadeRateOptions = new List<KeyValuePair<string, byte>>();
            for (byte code = 0; code < 16; code++)
            {
                string text = DaliQueryHelper.GetFadeTimeText(code, false, false);
                _FadeTimeOptions.Add(new KeyValuePair<string, byte>(text, code));
                if (code > 0)
                {
                    text = DaliQueryHelper.GetFadeRateText(code, false, false);
                    _FadeRateOptions.Add(new KeyValuePair<string, byte>(text, code));
                }
            }
        }

        /// <summary>
        /// Reassigns the Scene on each existing editor instead of creating new editors, so views
        /// bound to the four editor properties keep their bindings. Nothing happens while
        /// BallastInfo is null, and every editor must already exist or the assignment throws.
        /// </summary>
        protected void UpdateEditor()
        {
            if (_BallastInfo != null)
            {
                _ArcMaxLevelEditor.Scene = _BallastInfo.Data.Maximum;
                _ArcMinLevelEditor.Scene = _BallastInfo.Data.Minimum;
                _ArcSystemFailureEditor.Scene = _BallastInfo.Data.SystemFail;
                _ArcPowerOnEditor.Scene = _BallastInfo.Data.PowerOnLevel;
            }
        }
        #endregion
    }
}
