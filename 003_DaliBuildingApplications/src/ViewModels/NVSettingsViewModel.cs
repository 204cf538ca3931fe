/*
 * Drives the settings screen for one network value: it fills option lists, switches labels and
 * input kinds by source type, and writes the edited value to the database and, when connected, to
 * the controller. UpdateData first refills the controller-dependent static lists (points, groups,
 * sequences) and then sets SelectedNVModel, whose setter unhooks the old value's PropertyChanged
 * listener, rebuilds the screen through OnSourceTypeChanged and hooks the new one. A later change
 * of the value's Type re-runs OnSourceTypeChanged with default selections. Group-based source
 * types use an object selector dialog whose commands PreActivate wires, and the chosen groups are
 * stored as a selection mask in SourceId. Save runs Apply on a background task and then hides the
 * screen, while Hide first asks before discarding unsaved edits.
 */
using System.Waf.Foundation;
using System.Collections.Generic;
using Lorsalix.App.Common;
using System.Waf.Applications;
using Dali.Common;
using System;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows.Input;
using Dali.Data;
using System.Waf.Applications.Services;
using DaliBuilding.Applications.Common;
using System.Diagnostics;
using Lorsalix.App.Common.Loggers;
using DaliBuilding.Applications.Views;
using System.Threading.Tasks;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// This class is the ViewModel of the NVSettingsView. It handles the configuration of a network value.
    /// </summary>
    [Export]
    public class NVSettingsViewModel : CommsActivatableViewModel<INVSettingsView>
    {
        #region Fields

        /// <summary>
        /// Backing field of SelectedNVModel; its Data carries the weak PropertyChanged listener
        /// that OnSelectedNVChanged attaches and later removes, so it must only be replaced through
        /// the property setter.
        /// </summary>
        private DataModel<NetworkValue> _SelectedNVModel;
        private bool _SourceSelectionVisible;
        private string _SourceSelectionDescription;
        private bool _IsScanTimeApplicable;
        private NVSourceInputType _SourceInputType;
        private string _GroupSelectionSummary;
        private string _OutputTypeDescription;
        private bool _OutputSelectionVisible;
        private string _OutputSelectionDescription;

        /// <summary>
        /// These hold references to one of the static option lists rather than copies, so when a
        /// Refresh method refills a static list the view bound here shows the new contents.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _SourceSelectionOptions;
        protected IList<KeyValuePair<string, int>> _OutputSelectionOptions;

        /// <summary>
        /// Static, so every instance of this view model shares one set of lists. PointOptions,
        /// GroupOptions and SequenceOptions are observable collections that the Refresh methods
        /// clear and refill per controller; the rest are built once by the static constructor and
        /// are not changed again by this class.
        /// </summary>
        protected static IList<KeyValuePair<string, int>> PointOptions;
        protected static IList<KeyValuePair<string, int>> FullPointOptions;
        protected static IList<KeyValuePair<string, int>> SceneOptions;
        protected static IList<KeyValuePair<string, int>> GroupOptions;
        protected static IList<KeyValuePair<string, int>> ChannelOptions;
        protected static IList<KeyValuePair<string, int>> ZoneControlOptions;
        protected static IList<KeyValuePair<string, int>> OffsetOptions;
        protected static IList<KeyValuePair<string, int>> SwitchOptions;
        protected static IList<KeyValuePair<string, int>> SequenceOptions;

        private ICommand _SaveCommand;
        private ICommand _ApplyCommand;
        private ICommand _CancelCommand;
        private ICommand _ShowGroupSelectionCommand;

        /// <summary>
        /// Selector dialog taken from the factory in the constructor; PreActivate points its Save
        /// and Cancel commands at this view model and ShowGroupSelection fills its two lists before
        /// showing it.
        /// </summary>
        private readonly ObjectSelectorViewModel _ObjectSelectorVM;

        #endregion

        #region Static

        /// <summary>
        /// Runs once before the type is first used. The three controller-dependent collections
        /// start empty here and only get entries when RefreshControllerSpecificOptions runs for a
        /// controller.
        /// </summary>
        static NVSettingsViewModel()
        {
            //Prepare the options
            PointOptions = new SimpleAsyncObservableCollection<KeyValuePair<string, int>>();
            GroupOptions = new SimpleAsyncObservableCollection<KeyValuePair<string, int>>();
            SequenceOptions = new SimpleAsyncObservableCollection<KeyValuePair<string, int>>();

            GenerateFullPointOptions();
            GenerateSceneOptions();
            GenerateChannelOptions();
            GenerateZoneControlOptions();
            GenerateSwitchOptions();
            GenerateOffsetOptions();
        }

        /// <summary>
        /// Builds 128 fixed entries: labels EA:00 to EA:63 map to values 0 to 63, and EB:00 to
        /// EB:63 continue the numbering at 64, so for example EB:05 has value 69.
        /// </summary>
        private static void GenerateFullPointOptions()
        {
            FullPointOptions = new List<KeyValuePair<string, int>>();

            for (int ii = 0; ii < 64; ii++)
            {
                FullPointOptions.Add(new KeyValuePair<string, int>(string.Format("EA:{0:00}", ii), ii));
            }

            for (int ii = 0; ii < 64; ii++)
            {
                FullPointOptions.Add(new KeyValuePair<string, int>(string.Format("EB:{0:00}", ii), ii + 64));
            }
        }

        /// <summary>
        /// Sixteen entries, Scene:00 to Scene:15, whose values equal their index 0 to 15.
        /// </summary>
        private static void GenerateSceneOptions()
        {
            SceneOptions = new List<KeyValuePair<string, int>>();

            for (int ii = 0; ii < 16; ii++)
            {
                SceneOptions.Add(new KeyValuePair<string, int>(string.Format("Scene:{0:00}", ii), ii));
            }
        }

        private static void GenerateChannelOptions()
        {
            ChannelOptions = new List<KeyValuePair<string, int>>();

            for (int ii = 0; ii < 8; ii++)
            {
                // The same argument fills both placeholders, so ii = 3 gives the label "AIN03:
                // Channel 3" with value 3; eight channels, 0 to 7.
                ChannelOptions.Add(new KeyValuePair<string, int>(string.Format("AIN{0:00}: Channel {0}", ii), ii));
            }
        }

        private static void GenerateZoneControlOptions()
        {
            // Only two choices, 0 and 1, unlike the numbered lists built by loops.
            ZoneControlOptions = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Group", 0),
                new KeyValuePair<string, int>("Group and Selector", 1)
            };
        }

        private static void GenerateSwitchOptions()
        {
            // Switch values start at 1, not 0, so the value stored in Param1 matches the switch
            // number shown.
            SwitchOptions = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Switch 1", 1),
                new KeyValuePair<string, int>("Switch 2", 2),
                new KeyValuePair<string, int>("Switch 3", 3),
                new KeyValuePair<string, int>("Switch 4", 4)
            };
        }

        /// <summary>
        /// Produces 256 entries covering every byte value: 0 is labelled "None", 1 to 254 are plain
        /// offsets such as "7: Offset", and 255 is labelled "Invert". The loop stops before 255 so
        /// that value gets its own label.
        /// </summary>
        private static void GenerateOffsetOptions()
        {
            OffsetOptions = new List<KeyValuePair<string, int>>();
            OffsetOptions.Add(new KeyValuePair<string, int>("0: None", 0));

            for (short ii = 1; ii < 255; ii++)
            {
                string description = string.Format("{0}: Offset", ii);
                OffsetOptions.Add(new KeyValuePair<string, int>(description, ii));
            }
            OffsetOptions.Add(new KeyValuePair<string, int>("255: Invert", 255));
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Only the view is injected; the selector view model comes from the factory and a fresh
        /// ProgressStatus is created because Apply and Save report through it.
        /// </summary>
        [ImportingConstructor]
        public NVSettingsViewModel(INVSettingsView view)
            : base(view)
        {
            _ObjectSelectorVM = ViewModelFactory.DefaultFactory.Get<ObjectSelectorViewModel>();
            this.CurrentProgressStatus = new ProgressStatus();
        }

        #endregion

        #region Events
        /// <summary>
        /// Fires when the enabled status of the network value has been changed.
        /// </summary>
        public event EnabledStatusChangedHandler EnabledStatusChanged;

        #endregion

        #region Properties

        public override int HelpContextId
        {
            get { return 20564; }
        }

        public DataModel<NetworkValue> SelectedNVModel
        {
            get { return _SelectedNVModel; }
            set
            {
                if (_SelectedNVModel != value)
                {
                    // The previous model is kept so OnSelectedNVChanged can detach the listener
                    // from its Data before the new one is wired.
                    DataModel<NetworkValue> previousNVModel = _SelectedNVModel;
                    _SelectedNVModel = value;
                    RaisePropertyChanged(() => SelectedNVModel);

                    if (_SelectedNVModel != null)
                    {
                        // When the new value is null the view id and title keep their old text;
                        // only a non-null model updates them, e.g. id 12 with description "Foyer"
                        // gives the title "12: Foyer".
                        ViewId = _SelectedNVModel.Data.IdentificationId;
                        ViewTitle = string.Format("{0}: {1}", _SelectedNVModel.Data.IdentificationId, _SelectedNVModel.Data.Description);
                    }

                    // Called after PropertyChanged is raised and the title is updated, so the
                    // screen rebuild sees the new model already in place.
                    OnSelectedNVChanged(previousNVModel);
                }
            }
        }

        public bool SourceSelectionVisible
        {
            get { return _SourceSelectionVisible; }
            set
            {
                if (_SourceSelectionVisible != value)
                {
                    _SourceSelectionVisible = value;
                    RaisePropertyChanged(() => SourceSelectionVisible);
                }
            }
        }

        public string SourceSelectionDescription
        {
            get { return _SourceSelectionDescription; }
            set
            {
                if (_SourceSelectionDescription != value)
                {
                    _SourceSelectionDescription = value;
                    RaisePropertyChanged(() => SourceSelectionDescription);
                }
            }
        }

        
        public bool IsScanTimeApplicable
        {
            get { return _IsScanTimeApplicable; }
            set
            {
                if (_IsScanTimeApplicable != value)
                {
                    _IsScanTimeApplicable = value;
                    RaisePropertyChanged(() => IsScanTimeApplicable);
                }
            }
        }
        
        /// <summary>
        /// Chooses which input the view shows for the source: a dropdown, a free text box
        /// (EthernetNVUDP) or the group selection summary with its button (the linking types).
        /// </summary>
        public NVSourceInputType SourceInputType
        {
            get { return _SourceInputType; }
            set
            {
                if (_SourceInputType != value)
                {
                    _SourceInputType = value;
                    RaisePropertyChanged(() => SourceInputType);
                }
            }
        }

        public string GroupSelectionSummary
        {
            get { return _GroupSelectionSummary; }
            set
            {
                if (_GroupSelectionSummary != value)
                {
                    _GroupSelectionSummary = value;
                    RaisePropertyChanged(() => GroupSelectionSummary);
                }
            }
        }

        public string OutputTypeDescription
        {
            get { return _OutputTypeDescription; }
            set
            {
                if (_OutputTypeDescription != value)
                {
                    _OutputTypeDescription = value;
                    RaisePropertyChanged(() => OutputTypeDescription);
                }
            }
        }

        public bool OutputSelectionVisible
        {
            get { return _OutputSelectionVisible; }
            set
            {
                if (_OutputSelectionVisible != value)
                {
                    _OutputSelectionVisible = value;
                    RaisePropertyChanged(() => OutputSelectionVisible);
                }
            }
        }

        public string OutputSelectionDescription
        {
            get { return _OutputSelectionDescription; }
            set
            {
                if (_OutputSelectionDescription != value)
                {
                    _OutputSelectionDescription = value;
                    RaisePropertyChanged(() => OutputSelectionDescription);
                }
            }
        }

        /// <summary>
        /// The setter compares references, so assigning the same list object again raises no
        /// notification; OnSourceTypeChanged relies on this by passing null first.
        /// </summary>
        public IList<KeyValuePair<string, int>> SourceSelectionOptions
        {
            get { return _SourceSelectionOptions; }
            set
            {
                if (_SourceSelectionOptions != value)
                {
                    _SourceSelectionOptions = value;
                    RaisePropertyChanged(() => SourceSelectionOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> OutputSelectionOptions
        {
            get { return _OutputSelectionOptions; }
            set
            {
                if (_OutputSelectionOptions != value)
                {
                    _OutputSelectionOptions = value;
                    RaisePropertyChanged(() => OutputSelectionOptions);
                }
            }
        }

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

        public ICommand ShowGroupSelectionCommand
        {
            get { return _ShowGroupSelectionCommand; }
            set
            {
                if (_ShowGroupSelectionCommand != value)
                {
                    _ShowGroupSelectionCommand = value;
                    RaisePropertyChanged(() => ShowGroupSelectionCommand);
                }
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no PropertyChanged is raised for the commands;
        /// the view must read them after this runs.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(Save);
            _ApplyCommand = new DelegateCommand(Apply);
            // Cancel is the same as Hide, which asks before throwing away unsaved edits.
            _CancelCommand = new DelegateCommand(Hide);
            _ShowGroupSelectionCommand = new DelegateCommand(ShowGroupSelection);
        }

        /// <summary>
        /// Builds a new list on every read, mapping each label to the NVSourceType value cast to
        /// short.
        /// </summary>
        public static IList<KeyValuePair<string, short>> SourceTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, short>>
                {
                    new KeyValuePair<string,short>("Point", (short)NVSourceType.Point),
                    new KeyValuePair<string,short>("Advanced Function", (short)NVSourceType.AdvancedFunction),
                    new KeyValuePair<string,short>("Group Override", (short)NVSourceType.GroupOverride),
                    new KeyValuePair<string,short>("Group", (short)NVSourceType.Group),
                    new KeyValuePair<string,short>("Ethernet NV (UDP)", (short)NVSourceType.EthernetNVUDP),
                    new KeyValuePair<string,short>("Analog Channel", (short)NVSourceType.AnalogChannel),
                    new KeyValuePair<string,short>("Corridor Linking A", (short)NVSourceType.CorridorLinkingA),
                    new KeyValuePair<string,short>("Corridor Linking B", (short)NVSourceType.CorridorLinkingB),
                    new KeyValuePair<string,short>("Zone Control", (short)NVSourceType.ZoneControl),
                    new KeyValuePair<string,short>("AND Linking A", (short)NVSourceType.AndLinkingA),
                    new KeyValuePair<string,short>("AND Linking B", (short)NVSourceType.AndLinkingB)
                };
            }
        }

        /// <summary>
        /// The stored value is the position in this list (0 to 18), not a time; the delay only
        /// appears in the label, e.g. value 6 is shown as "100 ms".
        /// </summary>
        public static IList<KeyValuePair<string, int>> ScanTimeOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string,int>("No Delay", 0),
                    new KeyValuePair<string,int>("5 ms", 1),
                    new KeyValuePair<string,int>("10 ms", 2),
                    new KeyValuePair<string,int>("20 ms", 3),
                    new KeyValuePair<string,int>("30 ms", 4),
                    new KeyValuePair<string,int>("50 ms", 5),
                    new KeyValuePair<string,int>("100 ms", 6),
                    new KeyValuePair<string,int>("200 ms", 7),
                    new KeyValuePair<string,int>("300 ms", 8),
                    new KeyValuePair<string,int>("600 ms", 9),
                    new KeyValuePair<string,int>("1.2 sec", 10),
                    new KeyValuePair<string,int>("1.8 sec", 11),
                    new KeyValuePair<string,int>("3 sec", 12),
                    new KeyValuePair<string,int>("6 sec", 13),
                    new KeyValuePair<string,int>("9 sec", 14),
                    new KeyValuePair<string,int>("12 sec", 15),
                    new KeyValuePair<string,int>("18 sec", 16),
                    new KeyValuePair<string,int>("30 sec", 17),
                    new KeyValuePair<string,int>("60 sec", 18)
                };
            }
        }

        /// <summary>
        /// Runs Apply off the calling thread so the database write and controller download do not
        /// block the screen.
        /// </summary>
        protected void Save()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    Apply();
                    // Only reached when Apply throws nothing, so a failed update leaves the screen
                    // open with its edits.
                    this.Hide();
                }
                catch (Exception ex)
                {
                    // Any exception from Apply or Hide is reported three ways: a message box, an
                    // error status on the progress bar and the log.
                    string msg = string.Format("Failed to update '{0}'.", _SelectedNVModel.Data.Code);
                    MessageServiceHelper.DefaultService.ShowError(msg);
                    this.CurrentProgressStatus.Complete(msg, ActionStatus.Error);
                    DaliLogger.Error(msg, ex);
                }
            });
        }

        /// <summary>
        /// Does nothing but finish the progress status when there is no model or it has no pending
        /// edits. Otherwise it saves to the database first, downloads the value to the controller
        /// only when the license check and connection check both pass, reports which of the two
        /// happened, and finally raises EnabledStatusChanged if Enabled differs from the cached
        /// copy.
        /// </summary>
        public void Apply()
        {
            bool isSynced = false;

            if (this.SelectedNVModel != null && SelectedNVModel.IsDirty)
            {
                this.CurrentProgressStatus.StartProgressingAuto("Updating Database..");
                
                //Apply pending changes on database first
                AppLoggerService.DefaultService.Debug(string.Format("Saving changes of '{0}' to db..", this.SelectedNVModel.Data.Code));
                // The database save comes before the controller download, so a download failure
                // still leaves the change stored.
                this.SelectedNVModel.Save();

                //Sync to controller if it is connected
                if (this.AuthoriseLicense(false) && this.IsConnectedToController())
                {
                    // The license and connection checks are evaluated in that order; when either
                    // fails isSynced stays false and only the database update is reported.
                    this.CurrentProgressStatus.Status = "Syncing to Controller..";

                    AppLoggerService.DefaultService.Debug(string.Format("Syncing '{0}' to controller..", this.SelectedNVModel.Data.Code));
                    DaliCommServiceHelper.DefaultService.Gateway.DCBN_DownloadNV(this.SelectedController, (byte)this.SelectedNVModel.Data.NetworkValueNo);
                    isSynced = true;
                }

                //Show complete message and finish
                if (isSynced)
                {
                    // The message names the controller and code, e.g. "NV 'CTRL:2/NV05'
                    // successfully synced." when the download ran, or "successfully updated." when
                    // only the database changed.
                    string msg = string.Format("NV 'CTRL:{0}/{1}' successfully synced.", SelectedNVModel.Data.ControllerId, SelectedNVModel.Data.Code);
                    this.CurrentProgressStatus.Complete(msg, ActionStatus.None);
                }
                else
                {
                    string msg = string.Format("NV 'CTRL:{0}/{1}' successfully updated.", SelectedNVModel.Data.ControllerId, SelectedNVModel.Data.Code);
                    this.CurrentProgressStatus.Complete(msg, ActionStatus.None);
                }

                //Synchronise enabled status to other collection instances if changed
                if (this.SelectedNVModel.Data.Enabled != this.SelectedNVModel.CachedData.Enabled)
                {
                    // NV enabled state changed so raise notifications
                    OnEnabledStatusChanged(this.SelectedNVModel.Data);
                }
            }
            else
            {
                // Not dirty or no selection: the progress status is completed without a message.
                this.CurrentProgressStatus.Complete(ActionStatus.None);
            }
        }

        /// <summary>
        /// Returns true when it is fine to leave the screen: either there is nothing unsaved, or
        /// the user agreed to discard and the edit was cancelled. Returns false only when there are
        /// edits and the user answers No.
        /// </summary>
        protected bool TryCancel()
        {
            if (this.SelectedNVModel != null && this.SelectedNVModel.IsDirty)
            {
                bool cancel = MessageServiceHelper.DefaultService.ShowYesNoQuestion(this.ViewCore, "Data is modified. Discard all changes?");

                if (!cancel)
                {
                    return false;
                }
                else
                {
                    this.SelectedNVModel.CancelEdit();
                }
            }

            return true;
        }

        /// <summary>
        /// Leaves the screen only if TryCancel allows it, preferring the previously active view and
        /// otherwise moving the tree selection one level up.
        /// </summary>
        public void Hide()
        {
            if (TryCancel())
            {
                // Return to previous view if applicable.
                if (!this.ActivatePrevious(showDefaultScreen: false))
                {
                    // Fall back to selection of parent node
                    MainViewModel main = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (main != null)
                        main.TreeView.SelectUpOneLevel();
                }
            }
        }

        /// <summary>
        /// Opens the group picker for the linking source types. It loads the controller's groups
        /// for the type's line, keeps those with an Id within the line's limit, splits them into
        /// chosen and available by comparing each group index with the indexes decoded from the
        /// SourceId mask, and shows the selector as a dialog.
        /// </summary>
        protected void ShowGroupSelection()
        {
            // assign context id for help file
            if(_SelectedNVModel != null)
            {
                // A temporary help context is set while the picker is open; both
                // SaveObjectSelectionChanges and CancelObjectSelectionChanges clear it again.
                HelpFileServiceHelper.DefaultService.SetTemporaryContextId(21160);

                Lorsalix.App.Common.DaliLine line = this.GetSourceLine();

                //Prepare all Group options first
                IList<Group> optionGroups = Group.FindByControllerId(this._SelectedNVModel.Data.ControllerId, line);
                // Line L0 allows group Ids up to 16, any other line result up to 80; the
                // comparison with a null Id is false, so groups without an Id are dropped as well.
                var limit = line == DaliLine.L0 ? 16 : 80;
                optionGroups = optionGroups.Where(grp => grp.Id <= limit && grp.Id.HasValue).ToList();

                // Separate the selected and non-selected groups
                IList<int> groupIdSelected = DaliFormatHelper.ParseSelectionMask(SelectedNVModel.Data.SourceId);
                // A group with index 3 goes to the chosen list when 3 is among the indexes parsed
                // from SourceId, otherwise to the available list; each group lands in exactly one
                // of the two.
                IList<Group> selectedObjects = optionGroups.Where(grp => groupIdSelected.Any(groupId => groupId == grp.GetGroupIndex())).ToList();
                IList<Group> availableObjects = optionGroups.Where(grp => groupIdSelected.All(groupId => groupId != grp.GetGroupIndex())).ToList();

                // Edited objects take the selected and no-selected groups
                this._ObjectSelectorVM.AvailableObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(availableObjects);
                this._ObjectSelectorVM.ChosenObjectsEdited = new AsyncObservableCollection<INotifyPropertyChanged>(selectedObjects);

                // Activate the ObjectSelector
                this._ObjectSelectorVM.ShowDialog(this.ViewCore);
            }
        }

        /// <summary>
        /// Runs from the selector's Save command. It turns the chosen groups into their indexes,
        /// packs them into a selection mask stored in SourceId, refreshes the summary text, clears
        /// the temporary help context and closes the picker. Nothing happens if there is no model
        /// or no chosen list.
        /// </summary>
        protected void SaveObjectSelectionChanges()
        {
            // Do any changes on the edited objects lists update on the source NVSource
            if (this._SelectedNVModel != null && _ObjectSelectorVM != null && _ObjectSelectorVM.ChosenObjectsEdited != null)
            {
                // Cast the edited objects into Groups so source is updated
                IList<int> dest = _ObjectSelectorVM.ChosenObjectsEdited
                                                   .Cast<Group>()
                                                   .Select(selected =>
                                                   {
                                                       // The cast to Group holds because ShowGroupSelection
                                                       // fills the chosen list only with Group objects.
                                                       return selected.GetGroupIndex();
                                                   })
                                                   .ToList();

                // Update sources
                _SelectedNVModel.Data.SourceId = DaliFormatHelper.GetSelectionMask(dest);

                // Update the summary value
                RefreshGroupSelectionSummary(dest);

                //Clear the temporary help context id
                HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();

                // Finish selecting and return to calling screen
                _ObjectSelectorVM.Hide();
            }
        }

        /// <summary>
        /// Discards the picker's edits by closing it; SourceId is left untouched.
        /// </summary>
        protected void CancelObjectSelectionChanges()
        {
            //Clear the temporary help context id
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            _ObjectSelectorVM.Hide();
        }

        /// <summary>
        /// Moves the PropertyChanged listener from the old value to the new one and rebuilds the
        /// source and output options using the stored SourceId rather than defaults.
        /// </summary>
        protected void OnSelectedNVChanged(DataModel<NetworkValue> previousNVModel)
        {
            //Remove previous PropertyChanged event listener of NetworkValue object
            if (previousNVModel != null)
            {
                RemoveWeakEventListener(previousNVModel.Data, SelectedNV_PropertyChanged);
            }

            if (this.SelectedNVModel != null)
            {
                // The SourceId and Param1 writes done by OnSourceTypeChanged while only loading
                // the value happen between SuspendTracking and ResumeTracking; the listener is
                // attached afterwards, so these writes do not reach SelectedNV_PropertyChanged.
                this.SelectedNVModel.SuspendTracking();

                //Show options based on source type
                this.OnSourceTypeChanged(false, SelectedNVModel.Data.SourceId);

                this.SelectedNVModel.ResumeTracking();

                //Add PropertyChanged event listener of NetworkValue object
                AddWeakEventListener(SelectedNVModel.Data, SelectedNV_PropertyChanged);
            }
        }

        /// <summary>
        /// Reacts to edits of the selected value. A Type change rebuilds the options with default
        /// selections; for EthernetNVUDP a SourceId change is copied into Number so the two stay
        /// equal.
        /// </summary>
        protected void SelectedNV_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Update options based on source type
            if (e.PropertyName == "Type")
            {
                this.OnSourceTypeChanged(true);

                //Update visibility of NV scan time
                this.IsScanTimeApplicable = this.SelectedNVModel.Data.SourceType != NVSourceType.EthernetNVUDP;
            }

            //Update Number value to match SourceId
            if (e.PropertyName == "SourceId" && this.SelectedNVModel.Data.SourceType == NVSourceType.EthernetNVUDP)
            {
                // The text box input for EthernetNVUDP writes SourceId, and this keeps Number in
                // step, e.g. typing 42 sets both to 42.
                this.SelectedNVModel.Data.Number = this.SelectedNVModel.Data.SourceId;
            }

        }

        /// <summary>
        /// Sets the labels, visibility, option lists and input kind for the value's source type,
        /// then rewrites SourceId and Param1. With useDefaultValue true (a Type change) SourceId
        /// becomes the first option of the new list and Param1 the first sequence or 0; with false
        /// (loading) SourceId becomes valueToUse and Param1 keeps its current value.
        /// </summary>
        protected void OnSourceTypeChanged(bool useDefaultValue, int valueToUse = 0)
        {
            if (this.SelectedNVModel != null)
            {
                int firstSourceValue = 0;
                int firstOutputValue = 0;
                NVSourceInputType sourceInputType = NVSourceInputType.Dropdown;

                IList<KeyValuePair<string, int>> sourceOptions = null;

                // firstSourceValue and firstOutputValue stay 0 unless a case reads them from a
                // non-empty controller list; for example Point with a first point of FittingId 4
                // selects 4, while an empty point list leaves 0.
                switch (this.SelectedNVModel.Data.SourceType)
                {
                    case NVSourceType.Point:
                        this.SourceSelectionDescription = "Point";
                        this.OutputTypeDescription = "ARC Level";
                        this.OutputSelectionDescription = "Offset";
                        this.SourceSelectionVisible = true;
                        sourceOptions = PointOptions;
                        this.OutputSelectionVisible = true;
                        this.OutputSelectionOptions = OffsetOptions;

                        if (PointOptions.Count() > 0)
                        {
                            firstSourceValue = PointOptions[0].Value;
                        }

                        break;

                    case NVSourceType.AdvancedFunction:
                        this.SourceSelectionDescription = "Device Address";
                        this.OutputTypeDescription = "Function";
                        this.OutputSelectionDescription = "Switch";
                        this.SourceSelectionVisible = true;
                        sourceOptions = FullPointOptions;
                        this.OutputSelectionVisible = true;
                        this.OutputSelectionOptions = SwitchOptions;
                        break;

                    case NVSourceType.GroupOverride:
                        this.SourceSelectionDescription = "Scene";
                        this.OutputTypeDescription = "Sequence";
                        this.OutputSelectionDescription = "Sequence";
                        this.SourceSelectionVisible = true;
                        sourceOptions = SceneOptions;
                        this.OutputSelectionVisible = true;
                        this.OutputSelectionOptions = SequenceOptions;

                        if (SequenceOptions.Count() > 0)
                        {
                            firstOutputValue = SequenceOptions[0].Value;
                        }

                        break;

                    case NVSourceType.Group:
                        this.SourceSelectionDescription = "Group";
                        this.OutputTypeDescription = "Group Action";
                        this.OutputSelectionDescription = string.Empty;
                        this.SourceSelectionVisible = true;
                        sourceOptions = GroupOptions;
                        this.OutputSelectionVisible = false;

                        if (GroupOptions.Count() > 0)
                        {
                            firstSourceValue = GroupOptions[0].Value;
                        }

                        break;

                    case NVSourceType.EthernetNVUDP:
                        this.SourceSelectionDescription = "Variable Number";
                        this.OutputTypeDescription = "Action";
                        this.OutputSelectionDescription = "Offset Table";
                        // EthernetNVUDP takes the source as typed text, so no option list is
                        // chosen for it.
                        sourceInputType = NVSourceInputType.Textbox;
                        this.OutputSelectionVisible = false;
                        break;

                    case NVSourceType.AnalogChannel:
                        this.SourceSelectionDescription = "Channel Number";
                        this.OutputTypeDescription = "ARC Level (Lookup Table)";
                        this.OutputSelectionDescription = string.Empty;
                        this.SourceSelectionVisible = true;
                        sourceOptions = ChannelOptions;
                        this.OutputSelectionVisible = false;
                        break;

                    case NVSourceType.CorridorLinkingA:
                    case NVSourceType.CorridorLinkingB:
                        this.SourceSelectionDescription = "Selected Groups";
                        this.OutputTypeDescription = "Sequence";
                        this.OutputSelectionDescription = "Sequence";
                        sourceInputType = NVSourceInputType.GroupSelection;
                        this.OutputSelectionVisible = true;
                        this.OutputSelectionOptions = SequenceOptions;

                        if (SequenceOptions.Count() > 0)
                        {
                            firstOutputValue = SequenceOptions[0].Value;
                        }

                        break;

                    case NVSourceType.ZoneControl:
                        this.SourceSelectionDescription = "Control";
                        this.OutputTypeDescription = "-";
                        this.OutputSelectionDescription = string.Empty;
                        this.SourceSelectionVisible = true;
                        sourceOptions = ZoneControlOptions;
                        this.OutputSelectionVisible = false;
                        break;

                    case NVSourceType.AndLinkingA:
                    case NVSourceType.AndLinkingB:
                        this.SourceSelectionDescription = "Selected Groups";
                        this.OutputTypeDescription = "Sequence";
                        this.OutputSelectionDescription = "Sequence";
                        sourceInputType = NVSourceInputType.GroupSelection;
                        this.OutputSelectionVisible = true;
                        this.OutputSelectionOptions = SequenceOptions;

                        if (SequenceOptions.Count() > 0)
                        {
                            firstOutputValue = SequenceOptions[0].Value;
                        }

                        break;
                }

                if (this.SourceSelectionVisible)
                {
                    // Writing -1 before the real value makes the final assignment differ from the
                    // current one, so a setter that skips equal values still sees a change and the
                    // bound control updates.
                    this.SelectedNVModel.Data.SourceId = -1;

                    if (sourceInputType == NVSourceInputType.Dropdown)
                    {
                        // The static list is often the same object as before, and the setter
                        // ignores an equal reference, so passing null first forces two
                        // notifications and the view rebinds to the list's current contents.
                        this.SourceSelectionOptions = null;
                        this.SourceSelectionOptions = sourceOptions;
                    }

                    // useDefaultValue picks between the first entry of the new list and the value
                    // passed in, e.g. reloading a Group value with stored SourceId 5 keeps 5.
                    this.SelectedNVModel.Data.SourceId = useDefaultValue ? firstSourceValue : valueToUse;
                }

                if (this.OutputSelectionVisible)
                {
                    // The old Param1 is read before the -1 write so the load path can restore it;
                    // the -1 step forces a change notification in the same way as for SourceId.
                    int previousValue = this.SelectedNVModel.Data.Param1;
                    this.SelectedNVModel.Data.Param1 = -1;
                    this.SelectedNVModel.Data.Param1 = useDefaultValue ? firstOutputValue : previousValue;
                }

                this.SourceInputType = sourceInputType;

                //Update visibility of NV scan time
                this.IsScanTimeApplicable = this.SelectedNVModel.Data.SourceType != NVSourceType.EthernetNVUDP;

                //Update Group selection summary text
                if (SourceInputType == NVSourceInputType.GroupSelection)
                {
                    // For the linking types the SourceId mask is decoded into group indexes so the
                    // summary text matches the stored selection.
                    IList<int> selectedIds = DaliFormatHelper.ParseSelectionMask(SelectedNVModel.Data.SourceId);
                    this.RefreshGroupSelectionSummary(selectedIds);
                }
            }
        }

        /// <summary>
        /// Updates only the source and output labels from the source type, without touching option
        /// lists or values; with no selected model both labels become empty strings.
        /// </summary>
        protected void RefreshSourceSelectionDescription()
        {
            string sourceDescription = string.Empty;
            string outputDescription = string.Empty;

            if (this.SelectedNVModel != null)
            {
                switch (this.SelectedNVModel.Data.SourceType)
                {
                    case NVSourceType.Point:
                        sourceDescription = "Point";
                        outputDescription = "ARC Level";
                        break;

                    case NVSourceType.AdvancedFunction:
                        sourceDescription = "Device Address";
                        outputDescription = "Function";
                        break;

                    case NVSourceType.GroupOverride:
                        sourceDescription = "Scene";
                        outputDescription = "Sequence";
                        break;

                    case NVSourceType.Group:
                        sourceDescription = "Group";
                        outputDescription = "Group Action";
                        break;

                    case NVSourceType.EthernetNVUDP:
                        sourceDescription = "Variable Number";
                        outputDescription = "Action";
                        break;

                    case NVSourceType.AnalogChannel:
                        sourceDescription = "Channel Number";
                        outputDescription = "ARC Level (Lookup Table)";
                        break;

                    case NVSourceType.CorridorLinkingA:
                    case NVSourceType.CorridorLinkingB:
                        outputDescription = "Sequence";
                        sourceDescription = "Selected Groups";
                        break;

                    case NVSourceType.ZoneControl:
                        sourceDescription = "Control";
                        outputDescription = "-";
                        break;

                    case NVSourceType.AndLinkingA:
                    case NVSourceType.AndLinkingB:
                        outputDescription = "Sequence";
                        sourceDescription = "Selected Groups";
                        break;
                }
            }

            this.SourceSelectionDescription = sourceDescription;
            this.OutputTypeDescription = outputDescription;
        }

        /// <summary>
        /// Refills the three shared controller-dependent lists; since they are static, every
        /// instance bound to them sees the new entries.
        /// </summary>
        public void RefreshControllerSpecificOptions(int siteId, int controllerId)
        {
            this.RefreshPointOptions(siteId, controllerId);
            this.RefreshGroupOptions(siteId, controllerId);
            this.RefreshSequenceOptions(siteId, controllerId);
        }

        /// <summary>
        /// Builds the text shown next to the group selection button from sorted group indexes,
        /// prefixed with G and the line letter (A for L0, B otherwise); for example line A with
        /// indexes 3 and 1 gives "GA01, GA03".
        /// </summary>
        protected void RefreshGroupSelectionSummary(IList<int> selectedIds)
        {
            StringBuilder builder = new StringBuilder();

            var line = GetSourceLine();

            var lineLabel = line == DaliLine.L0 ? 'A' : 'B';

            // Sorting first makes the summary independent of the order in which the indexes arrive
            // from the mask or the selector.
            selectedIds = selectedIds.OrderBy(number => number)
                                     .ToList();

            foreach(var id in selectedIds)
            {
                if(id <= 16)
                    builder.AppendFormat("G{0}{1:00}, ", lineLabel, id);
            }

            // Removes the trailing ", " after the last entry; when no index was added the text
            // becomes "None Selected".
            if (builder.Length > 0) builder = builder.Remove(builder.Length - 2, 2);
            else builder.Append("None Selected");

            this.GroupSelectionSummary = builder.ToString();
        }

        /// <summary>
        /// Maps the linking source types to their line: the A variants to L0, the B variants to L1;
        /// every other type, and no selection, gives NULL.
        /// </summary>
        protected Lorsalix.App.Common.DaliLine GetSourceLine()
        {
            if (SelectedNVModel != null)
            {
                switch (SelectedNVModel.Data.SourceType)
                {
                    case NVSourceType.CorridorLinkingA:
                    case NVSourceType.AndLinkingA: return DaliLine.L0;
                    case NVSourceType.CorridorLinkingB:
                    case NVSourceType.AndLinkingB: return DaliLine.L1;
                }
            }

            return DaliLine.NULL;
        }

        /// <summary>
        /// Fills PointOptions with the controller's points that are not extended, ordered by
        /// FittingId, each offered under its FittingId value.
        /// </summary>
        protected void RefreshPointOptions(int siteId, int controllerId)
        {
            PointOptions.Clear();

            //Prepare all Point options first

            //Fetch & sort all available Points first
            IList<Point> points = Point.FindByControllerId(controllerId).Where(dev => !dev.IsExtended)
                                                                        .OrderBy(dev => dev.FittingId)
                                                                        .ToList();

            //Add them into options
            foreach (Point eachPoint in points)
            {
                PointDevice info = eachPoint.DeviceInformation;

                // The label is the code followed by the device type, e.g. "P01: Switch"; a point
                // with no device information shows only the code and the colon.
                string description = string.Format("{0}: {1}", eachPoint.Code, info != null ? info.Type : string.Empty);
                PointOptions.Add(new KeyValuePair<string, int>(description, eachPoint.FittingId));
            }
        }

        /// <summary>
        /// Fills GroupOptions with the controller's groups ordered by Id, using Id - 1 as the value
        /// so group Id 1 is stored as 0; groups without an Id are skipped.
        /// </summary>
        protected void RefreshGroupOptions(int siteId, int controllerId)
        {
            GroupOptions.Clear();

            //Prepare all Group options first

            //Fetch & sort all available Groups first
            IList<Group> groups = Group.FindByControllerId(controllerId).OrderBy(grp => grp.Id)
                                                                        .ToList();

            //Add them into options
            foreach (Group eachGroup in groups)
            {
                string description = string.Format("{0}: {1}", eachGroup.Code, eachGroup.Description);

                if(eachGroup.Id.HasValue)
                    GroupOptions.Add(new KeyValuePair<string, int>(description, eachGroup.Id.Value - 1));
            }
        }

        /// <summary>
        /// Fills SequenceOptions with the site and controller's sequences ordered by Id, each
        /// stored as Id - 1, so sequence 1 becomes value 0.
        /// </summary>
        protected void RefreshSequenceOptions(int siteId, int controllerId)
        {
            SequenceOptions.Clear();

            //Prepare all Sequence options first
            //Fetch & sort all available Sequences first
            IList<Sequence> sequences = Sequence.GetSequences(siteId, controllerId).OrderBy(seq => seq.Id)
                                                                                   .ToList();

            //Add them into options
            if (sequences != null && sequences.Any())
            {
                foreach (Sequence sequence in sequences)
                {
                    string description = string.Format("{0}: {1}", sequence.Code, sequence.Description);
                    SequenceOptions.Add(new KeyValuePair<string, int>(description, sequence.Id - 1));
                }
            }
        }

        /// <summary>
        /// Invokes the EnabledStatusChanged event
        /// </summary>
        /// <param name="nv"></param>
        protected void OnEnabledStatusChanged(NetworkValue nv)
        {
            // Raises the event with the changed value only when the value is not null and there is
            // at least one subscriber.
            if (nv != null)
            {
                if (EnabledStatusChanged != null)
                {
                    EnabledStatusChanged(nv);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Points the selector's Save and Cancel commands at this view model each time before
        /// activation, so the picker writes back into this screen's selected value.
        /// </summary>
        public override void PreActivate()
        {
            this._ObjectSelectorVM.EditedObjectType = "Groups";
            this._ObjectSelectorVM.SaveCommand = new DelegateCommand(SaveObjectSelectionChanges);
            this._ObjectSelectorVM.CancelCommand = new DelegateCommand(CancelObjectSelectionChanges);

            base.PreActivate();
        }

        public void UpdateData(ControllerInfo controller, DataModel<NetworkValue> nvModel)
        {
            if (controller != null)
            {
                // Options are refreshed before the model is assigned because the SelectedNVModel
                // setter immediately rebuilds the screen from these lists; with a null controller
                // the previous lists stay as they are.
                RefreshControllerSpecificOptions(controller.SiteId, controller.ControllerId);
            }

            // The controller is set before the model so that anything reacting to the model change
            // already sees the matching controller.
            SelectedController = controller;
            SelectedNVModel = nvModel;
        }
        
        #endregion
    }
}
