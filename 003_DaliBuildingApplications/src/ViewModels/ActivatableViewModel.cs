/*
 * Base for view models that can be switched into the main display. Every switch goes through
 * ActivateViewCommand, which receives the view model to show, and the target's PreActivate and
 * PostActivate run around it. PostActivate then syncs the main tree selection and navigation path
 * with ViewId. A view model activated from this one can record it as PreviousViewModel, so that
 * ActivatePrevious can go back. All activation paths do nothing while ActivateViewCommand is null.
 */
using System;
using System.Linq.Expressions;
using System.Waf.Applications;
using System.Windows.Input;
using System.Windows.Threading;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Common.TreeView;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    public abstract class ActivatableViewModel<T> : System.Waf.Applications.ViewModel<T>, IActivatableViewModel, IProgressTrackable where T : IView
    {
        #region Constants
        /// <summary>
        /// The {0} placeholder takes the name of the modified item.
        /// </summary>
        protected const string DiscardDataDefaultFormat = "{0} is modified. Discard all changes?";
        #endregion

        #region Fields
        protected ViewModel _PreviousViewModel;

        protected string _ViewId;
        protected string _ViewTitle;
        /// <summary>
        /// Set by PreActivate and cleared by PreDeactivate.
        /// </summary>
        protected bool IsViewActive;
        protected bool _IsBusy;

        protected ICommand _ActivateViewCommand;
        protected ICommand _DeactivateViewCommand;
        protected ICommand _StopTaskCommand;
        protected IProgressStatus _CurrentProgressStatus;
        protected NavigationPathViewModel _NavigationPathVM;

        #endregion

        #region Events
        /// <summary>
        /// These are plain public delegate fields rather than events. Assigning one replaces any
        /// earlier handler, and outside code can invoke them.
        /// </summary>
        public ViewModelActivatedHandler OnActivated;
        public ViewModelDeactivatedHandler OnDeactivated;
        #endregion

        #region Constructors
        /// <summary>
        /// ViewId starts empty, so PostActivate skips tree selection until a subclass sets it.
        /// WireCommands runs last here, but before any derived constructor body, so overrides must
        /// not depend on state that body sets.
        /// </summary>
        public ActivatableViewModel(T view)
            : base(view)
        {
            this.ViewId = string.Empty;
            this._NavigationPathVM = ViewModelFactory.DefaultFactory.Get<NavigationPathViewModel>();
            this._CurrentProgressStatus = new ProgressStatus();
            this.WireCommands();
        }
        #endregion

        #region Properties
        public ViewModel PreviousViewModel
        {
            get { return _PreviousViewModel; }
            set
            {
                if (_PreviousViewModel != value)
                {
                    _PreviousViewModel = value;
                    base.RaisePropertyChanged(() => this.PreviousViewModel);
                }
            }
        }

        public NavigationPathViewModel NavigationPathVM
        {
            get { return this._NavigationPathVM; }
            set
            {
                if (this._NavigationPathVM != value)
                {
                    this._NavigationPathVM = value;
                    base.RaisePropertyChanged(() => this.NavigationPathVM);
                }
            }
        }

        public string ViewId
        {
            get { return _ViewId; }
            protected set
            {
                if (_ViewId != value)
                {
                    _ViewId = value;
                    base.RaisePropertyChanged(() => this.ViewId);
                }
            }
        }

        /// <summary>
        /// Views with no tree node override this to return false, and PostActivate then clears the
        /// tree selection.
        /// </summary>
        public virtual bool IsInTreeView
        {
            get { return true; }
        }

        public string ViewTitle
        {
            get { return _ViewTitle; }
            set
            {
                if (_ViewTitle != value)
                {
                    _ViewTitle = value;
                    base.RaisePropertyChanged(() => this.ViewTitle);
                }
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    base.RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }

        public IProgressStatus CurrentProgressStatus
        {
            get 
            {
                return _CurrentProgressStatus;
            }
            protected set 
            {
                if( _CurrentProgressStatus!=value ) {
                    _CurrentProgressStatus = value;
                    base.RaisePropertyChanged(() => this.CurrentProgressStatus);
                }
            }
        }

        public virtual ICommand ActivateViewCommand
        {
            get { return _ActivateViewCommand; }
            set
            {
                if (_ActivateViewCommand != value)
                {
                    _ActivateViewCommand = value;
                    this.RaisePropertyChanged(() => this.ActivateViewCommand);
                }
            }
        }

        public virtual ICommand DeactivateViewCommand
        {
            get { return _DeactivateViewCommand; }
            set
            {
                if (_DeactivateViewCommand != value)
                {
                    _DeactivateViewCommand = value;
                    this.RaisePropertyChanged(() => this.DeactivateViewCommand);
                }
            }
        }

        public ICommand StopTaskCommand
        {
            get { return _StopTaskCommand; }
            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    this.RaisePropertyChanged(() => this.StopTaskCommand);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Activates this view model itself as a fresh entry and clears its back link. From here,
        /// ActivatePrevious can only show the empty screen or do nothing. Unlike the overload
        /// below, this does not raise OnActivated.
        /// </summary>
        public virtual void Activate()
        {
            if (this._ActivateViewCommand != null)
            {
                this._PreviousViewModel = null;
                this.PreActivate();
                this._ActivateViewCommand.Execute(this);
                this.PostActivate();
            }
        }

        /// <summary>
        /// Shows nextViewModel. Its PreActivate runs before the command and its PostActivate after,
        /// so the tree and path are synced once the view is in place. With trackChanges set, this
        /// instance becomes its back link. OnActivated is raised on this instance, not on
        /// nextViewModel. A target that is not an IActivatableViewModel is still shown, just
        /// without the hooks.
        /// </summary>
        public virtual void Activate(ViewModel nextViewModel, bool trackChanges = true)
        {
            if (this._ActivateViewCommand != null)
            {
                IActivatableViewModel nextVM = nextViewModel as IActivatableViewModel;
                if (nextVM != null)
                {
                    nextVM.PreActivate();
                    if (trackChanges)
                    {
                        nextVM.PreviousViewModel = this;
                    }
                }
                this._ActivateViewCommand.Execute(nextViewModel);
                if (nextVM != null)
                {
                    nextVM.PostActivate();
                }
                RaiseOnActivated();
            }
        }

        /// <summary>
        /// A throwing handler is swallowed, so a subscriber cannot break a switch that has already
        /// happened.
        /// </summary>
        private void RaiseOnActivated()
        {
            if (this.OnActivated != null)
            {
                try
                {
                    this.OnActivated();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns true only when a previous view model was shown. With no previous one and
        /// showDefaultScreen set, the empty screen is shown but false is still returned. The back
        /// link is left unchanged after going back.
        /// </summary>
        public virtual bool ActivatePrevious(bool showDefaultScreen = false)
        {
            if (this._ActivateViewCommand != null)
            {
                if (_PreviousViewModel != null)
                {
                    IActivatableViewModel nextVM = _PreviousViewModel as IActivatableViewModel;
                    if (nextVM != null)
                    {
                        nextVM.PreActivate();
                    }

                    this._ActivateViewCommand.Execute(this._PreviousViewModel);

                    if (nextVM != null)
                    {
                        nextVM.PostActivate();
                    }
                    return true;
                }
                else if (showDefaultScreen)
                {
                    ActivateEmptyScreen();
                }
            }

            return false;
        }

        /// <summary>
        /// Delegates to the main view model and does nothing when there is none.
        /// </summary>
        protected void ActivateEmptyScreen()
        {
            MainViewModel mainVM = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            if (mainVM != null)
            {
                mainVM.ActivateEmptyScreen();
            }
        }

        public virtual void PreActivate()
        {
            IsViewActive = true;
        }

        /// <summary>
        /// With a ViewId, the matching tree node is selected and the navigation path is rebuilt
        /// from it. A view outside the tree with no ViewId clears the selection and silently
        /// refreshes the selected item. A tree view model with an empty ViewId changes nothing.
        /// </summary>
        public virtual void PostActivate()
        {
            if (!string.IsNullOrEmpty(this.ViewId))
            {
                MainViewModel mainVM = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                if (mainVM != null)
                {
                    mainVM.TreeView.SelectNodeById(this.ViewId);
                    this._NavigationPathVM.Paths = BuildingHelper.GetNavigationalPath(this.ViewId);
                }
            }
            else if (!IsInTreeView)
            {
                MainViewModel mainVM = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                if (mainVM != null && mainVM.TreeView != null)
                {
                    //Reset selected node
                    mainVM.TreeView.ClearSelection();
                    //Refresh the TreeView item selected
                    mainVM.SilentlyRefreshTreeViewItemSelected();
                }
            }
        }

        /// <summary>
        /// The base always allows deactivation, returning true after clearing the active flag.
        /// </summary>
        public virtual bool PreDeactivate()
        {
            IsViewActive = false;
            return true;
        }

        /// <summary>
        /// The deactivate command gets null as its argument, and OnDeactivated is raised even when
        /// no command is set.
        /// </summary>
        public virtual void Deactivate()
        {
            if (this._DeactivateViewCommand != null)
            {
                this._DeactivateViewCommand.Execute(null);
            }
            RaiseOnDeactivated();
        }

        private void RaiseOnDeactivated()
        {
            if (this.OnDeactivated != null)
            {
                try
                {
                    this.OnDeactivated();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Runs once, from the constructor. An empty override leaves every command null, which
        /// turns both Activate overloads and ActivatePrevious into no-ops.
        /// </summary>
        protected abstract void WireCommands();

        #endregion

    }
}
