/*
 * Backs a settings dialog that lists controller profiles and the timers they can be tied to. A
 * caller fills it with Update, which turns the raw timers into labelled options headed by a
 * "(None)" entry and wraps each profile in a DataModel, then opens it with ShowDialog. ShowDialog
 * pushes HelpContextId to the help service as a temporary context and Hide clears it, so the two
 * calls belong together. Cancel runs TryHide, which asks for confirmation when any wrapped profile
 * reports IsDirty and closes only if nothing is dirty or the user agrees to discard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Linq.Expressions;
using Lorsalix.App.Common;
using Lorsalix.App.UI.WPF.Helper;

using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

using DevProfile = Dali.Data.Profile;
using Dali.Common;
using System.Threading;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class ProfileSettingsViewModel : ViewModel<IProfileSettingsView>, IProgressTrackable, IHelpContextSensitiveViewModel
    {
        #region Fields

        /// <summary>
        /// Wrapped profiles built by Update; null until Update first runs, which IsProfileDirty
        /// treats as nothing modified.
        /// </summary>
        IList<DataModel<DevProfile>> _Profiles;
        ICommand _SaveCommand;
        ICommand _CancelCommand;
        ICommand _ActivateProfileCommand;
        ICommand _StopTaskCommand;
        /// <summary>
        /// Timer choices as display label and timer id, with the "(None)" entry at index 0.
        /// </summary>
        IList<KeyValuePair<string, int>> _TimerOptions;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ProfileSettingsViewModel(IProfileSettingsView view)
            : base(view)
        {
            // Wires the cancel command only, writing the field directly so no change notification
            // is raised during construction.
            WireCommands();
        }

        #endregion

        #region IProgressTrackable interface

        public IProgressStatus CurrentProgressStatus { get; protected set; }

        #endregion

        #region IHelpContextSensitiveViewModel interface

        /// <summary>
        /// Constant help topic id that ShowDialog hands to the help service.
        /// </summary>
        public int HelpContextId { get { return 20831; } }

        #endregion

        #region Properties

        public bool IsBusy { get; protected set; }

        public IList<DataModel<DevProfile>> Profiles
        {
            get { return _Profiles; }
            set
            {
                // Compares by reference, so assigning the same list instance raises nothing;
                // Update always builds a new list, so its assignment does notify.
                if (_Profiles != value)
                {
                    _Profiles = value;
                    RaisePropertyChanged(() => Profiles);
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

        public ICommand ActivateProfileCommand
        {
            get { return _ActivateProfileCommand; }
            set
            {
                if (_ActivateProfileCommand != value)
                {
                    _ActivateProfileCommand = value;
                    RaisePropertyChanged(() => ActivateProfileCommand);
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
                    RaisePropertyChanged(() => StopTaskCommand);
                }
            }
        }

        public ICommand ViewHelpCommand
        {
            // Read-only pass-through to the main view model's command, looked up on every read,
            // with no change notification of its own.
            get { return ViewModelFactory.DefaultFactory.MainViewModelInstance.ViewHelpCommand; }
        }

        public IList<KeyValuePair<string, int>> TimerOptions
        {
            get { return _TimerOptions; }
            protected set
            {
                if (_TimerOptions != value)
                {
                    _TimerOptions = value;
                    RaisePropertyChanged(() => TimerOptions);
                }
            }
        }

        #endregion

        #region UI Interaction

        public void ShowDialog(Object owner)
        {
            // The temporary help context is set before the view is shown and cleared again in
            // Hide.
            HelpFileServiceHelper.DefaultService.SetTemporaryContextId(HelpContextId);
            ViewCore.ShowDialog(owner);
        }

        public void Hide()
        {
            HelpFileServiceHelper.DefaultService.ClearTemporaryContextId();
            ViewCore.Hide();
        }

        #endregion

        public void Update(int controllerId, IList<DevProfile> profiles, IList<Dali.Data.Timer> availableTimers)
        {
            // Pairs each timer with its nullable Id, drops timers without one and labels the rest
            // "Code - Description", showing a missing description as empty; e.g. Code T1,
            // Description null, Id 5 gives ("T1 - ", 5).
            IList<KeyValuePair<string, int>> lstTimers = availableTimers
                .Select((timer) => new { timer = timer, id = timer.Id })
                .Where(c => c.id.HasValue)
                .Select( c => new KeyValuePair<string, int>(String.Format("{0} - {1}", c.timer.Code, (c.timer.Description == null? String.Empty :  c.timer.Description)), c.id.Value))
                .ToList();

            // Insert a preamble to the list that prefixes an option for "(None)" with value '0'
            lstTimers.Insert(0, new KeyValuePair<string, int>("(None)", 0));

            // Update timer value options
            this.TimerOptions = lstTimers;

            // Replaces the previous wrappers with new ones built from the given profiles.
            Profiles = profiles
                .Select(profile => new DataModel<DevProfile>(profile))
                .ToList();

            // The profile list has changed, so the activate command is told to re-query whether it
            // can run.
            CommandHelper.RaiseCanExecuteChanged(ActivateProfileCommand);
        }

        #region Command Wiring
        
        void WireCommands()
        {
            _CancelCommand = new DelegateCommand(TryHide);
        }

        bool IsProfileDirty()
        {
            // True as soon as any wrapper reports IsDirty; an empty list gives false.
            if (_Profiles != null)
                return _Profiles.Any(profileModel => profileModel.IsDirty);
            return false;
        }

        void TryHide()
        {
            if (IsProfileDirty())
            {
                // A true answer means discard, which falls through to Hide; false keeps the dialog
                // open.
                var result = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                if (!result)
                    // cancel, return immediately and don't close this view
                    return;
            }
            
            // Reached when nothing is dirty or the user chose to discard the edits.
            Hide();
        }

        #endregion
    }
}
