/*
 * Presents one action slot of an input profile: which action types and values may be chosen,
 * whether the slot is enabled, and its header label. Set-up needs an order. ManagedInput, ParamNo
 * and InputTemplateUsed come first, because assigning them alone refreshes nothing.
 * ManagedInputProfile comes next; it rebuilds the sequence and guard-override value lists for the
 * input's controller. ManagedInputProfileAction comes last; it picks the type list and loads the
 * value list while keeping the stored value. Weak listeners on the current profile and action then
 * react: an InputType change refreshes status and header, and an ActionType change reloads the
 * value options with that type's default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Waf.Applications;

using Dali.Common;
using Dali.Data;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    /// NonShared makes MEF build a new instance for each import, so every action slot keeps its own
    /// state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class InputProfileActionViewModel : ViewModel<IInputProfileActionView>
    {
        #region FIELDS
        private string _HeaderText;
        /// <summary>
        /// Only its SiteId and ControllerId are read, when a non-null profile is assigned, so it
        /// has to be set before ManagedInputProfile.
        /// </summary>
        private Input _ManagedInput;
        private InputProfile _ManagedInputProfile;
        private InputProfileAction _ManagedInputProfileAction;
        private bool _IndirectValue;
        /// <summary>
        /// The slot number within the profile. It drives the limited type list (slot 4), enablement
        /// and the header, but setting it refreshes none of these, so it must be set before the
        /// action.
        /// </summary>
        private int _ParamNo;
        private bool _Enabled;

        /// <summary>
        /// Read only by RefreshHeaderText, where the BMS template blanks the SwitchPair header for
        /// slot 4.
        /// </summary>
        private InputTemplate _InputTemplateUsed;

        private IList<KeyValuePair<string, int>> _ActionTypeOptions;
        private IList<KeyValuePair<string, int>> _ActionValueOptions;
        #endregion FIELDS


        #region FIELDS
        /// <summary>
        /// Both lists start empty and are replaced, not filled, by GenerateSequenceActions for each
        /// controller. ActionValueOptions keeps whichever list object it was given until the next
        /// reload.
        /// </summary>
        protected IList<KeyValuePair<string, int>> StartSeqActionValueList;
        protected IList<KeyValuePair<string, int>> GuardOverrideActionValueList;

        #endregion FIELDS


        #region CTOR

        /// <summary>
        /// The class constructor.
        /// </summary>
        /// <param name="view">The view instance.</param>
        [ImportingConstructor]
        public InputProfileActionViewModel(IInputProfileActionView view)
            : base(view)
        {
            StartSeqActionValueList = new List<KeyValuePair<string, int>>();
            GuardOverrideActionValueList = new List<KeyValuePair<string, int>>();
        }

        #endregion CTOR


        #region PROPERTIES

        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                if (_HeaderText != value)
                {
                    _HeaderText = value;
                    RaisePropertyChanged(() => HeaderText);
                }
            }
        }

        public Input ManagedInput
        {
            get { return _ManagedInput; }
            set
            {
                if (_ManagedInput != value)
                {
                    _ManagedInput = value;
                    RaisePropertyChanged(() => ManagedInput);
                }
            }
        }

        public InputProfile ManagedInputProfile
        {
            get { return _ManagedInputProfile; }
            set
            {
                if (_ManagedInputProfile != value)
                {
                    InputProfile previousProfile = _ManagedInputProfile;
                    _ManagedInputProfile = value;
                    RaisePropertyChanged(() => ManagedInputProfile);
                    // Called after the field changes, so the handler sees the new profile and can
                    // unhook the old one passed in.
                    OnManagedInputProfileChanged(previousProfile);
                }
            }
        }

        public InputProfileAction ManagedInputProfileAction
        {
            get { return _ManagedInputProfileAction; }
            set
            {
                if (_ManagedInputProfileAction != value)
                {
                    InputProfileAction previousProfileAction = _ManagedInputProfileAction;
                    _ManagedInputProfileAction = value;
                    RaisePropertyChanged(() => ManagedInputProfileAction);
                    // Same order as the profile setter: the old action is passed on so its
                    // listener can be removed.
                    OnManagedInputProfileActionChanged(previousProfileAction);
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

        public int ParamNo
        {
            get { return _ParamNo; }
            set
            {
                if (_ParamNo != value)
                {
                    _ParamNo = value;
                    RaisePropertyChanged(() => ParamNo);
                }
            }
        }

        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    RaisePropertyChanged(() => Enabled);
                }
            }
        }

        public InputTemplate InputTemplateUsed
        {
            get { return _InputTemplateUsed; }
            set
            {
                if (_InputTemplateUsed != value)
                {
                    _InputTemplateUsed = value;
                    RaisePropertyChanged(() => InputTemplateUsed);
                }
            }
        }

        /// <summary>
        /// Either the limited or the complete type list from ActionCollection, chosen each time a
        /// non-null action is assigned.
        /// </summary>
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

        /// <summary>
        /// Replaced by ReloadActionValueOptions according to the action type. Scene, and types with
        /// no case there, leave the previous list in place.
        /// </summary>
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
        #endregion PROPERTIES

        #region METHODS

        protected void OnManagedInputProfileActionChanged(InputProfileAction previousProfileAction)
        {
            // The old action is unhooked, also when the new one is null, so its later changes
            // can't reload this view's options.
            if (previousProfileAction != null)
                RemoveWeakEventListener(previousProfileAction, InputProfileAction_PropertyChanged);

            if (_ManagedInputProfileAction != null)
            {
                // Slot 4, as tested by IsOptionLimited, gets the limited type list; every other
                // slot gets the complete one.
                ActionTypeOptions = IsOptionLimited() ?
                    ActionCollection.LimitedActionTypeList
                        : ActionCollection.CompleteActionTypeList;

                RefreshStatus();
                RefreshHeaderText();

                // ReloadActionValueOptions resets ActionValue to -1, so the stored value is saved
                // here and written back. A loaded action therefore keeps its value while only its
                // option list changes.
                int previousActionValue = _ManagedInputProfileAction.ActionValue;
                ReloadActionValueOptions(false);
                _ManagedInputProfileAction.ActionValue = previousActionValue;

                // From here on, ActionType edits on this action reload the options with defaults
                // through InputProfileAction_PropertyChanged.
                AddWeakEventListener(_ManagedInputProfileAction, InputProfileAction_PropertyChanged);
            }
        }

        protected void InputProfile_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only InputType matters here, because enablement and header depend on it together
            // with ParamNo.
            if (e.PropertyName == "InputType")
            {
                RefreshStatus();
                RefreshHeaderText();
            }
        }

        protected void InputProfileAction_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionType")
            {
                // A type change after loading replaces the value with that type's default; for
                // example, switching to Command sets ActionValue to 5.
                ReloadActionValueOptions(true);
            }
        }

        protected void ReloadActionValueOptions(bool useDefaultValue = false)
        {
            if (_ManagedInputProfileAction != null)
            {
                // Cleared to -1 first. With useDefaultValue false it stays -1 unless the caller
                // restores it, as OnManagedInputProfileActionChanged does.
                _ManagedInputProfileAction.ActionValue = -1;
                bool indirectValue = true;
                int defaultValue = 0;

                switch (_ManagedInputProfileAction.ActionType)
                {
                    case (int)Lorsalix.App.Common.InputActionType.Command:
                        ActionValueOptions = ActionCollection.CommandActionValueList;
                        defaultValue = 5;
                        break;

                    // Scene is the only type that sets IndirectValue false, and it defaults to 100
                    // without changing ActionValueOptions.
                    case (int)Lorsalix.App.Common.InputActionType.Scene:
                        indirectValue = false;
                        defaultValue = 100;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.StartSequence:
                        // Points at the list generated for the current controller. A later
                        // GenerateSequenceActions call doesn't change what is shown here until the
                        // next reload.
                        ActionValueOptions = StartSeqActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.Move:
                        ActionValueOptions = ActionCollection.MoveStepActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.EmergencyLevel:
                        ActionValueOptions = ActionCollection.EmergencyActionValueList;
                        defaultValue = 227;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.Command_List:
                        ActionValueOptions = ActionCollection.CommandListActionValueList;
                        defaultValue = 1;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.InputProfile:
                        ActionValueOptions = ActionCollection.SetProfileActionValueList;
                        defaultValue = 1;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.GuardOverride:
                        ActionValueOptions = GuardOverrideActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.InputControl:
                        ActionValueOptions = ActionCollection.InputControlActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.Group_Setting:
                        ActionValueOptions = ActionCollection.GroupSettingsActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.Timer:
                        ActionValueOptions = ActionCollection.ExternalTimerActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.EnhancedSwitch:
                        ActionValueOptions = ActionCollection.EnhancedSwitchActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.EnhancedSequence:
                        ActionValueOptions = ActionCollection.EnhancedSeqActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.EnhancedTriggerProfile:
                        ActionValueOptions = ActionCollection.EnhancedProfileActionValueList;
                        defaultValue = 0;
                        break;

                    case (int)Lorsalix.App.Common.InputActionType.AltFunction:
                        // AltFunction uses the same value list as EnhancedTriggerProfile.
                        ActionValueOptions = ActionCollection.EnhancedProfileActionValueList;
                        defaultValue = 0;
                        break;

                    // Do_Nothing defaults to the 255 that its only entry stores. Types not listed
                    // keep default 0, IndirectValue true and the previous option list.
                    case (int)Lorsalix.App.Common.InputActionType.Do_Nothing:
                        ActionValueOptions = ActionCollection.EmptyActionValueList;
                        defaultValue = 255;
                        break;
                }

                if (useDefaultValue)
                    _ManagedInputProfileAction.ActionValue = defaultValue;

                // Assigned for every type, so only a Scene action leaves it false.
                IndirectValue = indirectValue;
            }
        }

        /// <summary>
        /// Rebuilds only the controller-specific lists and does not reload the options currently
        /// shown. A null controller is ignored.
        /// </summary>
        public void ChangeController(ControllerInfo controller)
        {
            if (controller != null)
                this.GenerateSequenceActions(controller.SiteId, controller.ControllerId);
        }

        protected bool IsOptionLimited()
        {
            // Slot 4 is the one limited to the shorter action type list.
            return _ParamNo == 4;
        }

        protected void OnManagedInputProfileChanged(InputProfile previousProfile)
        {
            if (previousProfile != null)
                RemoveWeakEventListener(previousProfile, InputProfile_PropertyChanged);

            if (_ManagedInputProfile != null)
            {
                // Reads _ManagedInput, so a non-null profile assigned before ManagedInput throws
                // NullReferenceException.
                this.GenerateSequenceActions(_ManagedInput.SiteId, _ManagedInput.ControllerId);
                AddWeakEventListener(_ManagedInputProfile, InputProfile_PropertyChanged);
            }
        }

        protected void RefreshStatus()
        {
            // Starts false only for an Active profile; no profile, or any other type, starts true.
            bool toEnabledStatus = _ManagedInputProfile == null || _ManagedInputProfile.InputType != (int)InputProfileInputType.Active;

            if(_ManagedInputProfile != null) {
                // SwitchPair disables slot 3 and enables the rest, while ResetAction enables only
                // slot 3. Other types keep the start value; for example, Active with ParamNo 2
                // stays disabled.
                switch (_ManagedInputProfile.InputType)
                {
                    case (int)InputProfileInputType.SwitchPair:
                        toEnabledStatus = !(_ParamNo == 3);
                        break;

                    case (int)InputProfileInputType.ResetAction:
                        toEnabledStatus = (_ParamNo == 3);
                        break;
                }
            }

            Enabled = toEnabledStatus;
            
        }

        protected void RefreshHeaderText()
        {
            // No profile yields "Command". Profile types not matched below leave the previous
            // header unchanged.
            if (_ManagedInputProfile == null)
            {
                HeaderText = "Command";
                return;
            }

            switch ((InputProfileInputType)_ManagedInputProfile.InputType)
            {
                case InputProfileInputType.Active:
                    HeaderText = string.Format("Action {0}", _ParamNo);
                    break;

                case InputProfileInputType.SwitchPair:
                    // Slot 3 gets no header, and neither does slot 4 with the BMS template.
                    // ParamNo 4 without BMS, and any other number, shows "Override".
                    HeaderText = _ParamNo == 1 ? "Down" : 
                        _ParamNo == 2 ? "Up" : 
                        _ParamNo == 3 ? string.Empty :
                        _ParamNo == 4 && this._InputTemplateUsed == InputTemplate.BMS ? string.Empty :
                        "Override";
                    break;

                case InputProfileInputType.ThreeWay:
                    // Any slot number other than 1 to 3 reads "Override".
                    HeaderText = _ParamNo == 1 ? "Short Down" :
                        _ParamNo == 2 ? "Short Up" :
                        _ParamNo == 3 ? "Long Down" :
                        "Override";
                    break;

                case InputProfileInputType.Auto_Paired:
                case InputProfileInputType.Momentary:
                case InputProfileInputType.PushButton:
                    HeaderText = _ParamNo == 1 ? "Action 1" : 
                        _ParamNo == 2 ? "Action 2" :
                        _ParamNo == 3 ? "Long Down" :
                        "Override";
                    break;

                case InputProfileInputType.ResetAction:
                    // Only slot 3 gets a header, matching RefreshStatus, which enables only slot 3
                    // for this type.
                    HeaderText = _ParamNo == 3 ? "Long Down" : string.Empty;
                    break;
            }
        }

        protected void GenerateSequenceActions(int siteId, int controllerId)
        {
            IList<KeyValuePair<string, int>> backupSeqList;
            IList<KeyValuePair<string, int>> backupGuardOverList;
            // ActionCollection supplies both lists for the site and controller, and the fields are
            // reassigned to them. ActionValueOptions still refers to whatever list it was given
            // earlier until ReloadActionValueOptions runs again.
            ActionCollection.GenerateActionValuesByController(siteId, controllerId, out backupSeqList, out backupGuardOverList);

            StartSeqActionValueList = backupSeqList;
            GuardOverrideActionValueList = backupGuardOverList;
        }
        #endregion METHODS
    }
}
