/*
 * Drives a modal dialog that adds or edits a point device. IsEditMode switches the title, the
 * action button text and the temporary help context chosen in ShowDialog. Apply checks that the
 * model has changes and that Code and Description are filled in. In add mode Apply also assigns
 * the lowest free DeviceId, and it records the outcome in ResultSuccess without writing to the
 * database itself. Save closes the dialog only when Apply succeeded. Cancel closes it only after
 * TryCancel has had any edits discarded. The device type drop-down is filled separately by
 * ReloadDeviceTypeList.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows.Input;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class PointDeviceSettingsViewModel : ActivatableViewModel<IPointDeviceSettingsView>, IHelpContextSensitiveViewModel
    {
        [ImportingConstructor]
        public PointDeviceSettingsViewModel(IPointDeviceSettingsView view)
            : base(view)
        {
        }

        /// <summary>
        /// Outcome flag for the dialog's caller: set to true only when Apply's checks pass, and to
        /// false on a failed Apply or on Cancel.
        /// </summary>
        public bool ResultSuccess { get; protected set; }

        public int HelpContextId
        {
            get { return 20471; }
        }

        protected const string TITLE_ADD = "Add New";
        protected const string TITLE_EDIT = "Edit";
        protected const string ACTION_ADD = "Add";
        protected const string ACTION_EDIT = "Save";
        /// <summary>
        /// The defaults are the add-mode pair, which matches _IsEditMode starting as false.
        /// </summary>
        protected string _Title = TITLE_ADD;
        protected string _ActionText = ACTION_ADD;

        protected bool _IsEditMode;
        public bool IsEditMode
        {
            get { return _IsEditMode; }
            set
            {
                // Title and ActionText change only on a real switch; for example, setting true
                // gives "Edit" and "Save", and setting false gives "Add New" and "Add".
                if (_IsEditMode != value)
                {
                    _IsEditMode = value;
                    RaisePropertyChanged(() => IsEditMode);

                    // set the button text and title
                    Title = _IsEditMode ? TITLE_EDIT : TITLE_ADD;
                    ActionText = _IsEditMode ? ACTION_EDIT : ACTION_ADD;
                }
            }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public string ActionText
        {
            get { return _ActionText; }
            set
            {
                if (_ActionText != value)
                {
                    _ActionText = value;
                    RaisePropertyChanged(() => ActionText);
                }
            }
        }

        protected DataModel<PointDevice> _EditedPointDevice;
        public DataModel<PointDevice> EditedPointDevice
        {
            get { return _EditedPointDevice; }
            set
            {
                if (_EditedPointDevice != value)
                {
                    _EditedPointDevice = value;
                    RaisePropertyChanged(() => EditedPointDevice);
                }
            }
        }

        ICommand _SaveCommand;
        public ICommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                if (_SaveCommand != value)
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
                }
            }
        }

        ICommand _ApplyCommand;
        public ICommand ApplyCommand
        {
            get { return _ApplyCommand; }
            set
            {
                if (_ApplyCommand != value)
                {
                    _ApplyCommand = value;
                    RaisePropertyChanged(() => ApplyCommand);
                }
            }
        }

        ICommand _CancelCommand;
        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        ICommand _SelectDatasheetFileCommand;
        public ICommand SelectDatasheetFileCommand
        {
            get { return _SelectDatasheetFileCommand; }
            set
            {
                if (_SelectDatasheetFileCommand != value)
                {
                    _SelectDatasheetFileCommand = value;
                    RaisePropertyChanged(() => SelectDatasheetFileCommand);
                }
            }
        }

        public ICommand ViewHelpCommand
        {
            // Reads through the factory's main view model on every access, so it depends on that
            // instance being set.
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        /// <summary>
        /// Pairs of device type description and DeviceTypeId for the drop-down; the list stays null
        /// until ReloadDeviceTypeList runs.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _DeviceTypeOptions;
        public IList<KeyValuePair<string, int>> DeviceTypeOptions
        {
            get { return _DeviceTypeOptions; }
            protected set
            {
                if (_DeviceTypeOptions != value)
                {
                    _DeviceTypeOptions = value;
                    RaisePropertyChanged(() => DeviceTypeOptions);
                }                
            }
        }

        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(Save);
            _ApplyCommand = new DelegateCommand(Apply);
            _CancelCommand = new DelegateCommand(Cancel);
            _SelectDatasheetFileCommand = new DelegateCommand(SelectDatasheetFile);
        }

        public void ShowDialog(object owner)
        {
            // Edit mode uses 21206 and add mode uses 21205; the context is set before the dialog
            // opens, and Save or Cancel clears it.
            int contextId = _IsEditMode ? 21206 : 21205;
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(contextId);
            ViewCore.ShowDialog(owner);
        }

        protected void Save()
        {
            // When Apply fails it has already shown its error, so the dialog simply stays open.
            Apply();

            if (ResultSuccess)
            {
                // clear the custom help focus id so F1 will return to default status
                HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();

                ViewCore.Hide();
                return;
            }            
        }

        protected void Apply()
        {
            // check that there are changes and the required fields are filled in
            if (_EditedPointDevice != null && _EditedPointDevice.IsDirty && 
                (!string.IsNullOrEmpty(_EditedPointDevice.Data.Code) && !string.IsNullOrEmpty(_EditedPointDevice.Data.Description)))
            {
                // no errors; successful!
                if (!_IsEditMode)
                {
                    // get the lowest id available from DB
                    int deviceId = PointDevice.GetLowestAvailableId(EditedPointDevice.Data.SiteId, EditedPointDevice.Data.ControllerId);
                    // Only new devices get an id here; edit mode keeps the existing DeviceId.
                    EditedPointDevice.Data.DeviceId = deviceId;
                }

                // Nothing is persisted here; success only marks the edited model as acceptable for
                // the caller.
                ResultSuccess = true;
                return;
            }

            // otherwise, show warning
            ResultSuccess = false;
            MessageServiceHelper.DefaultService.ShowError("Please fill in all data");
        }

        /// <summary>
        /// Prompts if there are any unsaved changes.
        /// </summary>
        /// <returns></returns>
        protected bool TryCancel()
        {
            // The question depends on the mode. On "Yes", CancelEdit drops the edits and the
            // method returns true; on "No" it returns false so the dialog stays open.
            if (_EditedPointDevice != null && _EditedPointDevice.IsDirty)
            {
                string msg = _IsEditMode ? "Discard your changes?" : "Cancel creating the device information?";
                var discardChanges = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, msg);
                if (!discardChanges)
                {
                    return false;
                }
                _EditedPointDevice.CancelEdit();
            }
            return true;
        }

        public void Cancel()
        {
            if (TryCancel())
            {
                // clear the custom help focus id so F1 will return to default status
                HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();

                // Cancelling always reports failure, even after an earlier Apply that succeeded.
                ResultSuccess = false;
                ViewCore.Hide();
            }
        }

        public void SelectDatasheetFile()
        {
            string filter = "PDF file|*.pdf";
            // Requires EditedPointDevice to be set. The current datasheet path is passed in as the
            // starting selection, and an aborted selection leaves the path unchanged.
            var result = FileSelectionServiceHelper.DefaultService.ShowExistingFileSelection(_EditedPointDevice.Data.Datasheet, filter);

            if (result.SelectionSuccessful)
            {
                _EditedPointDevice.Data.Datasheet = result.SelectedPath;
            }
        }

        public void ReloadDeviceTypeList()
        {
            IList<DeviceType> deviceTypes = DeviceType.FindAll();
            // prepare drop-down
            DeviceTypeOptions = deviceTypes.Select(type => new KeyValuePair<string, int>(type.Description, type.DeviceTypeId)).ToList();
        }        
    }
}
