namespace Dali.Common
{
  using System;
  using System.IO;
  using System.Linq;

  using DrameDex;
  using Lorsalix.App.Common;

  using Dali.Data;
  using Dali.LineControllerPrime;

  /// <summary>
  /// A line controller in the firmware upgrade queue. Upgrade sends the firmware file to the
  /// controller through its DaliSocket; Status and the flags beside it follow the upgrade.
  /// </summary>
  public class ControllerUpgrade : BasePropertyAwareObject, IUpgradableObject
  {
    /// <summary>
    /// The code gives no format for the firmware transfer, so it uses the simplest frame the
    /// request framing of DaliSocket allows: "$" ID(000) CMD LEN(3 decimal) BODY "00*", where
    /// BODY is the byte offset of the chunk (6 hex digits) followed by up to FirmwareChunkSize
    /// bytes of the file as hex digits (binary bytes could hold the '*' that ends a frame). A
    /// frame with no bytes after the offset ends the image. The controller acknowledges each
    /// frame with one reply.
    /// </summary>
    public const int FirmwareCommand = 250;

    public const int FirmwareChunkSize = 256;

    private string _NewFirmwareRev;
    private string _FirmwareFileName;
    private UpgradeStatus _Status;
    private string _StatusText;

    public ControllerUpgrade(ControllerInfo controller)
    {
      Data = controller;
      AddedOn = DateTime.Now;
      UpdateStatus(UpgradeStatus.Queued, "Queued");
    }

    public ControllerInfo Data { get; private set; }

    public string Name
    {
      get { return Data.IdentificationId; }
    }

    public string OldFirmwareRev
    {
      get { return Data.Version.ToString(); }
    }

    public string NewFirmwareRev
    {
      get { return _NewFirmwareRev; }
      set
      {
        if (_NewFirmwareRev != value)
        {
          _NewFirmwareRev = value;
          SendPropertyChanged(() => NewFirmwareRev);
        }
      }
    }

    public string FirmwareFileName
    {
      get { return _FirmwareFileName; }
      set
      {
        if (_FirmwareFileName != value)
        {
          _FirmwareFileName = value;
          SendPropertyChanged(() => FirmwareFileName);
        }
      }
    }

    public bool IsProgressing
    {
      get { return _Status == UpgradeStatus.InProgress; }
    }

    public bool Failed
    {
      get { return _Status == UpgradeStatus.Failed; }
    }

    public bool Completed
    {
      get { return _Status == UpgradeStatus.Completed; }
    }

    /// <summary>
    /// Only an upgrade that has not started yet can be cancelled.
    /// </summary>
    public bool IsCancellable
    {
      get { return _Status == UpgradeStatus.Queued; }
    }

    public DateTime AddedOn { get; private set; }

    public UpgradeStatus Status
    {
      get { return _Status; }
    }

    public string StatusText
    {
      get { return _StatusText; }
    }

    /// <summary>
    /// Sends the firmware file to the controller and reads the version it then reports. A missing
    /// file, a controller that cannot be reached or a frame left unanswered fails the upgrade,
    /// with the reason in StatusText.
    /// </summary>
    public UpgradeStatus Upgrade()
    {
      UpdateStatus(UpgradeStatus.InProgress, "Reading firmware file..");
      if (string.IsNullOrEmpty(FirmwareFileName) || !File.Exists(FirmwareFileName))
      {
        return UpdateStatus(UpgradeStatus.Failed, string.Format("Firmware file '{0}' not found.", FirmwareFileName));
      }

      DaliSocket socket = null;
      try
      {
        byte[] image = File.ReadAllBytes(FirmwareFileName);

        // As SyncItem.Connect: through the comms service (and its licence restriction) when
        // there is one, otherwise a socket of its own.
        socket = new DaliSocket { IPAddress = Data.IPAddress };
        var commService = DaliCommServiceHelper.DefaultService;
        if (commService != null ? !commService.GetOpenedSocket(Data.ControllerId, out socket) : !socket.Open())
        {
          return UpdateStatus(UpgradeStatus.Failed, string.Format("Unable to connect to controller at {0}.", Data.IPAddress));
        }

        // The last frame, at the image's length, carries no bytes and ends the image.
        for (int offset = 0; ; offset = Math.Min(offset + FirmwareChunkSize, image.Length))
        {
          UpdateStatus(UpgradeStatus.InProgress, string.Format("Sending firmware.. {0}%", image.Length == 0 ? 100 : offset * 100 / image.Length));
          if (!socket.SendMsg(FirmwareFrame(image, offset)))
          {
            return UpdateStatus(UpgradeStatus.Failed, string.Format("Controller at {0} did not answer.", Data.IPAddress));
          }
          if (offset == image.Length)
          {
            break;
          }
        }

        string model, version;
        byte flag;
        if (socket.SystemCmd_Version(Data.ControllerId, out model, out version, out flag))
        {
          NewFirmwareRev = version.Trim();
        }
        return UpdateStatus(UpgradeStatus.Completed, "Completed");
      }
      catch (Exception ex)
      {
        DaliLogger.Error(string.Format("Firmware upgrade of {0} failed.", Name), ex);
        return UpdateStatus(UpgradeStatus.Failed, ex.Message);
      }
      finally
      {
        if (socket != null)
        {
          socket.Close();
        }
      }
    }

    /// <summary>
    /// The firmware frame (see FirmwareCommand) for the chunk of image at offset.
    /// </summary>
    private static string FirmwareFrame(byte[] image, int offset)
    {
      string body = offset.ToString("X6") + string.Concat(image.Skip(offset).Take(FirmwareChunkSize).Select(b => b.ToString("X2")));
      return DCBMPrime.Frame(FirmwareCommand, body);
    }

    private UpgradeStatus UpdateStatus(UpgradeStatus status, string text)
    {
      _StatusText = text;
      SendPropertyChanged(() => StatusText);
      if (_Status != status)
      {
        _Status = status;
        SendPropertyChanged(() => Status);
        SendPropertyChanged(() => IsProgressing);
        SendPropertyChanged(() => Completed);
        SendPropertyChanged(() => Failed);
        SendPropertyChanged(() => IsCancellable);
      }
      return status;
    }
  }
}
