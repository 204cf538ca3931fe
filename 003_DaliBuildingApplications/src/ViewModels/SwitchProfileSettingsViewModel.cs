using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using System.Waf.Applications;
using Lorsalix.App.Common;
using DaliBuilding.Applications.Common;
using DaliBuilding.Applications.Views;
using Dali.Data;

namespace DaliBuilding.Applications.ViewModels
{
    /// <summary>
    ///     A view model for assigning switch profile settings view. 
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwitchProfileSettingsViewModel : ViewModel<ISwitchProfileSettingsView>
    {
        /// <summary>
        ///     Caption
        /// </summary>
        protected string _Caption;

        /// <summary>
        ///     Parent point model.
        /// </summary>
        protected DataModel<Point> _PointParent;

        /// <summary>
        ///     Switch model being edited.
        /// </summary>
        protected DataModel<ECDSwitch> _SwitchEdited;

        /// <summary>
        ///     Original (non-buffered) switch model being edited.
        /// </summary>
        protected DataModel<ECDSwitch> _OriginalSwitchEdited;

        /// <summary>
        ///     Swtich profile model being edited.
        /// </summary>
        protected DataModel<ECDSwitchProfile> _SwitchProfileEdited;

        /// <summary>
        ///     Indicates whether the switch device to be assigned is a Momentary Multi-switch model.
        /// </summary>
        protected bool _IsMultipleSwitch;

        /// <summary>
        ///     Indicates whether LED is applicable for assignment.
        /// </summary>
        protected bool _IsLEDApplicable;

        /// <summary>
        ///     Indicates whether a device supports toggle by command action.
        /// </summary>
        private bool _IsToggleByCommandApplicable;

        /// <summary>
        ///     Indicates whether a device supports enable ON and Dim+ action.
        /// </summary>
        private bool _IsEnableOnAndUpApplicable;

        /// <summary>
        ///     Indicates whether a device is a rotary switch or ECD Master.
        /// </summary>
        private bool _IsRotarySwitch;

        /// <summary>
        ///     Switch type options.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _SwitchTypeOptions;

        /// <summary>
        ///     If a switch profile is assigned as sensor profile.
        /// </summary>
        protected bool _IsSensor;

        /// <summary>
        ///     Target 1 options.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _Target1AddressOptions;

        /// <summary>
        ///     Target 2 options.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _Target2AddressOptions;

        /// <summary>
        ///     Target 3 options.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _Target3AddressOptions;

        /// <summary>
        ///     Target 4 options.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _Target4AddressOptions;

        /// <summary>
        ///     LED mode options to display in the UI.
        /// </summary>
        private IList<KeyValuePair<string, int>> _LEDModeOptions;

        /// <summary>
        ///     Indicates if Target 2 is enabled.
        /// </summary>
        protected bool _IsTarget2Enabled;

        /// <summary>
        ///     Indicates if Target 3 is enabled.
        /// </summary>
        protected bool _IsTarget3Enabled;

        /// <summary>
        ///     Indicates if Target 4 is enabled.
        /// </summary>
        protected bool _IsTarget4Enabled;

        /// <summary>
        ///     Indicates whether Target 1 requires address.
        /// </summary>
        protected bool _Target1AddressNeeded;

        /// <summary>
        ///     Indicates whether Target 2 requires address.
        /// </summary>
        protected bool _Target2AddressNeeded;

        /// <summary>
        ///     Indicates whether Target 3 requires address.
        /// </summary>
        protected bool _Target3AddressNeeded;

        /// <summary>
        ///     Indicates whether Target 4 requires address.
        /// </summary>
        protected bool _Target4AddressNeeded;

        /// <summary>
        ///     16 Reference group options.
        /// </summary>
        protected static readonly IList<KeyValuePair<string, int>> GROUP_OPTIONS;

        /// <summary>
        ///     64 Reference group options.
        /// </summary>
        protected static readonly IList<KeyValuePair<string, int>> ADDRESS_OPTIONS;

        /// <summary>
        ///     Command executed when 'Edit' button for profile sequence is clicked.
        /// </summary>
        protected ICommand _EditProfileSequenceCommand;

        /// <summary>
        ///     Initializes the static and readonly fields
        /// </summary>
        static SwitchProfileSettingsViewModel()
        {
            // Group labels are one-based while stored values are zero-based: label "16" stores 15.
            IList<KeyValuePair<string, int>> options = new List<KeyValuePair<string, int>>();
            for (int i = 0; i <= 15; i++)
            {
                options.Add(new KeyValuePair<string, int>((i + 1).ToString(), i));
            }

            // Wrapped read-only because one static list is shared by every instance and every
            // target.
            GROUP_OPTIONS = new ReadOnlyCollection<KeyValuePair<string, int>>(options);

            // Address labels equal their values, 0 to 63, unlike the group list.
            IList<KeyValuePair<string, int>> address_options = new List<KeyValuePair<string, int>>();
            for (int i = 0; i <= 63; i++)
            {
                address_options.Add(new KeyValuePair<string, int>(i.ToString(), i));
            }

            ADDRESS_OPTIONS = new ReadOnlyCollection<KeyValuePair<string, int>>(address_options);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SwitchProfileSettingsViewModel"/> class.
        /// </summary>
        /// <param name="view">The view instance.</param>
        [ImportingConstructor]
        public SwitchProfileSettingsViewModel(ISwitchProfileSettingsView view) : base(view)
        {
            // Returns at once here, since no switch or profile is set yet; the real list comes
            // from UpdateSwitchProfile or the IsRotarySwitch setter.
            GenerateSwitchTypeOptions();
        }

        /// <summary>
        ///     Gets or sets Caption
        /// </summary>
        public string Caption
        {
            get { return _Caption; }
            set
            {
                if (_Caption != value)
                {
                    _Caption = value;
                    RaisePropertyChanged(() => Caption);
                }
            }
        }

        /// <summary>
        ///     Gets parent point model.
        /// </summary>
        public DataModel<Point> PointParent
        {
            get { return _PointParent; }
            protected set
            {
                if (_PointParent != value)
                {
                    _PointParent = value;
                    RaisePropertyChanged(() => PointParent);
                }
            }
        }

        /// <summary>
        ///     Gets switch model being edited.
        /// </summary>
        public DataModel<ECDSwitch> SwitchEdited
        {
            get { return _SwitchEdited; }
            protected set
            {
                if (_SwitchEdited != value)
                {
                    _SwitchEdited = value;
                    RaisePropertyChanged(() => SwitchEdited);
                }
            }
        }

        /// <summary>
        ///     Gets or sets original (non-buffered) switch model being edited.
        /// </summary>
        public DataModel<ECDSwitch> OriginalSwitchEdited
        {
            get { return _OriginalSwitchEdited; }
            set
            {
                if (_OriginalSwitchEdited != value)
                {
                    _OriginalSwitchEdited = value;
                    RaisePropertyChanged(() => OriginalSwitchEdited);
                }
            }
        }

        /// <summary>
        ///     Gets switch profile model being edited.
        /// </summary>
        public DataModel<ECDSwitchProfile> SwitchProfileEdited
        {
            get { return _SwitchProfileEdited; }
            protected set
            {
                if (_SwitchProfileEdited != value)
                {
                    // Unhooks the outgoing profile before the field is replaced; doing it after
                    // the assignment would unhook the new profile and leave the weak listeners on
                    // the old one, so target edits on a closed profile would still drive this view
                    // model.
                    Unmonitor(SwitchProfileEdited);
                    // Runs before the field changes, so _SwitchProfileEdited is still the outgoing
                    // profile here; the sensor flag, target lists and LED modes are computed from
                    // the incoming value passed in.
                    PreProfileChanged(_SwitchProfileEdited, value);
                    _SwitchProfileEdited = value;
                    RaisePropertyChanged(() => SwitchProfileEdited);

                    // A null profile leaves the view with the flags and option lists of the
                    // previous profile; nothing is reset here.
                    if (SwitchProfileEdited != null)
                    {
                        // To ensure the profile type options have been initialized based on there current type.
                        // For example, a 'maintained input' profile needs a different behaviour when active; compared to active for normal switch profile.
                        SwitchProfileEdited.Data.UpdateActionOptions(false);

                        // Listeners are added last so that the initial UpdateActionOptions call
                        // above does not fire FunctionType_Changed and the target handlers on this
                        // view model.
                        Monitor(SwitchProfileEdited);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets or sets flag indicate this switch profile is a multiple switch.
        /// </summary>
        public bool IsMultipleSwitch
        {
            get { return _IsMultipleSwitch; }
            protected set
            {
                if (_IsMultipleSwitch != value)
                {
                    _IsMultipleSwitch = value;
                    RaisePropertyChanged(() => IsMultipleSwitch);
                }
            }
        }

        /// <summary>
        ///     Gets or set flag indicates whether this LED is applicable for configuration. 
        /// </summary>
        public bool IsLEDApplicable
        {
            get { return _IsLEDApplicable; }
            set
            {
                if (_IsLEDApplicable != value)
                {
                    _IsLEDApplicable = value;
                    RaisePropertyChanged(() => IsLEDApplicable);
                }
            }
        }

        /// <summary>
        ///     Gets or sets flag indicates whether <see cref="SwitchProfile.FunctionType"/> supports toggle by command action.
        ///     Fully refer to ECDSwitchAssignmentDlg.h/cpp and EDCProfileDlg.cpp
        /// </summary>
        public bool IsToggleByCommandApplicable
        {
            get { return _IsToggleByCommandApplicable; }
            set
            {
                if (_IsToggleByCommandApplicable != value)
                {
                    _IsToggleByCommandApplicable = value;
                    RaisePropertyChanged(() => IsToggleByCommandApplicable);
                }
            }
        }

        /// <summary>
        ///     Gets or sets flag indicates whether <see cref="SwitchProfile.FunctionType"/> supports 'Enable ON and Dim+' action.
        ///     Fully refer to ECDSwitchAssignmentDlg.h/cpp and EDCProfileDlg.cpp
        /// </summary>
        public bool IsEnableOnAndUpApplicable
        {
            get { return _IsEnableOnAndUpApplicable; }
            set
            {
                if (_IsEnableOnAndUpApplicable != value)
                {
                    _IsEnableOnAndUpApplicable = value;
                    RaisePropertyChanged(() => IsEnableOnAndUpApplicable);
                }
            }
        }

        /// <summary>
        ///     Gets or sets flag indicate whether a current device is a rotary switch.
        /// </summary>
        public bool IsRotarySwitch
        {
            get { return _IsRotarySwitch; }
            set
            {
                if (_IsRotarySwitch != value)
                {
                    _IsRotarySwitch = value;
                    RaisePropertyChanged(() => IsRotarySwitch);

                    // Changing the device kind rebuilds the type list and re-clamps the stored
                    // function type id.
                    GenerateSwitchTypeOptions();
                }
            }
        }

        /// <summary>
        ///     Gets or sets switch type options.
        ///     Fully refer to ECDSwitchAssignmentDlg.cpp
        /// </summary>
        public IList<KeyValuePair<string, int>> SwitchTypeOptions
        {
            get { return _SwitchTypeOptions; }
            set
            {
                if (_SwitchTypeOptions != value)
                {
                    _SwitchTypeOptions = value;
                    RaisePropertyChanged(() => SwitchTypeOptions);
                }
            }
        }

        /// <summary>
        ///     Gets or sets flag indicate whether this assigned profile is a sensor profile.
        /// </summary>
        public bool IsSensor
        {
            get { return _IsSensor; }
            set
            {
                if (_IsSensor != value)
                {
                    _IsSensor = value;
                    RaisePropertyChanged(() => IsSensor);
                }
            }
        }

        /// <summary>
        ///     Gets sensor connection type options.
        ///     Fully refer to ECDSwitchAssignmentDlg.cpp
        /// </summary>
        public IList<KeyValuePair<string, bool>> SensorConnectionTypeOptions
        {
            get
            {
                // A new list is built on each read, so bindings never share or change one
                // instance.
                return new List<KeyValuePair<string, bool>>
                    {
                        new KeyValuePair<string, bool>("Normally Open", true),
                        new KeyValuePair<string, bool>("Normally Closed", false),
                    };
            }
        }

        /// <summary>
        ///     Gets action sequence when this switch profile is assigned to multiple targets options.
        ///     Fully refer to ECDSwitchAssignmentDlg.h/cpp and UI/ECDSwitchAssignmentDlg.cpp
        /// </summary>
        public IList<KeyValuePair<string, int>> SwitchSequenceFlagOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Always", 0),
                        new KeyValuePair<string, int>("Only If ON", 1),
                        new KeyValuePair<string, int>("Send OFF If Off", 2),
                        new KeyValuePair<string, int>("Use Index", 3),
                    };
            }
        }

        /// <summary>
        ///     Gets or sets LED mode options.
        ///     Fully refer to UI/ECDSwitchAssignmentDlg.cpp
        /// </summary>
        public IList<KeyValuePair<string, int>> LEDModeOptions
        {
            get { return _LEDModeOptions; }
            protected set
            {
                // Unlike the other setters, this raises the change on every assignment, even with
                // the same reference.
                _LEDModeOptions = value;
                RaisePropertyChanged(() => LEDModeOptions);
            }
        }

        /// <summary>
        ///     Gets LED colour options.
        /// </summary>
        public IList<KeyValuePair<string, short>> LEDColorOptions
        {
            get
            {
                return new List<KeyValuePair<string, short>>
                    {
                        new KeyValuePair<string, short>("Red", (short) LEDColour.LEDCOLOUR_RED),
                        new KeyValuePair<string, short>("Green", (short) LEDColour.LEDCOLOUR_GREEN),
                        new KeyValuePair<string, short>("Orange", (short) LEDColour.LEDCOLOUR_ORANGE),
                        new KeyValuePair<string, short>("Disabled", (short) LEDColour.LEDCOLOUR_DISABLED),
                    };
            }
        }

        /// <summary>
        ///     Gets target type options.
        /// </summary>
        public IList<KeyValuePair<string, int>> TargetTypeOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Broadcast", 0),
                        new KeyValuePair<string, int>("Group", 1),
                        new KeyValuePair<string, int>("Address", 2),
                        new KeyValuePair<string, int>("Disabled", 3),
                    };
            }
        }

