namespace Dali.LineControllerPrime
{
  using Lorsalix.App.Common;

  using Dali.Common;
  using Dali.Data;
  using Dali.Logic;
  using DrameDex;
  using Comms = RenleLio.Comms;

  /// <summary>
  /// Writes the stored configuration of one device of a controller to it, through the socket
  /// SyncItem opened: an ECG's settings and scenes (ECGManager) and its groups with the DALI
  /// commands; an ECD's groups with the same commands sent as enhanced commands (after ENABLE
  /// DEVICE TYPE 0xB5), and its switches' and sensors' settings (ECDSwitchManager,
  /// ECDSensorManager). A device that does not answer throws a DaliException.
  /// </summary>
  public class DeviceSyncManager
  {
    private ControllerInfo _Controller;
    private Comms _Comms;
    private DCBMPrime _Prime;
    private readonly ECGManager _ECGManager = new ECGManager();
    private readonly ECDSwitchManager _SwitchManager = new ECDSwitchManager();
    private readonly ECDSensorManager _SensorManager = new ECDSensorManager();

    public DeviceSyncManager()
    {
      CurrentProgressStatus = new ProgressStatus();
      _ECGManager.CurrentProgressStatus = CurrentProgressStatus;
      _SwitchManager.CurrentProgressStatus = CurrentProgressStatus;
      _SensorManager.CurrentProgressStatus = CurrentProgressStatus;
    }

    public IProgressStatus CurrentProgressStatus { get; protected set; }

    public void Initialise(ControllerInfo controller, DaliSocket socket)
    {
      _Controller = controller;
      _Comms = new Comms { m_DaliSkt = socket };
      _Prime = new DCBMPrime { DALISocket = socket };
      _ECGManager.UpdateSource(controller, DaliLine.LineA, _Comms);
      _SwitchManager.UpdateSource(controller, DaliLine.LineA, _Comms);
      _SensorManager.UpdateSource(controller, DaliLine.LineA, _Comms);
    }

    public void UpdateLine(DaliLine line)
    {
      _ECGManager.QueryHelper.UpdateLine(line);
    }

    /// <summary>
    /// Stops the controller acting on the devices of the current line while they are written.
    /// </summary>
    public void Inhibit()
    {
      _Prime.DCBN_Inhibit(_Controller);
    }

    public void InhibitReset()
    {
      _Prime.DCBN_ResetInhibit(_Controller);
    }

    public bool Sync(Point device, bool isEcg)
    {
      _ECGManager.QueryHelper.UpdateLine(device.LineType);
      return isEcg ? SyncECG(device) : SyncECD(device);
    }

    /// <summary>
    /// The stored ECGSettings (none stored: none written), then the groups.
    /// </summary>
    protected bool SyncECG(Point device)
    {
      byte address = (byte)device.Address;
      byte[] data;
      if (_ECGManager.QueryHelper.QueryBallast(address, out data) != DaliQueryResult.Ok)
      {
        throw new DaliException(string.Format("Failed to sync '{0}': device not found.", device.Code), true);
      }

      var settings = ECGSettings.FindByPointId(device.PointId);
      if (settings != null)
      {
        CurrentProgressStatus.Status = "Writing settings and scenes..";
        if (!_ECGManager.Write(device, settings.Extract()))
        {
          return false;
        }
      }

      CurrentProgressStatus.Status = "Writing groups..";
      for (int group = 0; group < 16; group++)
      {
        _ECGManager.QueryHelper.Send((byte)AddressType.SingleShortAddress, address, false, GroupCommand(device, group), false);
      }
      return true;
    }

    /// <summary>
    /// The groups, each as an enhanced command to the device, then the stored switches and
    /// sensors.
    /// </summary>
    protected bool SyncECD(Point device)
    {
      byte address = (byte)device.Address;
      if (!_Comms.QueryAddressEnhanced(address))
      {
        throw new DaliException(string.Format("Failed to sync '{0}': device not found.", device.Code), true);
      }

      CurrentProgressStatus.Status = "Writing groups..";
      for (int group = 0; group < 16; group++)
      {
        byte[] data;
        _Comms.m_DaliSkt.DaliSend(DaliSocket.AT_COMMAND, Comms.CMD_ENABLE_DEVICE_TYPE, true, Comms.ENHANCED_DEVICE_TYPE, out data);
        _Comms.m_DaliSkt.DaliSendEx(DaliSocket.AT_BALLAST, address, false, GroupCommand(device, group), false, out data);
      }

      return _SwitchManager.Write(device, null) && _SensorManager.Write(device, null);
    }

    private static byte GroupCommand(Point device, int group)
    {
      bool member = (device.Groups & (1 << group)) != 0;
      return (byte)((member ? DaliSocket.CMD_ADD_TO_GROUP0 : DaliSocket.CMD_REMOVE_FROM_GROUP0) + group);
    }
  }
}
