namespace Dali.Common
{
  using Dali.Data;

  /// <summary>
  /// A device that failed during a controller sync, and why.
  /// </summary>
  public class SyncErrorInfo
  {
    public SyncErrorInfo(Point device, DaliException error)
    {
      Device = device;
      Error = error;
    }

    public Point Device { get; private set; }

    public DaliException Error { get; private set; }

    /// <summary>
    /// The device as the lists name it, e.g. PA05 or EB12.
    /// </summary>
    public string DeviceCode
    {
      get { return Device.Code; }
    }

    public string Message
    {
      get { return Error.Message; }
    }
  }
}
