/*
 * Backs a checklist dialog in which the user ticks ISelectableObject items, and one select button
 * switches between ticking all of them and clearing all of them. CurrentSelectionMode holds the
 * action that button will run next. Select reads it, and SelectableObject_PropertyChanged rewrites
 * it whenever an item's IsSelected changes, so the button flips once the list becomes fully ticked
 * or fully cleared. Assigning ObjectsSelection moves the weak IsSelected listeners from the old
 * list's items to the new list's items. Title, texts, size and commands are plain notifying
 * properties for the bound view.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Dali.Common;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;

    /// <summary>
    /// NonShared makes MEF build a new instance, with its own view and selection state, for each
    /// import.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ObjectCheckSelectorViewModel : ViewModel<IObjectCheckSelectorView>, IProgressTrackable
    {
        #region Constructors

        [ImportingConstructor]
        public ObjectCheckSelectorViewModel(IObjectCheckSelectorView view)
            : base(view)
        {
            WireCommands();
        }

        #endregion Constructors

        #region Fields

        protected string _Title;

        protected bool _IsBusy;
        protected bool _IsIdNeeded;

        /// <summary>
        /// Holds the action the select button will run next, not the current state of the items:
        /// All ticks every item, and any other value clears them all.
        /// </summary>
        protected SelectionMode _CurrentSelectionMode;

        protected IList<ISelectableObject> _ObjectsSelection;

        protected string _ApplyText;

        protected string _ActionText;

        protected int _Width;
        protected int _Height;

        protected ICommand _ApplyCommand;
        protected ICommand _CloseCommand;
        protected ICommand _SelectCommand;
        private ICommand _StopTaskCommand;

        #endregion Fields

        #region Properties

        public IProgressStatus CurrentProgressStatus { get; protected set; }

        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            // Only this class or a subclass can mark the dialog busy; the getter is public so the
            // view can bind to it.
            protected set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        public bool IsIdNeeded
        {
            get { return this._IsIdNeeded; }
            set
            {
                if (this._IsIdNeeded != value)
                {
                    this._IsIdNeeded = value;
                    RaisePropertyChanged(() => IsIdNeeded);
                }
            }
        }

        public SelectionMode CurrentSelectionMode
        {
            get { return _CurrentSelectionMode; }
            set
            {
                if (_CurrentSelectionMode != value)
                {
                    _CurrentSelectionMode = value;
                    RaisePropertyChanged(() => CurrentSelectionMode);
                }
            }
        }

        public IList<ISelectableObject> ObjectsSelection
        {
            get
            {
                return _ObjectsSelection;
            }
            set
            {
                if (_ObjectsSelection != value)
                {
                    // Listeners are detached from the old list's items before the swap, so items
                    // of a list no longer shown cannot change this model's selection mode.
                    // RemoveListener ignores a null old list.
                    RemoveListener(_ObjectsSelection);
                    _ObjectsSelection = value;
                    RaisePropertyChanged(() => ObjectsSelection);
                    // Listeners attach only to the items present at this moment. Items added to
                    // the list afterwards are not observed, because the list itself is not
                    // watched.
                    AddListener(_ObjectsSelection);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list of the ticked items on every read, so each caller gets a snapshot.
        /// It returns null rather than an empty list when no selection list has been assigned, and
        /// no change notification is raised for it.
        /// </summary>
        public IList<ISelectableObject> ObjectsSelected
        {
            get
            {
                if (_ObjectsSelection != null)
                {
                    return _ObjectsSelection.Where(
                    selectable =>
                    {
                        return selectable.IsSelected;
                    }).ToList();
                }
                return null;
            }
        }

        public string ApplyText
        {
            get { return _ApplyText; }
            set
            {
                if (_ApplyText != value)
                {
                    _ApplyText = value;
                    RaisePropertyChanged(() => ApplyText);
                }
            }
        }

        public string ActionText
        {
            get { return _ActionText; }
            set
            {
                if (_ActionText != value)
                {
                    _ActionText = value;
                    RaisePropertyChanged(() => ActionText);
                }
            }
        }

        public int Width
        {
            get { return _Width; }
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    RaisePropertyChanged(() => Width);
                }
            }
        }

        public int Height
        {
            get { return _Height; }
            set
            {
                if (_Height != value)
                {
                    _Height = value;
                    RaisePropertyChanged(() => Height);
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

        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }

        public ICommand StopTaskCommand
        {
            get { return this._StopTaskCommand; }
            set
            {
                if (this._StopTaskCommand != value)
                {
                    this._StopTaskCommand = value;
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }
        }

        public ICommand SelectCommand
        {
            get { return _SelectCommand; }
            set
            {
                if (_SelectCommand != value)
                {
                    _SelectCommand = value;
                    RaisePropertyChanged(() => SelectCommand);
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The command fields are written directly, so no PropertyChanged is raised for them here.
        /// ApplyCommand and StopTaskCommand are not created and stay null until assigned through
        /// their setters.
        /// </summary>
        protected void WireCommands()
        {
            _CloseCommand = new DelegateCommand(Hide);
            _SelectCommand = new DelegateCommand(Select);
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        public void Select()
        {
            // Example: with mode All, a press ticks every item. Once the last one is ticked, the
            // item listener sees all of them selected and switches the mode to None, so the next
            // press clears them.
            if (_CurrentSelectionMode == SelectionMode.All)
            {
                DoSelectAll();
            }
            else
            {
                DoSelectNone();
            }
        }

        /// <summary>
        /// Precondition: ObjectsSelection has been assigned. For items that raise PropertyChanged,
        /// each assignment runs SelectableObject_PropertyChanged during the loop, so the mode
        /// settles on None when the loop ends with all items ticked.
        /// </summary>
        protected void DoSelectAll()
        {
            foreach (var item in _ObjectsSelection)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Mirror of DoSelectAll. When the last notifying item is cleared, the count reaches zero
        /// and the handler switches the mode back to All.
        /// </summary>
        protected void DoSelectNone()
        {
            foreach (var item in _ObjectsSelection)
            {
                item.IsSelected = false;
            }
        }

        protected void AddListener(IList<ISelectableObject> objectSelection)
        {
            if (objectSelection != null)
            {
                foreach (var selectableObject in objectSelection)
                {
                    // Items that do not implement INotifyPropertyChanged get no listener, so
                    // ticking them by hand does not update the selection mode.
                    if (selectableObject is INotifyPropertyChanged)
                    {
                        // The weak listener from the WAF base class keeps the items'
                        // PropertyChanged events from holding this view model alive.
                        AddWeakEventListener(selectableObject as INotifyPropertyChanged, SelectableObject_PropertyChanged);
                    }
                }
            }
        }

        protected void RemoveListener(IList<ISelectableObject> objectSelection)
        {
            if (objectSelection != null)
            {
                foreach (var selectableObject in objectSelection)
                {
                    if (selectableObject is INotifyPropertyChanged)
                    {
                        // Must pass the same handler that AddListener used, so that the matching
                        // subscription is the one removed.
                        RemoveWeakEventListener(selectableObject as INotifyPropertyChanged, SelectableObject_PropertyChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Changes only the mode and leaves every item's IsSelected as it is. Called with no
        /// argument, it makes the button's next action tick all.
        /// </summary>
        public void ResetToDefaultValues(SelectionMode mode = SelectionMode.All)
        {
            this.CurrentSelectionMode = mode;
        }
        #endregion Methods

        #region Event Handlers

        protected void SelectableObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other item property are ignored.
            if (e.PropertyName == "IsSelected")
            {
                // Example with three items: ticking the third while two are already ticked gives 3
                // of 3, so the mode becomes None and the next press clears. Clearing the last
                // ticked item gives 0, so the mode becomes All. With 1 or 2 ticked, the mode is
                // left unchanged.
                int countSelection = this._ObjectsSelection.Count(obj => obj.IsSelected);
                if (countSelection == this._ObjectsSelection.Count())
                {
                    CurrentSelectionMode = SelectionMode.None;
                }
                else if (countSelection == 0)
                {
                    CurrentSelectionMode = SelectionMode.All;
                }
            }
        }

        #endregion Event Handlers
    }
}
