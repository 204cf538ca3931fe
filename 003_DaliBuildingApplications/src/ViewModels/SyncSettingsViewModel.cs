/*
 * Gathers which parts of a sync to run for a set of controllers, then queues one sync per online
 * controller on the shared sync list. PromptSync sets the controllers and title, switches every
 * option on and shows the dialog modally. Each option setter re-queries the Sync command.
 * AddToQueue builds a ControllerSyncInfo for each controller that is not offline, collects the
 * sync list's refusals into one error message, hides the dialog and selects the sync list in the
 * tree. The two line options only choose which lines go with each sync. At least one of the other
 * five options must be on for Sync to be enabled.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Waf.Applications;
using System.Windows.Input;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;
using Dali.Common;
using Dali.Data;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// The sync prompt: what to sync (controller, ECG, ECD, location, device types, lines) for the
    /// controllers chosen in the tree, which it then queues on the sync list.
    /// </summary>
    [Export]
    public class SyncSettingsViewModel : ViewModel<ISyncSettingsView>
    {
        /// <summary>
        /// Set by PromptSync. It stays null until then, and that keeps Sync disabled.
        /// </summary>
        private IList<ControllerInfo> _Controllers;
        private string _Title;
        /// <summary>
        /// These five options, together with the controllers, decide whether Sync is enabled. The
        /// two line options below do not.
        /// </summary>
        private bool _IncludeController;
        private bool _IncludeECG;
        private bool _IncludeECD;
        private bool _IncludeControllerLocation;
        private bool _IncludeDeviceType;
        /// <summary>
        /// Together with IncludeLineB, this becomes the list of lines each queued sync carries.
        /// With both off, that list is empty.
        /// </summary>
        private bool _IncludeLineA;
        private bool _IncludeLineB;

        /// <summary>
        /// Both commands are created once in WireCommands. Their property setters raise a change
        /// only when a different command is assigned.
        /// </summary>
        private ICommand _SyncCommand;
        private ICommand _CancelCommand;

        private readonly SyncListViewModel _SyncListVM;

        [ImportingConstructor]
        public SyncSettingsViewModel(ISyncSettingsView view)
            : base(view)
        {
            // Queued syncs go to the list the sync overview shows.
            _SyncListVM = ViewModelFactory.DefaultFactory.Get<SyncListViewModel>();
            // The commands must exist before any option is set, because every option setter
            // refreshes the Sync command.
            WireCommands();
        }

        #region Properties

        public IList<ControllerInfo> Controllers
        {
            get { return _Controllers; }
            set
            {
                if (_Controllers != value)
                {
                    _Controllers = value;
                    RaisePropertyChanged(() => Controllers);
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
                    RaisePropertyChanged(() => Title);
                }
            }
        }

        public bool IncludeController
        {
            get { return _IncludeController; }
            set
            {
                if (_IncludeController != value)
                {
                    _IncludeController = value;
                    RaisePropertyChanged(() => IncludeController);
                    // Sync's enabled state depends on this option, so each change re-queries the
                    // command.
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeECG
        {
            get { return _IncludeECG; }
            set
            {
                if (_IncludeECG != value)
                {
                    _IncludeECG = value;
                    RaisePropertyChanged(() => IncludeECG);
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeECD
        {
            get { return _IncludeECD; }
            set
            {
                if (_IncludeECD != value)
                {
                    _IncludeECD = value;
                    RaisePropertyChanged(() => IncludeECD);
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeControllerLocation
        {
            get { return _IncludeControllerLocation; }
            set
            {
                if (_IncludeControllerLocation != value)
                {
                    _IncludeControllerLocation = value;
                    RaisePropertyChanged(() => IncludeControllerLocation);
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeDeviceType
        {
            get { return _IncludeDeviceType; }
            set
            {
                if (_IncludeDeviceType != value)
                {
                    _IncludeDeviceType = value;
                    RaisePropertyChanged(() => IncludeDeviceType);
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeLineA
        {
            get { return _IncludeLineA; }
            set
            {
                if (_IncludeLineA != value)
                {
                    _IncludeLineA = value;
                    RaisePropertyChanged(() => IncludeLineA);
                    // The line options do not affect CanAddToQueue's result, but they refresh the
                    // command in the same way.
                    UpdateCommandsState();
                }
            }
        }

        public bool IncludeLineB
        {
            get { return _IncludeLineB; }
            set
            {
                if (_IncludeLineB != value)
                {
                    _IncludeLineB = value;
                    RaisePropertyChanged(() => IncludeLineB);
                    UpdateCommandsState();
                }
            }
        }

        public ICommand SyncCommand
        {
            get { return _SyncCommand; }
            set
            {
                if (_SyncCommand != value)
                {
                    _SyncCommand = value;
                    RaisePropertyChanged(() => SyncCommand);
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

        #endregion

        #region Methods

        protected void WireCommands()
        {
            // Sync runs AddToQueue, gated by CanAddToQueue. Cancel only hides the dialog and
            // queues nothing.
            _SyncCommand = new DelegateCommand(AddToQueue, CanAddToQueue);
            _CancelCommand = new DelegateCommand(Hide);
        }

        protected void UpdateCommandsState()
        {
            // Only Sync has a can-execute check, so it is the only command refreshed here.
            CommandHelper.RaiseCanExecuteChanged(_SyncCommand);
        }

        /// <summary>
        /// Shows the prompt for the controllers, everything included; the label names them in
        /// the title.
        /// </summary>
        public void PromptSync(IList<ControllerInfo> controllers, string label)
        {
            // Controllers are set before the options so that CanAddToQueue already sees them when
            // each option setter re-queries Sync.
            Controllers = controllers;
            // The label is placed in the title; for example, "Site A" gives "Sync Site A".
            Title = string.Format("Sync {0}", label);
            // Every option is switched back on for each prompt, so choices from an earlier prompt
            // do not carry over. A setter that sees no change skips its notification.
            IncludeController = true;
            IncludeECG = true;
            IncludeECD = true;
            IncludeControllerLocation = true;
            IncludeDeviceType = true;
            IncludeLineA = true;
            IncludeLineB = true;

            // Shown as a dialog owned by the main view that the factory holds.
            ShowDialog(ViewModelFactory.DefaultFactory.MainView);
        }

        public void ShowDialog(object owner)
        {
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            ViewCore.Hide();
        }

        /// <summary>
        /// Queues each online controller with the chosen settings; the ones the sync list refuses
        /// are told in one message.
        /// </summary>
        protected void AddToQueue()
        {
            // Checked here as well as by the command, so a direct call with nothing chosen returns
            // and leaves the dialog open.
            if (!CanAddToQueue())
            {
                return;
            }

            // One list is built here, and that same list is given to every ControllerSyncInfo in
            // this call. For example, with only Line B on it holds just LineB.
            var lines = new List<DaliLine>();
            if (_IncludeLineA) lines.Add(DaliLine.LineA);
            if (_IncludeLineB) lines.Add(DaliLine.LineB);

            StringBuilder sb = new StringBuilder();
            string failureMessage;
            // Offline controllers are skipped without any message. If all of them are offline,
            // nothing is queued and no error is shown, but the dialog still closes.
            foreach (var controller in _Controllers.Where(ctrl => !ctrl.IsOffline))
            {
                var syncInfo = new ControllerSyncInfo()
                {
                    Controller = controller,
                    IncludeController = _IncludeController,
                    IncludeECG = _IncludeECG,
                    IncludeECD = _IncludeECD,
                    IncludeControllerLocation = _IncludeControllerLocation,
                    IncludeDeviceType = _IncludeDeviceType,
                    LinesIncluded = lines
                };

                // The sync list decides whether to accept each sync. Each refusal adds its message
                // as one line.
                if (!_SyncListVM.AddToQueue(syncInfo, out failureMessage))
                {
                    sb.AppendLine(failureMessage);
                }
            }

            // All refusals are shown together in one error box after the loop, not one box per
            // controller.
            if (sb.Length > 0)
            {
                MessageServiceHelper.DefaultService.ShowError(sb.ToString());
            }

            // The dialog closes whether or not some controllers were refused.
            Hide();

            // The queue is shown once the syncs are on it.
            var mainViewModel = ViewModelFactory.DefaultFactory.MainViewModelInstance;
            // The main view model may be missing from the factory; in that case the tree is left
            // as it is.
            if (mainViewModel != null)
            {
                mainViewModel.TreeView.SelectSyncList();
            }
        }

        /// <summary>
        /// Something must be chosen to sync.
        /// </summary>
        protected bool CanAddToQueue()
        {
            // For example, with only IncludeLineA on this returns false and Sync stays disabled.
            // An empty controller list returns true, and AddToQueue then queues nothing.
            return _Controllers != null &&
                (_IncludeController || _IncludeECG || _IncludeECD || _IncludeControllerLocation || _IncludeDeviceType);
        }

        #endregion
    }
}
