namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// Help Context Id Source: F1_Help_Control_Console.xlsx.
    /// </summary>
    public class HelpContextConstant
    {
        #region Help-Context-Id

        /// <summary>
        /// Every member has an explicit id, so reordering or inserting members changes no value.
        /// Ids are not unique: Default and AtGlance are both 20471, so they compare equal, and
        /// turning 20471 back into a name may give either one. Compare a new id against the
        /// existing values before adding it.
        /// </summary>
        public enum HelpContextIdValue
        {      
            //Main Help topic
            Default = 20471,
            //Welcome UC
            Welcome = 21675,
            //Form BallastSetWin;BallastTypeEdit;HistoricDevRevGroup;DevTypeEditor;FindMultipleDevsWin
            DeviceBallastEditor = 21388,
            //UC DeviceAddrSorting
            DeviceAddressSorting = 21387,
            //Form BallastSetWin;aDimmingCurveEditor;     
            DeviceTools = 21385,
            //Form DeviceMove
            DeviceMoveAddress = 21384,
            DeviceCreateNewDevice = 21383,
            //UC DeviceCtlFindNew
            DeviceFindNew = 21382,
            //UC DevIcdxAnalyzer 
            DeviceAnalyse = 21381,
            //UC CtrlDevTypeEdit
            ControllerDeviceTypeEdit = 21206,
            //UC CreateDevTypeWiz
            ControllerDeviceTypeAddNew = 21205,
            //UC CtrlTypesList - part of
            ControllerDeviceType = 21193,
            //UC CtrlTypesList - part of
            ControllerLocationTime = 21192,
            CommandStepEditor = 21172,
            SequenceStepEditor = 21166,
            //UC GroupPollingForm
            NVAndLinkingModifyGroup = 21160,
            //UC DevVariableLinkingForm
            NVAndLinking = 21158,
            //UC DevAnalogueChannelForm
            AnalogChannel = 21155,
            //UC LANSetup
            Ethernet = 21154,
            //Form GroupEdit
            Group = 21153,
            //UC GroupOverrideTimerList
            GroupOverride = 21152,
            //Form GroupFuncAdvancedForm;GroupFuncAdvValColEditorBasicForm;ITriggerEditor;ParentGroupEditor.
            AdvancedFunction = 21151,
            //Form ParameterEditor;PECommandWizard;PESingEditor;PESelfTestEditor;PETriggerEditor;
            Action = 21129,
            //UC ECTIPETypeSelection
            ActionTypes = 20998,
            //UC UserSpecGroupGeneral
            GroupCreateNew = 20962,
            //EphemeralInputProfile;UserSpecGroupInput;
            GroupInputModify = 20945,
            //UC GroupTimerForm
            GenericSchedule = 20944,
            //UC GroupMembersAddDevices
            GroupDeviceModify = 20943,
            //UC NVsUsingGroup
            GroupNVModify = 20942,
            /// <summary>
            /// GroupOutputModify (20935) is a different id from GroupOutput2 (20909), just as
            /// GroupInputModify (20945) differs from GroupInput (20907).
            /// </summary>
            GroupOutputModify = 20935,
            //UC GroupVarForm
            GenericNV = 20911,
            //UC GroupMembersAddDevices
            GenericDevice = 20910,
            //UC UserSpecGroupOutput
            GroupOutput2 = 20909,
            //UC UserSpecGroupGeneral
            General = 20908,
            //UC UserSpecGroupInput
            GroupInput = 20907,
            //UC GroupTimerForm
            GroupSchedule = 20906,
            //Form SelectProfileForm;GroupProfileMembers;UserSpecGroupGeneral;ParentGroupSelector;UC EphemeralInputProfile.
            Profiles = 20831,
            //Form ImportExportSelectionForm;InstallationImportConfigForm;InstallationImportForm;InstallationExportSelectionForm
            ImportExport = 20818,
            //UC ECGDefineScenes
            ECGScenes = 20810,
            //UC ECGBasicSettings
            ECGSettings = 20809, 
            //UC ECGBasicSettings
            GeneralECG = 20808,
            //UC InputProfileForm
            InputProfile = 20804,
            //UC InputBasicForm
            GeneralInput = 20803,
            //ScheduleForm  
            GeneralSchedule = 20786,
            //UC TimerForm
            GeneralTimer = 20785,
            //UC GroupBasicForm
            GeneralGroup = 20578,
            //UC GroupsList
            ListGroup = 20577,
            //UC ListControllerByLocation
            ListControllerByLocation = 21758,
            //UC TxListControllerByLevel
            ListControllerByLevel = 20574,
            //UC TxControllersBySiteForm
            ListControllerBySite = 20826,
            //UC CmdBasicForm
            GeneralCommand = 20568,
            //UC CommandList
            ListCommand = 20567,
            //UC SequenceForm
            GeneralSequence = 20566,
            //UC SequencesList
            ListSequence = 20565,
            //UC NVForm
            GeneralNV = 20564,
            //UC NVsList
            ListNV = 20563,
            //UC DevicesList
            ListDevice = 20562,
            //UC DevicesECGList
            ListDeviceECG = 20561,
            //UC DevInputsOutputsList
            ListInputOutput = 20559,
            //UC HolidayBasicForm
            GeneralHoliday = 20558,
            //UC HolidatsList
            ListHoliday = 20557,
            //UC TimersList
            ListTimer = 20555,
            //MainWindow
            AtGlance = 20471,
            //UC DeviceBasicForm
            GeneralOutput = 20995,
            //UC ControllerBasicForm
            GeneralController = 20576,
            // ECD Control Console help
            DeviceECD30Mech = 21883,
            /// <summary>
            /// The ECD ids are not in numeric order. DeviceECD0402 (21886) follows
            /// DeviceECDMultisensor (21887), and ECDProfileSequence (21984) follows ECDCopyTarget
            /// (21986).
            /// </summary>
            DeviceECD30Mech2PB = 21884,
            DeviceECDOccupancy = 21885,
            DeviceECDMultisensor = 21887,
            DeviceECD0402 = 21886,
            ECGSendCommand = 21947,
            ECDAdvancedTiming = 21983,
            ECDCopyProfile = 21985,
            ECDCopyTarget = 21986,
            ECDProfileSequence = 21984,
            ECDUserSequence = 21982
        }
        #endregion
    }
}
