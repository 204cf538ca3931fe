/*
 * Drives a two-list picker dialog that moves INotifyPropertyChanged objects between an available
 * collection and a chosen list. Every move removes the object from one side and appends it to the
 * other, through DoAddToChosen or DoRemoveFromChosen. SelectedObject and SelectedChosenObject
 * track the highlighted item on each side. Their setters re-query the command states, so the
 * multi-item commands are enabled only while their side has a highlighted item. Each bulk move,
 * and each replacement of either list, highlights the first item of the side that received
 * objects.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Waf.Applications;
    using System.Windows.Input;
    using Lorsalix.App.Common;
    using Lorsalix.App.UI.WPF.Helper;
    using Dali.Common;
    using DaliBuilding.Applications.Views;

    /// <summary>
    /// No PartCreationPolicy is given, so MEF's default creation policy applies.
    /// </summary>
    [Export]
    public class ObjectSelectorViewModel : ViewModel<IObjectSelectorView>, IProgressTrackable
    {
        #region Fields

        private string _Title;
        private string _EditedObjectType;
        private bool _IsBusy;

        /// <summary>
        /// Objects still available to choose. It must be non-null before any add or remove command
        /// runs, because the moves call into it directly.
        /// </summary>
        private AsyncObservableCollection<INotifyPropertyChanged> _AvailableObjectsEdited;
        /// <summary>
        /// Non-generic list of chosen objects. Items are appended at the end and read back by index
        /// in SelectFirstChosenObject.
        /// </summary>
        private IList _ChosenObjectsEdited;
        private INotifyPropertyChanged _SelectedObject;
        private INotifyPropertyChanged _SelectedChosenObject;

        private ICommand _SaveCommand;
        private ICommand _CancelCommand;
        private ICommand _AddCommand;
        private ICommand _AddMultipleCommand;
        private ICommand _RemoveCommand;
        private ICommand _RemoveMultipleCommand;
        private ICommand _AddAllCommand;
        private ICommand _RemoveAllCommand;
        private ICommand _StopTaskCommand;

        #endregion Fields

        #region Constructors

        [ImportingConstructor]
        public ObjectSelectorViewModel(IObjectSelectorView view)
            : base(view)
        {
            WireCommands();
        }

        #endregion Constructors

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

        public string EditedObjectType
        {
            get { return _EditedObjectType; }
            set
            {
                if (_EditedObjectType != value)
                {
                    _EditedObjectType = value;
                    RaisePropertyChanged(() => EditedObjectType);
                    // Title is overwritten here, so a Title set before EditedObjectType is lost.
                    // For an EditedObjectType of "Zone" the title becomes "Modify Zone"; set Title
                    // afterwards to keep a custom one.
                    this.Title = string.Format("Modify {0}", _EditedObjectType);
                }
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            protected set
            {
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        public AsyncObservableCollection<INotifyPropertyChanged> AvailableObjectsEdited
        {
            get
            {
                return _AvailableObjectsEdited;
            }
            set
            {
                if (_AvailableObjectsEdited != value)
                {
                    _AvailableObjectsEdited = value;
                    RaisePropertyChanged(() => AvailableObjectsEdited);
                    // Replacing the collection highlights its first item. When the new collection
                    // is null or empty, SelectedObject keeps its previous value.
                    SelectFirstAvailableObject();
                }
            }
        }

        public IList ChosenObjectsEdited
        {
            get
            {
                return _ChosenObjectsEdited;
            }
            set
            {
                if (_ChosenObjectsEdited != value)
                {
                    _ChosenObjectsEdited = value;
                    RaisePropertyChanged(() => ChosenObjectsEdited);
                    // Same rule as for the available side: the first chosen item is highlighted,
                    // and a null or empty list leaves SelectedChosenObject untouched.
                    SelectFirstChosenObject();
                }
            }
        }

        public INotifyPropertyChanged SelectedObject
        {
            get { return _SelectedObject; }
            set
            {
                if (_SelectedObject != value)
                {
                    _SelectedObject = value;
                    RaisePropertyChanged(() => SelectedObject);
                    // Re-querying can-execute lets AddMultipleCommand, which needs a highlighted
                    // available object, enable or disable along with this property.
                    UpdateCommandState();
                }
            }
        }

        public INotifyPropertyChanged SelectedChosenObject
        {
            get { return _SelectedChosenObject; }
            set
            {
                if (_SelectedChosenObject != value)
                {
                    _SelectedChosenObject = value;
                    RaisePropertyChanged(() => SelectedChosenObject);
                    UpdateCommandState();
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

        public ICommand AddCommand
        {
            get { return _AddCommand; }
            protected set
            {
                if (_AddCommand != value)
                {
                    _AddCommand = value;
                    RaisePropertyChanged(() => AddCommand);
                }
            }
        }

        public ICommand AddMultipleCommand
        {
            get { return _AddMultipleCommand; }
            protected set
            {
                if (_AddMultipleCommand != value)
                {
                    _AddMultipleCommand = value;
                    RaisePropertyChanged(() => AddMultipleCommand);
                }
            }
        }

        public ICommand RemoveCommand
        {
            get { return _RemoveCommand; }
            protected set
            {
                if (_RemoveCommand != value)
                {
                    _RemoveCommand = value;
                    RaisePropertyChanged(() => RemoveCommand);
                }
            }
        }

        public ICommand RemoveMultipleCommand
        {
            get { return _RemoveMultipleCommand; }
            protected set
            {
                if (_RemoveMultipleCommand != value)
                {
                    _RemoveMultipleCommand = value;
                    RaisePropertyChanged(() => RemoveMultipleCommand);
                }
            }
        }

        public ICommand AddAllCommand
        {
            get { return _AddAllCommand; }
            protected set
            {
                if (_AddAllCommand != value)
                {
                    _AddAllCommand = value;
                    RaisePropertyChanged(() => AddAllCommand);
                }
            }
        }

        public ICommand RemoveAllCommand
        {
            get { return _RemoveAllCommand; }
            protected set
            {
                if (_RemoveAllCommand != value)
                {
                    _RemoveAllCommand = value;
                    RaisePropertyChanged(() => RemoveAllCommand);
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

        #endregion Properties

        /// <summary>
        /// Commands delegate to ViewModelFactory
        /// </summary>
        #region Commands Delegation

        public ICommand ViewHelpCommand
        {
            // Resolved on every get, so the binding sees whatever command the main view model
            // holds at that moment. No change notification is raised for this property.
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        #endregion

        #region Methods

        protected void WireCommands()
        {
            // The single add and remove commands and the two all commands have no can-execute
            // check, so they are always enabled. The multiple variants depend on the matching
            // highlighted object. SaveCommand, CancelCommand and StopTaskCommand are not created
            // here and stay null until assigned.
            _AddCommand = new DelegateCommand(AddToChosen);

            _AddMultipleCommand = new DelegateCommand(AddMultipleToChosen, CanAddMultipleToChosen);

            _RemoveCommand = new DelegateCommand(RemoveFromChosen);

            _RemoveMultipleCommand = new DelegateCommand(RemoveMultipleFromChosen, CanRemoveMultipleFromChosen);

            _AddAllCommand = new DelegateCommand(AddAllToChosen);

            _RemoveAllCommand = new DelegateCommand(RemoveAllFromChosen);
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        protected void AddToChosen()
        {
            if (SelectedObject != null)
            {
                DoAddToChosen(SelectedObject);
                // Clearing the highlight disables AddMultipleCommand through UpdateCommandState.
                // The next available item is not highlighted automatically, unlike in the
                // multi-item path.
                this.SelectedObject = null;
            }
        }

        protected void AddMultipleToChosen(object selection)
        {
            // A null or non-generic selection moves nothing, but both sides are still
            // re-highlighted below.
            IEnumerable<object> items = selection as IEnumerable<object>;
            if (items != null)
            {
                // Copied first so the loop does not enumerate a sequence that the moves may
                // change. Each element must implement INotifyPropertyChanged, or the foreach cast
                // throws.
                var itemList = items.ToList();
                foreach (INotifyPropertyChanged node in itemList)
                {
                    DoAddToChosen(node);
                }

                // Example: with available A, B, C and A, B selected, the chosen list ends with A,
                // B, and SelectedObject goes to null and then to C. SelectedChosenObject becomes
                // the first chosen item.
                this.SelectedObject = null;
            }

            SelectFirstAvailableObject();
            SelectFirstChosenObject();
        }

        protected void AddAllToChosen()
        {
            // A snapshot is needed because DoAddToChosen removes from AvailableObjectsEdited while
            // the loop runs, and standard collections do not allow changes during enumeration.
            var nodesList = AvailableObjectsEdited.ToList();
            foreach (INotifyPropertyChanged node in nodesList)
            {
                DoAddToChosen(node);
            }

            // The available side is empty now, so SelectedObject stays null and only the chosen
            // side is re-highlighted.
            this.SelectedObject = null;

            SelectFirstChosenObject();
        }

        protected void DoAddToChosen(INotifyPropertyChanged objectToMove)
        {
            AvailableObjectsEdited.Remove(objectToMove);
            // Appending at the end means the chosen order follows the order of the moves.
            ChosenObjectsEdited.Add(objectToMove);
        }

        protected bool CanAddMultipleToChosen(object selection)
        {
            // The selection argument is ignored; enablement depends only on whether an available
            // object is highlighted.
            return (this.SelectedObject != null);
        }

        protected void RemoveFromChosen()
        {
            if (SelectedChosenObject != null)
            {
                var objRemove = SelectedChosenObject;
                ChosenObjectsEdited.Remove(objRemove);
                // Returned objects are appended at the end of the available collection, not
                // restored to their former position.
                AvailableObjectsEdited.Add(objRemove);
                this.SelectedChosenObject = null;
            }
        }

        protected void RemoveMultipleFromChosen(object selection)
        {
            IEnumerable<object> items = selection as IEnumerable<object>;
            if (items != null)
            {
                var itemList = items.ToList();
                foreach (INotifyPropertyChanged node in itemList)
                {
                    DoRemoveFromChosen(node);
                }

                // Works like AddMultipleToChosen in reverse, with the same null or non-generic
                // selection behaviour and the same cast rule for each element.
                this.SelectedChosenObject = null;
            }

            SelectFirstAvailableObject();
            SelectFirstChosenObject();
        }

        protected void RemoveAllFromChosen()
        {
            // Copied because DoRemoveFromChosen removes from this list during the loop.
            var chosenList = ChosenObjectsEdited.Cast<INotifyPropertyChanged>().ToList();
            foreach (INotifyPropertyChanged node in chosenList)
            {
                DoRemoveFromChosen(node);
            }

            SelectFirstAvailableObject();
            // The chosen list is empty at this point, so its highlight is cleared rather than
            // re-selected.
            this.SelectedChosenObject = null;
        }

        protected void DoRemoveFromChosen(INotifyPropertyChanged objectToMove)
        {
            ChosenObjectsEdited.Remove(objectToMove);
            AvailableObjectsEdited.Add(objectToMove);
        }

        protected bool CanRemoveMultipleFromChosen(object selection)
        {
            // The selection argument is ignored; enablement depends only on whether a chosen
            // object is highlighted.
            return (this.SelectedChosenObject != null);
        }

        protected void SelectFirstAvailableObject()
        {
            // Does nothing on a null or empty collection, so the previous highlight stays in
            // place.
            if (AvailableObjectsEdited != null && AvailableObjectsEdited.Any())
            {
                INotifyPropertyChanged firstAvailableNode = AvailableObjectsEdited.First();
                this.SelectedObject = firstAvailableNode;
            }
        }

        protected void SelectFirstChosenObject()
        {
            if (ChosenObjectsEdited != null && ChosenObjectsEdited.Count > 0)
            {
                // An element that does not implement INotifyPropertyChanged yields null here,
                // which clears the chosen highlight.
                var chosenNode = ChosenObjectsEdited[0] as INotifyPropertyChanged;
                this.SelectedChosenObject = chosenNode;
            }
        }

        protected void UpdateCommandState()
        {
            // Called from both selection setters. AddAll and RemoveAll have no can-execute check,
            // so the view re-queries them and they stay enabled.
            CommandHelper.RaiseCanExecuteChanged(AddMultipleCommand);
            CommandHelper.RaiseCanExecuteChanged(RemoveMultipleCommand);
            CommandHelper.RaiseCanExecuteChanged(AddAllCommand);
            CommandHelper.RaiseCanExecuteChanged(RemoveAllCommand);
        }

        #endregion Methods
    }
}
