/*
 * Backs a modal dialog that gives an existing controller a new ID. EditedController and
 * NewControllerId must be set before the Update command runs, because Update reads both directly.
 * When no stored controller already uses the new ID, Update writes the ID onto the edited
 * controller, pushes its details out through a ControllerManager and saves it through the
 * discovery view model, then closes the dialog. If the ID is taken, an error is shown and the
 * dialog stays open. Cancel just closes it.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Waf.Applications;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Configurations;
using Dali.Common;
using Dali.Data;
using Dali.Logic;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared makes MEF create a fresh instance for every import, so each dialog starts with its
    /// own ID values and commands.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ControllerIdSettingsViewModel : ViewModel<IControllerIdSettingsView>, IProgressTrackable
    {

        /// <summary>
        /// This is the controller whose ID is changed; Update assigns to it without a null check,
        /// so it must be set before the Update command can run.
        /// </summary>
        private ControllerInfo _EditedController;

        private int _CurrentControllerId;

        private int _NewControllerId;

        private ICommand _UpdateCommand;

        private ICommand _CancelCommand;

        private ICommand _StopTaskCommand;

        [ImportingConstructor]
        public ControllerIdSettingsViewModel(IControllerIdSettingsView view)
            : base(view)
        {
            // The progress status object is created once here and its setter is protected, so
            // bindings see the same object for the life of the view model.
            this.CurrentProgressStatus = new ProgressStatus();
            // Only Update and Cancel are wired here; StopTaskCommand stays null unless it is
            // assigned through its public setter.
            this.WireCommands();
        }

        public ICommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                if (_UpdateCommand != value)
                {
                    _UpdateCommand = value;
                    this.RaisePropertyChanged(() => this.UpdateCommand);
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

        public ControllerInfo EditedController
        {
            get { return _EditedController; }
            set
            {
                if (_EditedController != value)
                {
                    _EditedController = value;
                    this.RaisePropertyChanged(() => this.EditedController);
                }
            }
        }

        public int CurrentControllerId
        {
            get { return _CurrentControllerId; }
            set
            {
                if (_CurrentControllerId != value)
                {
                    _CurrentControllerId = value;
                    this.RaisePropertyChanged(() => this.CurrentControllerId);
                }
            }
        }

        public int NewControllerId
        {
            get { return _NewControllerId; }
            set
            {
                if (_NewControllerId != value)
                {
                    _NewControllerId = value;
                    this.RaisePropertyChanged(() => this.NewControllerId);
                }
            }
        }

        public IProgressStatus CurrentProgressStatus { get; protected set; }

        public void ShowDialog(object owner)
        {
            this.ViewCore.ShowDialog(owner);
        }

        private void WireCommands()
        {
            this.UpdateCommand = new DelegateCommand(this.Update);
            this.CancelCommand = new DelegateCommand(this.Cancel);
        }

        protected void Update()
        {
            // A null result means no stored controller has the requested ID, and that is the only
            // case in which the change goes ahead.
            var existingController = ControllerInfo.FindById(this.NewControllerId);

            // not existed, can update
            if (existingController == null)
            {
                this.EditedController.ControllerId = NewControllerId;

                // must sync controller details
                var usingUDPUnicastValue =
                    ConfigurationManagerService.DefaultService.GetValueFromConfiguration<bool>("UseUDPUnicast");
                var controllerManager = new ControllerManager()
                {
                   EditedController = this.EditedController,
                    
                };
                controllerManager.SyncDetails(usingUDPUnicastValue ?? false);
                // add to discovery and other list
                var discoveryVm = ViewModelFactory.DefaultFactory.Get<DiscoveryResultViewModel>();
                if (discoveryVm != null)
                {
                    discoveryVm.SaveToDatabase(this.EditedController);
                }
                
                // The dialog closes only after sync and save have both returned, so an exception
                // in either one leaves the dialog open.
                this.ViewCore.Close();

                return;
            }

            // id exists, but not same identity
            MessageServiceHelper.DefaultService.ShowError(this.View, string.Format("ControllerId '{0}' has been taken by another Controller.", this.NewControllerId));
            
        }

        protected void Cancel()
        {
            this.ViewCore.Close();
        }

        /// <summary>
        /// This is always false, so the dialog reports itself idle regardless of the sync work in
        /// Update.
        /// </summary>
        public bool IsBusy
        {
            get { return false; }
        }
    }
}
