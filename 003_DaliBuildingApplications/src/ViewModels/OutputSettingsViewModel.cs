/*
 * Backs the screen that edits a single output record and, where possible, pushes the change to the
 * line controller. Assigning OutputModel clears the disabled-output flag and sets the view id and
 * title. Apply saves a dirty model to the database, then syncs it to the controller when a licence
 * check and the connection allow it. Apply also reports progress and raises EnabledStatusChanged
 * when the Enabled value differs from the cached copy. Save runs Apply and then Hide on a
 * background task and reports any exception as a failure. Hide and PreDeactivate both go through
 * TryCancel, and Hide reads the disabled-output flag that Apply sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Properties;
using DaliBuilding.Applications.Views;
using System.Waf.Foundation;
using System.Linq.Expressions;
using Lorsalix.App.Common;
using System.Threading.Tasks;
using Dali.LineControllerPrime;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class OutputSettingsViewModel : CommsActivatableViewModel<IOutputSettingsView>
    {
        /// <summary>
        /// Set by Apply to true when the output has just been disabled, and reset whenever a
        /// different OutputModel is assigned; Hide reads it to skip moving the tree selection up a
        /// level.
        /// </summary>
        bool _IsOutputDeleted;
        DataModel<Output> _OutputModel;
        ICommand _SaveCommand;
        ICommand _ApplyCommand;
        ICommand _CancelCommand;

        [ImportingConstructor]
        public OutputSettingsViewModel(IOutputSettingsView view)
            : base(view)
        {
        }

        public override int HelpContextId
        {
            get { return 20995; }
        }

        public DataModel<Output> OutputModel
        {
            get { return _OutputModel; }
            // Runs only when the reference changes. Assigning null still raises the notification
            // but leaves ViewId and ViewTitle as they were; for example, IdentificationId 5 with
            // Description "Lobby" gives the title "5: Lobby".
            set
            {
                if (_OutputModel != value)
                {
                    _IsOutputDeleted = false;
                    _OutputModel = value;

                    RaisePropertyChanged(() => OutputModel);
                    if (_OutputModel != null)
                    {
                        ViewId = _OutputModel.Data.IdentificationId;
                        ViewTitle = string.Format("{0}: {1}", _OutputModel.Data.IdentificationId, _OutputModel.Data.Description);
                    }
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

        /// <summary>
        /// Command that closes the Views and discard all changes.
        /// </summary>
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

        /// <summary>
        /// The backing fields are assigned directly, so no property-changed notification is raised
        /// for these commands. Cancel maps to Hide, so it still prompts before discarding edits.
        /// </summary>
        protected override void WireCommands()
        {
            _SaveCommand = new DelegateCommand(Save);
            _ApplyCommand = new DelegateCommand(Apply);
            _CancelCommand = new DelegateCommand(Hide);
        }

        /// <summary>
        /// Each read builds a new list, so bindings receive a fresh instance every time; the short
        /// values 0, 1 and 2 are paired with the labels shown.
        /// </summary>
        public IList<KeyValuePair<string, short>> RecoveryOptions
        {
            get
            {
                return new List<KeyValuePair<string, short>>()
                {
                    new KeyValuePair<string, short>("Restore Last", (short)0),
                    new KeyValuePair<string, short>("Restore Off", (short)1),
                    new KeyValuePair<string, short>("Restore On", (short)2),
                };
            }
        }

        protected void Save()
        {
            // The work runs on a task, so the caller returns at once. An exception from Apply
            // skips Hide, which leaves the screen open, and the failure message is built from the
            // output's Code.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // attempt to the device; if successful,
                        Apply();

                        // then exit screen
                        Hide();
                    }
                    catch (Exception ex)
                    {
                        string failureMsg = string.Format("Failed to update Output '{0}'.", _OutputModel.Data.Code);
                        MessageServiceHelper.DefaultService.ShowError(failureMsg);
                        CurrentProgressStatus.Complete(failureMsg, ActionStatus.Failed);
                        DaliLogger.Error(failureMsg, ex);
                    }
                });
        }

        protected void Apply()
        {
            // Records whether the controller sync ran, which picks which of the two success
            // messages is shown.
            var synced = false;

            // With no model or no pending edits, nothing is saved and no progress is shown.
            if (OutputModel != null && OutputModel.IsDirty)
            {
                CurrentProgressStatus.StartProgressingAuto("Updating Database..");
                // The database is written before the controller sync, so the stored record keeps
                // the edit even if the sync step throws.
                OutputModel.Save();

                // sync to controller
                if (AuthoriseLicense(false) && IsConnectedToController())
                {
                    CurrentProgressStatus.Status = "Syncing to Controller..";
                    var lineController = DaliCommServiceHelper.DefaultService.Gateway as DCBMPrime;
                    // The cast keeps only the low eight bits of OutputNo, so a value of 300 would
                    // be sent as 44.
                    lineController.DCBN_PrimeOutput(SelectedController, (byte)OutputModel.Data.OutputNo);
                    synced = true;
                }

                if (synced)
                {
                    string status = string.Format("Output 'CTRL:{0}/{1}' successfully synced.", OutputModel.Data.ControllerId, OutputModel.Data.Code);
                    CurrentProgressStatus.Complete(status, ActionStatus.Success);
                }
                else
                {
                    string status = string.Format("Output 'CTRL:{0}/{1}' successfully updated.", OutputModel.Data.ControllerId, OutputModel.Data.Code);
                    CurrentProgressStatus.Complete(status, ActionStatus.Success);
                }

                // Runs after both success paths; the flag becomes true only when Enabled is now
                // false, and listeners receive the updated Output.
                if (OutputModel.Data.Enabled != OutputModel.CachedData.Enabled)
                {
                    _IsOutputDeleted = !OutputModel.Data.Enabled;
                    OnEnabledStatusChanged(OutputModel.Data);
                }
            }
        }

        /// <summary>
        /// Returns true when there is nothing to discard or the user agrees to discard. In that
        /// case CancelEdit drops the edits; a "No" answer returns false and keeps the screen and
        /// its edits.
        /// </summary>
        protected bool TryCancel()
        {
            if (OutputModel != null && OutputModel.IsDirty)
            {
                var discardChanges = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                if (!discardChanges)
                {
                    return false;
                }
                OutputModel.CancelEdit();
            }
            return true;
        }

        /// <summary>
        /// Hides this screen.
        /// 
        /// If there are unsaved changes, prompts the user to discard first.
        /// </summary>
        public void Hide()
        {
            if (TryCancel())
            {
                // When ActivatePrevious(false) returns false, the code falls back to selecting the
                // parent tree node, unless the output was just disabled.
                if (!ActivatePrevious(false))
                {
                    // no previous Views available; show main screen
                    if (_IsOutputDeleted)
                        return;
                    MainViewModel mainVM = ViewModelFactory.DefaultFactory.MainViewModelInstance;
                    if (mainVM != null) mainVM.TreeView.SelectUpOneLevel();
                }
            }
        }

        /// <summary>
        /// Called when this screen is about to be switched by clicking relevant tree node.
        /// 
        /// Returns whether switching is allowed.
        /// </summary>
        /// <returns></returns>
        public override bool PreDeactivate()
        {
            return TryCancel();
        }

        protected void OnEnabledStatusChanged(Output output)
        {
            // Nothing is raised when output is null or no handler is attached.
            if (output != null && EnabledStatusChanged != null)
            {
                EnabledStatusChanged(output);
            }
        }

        public event EnabledStatusChangedHandler EnabledStatusChanged;
    }
}