        /// <summary>
        ///     Gets or sets target 1 options.
        /// </summary>
        public IList<KeyValuePair<string, int>> Target1AddressOptions
        {
            get { return _Target1AddressOptions; }
            protected set
            {
                if (_Target1AddressOptions != value)
                {
                    _Target1AddressOptions = value;
                    RaisePropertyChanged(() => Target1AddressOptions);
                }
            }
        }

        /// <summary>
        ///     Gets or sets target 2 options.
        /// </summary>
        public IList<KeyValuePair<string, int>> Target2AddressOptions
        {
            get { return _Target2AddressOptions; }
            protected set
            {
                if (_Target2AddressOptions != value)
                {
                    _Target2AddressOptions = value;
                    RaisePropertyChanged(() => Target2AddressOptions);
                }
            }
        }

        /// <summary>
        ///     Gets or sets target 3 options.
        /// </summary>
        public IList<KeyValuePair<string, int>> Target3AddressOptions
        {
            get { return _Target3AddressOptions; }
            protected set
            {
                if (_Target3AddressOptions != value)
                {
                    _Target3AddressOptions = value;
                    RaisePropertyChanged(() => Target3AddressOptions);
                }
            }
        }

        /// <summary>
        ///     Gets or sets target 4 options.
        /// </summary>
        public IList<KeyValuePair<string, int>> Target4AddressOptions
        {
            get { return _Target4AddressOptions; }
            protected set
            {
                if (_Target4AddressOptions != value)
                {
                    _Target4AddressOptions = value;
                    RaisePropertyChanged(() => Target4AddressOptions);
                }
            }
        }

