/*
 * Edits the device type entries of one controller and can copy them to other controllers. Setting
 * SelectedController loads that controller's entries into a change-tracking collection and asks
 * the point device settings dialog to reload its type list. Add, Edit and Delete change the
 * collection through that dialog or through a confirmation, and their enabled state is refreshed
 * when the selection or the list changes. StoreChanges writes modified, added and deleted entries
 * and then resets tracking; CancelChanges only resets it. Copy opens a multi-select dialog listing
 * the other controllers, whose apply action is whatever command a caller assigns to
 * ProceedCopyAndSyncCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Controls;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DeviceTypeSettingsViewModel : ViewModel<IDeviceTypeSettingsView>
    {
        /// <summary>
        /// Both child view models are created once in the constructor and reused for every copy,
        /// add and edit.
        /// </summary>
        private readonly ControllerSelectionViewModel _CopyDeviceControllerSelectionViewModel;
        private readonly PointDeviceSettingsViewModel _PointDeviceSettingsViewModel;

        private ControllerInfo _SelectedController;
        private IProgressStatus _CurrentProgressStatus;
        private PointDevice _SelectedPointDevice;
        /// <summary>
        /// Replaced by a new collection each time ReloadPointDeviceList runs, so change tracking
        /// always refers to the currently selected controller.
        /// </summary>
        private OnTheFlyCollection<PointDevice> _PointDevices;

        private ICommand _CopyCommand;
        private ICommand _AddCommand;
        private ICommand _EditCommand;
        private ICommand _DeleteCommand;
        private ICommand _ProceedCopyAndSyncCommand;

        [ImportingConstructor]
        public DeviceTypeSettingsViewModel(IDeviceTypeSettingsView view)
            : base(view)
        {
            _CopyDeviceControllerSelectionViewModel = ViewModelFactory.DefaultFactory.Get<ControllerSelectionViewModel>();
            _CopyDeviceControllerSelectionViewModel.Title = "Copy Device Types to other Controllers";
            _CopyDeviceControllerSelectionViewModel.ApplyText = "Copy";
            _CopyDeviceControllerSelectionViewModel.ActionText = "Copy?";
            _CopyDeviceControllerSelectionViewModel.Width = 530;
            _CopyDeviceControllerSelectionViewModel.Height = 300;
            _CopyDeviceControllerSelectionViewModel.HelpContextId = 21985;
            _CopyDeviceControllerSelectionViewModel.IsMultiSelection = true;

            _PointDeviceSettingsViewModel = ViewModelFactory.DefaultFactory.Get<PointDeviceSettingsViewModel>();

            // Commands are created in the constructor so they exist before any property is set or
            // bound.
            WireCommands();
        }

        #region Properties
        public PointDevice SelectedPointDevice
        {
            get
            {
                return this._SelectedPointDevice;
            }
            set
            {
                if (this._SelectedPointDevice != value)
                {
                    this._SelectedPointDevice = value;
                    RaisePropertyChanged(() => SelectedPointDevice);
                    // Edit and Delete depend on having a selection, so their CanExecute state is
                    // refreshed on every selection change.
                    UpdateCommandState();
                }
            }
        }

        public OnTheFlyCollection<PointDevice> PointDevices
        {
            get
            {
                return this._PointDevices;
            }
            set
            {
                if (this._PointDevices != value)
                {
                    this._PointDevices = value;
                    RaisePropertyChanged(() => PointDevices);
                }
            }
        }

        public ICommand CopyCommand
        {
            get { return _CopyCommand; }
            set
            {
                if (_CopyCommand != value)
                {
                    _CopyCommand = value;
                    RaisePropertyChanged(() => CopyCommand);
                }
            }
        }

        public ICommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                if (_AddCommand != value)
                {
                    _AddCommand = value;
                    RaisePropertyChanged(() => AddCommand);
                }
            }
        }

        public ICommand EditCommand
        {
            get { return _EditCommand; }
            set
            {
                if (_EditCommand != value)
                {
                    _EditCommand = value;
                    RaisePropertyChanged(() => EditCommand);
                }
            }
        }

        public ICommand DeleteCommand
        {
            get { return _DeleteCommand; }
            set
            {
                if (_DeleteCommand != value)
                {
                    _DeleteCommand = value;
                    RaisePropertyChanged(() => DeleteCommand);
                }
            }
        }

        public ICommand ProceedCopyAndSyncCommand
        {
            get { return _ProceedCopyAndSyncCommand; }
            set
            {
                if (_ProceedCopyAndSyncCommand != value)
                {
                    _ProceedCopyAndSyncCommand = value;
                    RaisePropertyChanged(() => ProceedCopyAndSyncCommand);

                    // Forwarded to the copy dialog's ApplyCommand, so its Copy button runs the
                    // command a caller supplies. Assigning null does not forward anything, so the
                    // dialog keeps its previous ApplyCommand.
                    if (_ProceedCopyAndSyncCommand != null && _CopyDeviceControllerSelectionViewModel != null)
                    {
                        _CopyDeviceControllerSelectionViewModel.ApplyCommand = _ProceedCopyAndSyncCommand;
                    }
                }
            }
        }

        public ControllerInfo SelectedController
        {
            get
            {
                return this._SelectedController;
            }
            set
            {
                if (this._SelectedController != value)
                {
                    this._SelectedController = value;
                    RaisePropertyChanged(() => SelectedController);
                    // Point devices are reloaded before the type list. Assigning the same
                    // controller does nothing. Assigning null leaves the old list in place,
                    // because ReloadPointDeviceList returns early.
                    ReloadPointDeviceList();
                    ReloadDeviceTypeList();
                }
            }
        }

        public IProgressStatus CurrentProgressStatus
        {
            get
            {
                return _CurrentProgressStatus;
            }
            set
            {
                if (this._CurrentProgressStatus != value)
                {
                    this._CurrentProgressStatus = value;
                    RaisePropertyChanged(() => CurrentProgressStatus);
                }
            }
        }

        /// <summary>
        /// Exposes the list shown in the copy dialog to whatever runs ProceedCopyAndSyncCommand; it
        /// is null only when the dialog view model is missing.
        /// </summary>
        public IList<NewObject<ControllerInfo>> ControllerSelection
        {
            get
            {
                if (_CopyDeviceControllerSelectionViewModel == null)
                {
                    return null;
                }
                else
                {
                    return _CopyDeviceControllerSelectionViewModel.ControllerSelection;
                }
            }
        }
        #endregion

        protected void WireCommands()
        {
            // Copy is created without a CanExecute delegate, so it is always enabled; Add depends
            // on the entry count and Edit and Delete on the selection.
            _AddCommand = new AppDelegateCommand(Add, IsMaxNotReached);
            _EditCommand = new AppDelegateCommand(Edit, IsAnySelected);
            _CopyCommand = new DelegateCommand(Copy);
            _DeleteCommand = new DelegateCommand(Delete, IsAnySelected);
        }

        protected void UpdateCommandState()
        {
            CommandHelper.RaiseCanExecuteChanged(_AddCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditCommand);
            CommandHelper.RaiseCanExecuteChanged(_DeleteCommand);
        }

        protected void ReloadPointDeviceList()
        {
            if (_SelectedController != null)
            {
                // Clearing the selection first keeps Edit and Delete disabled until an entry of
                // the new list is selected.
                SelectedPointDevice = null;
                IList<PointDevice> pointDevices = PointDevice.FindByController(_SelectedController.SiteId, _SelectedController.ControllerId);
                this.PointDevices = new OnTheFlyCollection<PointDevice>(pointDevices);
                // Refreshed again because Add's state depends on the new list's count.
                UpdateCommandState();
            }
        }

        public void ReloadDeviceTypeList()
        {
            if (_PointDeviceSettingsViewModel != null)
            {
                _PointDeviceSettingsViewModel.ReloadDeviceTypeList();
            }
        }

        protected bool IsMaxNotReached()
        {
            // Add stays enabled while fewer than 40 entries exist: 39 entries enable it, 40
            // disable it. With no collection loaded it is disabled.
            return _PointDevices != null && 40 > _PointDevices.Objects.Count;
        }

        protected bool IsAnySelected()
        {
            return _SelectedPointDevice != null;
        }

        protected void Copy()
        {
            // Any unsaved change in the collection blocks the copy with a warning until
            // StoreChanges has run.
            if (this._PointDevices != null && this._PointDevices.IsDirty)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Please save the device type changes before copying them into another controllers.");
                return;
            }

            if (_CopyDeviceControllerSelectionViewModel != null && this._SelectedController != null)
            {
                IList<NewObject<ControllerInfo>> viewModels = new List<NewObject<ControllerInfo>>();
                IList<ControllerInfo> controllers = ControllerInfo.FindAll();

                foreach (var controller in controllers)
                {
                    // The current controller and null entries are left out, so a controller is
                    // never offered as its own copy target.
                    if (controller != null && controller.ControllerId != this.SelectedController.ControllerId)
                    {
                        viewModels.Add(new NewObject<ControllerInfo>(controller));
                    }
                }

                _CopyDeviceControllerSelectionViewModel.ControllerSelection = viewModels;
                object owner = ViewModelFactory.DefaultFactory.MainView;
                _CopyDeviceControllerSelectionViewModel.ShowDialog(owner);
            }
        }

        protected void CancelCopy()
        {
            if (_CopyDeviceControllerSelectionViewModel != null)
            {
                _CopyDeviceControllerSelectionViewModel.Hide();
            }
        }


        protected void Add()
        {
            if (_PointDeviceSettingsViewModel != null)
            {
                // The new entry takes its site and controller ids from the selected controller, so
                // one must be set. It starts enabled, with zero type values and an empty
                // manufacturer.
                PointDevice pointDevice = new PointDevice {
                    SiteId = this._SelectedController.SiteId,
                    ControllerId = this._SelectedController.ControllerId,
                    Enabled = true,
                    DeviceType = 0,
                    Manufacturer = string.Empty,
                    ActuatorType = 0, LampType = 0, SavingsId = 0
                };
                _PointDeviceSettingsViewModel.EditedPointDevice = new DataModel<PointDevice>(pointDevice);

                object owner = ViewModelFactory.DefaultFactory.MainView;
                _PointDeviceSettingsViewModel.IsEditMode = false;
                _PointDeviceSettingsViewModel.ShowDialog(owner);

                // The entry joins the collection only after a successful dialog result; otherwise
                // the new PointDevice is discarded.
                if (_PointDeviceSettingsViewModel.ResultSuccess)
                {
                    _PointDevices.Objects.Add(pointDevice);
                }
            }
        }

        protected void Edit()
        {
            if (_PointDeviceSettingsViewModel != null)
            {
                // Unlike Add, nothing is added to the collection after the dialog closes, whatever
                // its result.
                _PointDeviceSettingsViewModel.EditedPointDevice = new DataModel<PointDevice>(this.SelectedPointDevice);

                object owner = ViewModelFactory.DefaultFactory.MainView;
                _PointDeviceSettingsViewModel.IsEditMode = true;
                _PointDeviceSettingsViewModel.ShowDialog(owner);
            }
        }

        protected void Delete()
        {
            if (this.SelectedPointDevice != null)
            {
                // Removal happens only after a Yes answer and only in the collection. The stored
                // record is not touched here; StoreChanges deletes the entries listed in
                // DeletedObjects.
                bool delete = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Are you sure you want to delete this Device Information ?");

                if (delete)
                {
                    this.PointDevices.Objects.Remove(this.SelectedPointDevice);
                }
            }
        }

        public bool IsDeviceTypeChanged
        {
            get { return _PointDevices.IsDirty; }
        }

        /// <summary>
        /// Saves in the order modified, then added, then deleted, and returns true when there is
        /// nothing to save. On the first exception the error is logged and false is returned before
        /// Reset, so the collection stays dirty. Entries saved before the failure are not undone
        /// here.
        /// </summary>
        public bool StoreChanges()
        {
            if (IsDeviceTypeChanged)
            {
                try
                {
                    IList<DataModel<PointDevice>> modifiedObjects = this._PointDevices.ModifiedObjects;
                    foreach (var modifiedObject in modifiedObjects)
                    {
                        modifiedObject.Save();
                    }

                    IList<PointDevice> addedObjects = this._PointDevices.AddedObjects;
                    foreach (var addedObject in addedObjects)
                    {
                        addedObject.Save();
                    }

                    IList<PointDevice> deletedObjects = this._PointDevices.DeletedObjects;
                    foreach (var deletedObject in deletedObjects)
                    {
                        deletedObject.Delete();
                    }

                    // Reset runs only after every save and delete has succeeded, clearing the
                    // tracking that IsDeviceTypeChanged reads.
                    this._PointDevices.Reset();
                }
                catch (Exception e)
                {
                    DaliLogger.Error("Error saving DeviceType(s).", e);
                    return false;
                }
            }

            return true;
        }

        public void CancelChanges()
        {
            // Only resets the collection; nothing is reloaded from storage here.
            this._PointDevices.Reset();
        }

        public void HideSelectionPrompt()
        {
            // Closes the copy dialog, with the same effect as CancelCopy.
            if (_CopyDeviceControllerSelectionViewModel != null)
            {
                _CopyDeviceControllerSelectionViewModel.Hide();
            }
        }
    }
}
