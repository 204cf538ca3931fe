/*
 * Shows a controller's inputs and outputs, keeps their on/off status current, and lets the user
 * switch outputs, edit settings, set locations and find the groups an item belongs to. UpdateIO
 * fills two views of the same objects: a flat list that RefreshStatus walks to write status, and a
 * composite collection the view binds to. Activation starts a background status poll and
 * deactivation stops it. Switching an output runs on a thread-pool task, sends the command, then
 * refreshes status at once. Command availability is recomputed whenever the single selection or
 * the multi-selection changes.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Lorsalix.App.UI.WPF.Helper;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;
    using DaliBuilding.Applications.Views;
    using Dali.Data;
    using Dali.Common;
    using Dali.LineControllerPrime;
    using System.Collections.ObjectModel;
    using System.Windows.Data;
    using System.Windows.Threading;

    [Export]
    public class IOListViewModel : CommsActivatableViewModel<IIOListView>
    {
        #region Properties
        /// <summary>
        /// Re-entry guard for RefreshStatus; the poll and the refresh that follows an output switch
        /// can call it concurrently, and an overlapping call returns at once.
        /// </summary>
        private bool _IsRefreshingStatus;
        /// <summary>
        /// Flat list of every Input followed by every Output, rebuilt by UpdateIO; RefreshStatus
        /// iterates it to write status values.
        /// </summary>
        private AsyncObservableCollection<INotifyPropertyChanged> _IOs;
        /// <summary>
        /// Every item currently selected in the view, copied in by SelectionItemsChanged;
        /// SetLocation applies a location to all of them, while SelectedIO is the single focused
        /// item.
        /// </summary>
        private AsyncObservableCollection<INotifyPropertyChanged> _SelectedIOs;
        private IData _SelectedIO;
        private RepetitiveTask _StatusRefreshTask;
        private ICommand _SetLocationCommand;
        private ICommand _EditSettingCommand;
        private ICommand _SelectedItemsChangedCommand;
        private ICommand _FindGroupsCommand;
        private ICommand _SetOutputOnCommand;
        private ICommand _SetOutputOffCommand;
        /// <summary>
        /// Bound by the view; it holds one container for the inputs and one for the outputs. These
        /// are the same objects as in _IOs, so status written there shows up in the view.
        /// </summary>
        private CompositeCollection _InputsOutputs = new CompositeCollection();

        readonly MainViewModel _MainViewModel;
        readonly GroupSettingsViewModel _GroupSettingsViewModel;
        readonly GroupAvailableViewModel _GroupAvailableViewModel;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public IOListViewModel(IIOListView view)
            : base(view)
        {
            // The poll calls RefreshStatus and is not started here; PreActivate starts it and
            // PreDeactivate stops it.
            _StatusRefreshTask = new RepetitiveTask(RefreshStatus, 5000, false);
            _SelectedIOs = new AsyncObservableCollection<INotifyPropertyChanged>();
            // Peer view models are fetched once from the shared factory and reused by FindGroups.
            _MainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            _GroupSettingsViewModel = ViewModelFactory.DefaultFactory.Get<GroupSettingsViewModel>();
            _GroupAvailableViewModel = ViewModelFactory.DefaultFactory.Get<GroupAvailableViewModel>();
        }
        #endregion

        #region MainMenu Control Command Properties
        public override int HelpContextId
        {
            get { return 20559; }
        }

        public ICommand EditSettingCommand
        {
            get { return _EditSettingCommand; }
            set
            {
                if (_EditSettingCommand != value)
                {
                    _EditSettingCommand = value;
                    RaisePropertyChanged(() => EditSettingCommand);
                }
            }
        }

        public ICommand SetLocationCommand
        {
            get { return _SetLocationCommand; }
            set
            {
                if (_SetLocationCommand != value)
                {
                    _SetLocationCommand = value;
                    RaisePropertyChanged(() => SetLocationCommand);
                }
            }
        }

        public ICommand SelectedItemsChangedCommand
        {
            get { return _SelectedItemsChangedCommand; }
            set
            {
                if (_SelectedItemsChangedCommand != value)
                {
                    _SelectedItemsChangedCommand = value;
                    RaisePropertyChanged(() => SelectedItemsChangedCommand);
                }
            }
        }

        public ICommand FindGroupsCommand
        {
            get { return _FindGroupsCommand; }
            set
            {
                if (_FindGroupsCommand != value)
                {
                    _FindGroupsCommand = value;
                    RaisePropertyChanged(() => FindGroupsCommand);
                }
            }
        }

        public ICommand SetOutputOnCommand
        {
            get { return _SetOutputOnCommand; }
            set
            {
                if (_SetOutputOnCommand != value)
                {
                    _SetOutputOnCommand = value;
                    RaisePropertyChanged(() => SetOutputOnCommand);
                }
            }
        }

        public ICommand SetOutputOffCommand
        {
            get { return _SetOutputOffCommand; }
            set
            {
                if (_SetOutputOffCommand != value)
                {
                    _SetOutputOffCommand = value;
                    RaisePropertyChanged(() => SetOutputOffCommand);
                }
            }
        }
        #endregion

        #region view's data binding properties
        public CompositeCollection InputsOutputs
        {
            get { return _InputsOutputs; }
            set
            {
                if (_InputsOutputs != value)
                {
                    _InputsOutputs = value;
                    RaisePropertyChanged(() => InputsOutputs);
                }
            }
        }

        public AsyncObservableCollection<INotifyPropertyChanged> IOs
        {
            get { return _IOs; }
            set
            {
                if (_IOs != value)
                {
                    _IOs = value;
                    RaisePropertyChanged(() => IOs);
                }
            }
        }

        public IData SelectedIO
        {
            get { return _SelectedIO; }
            set
            {
                if (_SelectedIO != value)
                {
                    // Changing the focused item changes which commands can run, so their
                    // CanExecute is re-raised below.
                    _SelectedIO = value;
                    RaisePropertyChanged(() => SelectedIO);

                    UpdateCommandsState();
                }
            }
        }
        #endregion

        #region public functions
        public void UpdateIO(IList<Input> inputs, IList<Output> outputs)
        {
            // The field is assigned directly, so no change notification for IOs is raised; the
            // view sees the new data through InputsOutputs. A null inputs or outputs list throws
            // in ToList.
            _IOs = new AsyncObservableCollection<INotifyPropertyChanged>();
            inputs.ToList().ForEach(_IOs.Add);
            outputs.ToList().ForEach(_IOs.Add);
            CollectionContainer inputCollection = new CollectionContainer();
            inputCollection.Collection = inputs;
            CollectionContainer outputCollection = new CollectionContainer();
            outputCollection.Collection = outputs;
            // The composite is cleared and refilled in place rather than replaced, so an existing
            // binding to InputsOutputs keeps working. Inputs are added before outputs, which fixes
            // their display order.
            _InputsOutputs.Clear();
            _InputsOutputs.Add(inputCollection);
            _InputsOutputs.Add(outputCollection);

            if (_SelectedController != null)
            {
                // For example, a controller whose IdentificationId is 7 gives the ViewId
                // "7/ALLIOS". If no controller is selected, ViewId keeps its previous value.
                ViewId = string.Format("{0}/ALLIOS", _SelectedController.IdentificationId);
            }
        }
        #endregion

        #region collection helpers
        /// <summary>
        /// Commands are stored in their fields without raising change notifications, so they must
        /// be wired before the view reads them. Set-location and edit-settings share one predicate,
        /// and so do the two output switches.
        /// </summary>
        protected override void WireCommands()
        {
            _SetLocationCommand = new DelegateCommand(() =>
            {
                this.SetLocation();
            }, CanEditIOSettings);
            _EditSettingCommand = new DelegateCommand(() =>
            {
                this.EditIOSettings();
            }, CanEditIOSettings);
            _SelectedItemsChangedCommand = new DelegateCommand((a) =>
            {
                this.SelectionItemsChanged(a);
            });
            _FindGroupsCommand = new DelegateCommand(() =>
            {
                FindGroups();
            });
            _SetOutputOnCommand = new DelegateCommand(() =>
                {
                    this.SetOutputOn();
                }, CanSetOutput);
            _SetOutputOffCommand = new DelegateCommand(() =>
                {
                    this.SetOutputOff();
                }, CanSetOutput);
        }

        /// <summary>
        /// Re-queries CanExecute for every command that depends on the selection or on the
        /// connection. It is called from the SelectedIO setter and from SelectionItemsChanged.
        /// </summary>
        private void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_SetLocationCommand);
            CommandHelper.RaiseCanExecuteChanged(_EditSettingCommand);
            CommandHelper.RaiseCanExecuteChanged(_SetOutputOnCommand);
            CommandHelper.RaiseCanExecuteChanged(_SetOutputOffCommand);
        }

        /// <summary>
        /// Opens the settings screen that matches the focused item's concrete type. Each screen
        /// gets the current controller and a DataModel wrapping the item. Anything other than Input
        /// or Output does nothing.
        /// </summary>
        private void EditIOSettings()
        {
            if (SelectedIO != null)
            {
                if (SelectedIO is Input)
                {
                    InputSettingsViewModel inputSettingsViewModel = ViewModelFactory.DefaultFactory.Get<InputSettingsViewModel>();
                    Input selectedInput = SelectedIO as Input;
                    inputSettingsViewModel.SelectedController = _SelectedController;
                    inputSettingsViewModel.InputModel = new DataModel<Input>(selectedInput);
                    Activate(inputSettingsViewModel, true);
                }
                else if (SelectedIO is Output)
                {
                    OutputSettingsViewModel outputSettingsViewModel = ViewModelFactory.DefaultFactory.Get<OutputSettingsViewModel>();
                    Output selectedOutput = SelectedIO as Output;
                    outputSettingsViewModel.SelectedController = _SelectedController;
                    outputSettingsViewModel.OutputModel = new DataModel<Output>(selectedOutput);
                    Activate(outputSettingsViewModel, true);
                }
            }
        }

        private bool CanEditIOSettings()
        {
            return SelectedIO != null;
        }

        //Control Logic
        public override void PreActivate()
        {
            //To detect any input/output change, start refreshing the status.
            _StatusRefreshTask.Start(true);
            base.PreActivate();
        }

        public override bool PreDeactivate()
        {
            //Stop refreshing the status to save bandwidth
            _StatusRefreshTask.Stop();
            return base.PreDeactivate();
        }

        protected void SetOutputOn()
        {
            // Runs off the UI thread so the gateway call does not block the view. _SelectedIO is
            // read when the task runs, not when the command was clicked.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                CurrentProgressStatus.StartProgressingAuto("Switching ON..");
                try
                {
                    Output selectedOutput = _SelectedIO as Output;
                    if (selectedOutput != null)
                    {
                        // The cast to byte keeps only the low 8 bits of OutputNo, so 260 would
                        // become 4.
                        this.SetOutput((byte)selectedOutput.OutputNo, true);
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error switching Output ON.", ex);
                }
                // Completion is reported as Successful whether or not SetOutput threw; an
                // exception only shows up in the log.
                CurrentProgressStatus.Complete(ActionStatus.Successful);
            });
        }

        //Control Logic
        protected void SetOutputOff()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                CurrentProgressStatus.StartProgressingAuto("Switching OFF..");
                try
                {
                    Output selectedOutput = _SelectedIO as Output;
                    if (selectedOutput != null)
                    {
                        this.SetOutput((byte)selectedOutput.OutputNo, false);
                    }
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error switching Output OFF.", ex);
                }

                CurrentProgressStatus.Complete(ActionStatus.Successful);
            });
        }

        /// <summary>
        /// Sends the state only while a controller connection exists, and does nothing silently
        /// otherwise. It then refreshes status right away so the view shows the change without
        /// waiting for the next poll.
        /// </summary>
        protected void SetOutput(byte outputId, bool isOn)
        {
            if (IsConnectedToController())
            {
                DCBMPrime client = DaliCommServiceHelper.DefaultService.Gateway;
                client.DCBN_SetOutputState(_SelectedController, outputId, isOn);
                RefreshStatus();
            }
        }

        protected bool CanSetOutput()
        {
            // Requires both a live connection and a focused Output. Since UpdateCommandsState is
            // triggered only by selection changes, the button does not re-evaluate on connection
            // changes alone.
            return this.IsConnectedToController() && (_SelectedIO is Output);
        }
        #endregion
        #region status refresh
        /// <summary>
        /// Reads two status arrays from the gateway and copies each entry onto the matching item.
        /// The array requested with true is indexed by input number and the array requested with
        /// false by output number.
        /// </summary>
        protected void RefreshStatus()
        {
            if (_IsRefreshingStatus)
            {
                return;
            }
            _IsRefreshingStatus = true;
            try
            {
                if (IsConnectedToController())
                {
                    DCBMPrime client = DaliCommServiceHelper.DefaultService.Gateway;
                    bool[] readOnlyStatus = client.DCBN_RequestIOStatus(_SelectedController, true);
                    bool[] writeableStatus = client.DCBN_RequestIOStatus(_SelectedController, false);

                    foreach (var io in _IOs)
                    {
                        if (io is Input)
                        {
                            Input input = io as Input;
                            // An index past the end of the array is skipped, as is a null array.
                            // For example, with 8 entries, InputNo 3 takes element [3] and InputNo
                            // 8 is left unchanged.
                            if (readOnlyStatus != null && readOnlyStatus.Length > input.InputNo)
                            {
                                input.Status = readOnlyStatus[input.InputNo];
                            }
                        }
                        else if (io is Output)
                        {
                            Output output = io as Output;
                            if (writeableStatus != null && writeableStatus.Length > output.OutputNo)
                            {
                                output.Status = writeableStatus[output.OutputNo];
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _IsRefreshingStatus = false;
            }
        }
        #endregion
        //Control Logic
        public void SetLocation()
        {
            // Builds the location choices from the unique input and output locations of the
            // focused item's site and controller. The chosen location is applied to every
            // multi-selected item, and the dialog opens preselected to the focused item's current
            // location.
            SetLocationViewModel slViewModel = ViewModelFactory.DefaultFactory.Get<SetLocationViewModel>();
            if (slViewModel != null && SelectedIO != null)
            {
                IControllerItem controllerItem = SelectedIO as IControllerItem;
                IList<string> locations = Input.GetUniqueLocations(controllerItem.SiteId, controllerItem.ControllerId);
                IList<string> outputLocations = Output.GetUniqueLocations(controllerItem.SiteId, controllerItem.ControllerId);
                foreach (var outputLocation in outputLocations)
                {
                    locations.Add(outputLocation);
                }
                // Distinct keeps first occurrences in order, so ["A","B"] plus ["B","C"] gives
                // ["A","B","C"].
                locations = locations.Distinct().ToList();
                // The cast throws if any selected item does not implement ILocatable.
                slViewModel.SelectedItems = _SelectedIOs.Cast<ILocatable>().ToList();
                slViewModel.Reset(locations, (controllerItem as ILocatable).Location);
                object owner = ViewModelFactory.DefaultFactory.MainView;
                slViewModel.ShowDialog(owner);
            }
        }

        private void SelectionItemsChanged(object param)
        {
            // The view passes its selected-items list; any other parameter type is ignored.
            IList items = param as IList;
            if (items != null)
            {
                // The snapshot is taken before the clear so the copy no longer depends on the
                // incoming list. Each item must implement INotifyPropertyChanged, or the cast
                // throws.
                IList<INotifyPropertyChanged> newSelection = items.Cast<INotifyPropertyChanged>().ToList();
                _SelectedIOs.Clear();
                foreach (INotifyPropertyChanged data in newSelection)
                {
                    _SelectedIOs.Add(data);
                }
                UpdateCommandsState();
            }
        }

        private void FindGroups()
        {
            if (IsAnySelected())
            {
                string objectType;
                string code;
                IList<Group> groups;
                // Groups come back null only when the focused item is neither an Input nor an
                // Output; in that case nothing is shown.
                FindGroupsDetail(_SelectedIO, out objectType, out code, out groups);
                if (groups != null)
                {
                    if (!groups.Any())
                    {
                        MessageServiceHelper.DefaultService.ShowMessage(string.Format("{0} '{1}' does not belong to any group.", objectType, code));
                    }
                    else if (groups.Count == 1)
                    {
                        // A single group opens its settings directly. The controller is resolved
                        // from the group's own ControllerId rather than from the current
                        // selection.
                        Group group = groups.First();
                        _GroupSettingsViewModel.SelectedController = ControllerInfo.FindById(group.ControllerId);
                        _GroupSettingsViewModel.GroupModel = new DataModel<Group>(group);
                        _GroupSettingsViewModel.Activate();
                    }
                    else if (_GroupAvailableViewModel != null) //diplay a window listing all the groups
                    {
                        // Two or more groups open a list dialog. PreviousViewModel is set to this
                        // view model, giving the dialog a way to return to this screen.
                        _GroupAvailableViewModel.Title = string.Format("Groups where {0} '{1}' belongs to", objectType, code);
                        _GroupAvailableViewModel.GroupsFound = new AsyncObservableCollection<Group>(groups);
                        _GroupAvailableViewModel.PreviousViewModel = this;
                        _GroupAvailableViewModel.ShowDialog(_MainViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the item's type label and code for messages, plus its related groups, looked up
        /// through the input or output group relation.
        /// </summary>
        protected void FindGroupsDetail(IData io, out string objectType, out string code, out IList<Group> groups)
        {
            if (io is Input)
            {
                Input inp = io as Input;
                objectType = "Input";
                code = inp.Code;
                groups = GroupInput.FindRelatedGroups(inp);
            }
            else if (io is Output)
            {
                Output outp = io as Output;
                objectType = "Output";
                code = outp.Code;
                groups = GroupOutput.FindRelatedGroups(outp);
            }
            else
            {
                objectType = string.Empty;
                code = string.Empty;
                groups = null;
            }
        }

        protected bool IsAnySelected()
        {
            return SelectedIO != null;
        }
    }
}
