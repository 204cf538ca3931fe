/*
 * Runs a dialog for adding several new controllers in a row, with pre-filled defaults. ShowDialog
 * stores the IDs already in use, and Reset builds the list of free IDs from 1 to 999 and prepares
 * a controller model with the lowest free one; then the view is shown modally over the main view.
 * After a controller has been created, passing it to NotifySuccess removes its ID from the free
 * list. It then prepares the next controller with the following free ID and the same site, level,
 * location and IP network prefix. ValidateData checks the location name and hands the IP checks to
 * ControllerManager, and Hide asks for confirmation before discarding unsaved edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Exceptions;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Data;
using Dali.Logic;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Exception = System.Exception;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class ControllerQuickSettingsViewModel : ViewModel<IControllerQuickSettingsView>
    {
        private ICommand _CreateNewCommand;

        private ICommand _CancelCommand;

        private string _Title;

        /// <summary>
        /// These are the IDs already in use, set by ShowDialog. A null argument becomes an empty
        /// list, so every ID from 1 to 999 counts as free.
        /// </summary>
        private IList<int> _ExistingControllerIds;

        /// <summary>
        /// This is true while at least one ID in 1..999 is free; its setter refreshes the
        /// can-execute state of CreateNewCommand.
        /// </summary>
        private bool _FreeIdAvailable = false;

        private DataModel<ControllerInfo> _EditedControllerModel;

        private int _SelectedControllerId;

        /// <summary>
        /// Free IDs are stored as pairs whose key and value are both the ID, built in ascending
        /// order; NotifySuccess relies on that order when it picks the next ID.
        /// </summary>
        private IList<KeyValuePair<int, int>> _AvailableIdOptions;

        [ImportingConstructor]
        public ControllerQuickSettingsViewModel(IControllerQuickSettingsView view)
            : base(view)
        {

            this.WireCommands();
        }

        public ICommand CreateNewCommand
        {
            get { return _CreateNewCommand; }
            set
            {
                if (_CreateNewCommand != value)
                {
                    _CreateNewCommand = value;
                    this.RaisePropertyChanged(() => this.CreateNewCommand);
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
                    this.RaisePropertyChanged(() => this.CancelCommand);
                }
            }
        }

        public string Title
        {
            get { return _Title; }
            set
            {
                if (_Title != value)
                {
                    _Title = value;
                    this.RaisePropertyChanged(() => this.Title);
                }
            }
        }

        public DataModel<ControllerInfo> EditedControllerModel
        {
            get { return _EditedControllerModel; }
            set
            {
                if (_EditedControllerModel != value)
                {
                    _EditedControllerModel = value;
                    this.RaisePropertyChanged(() => this.EditedControllerModel);
                }
            }
        }

        public int SelectedControllerId
        {
            get { return _SelectedControllerId; }
            set
            {
                if (_SelectedControllerId != value)
                {
                    _SelectedControllerId = value;
                    RaisePropertyChanged(() => SelectedControllerId);
                }
            }
        }

        public IList<KeyValuePair<int, int>> AvailableIdOptions
        {
            get { return _AvailableIdOptions; }
            set
            {
                if (_AvailableIdOptions != value)
                {
                    _AvailableIdOptions = value;
                    RaisePropertyChanged(() => AvailableIdOptions);
                }
            }
        }

        public bool FreeIdAvailable
        {
            get { return _FreeIdAvailable; }
            protected set
            {
                if (_FreeIdAvailable != value)
                {
                    _FreeIdAvailable = value;
                    RaisePropertyChanged(() => FreeIdAvailable);

                    // Only a real change reaches this line, so the create command is re-queried
                    // only when IDs run out or become available again.
                    this.UpdateCommandsState();
                }
            }
        }

        protected void WireCommands()
        {
       
            // This writes the field directly, bypassing the setter's change notification;
            // CreateNewCommand is not assigned here.
            _CancelCommand = new DelegateCommand(Hide);
        }

        protected void UpdateCommandsState()
        {
            CommandHelper.RaiseCanExecuteChanged(_CreateNewCommand);
        }

        protected void Reset(int siteId, int level, string address)
        {
            int lowestAvailableControllerId;

            // The free list is rebuilt first so that the new controller gets the lowest free ID,
            // or 0 when none is free.
            UpdateAvailableIdList(out lowestAvailableControllerId);

            PrepareNewController(siteId, lowestAvailableControllerId, level, address, string.Empty);
        }

        protected void UpdateAvailableIdList(out int lowestIdAvailable)
        {
            // The result stays 0 when no list of existing IDs has been set or when all 999 IDs are
            // taken.
            lowestIdAvailable = 0;

            if (_ExistingControllerIds != null)
            {
                IList<KeyValuePair<int, int>> availableIdOptions = new List<KeyValuePair<int, int>>();

                // Example: existing IDs {1, 2, 4} give options 3, 5, 6 … 999 and a lowest free ID
                // of 3. Each candidate is checked against the whole existing list, so the scan
                // costs up to 999 times that list's length.
                for (int id = 1; id <= 999; id++)
                {
                    var _id = id;

                    if (this._ExistingControllerIds.All(existingId => existingId != _id))
                    {
                        availableIdOptions.Add(new KeyValuePair<int, int>(_id, _id));
                    }
                }

                AvailableIdOptions = availableIdOptions;

                // Setting this may raise CanExecuteChanged on the create command through the
                // FreeIdAvailable setter.
                FreeIdAvailable = AvailableIdOptions.Any();

                if (FreeIdAvailable)
                {
                    // The list is ascending, so its first entry is the lowest free ID.
                    var firstAvailableId = availableIdOptions[0];

                    lowestIdAvailable = firstAvailableId.Key;
                }
            }
        }

        public void ShowDialog(IList<int> existingControllerIds, int siteId = 1000, int level = 0, string address = "")
        {
            // A null list is treated as meaning that no IDs are in use.
            _ExistingControllerIds = existingControllerIds ?? new List<int>();

            // Reset must run before the view is shown so that the bound model and the ID options
            // are already in place.
            Reset(siteId, level, address);

            var mainView = ViewModelFactory.DefaultFactory.MainView;
            this.ViewCore.ShowDialog(mainView);
        }

        /// <summary>
        /// Returns false only when the model is dirty and the question returns false; in every
        /// other case the caller may hide the view.
        /// </summary>
        protected bool TryCancel()
        {
            // if this has _EditedController setup, ask confirmation to close if dirty
            if (this.EditedControllerModel != null && this.EditedControllerModel.IsDirty)
            {
                // Prompt for confirmation of close
                bool dontClose = MessageServiceHelper.DefaultService.ShowYesNoQuestion(this.ViewCore, "Cancel creating new controller?");

                // Return that action was cancelled (don't close)
                if (!dontClose) return false;
            }

            return true;
        }

        public void Hide()
        {
            // Cancel executed
            if (this.TryCancel())
            {
                this.ViewCore.Hide();
            }
        }

        public void NotifySuccess(ControllerInfo newController)
        {
            // This stays 0 when the created ID was not among the options, or when no free ID
            // remains after removing it.
            int nextAvailableControllerId = 0;

            // remove LowestIdAvailable 
            var options = this.AvailableIdOptions.Where(opt => opt.Value == newController.ControllerId).ToList();

            // remove for next search
            if (options.Any())
            {
                // Worked example: with options 3, 5, 8 and a new ID of 5, the list becomes 3, 8
                // and 8 is chosen as the next higher ID. A later new ID of 8 leaves only 3;
                // nothing is higher, so it wraps to 3. The removal changes the same list instance,
                // so the AvailableIdOptions setter does not run.
                this.AvailableIdOptions.Remove(options.First());

                // still have available
                if (AvailableIdOptions.Any())
                {
                    options = this.AvailableIdOptions.Where(opt => opt.Value > newController.ControllerId).ToList();

                    if (options.Any())
                    {
                        nextAvailableControllerId = options.First().Value;
                    }
                    else
                    {
                        var firstOption = this.AvailableIdOptions[0];
                        nextAvailableControllerId = firstOption.Key;
                    }
                }
                // no more available
                else
                {
                    // Going through the setter turns the create command off.
                    this.FreeIdAvailable = false;
                }
            }

            // prepare new one
            PrepareNewController(newController.SiteId, nextAvailableControllerId, newController.ActualBuildingLevel, newController.Address, ExtractNetworkPart(newController.IPAddress));
        }

        public void CreateNext()
        {
            // Only moves focus in the view; the controller prepared by NotifySuccess remains the
            // model.
            this.ViewCore.FocusOnIpAddressInput();
        }

        protected string ExtractNetworkPart(string ipAddress)
        {
            int lastDotIndex = ipAddress.LastIndexOf(".", StringComparison.Ordinal);

            if (lastDotIndex > 0)
            {
                return ipAddress.Substring(0, lastDotIndex + 1);
            }

            return ipAddress;
        }

        /// <summary>
        /// Replaces the edited model with a fresh controller holding fixed defaults. The controller
        /// is wrapped in a new DataModel, and TryCancel later checks that model's IsDirty state.
        /// </summary>
        protected void PrepareNewController(int siteId, int controllerId, int actualBuildingLevel, string address,
            string ipAddress)
        {
            // preparing new controller
            var newController = new ControllerInfo()
            {
                SiteId = siteId,
                ControllerId = controllerId,
                ActualBuildingLevel = actualBuildingLevel,
                Address = address,
                IPAddress = ipAddress,
                SubnetMask = "255.255.255.0",
                Gateway = "255.255.255.255",
                DataCollection = "0.0.0.0",
                Version = 2708,
                Port = "1001",
                Description = string.Empty,
                LineA = "Line A",
                LineB = "Line B",
                Model = "BM2660-DALI",
                IsPowerRestoreEnabled = false,
                SelectorDefault = 0,
                Mode = ControllerInfoMode.ButtonPress,
                Delay = 50,
                NVDelay = 10,
                IsOffline = true
            };

            // Assigning a new instance raises the property change, so the view rebinds to the new
            // controller.
            this.EditedControllerModel = new DataModel<ControllerInfo>(newController);
        }

        /// <summary>
        /// Needs EditedControllerModel, which ShowDialog prepares. A blank or whitespace location
        /// throws AppException before any IP check. The remaining checks are left to
        /// ControllerManager.ValidateIpAddresses, which works on the same ControllerInfo instance
        /// that the form edits.
        /// </summary>
        public void ValidateData()
        {
            // required identity 
            if (string.IsNullOrWhiteSpace(EditedControllerModel.Data.Address))
            {
                throw new AppException("Please enter a valid Location name (at least one alphanumeric character).", true);
            }

            Console.WriteLine(EditedControllerModel.Data.IPAddress);

            // then redelegate to controller manager for the rest
            var controllerManager = new ControllerManager()
            {
                EditedController = EditedControllerModel.Data,

            };

            controllerManager.ValidateIpAddresses();
        }
    }
}
