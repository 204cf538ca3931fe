/*
 * Declares the contract for a communication service keyed by controller id. It covers choosing a
 * controller, synchronously or through an IAsyncResult, and opening, finding and closing sockets.
 * It also covers updating, removing or clearing controller entries, and raising
 * CommunicationAttemptFinished with a CommunicationStatusInfo. Through ILicenseRestrictionSupport
 * it also holds a license manager.
 */
namespace Dali.Common
{
  using System;

  using Lorsalix.App.Common;

  using DrameDex;

  using Dali.LineControllerPrime;

  /// <summary>
  /// Notification for communication attempt has finished and direct user's attention.
  /// </summary>
  public delegate void CommunicationAttemptFinishedHandler(CommunicationStatusInfo status);

  public interface IDaliCommService : ILicenseRestrictionSupport
  {
    DCBMPrime Gateway { get; }

    DateTime LastKnownControllerDate { get; }

    event CommunicationAttemptFinishedHandler CommunicationAttemptFinished;

    IAsyncResult BeginUseController(int controllerId);

    bool ChangeController(int controllerId);

    CommunicationStatusInfo UseController(int controllerId);

    CommunicationStatus TryOpen(DaliSocket socket);

    bool GetOpenedSocket(int controllerId, out DaliSocket openedSocket);

    /// <summary>
    /// The deactivate argument defaults to false, so callers that pass only an id keep the default.
    /// </summary>
    void Close(int controllerId, bool deactivate = false);

    void Close();

    void Refresh();

    void UpdateControllerInfo(int originalControllerId, int newControllerId, string ipAddress);

    void RemoveController(int controllerId);

    void RemoveAll();

    bool EnsureDuplexConnection(DaliSocket socket);
  }
}
