/*
 * Keeps sixteen arc power editors, one per scene slot, created once in the constructor and enabled
 * for editing. Assigning a different BallastInfo raises a change notification and then points
 * editor i at entry i of the ballast's Scenes. The editor objects stay the same while the scenes
 * they edit are swapped underneath them. Assigning null leaves the editors on the previous
 * ballast's scenes.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using Dali.LineControllerPrime;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class BallastSceneEditorViewModel : CommsActivatableViewModel<IBallastSceneEditorView>
    {
        private DataModel<BMBallast> _BallastInfo;
        private IList<ArcPowerEditorViewModel> _SceneEditors;

        [ImportingConstructor]
        public BallastSceneEditorViewModel(IBallastSceneEditorView view)
            : base(view) 
        {
            _SceneEditors = new List<ArcPowerEditorViewModel>();
            // The count of 16 has to match the loop in UpdateEditor, which indexes both the
            // editors and the scenes from 0 to 15.
            for (int i = 0; i < 16; i++)
            {
                ArcPowerEditorViewModel editor = ViewModelFactory.DefaultFactory.Get<ArcPowerEditorViewModel>();
                editor.IsEnabled = true;
                _SceneEditors.Add(editor);
            }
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
                // Setting the same DataModel again skips UpdateEditor, so changes made inside its
                // Data are not re-read here.
                if (_BallastInfo != value)
                {
                    _BallastInfo = value;
                    RaisePropertyChanged(() => BallastInfo);
                    UpdateEditor();
                }
            }
        }

        public IList<ArcPowerEditorViewModel> SceneEditors
        {
            get { return _SceneEditors; }
            set
            {
                if (_SceneEditors != null)
                {
                    _SceneEditors = value;
                    RaisePropertyChanged(() => SceneEditors);
                }
            }
        }
        #endregion

        #region private methods - Private
        protected override void WireCommands()
        {
        }

        /// <summary>
        /// Any list assigned to SceneEditors, and the ballast's Scenes, must each hold at least 16
        /// entries, or the indexing throws.
        /// </summary>
        protected void UpdateEditor()
        {
            if (_BallastInfo != null)
            {
                for (int scene = 0; scene < 16; scene++)
                {
                    _SceneEditors[scene].Scene = _BallastInfo.Data.Scenes[scene];
                }
            }
        }
        #endregion
    }
}
