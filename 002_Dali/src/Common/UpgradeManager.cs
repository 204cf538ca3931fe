namespace Dali.Common
{
  using System;

  using Lorsalix.App.Common;

  using Dali.Common.Async;

  /// <summary>
  /// Runs the firmware upgrades of one upgrade queue, one at a time, each on a worker.
  /// </summary>
  public class UpgradeManager
  {
    private readonly object _SyncRoot = new object();

    private ControllerUpgrade _Running;

    /// <summary>
    /// Starts the upgrade of obj on a worker through a ControllerFirmwareUpgradeContext, unless
    /// obj is no queued controller upgrade or another upgrade of this manager is still running;
    /// obj then stays queued for a later call. When the upgrade ends, callback gets the
    /// IAsyncResult whose AsyncState is the context; EndInvoke on the context's Delegate gives
    /// the outcome.
    /// </summary>
    /// <returns>Whether the upgrade was started.</returns>
    public bool TryUpgrade(IUpgradableObject obj, AsyncCallback callback)
    {
      var controller = obj as ControllerUpgrade;
      lock (_SyncRoot)
      {
        if (controller == null || !controller.IsCancellable || _Running != null)
        {
          return false;
        }
        _Running = controller;
      }

      var context = new ControllerFirmwareUpgradeContext
      {
        ControllerToUpgrade = controller,
        Delegate = Upgrade
      };
      context.Delegate.BeginInvoke(controller, ar =>
      {
        // Freed before the callback, so the callback can start the next upgrade.
        lock (_SyncRoot)
        {
          _Running = null;
        }
        if (callback != null)
        {
          callback(ar);
        }
      }, context);
      return true;
    }

    private static UpgradeStatus Upgrade(ControllerUpgrade controller)
    {
      return controller.Upgrade();
    }
  }
}
