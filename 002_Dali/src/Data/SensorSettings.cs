namespace Dali.Data
{
  /// <summary>
  /// The detection mode of a sensor profile (ECDSensorProfile.DetectionMode).
  /// </summary>
  public enum EDetectionMode
  {
    Absence = ECDSensorProfile.MODE_ABSENCE_DETECTION,
    Presence = ECDSensorProfile.MODE_PRESENCE_DETECTION,
    Disable = ECDSensorProfile.MODE_DISABLED
  }

  /// <summary>
  /// What a sensor does before it turns its targets off (ECDSensorProfile.WarnMode). No action
  /// is ECDSensorProfile.WarnSequenceNoAction; the other values are stated nowhere in the code:
  /// they are numbered in the order the sensor profile editor lists them.
  /// </summary>
  public enum ESensorsWarningSequence
  {
    GotoOff = 0,
    GotoMin = 1,
    GotoOffDimming = 2,
    GotoMinDimming = 3,
    OffMemoryDim = 4,
    WarnToMinWaitForOff1Min = 5,
    WarnToMinWaitForOff2Min = 6,
    None = ECDSensorProfile.WarnSequenceNoAction,
    WarnToMinWaitForOff5Min = 8,
    WarnToMinWaitForOff10Min = 9,
    MemoryWarnToMinWaitForOff1Min = 10,
    MemoryWarnToMinWaitForOff2Min = 11,
    MemoryWarnToMinWaitForOff5Min = 12,
    MemoryWarnToMinWaitForOff10Min = 13,
    WarnToSceneWaitForOff1Min = 14,
    WarnToSceneWaitForOff2Min = 15,
    WarnToSceneWaitForOff5Min = 16,
    WarnToSceneWaitForOff10Min = 17,
    WarnToSceneWaitForMin1Min = 18,
    WarnToSceneWaitForMin2Min = 19,
    WarnToSceneWaitForMin5Min = 20,
    WarnToSceneWaitForMin10Min = 21,
    Off = 22
  }

  // The values below are stated nowhere in the code: they are numbered in the order the sensor
  // profile editor lists them.

  /// <summary>
  /// What a sensor does when an on command is received from a switch.
  /// </summary>
  public enum EOnAction
  {
    On = 0,
    OnAllTargets = 1,
    None = 2
  }

  /// <summary>
  /// What a sensor does when an off command is received from a switch: turn off with its PIR
  /// disabled, stay on for the override time, or turn off and enable the PIR after a delay.
  /// </summary>
  public enum EOffAction
  {
    Off = 0,
    Stay = 1,
    Enable0 = 2,
    Enable20 = 3,
    Enable40 = 4,
    Enable1 = 5,
    Enable3 = 6,
    Enable5 = 7,
    Enable10 = 8
  }

  /// <summary>
  /// How a sensor works with the other sensors on its targets (ECDSensor.PermissionMode).
  /// </summary>
  public enum EPermissionMode : short
  {
    CollaborativeDimming = 0,
    CollaborativeNonDimming = 1,
    Standalone = 2
  }

  // The three values below are stated nowhere in the code. When a profile's detection mode turns
  // to one that uses the PIR, the sensor settings screen forces the PIR settings onto it: these
  // are the PIR sensor's factory settings (ECDSensorPIRV514Blueprint: Mode 2 without motion-on,
  // that is absence detection; OffMode 18; OnMode 1).

  /// <summary>
  /// The detection mode (ECDSensorProfile.DetectionMode) the PIR settings are forced on.
  /// </summary>
  public static class DetectionMode
  {
    public const int BothPIREnable = ECDSensorProfile.MODE_ABSENCE_DETECTION;
  }

  /// <summary>
  /// The off mode (ECDSensorProfile.OffMode) of the forced PIR settings.
  /// </summary>
  public static class OffMode
  {
    public const int SwitchOffAndPIREnable = 18;
  }

  /// <summary>
  /// The on mode (ECDSensorProfile.OnMode) of the forced PIR settings.
  /// </summary>
  public static class OnMode
  {
    public const int PIREnableOnlyAndSwitchOffOnPhotoSensorEnable = 1;
  }
}
