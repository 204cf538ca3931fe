namespace DaliBuilding.Applications.Common
{
    /// <summary>
    /// The templates the input profile editor offers to fill an input's four actions; NoTemplate
    /// leaves them as they are. Only chosen in the editor, never stored.
    /// </summary>
    public enum InputTemplate
    {
        NoTemplate,
        MaintainedSwitch,
        SceneButton,
        ToggleButton,
        SingleButtonDimmer,
        DimmerUpDown,
        DimmerDownUp,
        DimmerMinOffDown,
        OccupancySensor,
        LightLevelSensor,
        MultiSceneButton,
        BMS
    }
}
