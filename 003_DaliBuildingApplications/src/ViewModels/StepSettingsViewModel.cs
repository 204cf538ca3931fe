/*
 * Edits one CommandStep wrapped in a DataModel: its delay, target group, action type and action
 * value. The stored delay in seconds is shown as a number plus a minutes-or-seconds flag and
 * converted back on Save. Changing the step or its ActionType reloads the action value choices.
 * Action types 2 and 8 take their choices from lists built per controller by ChangeController, and
 * all other types take them from ActionCollection. Save and Cancel return to the previous view,
 * and PreDeactivate asks before discarding unsaved edits.
 */
using System;
using System.Waf.Applications;
using System.Waf.Foundation;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Lorsalix.App.UI.WPF.Common;
using Dali.Data;
using Dali.Logic;
using System.ComponentModel;
using Dali.Common;
using Lorsalix.App.Common;


namespace DaliBuilding.Applications.ViewModels
{
    [Export]
    public class StepSettingsViewModel : ActivatableViewModel<IStepSettingsView>
    {
        #region FIELDS
        /// <summary>
        /// Setting the step goes through the SelectedStepModel property, which moves the change
        /// listener and reloads the derived values.
        /// </summary>
        protected DataModel<CommandStep> _SelectedStepModel;
        private bool _IndirectValue;

        protected ICommand _SaveCommand;
        protected ICommand _CancelCommand;

        /// <summary>
        /// The delay as shown for editing, in the unit given by _IsDelayInMinute; it is stored in
        /// the step as seconds.
        /// </summary>
        protected int _DelayTime;
        protected bool _IsDelayInMinute;

        protected bool _IsTargetted;

        protected IList<Group> _AvailableGroups;

        protected IList<KeyValuePair<string, int>> _TargetOptions;
        protected IList<KeyValuePair<string, int>> _ActionTypeOptions;
        protected IList<KeyValuePair<string, int>> _ActionValueOptions;

        /// <summary>
        /// Filled by GenerateSequenceActions and used for action types 2 and 8. They stay null
        /// until ChangeController receives a non-null controller.
        /// </summary>
        protected IList<KeyValuePair<string, int>> StartSeqActionValueList;
        protected IList<KeyValuePair<string, int>> GuardOverrideActionValueList;

        #endregion

        #region CONSTRUCTOR
        [ImportingConstructor]
        public StepSettingsViewModel(IStepSettingsView view)
            : base(view)
        {
            CurrentProgressStatus = new ProgressStatus();
            // Action type choices come from a fixed complete list. IndirectValue starts true until
            // an action type's settings say otherwise.
            ActionTypeOptions = ActionCollection.CompleteActionTypeList;
            IndirectValue = true;
        }
        #endregion

        #region PROPERTY

        public ICommand SaveCommand
        {
            get
            {
                return _SaveCommand;
            }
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
            get
            {
                return _CancelCommand;
            }
            set
            {
                if (_CancelCommand != value)
                {
                    _CancelCommand = value;
                    RaisePropertyChanged(() => CancelCommand);
                }
            }
        }

        public DataModel<CommandStep> SelectedStepModel
        {
            get { return _SelectedStepModel; }
            set
            {
                if (_SelectedStepModel != value)
                {
                    // The old model is passed on so its property-changed listener can be removed.
                    var previousModel = _SelectedStepModel;
                    _SelectedStepModel = value;
                    RaisePropertyChanged(() => SelectedStepModel);
                    OnSelectedStepChanged(previousModel);
                }
            }
        }

