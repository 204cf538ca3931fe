/*
 * Backs the settings view for an ECD sensor profile by exposing the sensor, its profile and an
 * embedded switch profile editor as bindable state, plus the fixed option lists that fill its
 * drop-downs. UpdateSensorProfile loads the point, sensor and profile models. Assigning the
 * profile detaches listeners from the old profile, picks the "received on" options from the
 * sensor's firmware revision, attaches weak listeners to the new profile and its four targets, and
 * refreshes each target's address options and enabled state. From then on, a change to a target's
 * type cascades to the later targets, and a change to the detection mode can rewrite the sensor's
 * power-on mode.
 */
namespace DaliBuilding.Applications.ViewModels
{
    using System;
    using System.ComponentModel;
	using System.ComponentModel.Composition;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
    using System.Linq;
	using System.Linq.Expressions;
	using System.Waf.Applications;
	using System.Windows.Input;
    
	using Dali.Data;
    using DaliBuilding.Applications.Common;
    using DaliBuilding.Applications.Views;
	using Lorsalix.App.DALI.Common;
	
	/// <summary>
	/// ECD Sensor profile setting ViewModel in single/multile mode.
	/// </summary>
	[Export, PartCreationPolicy(CreationPolicy.NonShared)]
	public class SensorProfileSettingsViewModel : ViewModel<ISensorProfileSettingsView>
	{
        #region Private data members
        /// <summary>
        /// Power-on mode values that mean "start idle". They fill the first two PowerOnOptions
        /// entries, and PropagateSensorModeChanges only rewrites a sensor's power-on mode while it
        /// holds one of these two values.
        /// </summary>
        private const int PowerOnModeIdlePresence = 0;
        private const int PowerOnModeIdleAbsence = 1;
        
        #endregion

        #region Protected data members
        protected string _Caption;
        private bool _SupportPIR;
        private bool _SupportPE;
        private bool _SupportSwitch;
        private bool _SupportTwilightPIR;
        private bool _IsStandaloneMode;
        protected DataModel<Point> _ParentPoint;
        protected DataModel<ECDSensor> _SensorModel;
        /// <summary>
        /// Holds the profile being edited; assign it only through SensorProfileModel so that
        /// listeners and target state follow the swap.
        /// </summary>
        protected DataModel<ECDSensorProfile> _SensorProfileModel;
        protected ICommand _ReadLuxCommand;
        // used for target address selection
        private static readonly IList<KeyValuePair<string, int>> GROUP_OPTIONS;
        /// <summary>
        /// Shared by every instance and built once in the static constructor. Each target's address
        /// drop-down gets either this list or GROUP_OPTIONS, depending on the target type.
        /// </summary>
        private static readonly IList<KeyValuePair<string, int>> ADDRESS_OPTIONS;
        /// <summary>
        /// Per-target address list shown in the drop-down. When the target type is Broadcast or
        /// Disabled, the previous list is kept rather than cleared.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _Target1AddressOptions;
        protected IList<KeyValuePair<string, int>> _Target2AddressOptions;
        protected IList<KeyValuePair<string, int>> _Target3AddressOptions;
        protected IList<KeyValuePair<string, int>> _Target4AddressOptions;
        // for received on from vcom/external switch
		private static readonly IList<KeyValuePair<string, int>> ReceivedOnOptionsV1;
        /// <summary>
        /// V2 adds "Turn On All Targets" and is used only when the sensor's firmware revision is
        /// 514 or higher; V1 is used otherwise.
        /// </summary>
        private static readonly IList<KeyValuePair<string, int>> ReceivedOnOptionsV2;
        /// <summary>
        /// Set in PreProfileChanged to one of the two shared static lists, so it is null until a
        /// profile has been assigned alongside a sensor.
        /// </summary>
        protected IList<KeyValuePair<string, int>> _ReceivedOnOptions;
        
        // control the enable/disable state of Target2-4
        protected bool _IsTarget2Enabled;
        protected bool _IsTarget3Enabled;
        protected bool _IsTarget4Enabled;

        // if the address is needed for certain target - control the state of address drop down box
        protected bool _Target1AddressNeeded;
        protected bool _Target2AddressNeeded;
        protected bool _Target3AddressNeeded;
        protected bool _Target4AddressNeeded;

		protected IList<Lorsalix.App.DALI.Common.ActionTag> _DetectionActionOptions;
		protected IList<Lorsalix.App.DALI.Common.ActionTag> _PowerOnActionOptions;
        
        /// <summary>
        /// Child editor for the attached switch profile. SwitchModel, SwitchProfileModel and
        /// SwitchSettingsVM all read through this instance, and EditProfileSequence is wired into
        /// it as its sequence command.
        /// </summary>
        protected SwitchProfileSettingsViewModel _SwitchProfileSettingsVM;
        protected SwitchSequenceSettingsViewModel _SwitchSequenceSettingsVM;
        #endregion

        #region Constructors
        
