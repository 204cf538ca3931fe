/*
 * Backs a list of controllers shown for one site, level or address, and runs the actions that list
 * offers: editing settings, deleting, viewing devices, copying one controller's scheduling data
 * onto others, and switching trace on or off. Callers set ListType before Controllers, because
 * assigning Controllers derives the view key and the trace button texts from the list type and the
 * first listed controller. Selection reaches the view model two ways: SelectedController is bound
 * directly, and the multi-selection arrives through SelectedControllersChangedCommand into
 * SelectedControllers. Both feed the can-execute checks that UpdateCommandsState refreshes. Long
 * operations run on Task.Factory background tasks and report through the shared
 * CurrentProgressStatus. Trace messages go out over UDP, either as one broadcast or to each online
 * controller's address.
 */
namespace DaliBuilding.Applications.ViewModels
{
    #region namespaces

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Lorsalix.App.Common.Loggers;
    using Lorsalix.App.UI.WPF.Helper;
    using Dali.Common;
    using Dali.Common.CopyPaste;
    using Dali.Data;
    using Dali.Logic;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;
    using DaliBuilding.Applications.Views;

    #endregion

    /// <summary>
    /// Exported through MEF and built by the importing constructor, which receives the view that
    /// the base class ties to this view model.
    /// </summary>
    [Export]
    public class ControllerListViewModel : ActivatableViewModel<IControllerListView>, IHelpContextSensitiveViewModel
    {
        #region Fields
        /// <summary>
        /// The single current item from the view. It drives edit, copy and paste, and is kept apart
        /// from the multi-selection held in _SelectedControllers.
        /// </summary>
        private ControllerInfo _SelectedController;
        private ICommand _EditSettingCommand;
        private ICommand _DeleteCommand;
        private ICommand _SelectedControllersChangedCommand;
        private ICommand _ViewDeviceListCommand;
        private ICommand _CopyProjectCommand;
        private ICommand _PasteProjectCommand;
        private ICommand _CreateNewControllerCommand;
        private ICommand _TurnOnAllTraceCommand;
        private ICommand _TurnOffAllTraceCommand;
        private ICommand _TurnOnSelectedTraceCommand;
        private ICommand _TurnOffSelectedTraceCommand;
        private ICommand _LaunchTraceCommand;
        /// <summary>
        /// Decides whether the list covers a site, a level or an address. That choice picks the
        /// help id, the view key, the device query, the new-controller prompt, how AddController
        /// matches, and broadcast versus per-controller trace.
        /// </summary>
        private ControllerListType _ListType;
        /// <summary>
        /// Null until Controllers is assigned. Some readers check for null; others rely on the
        /// assignment having happened first.
        /// </summary>
        private AsyncObservableCollection<ControllerInfo> _Controllers;
        /// <summary>
        /// Created in the constructor and then filled in place by SelectionControllersChanged, so
        /// bindings to this same instance see every change.
        /// </summary>
        private AsyncObservableCollection<ControllerInfo> _SelectedControllers;
        /// <summary>
        /// Cleared whenever ListType changes.
        /// </summary>
        private CustomZone _SelectedCustomZone;
        private AccessImporter _AccessImporter;
        private string _TurnOnAllTraceText;
        private string _TurnOffAllTraceText;
        private string _TurnOnAllTraceTooltip;
        private string _TurnOffAllTraceTooltip;
        #endregion

        /// <summary>
        /// Occurs when a controller is removed.
        /// </summary>
        public event ControllerRemovedHandler ControllerRemoved;

