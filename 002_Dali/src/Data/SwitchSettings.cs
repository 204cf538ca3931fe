namespace Dali.Data
{
  public enum SwitchSequenceFlag
  {
    /// <summary>
    /// Values are numbered from 0, so their order must stay as it is.
    /// </summary>
    Always = 0,
    OnlyIfOn = 1,
    SendOffIfOff = 2,
    UseIndex = 3
  }

  public enum SwitchTargetType
  {
    Broadcast = 0,
    Group = 1,
    Address = 2,
    Disabled = 3
  }

  /// <summary>
  /// The function of a switch profile (ECDSwitchProfile.FunctionType). ActiveSensor is the
  /// function type 7 that ECDSwitchProfile.FunctionTypeId splits into Presence (100) and Absence
  /// (101). The other values are stated nowhere in the code: they are numbered in the order the
  /// switch profile editor lists them.
  /// </summary>
  public enum ECDActionType
  {
    ECD_ACTION_NORMAL_ON_OFF = 0,
    ECD_ACTION_TOGGLE = 1,
    ECD_ACTION_DIMMER = 2,
    ECD_ACTION_TOGGLE_OR_DIMMER = 3,
    ECD_ACTION_TOGGLE_OR_NORMAL = 4,
    ECD_ACTION_ROTARY_SWITCH = 5,
    ECD_ACTION_MAINTAINED_DIGITAL_INPUT = 6,
    ECD_ACTION_ACTIVE_SENSOR = 7,
    ECD_ACTION_PRESENCE = 100,
    ECD_ACTION_ABSENCE = 101
  }

  /// <summary>
  /// What the LED of a switch profile shows (ECDSwitchProfile.LEDMode). A new switch shows the
  /// group status (BaseSwitchBlueprint sets 1); the other values are stated nowhere in the code.
  /// </summary>
  public enum LEDMode
  {
    SWITCH_LED_DISABLED = 0,
    SWITCH_LED_GROUP_STATUS = 1,
    SWITCH_LED_SCENE_STATUS = 2,
    SWITCH_LED_NIGHT_LIGHT = 3,
    SWITCH_LED_COMM_STATUS = 4,
    SWITCH_LED_ECO_MODE = 5
  }

  /// <summary>
  /// The colour of a switch profile's LED: two bits per profile in ECDSwitch.LEDColor, one for
  /// each colour, both for orange, none for a disabled LED (a new switch stores 0).
  /// </summary>
  public enum LEDColour : short
  {
    LEDCOLOUR_DISABLED = 0,
    LEDCOLOUR_RED = 1,
    LEDCOLOUR_GREEN = 2,
    LEDCOLOUR_ORANGE = 3
  }
}