        /// <summary>
        ///     Update view model with switch profile information.
        /// </summary>
        /// <param name="parent">The <see cref="DataModel{T}"/> for <see cref="Point"/>.</param>
        /// <param name="ecdSwitch">The <see cref="DataModel{T}"/> for <see cref="ECDSwitch"/>.</param>
        /// <param name="switchProfileEdited">The <see cref="DataModel{T}"/> for <see cref="ECDSwitchProfile"/>.</param>
        /// <param name="isMultipleSwitch">Flag indicate the switch device is a momentary multiple switch.</param>
        public void UpdateSwitchProfile(DataModel<Point> parent, DataModel<ECDSwitch> ecdSwitch,
                                        DataModel<ECDSwitchProfile> switchProfileEdited, bool isMultipleSwitch)
        {
            // Order matters: SwitchEdited must be set before SwitchProfileEdited, because
            // PreProfileChanged only builds LED mode options when _SwitchEdited is non-null, and
            // GenerateLEDOptions also reads PointParent.
            PointParent = parent;
            SwitchEdited = ecdSwitch;
            SwitchProfileEdited = switchProfileEdited;
            IsMultipleSwitch = isMultipleSwitch;
            // Called again here because the constructor call and the IsRotarySwitch setter return
            // early while either model is null; this is the first point at which both are set.
            GenerateSwitchTypeOptions();

            // Update potential switch profile behaviour based on first assigned value.
            UpdateSupportMatrix();
        }

