// Stand-in for the maker's application library (Lorsalix.App): the enums of Lorsalix.App.Common
// that only the desktop program uses, with the member names it uses. Where it uses several names
// for one value, they are aliases of that value.
namespace Lorsalix.App.Common
{
    /// <summary>What a select-all button does next: select every item, or clear them.</summary>
    public enum SelectionMode
    {
        Select,
        Deselect,
        All = Select,
        SelectAll = Select,
        None = Deselect,
        SelectNone = Deselect
    }

    /// <summary>The outcome of a quick search: none made yet, found, or not found.</summary>
    public enum SearchResult
    {
        None,
        Positive,
        Negative
    }


    /// <summary>The controllers a controller list shows: those of a site, of a level, or of an address.</summary>
    public enum ControllerListType
    {
        Site,
        Level,
        Address,
        SiteView = Site,
        LevelView = Level,
        AddressView = Address
    }

    /// <summary>The groups a group list shows.</summary>
    public enum GroupListType
    {
        AllZonesOfSite,
        GroupsOfSite,
        GroupsOfLevel,
        GroupsOfCustomZone,
        ControllerView = AllZonesOfSite,
        SiteView = GroupsOfSite,
        LevelView = GroupsOfLevel
    }

    /// <summary>How a settings view works on controllers: by hand, in bulk, or editing one.</summary>
    public enum ControllerOperationMode
    {
        Manual,
        Normal,
        Bulk,
        Edit
    }

    /// <summary>How the source of a network variable is entered.</summary>
    public enum NVSourceInputType
    {
        Dropdown,
        Textbox,
        GroupSelection
    }

    /// <summary>
    /// The type of an input profile action under the names the desktop program gives them: the
    /// values are those of InputProfileActionType.
    /// </summary>
    public enum InputActionType
    {
        Do_Nothing = InputProfileActionType.Empty,
        Command = InputProfileActionType.Command,
        Scene = InputProfileActionType.Level,
        StartSequence = InputProfileActionType.StartSequence,
        Move = InputProfileActionType.MoveStep,
        EmergencyLevel = InputProfileActionType.Emergency,
        Command_List = InputProfileActionType.CommandList,
        InputProfile = InputProfileActionType.SetProfile,
        InputControl = InputProfileActionType.InputControl,
        GuardOverride = InputProfileActionType.GuardOverride,
        Group_Setting = InputProfileActionType.GroupSettings,
        Timer = InputProfileActionType.ExternalTimer,
        EnhancedSwitch = InputProfileActionType.EnhancedSwitch,
        EnhancedSequence = InputProfileActionType.EnhancedSequence,
        EnhancedTriggerProfile = InputProfileActionType.EnhancedProfile,
        AltFunction = InputProfileActionType.EnhancedExtended
    }
}
