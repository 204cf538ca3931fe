/*
 * Shows every group in a filterable list and narrows it by site, building level, location,
 * controller id and a text match on the group description. PreActivate loads all groups into a
 * ListCollectionView whose Filter is GroupFilter. It then builds the dropdown option lists from
 * the controllers held by the main view model's tree view. Each filter setter refreshes the view
 * so that GroupFilter runs again over every group. GroupFilter looks up each group's controller in
 * a dictionary that RefreshOptions rebuilds, and the selection command replaces the contents of
 * the selected-groups collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Dali.Data;
using System.Windows.Input;
using System.Windows;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq.Expressions;
using DaliBuilding.Applications.Views;
using Lorsalix.App.Common;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SearchGroupByLocationViewModel : ActivatableViewModel<ISearchGroupByLocationView>
    {
        #region Private Members
        /// <summary>
        /// Tree view taken from the main view model; it supplies the controller list, and when it
        /// is null no options or controller lookup are built.
        /// </summary>
        private readonly TreeViewItemViewModel _TreeView;
        /// <summary>
        /// Readonly and never replaced: selection changes clear and refill this same instance.
        /// </summary>
        private readonly AsyncObservableCollection<Group> _SelectedGroups;

        private Group _SelectedGroup;

        /// <summary>
        /// In the three int selectors, -1 means no restriction. It matches the value of the "All
        /// ..." entry at the top of each option list.
        /// </summary>
        private int _SelectedSiteCode;
        private int _SelectedLevel;
        /// <summary>
        /// An empty string means no location restriction, matching the "All Locations" entry.
        /// </summary>
        private string _SelectedLocation;
        private int _SelectedControllerId;
        private string _FilterString;
        private bool _FilterStartsWith;
        private bool _FilterMatchCase;
        private bool _FilterMatchWord;

        private AsyncObservableCollection<Group> _GroupCollection;
        private CollectionView _FilteredGroups;
        /// <summary>
        /// Maps ControllerId to its controller so GroupFilter can find a group's controller in one
        /// lookup. It stays null until RefreshOptions runs with a tree view.
        /// </summary>
        private IDictionary<int, ControllerInfo> _ControllerList;
        private IList<KeyValuePair<string, int>> _SiteCodeOptions;
        private IList<KeyValuePair<string, int>> _LevelOptions;
        private IList<KeyValuePair<string, string>> _LocationOptions;
        private IList<KeyValuePair<string, int>> _ControllerOptions;

        #endregion

        #region Controller only. Client MVVM Binding : -
        private ICommand _ActionGroupCommand;
        private ICommand _SelectedControllersChangedCommand;
        #endregion

        [ImportingConstructor]
        public SearchGroupByLocationViewModel(ISearchGroupByLocationView view)
            : base(view)
        {
            // Both the tree view and the initial groups come from the shared main view model and
            // the Group store, not from the injected view.
            MainViewModel main = ViewModelFactory.DefaultFactory.MainViewModelInstance;

            _TreeView = main.TreeView;

            // These defaults equal the "All ..." option values, so a new instance shows every
            // group.
            this._SelectedSiteCode = -1;
            this._SelectedLevel = -1;
            this._SelectedLocation = "";
            this._SelectedControllerId = -1;

            this._SelectedGroups = new AsyncObservableCollection<Group>();
        }

        public override bool IsInTreeView
        {
            get { return false; }
        }

        /// <summary>
        /// The view the list binds to. Its Filter is GroupFilter, and UpdateGroups replaces it
        /// whenever a new group set arrives.
        /// </summary>
        public CollectionView FilteredGroups
        {
            get { return this._FilteredGroups; }
            set
            {
                if (this._FilteredGroups != value)
                {

                    this._FilteredGroups = value;
                    this.RaisePropertyChanged(() => this.FilteredGroups);
                }
            }
        }

        public Group SelectedGroup
        {
            get { return this._SelectedGroup; }
            set
            {
                if (this._SelectedGroup != value)
                {
                    this._SelectedGroup = value;
                    this.RaisePropertyChanged(() => this.SelectedGroup);
                }
            }
        }

        /// <summary>
        /// Returns a new list built by ToList, so callers get a snapshot and changing it does not
        /// alter the selection.
        /// </summary>
        public IList<Group> SelectedGroups
        {
            get { return this._SelectedGroups.ToList(); }
        }

        /// <summary>
        /// Each filter setter below acts only when the value really changes. It raises the
        /// notification and then calls RefilterGroup so the visible list follows the new criterion
        /// at once.
        /// </summary>
        public int SelectedSiteCode
        {
            get { return this._SelectedSiteCode; }
            set
            {
                if (this._SelectedSiteCode != value)
                {

                    this._SelectedSiteCode = value;
                    this.RaisePropertyChanged(() => this.SelectedSiteCode);
                    this.RefilterGroup();
                }
            }
        }

        public string SelectedLocation
        {
            get { return this._SelectedLocation; }
            set
            {
                if (this._SelectedLocation != value)
                {

                    this._SelectedLocation = value;
                    this.RaisePropertyChanged(() => this.SelectedLocation);
                    this.RefilterGroup();
                }
            }
        }

        public int SelectedLevel
        {
            get { return this._SelectedLevel; }
            set
            {
                if (this._SelectedLevel != value)
                {

                    this._SelectedLevel = value;
                    this.RaisePropertyChanged(() => this.SelectedLevel);
                    this.RefilterGroup();
                }
            }
        }

        public int SelectedControllerId
        {
            get { return this._SelectedControllerId; }
            set
            {
                if (this._SelectedControllerId != value)
                {

                    this._SelectedControllerId = value;
                    this.RaisePropertyChanged(() => this.SelectedControllerId);
                    this.RefilterGroup();
                }
            }
        }

        public string FilterString
        {
            get { return this._FilterString; }
            set
            {
                if (this._FilterString != value)
                {

                    this._FilterString = value;
                    this.RaisePropertyChanged(() => this.FilterString);
                    this.RefilterGroup();
                }
            }
        }

        public bool FilterStartsWith
        {
            get { return this._FilterStartsWith; }
            set
            {
                if (this._FilterStartsWith != value)
                {

                    this._FilterStartsWith = value;
                    this.RaisePropertyChanged(() => this.FilterStartsWith);
                    this.RefilterGroup();
                }
            }
        }

        public bool FilterMatchCase
        {
            get { return this._FilterMatchCase; }
            set
            {
                if (this._FilterMatchCase != value)
                {

                    this._FilterMatchCase = value;
                    this.RaisePropertyChanged(() => this.FilterMatchCase);
                    this.RefilterGroup();
                }
            }
        }

        public bool FilterMatchWord
        {
            get { return this._FilterMatchWord; }
            set
            {
                if (this._FilterMatchWord != value)
                {

                    this._FilterMatchWord = value;
                    this.RaisePropertyChanged(() => this.FilterMatchWord);
                    this.RefilterGroup();
                }
            }
        }

        /// <summary>
        /// Option-list setters only notify the view; they do not refilter, because changing the
        /// choices does not change the current selection.
        /// </summary>
        public IList<KeyValuePair<string, int>> SiteCodeOptions
        {
            get { return _SiteCodeOptions; }
            set
            {
                if (this._SiteCodeOptions != value)
                {
                    this._SiteCodeOptions = value;
                    this.RaisePropertyChanged(() => this.SiteCodeOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> LevelOptions
        {
            get { return _LevelOptions; }
            set
            {
                if (this._LevelOptions != value)
                {
                    this._LevelOptions = value;
                    this.RaisePropertyChanged(() => this.LevelOptions);
                }
            }
        }

        public IList<KeyValuePair<string, string>> LocationOptions
        {
            get { return _LocationOptions; }
            set
            {
                if (this._LocationOptions != value)
                {
                    this._LocationOptions = value;
                    this.RaisePropertyChanged(() => this.LocationOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> ControllerOptions
        {
            get { return _ControllerOptions; }
            set
            {
                if (this._ControllerOptions != value)
                {
                    this._ControllerOptions = value;
                    this.RaisePropertyChanged(() => this.ControllerOptions);
                }
            }
        }

        public ICommand ActionGroupCommand
        {
            get { return _ActionGroupCommand; }
            set
            {
                if (this._ActionGroupCommand != value)
                {
                    this._ActionGroupCommand = value;
                    this.RaisePropertyChanged(() => this.ActionGroupCommand);
                }
            }
        }

        public ICommand SelectedControllersChangedCommand
        {
            get { return _SelectedControllersChangedCommand; }
            set
            {
                if (this._SelectedControllersChangedCommand != value)
                {
                    this._SelectedControllersChangedCommand = value;
                    this.RaisePropertyChanged(() => this.SelectedControllersChangedCommand);
                }
            }
        }

        /// <summary>
        /// Wire all your delegate functions to your commands here
        /// </summary>
        protected override void WireCommands()
        {
            this._SelectedControllersChangedCommand = new DelegateCommand(SelectionControllersChanged);
        }

        /// <summary>
        /// Loads every group from the store and rebuilds the filtered view around them.
        /// </summary>
        protected void InitGroupView()
        {
            IList<Group> groups = Group.FindAll();
            this.UpdateGroups(groups);
        }

        /// <summary>
        /// Groups are loaded before the options are refreshed, so the view exists when the options
        /// and filter settle.
        /// </summary>
        public override void PreActivate()
        {
            base.PreActivate();
            this.InitGroupView();
            this.RefreshOptions();
        }

        /// <summary>
        /// Does nothing until UpdateGroups has created the collection. After that the change goes
        /// into the collection the filtered view wraps.
        /// </summary>
        public void AddGroup(Group groupToAdd)
        {
            if (this._GroupCollection != null)
            {
                this._GroupCollection.Add(groupToAdd);
            }
        }

        public void RemoveGroup(Group groupToRemove)
        {
            if (this._GroupCollection != null)
            {
                this._GroupCollection.Remove(groupToRemove);
            }
        }

        /// <summary>
        /// Replaces the whole source collection and builds a new view with the filter attached.
        /// Count is read after the filter is set, so it counts only visible groups.
        /// </summary>
        public void UpdateGroups(IList<Group> groups)
        {
            this._GroupCollection = new AsyncObservableCollection<Group>(groups);

            this.FilteredGroups = new ListCollectionView(this._GroupCollection);
            this.FilteredGroups.Filter = GroupFilter;

            // With at least one visible group, the first one becomes the only selected group. An
            // empty result leaves the previous selection in place.
            if (this.FilteredGroups.Count > 0)
            {
                Group currentGroup = this._FilteredGroups.GetItemAt(0) as Group;
                SelectionControllersChanged(new List<Group> { currentGroup });
            }

            this.RefreshOptions();
        }

        /// <summary>
        /// Rebuilds the controller lookup first, because GroupFilter depends on it, and then
        /// regenerates all four option lists from the same controller list.
        /// </summary>
        protected void RefreshOptions()
        {
            if (this._TreeView != null)
            {
                IList<ControllerInfo> controllers = this._TreeView.Controllers;

                _ControllerList = new Dictionary<int, ControllerInfo>();
                // Controller ids must be unique here, since Dictionary.Add throws on a repeated
                // key.
                foreach (ControllerInfo ctrl in controllers)
                {
                    _ControllerList.Add(ctrl.ControllerId, ctrl);
                }

                this.RefreshSiteOptions(controllers);
                this.RefreshLevelOptions(controllers);
                this.RefreshLocationOptions(controllers);
                this.RefreshControllerOptions(controllers);
            }
        }

        protected void RefreshSiteOptions(IList<ControllerInfo> controllers)
        {
            // Distinct keeps first-seen order, so sites appear in the order the controllers are
            // listed, not sorted.
            IEnumerable<int> options = controllers.Select(c => c.SiteId).Distinct();

            List<KeyValuePair<string, int>> optionList = new List<KeyValuePair<string, int>>();
            optionList.Add(new KeyValuePair<string, int>("All Sites", -1));

            foreach (int option in options)
            {
                optionList.Add(new KeyValuePair<string, int>(option.ToString(), option));
            }

            this.SiteCodeOptions = optionList;
        }

        protected void RefreshLevelOptions(IList<ControllerInfo> controllers)
        {
            // Levels are sorted ascending and then de-duplicated, so each level appears once in
            // order.
            IEnumerable<int> options = controllers.OrderBy(c => c.ActualBuildingLevel).Select(c => c.ActualBuildingLevel).Distinct();

            List<KeyValuePair<string, int>> optionList = new List<KeyValuePair<string, int>>();
            optionList.Add(new KeyValuePair<string, int>("All Levels", -1));

            foreach (int option in options)
            {
                // The label shows ActualBuildingLevel, but the stored value is that level plus 20.
                // For example, level 3 becomes ("3", 23), and GroupFilter then compares 23 against
                // controller.BuildingLevel.Value.
                optionList.Add(new KeyValuePair<string, int>(option.ToString(), option + 20));
            }

            this.LevelOptions = optionList;
        }

        protected void RefreshLocationOptions(IList<ControllerInfo> controllers)
        {
            // Locations are sorted and de-duplicated by AddressDescription, and each entry uses
            // the same text as both label and value.
            IEnumerable<string> options = controllers.OrderBy(c => c.AddressDescription).Select(c => c.AddressDescription).Distinct();

            List<KeyValuePair<string, string>> optionList = new List<KeyValuePair<string, string>>();
            optionList.Add(new KeyValuePair<string, string>("All Locations", ""));

            foreach (string option in options)
            {
                optionList.Add(new KeyValuePair<string, string>(option, option));
            }

            this.LocationOptions = optionList;
        }

        protected void RefreshControllerOptions(IList<ControllerInfo> controllers)
        {
            List<KeyValuePair<string, int>> optionList = new List<KeyValuePair<string, int>>();

            // Reassigns the parameter to a sorted copy, so the caller's list keeps its order. Ids
            // are not de-duplicated here.
            controllers = controllers.OrderBy(ctrl => ctrl.ControllerId).ToList();

            optionList.Add(new KeyValuePair<string, int>("All Controllers", -1));

            foreach (ControllerInfo option in controllers)
            {
                optionList.Add(new KeyValuePair<string, int>(option.ControllerId.ToString(), option.ControllerId));
            }

            this.ControllerOptions = optionList;
        }

        /// <summary>
        /// Every active criterion must pass; the first failing check returns false. The site and
        /// controller checks use the group's own fields. The level and location checks need the
        /// group's controller, so a group with no known controller is never excluded by them.
        /// </summary>
        protected bool GroupFilter(object item)
        {
            Group group = item as Group;
            ControllerInfo controller = null;

            if (_ControllerList != null && _ControllerList.ContainsKey(group.ControllerId))
            {
                controller = _ControllerList[group.ControllerId];
            }

            // Site is compared against group.SiteId, so it works even before the controller lookup
            // exists.
            if (_SelectedSiteCode != -1 && group.SiteId != _SelectedSiteCode)
            { return false; }

            // A controller without a BuildingLevel also passes the level check.
            if (_SelectedLevel != -1 && controller != null && controller.BuildingLevel != null 
                && controller.BuildingLevel.Value != _SelectedLevel)
            { return false; }

            // Location options are built from AddressDescription and are compared here against
            // AddressDescription.
            if (!string.IsNullOrEmpty(_SelectedLocation) && controller != null && controller.AddressDescription != _SelectedLocation)
            { return false; }

            // Compares the group's own ControllerId, so this check holds even when the controller
            // is missing from the lookup.
            if (_SelectedControllerId != -1 && group.ControllerId != _SelectedControllerId)
            { return false; }

            // The text test runs only when a filter string is set, and its result decides the
            // outcome directly because all other checks have already passed.
            if (!string.IsNullOrEmpty(_FilterString))
            {
                string groupString = group.Description;
                string filterString = _FilterString;

                // Case-insensitive matching lowercases both sides before comparing. For example,
                // "Office Lights" and "office" become "office lights" and "office".
                if (!_FilterMatchCase)
                {
                    groupString = groupString.ToLower();
                    filterString = filterString.ToLower();
                }

                // Match-word takes priority and requires the whole description to equal the
                // filter. Starts-with is tried next, and a substring match is the default. For
                // example, with "office lights" and filter "office", match-word gives false while
                // starts-with and contains give true.
                if (_FilterMatchWord) { return groupString == filterString; }
                else if (_FilterStartsWith) { return groupString.StartsWith(filterString); }
                else { return groupString.Contains(filterString); }
            }

            return true;
        }

        /// <summary>
        /// Refresh makes the view run GroupFilter over every item again. Before UpdateGroups has
        /// created the view there is nothing to refresh.
        /// </summary>
        protected void RefilterGroup()
        {
            if (this._FilteredGroups != null)
            {
                this._FilteredGroups.Refresh();
            }
        }

        #region ControlCommands

        /// <summary>
        /// Receives the list of selected items from the view. A parameter that is not an IList is
        /// ignored, and Cast throws if any item is not a Group.
        /// </summary>
        void SelectionControllersChanged(object param)
        {
            IList selectedItems = param as IList;
            if (selectedItems != null)
            {
                IList<Group> groupsSelected = selectedItems.Cast<Group>().ToList();

                // Clearing and refilling the existing collection, rather than replacing it, keeps
                // any binding to that instance valid.
                this._SelectedGroups.Clear();
                foreach (Group grp in groupsSelected)
                {
                    this._SelectedGroups.Add(grp);
                }
            }
        }
        #endregion
    }
}
