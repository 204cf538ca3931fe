namespace Dali.LineControllerPrime
{
  using System.Collections.Generic;

  using NLog;

  using Dali.Common;

  public delegate void SyncQueuedHandler(int siteId, int controllerId);
  public delegate void SyncStartedHandler(int siteId, int controllerId);
  /// <summary>
  /// errorDetails gives each failure and goes with success false.
  /// </summary>
  public delegate void SyncCompletedHandler(int siteId, int controllerId, bool success, string message, IList<SyncErrorInfo> errorDetails);
}
