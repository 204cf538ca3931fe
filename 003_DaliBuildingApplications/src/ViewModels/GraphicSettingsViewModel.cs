/*
 * Edits the graphics file path of one GraphicsCache in a dialog. Assigning GraphicCache copies its
 * GraphicsFile into GraphicFilePath, the working copy the view binds to, and the file picker
 * changes only that working copy. Only the save command writes the path back into the cache and
 * calls Save. Both save and close then hide the view, so closing leaves the cache unchanged while
 * the edited path stays in GraphicFilePath.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using DaliBuilding.Applications.Views;
using Dali.Data;
using DaliBuilding.Applications.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class GraphicSettingsViewModel : ActivatableViewModel<IGraphicSettingsView>
    {
        protected string _ItemName;
        /// <summary>
        /// Working copy of the path, kept apart from _GraphicCache.GraphicsFile until
        /// SaveGraphicFileChanges copies it across.
        /// </summary>
        protected string _GraphicFilePath;
        protected GraphicsCache _GraphicCache;

        protected ICommand _SelectGraphicFileCommand;
        protected ICommand _SaveGraphicFileChangesCommand;
        protected ICommand _CloseCommand;

        #region Construction
        [ImportingConstructor]
        public GraphicSettingsViewModel(IGraphicSettingsView view)
            : base(view)
        {
        }
        #endregion

        #region Properties
        public ICommand SelectGraphicFileCommand
        {
            get
            {
                return _SelectGraphicFileCommand;
            }
            set
            {
                if (_SelectGraphicFileCommand != value)
                {
                    _SelectGraphicFileCommand = value;

                    RaisePropertyChanged(() => SelectGraphicFileCommand);
                }
            }
        }
        public ICommand SaveGraphicFileChangesCommand
        {
            get
            {
                return _SaveGraphicFileChangesCommand;
            }
            set
            {
                if (_SaveGraphicFileChangesCommand != value)
                {
                    _SaveGraphicFileChangesCommand = value;

                    RaisePropertyChanged(() => SaveGraphicFileChangesCommand);
                }
            }
        }
        public ICommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }
        public string ItemName
        {
            get
            {
                return _ItemName;
            }
            set
            {
                if (_ItemName != value)
                {
                    _ItemName = value;
                    RaisePropertyChanged(() => ItemName);
                }
            }
        }
        public string GraphicFilePath
        {
            get
            {
                return _GraphicFilePath;
            }
            set
            {
                if (_GraphicFilePath != value)
                {
                    _GraphicFilePath = value;
                    RaisePropertyChanged(() => GraphicFilePath);
                }
            }
        }
        /// <summary>
        /// Setting a different instance reloads GraphicFilePath from it. Setting the same instance
        /// again is ignored, so it does not discard an unsaved path.
        /// </summary>
        public GraphicsCache GraphicCache
        {
            get
            {
                return _GraphicCache;
            }
            set
            {
                if (_GraphicCache != value)
                {
                    _GraphicCache = value;
                    RaisePropertyChanged(() => GraphicCache);

                    OnGraphicCacheChanged();
                }
            }
        }
        #endregion

        #region Protected Implementation
        /// <summary>
        /// Writes the backing fields directly, so no change notification is raised for the three
        /// command properties.
        /// </summary>
        protected override void WireCommands()
        {
            _SelectGraphicFileCommand = new DelegateCommand(SelectGraphicFile);
            _SaveGraphicFileChangesCommand = new DelegateCommand(SaveGraphicFileChanges);
            _CloseCommand = new DelegateCommand(Hide);
        }
        #endregion

        #region Public Implementation
        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }
        public void Hide()
        {
            ViewCore.Hide();
        }
        /// <summary>
        /// Opens the picker at the current working path, limited to PDF and common image types. A
        /// cancelled or failed selection leaves GraphicFilePath as it was.
        /// </summary>
        protected void SelectGraphicFile()
        {
            string FileFilter = "PDF/Image file|*.pdf;*.jpg;*.jpeg;*.png;*.bmp;*.gif";
            FileSelectionResult Result = FileSelectionServiceHelper.DefaultService.ShowExistingFileSelection(_GraphicFilePath, FileFilter);
            if (Result.SelectionSuccessful)
            {
                // Set through the property so the view sees the new path; the cache is not touched
                // until save.
                GraphicFilePath = Result.SelectedPath;
            }
        }
        /// <summary>
        /// With no cache assigned, the dialog still hides and the chosen path is not stored
        /// anywhere.
        /// </summary>
        protected void SaveGraphicFileChanges()
        {
            if (_GraphicCache != null)
            {
                // The path is assigned before Save so that the saved cache carries the new file.
                _GraphicCache.GraphicsFile = _GraphicFilePath;
                _GraphicCache.Save();
            }

            Hide();
        }
        protected void OnGraphicCacheChanged()
        {
            // A null cache gives an empty path rather than null, so the view shows an empty field.
            GraphicFilePath = _GraphicCache != null ? _GraphicCache.GraphicsFile : string.Empty;
        }
        #endregion

    }
}
