/*
 * Dialog view model that assigns one device model to a list of selected points. Setting
 * SelectedDevices looks at the first point only: if its controller differs from the last one
 * loaded, the models for that site and controller are fetched and wrapped in a filtered view that
 * keeps models whose DeviceType matches that point's. The OK command writes the chosen model's
 * DeviceId into every point, saves each one and hides the dialog. Reset re-reads the first point
 * and refreshes the filter, so it should follow a change of SelectedDevices.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class SetDeviceViewModel : ViewModel<ISetDeviceView>, Dali.Common.IProgressTrackable
    {
        #region Fields

        /// <summary>
        /// Starts at -1 in the constructor and is compared with the first point's ControllerId to
        /// decide whether the model list must be fetched again.
        /// </summary>
        protected int _SelectedControllerId;
        /// <summary>
        /// Device type that ModelFilter matches against; updated on a reload and on every Reset
        /// from the first selected point.
        /// </summary>
        protected   int _SelectedDeviceType;
        protected   IList<Dali.Data.Point> _SelectedDevices;

        /// <summary>
        /// Unfiltered models of the cached controller; FilteredModels wraps a copy of this list.
        /// </summary>
        protected   IList<Dali.Data.PointDevice> _DeviceModels;
        protected   CollectionView _FilteredModels;
        protected   Dali.Data.PointDevice _SelectedModel;

        protected   ICommand _StopTaskCommand;
        protected   ICommand _OKCommand;
        protected   ICommand _CancelCommand;

        #endregion

        [ImportingConstructor]
        public SetDeviceViewModel(ISetDeviceView view) : base(view) 
        {
            _SelectedControllerId = -1;
            WireCommands();
        }

        #region Properties

        public Lorsalix.App.Common.IProgressStatus   CurrentProgressStatus    { get; protected set; }
        public bool                                 IsBusy                   { get; protected set; }
        public ICommand                StopTaskCommand          
        { 
            get { return _StopTaskCommand; }
            set
            {
                if (_StopTaskCommand != value)
                {
                    _StopTaskCommand = value;
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }        
        }

        public ICommand                OKCommand          
        { 
            get { return _OKCommand; }
            set
            {
                if (_OKCommand != value)
                {
                    _OKCommand = value;
                    RaisePropertyChanged(() => OKCommand);
                }
            }        
        }

        public ICommand                CancelCommand          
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

        public CollectionView FilteredModels
        {
            get { return _FilteredModels; }
            set
            {
                if (_FilteredModels != value)
                {
                    _FilteredModels = value;
                    RaisePropertyChanged(() => FilteredModels);
                }
            }
        }

        public IList<Dali.Data.PointDevice> DeviceModels
        {
            get { return _DeviceModels; }
            set
            {
                if (_DeviceModels != value)
                {
                    _DeviceModels = value;
                    RaisePropertyChanged(() => DeviceModels);
                }
            }
        }

        public Dali.Data.PointDevice SelectedModel
        {
            get { return _SelectedModel; }
            set
            {
                if (_SelectedModel != value)
                {
                    _SelectedModel = value;
                    RaisePropertyChanged(() => SelectedModel);
                }
            }
        }

        public IList<Dali.Data.Point> SelectedDevices
        {
            get { return _SelectedDevices; }
            set
            {
                if (_SelectedDevices != value)
                {
                    _SelectedDevices = value;
                    RaisePropertyChanged(() => SelectedDevices);
                    // Runs only when a different list reference is assigned, so assigning the same
                    // list again does not reload models.
                    OnSelectedDevicesChanged();
                }
            }
        }

        #endregion 

        protected void WireCommands()
        {
            _OKCommand = new DelegateCommand(SetDevice);
            _CancelCommand= new DelegateCommand(Hide);
        }
        #region Event Handling

        /// <summary>
        /// Three outcomes: with a model chosen, every point is updated and saved and the dialog
        /// hides. With no choice but at least one model passing the filter, an error is shown and
        /// the dialog stays open. Otherwise no model of this device type exists and a warning is
        /// shown.
        /// </summary>
        public void SetDevice()
        {
            if (_SelectedModel != null)
            {
                // Requires _SelectedDevices to be non-null here; each point is saved on its own,
                // so a failing Save leaves earlier points already written.
                foreach (Dali.Data.Point device in _SelectedDevices)
                {
                    device.DeviceTypeId     = _SelectedModel.DeviceId;
                    ((Dali.Data.AbstractData)device).Save();
                }

                Hide();
                return;
            }
            else if (_FilteredModels != null && _FilteredModels.Count > 0)
            {
                var view = DaliBuilding.Applications.Common.MessageServiceHelper.DefaultService;
                view.ShowError("Please select one of the Model.");
                return;
            }
            else
            {
                string error = "There is no Model available for this Device." 
                                + Environment.NewLine + Environment.NewLine + " Please define one in Settings (Right click Controller and go to 'Settings')";
                var       view = DaliBuilding.Applications.Common.MessageServiceHelper.DefaultService;
                view.ShowWarning(error);
            }
        }
        #endregion


        /// <summary>
        /// A null or empty list changes nothing and the previous models stay. When the controller
        /// is unchanged, the device type is not re-read and the filter is not refreshed here; Reset
        /// does both.
        /// </summary>
        protected void OnSelectedDevicesChanged()
        {
            if (_SelectedDevices != null && _SelectedDevices.Count() > 0)
            {
                var device      = _SelectedDevices[0];

                if (_SelectedControllerId != device.ControllerId)
                {
                    // Fetched by site and controller, though the cache check above compares only
                    // ControllerId.
                    _DeviceModels   = Dali.Data.PointDevice.FindByController(device.SiteId, device.ControllerId);

                    ExtractBasicInfo(device);
                                    

                    // The filter is set after the view is built, and setting it re-applies it to
                    // the snapshot.
                    this.FilteredModels     = new ListCollectionView(this._DeviceModels.ToList());
                    this.FilteredModels.Filter = new Predicate<object>(this.ModelFilter);
                }
            }
        }

        protected void ExtractBasicInfo(Dali.Data.Point device)
        {
            _SelectedControllerId   = device.ControllerId;
            _SelectedDeviceType = device.DeviceType;
        }

        /// <summary>
        /// Clears the chosen model so a previous choice cannot be applied to new points. It then
        /// takes the device type from the first point and refreshes, which also covers a new
        /// selection on the same controller.
        /// </summary>
        public void Reset()
        {
            this.SelectedModel      = null;
            if (_SelectedDevices != null && _SelectedDevices.Count() > 0)
            {
                var device          = _SelectedDevices[0];
                ExtractBasicInfo(device);
            }

            this.Refilter();
        }

        protected void Refilter()
        {
            if (this.FilteredModels != null)
            {
                this.FilteredModels.Refresh();
            }
        }

        /// <summary>
        /// Items that are not PointDevice are hidden.
        /// </summary>
        protected bool ModelFilter(object item)
        {
            if (item is Dali.Data.PointDevice)
            {
                var app     = item as Dali.Data.PointDevice;
                return app.DeviceType == _SelectedDeviceType;
            }

            return false;
        }        

		public void ShowDialog(object owner)
		{
			ViewCore.ShowDialog(owner);
		}

        public void Hide()
		{
			ViewCore.Hide();
		}
    }
}
