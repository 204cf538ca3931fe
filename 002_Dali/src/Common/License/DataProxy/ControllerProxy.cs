namespace Dali.Common.License.DataProxy
{
  using System.Collections.Generic;
  using System.Linq;

  using Dali.Data;

  /// <summary>
  /// The controllers of the database, each list passed through the licence filter before it is
  /// handed out. The counts are those of the database, unfiltered.
  /// </summary>
  public class ControllerProxy : IControllerProxy
  {
    public ILicenseDataProxyFilter<ControllerInfo> ProxyFilter { get; private set; }

    public void SetupFilter(ILicenseDataProxyFilter<ControllerInfo> proxyFilter)
    {
      ProxyFilter = proxyFilter;
    }

    public int CurrentControllerCount
    {
      get { return ControllerInfo.FindAll().Count; }
    }

    public int CurrentOnlineControllerCount
    {
      get { return ControllerInfo.FindAll().Count(ctrl => !ctrl.IsOffline); }
    }

    public IList<ControllerInfo> FindAll(bool isStrict)
    {
      return ProxyFilter.Filter(ControllerInfo.FindAll(), isStrict);
    }

    public IList<ControllerInfo> FindBySite(int siteId, bool isStrict)
    {
      return ProxyFilter.Filter(ControllerInfo.FindBySite(siteId), isStrict);
    }

    /// <summary>
    /// The level is the stored BuildingLevel (the building level plus 20).
    /// </summary>
    public IList<ControllerInfo> FindByLevel(int level, bool isStrict)
    {
      return ProxyFilter.Filter(ControllerInfo.FindAll().Where(ctrl => ctrl.BuildingLevel == level).ToList(), isStrict);
    }

    /// <summary>
    /// A stored level is never below 0, so a negative level (such as the filter's -21 for all
    /// levels) matches the address on every level.
    /// </summary>
    public IList<ControllerInfo> FindByAddress(int buildingLevel, string address, bool isStrict)
    {
      return ProxyFilter.Filter(ControllerInfo.FindAll().Where(ctrl => ctrl.Address == address && (buildingLevel < 0 || ctrl.BuildingLevel == buildingLevel)).ToList(), isStrict);
    }

    /// <summary>
    /// The controller as the filter leaves it among all the controllers, so that a filter keeping
    /// the first controllers decides by the controller's place among them; null when filtered out.
    /// </summary>
    public ControllerInfo FindByControllerId(int controllerId, bool isStrict)
    {
      return FindAll(isStrict).FirstOrDefault(ctrl => ctrl.ControllerId == controllerId);
    }
  }
}
