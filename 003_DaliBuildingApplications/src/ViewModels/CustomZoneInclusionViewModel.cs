/*
 * Backs a dialog that splits groups between an included list and an embedded group search view
 * model, moving each group from one side to the other rather than copying it. UpdateGroups must
 * run first: it installs the included collection and hands the remaining groups to the search view
 * model. Adding takes the search side's selected group, its multi-selection or every filtered
 * group. Removing takes the single selected included group, the mirrored multi-selection or every
 * included group. The view reports its multi-selection in the included list through
 * SelectedControllersChangedCommand, which refills _SelectedIncludedGroups.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Waf.Applications;
    using System.Windows.Input;

    using Dali.Data;

    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;

    using Lorsalix.App.Common;

    [Export]
    public class CustomZoneInclusionViewModel : ActivatableViewModel<ICustomZoneInclusionView>, IHelpContextSensitiveViewModel
    {
        #region Manage the View

        /// <summary>
        /// Holds the groups not yet included; its action command is bound to Add in the
        /// constructor.
        /// </summary>
        private readonly SearchGroupByLocationViewModel _SearchGroupViewModel;
        #endregion

        #region Manage Properties

        /// <summary>
        /// Mirror of the view's multi-selection in the included list. SelectionControllersChanged
        /// refills it and RemoveMultiple reads it.
        /// </summary>
        private readonly AsyncObservableCollection<Group> _SelectedIncludedGroups;
        private string _Title;
        private Group _SelectedIncludedGroup;
        /// <summary>
        /// Null until UpdateGroups runs. The include and exclude steps use it directly, so they
        /// need UpdateGroups first.
        /// </summary>
        private AsyncObservableCollection<Group> _IncludedGroups;
        #endregion

        #region Manage the commands

        private ICommand _OkCommand;
        private ICommand _CancelCommand;
        private ICommand _RemoveCommand;
        private ICommand _AddMultipleCommand;
        private ICommand _RemoveMultipleCommand;
        private ICommand _AddAllCommand;
        private ICommand _RemoveAllCommand;
        private ICommand _SelectedControllersChangedCommand;
        #endregion

        [ImportingConstructor]
        public CustomZoneInclusionViewModel(ICustomZoneInclusionView view)
            : base(view)
        {
            this._SearchGroupViewModel = ViewModelFactory.DefaultFactory.Get<SearchGroupByLocationViewModel>();
            // Triggering the search view's group action includes the group currently selected
            // there.
            this._SearchGroupViewModel.ActionGroupCommand = new DelegateCommand(Add);

            this._SelectedIncludedGroups = new AsyncObservableCollection<Group>();
        }

        #region IHelpContextSensitiveViewModel Members

        public int HelpContextId
        {
            get { return 20471; }
        }

        #endregion

        /// <summary>
        /// Exposes the search view model's view so this dialog can host it.
        /// </summary>
        public object GroupSearchView
        {
            get { return this._SearchGroupViewModel.View; }
        }

        public AsyncObservableCollection<Group> IncludedGroups
        {
            get { return this._IncludedGroups; }
            protected set
            {
                if (this._IncludedGroups != value)
                {
                    this._IncludedGroups = value;
                    this.RaisePropertyChanged(() => this.IncludedGroups);
                }
            }
        }

        #region Manage View Properties

        public string Title
        {
            get { return this._Title; }
            set
            {
                if (this._Title != value)
                {
                    this._Title = value;
                    this.RaisePropertyChanged(() => this.Title);
                }
            }
        }

        public Group SelectedIncludedGroup
        {
            get { return this._SelectedIncludedGroup; }
            set
            {
                if (this._SelectedIncludedGroup != value)
                {
                    this._SelectedIncludedGroup = value;
                    this.RaisePropertyChanged(() => this.SelectedIncludedGroup);
                }
            }
        }
        #endregion

        #region Manage View Commands
        public ICommand OkCommand
        {
            get { return this._OkCommand; }
            set
            {
                if (this._OkCommand != value)
                {
                    this._OkCommand = value;
                    this.RaisePropertyChanged(() => this.OkCommand);
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return this._CancelCommand; }
            set
            {
                if (this._CancelCommand != value)
                {
                    this._CancelCommand = value;
                    this.RaisePropertyChanged(() => this.CancelCommand);
                }
            }
        }


        public ICommand AddMultipleCommand
        {
            get { return this._AddMultipleCommand; }
            protected set
            {
                if (this._AddMultipleCommand != value)
                {
                    this._AddMultipleCommand = value;
                    this.RaisePropertyChanged(() => this.AddMultipleCommand);
                }
            }
        }

        public ICommand RemoveMultipleCommand
        {
            get { return this._RemoveMultipleCommand; }
            protected set
            {
                if (this._RemoveMultipleCommand != value)
                {
                    this._RemoveMultipleCommand = value;
                    this.RaisePropertyChanged(() => this.RemoveMultipleCommand);
                }
            }
        }

        public ICommand AddAllCommand
        {
            get { return this._AddAllCommand; }
            protected set
            {
                if (this._AddAllCommand != value)
                {
                    this._AddAllCommand = value;
                    this.RaisePropertyChanged(() => this.AddAllCommand);
                }
            }
        }

        public ICommand RemoveCommand
        {
            get { return this._RemoveCommand; }
            protected set
            {
                if (this._RemoveCommand != value)
                {
                    this._RemoveCommand = value;
                    this.RaisePropertyChanged(() => this.RemoveCommand);
                }
            }
        }

        public ICommand RemoveAllCommand
        {
            get { return this._RemoveAllCommand; }
            protected set
            {
                if (this._RemoveAllCommand != value)
                {
                    this._RemoveAllCommand = value;
                    this.RaisePropertyChanged(() => this.RemoveAllCommand);
                }
            }
        }

        public ICommand SelectedControllersChangedCommand
        {
            get { return this._SelectedControllersChangedCommand; }
            set
            {
                if (this._SelectedControllersChangedCommand != value)
                {
                    this._SelectedControllersChangedCommand = value;
                    this.RaisePropertyChanged(() => this.SelectedControllersChangedCommand);
                }
            }
        }
        #endregion

        #region Manage Commands
        protected override void WireCommands()
        {
            this._RemoveCommand = new DelegateCommand(Remove);
            this._AddMultipleCommand = new DelegateCommand(AddMultiple);
            this._RemoveMultipleCommand = new DelegateCommand(RemoveMultiple);
            this._AddAllCommand = new DelegateCommand(AddAll);
            this._RemoveAllCommand = new DelegateCommand(RemoveAll);
            this._SelectedControllersChangedCommand = new DelegateCommand(SelectionControllersChanged);
        }
        #endregion

        /// <summary>
        /// Each move updates both sides: the group goes into IncludedGroups and out of the search
        /// list. A null group, as when nothing is selected, is ignored.
        /// </summary>
        protected void IncludeToCustomZone(Group groupToAdd)
        {
            if (groupToAdd != null)
            {
                this._IncludedGroups.Add(groupToAdd);
                this._SearchGroupViewModel.RemoveGroup(groupToAdd);
            }
        }

        /// <summary>
        /// Reverse of IncludeToCustomZone: the group leaves IncludedGroups and returns to the
        /// search side. A null group is ignored.
        /// </summary>
        protected void ExcludeFromCustomZone(Group groupToRemove)
        {
            if (groupToRemove != null)
            {
                this._IncludedGroups.Remove(groupToRemove);
                this._SearchGroupViewModel.AddGroup(groupToRemove);
            }
        }

        public void UpdateGroups(AsyncObservableCollection<Group> groupsIncluded, IList<Group> groupsNotIncluded)
        {
            // Stores the caller's collection reference, so later includes and excludes change that
            // same collection.
            this.IncludedGroups = groupsIncluded;
            this._SearchGroupViewModel.UpdateGroups(groupsNotIncluded);
        }

        #region Commands
        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            this.ViewCore.Hide();
        }

        protected void Add()
        {
            this.IncludeToCustomZone(this._SearchGroupViewModel.SelectedGroup);
        }

        protected void Remove()
        {
            this.ExcludeFromCustomZone(this._SelectedIncludedGroup);
        }

        /// <summary>
        /// Each selected search group goes through the same path as a single add.
        /// </summary>
        protected void AddMultiple()
        {
            IList<Group> groupsToAdd = this._SearchGroupViewModel.SelectedGroups;
            foreach (Group groupToAdd in groupsToAdd)
            {
                this.IncludeToCustomZone(groupToAdd);
            }
        }

        protected void RemoveMultiple()
        {
            // Copied first so the loop does not depend on the selection collection staying
            // unchanged while groups are removed.
            var groups = new List<Group>(this._SelectedIncludedGroups);

            foreach (Group group in groups)
            {
                this.ExcludeFromCustomZone(group);
            }
        }

        protected void AddAll()
        {
            // Snapshot of the filtered groups. Each include removes a group from the search side,
            // which may change that list during the loop.
            IList<Group> groups = (from Group @group in this._SearchGroupViewModel.FilteredGroups select @group).ToList();

            foreach (Group groupToAdd in groups)
            {
                this.IncludeToCustomZone(groupToAdd);
            }
        }

        protected void RemoveAll()
        {
            // Copied because each exclude removes from _IncludedGroups while the loop runs, so
            // enumerating that collection directly would be disturbed.
            var excludeList = new List<Group>(this._IncludedGroups);

            foreach (Group group in excludeList)
            {
                this.ExcludeFromCustomZone(group);
            }
        }

        /// <summary>
        /// Takes the view's selected items as a non-generic IList and replaces the mirrored
        /// selection with them; any other parameter leaves the selection unchanged. Every item must
        /// be a Group, because the query casts each one.
        /// </summary>
        private void SelectionControllersChanged(object param)
        {
            var collection = param as IList;
            if (collection != null)
            {
                IList<Group> groups = (from Group @group in collection select @group).ToList();
                // Cleared only after the cast has succeeded, so a failing cast leaves the previous
                // selection intact.
                this._SelectedIncludedGroups.Clear();

                foreach (Group group in groups)
                {
                    this._SelectedIncludedGroups.Add(group);
                }
            }
        }
        #endregion
    }
}
