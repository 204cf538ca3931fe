namespace Dali.Common
{
  using System.Collections.Generic;

  using Dali.Data;

  /// <summary>
  /// What a controller is taken for: a controller is synced or upgraded, never both at once.
  /// </summary>
  public enum ControllerAvailability
  {
    Available,
    Sync,
    UpgradeMode,
    Syncing = Sync,
    Upgradating = UpgradeMode
  }

  /// <summary>
  /// Keeps one lock per controller (site and controller id), so a controller queued for a sync is
  /// not queued for an upgrade or another sync until it is unlocked.
  /// </summary>
  public class ControllerAvailabilityManager : IControllerAvailabilityManager
  {
    private readonly Dictionary<string, ControllerAvailability> _Locks = new Dictionary<string, ControllerAvailability>();

    public ControllerAvailability GetStatus(ControllerInfo controller)
    {
      lock (_Locks)
      {
        ControllerAvailability status;
        return _Locks.TryGetValue(Key(controller), out status) ? status : ControllerAvailability.Available;
      }
    }

    public bool TryLock(ControllerInfo controller, ControllerAvailability status, out ControllerAvailability finalStatus)
    {
      lock (_Locks)
      {
        var key = Key(controller);
        if (_Locks.TryGetValue(key, out finalStatus))
        {
          return false;
        }
        _Locks[key] = finalStatus = status;
        return true;
      }
    }

    public void Unlock(ControllerInfo controller)
    {
      lock (_Locks)
      {
        _Locks.Remove(Key(controller));
      }
    }

    private static string Key(ControllerInfo controller)
    {
      return controller.SiteId + ":" + controller.ControllerId;
    }
  }
}