        /// <summary>
        /// Builds the shared option lists once per process, so all instances hand out the same list
        /// objects.
        /// </summary>
        static SensorProfileSettingsViewModel()
        {
        	IList<KeyValuePair<string, int>> groupOptions = new List<KeyValuePair<string, int>>();
            // Group labels are one-based while values are zero-based: label "1" carries value 0
            // and label "16" carries value 15.
            for (int i = 0; i <= 15; i++)
            {
                groupOptions.Add(new KeyValuePair<string, int>((i + 1).ToString(), i));  
            }
            GROUP_OPTIONS = new ReadOnlyCollection<KeyValuePair<string, int>>(groupOptions);
            
            IList<KeyValuePair<string, int>> addressOptions = new List<KeyValuePair<string, int>>();
            // Short addresses 0 to 63 are listed with a label equal to the value, 64 entries in
            // all.
            for (int i = 0; i <= 63; i++)
            {
                addressOptions.Add(new KeyValuePair<string, int>(i.ToString(), i)); 
            }
            ADDRESS_OPTIONS = new ReadOnlyCollection<KeyValuePair<string, int>>(addressOptions);

			// Values come from EOnAction casts, so the bound selection stores the enum's integer
			// value.
			ReceivedOnOptionsV1 = new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("Turn On", (int)EOnAction.On),
				new KeyValuePair<string, int>("No action", (int)EOnAction.None)
			};

            ReceivedOnOptionsV2 = new List<KeyValuePair<string, int>>
			{
				new KeyValuePair<string, int>("Turn On", (int)EOnAction.On),
				new KeyValuePair<string, int>("Turn On All Targets", (int)EOnAction.OnAllTargets),
				new KeyValuePair<string, int>("No action", (int)EOnAction.None)
			};
        }
        
        /// <summary>
        /// Created by MEF as a non-shared part, so each importer gets its own instance, with its
        /// own child switch and sequence view models pulled from the factory.
        /// </summary>
        [ImportingConstructor]
        public SensorProfileSettingsViewModel(ISensorProfileSettingsView view)
            : base(view)
        {
            _SwitchProfileSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchProfileSettingsViewModel>();
            // The LED settings of the embedded switch editor do not apply to a sensor profile and
            // are turned off here.
            _SwitchProfileSettingsVM.IsLEDApplicable = false;
            // Routes the switch editor's "edit sequence" command back to this class, which opens
            // the sequence dialog for the sensor profile's switch profile.
            _SwitchProfileSettingsVM.EditProfileSequenceCommand = new DelegateCommand(EditProfileSequence);
            
            // Reused for every sequence edit; EditProfileSequence reconfigures its title, model
            // and help id each time before showing it.
            _SwitchSequenceSettingsVM = ViewModelFactory.DefaultFactory.Get<SwitchSequenceSettingsViewModel>();
        }
        
        #endregion
        
        #region Public properties
        /// <summary>
        /// This setter pattern recurs across the class: the field is written and PropertyChanged
        /// raised only when the new value differs, so assigning the same value twice causes no view
        /// refresh.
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

        public bool SupportPIR
        {
            get { return _SupportPIR; }
            set
            {
                if (_SupportPIR != value)
                {
                    _SupportPIR = value;
                    RaisePropertyChanged(() => SupportPIR);
                }
            }
        }

        public bool SupportPE
        {
            get { return _SupportPE; }
            set
            {
                if (_SupportPE != value)
                {
                    _SupportPE = value;
                    RaisePropertyChanged(() => SupportPE);
                }
            }
        }

        public bool SupportTwilightPIR
        {
            get { return _SupportTwilightPIR; }
            set
            {
                if (_SupportTwilightPIR != value)
                {
                    _SupportTwilightPIR = value;
                    RaisePropertyChanged(() => SupportTwilightPIR);
                }
            }
        }

        /// <summary>
        /// The setter is protected; UpdateSensorProfile assigns it from the caller's supportSwitch
        /// argument.
        /// </summary>
        public bool SupportSwitch
        {
            get { return _SupportSwitch; }
        	protected set{
	            if (_SupportSwitch != value)
	            {
	                _SupportSwitch = value;
	                RaisePropertyChanged(() => SupportSwitch);
	            }
        	}
        }
        
        /// <summary>
        /// Turning standalone mode on also clears two profile flags through GotoStandaloneMode;
        /// turning it off leaves those flags as they are.
        /// </summary>
        public bool IsStandaloneMode
        {
        	get { return _IsStandaloneMode; }
        	set
        	{
        		if (_IsStandaloneMode != value)
	            {
	            	_IsStandaloneMode = value;
	                RaisePropertyChanged(() => IsStandaloneMode);
	            	// Runs after the change notification, so listeners see the new mode before the
	            	// profile flags are cleared.
	            	GotoStandaloneMode();
	            }
        	}
        }
        
        public ICommand ReadLuxCommand
        {
            get { return _ReadLuxCommand; }
            set
            {
                if (_ReadLuxCommand != value)
                {
                    _ReadLuxCommand = value;
                    RaisePropertyChanged(() => ReadLuxCommand);
                }
            }
        }
        
        public DataModel<Point> ParentPoint
        {
            get { return _ParentPoint; }
            protected set
            {
                if (_ParentPoint != value)
                {
                    _ParentPoint = value;
                    RaisePropertyChanged(() => ParentPoint);
                }
            }
        }

