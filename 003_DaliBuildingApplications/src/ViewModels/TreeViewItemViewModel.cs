/*
 * Keeps two navigation trees, a network view and a building view, over the same controllers. It
 * turns the selected tree node into the matching editor or list view model. Controllers and the
 * items inside them are added to and removed from both tree masters together, while ActiveTree and
 * the active master follow CurrentViewMode. Selecting a node runs ReloadSelectedViewModel, which
 * picks a loader by node type; each loader takes a view model from
 * ViewModelFactory.DefaultFactory, fills it from the database or the node's data, and then watches
 * its collection and items so that adds, removals and description edits flow back into the trees.
 * Initialise must run before controllers are added, because it creates the controller collection
 * and builds the trees once. Events from other settings view models keep the trees current when
 * items are enabled, saved or renumbered.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Windows.Input;

    using Lorsalix.App.Common;
    using Lorsalix.App.Common.Loggers;

    using Dali.Common;
    using Dali.Common.License;
    using Dali.Common.License.DataProxy;
    using Dali.Data;

    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Common.TreeView;

    using System.ComponentModel.Composition;
    using System.Waf.Foundation;
    using System.Waf.Applications;

    /// <summary>
    /// Exported for MEF composition. One instance owns both tree masters, the selection, and the
    /// event subscriptions made in the constructor.
    /// </summary>
    [Export]
    public class TreeViewItemViewModel : Model
    {
        #region Fields

            /// <summary>
            /// Controllers known to this view model. It stays null until Initialise creates it, so
            /// AddController must not be called before then. Uniqueness by ControllerId is kept
            /// only by AddController.
            /// </summary>
            private AsyncObservableCollection<ControllerInfo> _Controllers;
            /// <summary>
            /// Always refers to either _NetworkTree or _BuildingTree, never to a separate
            /// collection. RefreshActiveTreeView switches it together with _ActiveTreeMaster, so
            /// the bound tree and the master that answers lookups describe the same view.
            /// </summary>
            private AsyncObservableCollection<ITreeViewItem> _ActiveTree;

            /// <summary>
            /// Master of the tree currently shown. GetNodeById, SelectNodeById, SelectUpOneLevel
            /// and SelectFirstNode all go through it, so they only see nodes of the active view.
            /// </summary>
            private AbstractTreeViewMaster _ActiveTreeMaster;
            private ICommand _RefreshTreeViewDataCommand;

            /// <summary>
            /// Mirrors the visibility of the network master's discovery-result node; the setter
            /// pushes each change to that node.
            /// </summary>
            private bool _IsDiscoveryResultAvailable;

            /// <summary>
            /// Set through the property, which reloads SelectedViewModel, or straight through the
            /// field by SelectNodeById, which skips that reload.
            /// </summary>
            private ITreeViewItem _SelectedTreeViewItem;
            /// <summary>
            /// The view model shown for the current node. It keeps its last value when a reload
            /// finds nothing for a newly selected node.
            /// </summary>
            private ViewModel _SelectedViewModel;

            // Network View
            private AsyncObservableCollection<ITreeViewItem> _NetworkTree;

            // Building View
            private AsyncObservableCollection<ITreeViewItem> _BuildingTree;

            // Tree View Masters
            private NetworkTreeViewMaster _NetworkTreeViewMaster;
            private BuildingTreeViewMaster _BuildingTreeViewMaster;

            /// <summary>
            /// Decides which tree and master are active. Network is the starting value, and every
            /// value other than Network means the building view.
            /// </summary>
            private ViewMode _CurrentViewMode;

            // Event Listeners
            private INotifyCollectionChanged _ActiveCollection;
            /// <summary>
            /// Only one collection and one item list are handled at a time. Each Monitor call
            /// detaches the previous ones first, so only the most recently loaded view is tracked.
            /// </summary>
            private IList<INotifyPropertyChanged> _ActiveItems;

            /// <summary>
            /// Used only by RefreshActiveTreeView, so two concurrent switches cannot interleave
            /// reading the old selection with swapping the tree and master.
            /// </summary>
            private readonly object _SyncRoot = new object();

        #endregion

        #region Cached Queries Fields

            /// <summary>
            /// The last query of FilterGroupByDescription and its result; every call recomputes.
            /// </summary>
            protected ViewMode _LastQueryViewMode;
            /// <summary>
            /// Holds the list returned by the last FilterGroupByDescription that ran against an
            /// AbstractTreeViewMaster; it stays null until then.
            /// </summary>
            protected IList<GroupTreeViewItem> _LastFilteredGroupResult;

            /// <summary>
            /// Text of that query after it was lower-cased and trimmed; empty before any query.
            /// </summary>
            protected string _LastQueryText = String.Empty;

        #endregion

        #region Constructors

            /// <summary>
            /// Builds both empty trees and masters, subscribes to events of view models taken from
            /// the factory, and starts in the network view. No controllers are loaded here;
            /// Initialise builds the trees.
            /// </summary>
            public TreeViewItemViewModel()
            {
                // Init network tree
                _NetworkTree = new AsyncObservableCollection<ITreeViewItem>();
                // Routes this object's own PropertyChanged to
                // TreeViewItemViewModel_PropertyChanged, so replacing Controllers through its
                // setter reaches GenerateTree.
                base.PropertyChanged += TreeViewItemViewModel_PropertyChanged;

                // Init building tree
                _BuildingTree = new AsyncObservableCollection<ITreeViewItem>();

                // Init Tree View Master
                _NetworkTreeViewMaster = new NetworkTreeViewMaster();
                _BuildingTreeViewMaster = new BuildingTreeViewMaster();

                // Initialise event listener
                NVSettingsViewModel nvviewModel = ViewModelFactory.DefaultFactory.Get<NVSettingsViewModel>();
                // The NV, input and output editors report enable changes. OnEnabledChange then
                // adds the item to, or removes it from, the network tree only.
                nvviewModel.EnabledStatusChanged += OnEnabledChange;

                InputSettingsViewModel inputViewModel = ViewModelFactory.DefaultFactory.Get<InputSettingsViewModel>();
                inputViewModel.EnabledStatusChanged += OnEnabledChange;

                OutputSettingsViewModel outputViewModel = ViewModelFactory.DefaultFactory.Get<OutputSettingsViewModel>();
                outputViewModel.EnabledStatusChanged += OnEnabledChange;

                DeviceListViewModel deviceListViewModel = ViewModelFactory.DefaultFactory.Get<DeviceListViewModel>();
                // ReloadDeviceList watches only removals, so new devices reach the network tree
                // through this save event instead.
                deviceListViewModel.SavedToDatabase += OnSavedToDatabase;

                SequenceSettingsViewModel scenevviewModel = ViewModelFactory.DefaultFactory.Get<SequenceSettingsViewModel>();
                // The sequence, timer and holiday editors report a renumbered item. Their handlers
                // replace the node with the old id by one loaded under the new id.
                scenevviewModel.SequenceIdUpdated += OnSequenceIdUpdated;

                TimerSettingsViewModel timerViewModel = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();
                timerViewModel.TimerIdUpdated += OnTimerIdUpdated;

                HolidaySettingsViewModel holidayViewModel = ViewModelFactory.DefaultFactory.Get<HolidaySettingsViewModel>();
                holidayViewModel.HolidayIdUpdated += OnHolidayIdUpdated;

                // The network tree is active from the start, so RefreshActiveTreeView always has a
                // master to read the selection from.
                _CurrentViewMode = ViewMode.Network;
                _ActiveTree      = _NetworkTree;
                _ActiveTreeMaster = _NetworkTreeViewMaster;
            }

        #endregion

            /// <summary>
            /// Forwards one controller item to both masters, so the network and building trees stay
            /// in step. The id-updated handlers use it to add the reloaded item.
            /// </summary>
            protected void AddControllerItem(object item)
            {
                _NetworkTreeViewMaster.AddControllerItem(item);
                _BuildingTreeViewMaster.AddControllerItem(item);
            }

            /// <summary>
            /// Set to true by the first GenerateTree call and never reset in this class, so the
            /// tree build runs at most once.
            /// </summary>
            public bool Initialised { get; protected set; }

        #region Public Methods

            /// <summary>
            /// Must run before AddController. It replaces the controller field with a fresh empty
            /// collection, without raising PropertyChanged, then builds both trees from it. A
            /// second call swaps in another empty collection but leaves the trees unchanged,
            /// because GenerateTree has already run.
            /// </summary>
            public void Initialise()
            {
                _Controllers = new AsyncObservableCollection<ControllerInfo>();
                GenerateTree();
            }

        #endregion

        #region Public Properties

            /// <summary>
            /// Replacing the collection raises PropertyChanged, which reaches GenerateTree through
            /// the constructor's subscription. After the first build that call does nothing.
            /// </summary>
            public AsyncObservableCollection<ControllerInfo> Controllers
            {
                get { return _Controllers; }
                set
                {
                    if (_Controllers != value)
                    {
                        _Controllers = value;
                        RaisePropertyChanged(() => Controllers);
                    }
                }
            }

            /// <summary>
            /// Replacing this collection does not touch ActiveTree or the network master.
            /// RefreshActiveTreeView picks up the new collection on its next switch.
            /// </summary>
            public AsyncObservableCollection<ITreeViewItem> NetworkTree
            {
                get { return _NetworkTree; }
                set
                {
                    if (_NetworkTree != value)
                    {
                        _NetworkTree = value;
                        RaisePropertyChanged(() => NetworkTree);
                    }
                }
            }

            /// <summary>
            /// Same as NetworkTree: a new collection becomes active only at the next
            /// RefreshActiveTreeView.
            /// </summary>
            public AsyncObservableCollection<ITreeViewItem> BuildingTree
            {
                get { return _BuildingTree; }
                set
                {
                    if (_BuildingTree != value)
                    {
                        _BuildingTree = value;
                        RaisePropertyChanged(() => BuildingTree);
                    }
                }
            }

            /// <summary>
            /// The bound tree. RefreshActiveTreeView assigns only _NetworkTree or _BuildingTree
            /// here.
            /// </summary>
            public AsyncObservableCollection<ITreeViewItem> ActiveTree
            {
                get { return _ActiveTree; }
                set
                {
                    if (_ActiveTree != value)
                    {
                        _ActiveTree = value;
                        RaisePropertyChanged(() => ActiveTree);
                    }
                }
            }

            public ICommand RefreshTreeViewDataCommand
            {
                get { return _RefreshTreeViewDataCommand; }
                set
                {
                    if (_RefreshTreeViewDataCommand != value)
                    {
                        _RefreshTreeViewDataCommand = value;
                        RaisePropertyChanged(() => RefreshTreeViewDataCommand);
                    }
                }
            }

            /// <summary>
            /// Besides raising the change, this shows or hides the discovery-result node of the
            /// network tree. A hidden node gives no view, because ReloadSelectedViewModel skips
            /// items whose IsVisible is false.
            /// </summary>
            public bool IsDiscoveryResultAvailable
            {
                get { return _IsDiscoveryResultAvailable; }
                set
                {
                    if (_IsDiscoveryResultAvailable != value)
                    {
                        _IsDiscoveryResultAvailable = value;

                        RaisePropertyChanged(() => IsDiscoveryResultAvailable);

                        // Both checks let the flag be set before the network master has created
                        // the node; in that case only the field changes.
                        if (_NetworkTreeViewMaster != null && _NetworkTreeViewMaster.DiscoveryResultNode != null)
                        {
                            _NetworkTreeViewMaster.DiscoveryResultNode.IsVisible = _IsDiscoveryResultAvailable;
                        }
                    }
                }
            }

            public ITreeViewItem SelectedTreeViewItem
            {
                get { return _SelectedTreeViewItem; }
                set
                {
                    // Reference comparison, so selecting the same node again does not reload its
                    // view model.
                    if (_SelectedTreeViewItem != value)
                    {
                        _SelectedTreeViewItem = value;
                        RaisePropertyChanged(() => SelectedTreeViewItem);

                        // The bool result is ignored. When loading fails, SelectedViewModel keeps
                        // the view of the previous node.
                        ReloadSelectedViewModel();
                    }
                }
            }

            public ViewModel SelectedViewModel
            {
                get { return _SelectedViewModel; }
                set
                {
                    // There is no equality check, so assigning the same view model still raises
                    // PropertyChanged.
                    _SelectedViewModel = value;
                    RaisePropertyChanged(() => SelectedViewModel);
                }
            }

        #endregion

        #region Properties Event Listener

            /// <summary>
            /// Reacts only to the Controllers property. Because GenerateTree checks Initialised,
            /// this rebuilds nothing after the first build.
            /// </summary>
            void TreeViewItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "Controllers")
                {
                    GenerateTree();
                }
            }

        #endregion

        #region Other Views Public Properties

            /// <summary>
            /// There is no equality check: setting the current mode again still raises the change
            /// and runs RefreshActiveTreeView, which reselects the stored node.
            /// </summary>
            public ViewMode CurrentViewMode
            {
                get { return _CurrentViewMode; }
                set
                {
                    _CurrentViewMode = value;
                    RaisePropertyChanged(() => CurrentViewMode);

                    RefreshActiveTreeView();
                }
            }

            /// <summary>
            /// Chosen from the mode, not from _ActiveTreeMaster. Handlers of the CurrentViewMode
            /// change run before RefreshActiveTreeView, so at that moment this already returns the
            /// new master while ActiveTree is still the old tree.
            /// </summary>
            public ITreeViewMaster CurrentTreeViewMaster
            {
                get
                {
                    if (_CurrentViewMode == ViewMode.Network)
                    {
                        return _NetworkTreeViewMaster;
                    }

                    return _BuildingTreeViewMaster;
                }
            }

        #endregion

        #region Public Events

            /// <summary>
            /// Swaps the tree and master to match CurrentViewMode, then tries to select in the new
            /// tree the node that was selected in the old one.
            /// </summary>
            public void RefreshActiveTreeView()
            {
                lock (_SyncRoot)
                {
                    // Store node
                    ITreeViewItem selected = _ActiveTreeMaster.SelectedNode;
                    
                    if (_CurrentViewMode == ViewMode.Network)
                    {
                        ActiveTree       = _NetworkTree;
                        _ActiveTreeMaster = _NetworkTreeViewMaster;
                    }
                    else
                    {
                        ActiveTree       = _BuildingTree;
                        _ActiveTreeMaster = _BuildingTreeViewMaster;
                    }

                    // Restore node
                    _ActiveTreeMaster.TrySelect(selected, 0);
                }
            }

            /// <summary>
            /// A null controller is ignored. The collection gains the controller only when no entry
            /// has the same ControllerId; adding id 7 twice keeps one entry. Both masters are still
            /// told about the controller every time, so their own handling decides duplicates in
            /// the trees.
            /// </summary>
            public void AddController(ControllerInfo newController)
            {
                if (newController == null)
                {
                    return;
                }

                // Requires Initialise to have run, because All is called on _Controllers without a
                // null check.
                if (_Controllers.All(ctrl => ctrl.ControllerId != newController.ControllerId))
                {
                    _Controllers.Add(newController);
                }

                // Update tree view
                _NetworkTreeViewMaster.AddController(newController);
                _BuildingTreeViewMaster.AddController(newController);
            }

            /// <summary>
            /// The trees are updated first. Then only the first collection entry with the same
            /// ControllerId is removed. Matching by id, not by reference, means a freshly loaded
            /// ControllerInfo for the same controller still removes the stored one.
            /// </summary>
            public void RemoveController(ControllerInfo controller)
            {
                if (controller == null)
                {
                    return;
                }

                // Update tree view
                _NetworkTreeViewMaster.RemoveController(controller);
                _BuildingTreeViewMaster.RemoveController(controller);

                if (_Controllers != null)
                {
                    // ToList takes the matches into a separate list before Remove changes the
                    // collection that was queried.
                    IList<ControllerInfo> matches = _Controllers.Where(ctrl => ctrl.ControllerId == controller.ControllerId).ToList();

                    if (matches.Any())
                    {
                        _Controllers.Remove(matches.First());
                    }
                }
            }

            /// <summary>
            /// Clears both masters, then the collection when it exists. Unlike AddController, this
            /// also runs before Initialise.
            /// </summary>
            public void RemoveAllController()
            {
                _NetworkTreeViewMaster.RemoveAllController();
                _BuildingTreeViewMaster.RemoveAllController();

                if (_Controllers != null)
                {
                    _Controllers.Clear();
                }
            }

            /// <summary>
            /// Looks only in the active tree, and returns null when no master is set.
            /// </summary>
            public ITreeViewItem GetNodeById(string identifierId)
            {
                if (_ActiveTreeMaster != null)
                {
                    return _ActiveTreeMaster.GetById(identifierId);
                }

                return null;
            }

            /// <summary>
            /// Sets the selection field directly, so neither PropertyChanged nor
            /// ReloadSelectedViewModel runs here. The main view model is asked to refresh silently,
            /// then Select is called on a found node. An unknown id deselects the old node and
            /// leaves the field null.
            /// </summary>
            public void SelectNodeById(string identifierId)
            {
                if (_ActiveTreeMaster != null)
                {
                    // Deselect last item
                    if (_SelectedTreeViewItem != null)
                    {
                        // The old node is cleared first, so it does not stay marked when the new
                        // node lies elsewhere in the tree.
                        _SelectedTreeViewItem.IsSelected = false;
                    }

                    // Select node
                    ITreeViewItem item = _ActiveTreeMaster.GetById(identifierId);
                    _SelectedTreeViewItem = item;
                    ViewModelFactory.DefaultFactory.MainViewModelInstance.SilentlyRefreshTreeViewItemSelected();
            

                    // Raise selection event
                    if (item != null)
                    {
                        item.Select();
                    }
                }
            }

            /// <summary>
            /// Moves the selection to the parent of the active master's selected node. Nodes that
            /// are not an AbstractTreeViewItem, or have no parent such as roots, leave the
            /// selection unchanged.
            /// </summary>
            public void SelectUpOneLevel()
            {
                if (_ActiveTreeMaster != null)
                {
                    AbstractTreeViewItem item = _ActiveTreeMaster.SelectedNode as AbstractTreeViewItem;

                    if (item != null && item.Parent != null)
                    {
                        item.Parent.Select();
                    }
                }
            }

        #endregion

        #region Private Methods

            /// <summary>
            /// Builds both trees on the first call only. Each tree is cleared and its master is
            /// initialised with its own list copy of Controllers, so neither master holds the
            /// observable collection. Initialised is set before the build, so a re-entrant call
            /// during the build returns at once.
            /// </summary>
            private void GenerateTree()
            {
                if(!Initialised)
                {
                    Initialised = true;
                    // Update Network Tree
                    _NetworkTree.Clear();
                    // Controllers must be non-null here. Initialise ensures this by creating the
                    // collection before calling this method.
                    _NetworkTreeViewMaster.Initialise(_NetworkTree, Controllers.ToList());

                    // Update Building Tree
                    _BuildingTree.Clear();
                    _BuildingTreeViewMaster.Initialise(_BuildingTree, Controllers.ToList());
                }
            }

            /// <summary>
            /// Maps the selected node to a view model by its ItemType and makes that view model
            /// SelectedViewModel. Returns true only when a visible AbstractTreeViewItem produced a
            /// non-null view model. Other node classes, hidden nodes, unhandled types, null results
            /// and logged exceptions all give false and leave SelectedViewModel unchanged.
            /// </summary>
            private bool ReloadSelectedViewModel()
            {
                try
                {
                    // Set switch matching
                    ViewModel viewModel = null;
                    AbstractTreeViewItem selectedItem = SelectedTreeViewItem as AbstractTreeViewItem;

                    if (selectedItem != null && selectedItem.IsVisible)
                    {
                        switch (selectedItem.ItemType)
                        {
                            case TreeViewItemType.Site:
                                // Site and Level nodes depend on the view: in the network view
                                // they list controllers, in the building view they list groups.
                                // The cast to ViewModel gives both branches of the conditional a
                                // common type.
                                viewModel = _CurrentViewMode == ViewMode.Network ? (ViewModel)ReloadControllerListForSite(selectedItem) : ReloadGroupListBySite(selectedItem);
                                break;
                            case TreeViewItemType.Level:
                                viewModel = _CurrentViewMode == ViewMode.Network ? (ViewModel)ReloadControllerListForLevel(selectedItem) : ReloadGroupListByLevel(selectedItem);
                                break;
                            case TreeViewItemType.Address:
                                // Address nodes and every type below load the same view in both
                                // tree views.
                                viewModel = ReloadControllerListForAddress(selectedItem);
                                break;
                            case TreeViewItemType.Controller:
                                viewModel = ReloadControllerSettings(selectedItem);
                                break;
                            // The All types list the items of one controller or site; the matching
                            // singular types open an editor for one item.
                            case TreeViewItemType.AllGroup:
                                viewModel = ReloadGroupList(selectedItem);
                                break;
                            case TreeViewItemType.Group:
                                viewModel = ReloadGroupDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllTimer:
                                viewModel = ReloadTimerList(selectedItem);
                                break;
                            case TreeViewItemType.Timer:
                                viewModel = ReloadTimerDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllSequence:
                                viewModel = ReloadSequenceList(selectedItem);
                                break;
                            case TreeViewItemType.Sequence:
                                viewModel = ReloadSequenceDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllDevice:
                                viewModel = ReloadDeviceList(selectedItem);
                                break;
                            case TreeViewItemType.ECD:
                                viewModel = ReloadECDDetail(selectedItem);
                                break;
                            case TreeViewItemType.ECG:
                                viewModel = ReloadECGDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllIO:
                                viewModel = ReloadIOList(selectedItem);
                                break;
                            case TreeViewItemType.Input:
                                viewModel = ReloadInputDetail(selectedItem);
                                break;
                            case TreeViewItemType.Output:
                                viewModel = ReloadOutputDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllNV:
                                viewModel = ReloadNVList(selectedItem);
                                break;
                            case TreeViewItemType.NV:
                                viewModel = ReloadNVDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllHoliday:
                                viewModel = ReloadHolidayList(selectedItem);
                                break;
                            case TreeViewItemType.Holiday:
                                viewModel = ReloadHolidayDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllCommandList:
                                viewModel = ReloadCommandList(selectedItem);
                                break;
                            case TreeViewItemType.CommandList:
                                viewModel = ReloadCommandDetail(selectedItem);
                                break;
                            case TreeViewItemType.AllCustomZone:
                                viewModel = ReloadCustomZoneList(selectedItem);
                                break;
                            case TreeViewItemType.CustomZone:
                                viewModel = ReloadGroupListForCustomZone(selectedItem);
                                break;
                            // The last three cases show fixed overview pages and use no node data.
                            case TreeViewItemType.DiscoveryResult:
                                viewModel = ReloadDiscoveryResultView(selectedItem);
                                break;
                            case TreeViewItemType.FirmwareUpgradeOverview:
                                viewModel = ReloadUpgradeListView(selectedItem);
                                break;
                            case TreeViewItemType.SyncOverview:
                                viewModel = ReloadSyncOverviewView(selectedItem);
                                break;
                        }

                        if (viewModel != null)
                        {
                            // Set current viewModel
                            SelectedViewModel = viewModel;

                            // Return success
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the database lookups and loaders end here. A failing load
                    // returns false and keeps the previous view, and the exception does not reach
                    // the caller of the SelectedTreeViewItem setter.
                    DaliLogger.Error("Error on ReloadSelectedViewModel()", ex);
                }

                return false;
            }

            /// <summary>
            /// Shared last step of the three controller-list loaders. It sets the list type and
            /// gives the factory's view model a new collection built from the selected controllers.
            /// </summary>
            private ControllerListViewModel ReloadControllerList(IList<ControllerInfo> selectedControllers, ControllerListType type)
            {
                ControllerListViewModel viewModel = ViewModelFactory.DefaultFactory.Get<ControllerListViewModel>();

                if (viewModel != null)
                {
                    viewModel.ListType    = type;
                    viewModel.Controllers = new AsyncObservableCollection<ControllerInfo>(selectedControllers);
                }

                return viewModel;
            }

            /// <summary>
            /// The node's controllers serve only as a key: the site id of the first one queries all
            /// controllers of that site. The result is ordered by level, then address, then id; for
            /// example (level, address) pairs (2,5),(1,9),(1,3) come out as (1,3),(1,9),(2,5). A
            /// node without controllers gives an empty list.
            /// </summary>
            private ControllerListViewModel ReloadControllerListForSite(AbstractTreeViewItem selectedItem)
            {
                IList<ControllerInfo> selectedControllers;

                if (selectedItem.Controllers != null && selectedItem.Controllers.Count > 0)
                {
                    // Convert view item
                    ControllerInfo firstController = selectedItem.Controllers.First();
                    selectedControllers = DataProxyHelper.DefaultControllerProxy.FindBySite(firstController.SiteId, false);

                    selectedControllers = selectedControllers
                                            .OrderBy(ctrl => ctrl.BuildingLevel)
                                            .ThenBy(ctrl => ctrl.Address)
                                            .ThenBy(ctrl => ctrl.ControllerId)
                                            .ToList();
                }
                else
                {
                    selectedControllers = new List<ControllerInfo>();
                }

                return ReloadControllerList(selectedControllers, ControllerListType.SiteView);
            }

            private ControllerListViewModel ReloadControllerListForLevel(AbstractTreeViewItem selectedItem)
            {
                IList<ControllerInfo> selectedControllers;

                if (selectedItem.Controllers != null && selectedItem.Controllers.Count > 0)
                {
                    // Convert view item
                    ControllerInfo firstController = selectedItem.Controllers.First();
                    // BuildingLevel.Value throws when the first controller has no level, and
                    // ReloadSelectedViewModel catches and logs that. The query takes the level
                    // only, not the site id.
                    selectedControllers = DataProxyHelper.DefaultControllerProxy.FindByLevel(firstController.BuildingLevel.Value, false);

                    // Within a level, the list is sorted by address and then by controller id.
                    selectedControllers = selectedControllers
                                            .OrderBy(ctrl => ctrl.Address)
                                            .ThenBy(ctrl => ctrl.ControllerId)
                                            .ToList();
                }
                else
                {
                    selectedControllers = new List<ControllerInfo>();
                }

                return ReloadControllerList(selectedControllers, ControllerListType.LevelView);
            }

            private ControllerListViewModel ReloadControllerListForAddress(AbstractTreeViewItem selectedItem)
            {
                IList<ControllerInfo> selectedControllers;

                if (selectedItem.Controllers != null && selectedItem.Controllers.Count > 0)
                {
                    // Convert view item
                    ControllerInfo firstController = selectedItem.Controllers.First();

                    // Without a building level there is no address query, so the list is empty.
                    // Otherwise the level and address of the first controller select the
                    // controllers, which are then sorted by id.
                    selectedControllers = firstController.BuildingLevel != null ?
                                               DataProxyHelper.DefaultControllerProxy.FindByAddress(firstController.BuildingLevel.Value, firstController.Address, false) :
                                                    new List<ControllerInfo>();

                    selectedControllers = selectedControllers
                                            .OrderBy(ctrl => ctrl.ControllerId)
                                            .ToList();
                }
                else
                {
                    selectedControllers = new List<ControllerInfo>();
                }

                return ReloadControllerList(selectedControllers, ControllerListType.AddressView);
            }

            /// <summary>
            /// Loads the groups of the node's custom zone and hands them, with the zone, to the
            /// group list. Returns null when the node is not a CustomZoneTreeViewItem.
            /// </summary>
            private GroupListViewModel ReloadGroupListForCustomZone(AbstractTreeViewItem selectedItem)
            {
                GroupListViewModel viewModel = null;
                CustomZoneTreeViewItem item = selectedItem as CustomZoneTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<GroupListViewModel>();

                    if (viewModel != null)
                    {
                        CustomZone cz = item.Data;
                        IList<Group> groups = Group.FindByCustomZone(cz.ID, true);

                        // Update view model
                        viewModel.CurrentViewMode = CurrentViewMode;
                        viewModel.UpdateGroupsFromCustomZone(groups, cz);
                        // Watching the list makes groups added to or removed from it appear in or
                        // leave both trees. Watching each group makes its description edits rename
                        // its nodes.
                        MonitorCollectionChanges(viewModel.Groups);
                        MonitorItemPropertyChanges(viewModel.Groups.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Loads the controller from the database twice by the node's ControllerId and passes
            /// both results, with SyncDataSource.Database, to BeginEditing. The factory's view
            /// model is returned even when the node is not a ControllerTreeViewItem and nothing was
            /// loaded.
            /// </summary>
            private ControllerSettingsViewModel ReloadControllerSettings(AbstractTreeViewItem selectedItem)
            {
                ControllerSettingsViewModel viewModel = ViewModelFactory.DefaultFactory.Get<ControllerSettingsViewModel>();

                if (viewModel != null)
                {
                    ControllerTreeViewItem item = selectedItem as ControllerTreeViewItem;

                    if (item != null)
                    {
                        // Find from database
                        ControllerInfo loadedController    = ControllerInfo.FindById(item.Data.ControllerId);           // New instance
                        ControllerInfo controllerLoadedItem = ControllerInfo.FindById(item.Data.ControllerId);      // New instance

                        // Update model
                        viewModel.BeginEditing(controllerLoadedItem, loadedController, SyncDataSource.Database);
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Building-view counterpart of ReloadControllerListForSite. The node's Data is the
            /// site id, and all groups of that site are shown as a site view.
            /// </summary>
            private GroupListViewModel ReloadGroupListBySite(AbstractTreeViewItem selectedItem)
            {
                GroupListViewModel viewModel = null;
                SiteTreeViewItem item = selectedItem as SiteTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<GroupListViewModel>();

                    if (viewModel != null)
                    {

                        // Convert view item
                        int siteId = item.Data;
                        IList<Group> groups = Group.FindBySiteId(siteId);

                        // Update view model
                        viewModel.CurrentViewMode = CurrentViewMode;
                        viewModel.UpdateGroups(groups, GroupListType.SiteView);
                        MonitorCollectionChanges(viewModel.Groups);
                        MonitorItemPropertyChanges(viewModel.Groups.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Level node in the building view. The site and level come from the first controller
            /// under the node, so a node without controllers cannot be resolved to a level.
            /// </summary>
            private GroupListViewModel ReloadGroupListByLevel(AbstractTreeViewItem selectedItem)
            {
                GroupListViewModel viewModel = null;
                LevelTreeViewItem item = selectedItem as LevelTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<GroupListViewModel>();

                    if (viewModel != null && item.Controllers.Any())
                    {
                        // Convert view item
                        ControllerInfo ctrl = item.Controllers.First();

                        int siteId = ctrl.SiteId;
                        // Value throws when that controller has no building level;
                        // ReloadSelectedViewModel catches and logs it.
                        int level = ctrl.BuildingLevel.Value;

                        IList<Group> groups = Group.FindByLevelId(siteId, level);

                        // Update view model
                        viewModel.CurrentViewMode = CurrentViewMode;
                        viewModel.UpdateGroups(groups, GroupListType.LevelView);
                        MonitorCollectionChanges(viewModel.Groups);
                        MonitorItemPropertyChanges(viewModel.Groups.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Lists the groups held by the node's controller. SelectedController is set first
            /// because the groups are read back through it.
            /// </summary>
            private GroupListViewModel ReloadGroupList(AbstractTreeViewItem selectedItem)
            {
                GroupListViewModel viewModel = null;
                AllGroupTreeViewItem item = selectedItem as AllGroupTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<GroupListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        viewModel.CurrentViewMode = CurrentViewMode;
                        viewModel.SelectedController = item.Data;

                        // Update view model
                        viewModel.UpdateGroups(viewModel.SelectedController.Groups,
                                                   GroupListType.ControllerView);
                        MonitorCollectionChanges(viewModel.Groups);
                        MonitorItemPropertyChanges(viewModel.Groups.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Group nodes without an Id give null. The id is narrowed to byte for the lookup, the
            /// controller is loaded by the group's own ControllerId, and only this one group is
            /// watched for description changes.
            /// </summary>
            private GroupSettingsViewModel ReloadGroupDetail(AbstractTreeViewItem selectedItem)
            {
                GroupSettingsViewModel viewModel = null;
                GroupTreeViewItem item = selectedItem as GroupTreeViewItem;

                if (item != null)
                {
                    if (item.Data.Id != null)
                    {
                        // Start building
                        viewModel = ViewModelFactory.DefaultFactory.Get<GroupSettingsViewModel>();

                        if (viewModel != null)
                        {
                            // Load context
                            Group group = Group.FindByID(item.Data.ControllerId, (byte)item.Data.Id.Value);

                            // Update model
                            viewModel.SelectedController = ControllerInfo.FindById(group.ControllerId);
                            viewModel.GroupModel = new DataModel<Group>(group);
                            MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { group });
                        }
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Copies the controller's timers into a new collection. Adding to or removing from
            /// that collection updates both trees through ActiveCollection_CollectionChanged, and
            /// description edits on each timer rename its nodes.
            /// </summary>
            private TimerListViewModel ReloadTimerList(AbstractTreeViewItem selectedItem)
            {
                TimerListViewModel viewModel = null;
                AllTimerTreeViewItem item = selectedItem as AllTimerTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<TimerListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;
                        viewModel.Timers = new AsyncObservableCollection<Timer>(controller.Timers);
                        MonitorCollectionChanges(viewModel.Timers);
                        MonitorItemPropertyChanges(viewModel.Timers.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Timers without an Id give null. The editor is switched to Edit mode before the
            /// controller and timer are set, and UpdateTimer receives null as its second argument.
            /// </summary>
            private TimerSettingsViewModel ReloadTimerDetail(AbstractTreeViewItem selectedItem)
            {
                TimerSettingsViewModel viewModel = null;
                TimerTreeViewItem item = selectedItem as TimerTreeViewItem;

                if (item != null)
                {
                    if (item.Data.Id != null)
                    {
                        // Start building
                        viewModel = ViewModelFactory.DefaultFactory.Get<TimerSettingsViewModel>();

                        if (viewModel != null)
                        {
                            // Load context
                            Timer timer = Timer.FindByID(item.Data.ControllerId, (byte)item.Data.Id.Value);
                            DataModel<Timer> timerModel = new DataModel<Timer>(timer);

                            // Update model
                            viewModel.SwitchMode(ControllerOperationMode.Edit);
                            viewModel.SelectedController = ControllerInfo.FindById(timer.ControllerId);
                            viewModel.UpdateTimer(timerModel, null);
                            MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { timer });
                        }
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Follows the same pattern as ReloadTimerList, for the controller's sequences.
            /// </summary>
            private SequenceListViewModel ReloadSequenceList(AbstractTreeViewItem selectedItem)
            {
                SequenceListViewModel viewModel = null;
                AllSequenceTreeViewItem item = selectedItem as AllSequenceTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<SequenceListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;
                        viewModel.Sequences = new AsyncObservableCollection<Sequence>(controller.Sequences);
                        MonitorCollectionChanges(viewModel.Sequences);
                        MonitorItemPropertyChanges(viewModel.Sequences.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Unlike the timer and group loaders, this does not check the Id. The node's Id goes
            /// to FindByID as it is, and the controller is loaded by the node's ControllerId.
            /// </summary>
            private SequenceSettingsViewModel ReloadSequenceDetail(AbstractTreeViewItem selectedItem)
            {
                SequenceSettingsViewModel viewModel = null;
                SequenceTreeViewItem item = selectedItem as SequenceTreeViewItem;

                if (item != null)
                {
                    // Start building
                    viewModel = ViewModelFactory.DefaultFactory.Get<SequenceSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Load context
                        Sequence sequence = Sequence.FindByID(item.Data.ControllerId, item.Data.Id);

                        // Update model
                        viewModel.SwitchMode(ControllerOperationMode.Edit);
                        viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                        viewModel.SequenceModel = new DataModel<Sequence>(sequence);
                        MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { sequence });
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Configures the view for one controller, with all buses and lines, extended mode and
            /// no device selected. Devices is filled from the controller's points.
            /// </summary>
            private DeviceListViewModel ReloadDeviceList(AbstractTreeViewItem selectedItem)
            {
                DeviceListViewModel viewModel = null;
                AllDeviceTreeViewItem item = selectedItem as AllDeviceTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<DeviceListViewModel>();

                    if (viewModel != null)
                    {
                        // Setup options
                        viewModel.UseMultiController(false, "");

                        // Convert view item
                        viewModel.SelectedController = item.Data;

                        // Cache search filter, Prepare search filter
                        viewModel.Extended = true;
                        viewModel.SelectedBus = DeviceBusType.All;
                        viewModel.SelectedLine = DaliLine.All;

                        viewModel.Devices = new AsyncObservableCollection<Point>(viewModel.SelectedController.Points);
                        viewModel.SelectedDevice = null;

                        // Only removals are watched here, so deleting a device removes its nodes.
                        // New devices reach the network tree through OnSavedToDatabase.
                        MonitorCollectionRemoval(viewModel.Devices);
                        MonitorItemPropertyChanges(viewModel.Devices.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// UpdateIO merges the controller's inputs and outputs. The resulting IOs list is
            /// watched only for description changes; no collection is registered, so the previous
            /// list view's collection subscription stays in place.
            /// </summary>
            private IOListViewModel ReloadIOList(AbstractTreeViewItem selectedItem)
            {
                IOListViewModel viewModel = null;
                AllIOTreeViewItem item = selectedItem as AllIOTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<IOListViewModel>();

                    if (viewModel != null)
                    {
                        // Convert view item
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;

                        // Update view model
                        viewModel.UpdateIO(controller.Inputs, controller.Outputs);
                        
                        MonitorItemPropertyChanges(viewModel.IOs);
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// The input is loaded by site, controller and input number from the node, with the
            /// number cast to int. Only that input is watched.
            /// </summary>
            private InputSettingsViewModel ReloadInputDetail(AbstractTreeViewItem selectedItem)
            {
                InputSettingsViewModel viewModel = null;
                InputTreeViewItem item = selectedItem as InputTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<InputSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Load context
                        Input input = Input.FindByInputNo(item.Data.SiteId, item.Data.ControllerId, (int)item.Data.InputNo);

                        // Update model
                        viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                        viewModel.InputModel = new DataModel<Input>(input);
                        MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { input });
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Output counterpart of ReloadInputDetail: the output is loaded by site, controller
            /// and output number, and only it is watched.
            /// </summary>
            private OutputSettingsViewModel ReloadOutputDetail(AbstractTreeViewItem selectedItem)
            {
                OutputSettingsViewModel viewModel = null;
                OutputTreeViewItem item = selectedItem as OutputTreeViewItem;

                if (item != null)
                {
                    // Start building
                    viewModel = ViewModelFactory.DefaultFactory.Get<OutputSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Load context
                        Output output = Output.FindByOutputNo(item.Data.SiteId, item.Data.ControllerId, (int)item.Data.OutputNo);

                        // Update model
                        viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                        viewModel.OutputModel = new DataModel<Output>(output);
                        MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { output });
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// NVs are copied from the controller's network values, and each one is watched for
            /// description changes. No collection is registered, so adds and removals in this list
            /// do not reach the trees through this class.
            /// </summary>
            private NVListViewModel ReloadNVList(AbstractTreeViewItem selectedItem)
            {
                NVListViewModel viewModel = null;
                AllNVTreeViewItem item = selectedItem as AllNVTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<NVListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;
                        viewModel.NVs = new AsyncObservableCollection<NetworkValue>(viewModel.SelectedController.NetworkValues);
                        MonitorItemPropertyChanges(viewModel.NVs.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Loads the network value and its controller separately and passes both to UpdateData
            /// in one call. Only the network value is watched.
            /// </summary>
            private NVSettingsViewModel ReloadNVDetail(AbstractTreeViewItem selectedItem)
            {
                NVSettingsViewModel viewModel = null;
                NVTreeViewItem item = selectedItem as NVTreeViewItem;

                if (item != null)
                {
                    // Start building
                    viewModel = ViewModelFactory.DefaultFactory.Get<NVSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Load context
                        NetworkValue networkValue = NetworkValue.FindByNetworkValueNo(item.Data.SiteId, item.Data.ControllerId, item.Data.NetworkValueNo);
                        ControllerInfo controller = ControllerInfo.FindById(item.Data.ControllerId);

                        // Update model
                        viewModel.UpdateData(controller, new DataModel<NetworkValue>(networkValue));
                        MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { networkValue });
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Loads the device point by site, controller, address, extended flag and line type,
            /// then picks the editor by the point's model. No item or collection watching is set up
            /// for devices here.
            /// </summary>
            private ViewModel ReloadECDDetail(AbstractTreeViewItem selectedItem)
            {
                DeviceTreeViewItem item = selectedItem as DeviceTreeViewItem;
                ViewModel viewModel = null;

                if (item != null)
                {
                    // Setup common context
                    Point ecd = Point.FindById(item.Data.SiteId, item.Data.ControllerId, (int)item.Data.Address, item.Data.IsExtended, item.Data.LineType);
                    DeviceModel deviceModel = ecd.Model;
                
                    // Switch models open the switch editor, and sensor models open the
                    // sensor editor. Any other model gives no view.
                    if (deviceModel == DeviceModel.Switch ||
                        deviceModel == DeviceModel.DC0402)
                    {
                        IList<ECDSwitch> switches = ecd.Switches;

                        // Start building
                        ECDSwitchSettingsViewModel sviewModel = ViewModelFactory.DefaultFactory.Get<ECDSwitchSettingsViewModel>();
                        if (sviewModel != null)
                        {
                            // Setup context
                            IList<DataModel<ECDSwitch>> switchModels = DataModel<ECDSwitch>.CreateList(switches);

                            // Update model
                            sviewModel.ECDModel = new DataModel<Point>(ecd);

                            sviewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                            sviewModel.UpdateSwitches(switchModels);

                            // common
                            viewModel = sviewModel;
                        }
                    }
                    else if (deviceModel == DeviceModel.Sensor ||
                             deviceModel == DeviceModel.SensorPIR ||
                             deviceModel == DeviceModel.SensorPE)
                    {
                        // Start building
                        ECDSensorSettingsViewModel sviewModel = ViewModelFactory.DefaultFactory.Get<ECDSensorSettingsViewModel>();
                        if (sviewModel != null)
                        {
                            // Setup context
                            ECDSensor sensor = ecd.Sensors.Any() ? ecd.Sensors[0] : null;
                            if (sensor != null)
                            {
                                // Update model
                                sviewModel.ECDModel = new DataModel<Point>(ecd);

                                sviewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                                // The sensor model comes from DataModelFactory, whereas the point
                                // is wrapped with the DataModel constructor.
                                sviewModel.SensorModel = DataModelFactory<ECDSensor>.CreateNew(sensor);

                                // common
                                viewModel = sviewModel;
                            }
                        }
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Uses the same point lookup as ReloadECDDetail, but every device of this type opens
            /// the ECG editor, without checking the model and without any watching.
            /// </summary>
            private ECGSettingsViewModel ReloadECGDetail(AbstractTreeViewItem selectedItem)
            {
                DeviceTreeViewItem item = selectedItem as DeviceTreeViewItem;
                ECGSettingsViewModel viewModel = null;

                if (item != null)
                {
                    // Start building
                    viewModel = ViewModelFactory.DefaultFactory.Get<ECGSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Setup context
                        Point ecg = Point.FindById(item.Data.SiteId, item.Data.ControllerId, (int)item.Data.Address, item.Data.IsExtended, item.Data.LineType);

                        // Update model
                        viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                        viewModel.ECGModel = new DataModel<Point>(ecg);
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Follows the same pattern as ReloadTimerList, for the controller's holidays.
            /// </summary>
            private HolidayListViewModel ReloadHolidayList(AbstractTreeViewItem selectedItem)
            {
                HolidayListViewModel viewModel = null;
                AllHolidayTreeViewItem item = selectedItem as AllHolidayTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<HolidayListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;
                        viewModel.Holidays = new AsyncObservableCollection<Holiday>(controller.Holidays);
                        MonitorCollectionChanges(viewModel.Holidays);
                        MonitorItemPropertyChanges(viewModel.Holidays.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// Holidays without an Id give null. The editor is set to Edit mode, then given the
            /// controller and the holiday, which is watched for description changes.
            /// </summary>
            private HolidaySettingsViewModel ReloadHolidayDetail(AbstractTreeViewItem selectedItem)
            {
                HolidaySettingsViewModel viewModel = null;
                HolidayTreeViewItem item = selectedItem as HolidayTreeViewItem;

                if (item != null)
                {
                    if (item.Data.Id != null)
                    {
                        // Start building
                        viewModel = ViewModelFactory.DefaultFactory.Get<HolidaySettingsViewModel>();

                        if (viewModel != null)
                        {
                            // Load context
                            Holiday holiday = Holiday.FindById(item.Data.ControllerId, item.Data.Id.Value);

                            // Update model
                            viewModel.SwitchMode(ControllerOperationMode.Edit);
                            viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                            viewModel.HolidayModel = new DataModel<Holiday>(holiday);
                            MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { holiday });
                        }
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// The controller's command lists, held as ActionList objects, are copied and watched
            /// in the same way as the timer list.
            /// </summary>
            private CommandListViewModel ReloadCommandList(AbstractTreeViewItem selectedItem)
            {
                CommandListViewModel viewModel = null;
                AllCommandTreeViewItem item = selectedItem as AllCommandTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<CommandListViewModel>();

                    if (viewModel != null)
                    {
                        // Cache data
                        ControllerInfo controller = item.Data;

                        // Update view model
                        viewModel.SelectedController = controller;
                        viewModel.ActionLists = new AsyncObservableCollection<ActionList>(controller.ActionLists);
                        MonitorCollectionChanges(viewModel.ActionLists);
                        MonitorItemPropertyChanges(viewModel.ActionLists.ToList<INotifyPropertyChanged>());
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// The node's Id is cast to byte and passed to ActionList.FindById together with the
            /// site and controller ids.
            /// </summary>
            private CommandSettingsViewModel ReloadCommandDetail(AbstractTreeViewItem selectedItem)
            {
                CommandSettingsViewModel viewModel = null;
                CommandTreeViewItem item = selectedItem as CommandTreeViewItem;

                if (item != null)
                {
                    viewModel = ViewModelFactory.DefaultFactory.Get<CommandSettingsViewModel>();

                    if (viewModel != null)
                    {
                        // Load context
                        ActionList actionList = ActionList.FindById(item.Data.SiteId, item.Data.ControllerId, (byte)item.Data.Id);

                        // Update model
                        viewModel.SelectedController = ControllerInfo.FindById(item.Data.ControllerId);
                        viewModel.CommandModel = new DataModel<ActionList>(actionList);
                        MonitorItemPropertyChanges(new List<INotifyPropertyChanged> { actionList });
                    }
                }

                return viewModel;
            }

            /// <summary>
            /// The node's Data is the site id. The site's custom zones are sorted by name, and only
            /// the zone collection is watched, not the zones themselves.
            /// </summary>
            private CustomZoneListViewModel ReloadCustomZoneList(AbstractTreeViewItem selectedItem)
            {
                AllCustomZoneTreeViewItem item = selectedItem as AllCustomZoneTreeViewItem;
                CustomZoneListViewModel viewModel = ViewModelFactory.DefaultFactory.Get<CustomZoneListViewModel>();

                if (viewModel != null)
                {
                    // Convert view item
                    int siteId = item.Data;

                    // Load context
                    IList<CustomZone> customZones = CustomZone.FindBySite(siteId).OrderBy(cz => cz.Name).ToList();

                    // Update view model
                    viewModel.SelectedSiteId   = siteId;
                    viewModel.CustomZones = new AsyncObservableCollection<CustomZone>(customZones);
                    // For site 3 the title reads "Custom Zone(s) for 'SITE:3'".
                    viewModel.ViewTitle = String.Format("Custom Zone(s) for 'SITE:{0}'", siteId);
                    viewModel.Activate();
                    MonitorCollectionChanges(viewModel.CustomZones);
                }

                return viewModel;
            }


            /// <summary>
            /// The three overview loaders use no node data. Each returns the factory's view model
            /// when the node has the expected class, and null otherwise.
            /// </summary>
            private DiscoveryResultViewModel ReloadDiscoveryResultView(AbstractTreeViewItem selectedItem)
            {
                if (selectedItem is DiscoveryResultTreeViewItem)
                {
                    return ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();
                }

                return null;
            }

            private FirmwareUpgradeListViewModel ReloadUpgradeListView(AbstractTreeViewItem selectedItem)
            {
                if (selectedItem is FirmwareUpgradeTreeViewItem)
                {
                    return ViewModelFactory.DefaultFactory.Get<FirmwareUpgradeListViewModel>();
                }

                return null;
            }

            private SyncListViewModel ReloadSyncOverviewView(AbstractTreeViewItem selectedItem)
            {
                if (selectedItem is SyncOverviewTreeViewItem)
                {
                    return ViewModelFactory.DefaultFactory.Get<SyncListViewModel>();
                }

                return null;
            }

        #endregion

        #region Public node selector

            /// <summary>
            /// Selects the first node the active master reports; nothing happens when the master
            /// returns none.
            /// </summary>
            public void SelectFirstNode()
            {
                if (_ActiveTreeMaster != null)
                {
                    ITreeViewItem item = _ActiveTreeMaster.GetFirstNode();

                    if (item != null)
                    {
                        item.Select();
                    }
                }
            }

            /// <summary>
            /// Always targets the network tree's node, whatever view is active. It sets IsSelected
            /// instead of calling Select and leaves the node's visibility unchanged.
            /// </summary>
            public void SelectDiscoveryResult()
            {
                if (_NetworkTreeViewMaster != null && _NetworkTreeViewMaster.DiscoveryResultNode != null)
                {
                    _NetworkTreeViewMaster.DiscoveryResultNode.IsSelected = true;
                }
            }

            /// <summary>
            /// Also works on the network tree only. The node is made visible first so that the
            /// visibility check in ReloadSelectedViewModel does not reject it.
            /// </summary>
            public void SelectSyncList()
            {
                if (_NetworkTreeViewMaster != null && _NetworkTreeViewMaster.SyncListNode != null)
                {
                    // Ensure the sync list is visible before selecting it
                    _NetworkTreeViewMaster.SyncListNode.IsVisible = true;
                    _NetworkTreeViewMaster.SyncListNode.IsSelected = true;
                }
            }

            /// <summary>
            /// Works like SelectSyncList, but selects the node by calling Select instead of setting
            /// IsSelected.
            /// </summary>
            public void SelectFirmwareUpgradeList()
            {
                if (_NetworkTreeViewMaster != null && _NetworkTreeViewMaster.FirmwareUpgradeListNode != null)
                {
                    // Ensure the upgrade list is visible before selecting it
                    _NetworkTreeViewMaster.FirmwareUpgradeListNode.IsVisible = true;
                    _NetworkTreeViewMaster.FirmwareUpgradeListNode.Select();
                }
            }

            /// <summary>
            /// Searches the group nodes of the current view's master for the given controller and
            /// group id and selects the first match. Returns false when the master is not an
            /// AbstractTreeViewMaster or no node matches.
            /// </summary>
            public bool SelectGroupNode(int controllerId, int groupId)
            {
                AbstractTreeViewMaster treeMaster = CurrentTreeViewMaster as AbstractTreeViewMaster;

                if (treeMaster != null)
                {
                    IList<GroupTreeViewItem> matches = treeMaster.GroupNodes
                       .Where(groupItem => groupItem.Data.ControllerId == controllerId && groupItem.Data.GroupId == groupId)
                       .ToList();

                    if (matches.Any())
                    {
                        GroupTreeViewItem item = matches.First();
                        item.Select();

                        return true;
                    }
                }

                return false;
            }
        #endregion

        #region Other API

            /// <summary>
            /// Case-insensitive substring search over the current master's group descriptions. The
            /// text is lower-cased and trimmed, so "  Office " matches "Main office lights". An
            /// empty or blank text matches every group. The description argument must not be null.
            /// Returns null when the master is not an AbstractTreeViewMaster.
            /// </summary>
            public IList<GroupTreeViewItem> FilterGroupByDescription(string description)
            {
                description = description.ToLower().Trim();

                // The groups are matched again on every call, also for the same text, because the
                // quick search filters again on each step to pick up groups added, renamed or
                // removed since.
                AbstractTreeViewMaster treeMaster = CurrentTreeViewMaster as AbstractTreeViewMaster;

                if (treeMaster != null)
                {
                    // Perform query and cache results
                    IList<GroupTreeViewItem> matches = treeMaster.GroupNodes.Where(groupItem => groupItem.Data.Description.ToLower().Contains(description)).ToList();

                    _LastFilteredGroupResult = matches.ToList();
                    _LastQueryViewMode = CurrentViewMode;
                    _LastQueryText = description;

                    // Callers get the cached list itself, so changing the returned list also
                    // changes _LastFilteredGroupResult.
                    return _LastFilteredGroupResult;
                }

                return null;
            }

        #endregion

        #region Other viewmodel event listener

            /// <summary>
            /// Register for collection change, and unregistered last registered collection
            /// </summary>
            protected void MonitorCollectionChanges(INotifyCollectionChanged collection)
            {
                // Detaches the previous collection first, so at most one collection drives tree
                // updates.
                UnmonitorCollectionChanges();

                if (collection != null)
                {
                    // Kept so that a later call can detach it. Only another Monitor call replaces
                    // it, so loaders that watch items only leave the last list's collection
                    // subscription in place.
                    _ActiveCollection = collection;
                    _ActiveCollection.CollectionChanged += ActiveCollection_CollectionChanged;
                }
            }

            /// <summary>
            /// Removes both handlers, because the stored collection may have been registered
            /// through either Monitor method. Removing a handler that was not attached has no
            /// effect for ordinary events. The field itself is not cleared.
            /// </summary>
            protected void UnmonitorCollectionChanges()
            {
                if (_ActiveCollection != null)
                {
                    _ActiveCollection.CollectionChanged -= ActiveCollection_CollectionChanged;
                    _ActiveCollection.CollectionChanged -= ActiveCollection_CollectionRemoved;
                }
            }

            /// <summary>
            /// Variant for lists where only removals should reach the trees; added items are
            /// ignored.
            /// </summary>
            protected void MonitorCollectionRemoval(INotifyCollectionChanged collection)
            {
                UnmonitorCollectionChanges();

                if (collection != null)
                {
                    _ActiveCollection = collection;
                    _ActiveCollection.CollectionChanged += ActiveCollection_CollectionRemoved;
                }
            }

            /// <summary>
            /// registered event of changing active collection, as this is considered new
            /// </summary>
            protected void ActiveCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // If collection has changed, as this is considered new item (add or refresh);
                if (e.NewItems != null)
                {
                    // Add and Replace events carry the new items, and each one goes to both
                    // masters. For a Replace, this happens before the old item is removed below.
                    foreach (object item in e.NewItems)
                    {
                        _NetworkTreeViewMaster.AddControllerItem(item);
                        _BuildingTreeViewMaster.AddControllerItem(item);
                    }
                }

                // A Reset event, such as one from Clear, carries neither list, so clearing the
                // watched collection leaves the trees unchanged.
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        _NetworkTreeViewMaster.RemoveControllerItem(item);
                        _BuildingTreeViewMaster.RemoveControllerItem(item);
                    }
                }
            }

            /// <summary>
            /// registered event of removal from active collection
            /// </summary>
            protected void ActiveCollection_CollectionRemoved(object sender, NotifyCollectionChangedEventArgs e)
            {
                // The same removal step as in ActiveCollection_CollectionChanged, without the
                // adding part.
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        _NetworkTreeViewMaster.RemoveControllerItem(item);
                        _BuildingTreeViewMaster.RemoveControllerItem(item);
                    }
                }
            }

            /// <summary>
            /// Register for item's property change, and unregistered last registered items
            /// </summary>
            protected void MonitorItemPropertyChanges(IList<INotifyPropertyChanged> items)
            {
                // Replaces the previous item subscriptions. Callers mostly pass a ToList snapshot,
                // so items added to the view's collection later are not watched for renames until
                // the view is loaded again.
                UnmonitorItemPropertyChanges();

                if (items != null)
                {
                    // Stored so that exactly these objects can be detached later, even if the view
                    // model's collection has changed in the meantime.
                    _ActiveItems = items;

                    foreach (INotifyPropertyChanged item in items)
                    {
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                }
            }

            /// <summary>
            /// Detaches every stored item. _ActiveItems keeps its reference until the next
            /// MonitorItemPropertyChanges call replaces it.
            /// </summary>
            protected void UnmonitorItemPropertyChanges()
            {
                if (_ActiveItems != null)
                {
                    foreach (INotifyPropertyChanged item in _ActiveItems)
                    {
                        item.PropertyChanged -= Item_PropertyChanged;
                    }
                }
            }

            /// <summary>
            ///  registered event of items's property change
            /// </summary>
            protected void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only a Description change renames nodes; every other property change of a
                // watched item is ignored.
                if (e.PropertyName == "Description")
                {
                    UpdateItemName(sender);
                }
            }

            /// <summary>
            /// Process name update
            /// </summary>
            public void UpdateItemName(object item)
            {
                // Both masters receive the rename, so the node shows the new description in the
                // network and building trees alike.
                _NetworkTreeViewMaster.UpdateName(item);
                _BuildingTreeViewMaster.UpdateName(item);
            }

            /// <summary>
            /// registered event of enabled changed
            /// </summary>
            protected void OnEnabledChange(object item)
            {
                // Items that do not implement IControllerItem are ignored. Enabled items are added
                // to the network tree and disabled ones removed from it; the building tree is not
                // touched by enable changes.
                if (item != null && item is IControllerItem)
                {
                    bool isEnable = (item as IControllerItem).Enabled;

                    if (isEnable)
                    {
                        _NetworkTreeViewMaster.AddControllerItem(item);
                    }
                    else
                    {
                        _NetworkTreeViewMaster.RemoveControllerItem(item);
                    }
                }
            }

            /// <summary>
            /// registered event of saved to database
            /// </summary>
            protected void OnSavedToDatabase(object item)
            {
                // Only controller items are added, and only to the network tree.
                if (item != null && item is IControllerItem)
                {
                    _NetworkTreeViewMaster.AddControllerItem(item);
                }
            }

            /// <summary>
            /// The old node is removed using a throw-away Sequence with the site, controller,
            /// previous id and the code generated from that id. The sequence is then reloaded under
            /// its new id and added to both trees.
            /// </summary>
            private void OnSequenceIdUpdated(int previousSequenceId, Sequence sequence)
            {
                Sequence oldSequence = new Sequence()
                {
                    SiteId = sequence.SiteId,
                    ControllerId = sequence.ControllerId,
                    Id = previousSequenceId,
                    Code = Sequence.GenerateCode(previousSequenceId)
                };

                // Removal runs before the reload and happens even when the reload then finds
                // nothing, in which case only the warning remains.
                RemoveControllerItem(oldSequence);

                Sequence newSequence = Sequence.FindByID(sequence.ControllerId, sequence.Id);

                if (newSequence != null)
                {
                    AddControllerItem(newSequence);
                }
                else
                {
                    // The controller id is formatted with three digits, so controller 5 appears as
                    // 005.
                    AppLoggerService.DefaultService.Warn(String.Format(
                        "Sequence 'CTRL:{0:000}/{1}' on OnSequenceIdUpdated event: ", sequence.ControllerId, sequence.Code));
                }


            }

            private void OnHolidayIdUpdated(int previousHolidayId, Holiday holiday)
            {
                // Holidays without an Id are ignored entirely. The old node is identified by an
                // object from Holiday.CreateNew that carries the previous id.
                if (holiday.Id != null)
                {
                    Holiday oldHoliday = Holiday.CreateNew(holiday.SiteId, holiday.ControllerId, previousHolidayId);
                    RemoveControllerItem(oldHoliday);

                    // The new id is cast to int for the lookup; a failed lookup leaves the old
                    // node removed and only logs a warning.
                    Holiday newHoliday = Holiday.FindById(holiday.ControllerId, (int)holiday.Id);

                    if (newHoliday != null)
                    {
                        AddControllerItem(newHoliday);
                    }
                    else
                    {
                        AppLoggerService.DefaultService.Warn(String.Format(
                            "Holiday 'CTRL:{0:000}/{1}' on OnHolidayIdUpdated event: ", holiday.ControllerId, holiday.Code));
                    }
                }
            }

            private void OnTimerIdUpdated(int previousTimerId, Timer timer)
            {
                // The same replacement as in OnHolidayIdUpdated, but the new id is narrowed to
                // byte for Timer.FindByID.
                if (timer.Id != null)
                {
                    Timer oldTimer = Timer.CreateNew(timer.SiteId, timer.ControllerId, previousTimerId);
                    RemoveControllerItem(oldTimer);

                    Timer newTimer = Timer.FindByID(timer.ControllerId, (byte)timer.Id.Value);

                    if (newTimer != null)
                    {
                        AddControllerItem(newTimer);
                    }
                    else
                    {
                        AppLoggerService.DefaultService.Warn(String.Format(
                            "Timer 'CTRL:{0:000}/{1}' on OnTimerIdUpdated event: ", timer.ControllerId, timer.Code));
                    }
                }
            }

        #endregion

        #region Private methods

            /// <summary>
            /// Counterpart of AddControllerItem: removes the item from both masters.
            /// </summary>
            protected void RemoveControllerItem(object item)
            {
                _NetworkTreeViewMaster.RemoveControllerItem(item);
                _BuildingTreeViewMaster.RemoveControllerItem(item);
            }

        #endregion

            /// <summary>
            /// Unmarks the node, then clears the selection through the property so that the change
            /// is raised. ReloadSelectedViewModel then finds no item, and SelectedViewModel keeps
            /// the last view. Nothing happens when no node is selected.
            /// </summary>
            public void ClearSelection()
            {
                if (_SelectedTreeViewItem != null)
                {
                    _SelectedTreeViewItem.IsSelected = false;
                    SelectedTreeViewItem = null;
                }
            }
    }
}
