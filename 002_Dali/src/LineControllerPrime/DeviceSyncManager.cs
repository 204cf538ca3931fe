namespace Dali.LineControllerPrime
{
  using System.Threading;

  using Lorsalix.App.Common;

  using Dali.Common;
  using Dali.Data;
  using DrameDex;
  using Comms = RenleLio.Comms;

  /// <summary>
  /// Writes the stored configuration of one device of a controller to it, through the socket
  /// SyncItem opened: an ECG's settings, scenes and groups with the DALI configuration commands,
  /// an ECD's groups with the same commands sent as enhanced commands (after ENABLE DEVICE TYPE
  /// 0xB5). A device that does not answer throws a DaliException.
  /// </summary>
  public class DeviceSyncManager
  {
    private ControllerInfo _Controller;
    private Comms _Comms;
    private DaliQueryHelper _QueryHelper;
    private DCBMPrime _Prime;

    public DeviceSyncManager()
    {
      CurrentProgressStatus = new ProgressStatus();
    }

    public IProgressStatus CurrentProgressStatus { get; protected set; }

    public void Initialise(ControllerInfo controller, DaliSocket socket)
    {
      _Controller = controller;
      _Comms = new Comms { m_DaliSkt = socket };
      _QueryHelper = new DaliQueryHelper(_Comms);
      _Prime = new DCBMPrime { DALISocket = socket };
    }

    public void UpdateLine(DaliLine line)
    {
      _QueryHelper.UpdateLine(line);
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
      _QueryHelper.UpdateLine(device.LineType);
      return isEcg ? SyncECG(device) : SyncECD(device);
    }

    /// <summary>
    /// The stored ECGSettings (none stored: none written), in ECGManager's order, then the groups.
    /// </summary>
    protected bool SyncECG(Point device)
    {
      byte address = (byte)device.Address;
      byte[] data;
      if (_QueryHelper.QueryBallast(address, out data) != DaliQueryResult.Ok)
      {
        throw new DaliException(string.Format("Failed to sync '{0}': device not found.", device.Code), true);
      }

      var settings = ECGSettings.FindByPointId(device.PointId);
      if (settings != null)
      {
        CurrentProgressStatus.Status = "Writing settings..";
        var ballast = settings.Extract();
        StoreConfiguration(address, TerminalAction.FadeTime, ballast.FadeTime);
        StoreConfiguration(address, TerminalAction.FadeRate, ballast.FadeRate);
        StoreConfiguration(address, TerminalAction.SystemFailureLevel, ballast.SystemFail.Value);
        StoreConfiguration(address, TerminalAction.PowerOnLevel, ballast.PowerOnLevel.Value);
        StoreConfiguration(address, TerminalAction.MaximumLevel, ballast.Maximum.Value);
        StoreConfiguration(address, TerminalAction.MinimumLevel, ballast.Minimum.Value);

        CurrentProgressStatus.Status = "Writing scenes..";
        for (int i = 0; i < 16; i++)
        {
          StoreConfiguration(address, TerminalAction.SceneLevels + i, ballast.Scenes[i].Value);
        }
      }

      CurrentProgressStatus.Status = "Writing groups..";
      for (int group = 0; group < 16; group++)
      {
        _QueryHelper.Send((byte)AddressType.SingleShortAddress, address, false, GroupCommand(device, group), false);
      }
      return true;
    }

    /// <summary>
    /// The device's groups, each as an enhanced command to the device.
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
      return true;
    }

    private static byte GroupCommand(Point device, int group)
    {
      bool member = (device.Groups & (1 << group)) != 0;
      return (byte)((member ? DaliSocket.CMD_ADD_TO_GROUP0 : DaliSocket.CMD_REMOVE_FROM_GROUP0) + group);
    }

    /// <summary>
    /// The value goes to the data register (special command 0xA3), then the configuration command
    /// to the device stores it, as ECGManager.StoreConfiguration sends them.
    /// </summary>
    private void StoreConfiguration(byte address, TerminalAction command, byte value)
    {
      _QueryHelper.Send((byte)DaliAddressType.Special, DaliSocket.CMD_DATA_TRANSFER_REGISTER, true, value, false);
      _QueryHelper.Send((byte)AddressType.SingleShortAddress, address, false, (byte)command, false);
      Thread.Sleep(10);
    }
  }
}