        public DataModel<ECDSensor> SensorModel
        {
            get { return _SensorModel; }
            protected set
            {
                if (_SensorModel != value)
                {
                    _SensorModel = value;
                    RaisePropertyChanged(() => SensorModel);
                }
            }
        }

        /// <summary>
        /// Swapping the profile runs a fixed sequence: detach from the old data, pick the
        /// received-on options, store the value, notify, attach to the new data, then refresh the
        /// targets.
        /// </summary>
        public DataModel<ECDSensorProfile> SensorProfileModel
        {
            get { return _SensorProfileModel; }
            protected set
            {
                if (_SensorProfileModel != value)
                {
                    // Detaches from the outgoing profile first, so that later edits to it no
                    // longer drive this view model's target state.
                    Unmonitor(_SensorProfileModel);
                    // Runs before the field changes. At this point _SensorModel must already be
                    // set, or the options keep their previous list.
                    PreProfileChanged(_SensorProfileModel, value);
                    _SensorProfileModel = value;
                    RaisePropertyChanged(() => SensorProfileModel);
                    // Reads the property after the assignment, so the listeners attach to the
                    // incoming profile.
                    Monitor(SensorProfileModel);
                    // Recomputes the address lists and the enabled flags for all four targets from
                    // the new profile's data.
                    OnProfileChanged();
                }
            }
        }

        /// <summary>
        /// Pass-through to the switch editor's edited switch; it has no setter and raises no change
        /// notification of its own.
        /// </summary>
        public DataModel<ECDSwitch> SwitchModel
        {
            get { return _SwitchProfileSettingsVM.SwitchEdited; }
        }

        public DataModel<ECDSwitchProfile> SwitchProfileModel
        {
            get { return _SwitchProfileSettingsVM.SwitchProfileEdited; }
        }
        
        /// <summary>
        /// Target 2 is enabled by RefreshTarget1 whenever target 1 is not Disabled, and disabled
        /// otherwise. Targets 3 and 4 follow the same rule from targets 2 and 3.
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
        /// True only for Group and Address target types, which need a value from the address
        /// drop-down.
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
        /// Each get builds a new list whose values are SwitchTargetType integers, matching the int
        /// TargetType compared in the refresh methods.
        /// </summary>
        public IList<KeyValuePair<string, int>> TargetTypeOptions
        {
       		get
       		{
        		return new List<KeyValuePair<string, int>> {
        			new KeyValuePair<string, int>("Broadcast", (int)SwitchTargetType.Broadcast),
        			new KeyValuePair<string, int>("Group", (int)SwitchTargetType.Group),
        			new KeyValuePair<string, int>("Address", (int)SwitchTargetType.Address),
        			new KeyValuePair<string, int>("Disabled", (int)SwitchTargetType.Disabled)
        		};
       		}
        }

        /// <summary>
        /// The values are EDetectionMode integers. PropagateSensorModeChanges reacts only to
        /// Presence and Absence, not to Disable.
        /// </summary>
        public IList<KeyValuePair<string, int>> ModeOptions
        {
       		get
       		{
				return new List<KeyValuePair<string, int>> {
					new KeyValuePair<string, int>("Presence Detection", (int)EDetectionMode.Presence),
					new KeyValuePair<string, int>("Absence Detection", (int)EDetectionMode.Absence),
					new KeyValuePair<string, int>("Disabled", (int)EDetectionMode.Disable)
				};
       		}
        }
        
        /// <summary>
        /// Keys the lux mode by a boolean instead of an int: true for "PE Enabled", false for "PE
        /// Disabled".
        /// </summary>
        public IList<KeyValuePair<string, bool>> LuxModeOptions
        {
       		get
       		{
        		return new List<KeyValuePair<string, bool>> {
        			new KeyValuePair<string, bool>("PE Enabled", true),
        			new KeyValuePair<string, bool>("PE Disabled", false)
        		};
       		}
        }
        
