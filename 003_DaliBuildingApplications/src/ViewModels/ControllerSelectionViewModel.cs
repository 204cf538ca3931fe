/*
 * Backs a dialog that lists candidate controllers and lets the user mark the ones to keep. Each
 * controller is wrapped in a NewObject with a ShouldSaveToDatabase flag. A single Select command
 * marks or clears every item according to CurrentSelectionMode. A weak PropertyChanged listener on
 * each item flips that mode when every item, or no item, is marked, so the toggle follows the
 * list's state. Assigning ControllerSelection moves the listeners from the old list to the new
 * one. ShowDialog resets the mode and sets a temporary help context, which Hide clears again;
 * title, texts and size are plain bindable settings for the caller.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Waf.Applications;
using Dali.Data;
using Dali.Common;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Views;
using DaliBuilding.Applications.Common;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// A new instance is created for each import, so selection state does not carry over between
    /// consumers.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ControllerSelectionViewModel : ActivatableViewModel<IControllerSelectionView>, IHelpContextSensitiveViewModel
    {
        /// <summary>
        /// Select means the next Select command marks all items; Deselect means it clears them all.
        /// </summary>
        protected SelectionMode _CurrentSelectionMode;

        /// <summary>
        /// Only items present when the list is assigned get listeners; items added to the same list
        /// later are not watched.
        /// </summary>
        protected IList<NewObject<ControllerInfo>> _ControllerSelection;

        private NewObject<ControllerInfo> _SelectedObject;

        protected string _Title;

        protected string _ApplyText;

        protected string _ActionText;

        protected int _Width;

        protected int _Height;

        protected int _HelpContextId;

        private bool _IsMultiSelection;

        private object _ActionDescription;

        private bool _IsActionDescriptionAvailable;

        protected ICommand _ApplyCommand;

        protected ICommand _CloseCommand;

        protected ICommand _SelectCommand;

        [ImportingConstructor]
        public ControllerSelectionViewModel(IControllerSelectionView view) 
			: base (view) 
        {
            this.ResetToDefaultValues();

            // This is set after ResetToDefaultValues, and it is handed to the help service while
            // the dialog is open.
            this._HelpContextId = 20471;

        }

        #region IHelpContextSensitiveView implementation

        /// <summary>
        /// Unlike the other properties, this setter raises no change notification.
        /// </summary>
        public int HelpContextId
        {
            get
            {
                return _HelpContextId;
            }
            set
            {
                if (_HelpContextId != value)
                {
                    _HelpContextId = value;
                }
            }
        }


        #endregion

        #region properties
                
        public bool IsMultiSelection
        {
            get 
            { 
                return _IsMultiSelection;
            }
            set
            {
                if (_IsMultiSelection != value)
                {
                    _IsMultiSelection = value;
                    this.RaisePropertyChanged(() => this.IsMultiSelection);
                }
            }
        }

        public object ActionDescription
        {
            get 
            { 
                return _ActionDescription;
            }
            set
            {
                if (_ActionDescription != value)
                {
                    _ActionDescription = value;
                    this.RaisePropertyChanged(() => this.ActionDescription);
                }
            }
        }

        /// <summary>
        /// Nothing here derives this from ActionDescription; the caller sets the two independently.
        /// </summary>
        public bool IsActionDescriptionAvailable
        {
            get
            {
                return _IsActionDescriptionAvailable;
            }
            set
            {
                if (_IsActionDescriptionAvailable != value)
                {
                    _IsActionDescriptionAvailable = value;
                    this.RaisePropertyChanged(() => this.IsActionDescriptionAvailable);
                }
            }
        }

        public SelectionMode CurrentSelectionMode
        {
            get 
            { 
                return _CurrentSelectionMode; 
            }
            set
            {
                if (_CurrentSelectionMode != value)
                {
                    _CurrentSelectionMode = value;

                    this.RaisePropertyChanged(() => this.CurrentSelectionMode);
                }
            }
        }

        public IList<NewObject<ControllerInfo>> ControllerSelection
        {
            get { return _ControllerSelection; }
            set 
            {
                // Listeners come off the old items before the field is replaced, so those items
                // stop reporting into this view model. The new items are hooked after the change
                // notification.
                if (_ControllerSelection != value) {
                    
                    // remove current listener
                    RemoveListener(_ControllerSelection);

                    // update
                    _ControllerSelection = value;
                    this.RaisePropertyChanged(() => this.ControllerSelection);

                    // add new listener
                    AddListener(_ControllerSelection);
                }
            }
        }

        public NewObject<ControllerInfo> SelectedObject
        {
            get { return _SelectedObject; }
            set
            {
                if (_SelectedObject != value)
                {
                    _SelectedObject = value;
                    this.RaisePropertyChanged(() => this.SelectedObject);
                }
            }
        }

        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    this.RaisePropertyChanged(() => this.Title);
                }
            }
        }

        public string ApplyText
        {
            get
            {
                return _ApplyText;
            }
            set
            {
                if (_ApplyText != value)
                {
                    _ApplyText = value;
                    this.RaisePropertyChanged(() => this.ApplyText);
                }
            }
        }

        public string ActionText
        {
            get
            {
                return _ActionText;
            }
            set
            {
                if (_ActionText != value)
                {
                    _ActionText = value;
                    this.RaisePropertyChanged(() => this.ActionText);
                }
            }
        }

        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                if (_Width != value)
                {
                    _Width = value;
                    this.RaisePropertyChanged(() => this.Width);
                }
            }
        }

        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                if (_Height != value)
                {
                    _Height = value;
                    this.RaisePropertyChanged(() => this.Height);
                }
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return _ApplyCommand;
            }
            set
            {
                if (_ApplyCommand != value)
                {
                    _ApplyCommand = value;
                    this.RaisePropertyChanged(() => this.ApplyCommand);
                }
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                if (_CloseCommand != value)
                {
                    _CloseCommand = value;
                    this.RaisePropertyChanged(() => this.CloseCommand);
                }
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                return _SelectCommand;
            }
            set
            {
                if (_SelectCommand != value)
                {
                    _SelectCommand = value;
                    this.RaisePropertyChanged(() => this.SelectCommand);
                }
            }
        }

        #endregion

        #region Initialization / behaviours

        /// <summary>
        /// Only Close and Select get commands here, written straight to their fields without
        /// notification; ApplyCommand is left for a caller to set.
        /// </summary>
        protected override void WireCommands()
        {
            _CloseCommand = new DelegateCommand(Hide);
            _SelectCommand = new DelegateCommand(Select);
        }

        public void ShowDialog(object owner)
        {
            // reset to default values
            ResetToDefaultValues();


            // The temporary context is set before the view is shown, so help opened from the
            // dialog uses HelpContextId; Hide clears it again.
            DaliBuilding.Applications.Common.HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);

            // proper ShowDialog(..)
            this.ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            DaliBuilding.Applications.Common.HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();

            this.ViewCore.Hide();
        }

        /// <summary>
        /// This does not change the mode itself; only ResetToDefaultValues and the item handler set
        /// it.
        /// </summary>
        public void Select()
        {
            if (_CurrentSelectionMode == SelectionMode.Select)
            {
                DoSelectAll();
            }
            else 
            {
                DoSelectNone();
            }
        }

        /// <summary>
        /// Requires ControllerSelection to be set, since the loop reads the list without a null
        /// check.
        /// </summary>
        protected void DoSelectAll()
        {
            foreach (var ctrl in _ControllerSelection)
            {
                ctrl.ShouldSaveToDatabase = true;
            }
        }

        protected void DoSelectNone()
        {
            foreach (var ctrl in _ControllerSelection)
            {
                ctrl.ShouldSaveToDatabase = false;
            }
        }

        /// <summary>
        /// Weak listeners keep the items from holding this view model alive; a null list is
        /// ignored.
        /// </summary>
        protected void AddListener(IList<NewObject<ControllerInfo>> controllers)
        {
            if(controllers == null)
            {
                return;
            }


            foreach (var ctrl in controllers)
            {
                AddWeakEventListener(ctrl, NewControllers_PropertyChanged);
            }
        }

        /// <summary>
        /// This must receive the same items that AddListener hooked, which the ControllerSelection
        /// setter does by passing the old list before replacing it.
        /// </summary>
        protected void RemoveListener(IList<NewObject<ControllerInfo>> controllers)
        {
            if (controllers == null)
            {
                return;
            }


            foreach (var ctrl in controllers)
            {
                RemoveWeakEventListener(ctrl, NewControllers_PropertyChanged);
            }
        }

        /// <summary>
        /// Called from the constructor and from every ShowDialog, so each showing starts with the
        /// select-all action.
        /// </summary>
        public void ResetToDefaultValues()
        {
            this.CurrentSelectionMode = SelectionMode.Select;
        }

        #endregion

        #region event handler

        /// <summary>
        /// Mixed states leave the mode unchanged. Example with three items: marking the third gives
        /// 3 == 3 and switches to Deselect; clearing all three gives 0 and switches back to Select;
        /// two of three changes nothing.
        /// </summary>
        protected void NewControllers_PropertyChanged(object sender,
    PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShouldSaveToDatabase")
            {
                int selectedCount =
                    _ControllerSelection.Count(dev => dev.ShouldSaveToDatabase);

                if (selectedCount == _ControllerSelection.Count)
                {
                    // all are now selected, toggle button to be "Deselect All"
                    CurrentSelectionMode = SelectionMode.Deselect;
                }
                else if (selectedCount == 0)
                {
                    // none are now selected, toggle button to be "Select All"
                    CurrentSelectionMode = SelectionMode.Select;
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// This class holds no state or behaviour beyond an empty constructor.
    /// </summary>
    internal class ControllerSelectorViewModel
    {
        public ControllerSelectorViewModel()
        {
        }
    }
}
