/*
 * Finds each controller by id, applies the licence restriction when one is set, and only then gets
 * or creates its socket through GetSocket and opens it. UseController also hands the open socket
 * to the shared gateway, reads the controller's clock and raises CommunicationAttemptFinished with
 * the outcome. GetOpenedSocket opens the socket without touching the gateway. The close, refresh,
 * update and remove methods change the same socket table, so each access to it is made under
 * _SyncRoot.
 */
namespace Dali.Common
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System.Linq;

  using Lorsalix.App.Common;

  using DrameDex;

  using Dali.Common.License;
  using Dali.Data;
  using Dali.LineControllerPrime;

  /// <summary>
  /// Keeps one socket per controller id, opened at the controller's stored IP address, and points
  /// the gateway at the socket of the controller in use.
  /// </summary>
  [Export(typeof(IDaliCommService))]
  public class DaliCommService : IDaliCommService
  {
    /// <summary>
    /// Guards _Sockets and the gateway's socket. RemoveController and RemoveAll call Close while
    /// already holding it, which works because lock is re-entrant on the same thread.
    /// </summary>
    private readonly object _SyncRoot = new object();

    private readonly Dictionary<int, DaliSocket> _Sockets = new Dictionary<int, DaliSocket>();

    private readonly DCBMPrime _Gateway = new DCBMPrime();

    private ILicenseManager _LicenseRestriction;

    /// <summary>
    /// Stays DateTime.MinValue until a clock read through UseController returns a value.
    /// </summary>
    private DateTime _LastKnownControllerDate = DateTime.MinValue;

    public event CommunicationAttemptFinishedHandler CommunicationAttemptFinished;

    public DCBMPrime Gateway
    {
      get { return _Gateway; }
    }

    public DateTime LastKnownControllerDate
    {
      get { return _LastKnownControllerDate; }
    }

    public ILicenseManager LicenseRestriction
    {
      get { return _LicenseRestriction; }
    }

    public void UpdateLicenseRestriction(ILicenseManager licenseRestriction)
    {
      _LicenseRestriction = licenseRestriction;
    }

    public IAsyncResult BeginUseController(int controllerId)
    {
      var context = new CommunicationAttemptContext { Delegate = UseController, ControllerId = controllerId };
      // The context carries the delegate so EndUseController can call EndInvoke on the same
      // delegate that began the call.
      return context.Delegate.BeginInvoke(controllerId, EndUseController, context);
    }

    public bool ChangeController(int controllerId)
    {
      return UseController(controllerId).IsConnected;
    }

    /// <summary>
    /// Opens (or reuses) the controller's socket, points the gateway at it and reads the
    /// controller's clock; a controller the licence restriction refuses is not opened.
    /// </summary>
    public CommunicationStatusInfo UseController(int controllerId)
    {
      var status = new CommunicationStatusInfo();
      var controller = ControllerInfo.FindById(controllerId);
      if (controller == null)
      {
        status.UpdateStatus(CommunicationStatus.Offline);
      }
      else if (_LicenseRestriction != null && !_LicenseRestriction.CheckLicense(controllerId))
      {
        status.UpdateStatus(CommunicationStatus.Restricted);
      }
      else
      {
        lock (_SyncRoot)
        {
          var socket = GetSocket(controller);
          // An open socket is reused as it is; only a closed one is opened again.
          var result = socket.IsOpen() ? CommunicationStatus.Ready : TryOpen(socket);
          if (result == CommunicationStatus.Ready)
          {
            // The gateway gets the socket only once it is open, so a failed open leaves the
            // gateway on its previous socket.
            _Gateway.DALISocket = socket;
            var clock = _Gateway.DCBM_Read_Clock(controller);
            if (clock != null)
            {
              // A null clock read leaves the last known date unchanged.
              _LastKnownControllerDate = clock.ControllerTime;
            }
          }
          status.Update(socket, result);
        }
      }

      // The event is also raised for the Offline and Restricted outcomes, after the lock is
      // released. Copying the handler first keeps a handler removed between the null check and the
      // call from causing a null call.
      var handler = CommunicationAttemptFinished;
      if (handler != null)
      {
        handler(status);
      }
      return status;
    }

    public CommunicationStatus TryOpen(DaliSocket socket)
    {
      return socket.Open() ? CommunicationStatus.Ready : CommunicationStatus.Offline;
    }

    /// <summary>
    /// Opens (or reuses) the stored controller's socket; a controller the licence restriction
    /// refuses is not opened.
    /// </summary>
    public bool GetOpenedSocket(int controllerId, out DaliSocket openedSocket)
    {
      openedSocket = null;
      var controller = ControllerInfo.FindById(controllerId);
      // Unlike UseController, a missing or refused controller gives false with openedSocket null,
      // and no event is raised.
      if (controller == null || (_LicenseRestriction != null && !_LicenseRestriction.CheckLicense(controllerId)))
      {
        return false;
      }
      lock (_SyncRoot)
      {
        openedSocket = GetSocket(controller);
        return EnsureDuplexConnection(openedSocket);
      }
    }

    public void Close(int controllerId, bool deactivate = false)
    {
      lock (_SyncRoot)
      {
        DaliSocket socket;
        if (_Sockets.TryGetValue(controllerId, out socket))
        {
          socket.Close();
          // Without deactivate, or when another socket is in use, the gateway keeps whatever
          // socket it had, even this closed one.
          if (deactivate && _Gateway.DALISocket == socket)
          {
            _Gateway.DALISocket = null;
          }
        }
      }
    }

    public void Close()
    {
      lock (_SyncRoot)
      {
        foreach (var socket in _Sockets.Values)
        {
          socket.Close();
        }
      }
    }

    /// <summary>
    /// Opens again every socket that was closed.
    /// </summary>
    public void Refresh()
    {
      lock (_SyncRoot)
      {
        // A socket that fails to open stays closed; the result of TryOpen is not used.
        foreach (var socket in _Sockets.Values.Where(s => !s.IsOpen()))
        {
          TryOpen(socket);
        }
      }
    }

    public void UpdateControllerInfo(int originalControllerId, int newControllerId, string ipAddress)
    {
      lock (_SyncRoot)
      {
        DaliSocket socket;
        if (!_Sockets.TryGetValue(originalControllerId, out socket))
        {
          return;
        }
        // The socket moves to the new id, replacing any socket already kept under it. Only a
        // changed IP address closes and reopens the socket.
        _Sockets.Remove(originalControllerId);
        _Sockets[newControllerId] = socket;
        socket.ControllerId = newControllerId;
        if (socket.IPAddress != ipAddress)
        {
          socket.Close();
          socket.IPAddress = ipAddress;
          TryOpen(socket);
        }
      }
    }

    public void RemoveController(int controllerId)
    {
      lock (_SyncRoot)
      {
        // Close is called with deactivate so the gateway does not keep the removed controller's
        // socket.
        Close(controllerId, true);
        _Sockets.Remove(controllerId);
      }
    }

    public void RemoveAll()
    {
      lock (_SyncRoot)
      {
        Close();
        _Sockets.Clear();
        // Close() alone leaves the gateway's socket in place, so it is cleared here.
        _Gateway.DALISocket = null;
      }
    }

    public bool EnsureDuplexConnection(DaliSocket socket)
    {
      // An open socket counts as connected without being opened again.
      return socket.IsOpen() || TryOpen(socket) == CommunicationStatus.Ready;
    }

    private DaliSocket GetSocket(ControllerInfo controller)
    {
      DaliSocket socket;
      if (!_Sockets.TryGetValue(controller.ControllerId, out socket))
      {
        socket = new DaliSocket { IPAddress = controller.IPAddress, ControllerId = controller.ControllerId };
        _Sockets[controller.ControllerId] = socket;
      }
      else if (socket.IPAddress != controller.IPAddress)
      {
        // The socket is left closed at its new address. UseController then finds IsOpen false and
        // calls TryOpen, and GetOpenedSocket opens it through EnsureDuplexConnection.
        socket.Close();
        socket.IPAddress = controller.IPAddress;
      }
      return socket;
    }

    private static void EndUseController(IAsyncResult result)
    {
      var context = (CommunicationAttemptContext)result.AsyncState;
      // The status returned by UseController is discarded here; callers get it through
      // CommunicationAttemptFinished.
      context.Delegate.EndInvoke(result);
    }
  }
}