        #region Ctor
        /// <summary>
        /// Creates the shared progress status and an empty selection collection up front, so the
        /// selection handler and can-execute checks can use them at once. Controllers stays null
        /// until it is assigned.
        /// </summary>
        [ImportingConstructor]
        public ControllerListViewModel(IControllerListView view)
            : base(view)
        {
            // Every background operation below reuses this one progress status and resets its
            // TaskTitle to its own label.
            CurrentProgressStatus = new ProgressStatus("Database");
            _SelectedControllers = new AsyncObservableCollection<ControllerInfo>();
            _AccessImporter = new AccessImporter();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Picks the help topic from the list type. Site gives 20826, Level gives 20574, and any
        /// other value, Address included, gives 21758.
        /// </summary>
        public int HelpContextId
        {
            get
            {
                return _ListType == ControllerListType.Site
                    ? 20826
                    : _ListType == ControllerListType.Level ? 20574 : 21758;
            }
        }

        #region Commands
        /// <summary>
        /// Each command property raises a change notification only when a different instance is
        /// assigned. WireCommands fills them all once, and the rest of the class reads the backing
        /// fields directly.
        /// </summary>
        public ICommand EditSettingCommand
        {
            get { return _EditSettingCommand; }
            set
            {
                if (_EditSettingCommand == value) return;

                _EditSettingCommand = value;
                RaisePropertyChanged(() => EditSettingCommand);
            }
        }

        public ICommand DeleteCommand
        {
            get { return _DeleteCommand; }
            set
            {
                if (_DeleteCommand == value) return;
                _DeleteCommand = value;
                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        public ICommand SelectedControllersChangedCommand
        {
            get { return _SelectedControllersChangedCommand; }
            set
            {
                if (_SelectedControllersChangedCommand == value) return;
                _SelectedControllersChangedCommand = value;
                RaisePropertyChanged(() => SelectedControllersChangedCommand);
            }
        }

        public ICommand ViewDeviceListCommand
        {
            get { return _ViewDeviceListCommand; }
            set
            {
                if (_ViewDeviceListCommand == value) return;
                _ViewDeviceListCommand = value;
                RaisePropertyChanged(() => ViewDeviceListCommand);
            }
        }

        public ICommand CopyProjectCommand
        {
            get { return _CopyProjectCommand; }
            set
            {
                if (_CopyProjectCommand == value) return;
                _CopyProjectCommand = value;
                RaisePropertyChanged(() => CopyProjectCommand);
            }
        }

        public ICommand PasteProjectCommand
        {
            get { return _PasteProjectCommand; }
            set
            {
                if (_PasteProjectCommand == value) return;
                _PasteProjectCommand = value;
                RaisePropertyChanged(() => PasteProjectCommand);
            }
        }

        public ICommand CreateNewControllerCommand
        {
            get { return _CreateNewControllerCommand; }
            set
            {
                if (_CreateNewControllerCommand == value) return;
                _CreateNewControllerCommand = value;
                RaisePropertyChanged(() => CreateNewControllerCommand);
            }
        }

        /// <summary>
        /// Same guarded-notification pattern as the properties above, written with a negated test
        /// and a block.
        /// </summary>
        public ICommand TurnOnAllTraceCommand
        {
            get { return _TurnOnAllTraceCommand; }
            set
            {
                if (_TurnOnAllTraceCommand != value)
                {
                    _TurnOnAllTraceCommand = value;
                    RaisePropertyChanged(() => TurnOnAllTraceCommand);
                }
            }
        }

        public ICommand TurnOffAllTraceCommand
        {
            get { return _TurnOffAllTraceCommand; }
            set
            {
                if (_TurnOffAllTraceCommand != value)
                {
                    _TurnOffAllTraceCommand = value;
                    RaisePropertyChanged(() => TurnOffAllTraceCommand);
                }
            }
        }

        public ICommand TurnOnSelectedTraceCommand
        {
            get { return _TurnOnSelectedTraceCommand; }
            set
            {
                if (_TurnOnSelectedTraceCommand != value)
                {
                    _TurnOnSelectedTraceCommand = value;
                    RaisePropertyChanged(() => TurnOnSelectedTraceCommand);
                }
            }
        }

        public ICommand TurnOffSelectedTraceCommand
        {
            get { return _TurnOffSelectedTraceCommand; }
            set
            {
                if (_TurnOffSelectedTraceCommand != value)
                {
                    _TurnOffSelectedTraceCommand = value;
                    RaisePropertyChanged(() => TurnOffSelectedTraceCommand);
                }
            }
        }

        public ICommand LaunchTraceCommand
        {
            get { return _LaunchTraceCommand; }
            set
            {
                if (_LaunchTraceCommand != value)
                {
                    _LaunchTraceCommand = value;
                    RaisePropertyChanged(() => LaunchTraceCommand);
                }
            }
        }

        #endregion

        /// <summary>
        /// Changing the type clears SelectedCustomZone, since a zone picked under the old scope is
        /// dropped. Set this before Controllers, whose setter reads _ListType to build ViewId and
        /// the trace texts.
        /// </summary>
        public ControllerListType ListType
        {
            get { return _ListType; }
            set
            {
                if (_ListType != value)
                {
                    _ListType = value;
                    RaisePropertyChanged(() => ListType);

                    SelectedCustomZone = null;
                }
            }
        }

        /// <summary>
        /// Assigning always raises the notification, even for the same instance. A non-null list
        /// regenerates ViewId and the trace captions from the current ListType. UpdateCommandsState
        /// runs for null too, so WireCommands must already have run or it dereferences null command
        /// fields.
        /// </summary>
        public AsyncObservableCollection<ControllerInfo> Controllers
        {
            get { return _Controllers; }
            set
            {
                _Controllers = value;
                RaisePropertyChanged(() => Controllers);
                if (_Controllers != null)
                {
                    GenerateViewId();
                    GenerateTraceCommandText();
                }
                UpdateCommandsState();
            }
        }

        /// <summary>
        /// A new current item refreshes every command's can-execute state. This is how Edit and
        /// Copy become enabled or disabled as the user moves through the list.
        /// </summary>
        public ControllerInfo SelectedController
        {
            get { return _SelectedController; }
            set
            {
                if (_SelectedController != value)
                {
                    _SelectedController = value;
                    RaisePropertyChanged(() => SelectedController);

                    UpdateCommandsState();
                }
            }
        }

        /// <summary>
        /// Gets and sets list of selected controllers.
        /// </summary>
        public AsyncObservableCollection<ControllerInfo> SelectedControllers
        {
            get { return _SelectedControllers; }
            set
            {
                // Replacing the instance notifies bindings but does not refresh command states.
                // The view's selection handler updates the existing instance instead of replacing
                // it.
                if (_SelectedControllers != value)
                {
                    _SelectedControllers = value;
                    RaisePropertyChanged(() => SelectedControllers);
                }
            }
        }

        /// <summary>
        /// Gets and sets CustomZone instance set by BUILDING tree view selection.
        /// </summary>
        public CustomZone SelectedCustomZone
        {
            get { return _SelectedCustomZone; }
            set
            {
                if (_SelectedCustomZone != value)
                {
                    _SelectedCustomZone = value;
                    RaisePropertyChanged(() => SelectedCustomZone);
                }
            }
        }

        /// <summary>
        /// Button captions and tooltips for the trace-all commands. GenerateTraceCommandText fills
        /// them whenever a non-null Controllers list is assigned.
        /// </summary>
        public string TurnOnAllTraceText
        {
            get { return _TurnOnAllTraceText; }
            set
            {
                if (_TurnOnAllTraceText != value)
                {
                    _TurnOnAllTraceText = value;
                    RaisePropertyChanged(() => TurnOnAllTraceText);
                }
            }
        }

        public string TurnOffAllTraceText
        {
            get { return _TurnOffAllTraceText; }
            set
            {
                if (_TurnOffAllTraceText != value)
                {
                    _TurnOffAllTraceText = value;
                    RaisePropertyChanged(() => TurnOffAllTraceText);
                }
            }
        }

        public string TurnOnAllTraceTooltip
        {
            get { return _TurnOnAllTraceTooltip; }
            set
            {
                if (_TurnOnAllTraceTooltip != value)
                {
                    _TurnOnAllTraceTooltip = value;
                    RaisePropertyChanged(() => TurnOnAllTraceTooltip);
                }
            }
        }

        public string TurnOffAllTraceTooltip
        {
            get
            {
                return _TurnOffAllTraceTooltip;
            }
            set
            {
                if (_TurnOffAllTraceTooltip != value)
                {
                    _TurnOffAllTraceTooltip = value;
                    RaisePropertyChanged(() => TurnOffAllTraceTooltip);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Commands built with a second delegate are enabled only while that delegate returns true.
        /// Edit needs a current item, and Copy needs exactly one selected item. Device list and
        /// trace-all need a non-empty list, and trace-selected needs a non-empty selection. Delete
        /// and Paste have no can-execute delegate and check their own preconditions; Create and
        /// Launch are always enabled.
        /// </summary>
        protected override void WireCommands()
        {
            EditSettingCommand = new DelegateCommand(EditControllerSettings, CanEditControllerSettings);
            DeleteCommand = new DelegateCommand(Delete);
            SelectedControllersChangedCommand = new DelegateCommand(SelectionControllersChanged);
            ViewDeviceListCommand = new DelegateCommand(ViewDeviceList, IsAnyController);
            CopyProjectCommand = new DelegateCommand(CopyProject, CanCopyProject);
            PasteProjectCommand = new DelegateCommand(PasteProject);
            CreateNewControllerCommand = new DelegateCommand(PromptToCreateNewController);
            TurnOnAllTraceCommand = new DelegateCommand(TurnOnAllTrace, IsAnyController);
            TurnOffAllTraceCommand = new DelegateCommand(TurnOffAllTrace, IsAnyController);
            TurnOnSelectedTraceCommand = new DelegateCommand(TurnOnSelectedTrace, IsAnyControllerSelected);
            TurnOffSelectedTraceCommand = new DelegateCommand(TurnOffSelectedTrace, IsAnyControllerSelected);
            LaunchTraceCommand = new DelegateCommand(LaunchTrace);
        }

        /// <summary>
        /// Executed by EditSettingCommand.
        /// </summary>
        private void EditControllerSettings()
        {
            // Without a current item nothing opens. The can-execute check already disables the
            // command in that case.
            if (SelectedController != null)
            {
                // New instance of controller. Fetch from database again 
                // so we don't edit the currently selected controller.
                ControllerInfo editController = ControllerInfo.FindById(SelectedController.ControllerId);

                // The settings view model receives both the freshly loaded copy to edit and the
                // displayed instance, with the database named as the sync source, and is then
                // activated.
                var cSettingsViewModel = ViewModelFactory.DefaultFactory.Get<ControllerSettingsViewModel>();
                cSettingsViewModel.BeginEditing(editController, SelectedController, SyncDataSource.Database);

                Activate(cSettingsViewModel, true);
            }
        }

        private bool CanEditControllerSettings()
        {
            return SelectedController != null;
        }

        /// <summary>
        /// Receives the view's selected items as an IList, and any other parameter type is ignored.
        /// Every item must be a ControllerInfo, or Cast throws while the list is built.
        /// </summary>
        private void SelectionControllersChanged(object param)
        {
            var args = param as System.Collections.IList;
            if (args != null)
            {
                // Items are copied to a list first. The shared collection is then cleared and
                // refilled, so the instance the view binds to stays the same.
                var selectedControllers = args.Cast<ControllerInfo>().ToList();

                _SelectedControllers.Clear();

                foreach (var itemm in selectedControllers)
                {
                    _SelectedControllers.Add(itemm);
                }

                // Copy needs exactly one selected item and the selected-trace commands need at
                // least one, so they are refreshed here. Edit depends on SelectedController and is
                // refreshed by that property's setter.
                _CopyProjectCommand.RaiseCanExecuteChanged();

                // Update Trace commands
                _TurnOnAllTraceCommand.RaiseCanExecuteChanged();
                _TurnOffAllTraceCommand.RaiseCanExecuteChanged();
                _TurnOnSelectedTraceCommand.RaiseCanExecuteChanged();
                _TurnOffSelectedTraceCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Executed by DeleteCommand.
        /// </summary>
        private void Delete()
        {
            // An empty selection does nothing, and no question is asked.
            if (_SelectedControllers != null && _SelectedControllers.Any())
            {
                // The selection is snapshotted before the question and the background task. Later
                // selection changes therefore alter neither the count shown nor which controllers
                // are deleted.
                var selectedControllers = _SelectedControllers.ToList();

                var deleteResult =
                    MessageServiceHelper.DefaultService.ShowYesNoQuestion(
                        string.Format("Are you sure you want to delete {0} controller(s) from the database?", selectedControllers.Count));

                if (!deleteResult)
                {
                    return;
                }

                // Deletion runs on a background task, while the confirmation above stays on the
                // calling thread.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ControllerInfo currentController = null;

                        CurrentProgressStatus.TaskTitle = "Database";
                        CurrentProgressStatus.StartProgressingAuto("Removing from database..");

                        var removedCount = 0;

                        for (var i = 0; i < selectedControllers.Count; i++)
                        {
                            currentController = selectedControllers[i];

                            // The status shows how many were removed before this one. For example,
                            // with three selected the first pass reads (0/3), and after two
                            // successes the last pass reads (2/3).
                            CurrentProgressStatus.Status = string.Format("Removing from database.. ({0}/{1} controller(s) removed)",
                                                                         removedCount, selectedControllers.Count());

                            // A controller whose Delete returns false stays in the list and in the
                            // communication service, and is not counted in removedCount.
                            if (currentController.Delete())
                            {
                                // Update this object collection.
                                _Controllers.Remove(currentController);
                                // Remove it from Communication service.
                                DaliCommServiceHelper.DefaultService.RemoveController(currentController.ControllerId);

                                // Trigger event to notify any subscriber.
                                if (i < selectedControllers.Count - 1) OnControllerRemoved(currentController);

                                removedCount++;
                            }
                        }

                        // Completes progress with the removal count, then raises ControllerRemoved
                        // for the last visited item, which the loop skips by its index test. With
                        // three selected, items 0 and 1 raise it inside the loop and item 2 raises
                        // it here.
                        CurrentProgressStatus.Complete(string.Format("{0} controller(s) successfully removed.", removedCount));

                        // Trigger event to notify any subscriber.
                        if (currentController != null) OnControllerRemoved(currentController);
                        // Refreshes command states, because the list may now be shorter or empty.
                        UpdateCommandsState();
                    }
                    catch (DaliException ex)
                    {
                        // A DaliException's message is shown in a box and left in the status as a
                        // warning. Any other exception is logged and shown only as a generic
                        // error, with an empty status.
                        CurrentProgressStatus.Complete(string.Empty);
                        MessageServiceHelper.DefaultService.ShowError(ex.Message);

                        CurrentProgressStatus.Complete(ex.Message, ActionStatus.Warning);
                    }
                    catch (Exception ex)
                    {
                        DaliLogger.Error("Error deleting Controller", ex);
                        MessageServiceHelper.DefaultService.ShowError("Unknown Error");
                        CurrentProgressStatus.Complete(string.Empty);
                    }
                });
            }
        }

        /// <summary>
        /// Executed by ViewDeviceListCommand.
        /// </summary>
        private void ViewDeviceList()
        {
            // Does nothing if the factory returns no device list view model.
            var deviceListVm = ViewModelFactory.DefaultFactory.Get<DeviceListViewModel>();
            if (deviceListVm != null)
            {
                var listPoint = RetrieveListOfDevices();

                // Puts the device list into multi-controller mode keyed by this view's ViewId,
                // with no single controller selected and fixed bus and line choices. It then loads
                // the devices for the current scope and activates the view.
                deviceListVm.UseMultiController(true, ViewId);
                deviceListVm.SelectedController = null;
                deviceListVm.Extended = true;
                deviceListVm.SelectedBus = DeviceBusType.Type2;
                deviceListVm.SelectedLine = DaliLine.LineN;
                deviceListVm.Devices = new AsyncObservableCollection<Point>(listPoint);
                deviceListVm.SelectedDevice = null;

                Activate(deviceListVm, true);
            }
        }

        /// <summary>
        /// Executed by CopyProjectCommand.
        /// </summary>
        private void CopyProject()
        {
            // Copy stores only the controller id as text, with the type tag "Controller".
            // PasteProject checks that tag before loading the id again from the database.
            if (CanCopyProject())
            {
                var copyInfo = new CopyPasteInfo
                                   {
                                       Id = _SelectedController.ControllerId.ToString(), 
                                       Type = "Controller"
                                   };
                CopyPasteHelper.DefaultService.Copy(copyInfo);
            }
        }

        private bool CanCopyProject()
        {
            // Requires exactly one item in the multi-selection as well as a current item, so the
            // copied id is unambiguous.
            return _SelectedController != null && _SelectedControllers.Count == 1;
        }

        /// <summary>
        /// Executed by PasteProjectCommand.
        /// </summary>
        private void PasteProject()
        {
            // When there is no current item, or the clipboard is empty, the empty-clipboard
            // warning is shown.
            if (_SelectedController != null && !CopyPasteHelper.DefaultService.IsClipboardEmpty())
            {
                var copyInfo = CopyPasteHelper.DefaultService.GetClipboard();

                if (copyInfo.Type == "Controller")
                {
                    // The stored id is parsed with Convert.ToInt32 and reloaded. A controller
                    // deleted after copying therefore ends in the not-found warning.
                    var sourceController = ControllerInfo.FindById(Convert.ToInt32(copyInfo.Id));
                    if (sourceController != null)
                    {
                        PasteToSelectedControllers(sourceController);
                    }
                    else
                    {
                        MessageServiceHelper.DefaultService.ShowWarning(
                            "Source object can not be found in the database");
                    }
                }
                else
                {
                    MessageServiceHelper.DefaultService.ShowWarning(
                        "Clipboard stores different type of object");
                }
            }
            else
            {
                MessageServiceHelper.DefaultService.ShowWarning("Clipboard is empty");
            }
        }

        private void PasteToSelectedControllers(ControllerInfo source)
        {
            // Paste targets every item in the multi-selection, not only the current item, after
            // one confirmation for all of them.
            var asked = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Are you sure you want to paste the base project?");
            if (!asked)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                var warningHistory = new StringBuilder();
                // The targets are snapshotted for the loop, while the emptiness check and the
                // increment below read the live selection.
                var targetControllers = _SelectedControllers.ToList();
                if (source != null && _SelectedControllers.Any())
                {
                    CurrentProgressStatus.TaskTitle = "Copy Base Project";
                    CurrentProgressStatus.StartProgressing("Starting..", 0, 0);
                    var currentProgress = 0;
                    // Progress is in percent and truncated at each step. With three targets the
                    // increment is 33.33, so the bar reads 33, 66 and then 99, not 100.
                    var progressIncrement = (double)100 / _SelectedControllers.Count;

                    foreach (var destination in targetControllers)
                    {
                        currentProgress = (int)(currentProgress + progressIncrement);
                        CurrentProgressStatus.Update(string.Format("Copying to 'CTRL:{0}'..", destination.ControllerId), currentProgress);
                        var operationWarning = string.Empty;
                        // Each destination is pasted on its own. A failure yields a warning
                        // string, and the loop goes on to the next target.
                        PasteController(source, destination, out operationWarning);
                        if (!string.IsNullOrEmpty(operationWarning))
                        {
                            warningHistory.AppendLine(operationWarning);
                        }
                    }

                    CurrentProgressStatus.TaskTitle = string.Empty;
                    // Any collected warning turns the completion into a warning, shown both in the
                    // status and in a message box. Otherwise a success message appears in both
                    // places.
                    if (warningHistory.Length > 0)
                    {
                        var completeMessage = string.Format("Paste completed with the following warning: {0}{0}{1}",
                                                            Environment.NewLine, warningHistory);
                        CurrentProgressStatus.Complete(completeMessage, ActionStatus.Warning);
                        MessageServiceHelper.DefaultService.ShowWarning(completeMessage);
                    }
                    else
                    {
                        var completeMessage = "Paste successfully completed.";
                        CurrentProgressStatus.Complete(completeMessage);
                        MessageServiceHelper.DefaultService.ShowMessage(completeMessage);
                    }
                }
            });
        }

        /// <summary>
        /// Replaces the destination's sequences, timers, holidays and profiles with copies of the
        /// source's. Existing items are deleted first. Each source item is then copied into a new
        /// object, which is attached to the destination by setting its site and controller ids
        /// before saving. Any exception is logged and turned into warningMessage, and steps already
        /// completed before it remain in the database.
        /// </summary>
        private void PasteController(ControllerInfo source, ControllerInfo destination, out string warningMessage)
        {
            warningMessage = string.Empty;
            try
            {
                // Delete all first.
                foreach (var sequence in destination.Sequences)
                {
                    sequence.Delete();
                }
                foreach (var timer in destination.Timers)
                {
                    timer.Delete();
                }
                foreach (var holiday in destination.Holidays)
                {
                    holiday.Delete();
                }
                foreach (var profile in destination.Profiles)
                {
                    profile.Delete();
                }

                // Copy all new data with new ID.
                // Sequences
                foreach (var srcSeq in source.Sequences)
                {
                    // SiteId and ControllerId are assigned after the copy, so they replace
                    // whatever values the copier brought over from the source item.
                    var seq = new Sequence();
                    DataCopierService.DefaultService.Copy(srcSeq, seq);
                    seq.SiteId = destination.SiteId;
                    seq.ControllerId = destination.ControllerId;
                    seq.Save();
                }

                // Timers
                foreach (var srcTimer in source.Timers)
                {
                    var timer = new Timer();
                    DataCopierService.DefaultService.Copy(srcTimer, timer);
                    timer.SiteId = destination.SiteId;
                    timer.ControllerId = destination.ControllerId;
                    timer.Save();
                }

                // Holidays
                foreach (var srcHoliday in source.Holidays)
                {
                    var holiday = new Holiday();
                    DataCopierService.DefaultService.Copy(srcHoliday, holiday);
                    holiday.SiteId = destination.SiteId;
                    holiday.ControllerId = destination.ControllerId;
                    holiday.Save();
                }

                // Profiles
                foreach (var srcProfile in source.Profiles)
                {
                    var profile = new Profile();
                    DataCopierService.DefaultService.Copy(srcProfile, profile);
                    profile.SiteId = destination.SiteId;
                    profile.ControllerId = destination.ControllerId;
                    profile.Save();
                }

                // Refresh tree view.
                var parentTreeView = ViewModelFactory.DefaultFactory.MainViewModelInstance.TreeView;
                // Removing and re-adding the destination makes the building tree rebuild that
                // controller's node from the newly saved data.
                parentTreeView.RemoveController(destination);
                parentTreeView.AddController(destination);
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Fail to paste Controller.", ex);
                warningMessage = string.Format("Fail to paste to 'CTRL{0}'.", destination.ControllerId);
            }
        }

        /// <summary>
        /// Retrieve list of devices based on current selection.
        /// </summary>
        /// <returns></returns>
        private IList<Point> RetrieveListOfDevices()
        {
            // Only controllers with a building level count, and the first of them supplies the
            // site, level and address used by the query for the current list type. With none, an
            // empty list is returned. A list type outside the three cases leaves the result null.
            IList<Point> listPoint = null;

            var controllers = _Controllers.Where(c => c.BuildingLevel.HasValue).ToList();
            if (controllers.Any())
            {
                var firstController = controllers.First();
                if (firstController != null)
                {
                    switch (_ListType)
                    {
                        case ControllerListType.Site:
                            listPoint = Point.FindBySiteId(firstController.SiteId);
                            break;
                        case ControllerListType.Level:
                            listPoint = Point.FindByBuildingLevel(firstController.SiteId, firstController.BuildingLevel.Value);
                            break;
                        case ControllerListType.Address:
                            listPoint = Point.FindByAddress(firstController.SiteId, firstController.BuildingLevel.Value, firstController.Address);
                            break;
                    }
                }
            }
            else
            {
                listPoint = new List<Point>();
            }

            return listPoint;
        }

        /// <summary>
        /// Raise ControllerRemoved event to notify any subscriber.
        /// </summary>
        /// <param name="newController"></param>
        private void OnControllerRemoved(ControllerInfo newController)
        {
            // Subscriber exceptions are logged and swallowed, so a failing handler cannot stop the
            // delete loop that raises the event.
            try
            {
                if (ControllerRemoved != null)
                {
                    ControllerRemoved(newController);
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on OnControllerRemoved()", ex);
            }
        }

        /// <summary>
        /// Uses the first listed controller to pre-fill the new controller's site, and for Level
        /// and Address also its ActualBuildingLevel and address. With no listed controller, the
        /// prompt opens without values. With no main view model, nothing happens.
        /// </summary>
        private void PromptToCreateNewController()
        {
            var main = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            if (main != null)
            {
                var firstCtrlInfo = _Controllers != null && _Controllers.Any() ? _Controllers.First() : null;
                if (firstCtrlInfo != null)
                {
                    switch (_ListType)
                    {
                        case ControllerListType.Site:
                            main.PromptToCreateNewController(firstCtrlInfo.SiteId);
                            break;
                        case ControllerListType.Level:
                            main.PromptToCreateNewController(firstCtrlInfo.SiteId, firstCtrlInfo.ActualBuildingLevel);
                            break;
                        case ControllerListType.Address:
                            main.PromptToCreateNewController(firstCtrlInfo.SiteId, firstCtrlInfo.ActualBuildingLevel, 
                                firstCtrlInfo.Address);
                            break;
                    }
                }
                else
                {
                    main.PromptToCreateNewController();
                }
            }
        }

        /// <summary>
        /// Update commands state to whether can be enabled/disabled at the moment.
        /// </summary>
        private void UpdateCommandsState()
        {
            // Dereferences every command field, so it must not run before WireCommands. It makes
            // the view re-query each can-execute delegate after the list or current item changes.
            _EditSettingCommand.RaiseCanExecuteChanged();
            _CopyProjectCommand.RaiseCanExecuteChanged();
            _PasteProjectCommand.RaiseCanExecuteChanged();
            _ViewDeviceListCommand.RaiseCanExecuteChanged();

            // Update Trace commands
            _TurnOnAllTraceCommand.RaiseCanExecuteChanged();
            _TurnOffAllTraceCommand.RaiseCanExecuteChanged();
            _TurnOnSelectedTraceCommand.RaiseCanExecuteChanged();
            _TurnOffSelectedTraceCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Builds this list's view key from the first controller, through the Site, Level or
        /// Address tree item's GenerateKey. An empty or null list keeps the previous ViewId. Level
        /// and Address expect the first controller to have a building level, since Nullable.Value
        /// throws otherwise.
        /// </summary>
        protected void GenerateViewId()
        {
            if (Controllers == null || !Controllers.Any())
            {
                return;
            }

            var controller = Controllers.First();
            switch (_ListType)
            {
                case ControllerListType.Site:
                    ViewId = SiteTreeViewItem.GenerateKey(controller.SiteId);
                    break;
                case ControllerListType.Level:
                    ViewId = LevelTreeViewItem.GenerateKey(controller.SiteId, controller.BuildingLevel.Value);
                    break;
                case ControllerListType.Address:
                    ViewId = AddressTreeViewItem.GenerateKey(controller.SiteId, controller.BuildingLevel.Value, controller.AddressDescription);
                    break;
            }
        }

        /// <summary>
        /// Site lists use a broadcast, so their captions read "Broadcast ON" and "Broadcast OFF"
        /// with tooltips ending "(by broadcast)". Address lists read "All Controller(s) ON" with
        /// "(current location only)". Level and any other type get "(current level only)". Errors
        /// are logged and the old texts kept.
        /// </summary>
        private void GenerateTraceCommandText()
        {
            try
            {
                var isBroadcast = _ListType == ControllerListType.Site;
                var genericDescription = isBroadcast ? "Broadcast" : "All Controller(s)";
                var genericTooltip = isBroadcast ? "(by broadcast)" : string.Format("(current {0} only)",
                    _ListType == ControllerListType.Address ? "location" : "level");

                TurnOnAllTraceText = string.Format("{0} ON", genericDescription);
                TurnOffAllTraceText = string.Format("{0} OFF", genericDescription);

                TurnOnAllTraceTooltip = string.Format("Turn ON trace functionality on all controllers {0}", genericTooltip);
                TurnOffAllTraceTooltip = string.Format("Turn OFF trace functionality on all controllers {0}", genericTooltip);
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error(string.Format("Fail to generate trace command description for {0}.",
                    _ListType), ex);
            }
        }

        /// <summary>
        /// Add a new controller to existing collection if it is owned by this view model.
        /// </summary>
        /// <param name="addedController"></param>
        public void AddController(ControllerInfo addedController)
        {
            // Membership is judged against the first listed controller. Site compares site ids,
            // Level also compares building levels, and Address also compares addresses. A null or
            // empty list never accepts a controller, and duplicates are not checked.
            if (_Controllers != null && _Controllers.Any())
            {
                var shouldAdd = false;
                var firstController = _Controllers.First();
                switch (_ListType)
                {
                    case ControllerListType.Site:
                        shouldAdd = firstController.SiteId == addedController.SiteId;
                        break;
                    case ControllerListType.Level:
                        shouldAdd = firstController.SiteId == addedController.SiteId &&
                                    firstController.BuildingLevel == addedController.BuildingLevel;
                        break;
                    case ControllerListType.Address:
                        shouldAdd = firstController.SiteId == addedController.SiteId &&
                                    firstController.BuildingLevel == addedController.BuildingLevel &&
                                    firstController.Address == addedController.Address;
                        break;
                }

                if (shouldAdd)
                {
                    _Controllers.Add(addedController);
                }
            }
        }

        /// <summary>
        /// Clear all current controllers.
        /// </summary>
        public void ClearAllController()
        {
            // Clears in place, without raising a Controllers change or refreshing command states.
            if (_Controllers != null)
            {
                _Controllers.Clear();
            }
        }

        /// <summary>
        /// Check whether there's any controller listed in this view.
        /// </summary>
        /// <returns></returns>
        protected bool IsAnyController()
        {
            // Serves as the can-execute check for the device list and both trace-all commands.
            return _Controllers != null && _Controllers.Any();
        }

        /// <summary>
        /// Check whether there's any controller selected.
        /// </summary>
        /// <returns></returns>
        protected bool IsAnyControllerSelected()
        {
            // Serves as the can-execute check for the two selected-trace commands.
            return _SelectedControllers != null && _SelectedControllers.Any();
        }

        /// <summary>
        /// A Site list sends one broadcast, then records trace as on for every listed controller,
        /// offline ones included. Other list types send to each online controller through
        /// MultiToggleTrace, which saves each status itself.
        /// </summary>
        private void TurnOnAllTrace()
        {
            try
            {
                if (_ListType == ControllerListType.Site)
                {
                    AppLoggerService.DefaultService.Debug("Turning ON Trace to Broadcast..");
                    ToggleTrace(true);
                    // A broadcast will enable trace in all controllers.
                    SaveTraceStatusForControllers(_Controllers, true);
                }
                else
                {
                    AppLoggerService.DefaultService.Debug(string.Format("Turning ON Trace to a '{0}'..", _ListType));
                    MultiToggleTrace(_Controllers, true);
                    // MultiToggle takes care of saving status to database.
                }
                // For non-site lists, MultiToggleTrace returns as soon as its task starts, so that
                // task later reports its own completion after this message.
                CurrentProgressStatus.Complete("Toggle trace completed.");
            }
            catch (Exception ex)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Fail to toggle all trace.");
                AppLoggerService.DefaultService.Error("Fail to toggle all trace.", ex);
                CurrentProgressStatus.Complete("Fail to toggle all trace.", ActionStatus.Error);
            }
        }

        /// <summary>
        /// Same flow as TurnOnAllTrace, sending and saving trace off instead.
        /// </summary>
        private void TurnOffAllTrace()
        {
            try
            {
                if (_ListType == ControllerListType.Site)
                {
                    AppLoggerService.DefaultService.Debug("Turning OFF Trace to Broadcast..");
                    ToggleTrace(false);
                    // A broadcast will turn off trace in all controllers.
                    SaveTraceStatusForControllers(_Controllers, false);
                }
                else
                {
                    AppLoggerService.DefaultService.Debug(string.Format("Turning OFF Trace to a {0}..", _ListType));
                    MultiToggleTrace(_Controllers, false);
                    // MultiToggle takes care of saving status to database.
                }
                CurrentProgressStatus.Complete("Toggle trace completed.");
            }
            catch (Exception ex)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Fail to toggle all trace.");
                AppLoggerService.DefaultService.Error("Fail to toggle all trace.", ex);
                CurrentProgressStatus.Complete("Fail to toggle all trace.", ActionStatus.Error);
            }
        }

        /// <summary>
        /// Refuses only when every selected controller is offline. A mixed selection goes ahead,
        /// and MultiToggleTrace skips the offline ones.
        /// </summary>
        private void TurnOnSelectedTrace()
        {
            try
            {
                var source = _SelectedControllers;
                if (source != null && source.Any())
                {
                    if (source.All(ctrl => ctrl.IsOffline))
                    {
                        MessageServiceHelper.DefaultService.ShowWarning("Unable to toggle trace on OFFLINE controller.");
                    }
                    else
                    {
                        AppLoggerService.DefaultService.Debug(string.Format("Turning ON Trace to {0} controller(s)..", source.Count));
                        MultiToggleTrace(source, true);
                        // MultiToggle takes care of saving status to database.
                    }
                }
            }
            catch (Exception ex)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Fail to turn ON selected trace.");
                AppLoggerService.DefaultService.Error("Fail to turn ON selected trace.", ex);
            }
        }

        /// <summary>
        /// Same rules as TurnOnSelectedTrace, switching trace off instead.
        /// </summary>
        private void TurnOffSelectedTrace()
        {
            try
            {
                var source = _SelectedControllers;
                if (source != null && source.Any())
                {
                    if (source.All(ctrl => ctrl.IsOffline))
                    {
                        MessageServiceHelper.DefaultService.ShowWarning("Unable to toggle trace on OFFLINE controller.");
                    }
                    else
                    {
                        AppLoggerService.DefaultService.Debug(string.Format("Turning OFF Trace to {0} controller(s)..", source.Count));
                        MultiToggleTrace(source, false);
                        // MultiToggle takes care of saving status to database.
                    }
                }
            }
            catch (Exception ex)
            {
                MessageServiceHelper.DefaultService.ShowWarning("Fail to turn OFF selected trace.");
                AppLoggerService.DefaultService.Error("Fail to turn OFF selected trace.", ex);
            }
        }

        /// <summary>
        /// Sends per-controller trace messages on a background task and returns once the task has
        /// started. Inside the task, the captured list is narrowed to online controllers, and
        /// progress runs from zero to that count. Each controller gets a targeted message followed
        /// by a saved trace status. A null or empty list does nothing.
        /// </summary>
        private void MultiToggleTrace(IList<ControllerInfo> controllers, bool isTraceOn)
        {
            if (controllers != null && controllers.Any())
            {
                try
                {
                    Task.Factory.StartNew(() =>
                    {
                        // Picks up online controllers.
                        controllers = controllers.Where(ctrl => !ctrl.IsOffline).ToList();

                        CurrentProgressStatus.TaskTitle = "Trace";
                        // The progress maximum is the online count. For example, five listed with
                        // two offline advances three steps.
                        CurrentProgressStatus.StartProgressing("Starting..", 0, controllers.Count);

                        foreach (var controller in controllers)
                        {
                            AppLoggerService.DefaultService.Debug(
                                string.Format("Sending toggle trace '{0}' to '{1}/{2}..", isTraceOn, controller.ControllerId,
                                              controller.IPAddress));
                            CurrentProgressStatus.Status = string.Format("Toggle trace on 'CTRL:{0:000}/{1}'", controller.ControllerId,
                                                                         controller.IPAddress);
                            // Each message goes to this controller's own IP address, and its
                            // status is saved straight after the send, one controller at a time.
                            ToggleTrace(isTraceOn, controller.ControllerId, controller.IPAddress);

                            // Save status to database.
                            SaveTraceStatus(controller, isTraceOn);

                            CurrentProgressStatus.UpdateAndAdvance(string.Empty);
                        }

                        CurrentProgressStatus.Complete("Toggle Trace completed.");
                    });
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error("Toggle Trace failed.", ex);
                    CurrentProgressStatus.Complete("Toggle Trace failed.", ActionStatus.Error);
                    MessageServiceHelper.DefaultService.ShowError("Toggle Trace failed.");
                }
            }
        }

        /// <summary>
        /// Formats one message from the target id, padded to three digits, and a 1 or 0 digit for
        /// on or off. A null target becomes 000 and is sent without an address; otherwise the
        /// message goes to ipAddress. For example, target 12 switched on gives "$012001004003100*".
        /// </summary>
        private void ToggleTrace(bool isTraceOn, int? targetId = null, string ipAddress = "")
        {
            var format = "${0:000}001004003{1:0}00*";
            var msg = string.Format(format, targetId ?? 0, isTraceOn ? 1 : 0);

            if (targetId == null)
            {
                DaliUDP.Send(msg);
            }
            else
            {
                DaliUDP.Send(msg, ipAddress);
            }
        }

        /// <summary>
        /// Starts the trace utility from a path relative to the working directory and does not wait
        /// for it to finish. Process.Start throws Win32Exception when the file cannot be started,
        /// and that case is reported as the executable not being found. Other exceptions are logged
        /// and shown as a start failure.
        /// </summary>
        private void LaunchTrace()
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = @"utilities/DCBMTrace.exe"
                };
                var process = new Process { StartInfo = startInfo };
                process.Start();
            }
            catch (System.ComponentModel.Win32Exception)
            {
                MessageServiceHelper.DefaultService.ShowError("DCBMTrace.exe is not found.");
            }
            catch (Exception)
            {
                AppLoggerService.DefaultService.Error("Fail to start dcbmtrace.exe");
                MessageServiceHelper.DefaultService.ShowError("Fail to start dcbmtrace.exe");
            }
        }

