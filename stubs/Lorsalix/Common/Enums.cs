// Stand-in for the maker's application library (Lorsalix.App): the enums of Lorsalix.App.Common
// with the member names the project uses. Where the project uses several names for one value,
// they are aliases of that value.
namespace Lorsalix.App.Common
{
    /// <summary>
    /// The DALI line of a controller. Its numeric value is the socket's Loop (A = 0, B = 1).
    /// Enum.ToString picks one of a value's names by a binary search over the names sorted by
    /// value; A, B and None stand where that search lands, so the lines print as "A" and "B".
    /// </summary>
    public enum DaliLine
    {
        LineA = 0, Line0 = 0, L0 = 0, Main = 0, A = 0, Line1 = 0, VSD8LineA = 0,
        LineB = 1, Line2 = 1, B = 1, L1 = 1, Auxiliary = 1,
        All = 2, Any = 2, None = 2, BothLines = 2, LineN = 2, NULL = 2,
        CYVETIAOnly = 3
    }

    /// <summary>
    /// The outcome of a DALI query. NoReply, Ok, Unknown and Failed are the codes in the low two
    /// bits of a reply's status byte.
    /// </summary>
    public enum DaliQueryResult
    {
        NoReply = 0,
        Ok = 1,
        Unknown = 2,
        Failed = 3,
        Mask = 4,
        On = 5,
        OnThenOff = 6,
        Missing = 7,
        ResponseReceived = Ok
    }

    public enum CommunicationStatus
    {
        None,
        Connecting,
        Ready,
        Offline,
        Restricted,
        InProgress,
        Success,
        Connected = Ready
    }

    public enum ControllerRunMode
    {
        None
    }

    public enum InvalidDataState
    {
        None,
        Compromised,
        Invalid
    }

    public enum DataState
    {
        Valid,
        Invalid
    }

    public enum LicenseInfo
    {
        NoError,
        licenced,
        unauthorised,
        dev_key_code_timeout,
        noKeyFind
    }

    public enum UpgradeStatus
    {
        None,
        Queued,
        InProgress,
        Completed,
        Failed
    }

    public enum ActionStatus
    {
        None,
        Complete,
        Success,
        Failed,
        Error,
        Warning,
        CommsFailed,
        Interrupted,
        ByUser,
        Completed = Complete,
        Successful = Success,
        Succeeded = Success,
        SuccessfullyCompleted = Success,
        Fail = Failed,
        Failure = Failed
    }

    /// <summary>
    /// What an input profile action does; an action's stored type is parsed by name.
    /// </summary>
    public enum InputProfileActionType
    {
        Empty,
        Command,
        Level,
        StartSequence,
        MoveStep,
        Emergency,
        CommandList,
        SetProfile,
        InputControl,
        GuardOverride,
        GroupSettings,
        ExternalTimer,
        EnhancedSwitch,
        EnhancedSequence,
        EnhancedProfile,
        EnhancedExtended
    }

    /// <summary>
    /// How a switch codes its sequence delays: Default (Old) keeps the raw value; New (from
    /// firmware 259, also called TwoBitCoded and ECD) keeps a minutes flag in bit 7.
    /// </summary>
    public enum SwitchDelayConfig
    {
        Default,
        New,
        Old = Default,
        TwoBitCoded = New,
        ECD = New
    }

    /// <summary>The address types of a DALI frame.</summary>
    public enum DaliAddressType
    {
        Broadcast = 0,
        Short = 2,
        Special = 3
    }

    public enum AddressType
    {
        SingleShortAddress = 2
    }

    /// <summary>The DALI configuration commands that store the data register.</summary>
    public enum TerminalAction
    {
        MaximumLevel = 42,
        MinimumLevel = 43,
        SystemFailureLevel = 44,
        PowerOnLevel = 45,
        FadeTime = 46,
        FadeRate = 47,
        SceneLevels = 64
    }

    public enum DaliTargetType
    {
        Address,
        Any,
        AnySlave,
        AnyMaster
    }

    public enum SCIHeader
    {
        SCINone,
        SCIDataDownload,
        SCIMessage,
        SCIComplete,
        SCIAbort
    }

    public enum SCIError
    {
        SciReady,
        SciNotFound,
        SciError,
        SciPending
    }
}
