namespace Dali.Data
{
  using System.Data.Linq.Mapping;

  using NLog;
  using AutoMapper;

  using Lorsalix.App.Common;

  using Dali.Common;
  using RenleLio;

  /// <summary>
  /// Controller Information
  /// </summary>
  public enum ControllerInfoMode
  {
    /// <summary>
    /// Run is 0, so it is the default.
    /// </summary>
    Run,
    Stop
  }

  public enum ControllerInfoBroadcastStatus
  {
    /// <summary>
    /// On is 0, so it is the default.
    /// </summary>
    On,
    Off,
    Repeat
  }

  public enum ControllerInfoTraceStatus
  {
    On,
    Off
  }
}
