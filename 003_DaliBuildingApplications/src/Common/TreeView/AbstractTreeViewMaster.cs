/*
 * Builds and maintains the navigation tree on the main view. Sites sit at the root, with building
 * levels, addresses and controllers below them. Each controller holds containers for groups,
 * timers, holidays, I/O, devices, network values, sequences and command lists, and each site holds
 * a custom-zone container. Initialise wires the shared commands and creates the site nodes; deeper
 * nodes are created when GenerateChildren is called for a parent, which dispatches on the parent's
 * runtime type. Every registered node is kept in _AllNodes and in a per-type dictionary keyed by
 * the node's Key, and AddChild inserts children in ordinal key order while refusing duplicate
 * keys. The add, remove and rename methods keep these dictionaries in step with data changes, and
 * the command handlers act on the MainViewModel's selected site, level or address node.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;

using System.Waf.Foundation;
using System.Waf.Applications;

using Dali.Data;
using Dali.Common;

using Lorsalix.App.Common.Loggers;
using System.Threading.Tasks;
using Lorsalix.App.Common;

using DaliBuilding.Applications.ViewModels;
using System.Threading;

namespace DaliBuilding.Applications.Common.TreeView
{
	/// <summary>
	/// Subclasses can override the virtual build, add, remove and insertion methods, but each path
	/// must register a node's key in _AllNodes only once, because Dictionary.Add throws on a
	/// repeated key.
	/// </summary>
	public abstract class AbstractTreeViewMaster : ITreeViewMaster
	{
        /// <summary>
        /// Root collection of the tree, supplied by Initialise and null before that, which is why
        /// RemoveAllController checks it first. Site nodes are inserted here, and entries flagged
        /// IsPermanent survive RemoveAllController.
        /// </summary>
        protected AsyncObservableCollection<ITreeViewItem> _MainTreeView = null;
        /// <summary>
        /// Set by TreeViewItem_Changed; nothing in this class clears it.
        /// </summary>
        protected ITreeViewItem _SelectedNode;

        /// <summary>
        /// Every registered node by Key, across all node types, so keys must be unique tree-wide.
        /// AddChild consults it to reject duplicates, and GetById reads from it.
        /// </summary>
        protected Dictionary<string, AbstractTreeViewItem> _AllNodes = new Dictionary<string, AbstractTreeViewItem>();

        /// <summary>
        /// The per-type indexes serve lookups from data objects in UpdateName, AddControllerItem,
        /// RemoveControllerItem and TrySelect. Entries leave through TreeView_OnTreeViewItemRemoved
        /// or all at once in RemoveAllController.
        /// </summary>
        protected Dictionary<string, SiteTreeViewItem> _SiteNodes = new Dictionary<string, SiteTreeViewItem>();
        /// <summary>
        /// Lets a later GenerateSiteChildren call for the same site and level merge controllers
        /// into the existing level node instead of creating a second one.
        /// </summary>
        protected Dictionary<string, LevelTreeViewItem> _LevelNodes = new Dictionary<string, LevelTreeViewItem>();
        /// <summary>
        /// Plays the same merging role for address nodes in GenerateLevelChildren.
        /// </summary>
        protected Dictionary<string, AddressTreeViewItem> _AddressNodes = new Dictionary<string, AddressTreeViewItem>();
        /// <summary>
        /// AddControllerItem and RemoveControllerItem look controllers up here, so an item whose
        /// controller has no entry is ignored by both.
        /// </summary>
        protected Dictionary<string, ControllerTreeViewItem> _ControllerNodes = new Dictionary<string, ControllerTreeViewItem>();

        protected Dictionary<string, GroupTreeViewItem> _GroupNodes = new Dictionary<string, GroupTreeViewItem>();
        protected Dictionary<string, TimerTreeViewItem> _TimerNodes = new Dictionary<string, TimerTreeViewItem>();
        protected Dictionary<string, HolidayTreeViewItem> _HolidayNodes = new Dictionary<string, HolidayTreeViewItem>();
        protected Dictionary<string, IOTreeViewItem> _IONodes = new Dictionary<string, IOTreeViewItem>();
        protected Dictionary<string, InputTreeViewItem> _InputNodes = new Dictionary<string, InputTreeViewItem>();
        protected Dictionary<string, OutputTreeViewItem> _OutputNodes = new Dictionary<string, OutputTreeViewItem>();
        /// <summary>
        /// Holds device, ECD and ECG nodes alike, as the removal switch in
        /// TreeView_OnTreeViewItemRemoved shows.
        /// </summary>
        protected Dictionary<string, DeviceTreeViewItem> _DeviceNodes = new Dictionary<string, DeviceTreeViewItem>();
        protected Dictionary<string, NVTreeViewItem> _NVNodes = new Dictionary<string, NVTreeViewItem>();
        protected Dictionary<string, SequenceTreeViewItem> _SequenceNodes = new Dictionary<string, SequenceTreeViewItem>();
        protected Dictionary<string, CommandTreeViewItem> _CommandNodes = new Dictionary<string, CommandTreeViewItem>();
        /// <summary>
        /// Keyed by the zone ID alone, so UpdateName can find a zone without knowing its site.
        /// </summary>
        protected Dictionary<string, CustomZoneTreeViewItem> _CustomZoneNodes = new Dictionary<string, CustomZoneTreeViewItem>();

        /// <summary>
        /// Shared command instances created once in WireCommands and handed to site, level and
        /// address nodes. Every handler acts on MainViewModel.SelectedTreeViewItem, not on the node
        /// the command was taken from.
        /// </summary>
        protected ICommand _ImportAllCommand;
        protected ICommand _ExportAllCommand;

        protected ICommand _SyncAllCommand;
        protected ICommand _UpgradeFirmwareCommand;
        protected ICommand _EditCustomZoneCommand;
        protected ICommand _UpdateLayoutPropertiesCommand;
        protected ICommand _ViewLayoutCommand;

        protected ICommand _LocationSettingsCommand;

        /// <summary>
        /// Kept in a field so that ImportAll and ExportAll subscribe, and
        /// CurrentProgressStatus_PropertyChanged unsubscribes, one and the same delegate.
        /// </summary>
        protected PropertyChangedEventHandler EventHandler;

        public AbstractTreeViewMaster()
        {
            EventHandler = new PropertyChangedEventHandler(CurrentProgressStatus_PropertyChanged);
        }

		/// <summary>
		/// May still refer to a node that has since been deselected or removed, because only a true
		/// IsSelected updates it.
		/// </summary>
		public ITreeViewItem SelectedNode
		{
			get { return _SelectedNode; }
		}

        /// <summary>
        /// Must run before any member that touches the root collection. Commands are wired first
        /// because GenerateSiteTreeViewItem copies the command fields into each site; reversing the
        /// order would give the sites null commands.
        /// </summary>
        public virtual void Initialise(AsyncObservableCollection<ITreeViewItem> mainTreeView, IList<ControllerInfo> controllersAvailable)
        {
            _MainTreeView = mainTreeView;

            WireCommands();

            // generate node tree #####################################################################

            GenerateNodes(controllersAvailable);
        }

        /// <summary>
        /// Creates one DelegateCommand per handler. Calling it again replaces the fields, but nodes
        /// already built keep the earlier instances.
        /// </summary>
        protected void WireCommands()
        {
            _ImportAllCommand = new DelegateCommand(ImportAll);
            _ExportAllCommand = new DelegateCommand(ExportAll);
            _SyncAllCommand = new DelegateCommand(SyncAll);
            _UpgradeFirmwareCommand = new DelegateCommand(UpgradeFirmware);
            _EditCustomZoneCommand = new DelegateCommand(EditCustomZone);
            _UpdateLayoutPropertiesCommand = new DelegateCommand(UpdateLayoutProperties);
            _ViewLayoutCommand = new DelegateCommand(ViewLayout);
            _LocationSettingsCommand = new DelegateCommand(ViewLocationSettings);
        }

        /// <summary>
        /// Creates one root node per distinct SiteId, in ascending order, each holding only that
        /// site's controllers. Example: controllers with SiteId 2, 1, 2 yield site 1 with one
        /// controller and site 2 with two. Only sites are built here; levels and lower nodes follow
        /// through GenerateChildren.
        /// </summary>
        protected virtual void GenerateNodes(IList<ControllerInfo> controllersAvailable)
        {
            //Level 0 - Site
            IEnumerable<int> siteIds = controllersAvailable.Select(c => c.SiteId).Distinct().OrderBy(id => id);
            foreach (int siteId in siteIds)
            {
                List<ControllerInfo> ctrlls = controllersAvailable.Where(c => c.SiteId == siteId).ToList();
                GenerateSiteTreeViewItem(siteId, ctrlls);
            }
        }

        /// <summary>
        /// Builds a root site node with a null parent, expands it and gives it all eight shared
        /// commands. It then attaches listeners and inserts it at its key position among the root's
        /// sites. The node is registered directly rather than through AddChild, so there is no
        /// duplicate check: a second site with the same key makes _SiteNodes.Add throw, which is
        /// why AddController checks _SiteNodes first.
        /// </summary>
        protected void GenerateSiteTreeViewItem(int siteId, List<ControllerInfo> controllers)
        {
            SiteTreeViewItem site = new SiteTreeViewItem(siteId, controllers, this, null);
            site.IsExpanded = true;
            site.ImportAllCommand = _ImportAllCommand;
            site.ExportAllCommand = _ExportAllCommand;

            site.SyncAllCommand = _SyncAllCommand;
            site.UpgradeFirmwareCommand = _UpgradeFirmwareCommand;
            site.EditCustomZoneCommand = _EditCustomZoneCommand;
            site.UpdateLayoutPropertiesCommand = _UpdateLayoutPropertiesCommand;
            site.ViewLayoutCommand = _ViewLayoutCommand;
            // Only site nodes receive the custom-zone and location-settings commands, matching
            // EditCustomZone and ViewLocationSettings, which act only on a SiteTreeViewItem.
            site.LocationSettingsCommand = _LocationSettingsCommand;

            //Add Listener
            AddListener(site);

            AddChildToRoot(site);

            _SiteNodes.Add(site.Key, site);
            _AllNodes.Add(site.Key, site);
        }

        /// <summary>
        /// If the controller's site node exists, the controller is handed to that site unless it is
        /// already listed, so repeated calls are harmless. Otherwise a new site node is built
        /// around this controller alone.
        /// </summary>
        public virtual void AddController(ControllerInfo controller)
        {
            string key = SiteTreeViewItem.GenerateKey(controller.SiteId);
            if (_SiteNodes.ContainsKey(key))
            {
                SiteTreeViewItem siteNode = _SiteNodes[key];

                // Matches on both SiteId and ControllerId, so the same controller id under another
                // site counts as new.
                bool ctrlExist = siteNode.Controllers.Any(ctrl => ctrl.SiteId == controller.SiteId && ctrl.ControllerId == controller.ControllerId);
                if (!ctrlExist)
                {
                    siteNode.AddControllers(new List<ControllerInfo>() { controller });
                }
            }
            else
            {
                GenerateSiteTreeViewItem(controller.SiteId, new List<ControllerInfo>() { controller });
            }
        }

        /// <summary>
        /// Adds a tree node for a new data item. Controller-owned items need their controller's
        /// node in _ControllerNodes, together with the containers GenerateControllerChildren puts
        /// on it; without that node nothing is added. Custom zones go under their site's
        /// custom-zone container. Any other item type leaves node null, and the method then does
        /// nothing.
        /// </summary>
        public virtual void AddControllerItem(object item)
        {
            AbstractTreeViewItem node = null;

            if (item is IControllerItem)
            {
                IControllerItem controller = (IControllerItem)item;
                string key = ControllerTreeViewItem.GenerateKey(controller.SiteId, controller.ControllerId);
                if (_ControllerNodes.ContainsKey(key))
                {
                    ControllerTreeViewItem ctrl = _ControllerNodes[key];

                    // The first matching type test wins. Each branch asks the container to build
                    // the node and indexes it in the per-type dictionary, where Add throws if that
                    // key is already present.
                    if (item is Group)
                    {
                        node = ctrl.AllGroupChildren.AddGroup(item as Group);

                        _GroupNodes.Add(node.Key, node as GroupTreeViewItem);
                    }
                    else if (item is Dali.Data.Timer)
                    {
                        node = ctrl.AllTimerChildren.AddTimer(item as Dali.Data.Timer);

                        _TimerNodes.Add(node.Key, node as TimerTreeViewItem);
                    }
                    else if (item is Holiday)
                    {
                        node = ctrl.AllHolidayChildren.AddHoliday(item as Holiday);

                        _HolidayNodes.Add(node.Key, node as HolidayTreeViewItem);
                    }
                    else if (item is Input)
                    {
                        // Inputs and outputs share the I/O container but are indexed separately in
                        // _InputNodes and _OutputNodes.
                        node = ctrl.AllIOChildren.AddInput(item as Input);

                        _InputNodes.Add(node.Key, node as InputTreeViewItem);
                    }
                    else if (item is Output)
                    {
                        node = ctrl.AllIOChildren.AddOutput(item as Output);

                        _OutputNodes.Add(node.Key, node as OutputTreeViewItem);
                    }
                    else if (item is Dali.Data.Point)
                    {
                        node = ctrl.AllDeviceChildren.AddPoint(item as Dali.Data.Point);

                        _DeviceNodes.Add(node.Key, node as DeviceTreeViewItem);
                    }
                    else if (item is NetworkValue)
                    {
                        node = ctrl.AllNVChildren.AddNV(item as NetworkValue);

                        _NVNodes.Add(node.Key, node as NVTreeViewItem);
                    }
                    else if (item is Sequence)
                    {
                        node = ctrl.AllSequenceChildren.AddSequence(item as Sequence);

                        _SequenceNodes.Add(node.Key, node as SequenceTreeViewItem);
                    }
                    else if (item is ActionList)
                    {
                        node = ctrl.AllCommandChildren.AddCommand(item as ActionList);

                        _CommandNodes.Add(node.Key, node as CommandTreeViewItem);
                    }
                }
            }
            else if (item is CustomZone)
            {
                CustomZone customZone = (CustomZone)item;

                // The key is built inline rather than through SiteTreeViewItem.GenerateKey, so the
                // lookup finds a site only while site keys keep this SITE:<id> form.
                string key = string.Format("SITE:{0}", customZone.SiteID.Value);
                if (_SiteNodes.ContainsKey(key))
                {
                    SiteTreeViewItem siteNode = _SiteNodes[key];

                    // Custom zone nodes added here go into _CustomZoneNodes, and into _AllNodes
                    // below.
                    node = siteNode.AllCustomZoneChildren.AddCustomZone(customZone);
                    // Unlike the controller branches, this branch tolerates a null node and an
                    // already-indexed key.
                    if (node != null && !_CustomZoneNodes.ContainsKey(node.Key))
                    {
                        _CustomZoneNodes.Add(node.Key, node as CustomZoneTreeViewItem);
                    }
                }
            }

            // Common tail for every branch: listeners are attached and the node is put in
            // _AllNodes only when its key is new, so a repeated key neither subscribes twice nor
            // throws here.
            if (node != null && !_AllNodes.ContainsKey(node.Key))
            {
                AddListener(node);

                _AllNodes.Add(node.Key, node);
            }
        }

        /// <summary>
        /// Removes the tree node for a deleted data item, using the same type dispatch as
        /// AddControllerItem. Each branch asks the container to remove the node, then rebuilds the
        /// key from the item's SiteId, ControllerId and Code and drops the per-type entry if one
        /// exists. _AllNodes and the listeners are not touched here; they change only when
        /// TreeView_OnTreeViewItemRemoved runs for the node.
        /// </summary>
        public virtual void RemoveControllerItem(object item)
        {
            if (item is IControllerItem)
            {
                IControllerItem controller = (IControllerItem)item;

                string key = ControllerTreeViewItem.GenerateKey(controller.SiteId, controller.ControllerId);
                if (_ControllerNodes.ContainsKey(key))
                {
                    ControllerTreeViewItem ctrl = _ControllerNodes[key];

                    if (item is Group)
                    {
                        Group group = item as Group;

                        ctrl.AllGroupChildren.RemoveGroup(item as Group);

                        // The key is derived from the data item, not taken from the removed node,
                        // so it must match the key the node was registered under.
                        key = GroupTreeViewItem.GenerateKey(group.SiteId, group.ControllerId, group.Code);
                        if (_GroupNodes.ContainsKey(key))
                        {
                            _GroupNodes.Remove(key);
                        }
                    }
                    else if (item is Dali.Data.Timer)
                    {
                        Dali.Data.Timer timer = item as Dali.Data.Timer;

                        ctrl.AllTimerChildren.RemoveTimer(timer);

                        key = TimerTreeViewItem.GenerateKey(timer.SiteId, timer.ControllerId, timer.Code);
                        if (_TimerNodes.ContainsKey(key))
                        {
                            _TimerNodes.Remove(key);
                        }
                    }
                    else if (item is Holiday)
                    {
                        Holiday holiday = item as Holiday;

                        ctrl.AllHolidayChildren.RemoveHoliday(holiday);

                        key = HolidayTreeViewItem.GenerateKey(holiday.SiteId, holiday.ControllerId, holiday.Code);
                        if (_HolidayNodes.ContainsKey(key))
                        {
                            _HolidayNodes.Remove(key);
                        }
                    }
                    else if (item is Input)
                    {
                        Input input = item as Input;

                        ctrl.AllIOChildren.RemoveInput(input);

                        key = InputTreeViewItem.GenerateKey(input.SiteId, input.ControllerId, input.Code);
                        if (_InputNodes.ContainsKey(key))
                        {
                            _InputNodes.Remove(key);
                        }
                    }
                    else if (item is Output)
                    {
                        Output output = item as Output;

                        ctrl.AllIOChildren.RemoveOutput(output);

                        key = OutputTreeViewItem.GenerateKey(output.SiteId, output.ControllerId, output.Code);
                        if (_OutputNodes.ContainsKey(key))
                        {
                            _OutputNodes.Remove(key);
                        }
                    }
                    else if (item is Dali.Data.Point)
                    {
                        Dali.Data.Point device = item as Dali.Data.Point;

                        ctrl.AllDeviceChildren.RemovePoint(device);

                        key = DeviceTreeViewItem.GenerateKey(device.SiteId, device.ControllerId, device.Code);
                        if (_DeviceNodes.ContainsKey(key))
                        {
                            _DeviceNodes.Remove(key);
                        }
                    }
                    else if (item is NetworkValue)
                    {
                        NetworkValue nv = item as NetworkValue;

                        ctrl.AllNVChildren.RemoveNV(nv);

                        key = NVTreeViewItem.GenerateKey(nv.SiteId, nv.ControllerId, nv.Code);
                        if (_NVNodes.ContainsKey(key))
                        {
                            _NVNodes.Remove(key);
                        }
                    }
                    else if (item is Sequence)
                    {
                        Sequence sequence = item as Sequence;

                        ctrl.AllSequenceChildren.RemoveSequence(sequence);

                        key = SequenceTreeViewItem.GenerateKey(sequence.SiteId, sequence.ControllerId, sequence.Code);
                        if (_SequenceNodes.ContainsKey(key))
                        {
                            _SequenceNodes.Remove(key);
                        }
                    }
                    else if (item is ActionList)
                    {
                        ActionList command = item as ActionList;

                        ctrl.AllCommandChildren.RemoveCommand(command);

                        key = CommandTreeViewItem.GenerateKey(command.SiteId, command.ControllerId, command.Code);
                        if (_CommandNodes.ContainsKey(key))
                        {
                            _CommandNodes.Remove(key);
                        }
                    }
                }
            }
            else if (item is CustomZone)
            {
                // A custom zone is removed from its site's container only; its _CustomZoneNodes
                // entry is left to TreeView_OnTreeViewItemRemoved.
                CustomZone customZone = (CustomZone)item;

                string key = string.Format("SITE:{0}", customZone.SiteID.Value);
                if (_SiteNodes.ContainsKey(key))
                {
                    SiteTreeViewItem siteNode = _SiteNodes[key];

                    siteNode.AllCustomZoneChildren.RemoveCustomZone(customZone);
                }
            }
        }

        /// <summary>
        /// Refreshes the node that shows an edited item. Each branch rebuilds the key from the
        /// item's identifiers, and an item with no indexed node is ignored. Labels use the pattern
        /// {0:00}/{1}: a numeric Code of 5 with description Hall gives 05/Hall, while a code of 123
        /// keeps all three digits.
        /// </summary>
        public virtual void UpdateName(object item)
        {
            string key = string.Empty;
            if(item is Group)
            {
                Group group = item as Group;
                key = GroupTreeViewItem.GenerateKey(group.SiteId, group.ControllerId, group.Code);
                if (_GroupNodes.ContainsKey(key))
                {
                    GroupTreeViewItem treeViewItem = _GroupNodes[key];
                    // Group is the only branch that also copies the description into the node's
                    // data object before relabelling.
                    treeViewItem.Data.Description = group.Description;
                    treeViewItem.Label = string.Format("{0:00}/{1}", group.Code, group.Description);
                }
            }
            else if(item is Dali.Data.Timer)
            {
                Dali.Data.Timer timer = item as Dali.Data.Timer;
                // The timer key is built with TimerTreeViewItem.GenerateKey, the same format the
                // timer nodes are registered with.
                key = TimerTreeViewItem.GenerateKey(timer.SiteId, timer.ControllerId, timer.Code);
                if(_TimerNodes.ContainsKey(key))
                {
                    TimerTreeViewItem treeViewItem = _TimerNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", timer.Code, timer.Description);
                }
            }
            else if(item is Dali.Data.Holiday)
            {
                Dali.Data.Holiday holiday = item as Dali.Data.Holiday;
                key = HolidayTreeViewItem.GenerateKey(holiday.SiteId, holiday.ControllerId, holiday.Code);
                if (_HolidayNodes.ContainsKey(key))
                {
                    HolidayTreeViewItem treeViewItem = _HolidayNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", holiday.Code, holiday.Description);
                }
            }
            else if (item is Dali.Data.Input)
            {
                Dali.Data.Input input = item as Dali.Data.Input;
                key = InputTreeViewItem.GenerateKey(input.SiteId, input.ControllerId, input.Code);
                if (_InputNodes.ContainsKey(key))
                {
                    InputTreeViewItem treeViewItem = _InputNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", input.Code, input.Description);
                }
            }
            else if (item is Dali.Data.Output)
            {
                Dali.Data.Output output = item as Dali.Data.Output;
                key = OutputTreeViewItem.GenerateKey(output.SiteId, output.ControllerId, output.Code);
                if (_OutputNodes.ContainsKey(key))
                {
                    OutputTreeViewItem treeViewItem = _OutputNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", output.Code, output.Description);
                }
            }
            else if (item is Dali.Data.NetworkValue)
            {
                Dali.Data.NetworkValue nv = item as Dali.Data.NetworkValue;
                key = NVTreeViewItem.GenerateKey(nv.SiteId, nv.ControllerId, nv.Code);
                if (_NVNodes.ContainsKey(key))
                {
                    NVTreeViewItem treeViewItem = _NVNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", nv.Code, nv.Description);
                }
            }
            else if (item is Dali.Data.Sequence)
            {
                Dali.Data.Sequence sequence = item as Dali.Data.Sequence;
                key = SequenceTreeViewItem.GenerateKey(sequence.SiteId, sequence.ControllerId, sequence.Code);
                if (_SequenceNodes.ContainsKey(key))
                {
                    SequenceTreeViewItem treeViewItem = _SequenceNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", sequence.Code, sequence.Description);
                }
            }
            else if (item is Dali.Data.ActionList)
            {
                Dali.Data.ActionList command = item as Dali.Data.ActionList;
                key = CommandTreeViewItem.GenerateKey(command.SiteId, command.ControllerId, command.Code);
                if (_CommandNodes.ContainsKey(key))
                {
                    CommandTreeViewItem treeViewItem = _CommandNodes[key];
                    treeViewItem.Label = string.Format("{0:00}/{1}", command.Code, command.Description);
                }
            }
            else if (item is Dali.Data.ControllerInfo)
            {
                Dali.Data.ControllerInfo ctrll = item as Dali.Data.ControllerInfo;
                key = ControllerTreeViewItem.GenerateKey(ctrll.SiteId, ctrll.ControllerId);
                if (_ControllerNodes.ContainsKey(key))
                {
                    ControllerTreeViewItem treeViewItem = _ControllerNodes[key];
                    // For a controller only the IP address of the node's first ControllerInfo is
                    // updated; the label is left as it is.
                    treeViewItem.Controllers.First().IPAddress = ctrll.IPAddress;
                }
            }
            else if (item is Dali.Data.CustomZone)
            {
                Dali.Data.CustomZone cz = item as Dali.Data.CustomZone;
                key = CustomZoneTreeViewItem.GenerateKey(cz.ID);
                if (_CustomZoneNodes.ContainsKey(key))
                {
                    CustomZoneTreeViewItem treeViewItem = _CustomZoneNodes[key];
                    // Custom zones are labelled with the plain name, without a code prefix.
                    treeViewItem.Label = cz.Name;
                }
            }
        }

        /// <summary>
        /// Removes the controller from the first site whose Contains reports its ControllerId, and
        /// does nothing when no site matches. A site left with no controllers is deselected,
        /// destroyed and taken off the root collection. _SiteNodes and _AllNodes change only if
        /// TreeView_OnTreeViewItemRemoved is raised for that site.
        /// </summary>
        public virtual void RemoveController(ControllerInfo controller)
        {
            IEnumerable<SiteTreeViewItem> node = _SiteNodes.Values.Where(item => item.Contains(controller.ControllerId));
            if (node.Any())
            {
                SiteTreeViewItem siteItem = node.First();
                siteItem.RemoveController(controller);

                //if no more children, remove parents if exists!
                if (!siteItem.Controllers.Any())
                {
                    siteItem.IsSelected = false;

                    siteItem.Destroy();

                    _MainTreeView.Remove(siteItem);
                }
            }
        }

        /// <summary>
        /// Clears the tree for a reload. Every root node not flagged IsPermanent is destroyed, when
        /// it is an AbstractTreeViewItem, and removed; then all indexes are emptied. Does nothing
        /// before Initialise has supplied a root collection.
        /// </summary>
        public virtual void RemoveAllController()
        {
            if (_MainTreeView != null)
            { 
                // Iterates over a snapshot, because removing from _MainTreeView while enumerating
                // it directly would throw InvalidOperationException.
                IList<ITreeViewItem> copyList = _MainTreeView.ToList();
                foreach (ITreeViewItem node in copyList)
                {
                    if (!node.IsPermanent)
                    {
                        AbstractTreeViewItem tvi = node as AbstractTreeViewItem;
                        if (tvi != null)
                        {
                            tvi.Destroy();
                        }

                        _MainTreeView.Remove(node);
                    }
                }

                // The indexes are cleared wholesale after the loop, regardless of which removal
                // events the Destroy calls raised.
                _AllNodes.Clear();

                _SiteNodes.Clear();
                _LevelNodes.Clear();
                _AddressNodes.Clear();
                _ControllerNodes.Clear();
                _GroupNodes.Clear();
                _TimerNodes.Clear();
                _HolidayNodes.Clear();
                _IONodes.Clear();
                _InputNodes.Clear();
                _OutputNodes.Clear();
                _DeviceNodes.Clear();
                _NVNodes.Clear();
                _SequenceNodes.Clear();
                _CommandNodes.Clear();
                _CustomZoneNodes.Clear();
            }
        }

        /// <summary>
        /// Returns at once. A task started with Task.Factory.StartNew sleeps for delay
        /// milliseconds, then calls TrySelect(node) on the task's thread and discards its result. A
        /// null node is checked only after the wait.
        /// </summary>
        public virtual void TrySelect(ITreeViewItem node, int delay)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(delay);
                if (node != null)
                {
                    TrySelect(node);
                }
            });
        }

        /// <summary>
        /// Selects the registered node whose key equals node.Key, so an older instance with the
        /// same key selects its current counterpart. Only group, level and site nodes are searched;
        /// other types, unknown keys and a null node return false. Example: a level node with key K
        /// selects _LevelNodes[K] and returns true.
        /// </summary>
        public virtual bool TrySelect(ITreeViewItem node)
        {
            ITreeViewItem found = null;
            if (node is GroupTreeViewItem)
            {
                if (_GroupNodes.ContainsKey(node.Key))
                {
                    found = _GroupNodes[node.Key];
                }
            }
            else if (node is LevelTreeViewItem)
            {
                if (_LevelNodes.ContainsKey(node.Key))
                {
                    found = _LevelNodes[node.Key];
                }
            }
            else if (node is SiteTreeViewItem && _SiteNodes.ContainsKey(node.Key))
            {
                found = _SiteNodes[node.Key];
            }

            if (found != null)
            {
                found.Select();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the children of a node, chosen by the parent's runtime type; an unmatched type
        /// does nothing. controllersToAdd is used only for site, level and address parents, while
        /// the container builders read their items from the parent's data.
        /// </summary>
        public virtual void GenerateChildren(ITreeViewItem parent, IList<ControllerInfo> controllersToAdd)
        {
            if (parent is SiteTreeViewItem)
            {
                GenerateSiteChildren(parent as SiteTreeViewItem, controllersToAdd);
            }
            else if (parent is LevelTreeViewItem)
            {
                GenerateLevelChildren(parent as LevelTreeViewItem, controllersToAdd);
            }
            else if (parent is AddressTreeViewItem)
            {
                GenerateAddressChildren(parent as AddressTreeViewItem, controllersToAdd);
            }
            else if (parent is ControllerTreeViewItem)
            {
                GenerateControllerChildren(parent as ControllerTreeViewItem);
            }
            else if (parent is AllGroupTreeViewItem)
            {
                GenerateAllGroupChildren(parent as AllGroupTreeViewItem);
            }
            else if (parent is AllTimerTreeViewItem)
            {
                GenerateAllTimerChildren(parent as AllTimerTreeViewItem);
            }
            else if (parent is AllSequenceTreeViewItem)
            {
                GenerateAllSequenceChildren(parent as AllSequenceTreeViewItem);
            }
            else if (parent is AllDeviceTreeViewItem)
            {
                GenerateAllDeviceChildren(parent as AllDeviceTreeViewItem);
            }
            else if (parent is AllNVTreeViewItem)
            {
                GenerateAllNVChildren(parent as AllNVTreeViewItem);
            }
            else if (parent is AllHolidayTreeViewItem)
            {
                GenerateAllHolidayChildren(parent as AllHolidayTreeViewItem);
            }
            else if (parent is AllIOTreeViewItem)
            {
                GenerateAllIOChildren(parent as AllIOTreeViewItem);
            }
            else if (parent is AllCommandTreeViewItem)
            {
                GenerateAllCommandChildren(parent as AllCommandTreeViewItem);
            }
            else if (parent is AllCustomZoneTreeViewItem)
            {
                GenerateAllCustomZoneChildren(parent as AllCustomZoneTreeViewItem);
            }
        }

        /// <summary>
        /// Creates one level node per distinct BuildingLevel in controllersToAdd, in ascending
        /// order, and controllers without a BuildingLevel get no level node. Afterwards the site's
        /// custom-zone container is created if the site has none yet.
        /// </summary>
        protected virtual void GenerateSiteChildren(SiteTreeViewItem parent, IList<ControllerInfo> controllersToAdd)
        {
            if (parent != null)
            {
                IEnumerable<int> lvls = controllersToAdd.Where(c => c.BuildingLevel.HasValue).Select(c => c.BuildingLevel.HasValue ? c.BuildingLevel.Value : 0).Distinct().OrderBy(lvl => lvl);
                foreach (int level in lvls)
                {
                    // Comparing the nullable BuildingLevel with an int is false for null. Example:
                    // levels 2, null, 2, 1 give level 1 with one controller and level 2 with two,
                    // and the controller without a level is left out.
                    List<ControllerInfo> ctrlls = controllersToAdd.Where(c => c.BuildingLevel == level).ToList();

                    String key = LevelTreeViewItem.GenerateKey(parent.Data, level);

                    // A later call for the same site and level adds to the node built earlier.
                    if (_LevelNodes.ContainsKey(key))
                    {
                        //Add new controllers to exiting level node
                        _LevelNodes[key].AddControllers(ctrlls);
                    }
                    else
                    {
                        // Level nodes get the same shared commands as sites, except custom-zone
                        // editing and location settings.
                        LevelTreeViewItem node = new LevelTreeViewItem(level, ctrlls, this, parent);
                        node.ImportAllCommand = _ImportAllCommand;
                        node.ExportAllCommand = _ExportAllCommand;

                        node.SyncAllCommand = _SyncAllCommand;
                        node.UpgradeFirmwareCommand = _UpgradeFirmwareCommand;
                        node.UpdateLayoutPropertiesCommand = _UpdateLayoutPropertiesCommand;
                        node.ViewLayoutCommand = _ViewLayoutCommand;

                        // The level is indexed only if AddChild accepts it; a duplicate key is
                        // logged there and skipped.
                        if (AddChild(parent, node, true))
                        {
                            _LevelNodes.Add(key, node);
                        }
                    }
                }

                // The null check keeps one container per site across repeated calls. The container
                // is appended without key sorting. Once AllCustomZoneChildren is set, levels added
                // by later calls that would land at the end are placed just before it instead (see
                // FindIndexToInsert).
                if (parent.AllCustomZoneChildren == null)
                {
                    AllCustomZoneTreeViewItem node = new AllCustomZoneTreeViewItem(parent.Data, controllersToAdd as List<ControllerInfo>, this, parent);
                    AddChild(parent, node, false);
                    parent.AllCustomZoneChildren = node;
                }
            }
        }

		/// <summary>
		/// Only a change of IsSelected to true updates _SelectedNode; other properties and
		/// deselection are ignored.
		/// </summary>
		private void TreeViewItem_Changed(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsSelected")
			{
				var node = sender as ITreeViewItem;
				if (node != null && node.IsSelected)
				{
					_SelectedNode = node;
				}
			}
		}

        /// <summary>
        /// Subscribes to a node's property changes and its removal event. Calling it twice on one
        /// node would subscribe twice; AddChild and AddControllerItem call it only for keys not yet
        /// in _AllNodes.
        /// </summary>
        protected void AddListener(AbstractTreeViewItem node)
        {
            if (node != null)
            {
                node.PropertyChanged += new PropertyChangedEventHandler(TreeViewItem_Changed);
                node.OnTreeViewItemRemoved += TreeView_OnTreeViewItemRemoved;
            }
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegate removal matches on the
        /// target object and the method.
        /// </summary>
        protected void RemoveListener(AbstractTreeViewItem node)
        {
            if (node != null)
            {
                node.PropertyChanged -= new PropertyChangedEventHandler(TreeViewItem_Changed);
                node.OnTreeViewItemRemoved -= TreeView_OnTreeViewItemRemoved;
            }
        }

        /// <summary>
        /// Removal callback raised by a node. It drops the node from the per-type index chosen by
        /// ItemType and from _AllNodes, then detaches the listeners. Dictionary.Remove returns
        /// false rather than throwing when the key is absent, and item types without a case here
        /// only leave _AllNodes.
        /// </summary>
        protected void TreeView_OnTreeViewItemRemoved(ITreeViewItem item)
        {
            if (item != null)
            {
                switch (item.ItemType)
                {
                    case TreeViewItemType.Site: _SiteNodes.Remove(item.Key); break;
                    case TreeViewItemType.Level: _LevelNodes.Remove(item.Key); break;
                    case TreeViewItemType.Address: _AddressNodes.Remove(item.Key); break;
                    case TreeViewItemType.Controller: _ControllerNodes.Remove(item.Key); break;
                    case TreeViewItemType.Group: _GroupNodes.Remove(item.Key); break;
                    case TreeViewItemType.Timer: _TimerNodes.Remove(item.Key); break;
                    case TreeViewItemType.Holiday: _HolidayNodes.Remove(item.Key); break;
                    case TreeViewItemType.IO: _IONodes.Remove(item.Key); break;
                    case TreeViewItemType.Input: _InputNodes.Remove(item.Key); break;
                    case TreeViewItemType.Output: _OutputNodes.Remove(item.Key); break;
                    case TreeViewItemType.Device:
                    case TreeViewItemType.ECD:
                    // Device, ECD and ECG nodes all live in _DeviceNodes.
                    case TreeViewItemType.ECG: _DeviceNodes.Remove(item.Key); break;
                    case TreeViewItemType.NV: _NVNodes.Remove(item.Key); break;
                    case TreeViewItemType.Sequence: _SequenceNodes.Remove(item.Key); break;
                    case TreeViewItemType.CommandList: _CommandNodes.Remove(item.Key); break;
                    case TreeViewItemType.CustomZone: _CustomZoneNodes.Remove(item.Key); break;
                }

                if (_AllNodes.ContainsKey(item.Key))
                {
                    _AllNodes.Remove(item.Key);
                }

                RemoveListener(item as AbstractTreeViewItem);
            }
        }

        /// <summary>
        /// Creates one address node per distinct AddressDescription, ordered by the default string
        /// comparer, each holding its controllers sorted by ControllerId. Example: controllers at
        /// B, A, B give A with one controller and B with two. An address node that already exists
        /// receives the new controllers instead of being created again.
        /// </summary>
        protected virtual void GenerateLevelChildren(LevelTreeViewItem parent, IList<ControllerInfo> controllersToAdd)
        {
            if (parent != null)
            {
                IEnumerable<string> addresses = controllersToAdd.Select(c => c.AddressDescription).Distinct().OrderBy(addr => addr);
                foreach (string address in addresses)
                {
                    List<ControllerInfo> ctrlls = controllersToAdd.Where(c => c.AddressDescription == address).OrderBy(ctrl => ctrl.ControllerId).ToList();

                    // The key uses the site and level of the first controller in the group, or 0
                    // when it has no level, so the whole group is keyed as if it shared that
                    // controller's site and level.
                    int siteId = ctrlls.Any() ? ctrlls[0].SiteId : 0;
                    int lvlId = ctrlls.Any() && ctrlls[0].BuildingLevel.HasValue ? ctrlls[0].BuildingLevel.Value : 0;

                    String key = AddressTreeViewItem.GenerateKey(siteId, lvlId, address);

                    if (_AddressNodes.ContainsKey(key))
                    {
                        //Add new controllers to existing address node
                        _AddressNodes[key].AddControllers(ctrlls);
                    }
                    else
                    {
                        AddressTreeViewItem node = new AddressTreeViewItem(address, ctrlls, this, parent);
                        node.ImportAllCommand = _ImportAllCommand;
                        node.ExportAllCommand = _ExportAllCommand;

                        node.SyncAllCommand = _SyncAllCommand;
                        node.UpgradeFirmwareCommand = _UpgradeFirmwareCommand;
                        node.UpdateLayoutPropertiesCommand = _UpdateLayoutPropertiesCommand;
                        node.ViewLayoutCommand = _ViewLayoutCommand;

                        if (AddChild(parent, node, true))
                        {
                            _AddressNodes.Add(key, node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one controller node per controller, each wrapping a single ControllerInfo. A
        /// controller whose key is already registered is logged and skipped by AddChild.
        /// </summary>
        protected virtual void GenerateAddressChildren(AddressTreeViewItem parent, IList<ControllerInfo> controllersToAdd)
        {
            if (parent != null)
            {
                foreach (ControllerInfo ctrl in controllersToAdd)
                {
                    ControllerTreeViewItem node = new ControllerTreeViewItem(ctrl, new List<ControllerInfo>() { ctrl }, this, parent);

                    if (AddChild(parent, node, true))
                    {
                        _ControllerNodes.Add(node.Key, node);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the eight per-controller containers and stores each on the controller node
        /// before adding it; AddControllerItem and RemoveControllerItem rely on these properties
        /// later. They are appended without sorting, in this order: groups, timers, holidays, I/O,
        /// devices, network values, sequences, command lists.
        /// </summary>
        protected virtual void GenerateControllerChildren(ControllerTreeViewItem parent)
        {
            parent.AllGroupChildren = new AllGroupTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllGroupChildren, false);

            parent.AllTimerChildren = new AllTimerTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllTimerChildren, false);

            parent.AllHolidayChildren = new AllHolidayTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllHolidayChildren, false);

            parent.AllIOChildren = new AllIOTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllIOChildren, false);

            parent.AllDeviceChildren = new AllDeviceTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllDeviceChildren, false);

            parent.AllNVChildren = new AllNVTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllNVChildren, false);

            parent.AllSequenceChildren = new AllSequenceTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllSequenceChildren, false);

            parent.AllCommandChildren = new AllCommandTreeViewItem(parent.Data, this, parent);
            AddChild(parent, parent.AllCommandChildren, false);
        }

        /// <summary>
        /// Adds a node for each group of the controller. Like the other container builders below,
        /// it relies on AddChild for key ordering and duplicate rejection, and indexes only the
        /// nodes that AddChild accepts.
        /// </summary>
        protected virtual void GenerateAllGroupChildren(AllGroupTreeViewItem parent)
        {
            IList<Group> groups = parent.Data.Groups;
            foreach (Group group in groups)
            {
                //Add All Child Node
                GroupTreeViewItem node = new GroupTreeViewItem(group, this, parent);
                if (AddChild(parent, node, true))
                {
                    _GroupNodes.Add(node.Key, node);
                }
            }
        }

        /// <summary>
        /// Adds a node for every timer of the controller and indexes each accepted one in
        /// _TimerNodes.
        /// </summary>
        protected virtual void GenerateAllTimerChildren(AllTimerTreeViewItem parent)
        {
            IList<Dali.Data.Timer> timers = parent.Data.Timers;
            foreach (Dali.Data.Timer timer in timers)
            {
                //Add All Child Node
                TimerTreeViewItem node = new TimerTreeViewItem(timer, this, parent);
                if (AddChild(parent, node, true))
                {
                    _TimerNodes.Add(node.Key, node);
                }
            }
        }

        protected virtual void GenerateAllHolidayChildren(AllHolidayTreeViewItem parent)
        {
            IList<Holiday> holidays = parent.Data.Holidays;
            foreach (Holiday holiday in holidays)
            {
                //Add All Child Node
                HolidayTreeViewItem node = new HolidayTreeViewItem(holiday, this, parent);
                if (AddChild(parent, node, true))
                {
                    _HolidayNodes.Add(node.Key, node);
                }
            }
        }

        /// <summary>
        /// Only Enabled inputs and outputs get nodes. Both kinds go into the same container, and
        /// because AddChild positions by key, their final order follows the keys, not the order of
        /// these two loops.
        /// </summary>
        protected virtual void GenerateAllIOChildren(AllIOTreeViewItem parent)
        {
            IList<Input> inputs = parent.Data.Inputs;
            IList<Output> outputs = parent.Data.Outputs;

            foreach (Input input in inputs)
            {
                if (input.Enabled)
                {
                    //Add All Child Node
                    InputTreeViewItem node = new InputTreeViewItem(input, this, parent);
                    if (AddChild(parent, node, true))
                    {
                        _InputNodes.Add(node.Key, node);
                    }
                }
            }

            //Add Outputs
            foreach (Output output in outputs)
            {
                if (output.Enabled)
                {
                    //Add All Child Node
                    OutputTreeViewItem node = new OutputTreeViewItem(output, this, parent);
                    if (AddChild(parent, node, true))
                    {
                        _OutputNodes.Add(node.Key, node);
                    }
                }
            }
        }

        /// <summary>
        /// Only points with IsConfigurationSupported are shown. The sort puts extended points first
        /// (false sorts before true, so !IsExtended ranks them ahead), then orders by LineType and
        /// Address. Since AddChild positions each node by key, this sort sets only the processing
        /// order, which decides which point is kept when two produce the same key.
        /// </summary>
        protected virtual void GenerateAllDeviceChildren(AllDeviceTreeViewItem parent)
        {
            IList<Dali.Data.Point> points = parent.Data.Points.Where(pt => pt.IsConfigurationSupported).OrderBy(pt => !pt.IsExtended).ThenBy(pt => pt.LineType).ThenBy(pt => pt.Address).ToList();
            foreach (Dali.Data.Point point in points)
            {
                //Add All Child Node
                DeviceTreeViewItem node = new DeviceTreeViewItem(point, this, parent);
                if (AddChild(parent, node, true))
                {
                    _DeviceNodes.Add(node.Key, node);
                }
            }
        }

        /// <summary>
        /// Only Enabled network values get nodes.
        /// </summary>
        protected virtual void GenerateAllNVChildren(AllNVTreeViewItem parent)
        {
            IList<NetworkValue> nvs = parent.Data.NetworkValues;
            foreach (NetworkValue nv in nvs)
            {
                if (nv.Enabled)
                {
                    //Add All Child Node
                    NVTreeViewItem node = new NVTreeViewItem(nv, this, parent);
                    if (AddChild(parent, node, true))
                    {
                        _NVNodes.Add(node.Key, node);
                    }
                }
            }
        }

        protected virtual void GenerateAllSequenceChildren(AllSequenceTreeViewItem parent)
        {
            IList<Sequence> sequences = parent.Data.Sequences;
            foreach (Sequence sequence in sequences)
            {
                //Add All Child Node
                SequenceTreeViewItem node = new SequenceTreeViewItem(sequence, this, parent);
                if (AddChild(parent, node, true))
                {
                    _SequenceNodes.Add(node.Key, node);
                }
            }
        }

        protected virtual void GenerateAllCommandChildren(AllCommandTreeViewItem parent)
        {
            IList<ActionList> commands = parent.Data.ActionLists;
            foreach (ActionList command in commands)
            {
                //Add All Child Node
                CommandTreeViewItem node = new CommandTreeViewItem(command, this, parent);
                if (AddChild(parent, node, true))
                {
                    _CommandNodes.Add(node.Key, node);
                }
            }
        }

        /// <summary>
        /// Loads the site's custom zones by the site id held in parent.Data; a null result adds
        /// nothing. The name ordering below sets the processing order, while the position in the
        /// container still follows the keys through AddChild.
        /// </summary>
        protected virtual void GenerateAllCustomZoneChildren(AllCustomZoneTreeViewItem parent)
        {
            IList<CustomZone> czs = CustomZone.FindBySite(parent.Data);

            if (czs != null)
            {
                //order by name
                czs = czs.OrderBy(cz => cz.Name).ToList();

                foreach (CustomZone cz in czs)
                {
                    // Each zone's controllers are extracted from its List and passed to the node.
                    IList<ControllerInfo> lsCtrl = BuildingHelper.ExtractControllerList(cz.List);

                    CustomZoneTreeViewItem node = new CustomZoneTreeViewItem(cz, lsCtrl as List<ControllerInfo>, this, parent);
                    if (AddChild(parent, node, true))
                    {
                        _CustomZoneNodes.Add(node.Key, node);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a root node at the position FindIndexToInsertToRoot gives when sortByKey is set,
        /// and appends it otherwise.
        /// </summary>
        protected virtual void AddChildToRoot(AbstractTreeViewItem newChild, bool sortByKey = true)
        {
            if (sortByKey)
            {
                int index = FindIndexToInsertToRoot(newChild);
                _MainTreeView.Insert(index, newChild);
            }
            else
            {
                _MainTreeView.Add(newChild);
            }
        }

        /// <summary>
        /// Central insertion for non-root nodes. A key already in _AllNodes is logged and rejected
        /// with false, so callers skip their per-type index. Otherwise the child is inserted at its
        /// key position, or appended, then listened to and registered.
        /// </summary>
        protected virtual bool AddChild(AbstractTreeViewItem parent, AbstractTreeViewItem newChild, bool sortByKey = true)
        {
            if (_AllNodes.ContainsKey(newChild.Key))
            {
                // The tree keeps loading without the rejected node; only the log records it.
                AppLoggerService.DefaultService.Error(string.Format("Duplicate key detected when loading TreeView: '{0}'!", newChild.Key));
                return false;
            }

            // When parent.Children is null the child is neither inserted nor registered, and the
            // method still returns true.
            if (parent.Children != null)
            {
                if (sortByKey)
                {
                    int index = FindIndexToInsert(parent, newChild);
                    parent.Children.Insert(index, newChild);
                }
                else
                {
                    parent.Children.Add(newChild);
                }

                //Add Listener
                AddListener(newChild);

                _AllNodes.Add(newChild.Key, newChild);
            }

            return true;
        }

        /// <summary>
        /// Sites are positioned by key among the existing site nodes only, by running
        /// GetPositionByKey on that filtered list. Any other node goes to the end. Example: root
        /// sites with keys SITE:1 and SITE:3 and a new SITE:2 give index 1.
        /// </summary>
        protected virtual int FindIndexToInsertToRoot(AbstractTreeViewItem newChild)
        {
            if (newChild is SiteTreeViewItem)
            {
                IList<ITreeViewItem> lst = _MainTreeView.Where(tvi => tvi is SiteTreeViewItem).ToList();
                return GetPositionByKey(lst, newChild.Key);
            }

            return _MainTreeView.Count;
        }

        /// <summary>
        /// Returns the key position within the parent's children, with one adjustment. A level
        /// under a site whose custom-zone container exists, which would otherwise land at the very
        /// end, is placed one slot earlier so the container stays last. Example: with children
        /// [level, zones] and no greater key, GetPositionByKey gives 2, which equals Count and
        /// becomes 1.
        /// </summary>
        protected virtual int FindIndexToInsert(AbstractTreeViewItem parent, AbstractTreeViewItem newChild)
        {
            int retIndex = GetPositionByKey(parent.Children, newChild.Key);

            LevelTreeViewItem levelTVI = newChild as LevelTreeViewItem;
            if (levelTVI != null)
            {
                SiteTreeViewItem siteTVI = parent as SiteTreeViewItem;
                if (siteTVI != null && siteTVI.AllCustomZoneChildren != null && retIndex == parent.Children.Count)
                {
                    return retIndex - 1;
                }
            }

            return retIndex;
        }

        /// <summary>
        /// Returns the index of the first item whose key is ordinally greater than keyToInsert, or
        /// the count when none is, so a sorted list stays sorted and equal keys land after existing
        /// ones. Example: keys A, C, E with new key D give 2; new key F gives 3. Ordinal comparison
        /// puts X10 before X2, and a null collection yields 0.
        /// </summary>
        protected virtual int GetPositionByKey(IList<ITreeViewItem> collection, string keyToInsert)
        {
            if (collection != null)
            {
                List<string> keyList = collection.Select(tvi => tvi.Key).ToList();
                int ret = keyList.FindIndex(0, s =>
                {
                    int compareRes = string.CompareOrdinal(s, keyToInsert);
                    return compareRes > 0;
                });

                return ret >= 0 ? ret : collection.Count;
            }

            return 0;
        }

        /// <summary>
        /// Returns a new list of the group nodes, so later tree changes do not alter it.
        /// </summary>
        public IList<GroupTreeViewItem> GroupNodes
        {
            get
            {
                return _GroupNodes.Values.ToList();
            }
        }

        /// <summary>
        /// After confirmation, runs an import for the controllers of the selected site, level or
        /// address node; any other selection does nothing. Progress is shown through
        /// MainViewModel's custom tracker. EventHandler is attached before the import starts so
        /// that CurrentProgressStatus_PropertyChanged can remove the tracker and detach itself when
        /// IsBusy turns false.
        /// </summary>
        protected void ImportAll()
        {
            bool boolConfirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Import will erase all of your current configuration settings. Are you sure?");
            if (!boolConfirm)
                return;

            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                DatabaseImportViewModel databaseImportViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
                databaseImportViewModel.ControllersToImport = ((AbstractTreeViewItem)item).Controllers;
                mainViewModel.UseCustomProgressTracker(databaseImportViewModel.CurrentProgressStatus);

                databaseImportViewModel.PropertyChanged += EventHandler;

                databaseImportViewModel.ImportSelectedControllers();
            }
        }

        /// <summary>
        /// Follows the same flow as ImportAll, with the same ControllersToImport list and progress
        /// clean-up, but calls ExportSelectedControllers.
        /// </summary>
        protected void ExportAll()
        {
            bool boolConfirm = MessageServiceHelper.DefaultService.ShowYesNoQuestion("Export your current settings to legacy mdb(s) and xml(s)?");
            if (!boolConfirm)
                return;

            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                DatabaseImportViewModel databaseImportViewModel = ViewModelFactory.DefaultFactory.Get<DatabaseImportViewModel>();
                databaseImportViewModel.ControllersToImport = ((AbstractTreeViewItem)item).Controllers;
                mainViewModel.UseCustomProgressTracker(databaseImportViewModel.CurrentProgressStatus);

                databaseImportViewModel.PropertyChanged += EventHandler;

                databaseImportViewModel.ExportSelectedControllers();
            }
        }

        /// <summary>
        /// Reacts only to IsBusy on a DatabaseImportViewModel. When it becomes false, the custom
        /// tracker is removed and this handler is detached, so each import or export subscription
        /// ends once the work is done.
        /// </summary>
        private void CurrentProgressStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsBusy")
            {
                DatabaseImportViewModel dItem = sender as DatabaseImportViewModel;
                if (dItem != null)
                {
                    if (!dItem.IsBusy)
                    {
                        MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
                        mainViewModel.RemoveCustomProgressTracker();

                        dItem.PropertyChanged -= EventHandler;
                    }
                }
            }
        }

        /// <summary>
        /// When at least one controller of the selected site, level or address is online, opens the
        /// sync prompt with all of the node's controllers and its label. If none is online a
        /// warning is shown; with an empty controller list All returns true, so the warning appears
        /// then as well.
        /// </summary>
        protected void SyncAll()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                    IList<ControllerInfo> ctrll = ((AbstractTreeViewItem)item).Controllers;
                    IList<ControllerInfo> onlineCtrll = ctrll.Where(ctrl => !ctrl.IsOffline).ToList();
                    if (onlineCtrll.Any())
                    {
                        SyncSettingsViewModel syncViewModel = ViewModelFactory.DefaultFactory.Get<SyncSettingsViewModel>();
                        if (syncViewModel != null)
                        {
                            syncViewModel.PromptSync(ctrll, item.Label);
                        }
                    }
                    else if (ctrll.All(ctrl => ctrl.IsOffline))
                    {
                        MessageServiceHelper.DefaultService.ShowWarning("Unable to sync OFFLINE controllers.");
                    }
            }
        }

        /// <summary>
        /// Uses the same online check as SyncAll. When a controller is online, each controller of
        /// the node is wrapped in a ControllerUpgrade; the upgrade settings view model is reset
        /// with this list and its dialog shown, owned by the main view model.
        /// </summary>
        protected void UpgradeFirmware()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                IList<ControllerInfo> ctrll = ((AbstractTreeViewItem)item).Controllers;
                IList<ControllerInfo> onlineCtrll = ctrll.Where(ctrl => !ctrl.IsOffline).ToList();
                if (onlineCtrll.Any())
                {
                    IList<IUpgradableObject> upgradeObjects = new List<IUpgradableObject>();
                    foreach (var controller in ctrll)
                    {
                        IUpgradableObject obj = new ControllerUpgrade(controller);
                        upgradeObjects.Add(obj);
                    }

                    FirmwareUpgradeSettingsViewModel upgradeSettings = ViewModelFactory.DefaultFactory.Get<FirmwareUpgradeSettingsViewModel>();
                    upgradeSettings.UpgradeObjects = upgradeObjects;
                    upgradeSettings.Reset();
                    upgradeSettings.ShowDialog(mainViewModel);
                }
                else if (ctrll.All(ctrl => ctrl.IsOffline))
                {
                    MessageServiceHelper.DefaultService.ShowWarning("Unable to upgrade firmware on OFFLINE controllers.");
                }
            }
        }

        /// <summary>
        /// Acts only on a selected site. Its custom zones are loaded by the site id held in the
        /// node's Data and shown in the custom-zone list view model, titled for example Custom
        /// Zone(s) for 'SITE:4'. Nothing happens if the factory returns null.
        /// </summary>
        protected void EditCustomZone()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem)
            {
                int siteId = ((SiteTreeViewItem)item).Data;
                CustomZoneListViewModel customZoneList = ViewModelFactory.DefaultFactory.Get<CustomZoneListViewModel>();
                if (customZoneList != null)
                {
                    IList<CustomZone> czs = CustomZone.FindBySite(siteId);

                    IView view = (IView)ViewModelFactory.DefaultFactory.MainView;
                    customZoneList.SelectedSiteId = siteId;
                    customZoneList.CustomZones = new AsyncObservableCollection<CustomZone>(czs);
                    customZoneList.ViewTitle = string.Format("Custom Zone(s) for 'SITE:{0}'", siteId);
                    customZoneList.Activate();
                }
            }
        }

        /// <summary>
        /// Opens graphics settings for the selected site, level or address node. Site, level and
        /// address all come from the node's first controller, and a node with no controllers does
        /// nothing.
        /// </summary>
        protected void UpdateLayoutProperties()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                AbstractTreeViewItem treeItem = item as AbstractTreeViewItem;
                IList<ControllerInfo> ctrll = treeItem.Controllers;
                if (ctrll.Count() > 0)
                {
                    ControllerInfo ctrl = ctrll.First();
                    string label = string.Empty;
                    GraphicsCache gc = null;

                    switch (treeItem.ItemType)
                    {
                        case TreeViewItemType.Site:
                            label = string.Format("SITE:{0}", ctrl.SiteId);
                            gc = GraphicsCache.FindBySiteId(ctrl.SiteId, true);
                            break;

                        case TreeViewItemType.Level:
                            // Level and address labels read BuildingLevel.Value of that first
                            // controller. Example: site 3, level 2, address 7 on an address node
                            // gives SITE:3/LVL:2/7.
                            label = string.Format("SITE:{0}/LVL:{1}", ctrl.SiteId, ctrl.BuildingLevel.Value);
                            gc = GraphicsCache.FindByLevelId(ctrl.SiteId, ctrl.BuildingLevel.Value, false, true);
                            break;

                        case TreeViewItemType.Address:
                            label = string.Format("SITE:{0}/LVL:{1}/{2}", ctrl.SiteId, ctrl.BuildingLevel.Value, ctrl.Address);
                            gc = GraphicsCache.FindByAddress(ctrl.SiteId, ctrl.BuildingLevel.Value, ctrl.Address, false, true);
                            break;
                    }

                    GraphicSettingsViewModel settings = ViewModelFactory.DefaultFactory.Get<GraphicSettingsViewModel>();
                    settings.ItemName = label;
                    settings.GraphicCache = gc;
                    settings.ShowDialog(mainViewModel.View);
                }
            }
        }

        /// <summary>
        /// Shows the layout image for the selected site, level or address node, looking up the
        /// graphics cache from its first controller, with flag values that differ from those in
        /// UpdateLayoutProperties. Without a cache an empty string is passed on.
        /// </summary>
        protected void ViewLayout()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;
            if (item == null)
                return;

            if (item is SiteTreeViewItem ||
                item is LevelTreeViewItem ||
                item is AddressTreeViewItem)
            {
                AbstractTreeViewItem treeItem = item as AbstractTreeViewItem;
                IList<ControllerInfo> ctrll = treeItem.Controllers;
                if (ctrll.Count() > 0)
                {
                    ControllerInfo ctrl = ctrll.First();
                    GraphicsCache gc = null;

                    switch (treeItem.ItemType)
                    {
                        case TreeViewItemType.Site:
                            gc = GraphicsCache.FindBySiteId(ctrl.SiteId, false);
                            break;

                        case TreeViewItemType.Level:
                            gc = GraphicsCache.FindByLevelId(ctrl.SiteId, ctrl.BuildingLevel.Value, true, false);
                            break;

                        case TreeViewItemType.Address:
                            gc = GraphicsCache.FindByAddress(ctrl.SiteId, ctrl.BuildingLevel.Value, ctrl.Address, true, false);
                            break;
                    }

                    string fileContent = gc != null ? gc.GraphicsFile : string.Empty;

                    string errorMsg;
                    // Any failure that FileHelper.ViewImageFile reports through errorMsg is shown
                    // as a warning on the main view.
                    if (!FileHelper.ViewImageFile(fileContent, out errorMsg))
                    {
                        var v = ViewModelFactory.DefaultFactory.MainView;
                        MessageServiceHelper.DefaultService.ShowWarning(v, errorMsg);
                    }
                }
            }
        }

        /// <summary>
        /// For a selected site with controllers, opens the location settings for the first
        /// controller's SiteId. A null selection fails the type test and does nothing.
        /// </summary>
        protected void ViewLocationSettings()
        {
            MainViewModel mainViewModel = ViewModelFactory.DefaultFactory.Get<MainViewModel>();
            ITreeViewItem item = mainViewModel.SelectedTreeViewItem;

            if (item is SiteTreeViewItem)
            {
                AbstractTreeViewItem treeItem = item as AbstractTreeViewItem;
                IList<ControllerInfo> ctrll = treeItem.Controllers;
                if (ctrll.Any())
                {
                    ControllerInfo ctrl = ctrll.First();
                    int siteId = ctrl.SiteId;

                    SiteLocationSettingsViewModel settings = ViewModelFactory.DefaultFactory.Get<SiteLocationSettingsViewModel>();
                    if (settings != null)
                    {
                        settings.SiteId = siteId;
                        settings.Activate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a site node, or null when there is none. It is the dictionary's first entry, and
        /// Dictionary&lt;TKey,TValue&gt; defines no enumeration order, so it need not be the
        /// topmost site in the view.
        /// </summary>
        public ITreeViewItem GetFirstNode()
        {
            if (_SiteNodes.Count() > 0)
            {
                return _SiteNodes.First().Value;
            }

            return null;
        }

        /// <summary>
        /// Looks a node up by key across all types and returns null for an unknown key; a null key
        /// makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public virtual ITreeViewItem GetById(string identifierId)
        {
            if (_AllNodes.ContainsKey(identifierId))
            {
                return _AllNodes[identifierId];
            }

            return null;
        }
	}
}