        public IList<KeyValuePair<string, int>> TargetOptions
        {
            get
            {
                return _TargetOptions;
            }
            protected set
            {
                if (_TargetOptions != value)
                {
                    _TargetOptions = value;
                    RaisePropertyChanged(() => TargetOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> ActionTypeOptions
        {
            get { return _ActionTypeOptions; }
            protected set
            {
                if (_ActionTypeOptions != value)
                {
                    _ActionTypeOptions = value;
                    RaisePropertyChanged(() => ActionTypeOptions);
                }
            }
        }

        public IList<KeyValuePair<string, int>> ActionValueOptions
        {
            get { return _ActionValueOptions; }
            protected set
            {
                if (_ActionValueOptions != value)
                {
                    _ActionValueOptions = value;
                    RaisePropertyChanged(() => ActionValueOptions);
                }
            }
        }

        public int DelayTime
        {
            get { return _DelayTime; }
            set
            {
                if (_DelayTime != value)
                {
                    _DelayTime = value;
                    RaisePropertyChanged(() => DelayTime);
                }
            }
        }

        public bool IsDelayInMinute
        {
            get { return _IsDelayInMinute; }
            set
            {
                if (_IsDelayInMinute != value)
                {
                    _IsDelayInMinute = value;
                    RaisePropertyChanged(() => IsDelayInMinute);
                }
            }
        }

        public bool IsTargetted
        {
            get { return _IsTargetted; }
            set
            {
                if (_IsTargetted != value)
                {
                    _IsTargetted = value;
                    RaisePropertyChanged(() => IsTargetted);
                }
            }
        }

        /// <summary>
        /// Setting a new list rebuilds TargetOptions; setting null leaves the previous options in
        /// place.
        /// </summary>
        public IList<Group> AvailableGroups
        {
            get { return _AvailableGroups; }
            set
            {
                if (_AvailableGroups != value)
                {
                    _AvailableGroups = value;
                    RaisePropertyChanged(() => AvailableGroups);
                    ReloadTargetOptions();
                }
            }
        }

        public bool IndirectValue
        {
            get { return _IndirectValue; }
            set
            {
                if (_IndirectValue != value)
                {
                    _IndirectValue = value;
                    RaisePropertyChanged(() => IndirectValue);
                }
            }
        }

        /// <summary>
        /// A new list is built on each read. A value of true means minutes, matching the meaning of
        /// IsDelayInMinute.
        /// </summary>
        public IList<KeyValuePair<string, bool>> TimeTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, bool>>
                {
                    new KeyValuePair<string, bool>("Minute(s)", true),
                    new KeyValuePair<string, bool>("Second(s)", false),
                };
            }
        }
        #endregion

        #region PUBLIC METHOD
        protected override void WireCommands()
        {
            SaveCommand = new DelegateCommand(Save);
            CancelCommand = new DelegateCommand(Cancel);
        }

        public void Save()
        {
            // The delay is always written back before the model is saved, so a change made only
            // to DelayTime or IsDelayInMinute is saved too.
            if (SelectedStepModel != null)
            {
                SaveDelayTime();
                SelectedStepModel.Save();
            }

            // The previous view is activated even when no step is selected.
            ActivatePrevious();
        }

        /// <summary>
        /// Returns false only when the step has unsaved changes and the user refuses to discard
        /// them. Otherwise it reverts any edits and returns true.
        /// </summary>
        protected bool TryCancel()
        {
            if (SelectedStepModel != null && SelectedStepModel.IsDirty)
            {
                bool discarded = MessageServiceHelper.DefaultService.ShowYesNoQuestion(ViewCore, "Data is modified. Discard all changes?");
                if (!discarded) return false;
                SelectedStepModel.CancelEdit();
            }

            return true;
        }

        public void Cancel()
        {
            // Edits are reverted without asking, unlike TryCancel.
            SelectedStepModel.CancelEdit();
            ActivatePrevious();
        }

        public void ShowDialog(object owner)
        {
        }

        /// <summary>
        /// Chooses the unit with CommandStep.IsDelayMeasuredInMinute and truncates to whole units.
        /// For example, a stored Delay of 120 shows as 2 when that rule picks minutes, and as 120
        /// otherwise.
        /// </summary>
        protected void ExtractDelayTime()
        {
            if (_SelectedStepModel != null)
            {
                TimeSpan delay = new TimeSpan(0, 0, _SelectedStepModel.Data.Delay);
                if (CommandStep.IsDelayMeasuredInMinute(delay))
                {
                    DelayTime = (int)delay.TotalMinutes;
                    IsDelayInMinute = true;
                }
                else
                {
                    DelayTime = (int)delay.TotalSeconds;
                    IsDelayInMinute = false;
                }
            }
        }

        /// <summary>
        /// Reverses ExtractDelayTime. For example, DelayTime 3 with minutes stores 180, and
        /// DelayTime 3 with seconds stores 3.
        /// </summary>
        protected void SaveDelayTime()
        {
            if (_SelectedStepModel != null)
            {
                var delay = IsDelayInMinute
                    ? new TimeSpan(0, DelayTime, 0)
                    : new TimeSpan(0, 0, DelayTime);

                _SelectedStepModel.Data.Delay = (int)delay.TotalSeconds;
            }
        }

        public void ChangeController(ControllerInfo controller)
        {
            if (controller != null)
            {
                GenerateSequenceActions(controller.SiteId, controller.ControllerId);
            }
        }

        /// <summary>
        /// Builds both lists for the given site and controller in one call to ActionCollection.
        /// </summary>
        protected void GenerateSequenceActions(int siteId, int controllerId)
        {
            IList<KeyValuePair<string, int>> startSeqActionValues;
            IList<KeyValuePair<string, int>> guardOverrideValues;

            ActionCollection.GenerateActionValuesByController(siteId, controllerId, out startSeqActionValues, out guardOverrideValues);

            StartSeqActionValueList = startSeqActionValues;
            GuardOverrideActionValueList = guardOverrideValues;
        }

        #endregion

        #region PRIVATE METHOD

        /// <summary>
        /// The delay is read first, then the listener moves from the old step to the new one.
        /// ActionValue is saved and restored around the reload, because ReloadActionValueOptions
        /// resets it to -1 when it runs without defaults.
        /// </summary>
        protected void OnSelectedStepChanged(DataModel<CommandStep> previousStepModel)
        {
            ExtractDelayTime();

            if (previousStepModel != null)
            {
                RemoveWeakEventListener(previousStepModel.Data, CommandStep_PropertyChanged);
            }

            if (_SelectedStepModel != null)
            {
                int strength = _SelectedStepModel.Data.ActionValue;
                ReloadActionValueOptions();
                _SelectedStepModel.Data.ActionValue = strength;
                AddWeakEventListener(_SelectedStepModel.Data, CommandStep_PropertyChanged);
            }
        }

        /// <summary>
        /// Each group becomes a "Code: Description" label whose value is the group Id minus one.
        /// For example, a group with Id 5 maps to 4.
        /// </summary>
        protected void ReloadTargetOptions()
        {
            if (_AvailableGroups != null)
            {
                var targetOptions = new List<KeyValuePair<string, int>>();
                foreach (Group group in _AvailableGroups)
                {
                    targetOptions.Add(
                        new KeyValuePair<string, int>(
                            string.Format("{0}: {1}", group.Code, group.Description),
                            group.Id.Value - 1
                        )
                    );
                }

                TargetOptions = targetOptions;
            }
        }

        /// <summary>
        /// Only an ActionType change reloads the options, and it applies the new type's default
        /// value, so the old value does not carry over.
        /// </summary>
        protected void CommandStep_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionType")
            {
                ReloadActionValueOptions(true);
            }
        }

        protected void ReloadActionValueOptions(bool useDefaultValue = false)
        {
            if (_SelectedStepModel != null)
            {
                // The value is cleared before the option list changes. It stays -1 unless
                // useDefaultValue is set or the caller restores it.
                _SelectedStepModel.Data.ActionValue = -1;

                IList<KeyValuePair<string, int>> actionValueOptions;
                int defaultStrength = 0;
                bool indirectValue = true;
                
                switch (_SelectedStepModel.Data.ActionType)
                {
                    // Action types 2 and 8 use the per-controller lists with a default of 0 and
                    // keep IndirectValue true. Every other type gets its list, default and
                    // IndirectValue from ActionCollection.
                    case 2: 
                        actionValueOptions = StartSeqActionValueList;
                        defaultStrength = 0;
                        break;

                    case 8: 
                        actionValueOptions = GuardOverrideActionValueList;
                        defaultStrength = 0;
                        break;

                    default:
                        ActionCollection.ManageActionValues(_SelectedStepModel.Data.ActionType, out actionValueOptions, out defaultStrength, out indirectValue);
                        break;
                }

                ActionValueOptions = actionValueOptions;
                IndirectValue = indirectValue;
                if (useDefaultValue)
                {
                    _SelectedStepModel.Data.ActionValue = defaultStrength;
                }
            }
        }
        #endregion

        #region VIRTUAL METHOD

        /// <summary>
        /// Returning false keeps this view active when the user chooses to keep unsaved changes.
        /// </summary>
        public override bool PreDeactivate()
        {
            return TryCancel();
        }
        #endregion
    }
}
