/*
 * Assigns one chosen .bin firmware file to a list of upgradable objects and hands them to the
 * shared upgrade queue model. Before showing the dialog, a caller supplies UpgradeObjects and may
 * call Reset to clear the last path. ShowSelectFolderDialog sets SelectedFilePath, which enables
 * the add command. AddToQueue then stamps the file onto each object, queues each one, reports all
 * rejections in a single error message, hides the dialog and switches the tree to the upgrade
 * list.
 */
using System.ComponentModel.Composition;
using System.Text;
using System.Waf.Applications;
using System.Windows.Input;

using Lorsalix.App.UI.WPF.Helper;

using Dali.Data;
using Dali.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System.Collections.Generic;
using System;


namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// Creates the Firmware Upgrade Settings ViewModel.
    /// </summary>
    [Export]
    public class FirmwareUpgradeSettingsViewModel : ViewModel<IFirmwareUpgradeSettingsView>
    {
        private bool _IsBusy;
        private IList<IUpgradableObject> _UpgradeObjects;
        private string _SelectedFilePath;

        private ICommand _SelectFolderCommand;
        private ICommand _AddToQueueCommand;
        private ICommand _CancelCommand;

        /// <summary>
        /// Queue model that receives every object added here; there, a controller upgrade is
        /// accepted only if its controller can be locked.
        /// </summary>
        private FirmwareUpgradeListViewModel _FirmwareUpgradeListVM;

        /// <summary>
        /// Creates the Firmware Upgrade Settings ViewModel.
        /// </summary>
        [ImportingConstructor]
        public FirmwareUpgradeSettingsViewModel(IFirmwareUpgradeSettingsView view)
            : base(view)
        {
            _FirmwareUpgradeListVM = ViewModelFactory.DefaultFactory.Get<FirmwareUpgradeListViewModel>();

            WireCommands();
        }

        public IList<IUpgradableObject> UpgradeObjects
        {
            get { return _UpgradeObjects; }
            set
            {
                if (_UpgradeObjects != value)
                {
                    _UpgradeObjects = value;
                    RaisePropertyChanged(() => UpgradeObjects);
                }
            }
        }

        public string SelectedFilePath
        {
            get { return _SelectedFilePath; }
            set
            {
                if (_SelectedFilePath != value)
                {
                    _SelectedFilePath = value;
                    RaisePropertyChanged(() => SelectedFilePath);
                }
            }
        }

        public ICommand SelectFolderCommand
        {
            get { return _SelectFolderCommand; }
            set
            {
                if (_SelectFolderCommand != value)
                {
                    _SelectFolderCommand = value;
                    RaisePropertyChanged(() => SelectFolderCommand);
                }
            }
        }

        public ICommand AddToQueueCommand
        {
            get { return _AddToQueueCommand; }
            set
            {
                if (_AddToQueueCommand != value)
                {
                    _AddToQueueCommand = value;
                    RaisePropertyChanged(() => AddToQueueCommand);
                }
            }
        }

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

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        #region Methods

        protected void WireCommands()
        {
            _SelectFolderCommand = new DelegateCommand(ShowSelectFolderDialog);
            // The add command is enabled by CanAddToQueue, and UpdateCommandsState makes the view
            // ask again whenever the path changes.
            _AddToQueueCommand = new DelegateCommand(AddToQueue, CanAddToQueue);
            _CancelCommand = new DelegateCommand(Hide);
        }

        protected void UpdateCommandsState()
        {
            // Only the add command has a CanExecute predicate, so it is the only command
            // refreshed.
            CommandHelper.RaiseCanExecuteChanged(_AddToQueueCommand);
        }
        /// <summary>
        /// Resetting the SelectedPath when form is shown again
        /// </summary>
        public void Reset()
        {
            if (!_IsBusy)
            {
                _IsBusy = false;
                // Clearing the path makes CanAddToQueue false, so adding stays disabled until a
                // new file is chosen.
                SelectedFilePath = string.Empty;
                UpdateCommandsState();
            }
        }

        /// <summary>
        /// Adds an item <see cref="IUpgradableObject"/> to the Upgrade Queue.
        /// </summary>
        protected void AddToQueue()
        {
            if (!_IsBusy && CanAddToQueue())
            {
                UpdateCommandsState();
                StringBuilder sb = new StringBuilder();

                string errorMessage;
                // UpgradeObjects must be assigned before the command runs; entries are processed
                // in list order.
                foreach (var csi in _UpgradeObjects)
                {
                    // The same file is stamped onto every object before it is queued, because the
                    // queue model passes an accepted object to its upgrade manager right away.
                    csi.FirmwareFileName = SelectedFilePath;

                    // A rejected object is simply not queued and the loop moves on; its reason is
                    // kept, so two locked controllers out of five give a two-line error.
                    if (!_FirmwareUpgradeListVM.AddToQueue(csi, out errorMessage))
                    {
                        sb.AppendLine(errorMessage);
                    }
                }

                if (sb.Length > 0)
                {
                    // All rejections appear together in one error message once every object has
                    // been tried.
                    MessageServiceHelper.DefaultService.ShowError(sb.ToString());
                }

                // The dialog closes and the view switches to the queue whether or not any object
                // was rejected.
                Hide();

                //About to start the upload, it's time to switch to the upgrade queue tab
                ViewModelFactory.DefaultFactory.MainViewModelInstance.TreeView.SelectFirmwareUpgradeList();
            }
        }

        /// <summary>
        /// Determines whether it's okay to <see cref="AddToQueue"/>. The device is busy if the tree is refreshing and the user can't do anything.
        /// </summary>
        protected bool CanAddToQueue()
        {
            return !_IsBusy && !string.IsNullOrEmpty(_SelectedFilePath);
        }

        /// <summary>
        /// Brings up a dialog and allows the user to select a folder that contains the Upgrade Files.<br/>
        /// This function check for the Basepath Folder first <see cref="DaliHelper.GetBasePath"/>
        /// </summary>
        private void ShowSelectFolderDialog()
        {
            string defaultPath = GenerateFirmwareFolderPath();

            string filter = "Firmware Upgrade Files (*.bin)|*.bin";

            // The current path is passed as the starting selection and the generated folder as the
            // fallback, with only .bin files offered.
            FileSelectionResult result = FileSelectionServiceHelper.DefaultService.ShowExistingFileSelection(SelectedFilePath, defaultPath, filter);

            // A cancelled selection keeps the previous path and command state.
            if (result.SelectionSuccessful)
            {
                SelectedFilePath = result.SelectedPath;
                UpdateCommandsState();
            }
        }


        /// <summary>
        /// Generates the Firmware Path based on the BasePath
        /// </summary>
        /// <returns></returns>
        private string GenerateFirmwareFolderPath()
        {
            try
            {
                // A firmware folder under the base path is offered only when nothing is selected
                // yet; once a path is chosen, empty is returned so the dialog starts from that
                // file.
                return string.IsNullOrEmpty(SelectedFilePath) ? string.Format("{0}\\firmware", DaliHelper.GetBasePath()) : string.Empty;
            }
            catch (Exception)
            {
                // A failure while reading the base path gives an empty default instead of breaking
                // the file dialog.
                return string.Empty;
            }
        }
        
        #endregion
    }
}
