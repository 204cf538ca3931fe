/*
 * Declares callbacks for a discovered controller and for discovery completing with a success flag
 * and an error message.
 */
namespace Dali.Logic
{
  using System.Net.Sockets;

  using NLog;

  using Dali.Data;
  using Dali.Common;

  public delegate void ControllerDiscoveredHandler(ControllerInfo controller);
  public delegate void DiscoveryCompleteHandler(bool success, string errorMessage);
}