        /// <summary>
        /// Save trace status to all controllers in database.
        /// </summary>
        /// <param name="controllers"></param>
        /// <param name="newTraceStatus"></param>
        private void SaveTraceStatusForControllers(IList<ControllerInfo> controllers, bool newTraceStatus)
        {
            // A null list is ignored. Each controller is saved separately, so one failed save does
            // not stop the rest.
            if (controllers != null)
            {
                foreach (var controller in controllers)
                {
                    SaveTraceStatus(controller, newTraceStatus);
                }
            }
        }

        /// <summary>
        /// Save trace status to a single controller in database.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="newTraceStatus"></param>
        private void SaveTraceStatus(ControllerInfo controller, bool newTraceStatus)
        {
            // Errors are logged and swallowed. The in-memory TraceStatus keeps its new value even
            // when Save fails.
            if (controller != null)
            {
                try
                {
                    AppLoggerService.DefaultService.Debug(
                        string.Format("Updating trace status of Controller '{0}' in database..", controller.ControllerId));
                    controller.TraceStatus = newTraceStatus ? ControllerInfoTraceStatus.On : ControllerInfoTraceStatus.Off;
                    controller.Save();
                }
                catch (Exception ex)
                {
                    AppLoggerService.DefaultService.Error(string.Format(
                        "Failed to update trace status in database. Controller Id: {0}.", controller.ControllerId), ex);
                }
            }
        }
        #endregion
    }
}
