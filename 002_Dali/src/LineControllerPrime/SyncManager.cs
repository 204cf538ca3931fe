namespace Dali.LineControllerPrime
{
  using System.Collections.Generic;
  using System.Threading;

  using NLog;

  using Lorsalix.App.Common;

  using Dali.Common;
  using Dali.Common.License;

  public delegate void SyncQueuedHandler(int siteId, int controllerId);
  public delegate void SyncStartedHandler(int siteId, int controllerId);
  /// <summary>
  /// errorDetails gives each failure and goes with success false.
  /// </summary>
  public delegate void SyncCompletedHandler(int siteId, int controllerId, bool success, string message, IList<SyncErrorInfo> errorDetails);

  /// <summary>
  /// Syncs the controllers handed to Sync, one at a time in the order given, each through a
  /// SyncItem on a worker thread. A controller the licence restriction refuses is not synced: it
  /// completes unsuccessfully with the reason.
  /// </summary>
  public class SyncManager : ILicenseRestrictionSupport
  {
    private readonly object _SyncRoot = new object();

    private readonly Queue<ControllerSyncInfo> _Queue = new Queue<ControllerSyncInfo>();

    private bool _IsSyncing;

    private ILicenseManager _LicenseRestriction;

    public event SyncQueuedHandler SyncQueued;
    public event SyncStartedHandler SyncStarted;
    public event SyncCompletedHandler SyncCompleted;

    public SyncManager()
    {
      CurrentProgressStatus = new ProgressStatus { TaskTitle = "Sync Controller" };
    }

    /// <summary>
    /// The progress of the sync running, from its SyncStarted on.
    /// </summary>
    public IProgressStatus CurrentProgressStatus { get; protected set; }

    public bool IsSyncing
    {
      get
      {
        lock (_SyncRoot)
        {
          return _IsSyncing;
        }
      }
    }

    public ILicenseManager LicenseRestriction
    {
      get { return _LicenseRestriction; }
    }

    public void UpdateLicenseRestriction(ILicenseManager licenseRestriction)
    {
      _LicenseRestriction = licenseRestriction;
    }

    public void Sync(ControllerSyncInfo info)
    {
      lock (_SyncRoot)
      {
        _Queue.Enqueue(info);
      }

      var handler = SyncQueued;
      if (handler != null)
      {
        handler(info.Controller.SiteId, info.Controller.ControllerId);
      }

      StartNext();
    }

    private void StartNext()
    {
      ControllerSyncInfo next;
      lock (_SyncRoot)
      {
        if (_IsSyncing || _Queue.Count == 0)
        {
          return;
        }
        next = _Queue.Dequeue();
        _IsSyncing = true;
      }

      new Thread(() => Run(next)) { IsBackground = true, Name = "Sync" }.Start();
    }

    private void Run(ControllerSyncInfo info)
    {
      var controller = info.Controller;
      var licence = _LicenseRestriction;
      if (licence != null && !licence.CheckLicense(controller.ControllerId))
      {
        DaliLogger.Warn(string.Format("CTRL:{0} is not synced: it is not licensed.", controller.ControllerId));
        OnSyncCompleted(controller.SiteId, controller.ControllerId, false,
          string.Format("CTRL:{0} is not licensed ({1}).", controller.ControllerId, licence.RetrieveLicenseInfo()), new List<SyncErrorInfo>());
        return;
      }

      var item = new SyncItem();
      item.SyncCompleted += OnSyncCompleted;
      CurrentProgressStatus = item.CurrentProgressStatus;

      var handler = SyncStarted;
      if (handler != null)
      {
        handler(controller.SiteId, controller.ControllerId);
      }

      item.Start(controller, info.IncludeController, info.IncludeECG, info.IncludeECD, info.IncludeControllerLocation,
        info.IncludeDeviceType, info.LinesIncluded);
    }

    /// <summary>
    /// The manager is free again before its listeners hear of the completion, so a listener may
    /// hand it the next controller.
    /// </summary>
    private void OnSyncCompleted(int siteId, int controllerId, bool success, string message, IList<SyncErrorInfo> errorDetails)
    {
      lock (_SyncRoot)
      {
        _IsSyncing = false;
      }

      var handler = SyncCompleted;
      if (handler != null)
      {
        handler(siteId, controllerId, success, message, errorDetails);
      }

      StartNext();
    }
  }
}