        /// <summary>
        ///     Gets override mode options; regarding what happens to active action sequence upon receiving DALI command.
        /// </summary>
        public IList<KeyValuePair<string, int>> OverrideModeOptions
        {
            get
            {
                // Values are not sequential: 254 and 255 cancel the sequence, 0 does not.
                return new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Commands cancel sequence", 254),
                        new KeyValuePair<string, int>("Commands cancel sequence (Ignore Dim commands)", 255),
                        new KeyValuePair<string, int>("Do not cancel sequence", 0),
                    };
            }
        }

        /// <summary>
        ///     Gets action sequence options; regarding which action sequence for DALI commands to override.
        /// </summary>
        public IList<KeyValuePair<string, int>> OverrideSequenceOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Disabled", 0),
                        new KeyValuePair<string, int>("Sequence One", 1),
                        new KeyValuePair<string, int>("Sequence Two", 2),
                    };
            }
        }

        /// <summary>
        ///     Gets indicate when should the profile sequence be run options; regarding the boot up setting.
        /// </summary>
        public IList<KeyValuePair<string, int>> RunProfileSequenceOptions
        {
            get
            {
                return new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Only if OFF", 0),
                        new KeyValuePair<string, int>("Only if ON", 1),
                        new KeyValuePair<string, int>("Always", 2),
                        new KeyValuePair<string, int>("Never", 3),
                    };
            }
        }

        /// <summary>
        ///     Gets or sets _IsTarget2Enabled
        /// </summary>
        public bool IsTarget2Enabled
        {
            get { return _IsTarget2Enabled; }
            set
            {
                if (_IsTarget2Enabled != value)
                {
                    _IsTarget2Enabled = value;
                    RaisePropertyChanged(() => IsTarget2Enabled);
                }
            }
        }

        /// <summary>
        ///     Gets or sets IsTarget3Enabled
        /// </summary>
        public bool IsTarget3Enabled
        {
            get { return _IsTarget3Enabled; }
            set
            {
                if (_IsTarget3Enabled != value)
                {
                    _IsTarget3Enabled = value;
                    RaisePropertyChanged(() => IsTarget3Enabled);
                }
            }
        }

        /// <summary>
        ///     Gets or sets IsTarget4Enabled
        /// </summary>
        public bool IsTarget4Enabled
        {
            get { return _IsTarget4Enabled; }
            set
            {
                if (_IsTarget4Enabled != value)
                {
                    _IsTarget4Enabled = value;
                    RaisePropertyChanged(() => IsTarget4Enabled);
                }
            }
        }

        /// <summary>
        ///     Gets or sets Target1AddressNeeded
        /// </summary>
        public bool Target1AddressNeeded
        {
            get { return _Target1AddressNeeded; }
            protected set
            {
                if (_Target1AddressNeeded != value)
                {
                    _Target1AddressNeeded = value;
                    RaisePropertyChanged(() => Target1AddressNeeded);
                }
            }
        }

        /// <summary>
        ///     Gets or sets Target2AddressNeeded
        /// </summary>
        public bool Target2AddressNeeded
        {
            get { return _Target2AddressNeeded; }
            protected set
            {
                if (_Target2AddressNeeded != value)
                {
                    _Target2AddressNeeded = value;
                    RaisePropertyChanged(() => Target2AddressNeeded);
                }
            }
        }

        /// <summary>
        ///     Gets or sets Target3AddressNeeded
        /// </summary>
        public bool Target3AddressNeeded
        {
            get { return _Target3AddressNeeded; }
            protected set
            {
                if (_Target3AddressNeeded != value)
                {
                    _Target3AddressNeeded = value;
                    RaisePropertyChanged(() => Target3AddressNeeded);
                }
            }
        }

        /// <summary>
        ///     Gets or sets Target4AddressNeeded
        /// </summary>
        public bool Target4AddressNeeded
        {
            get { return _Target4AddressNeeded; }
            protected set
            {
                if (_Target4AddressNeeded != value)
                {
                    _Target4AddressNeeded = value;
                    RaisePropertyChanged(() => Target4AddressNeeded);
                }
            }
        }

        /// <summary>
        ///     Gets or sets command executed when 'Edit' button for profile sequence is clicked.
        /// </summary>
        public ICommand EditProfileSequenceCommand
        {
            get { return _EditProfileSequenceCommand; }
            set
            {
                if (_EditProfileSequenceCommand != value)
                {
                    _EditProfileSequenceCommand = value;
                    RaisePropertyChanged(() => EditProfileSequenceCommand);
                }
            }
        }

        /// <summary>
        ///     Monitoring a profile.
        /// </summary>
        /// <param name="ecdSwitchProfileModel"></param>
        protected void Monitor(DataModel<ECDSwitchProfile> ecdSwitchProfileModel)
        {
            // A model whose Data is null is skipped, so it gets no listeners at all.
            if (ecdSwitchProfileModel != null && ecdSwitchProfileModel.Data != null)
            {
                ECDSwitchProfile profile = ecdSwitchProfileModel.Data;
                // Listens to the profile itself for the FunctionType property; the target
                // listeners below only react to TargetType.
                AddWeakEventListener(profile, FunctionType_Changed);    // Used to determine if a profile is a sensor profile or normal switch profile.
                AddWeakEventListener(profile.Target1, Target1_Changed);
                AddWeakEventListener(profile.Target2, Target2_Changed);
                AddWeakEventListener(profile.Target3, Target3_Changed);
                AddWeakEventListener(profile.Target4, Target4_Changed);
            }
        }

        /// <summary>
        ///     Unmonitored assigned profile of changes.
        /// </summary>
        /// <param name="ecdSwitchProfileModel"></param>
        protected void Unmonitor(DataModel<ECDSwitchProfile> ecdSwitchProfileModel)
        {
            if (ecdSwitchProfileModel != null && ecdSwitchProfileModel.Data != null)
            {
                ECDSwitchProfile profile = ecdSwitchProfileModel.Data;
                RemoveWeakEventListener(profile, FunctionType_Changed);
                RemoveWeakEventListener(profile.Target1, Target1_Changed);
                RemoveWeakEventListener(profile.Target2, Target2_Changed);
                RemoveWeakEventListener(profile.Target3, Target3_Changed);
                RemoveWeakEventListener(profile.Target4, Target4_Changed);
            }
        }

        /// <summary>
        ///     A handler called when a new profile is about to be assigned.
        /// </summary>
        /// <param name="oldProfile"></param>
        /// <param name="newProfile"></param>
        protected void PreProfileChanged(DataModel<ECDSwitchProfile> oldProfile, DataModel<ECDSwitchProfile> newProfile)
        {
            if (newProfile != null)
            {
                // A profile assigned is a sensor if the function type is 7.
                // Refer to UI/ECDSwitchAssignmentDlg.cpp and ECDSwitchAssignmentManager.cpp
                IsSensor = newProfile.Data.FunctionType == 7;

                // To substract target info from new profile and update view model.
                RefreshTarget1(newProfile.Data.Target1);
                // Targets are refreshed in order 1 to 4; a disabled earlier target clears the
                // enable flags of later ones, but a later refresh with a non-disabled type can set
                // the next flag back to true (e.g. T2 sets IsTarget3Enabled). The written
                // TargetType values on the profile hold the final result.
                RefreshTarget2(newProfile.Data.Target2);
                RefreshTarget3(newProfile.Data.Target3);
                RefreshTarget4(newProfile.Data.Target4);

                // LED options depend on the switch's firmware revision, so they are only rebuilt
                // when a switch is already assigned; otherwise the previous list stays.
                if (_SwitchEdited != null)
                {
                    LEDModeOptions = GenerateLEDOptions();
                }
            }
        }

        /// <summary>
        ///     Generate LED mode options according to the device's firmware revision.
        /// </summary>
        private IList<KeyValuePair<string, int>> GenerateLEDOptions()
        {
            // Requires both PointParent and SwitchEdited to be set; the caller only checks
            // _SwitchEdited, so a null PointParent throws here.
            var point = _PointParent.Data;
            var ecdSwitch = _SwitchEdited.Data;

            IList<KeyValuePair<string, int>> options = new List<KeyValuePair<string, int>>();
            
            // Check if Communication Status LED option is applicable
            // Fully refer to ECDSwitchAssignmentDlg.cpp and DevGtins.h
            if (CompatibilityHelper.IsCompatible(DaliProperty.ECD_LED_COMM_ACTIVE, 181, ecdSwitch.FirmwareRevision, point.gtin))
            {
                options.Add(new KeyValuePair<string, int>("Communication Status", (int) LEDMode.SWITCH_LED_COMM_STATUS));
            }

            options.Add(new KeyValuePair<string, int>("Group Status", (int) LEDMode.SWITCH_LED_GROUP_STATUS));
            options.Add(new KeyValuePair<string, int>("Scene Status", (int) LEDMode.SWITCH_LED_SCENE_STATUS));
            options.Add(new KeyValuePair<string, int>("Night Light", (int) LEDMode.SWITCH_LED_NIGHT_LIGHT));

            // ECO mode for colour LED is only available in 5.44 or MTP 2.10 onwards.
            if (CompatibilityHelper.IsCompatible(DaliProperty.ECD_LED_ECO_MODE, 181, ecdSwitch.FirmwareRevision, point.gtin))
            {
                options.Add(new KeyValuePair<string, int>("Eco", (int) LEDMode.SWITCH_LED_ECO_MODE));
            }

            // Disabled is always offered and always last, so the list is never empty.
            options.Add(new KeyValuePair<string, int>("Disabled", (int) LEDMode.SWITCH_LED_DISABLED));

            return options;
        }

        /// <summary>
        ///     Called when the switch profile's function type is changed.
        /// </summary>
        private void FunctionType_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FunctionType")
            {
                // Determine whether assigned profile is a sensor profile.
                IsSensor = (SwitchProfileEdited.Data.FunctionType == (int) ECDActionType.ECD_ACTION_ACTIVE_SENSOR);

                // The support flags depend on the function type, so they are recomputed on every
                // change of it.
                UpdateSupportMatrix();
            }
        }

        #region Target related behaviours

        /// <summary>
        ///     Called when the target type of a switch profile's target 1 option is changed.
        /// </summary>
        private void Target1_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                var target = sender as ECDSwitchProfileTarget;
                RefreshTarget1(target);
            }
        }

        protected void RefreshTarget1(ECDSwitchProfileTarget target)
        {
            if (target != null)
            {
                // A null result (broadcast or disabled) keeps the previous address list in place;
                // the view hides it through Target1AddressNeeded.
                IList<KeyValuePair<string, int>> options = UpdateTargetAddressOptions(target);
                if (options != null)
                {
                    Target1AddressOptions = options;
                }

                Target1AddressNeeded = IsTargetAddressNeeded(target);

                // If T1 is set to disabled, T2-T4 are to be disabled.
                if (target.TargetType == (int) SwitchTargetType.Disabled)
                {
                    IsTarget2Enabled = IsTarget3Enabled = IsTarget4Enabled = false;

                    // No need to set the target type onChecked function because it is xxx to the disabling code.
                    if (_SwitchProfileEdited != null)
                    {
                        // These writes raise TargetType changes on targets 2 to 4, which reach
                        // RefreshTarget2 to 4 when the profile is monitored and repeat the cascade
                        // there.
                        _SwitchProfileEdited.Data.Target2.TargetType =
                            _SwitchProfileEdited.Data.Target3.TargetType =
                            _SwitchProfileEdited.Data.Target4.TargetType = (int) SwitchTargetType.Disabled;
                    }
                }
                else
                {
                    // Re-enabling only opens target 2; targets 3 and 4 open through their own
                    // refresh once target 2 and 3 are not disabled.
                    IsTarget2Enabled = true;
                }
            }
        }

        /// <summary>
        ///     Called when the target type of a switch profile's target 2 option is changed.
        /// </summary>
        private void Target2_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                var target = sender as ECDSwitchProfileTarget;
                RefreshTarget2(target);
            }
        }

        protected void RefreshTarget2(ECDSwitchProfileTarget target)
        {
            if (target != null)
            {
                IList<KeyValuePair<string, int>> options = UpdateTargetAddressOptions(target);
                if (options != null)
                {
                    Target2AddressOptions = options;
                }

                Target2AddressNeeded = IsTargetAddressNeeded(target);

                // If T2 is set to disabled, T3-T4 are to be disabled.
                if (target.TargetType == (int) SwitchTargetType.Disabled)
                {
                    IsTarget3Enabled = IsTarget4Enabled = false;

                    // No need to set the target type onChecked function because it is xxx to the disabling code.
                    if (_SwitchProfileEdited != null)
                    {
                        _SwitchProfileEdited.Data.Target3.TargetType =
                            _SwitchProfileEdited.Data.Target4.TargetType = (int) SwitchTargetType.Disabled;
                    }
                }
                else
                {
                    IsTarget3Enabled = true;
                }
            }
        }

        /// <summary>
        ///     Called when the target type of a switch profile's target 3 option is changed.
        /// </summary>
        private void Target3_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                var target = sender as ECDSwitchProfileTarget;
                RefreshTarget3(target);
            }
        }

        protected void RefreshTarget3(ECDSwitchProfileTarget target)
        {
            if (target != null)
            {
                IList<KeyValuePair<string, int>> options = UpdateTargetAddressOptions(target);
                if (options != null)
                {
                    Target3AddressOptions = options;
                }

                Target3AddressNeeded = IsTargetAddressNeeded(target);

                // If T3 is set to disabled, T4s to be disabled.
                if (target.TargetType == (int) SwitchTargetType.Disabled)
                {
                    IsTarget4Enabled = false;

                    // No need to set the target type onChecked function because it is xxx to the disabling code.
                    if (_SwitchProfileEdited != null)
                    {
                        _SwitchProfileEdited.Data.Target4.TargetType = (int) SwitchTargetType.Disabled;
                    }
                }
                else
                {
                    IsTarget4Enabled = true;
                }
            }
        }

        /// <summary>
        ///     Called when the target type of a switch profile's target 4 option is changed.
        /// </summary>
        private void Target4_Changed(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                var target = sender as ECDSwitchProfileTarget;
                RefreshTarget4(target);
            }
        }

        protected void RefreshTarget4(ECDSwitchProfileTarget target)
        {
            if (target != null)
            {
                IList<KeyValuePair<string, int>> options = UpdateTargetAddressOptions(target);
                if (options != null)
                {
                    Target4AddressOptions = options;
                }

                Target4AddressNeeded = IsTargetAddressNeeded(target);
            }
        }

        /// <summary>
        ///     Generate target options according to specified type.
        /// </summary>
        /// <param name="target">The target to be assessed.</param>
        /// <returns>The generated target options.</returns>
        private IList<KeyValuePair<string, int>> UpdateTargetAddressOptions(ECDSwitchProfileTarget target)
        {
            // Broadcast and disabled fall to default and return null, so callers keep their
            // previous list.
            switch (target.TargetType)
            {
                // Broadcast: no options needed.
                case (int) SwitchTargetType.Group:
                    // Group values are 0 to 15 shown as 1 to 16; e.g. the entry labelled "1"
                    // stores 0.
                    return GROUP_OPTIONS;

                case (int) SwitchTargetType.Address:
                    return ADDRESS_OPTIONS;

                default:
                    return null;
            }
        }

        private bool IsTargetAddressNeeded(ECDSwitchProfileTarget target)
        {
            switch (target.TargetType)
            {
                case (int) SwitchTargetType.Address:
                case (int) SwitchTargetType.Group:
                    return true;

                // Broadcast and disabled don't need to specify an address.
                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        ///     Generate options for <see cref="SwitchTypeOptions"/>
        ///     Fully refer to ECDSwitchAssignmentDlg.cpp
        /// </summary>
        protected void GenerateSwitchTypeOptions()
        {
            // Nothing can be built or clamped without both models; the constructor call always
            // lands here because neither model is set yet.
            if (SwitchEdited == null || SwitchProfileEdited == null)
            {
                return;
            }

            IList<KeyValuePair<string, int>> switchtypeOptions;
            // Rotary devices get a single option, so the clamp below forces FunctionTypeId onto
            // that one value.
            if (IsRotarySwitch)
            {
                switchtypeOptions = new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Rotary", (int) ECDActionType.ECD_ACTION_ROTARY_SWITCH),
                    };
            }
            else
            {
                switchtypeOptions = new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Action", (int) ECDActionType.ECD_ACTION_NORMAL_ON_OFF),
                        new KeyValuePair<string, int>("Toggle", (int) ECDActionType.ECD_ACTION_TOGGLE),
                        new KeyValuePair<string, int>("Dimmer", (int) ECDActionType.ECD_ACTION_DIMMER),
                    };

                //NOTES: Fully refer to ECDSwitchAssignmentDlg.cpp and DevGtins.h

                // Display "Maintained input" option only if assigning switch is an OLD International switch. 
                // Action type = ECD_ACTION_MAINTAINED_DIGITAL_INPUT + ECD_ACTION_SENSOR
                if (SwitchEdited.Data.Model == DeviceModel.Sensor)
                {
                    // These three options are only offered for the OccupancySensor model.
                    switchtypeOptions.Add(new KeyValuePair<string, int>("Maintained Input",
                                                                        (int) ECDActionType.ECD_ACTION_MAINTAINED_DIGITAL_INPUT));

                    switchtypeOptions.Add(new KeyValuePair<string, int>("Sensor Presence",
                                                                        (int) ECDActionType.ECD_ACTION_PRESENCE));

                    switchtypeOptions.Add(new KeyValuePair<string, int>("Sensor Absence",
                                                                        (int) ECDActionType.ECD_ACTION_ABSENCE));
                }
            }

            SwitchTypeOptions = switchtypeOptions;
            // Min and Max are safe because both branches add at least one entry; an empty list
            // would make these calls throw.
            int minSwitchTypeId = switchtypeOptions.Min(kvp => kvp.Value);
            int maxSwitchTypeId = switchtypeOptions.Max(kvp => kvp.Value);

            // Clamps the stored id into the numeric span of the offered values, e.g. with values
            // 2, 5 and 9 a stored 12 becomes 9 and a stored 0 becomes 2. It only bounds the range;
            // an id between two offered values that is not itself offered is kept as is.
            SwitchProfileEdited.Data.FunctionTypeId = UtilHelper.Limit(SwitchProfileEdited.Data.FunctionTypeId, minSwitchTypeId, maxSwitchTypeId);
        }

        /// <summary>
        ///     Update various support matrix for current switch profile.
        ///     Fully refer to ECDSwitchAssignmentDlg.cpp and EDCProfileDlg.cpp
        /// </summary>
        private void UpdateSupportMatrix()
        {
            // Function types not listed below leave both flags at whatever the previous profile
            // set.
            if (_SwitchProfileEdited != null)
            {
                switch (_SwitchProfileEdited.Data.FunctionType)
                {
                    case (int) ECDActionType.ECD_ACTION_NORMAL_ON_OFF:
                    case (int) ECDActionType.ECD_ACTION_MAINTAINED_DIGITAL_INPUT:
                        IsToggleByCommandApplicable = false;
                        IsEnableOnAndUpApplicable = false;
                        break;

                    case (int) ECDActionType.ECD_ACTION_TOGGLE:
                        IsToggleByCommandApplicable = true;
                        IsEnableOnAndUpApplicable = false;
                        break;

                    case (int) ECDActionType.ECD_ACTION_DIMMER:
                        IsToggleByCommandApplicable = false;

                        // 'Disable Toggle by Command' cannot be enabled for profile of type 'dimmer' - per product's request.
                        ForceDisableToggleByCommand(_SwitchProfileEdited);
                        IsEnableOnAndUpApplicable = true;
                        break;

                    case (int) ECDActionType.ECD_ACTION_TOGGLE_OR_DIMMER:
                        IsToggleByCommandApplicable = true;
                        IsEnableOnAndUpApplicable = true;
                        break;

                    case (int) ECDActionType.ECD_ACTION_TOGGLE_OR_NORMAL:
                    case (int) ECDActionType.ECD_ACTION_ROTARY_SWITCH:
                        IsToggleByCommandApplicable = false;
                        IsEnableOnAndUpApplicable = true;
                        break;
                }
            }
        }

        /// <summary>
        ///     Force disable 'toggle by command' according to design.
        /// </summary>
        /// <param name="switchProfileModel"></param>
        private void ForceDisableToggleByCommand(DataModel<ECDSwitchProfile> switchProfileModel)
        {
            // Suspend tracking first otherwise StateManager will switch the point and U5 back to workgroup editing state. 
            if (switchProfileModel != null)
            {
                // The write is done with tracking suspended so this automatic change is not
                // recorded as a user edit; tracking is always resumed straight after, and an
                // exception from the setter would leave it suspended.
                switchProfileModel.SuspendTracking();
                switchProfileModel.Data.DisableToggleByCommand = true;
                switchProfileModel.ResumeTracking();
            }
        }
    }
}
