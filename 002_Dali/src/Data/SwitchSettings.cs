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
}
