/*
 * Declares per-controller availability: reading a status, trying a lock that reports the final
 * status, and unlocking.
 */
namespace Dali.Common
{
  using Lorsalix.App.Common;

  using Dali.Data;

  public interface IControllerAvailabilityManager
  {
    ControllerAvailability GetStatus(ControllerInfo controller);

    bool TryLock(ControllerInfo controller, ControllerAvailability status, out ControllerAvailability finalStatus);

    void Unlock(ControllerInfo controller);
  }
}