        /// <summary>
        /// The values are ESensorsWarningSequence integers. The list order sets the display order
        /// only, not the stored value.
        /// </summary>
        public IList<KeyValuePair<string, int>> WarningSequenceOptions
        {
       		get
       		{
        		return new List<KeyValuePair<string, int>> {
					new KeyValuePair<string, int>("Go to Off", (int)ESensorsWarningSequence.GotoOff),
					new KeyValuePair<string, int>("Go to Min", (int)ESensorsWarningSequence.GotoMin),
					
					new KeyValuePair<string, int>("Go to Off with dimming", (int)ESensorsWarningSequence.GotoOffDimming),
					new KeyValuePair<string, int>("Go to Min with dimming", (int)ESensorsWarningSequence.GotoMinDimming),
					
					new KeyValuePair<string, int>("Off to Memory Dim", (int)ESensorsWarningSequence.OffMemoryDim),
					new KeyValuePair<string, int>("Warn to Min, wait 1 min, go to Off", (int)ESensorsWarningSequence.WarnToMinWaitForOff1Min),
					new KeyValuePair<string, int>("Warn to Min, wait 2 min, go to off", (int)ESensorsWarningSequence.WarnToMinWaitForOff2Min),
					new KeyValuePair<string, int>("Warn to Min, wait 5 min, go to off", (int)ESensorsWarningSequence.WarnToMinWaitForOff5Min),
					new KeyValuePair<string, int>("Warn to Min, wait 10 min, go to off", (int)ESensorsWarningSequence.WarnToMinWaitForOff10Min),
					new KeyValuePair<string, int>("Memory, Warn to Min, wait 1 min, go to Off", (int)ESensorsWarningSequence.MemoryWarnToMinWaitForOff1Min),
					new KeyValuePair<string, int>("Memory, Warn to Min, wait 2 min, go to Off", (int)ESensorsWarningSequence.MemoryWarnToMinWaitForOff2Min),
					new KeyValuePair<string, int>("Memory, Warn to Min, wait 5 min, go to Off", (int)ESensorsWarningSequence.MemoryWarnToMinWaitForOff5Min),
					new KeyValuePair<string, int>("Memory, Warn to Min, wait 10 min, go to Off", (int)ESensorsWarningSequence.MemoryWarnToMinWaitForOff10Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 1 min, go to Off", (int)ESensorsWarningSequence.WarnToSceneWaitForOff1Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 2 min, go to Off", (int)ESensorsWarningSequence.WarnToSceneWaitForOff2Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 5 min, go to Off", (int)ESensorsWarningSequence.WarnToSceneWaitForOff5Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 10 min, go to Off", (int)ESensorsWarningSequence.WarnToSceneWaitForOff10Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 1 min, go to Min", (int)ESensorsWarningSequence.WarnToSceneWaitForMin1Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 2 min, go to Min", (int)ESensorsWarningSequence.WarnToSceneWaitForMin2Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 5 min, go to Min", (int)ESensorsWarningSequence.WarnToSceneWaitForMin5Min),
					new KeyValuePair<string, int>("Warn to Scene, wait 10 min, go to Min", (int)ESensorsWarningSequence.WarnToSceneWaitForMin10Min),
					
					new KeyValuePair<string, int>("No Action, but turn sensor Off", (int)ESensorsWarningSequence.Off),
					new KeyValuePair<string, int>("No Action", (int)ESensorsWarningSequence.None),
				};
       		}
        }
        
        /// <summary>
        /// Both action lists come straight from ActionTag's static lists and are not copied here.
        /// </summary>
        public IList<Lorsalix.App.DALI.Common.ActionTag> DetectionActionOptions
        {
        	get { return Lorsalix.App.DALI.Common.ActionTag.SensorDetectionList; }
        }
        public IList<Lorsalix.App.DALI.Common.ActionTag> PowerOnActionOptions
        {
        	get { return Lorsalix.App.DALI.Common.ActionTag.SensorPowerOnList; }
        }

        /// <summary>
        /// Exposes the embedded switch editor so the view can bind its own section to it.
        /// </summary>
        public SwitchProfileSettingsViewModel SwitchSettingsVM
        {
        	get { return _SwitchProfileSettingsVM; }
        }

        /// <summary>
        /// Builds a new list on every read; the values are EOffAction integers.
        /// </summary>
        public IList<KeyValuePair<string, int>> ReceivedOffOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, int>>
				{
					new KeyValuePair<string, int>("Turn Off with PIR Disabled", (int)EOffAction.Off),
					new KeyValuePair<string, int>("Stay on, use override timeout", (int)EOffAction.Stay),
					new KeyValuePair<string, int>("Enabled immediately", (int)EOffAction.Enable0),
					new KeyValuePair<string, int>("Enabled after 20 seconds",  (int)EOffAction.Enable20),
					new KeyValuePair<string, int>("Enabled after 40 seconds",  (int)EOffAction.Enable40),
					new KeyValuePair<string, int>("Enabled after 1 minute",  (int)EOffAction.Enable1),
					new KeyValuePair<string, int>("Enabled after 3 minutes",  (int)EOffAction.Enable3),
					new KeyValuePair<string, int>("Enabled after 5 minutes",  (int)EOffAction.Enable5),
					new KeyValuePair<string, int>("Enabled after 10 minutes",  (int)EOffAction.Enable10)
				};
        	}
        }

        /// <summary>
        /// Bound list for the "received on" choice. It is replaced whole when a profile is
        /// assigned, which lets the view pick up the firmware-dependent list.
        /// </summary>
        public IList<KeyValuePair<string, int>> ReceivedOnOptions
        {
        	get { return _ReceivedOnOptions; }
        	set
        	{
        		if (_ReceivedOnOptions != value)
        		{
        			_ReceivedOnOptions = value;
        			RaisePropertyChanged(() => ReceivedOnOptions);
        		}
        	}
        }

        /// <summary>
        /// Sensitivity runs from 1 (highest) to 15 (least), and each label is the zero-padded
        /// value.
        /// </summary>
        public IList<KeyValuePair<string, int>> PIRSensitivityOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, int>> {
					new KeyValuePair<string, int>("01 (Highest sensitivity)", 1),
					new KeyValuePair<string, int>("02", 2),
					new KeyValuePair<string, int>("03", 3),
					new KeyValuePair<string, int>("04", 4),
					new KeyValuePair<string, int>("05", 5),
					new KeyValuePair<string, int>("06", 6),
					new KeyValuePair<string, int>("07", 7),
					new KeyValuePair<string, int>("08", 8),
					new KeyValuePair<string, int>("09", 9),
					new KeyValuePair<string, int>("10", 10),
					new KeyValuePair<string, int>("11", 11),
					new KeyValuePair<string, int>("12", 12),
					new KeyValuePair<string, int>("13", 13),
					new KeyValuePair<string, int>("14", 14),
					new KeyValuePair<string, int>("15 (Least sensitivity)", 15)
        		};
        	}
        }

        /// <summary>
        /// Uses short values cast from EPermissionMode, unlike the int-valued lists above.
        /// </summary>
        public IList<KeyValuePair<string, short>> PermissionModeOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, short>> {
					new KeyValuePair<string, short>("Collaborative (Dimming)", (short)EPermissionMode.CollaborativeDimming),
					new KeyValuePair<string, short>("Collaborative (Non-dimming)", (short)EPermissionMode.CollaborativeNonDimming),
					new KeyValuePair<string, short>("Standalone", (short)EPermissionMode.Standalone)
        		};
        	}
        }

        /// <summary>
        /// Steps from 1 to 15 map to multiples of eight seconds, so value 5 is "040 seconds". Both
        /// 0 and 16 are labelled "Disabled".
        /// </summary>
        public IList<KeyValuePair<string, short>> AdvancedDelayOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, short>> {
					new KeyValuePair<string, short>("Disabled", 0),
					new KeyValuePair<string, short>("008 seconds", 1),
					new KeyValuePair<string, short>("016 seconds", 2),
					new KeyValuePair<string, short>("024 seconds", 3),
					new KeyValuePair<string, short>("032 seconds", 4),
					new KeyValuePair<string, short>("040 seconds", 5),
					new KeyValuePair<string, short>("048 seconds", 6),
					new KeyValuePair<string, short>("056 seconds", 7),
					new KeyValuePair<string, short>("064 seconds", 8),
					new KeyValuePair<string, short>("072 seconds", 9),
					new KeyValuePair<string, short>("080 seconds", 10),
					new KeyValuePair<string, short>("088 seconds", 11),
					new KeyValuePair<string, short>("096 seconds", 12),
					new KeyValuePair<string, short>("104 seconds", 13),
					new KeyValuePair<string, short>("112 seconds", 14),
					new KeyValuePair<string, short>("120 seconds", 15),
					new KeyValuePair<string, short>("Disabled", 16)
        		};
        	}
        }

        /// <summary>
        /// The first two entries use the idle constants that PropagateSensorModeChanges checks.
        /// Values 2 and 255 mean active start-up and are left alone when the detection mode
        /// changes.
        /// </summary>
        public IList<KeyValuePair<string, short>> PowerOnOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, short>> {
        			new KeyValuePair<string, short>("On to Idle (Presence)", PowerOnModeIdlePresence),
					new KeyValuePair<string, short>("On to Idle (Absence)", PowerOnModeIdleAbsence),
					new KeyValuePair<string, short>("On to Active with Warn", 2),
					new KeyValuePair<string, short>("On to Active", 255)
        		};
        	}
        }

        /// <summary>
        /// The stored values follow the labels as listed and are not in time order: "10 seconds" is
        /// 255, "Disable" is 254.
        /// </summary>
        public IList<KeyValuePair<string, short>> ProfileChangeWarnModeOptions
        {
        	get
        	{
        		return new List<KeyValuePair<string, short>>
				{
					new KeyValuePair<string, short>("Instant", 0),
					new KeyValuePair<string, short>("10 seconds", 255),
					new KeyValuePair<string, short>("1 minute", 12),
					new KeyValuePair<string, short>("2 minutes", 24),
					new KeyValuePair<string, short>("5 minutes", 60),
					new KeyValuePair<string, short>("10 minutes", 120),
					new KeyValuePair<string, short>("20 minutes", 240),
					new KeyValuePair<string, short>("Disable", 254)
				};
        	}
        }

        /// <summary>
        /// Written only by RefreshTarget1, and only when the target type yields a non-null list.
        /// </summary>
        public IList<KeyValuePair<string, int>> Target1AddressOptions
        {
        	get { return _Target1AddressOptions;}
        	protected set
        	{
        		if (_Target1AddressOptions != value)
        		{
        			_Target1AddressOptions = value;
        			RaisePropertyChanged(() => Target1AddressOptions);
        		}
        	}
        }

        public IList<KeyValuePair<string, int>> Target2AddressOptions
        {
        	get { return _Target2AddressOptions;}
        	protected set
        	{
        		if (_Target2AddressOptions != value)
        		{
        			_Target2AddressOptions = value;
        			RaisePropertyChanged(() => Target2AddressOptions);
        		}
        	}
        }

        public IList<KeyValuePair<string, int>> Target3AddressOptions
        {
        	get { return _Target3AddressOptions;}
        	protected set
        	{
        		if (_Target3AddressOptions != value)
        		{
        			_Target3AddressOptions = value;
        			RaisePropertyChanged(() => Target3AddressOptions);
        		}
        	}
        }

        public IList<KeyValuePair<string, int>> Target4AddressOptions
        {
        	get { return _Target4AddressOptions;}
        	protected set
        	{
        		if (_Target4AddressOptions != value)
        		{
        			_Target4AddressOptions = value;
        			RaisePropertyChanged(() => Target4AddressOptions);
        		}
        	}
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// Entry point for loading a sensor into the view. Its assignment order is significant
        /// because the profile setter reads the sensor that was set before it.
        /// </summary>
        public void UpdateSensorProfile(DataModel<Point> parent, 
        	DataModel<ECDSensor> ecdSensor, DataModel<ECDSensorProfile> ecdSensorProfile,
        	DataModel<ECDSwitch> ecdSwitch, DataModel<ECDSwitchProfile> ecdSwitchProfile,
        	bool supportSwitch)
        {
        	ParentPoint = parent;
        	// Must come before SensorProfileModel: PreProfileChanged reads _SensorModel's firmware
        	// revision to choose the received-on options.
        	SensorModel = ecdSensor;
        	// Triggers the listener swap and the refresh of all four targets described at the
        	// SensorProfileModel setter.
        	SensorProfileModel = ecdSensorProfile;
        	SupportSwitch = supportSwitch;
        	// The switch editor is loaded last, with its own data. It gets false where this view
        	// model's supportSwitch flag is not passed on.
        	_SwitchProfileSettingsVM.UpdateSwitchProfile(parent, ecdSwitch, ecdSwitchProfile, false);
        }
        
        #endregion

        #region Protected methods
        /// <summary>
        /// Monitor profile target change feature.
        /// </summary>
        protected void Monitor(DataModel<ECDSensorProfile> ecdSensorProfileModel)
        {
			// A null model or null data registers nothing, so a later Unmonitor of the same model
			// is also a no-op.
			if (ecdSensorProfileModel != null && ecdSensorProfileModel.Data != null)
        	{
	        	ECDSensorProfile data = ecdSensorProfileModel.Data;
	    		AddWeakEventListener(data.Target1, Target1_Changed);
	    		AddWeakEventListener(data.Target2, Target2_Changed);
	    		AddWeakEventListener(data.Target3, Target3_Changed);
	    		AddWeakEventListener(data.Target4, Target4_Changed);
	        	
	        	AddWeakEventListener(data, SensorProfile_Changed);
        	}
        }
        
		/// <summary>
		/// Unmonitor profile target change feature.
		/// </summary>
		protected void Unmonitor(DataModel<ECDSensorProfile> ecdSensorProfileModel)
		{
			// Removes exactly the five listeners Monitor added; each target handler must be paired
			// with the same target it was added to.
			if (ecdSensorProfileModel != null && ecdSensorProfileModel.Data != null)
			{
				ECDSensorProfile data = ecdSensorProfileModel.Data;
				RemoveWeakEventListener(data.Target1, Target1_Changed);
				RemoveWeakEventListener(data.Target2, Target2_Changed);
				RemoveWeakEventListener(data.Target3, Target3_Changed);
				RemoveWeakEventListener(data.Target4, Target4_Changed);
		        
				RemoveWeakEventListener(data, SensorProfile_Changed);
			}
		}
		
        /// <summary>
        /// previousData is not read. The choice depends only on whether newData is non-null and on
        /// the sensor's firmware revision.
        /// </summary>
        protected void PreProfileChanged(DataModel<ECDSensorProfile> previousData, DataModel<ECDSensorProfile> newData)
        {
        	if (newData != null && _SensorModel != null)
        	{
        		// Revisions of 514 and above get the V2 list, with "Turn On All Targets"; lower
        		// revisions get V1.
        		ReceivedOnOptions = ((_SensorModel.Data.FirmwareRevision >= 514)?
										ReceivedOnOptionsV2 : ReceivedOnOptionsV1);
        	}
        }
        
        protected void OnProfileChanged()
        {
        	// With no profile or no profile data, the target flags and address lists keep their
        	// previous values.
        	if (SensorProfileModel == null || SensorProfileModel.Data == null)
        	{
        		return;
        	}
        	// Order matters: each refresh sets the enabled flag of the next target. For example,
        	// if target 1 is Broadcast and target 2 is Disabled, then target 2 ends enabled while
        	// targets 3 and 4 end disabled, with their types forced to Disabled.
        	RefreshTarget1(SensorProfileModel.Data.Target1);
        	RefreshTarget2(SensorProfileModel.Data.Target2);
        	RefreshTarget3(SensorProfileModel.Data.Target3);
        	RefreshTarget4(SensorProfileModel.Data.Target4);
        }

        /// <summary>
        /// Reacts only to TargetType changes; other property changes on the target are ignored.
        /// </summary>
        private void Target1_Changed(object sender, PropertyChangedEventArgs e)
        {
        	if (e.PropertyName == "TargetType")
			{
	        	// A sender that is not an ECDSensorTarget becomes null, and RefreshTarget1 then
	        	// does nothing.
	        	ECDSensorTarget changedTarget = sender as ECDSensorTarget;
	        	RefreshTarget1(changedTarget);
			}
        }
        
        /// <summary>
        /// Updates target 1's address list and address-needed flag, then applies the cascade rule
        /// to targets 2 to 4.
        /// </summary>
        protected void RefreshTarget1(ECDSensorTarget target)
        {
        	if (target != null)
        	{
	        	// Group yields the 16 group entries, Address the 64 address entries, and any other
	        	// type yields null.
	        	IList<KeyValuePair<string, int>> addressOptions = UpdateTargetAddressOptions(target); 
	        	// A null list leaves the previous options in place. The drop-down is then governed
	        	// by Target1AddressNeeded being false.
	        	if (addressOptions != null)
	        	{
	        		Target1AddressOptions = addressOptions;
	        	}
	       		// Recomputed on every refresh, so switching from Group to Broadcast disables the
	       		// address drop-down.
	       		Target1AddressNeeded = IsTargetAddressNeeded(target);
	        		
	    		// Disabling target 1 disables every later target, both in the view flags and in
	    		// the stored profile data.
	    		if (target.TargetType == (int)SwitchTargetType.Disabled)
	    		{
	    			IsTarget2Enabled = IsTarget3Enabled = IsTarget4Enabled = false;
	    			if (_SensorProfileModel != null)
	    			{
	    				// Writes the profile data directly, so the saved profile has no active
	    				// targets after a disabled one. This dereferences Data and the targets
	    				// without further checks.
	    				_SensorProfileModel.Data.Target2.TargetType = 
	    				_SensorProfileModel.Data.Target3.TargetType = 
	    				_SensorProfileModel.Data.Target4.TargetType = (int)SwitchTargetType.Disabled;
	    			}
	    		}
	        	else
	        	{
	        		// Only the next target is re-enabled here; targets 3 and 4 regain their state
	        		// through their own refreshes.
	        		IsTarget2Enabled = true;
	        	}        	
        	}
        }

        /// <summary>
        /// Same filter as Target1_Changed, applied to target 2.
        /// </summary>
        private void Target2_Changed(object sender, PropertyChangedEventArgs e)
        {
        	if (e.PropertyName == "TargetType")
			{
	        	ECDSensorTarget changedTarget = sender as ECDSensorTarget;
	        	RefreshTarget2(changedTarget);
			}
        }
        
        /// <summary>
        /// Same steps as RefreshTarget1, shifted by one target: disabling target 2 disables targets
        /// 3 and 4.
        /// </summary>
        protected void RefreshTarget2(ECDSensorTarget target)
        {
        	if (target != null)
        	{
	        	IList<KeyValuePair<string, int>> addressOptions = UpdateTargetAddressOptions(target); 
	        	if (addressOptions != null)
	        	{
	        		Target2AddressOptions = addressOptions;
	        	}
	        	Target2AddressNeeded = IsTargetAddressNeeded(target);
	        		
	    		if (target.TargetType == (int)SwitchTargetType.Disabled)
	    		{
	    			// Target 2 itself stays enabled; only the targets after it are affected.
	    			IsTarget3Enabled = IsTarget4Enabled = false;
	    			if (_SensorProfileModel != null)
	    			{
	    				_SensorProfileModel.Data.Target3.TargetType = 
	    				_SensorProfileModel.Data.Target4.TargetType = (int)SwitchTargetType.Disabled;
	    			}
	    		}
	        	else
	        	{
	        		IsTarget3Enabled = true;
	        	}        	
        	}
        }

        /// <summary>
        /// Same filter as Target1_Changed, applied to target 3.
        /// </summary>
        private void Target3_Changed(object sender, PropertyChangedEventArgs e)
        {
        	if (e.PropertyName == "TargetType")
			{
	        	ECDSensorTarget changedTarget = sender as ECDSensorTarget;
	        	RefreshTarget3(changedTarget);
			}
        }
        
        /// <summary>
        /// Disabling target 3 cascades only to target 4.
        /// </summary>
        protected void RefreshTarget3(ECDSensorTarget target)
        {
        	if (target != null)
        	{
	        	IList<KeyValuePair<string, int>> addressOptions = UpdateTargetAddressOptions(target); 
	        	if (addressOptions != null)
	        	{
	        		Target3AddressOptions = addressOptions;
	        	}
	        	Target3AddressNeeded = IsTargetAddressNeeded(target);
	        		
	    		if (target.TargetType == (int)SwitchTargetType.Disabled)
	    		{
	    			// Target 4's stored type is also forced to Disabled below.
	    			IsTarget4Enabled = false;
	    			if (_SensorProfileModel != null)
	    			{
	    				_SensorProfileModel.Data.Target4.TargetType = (int)SwitchTargetType.Disabled;
	    			}
	    		}
	        	else
	        	{
	        		IsTarget4Enabled = true;
	        	}        	
        	}
        }

        /// <summary>
        /// Same filter as Target1_Changed, applied to target 4.
        /// </summary>
        private void Target4_Changed(object sender, PropertyChangedEventArgs e)
        {
        	if (e.PropertyName == "TargetType")
			{
	        	ECDSensorTarget changedTarget = sender as ECDSensorTarget;
	        	RefreshTarget4(changedTarget);
			}
        }
        
        /// <summary>
        /// Target 4 is the last in the chain, so only its own address list and flag are updated;
        /// there is no cascade.
        /// </summary>
        protected void RefreshTarget4(ECDSensorTarget target)
        {
        	if (target != null)
        	{
	        	IList<KeyValuePair<string, int>> addressOptions = UpdateTargetAddressOptions(target); 
	        	if (addressOptions != null)
	        	{
	        		Target4AddressOptions = addressOptions;
	        	}
	        	// The address-needed flag is updated even when the options list is kept unchanged.
	        	Target4AddressNeeded = IsTargetAddressNeeded(target);
        	}
        }
        
        /// <summary>
        /// Maps a target type to one of the two shared static lists, or to null when the type has
        /// no address. Callers treat null as "keep the current list".
        /// </summary>
        private IList<KeyValuePair<string, int>> UpdateTargetAddressOptions(ECDSensorTarget target)
        {
        	switch (target.TargetType)
			{
    			case (int)SwitchTargetType.Group:
    				return GROUP_OPTIONS;
    			case (int)SwitchTargetType.Address:
    				return ADDRESS_OPTIONS;
    			// Broadcast, Disabled and any unlisted value all land here.
    			default:
    				return null;
			}
        }
        
        /// <summary>
        /// Agrees with UpdateTargetAddressOptions: a target needs an address exactly when that
        /// method returns a list.
        /// </summary>
        private bool IsTargetAddressNeeded(ECDSensorTarget target)
        {
			switch (target.TargetType)
			{
    			case (int)SwitchTargetType.Address:
    			case (int)SwitchTargetType.Group:
    				return true;
    			
    			default:
    				return false;
			}
        }

        /// <summary>
        /// Forwards to the view to bring the PIR sensor tab to the front.
        /// </summary>
        public void ActivatePIRSensorTab()
        {
            ViewCore.ActivatePIRSensorTab();
        }

        /// <summary>
        /// Forwards to the view to bring the PE sensor tab to the front.
        /// </summary>
        public void ActivatePESensorTab()
        {
            ViewCore.ActivatePESensorTab();
        }

        /// <summary>
        /// Runs from the switch editor's sequence command. It edits the sequence of the switch
        /// profile attached to the sensor profile, not the switch editor's own profile.
        /// </summary>
        protected void EditProfileSequence()
        {
        	// Does nothing without a profile or without an attached switch profile; a profile with
        	// null Data is not guarded against.
        	if (_SensorProfileModel != null && _SensorProfileModel.Data.SwitchProfile != null)
        	{
        		ECDSequence sequence = _SensorProfileModel.Data.SwitchProfile.Sequence;
				_SwitchSequenceSettingsVM.Title = "Edit Profile Sequence";
				// A new DataModel wraps the same sequence object, so the dialog edits that
				// sequence rather than a copy made here.
				_SwitchSequenceSettingsVM.SelectedSequenceModel = new DataModel<ECDSequence>(sequence);
				_SwitchSequenceSettingsVM.HelpContextId = 21984;
				// The factory's main view is passed as the owner of the dialog.
				object view = ViewModelFactory.DefaultFactory.MainView;
				_SwitchSequenceSettingsVM.ShowDialog(view);
        	}
        }
        
        private void GotoStandaloneMode()
        {
        	// Runs only when standalone mode is being turned on and a profile is loaded.
        	if (_IsStandaloneMode && _SensorProfileModel != null)
			{
	    		_SensorProfileModel.Data.IsLastOn = false;
	    		_SensorProfileModel.Data.IsTriggeredByOthers = false;
			}
        }

        #endregion
        
        #region Event handling methods
      	
        /// <summary>
        /// Only DetectionMode changes on the profile itself are acted on; target changes arrive
        /// through the per-target handlers.
        /// </summary>
        private void SensorProfile_Changed(object sender, PropertyChangedEventArgs e)
        {
        	// Compares against a literal property name, so renaming DetectionMode on the profile
        	// would silently stop this propagation.
        	if (e.PropertyName == "DetectionMode")
        	{
        		PropagateSensorModeChanges();
        	}
        }
        
        /// <summary>
        /// Keeps an idle power-on mode consistent with the detection mode. Active power-on modes
        /// and the Disable detection mode are left untouched.
        /// </summary>
        private void PropagateSensorModeChanges()
        {
			if (SensorModel != null && SensorProfileModel != null)
        	{
        		ECDSensor sensor = SensorModel.Data;
        		ECDSensorProfile profile = SensorProfileModel.Data;
        		
        		// True only for power-on modes 0 and 1. Modes 2 and 255 make this false, so no
        		// rewrite happens for them.
        		bool willTurnOn = ((sensor.PowerOnMode == PowerOnModeIdlePresence) || (sensor.PowerOnMode == PowerOnModeIdleAbsence));
        		
        		// For example, with power-on mode 1 (idle absence) and detection switched to
        		// Presence, the mode becomes 0.
        		if ((profile.DetectionMode == (short)EDetectionMode.Presence))
        		{
        			if (willTurnOn)
        			{
        				// Writes the sensor data directly; any change notification comes from the
        				// data object, not from this class.
        				sensor.PowerOnMode = PowerOnModeIdlePresence;
        			}
        		}
        		else
        		if ((profile.DetectionMode == (short)EDetectionMode.Absence))
        		{
        			if (willTurnOn)
        			{
        				// Mirrors the Presence case: an idle presence start-up becomes an idle
        				// absence start-up.
        				sensor.PowerOnMode = PowerOnModeIdleAbsence;
        			}
        		}
        	}
        }

        #endregion
    }
}
