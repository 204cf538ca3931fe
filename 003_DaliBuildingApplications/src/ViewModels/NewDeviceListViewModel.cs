using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// View model that provides information of the new DALI devices that was detected
    /// </summary>
    [Export]
    public class NewDeviceListViewModel : ActivatableViewModel<INewDeviceListView>
    {
        #region Declaration(s)
        protected SelectionMode _CurrentSelectionMode;
        protected IList<NewObject<Point>> _NewDevices; // List of points that present the new DALI devices

        protected ICommand _ApplyCommand;
        protected ICommand _CloseCommand;
        protected ICommand _SelectCommand;

        private bool _IsSelectionAvailable =false;

        #endregion Declaration(s)

        #region Constructor

        [ImportingConstructor]
        public NewDeviceListViewModel(INewDeviceListView view): base(view) 
        {
            // The default is SelectAll, so the first click selects every device.
            ResetToDefaultValues();
        }

        #endregion Constructor

        #region Properties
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

        /// <summary>
        /// Gets or sets the list of points that present the new DALI devices
        /// </summary>
        public IList<NewObject<Point>> NewDevices
        {
            get { return _NewDevices; }
            set
            {
                if (_NewDevices != value)
                {
                    // Detaches from the old items before the field is replaced, so a device from a
                    // dropped list can no longer change the selection mode.
                    RemoveListener(_NewDevices);
                    _NewDevices = value;
                    
                    // Sorting
                    if(_NewDevices != null)
                    {
                        // The sorted copy replaces the list that was passed in, so later changes
                        // to the caller's list are not seen here. Listeners are attached to the
                        // items of this copy, whose items are the same objects as the caller's.
                        _NewDevices = _NewDevices
                            .OrderBy(newObj => newObj.Object.Line)
                            .ThenBy(newObj => newObj.Object.IsExtended)
                            .ThenBy(newObj => newObj.Object.Address)
                            .ToList();
                    }
                    // The change notice goes out after sorting, so a binding that reads
                    // NewDevices gets the sorted list.
                    RaisePropertyChanged(() => NewDevices);

                    // Null counts as available here, so the select button stays enabled before any
                    // list arrives. An empty list also gives true, since All over nothing is true.
                    IsSelectionAvailable = _NewDevices == null || !_NewDevices.All(dev => dev.Object.IsOffline);
                    AddListener(_NewDevices);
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

        /// <summary>
        /// Gets or sets the event handler to select all installed DALI devices
        /// </summary>
        public ICommand SelectCommand
        {
            get { return _SelectCommand; }
            set
            {
                if(_SelectCommand != value)
                {
                    _SelectCommand = value;
                    RaisePropertyChanged(() => SelectCommand);
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates if the selection is available. 
        /// If there is any online device in the list, return true.
        /// </summary>
        public bool IsSelectionAvailable
        {
            get { return _IsSelectionAvailable; }
            set
            {
                if(_IsSelectionAvailable != value)
                {
                    _IsSelectionAvailable = value;
                    RaisePropertyChanged(() => IsSelectionAvailable);
                }
            }
        }

        #endregion Properties

        /// <summary>
        /// Only Close and Select are wired. ApplyCommand is left to be set from outside.
        /// </summary>
        protected override void WireCommands()
        {
            _CloseCommand = new DelegateCommand(Hide);
            _SelectCommand = new DelegateCommand(Select);
        }

        #region Public Methods

        /// <summary>
        /// Shows a dialog (input confirmation).
        /// </summary>
        /// <param name="owner">The parent window for the modal dialog box.</param>
        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        /// <summary>
        /// Hides the view.
        /// </summary>
        public void Hide()
        {
            ViewCore.Hide();
        }
        #endregion Public Methods

        #region Event Handler

        /// <summary>
        /// Event handler when the Select button is clicked
        /// </summary>
        public void Select()
        {
            // Determines the selection mode (Select all or Select none)
            // Default is Select All
            if(_CurrentSelectionMode == SelectionMode.SelectAll)
            {
                DoSelectAll();
            }
            else
            {
                DoSelectNone();
            }
        }

        #endregion Event Handler

        #region Protected Methods

        protected void DoSelectAll()
        {
            // Throws if NewDevices was never set or was set to null. Each change raises
            // ShouldSaveToDatabase, which re-evaluates the mode once per device.
            foreach (NewObject<Point> dev in _NewDevices)
            {
                dev.ShouldSaveToDatabase = true;
            }
        }

        protected void DoSelectNone()
        {
            foreach (NewObject<Point> dev in _NewDevices)
            {
                dev.ShouldSaveToDatabase = false;
            }
        }

        /// <summary>
        /// Adds a weak event listener
        /// </summary>
        /// <param name="devices"></param>
        protected void AddListener(IList<NewObject<Point>> devices)
        {
            if(devices != null)
            {
                foreach (NewObject<Point> dev in devices)
                {
                    AddWeakEventListener(dev, NewDevices_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Removes the weak event listener
        /// </summary>
        /// <param name="devices"></param>
        protected void RemoveListener(IList<NewObject<Point>> devices)
        {
            if (devices != null)
            {
                foreach (NewObject<Point> dev in devices)
                {
                    RemoveWeakEventListener(dev, NewDevices_PropertyChanged);
                }
            }
        }
        #endregion Protected Methods

        #region Public Method s
        public void ResetToDefaultValues()
        {
            CurrentSelectionMode = SelectionMode.SelectAll;
        }

        #endregion Public Method s

        #region Event Handler

        protected void NewDevices_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Determines the selection based on the state of each device
            if (e.PropertyName == "ShouldSaveToDatabase")
            {
                // Only counts when every device is selected, or none is, change the mode. A
                // partial selection keeps the current mode.
                int selectedCount = _NewDevices.Count(dev => dev.ShouldSaveToDatabase);
                // With an empty list both counts are zero, so the mode becomes SelectNone. This
                // handler only runs when a device raises an event, though.
                if (selectedCount == _NewDevices.Count())
                {
                    // All are selected
                    CurrentSelectionMode = SelectionMode.SelectNone;
                }
                else if (selectedCount == 0)
                {
                    // Nothing is selected
                    CurrentSelectionMode = SelectionMode.SelectAll;
                }
            }
        }

        #endregion Event Handler
    }

}
