/*
 * Declares callback signatures for a controller upgrade being queued and being completed, each
 * keyed by site and controller id.
 */
namespace Dali.Common
{
  using System.Collections.Concurrent;

  using NLog;

  using Dali.Data;
  using RenleLio;

  public delegate void ControllerUpgradeCompletedHandler(int siteId, int controllerId, bool success, string message);
  public delegate void ControllerUpgradeQueuedHandler(int siteId, int controllerId);
}
