namespace Dali.Common.License.DataProxy
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Dali.Data;

  /// <summary>
  /// Customised DataProxy to enable a filter behaviour so the host data is filtered before passing to UI level.
  /// </summary>
  /// <typeparam name="T">Type of data host in DataProxy</typeparam>
  public interface IDataProxy<T>
    where T : IData, new()
  {
    /// <summary>
    /// Current DataProxy filter
    /// </summary>
    ILicenseDataProxyFilter<T> ProxyFilter { get; }

    /// <summary>
    /// Setup for this DataProxy's filter to the Filter being passed to this method.
    /// </summary>
    /// <param name="proxyFilter"></param>
    void SetupFilter(ILicenseDataProxyFilter<T> proxyFilter);
  }

  /// <summary>
  /// Filter functionality to prevent the repository give data out of significances to the UI.
  /// For example, there're 40 controllers in a site, but license only allows 20 controllers to be working with
  /// Filter class prevent the rest of 20 controllers to be shown on screen.
  /// </summary>
  /// <typeparam name="T">Type of the data it filters</typeparam>
  public interface ILicenseDataProxyFilter<T>
    where T : IData, new()
  {
    /// <summary>
    /// Simplest form of original data filtering. The other similar methods in sub intefaces should serve for specific data type.
    /// </summary>
    /// <param name="originalList">List of original data</param>
    /// <returns>Returns a filterd list of the orignal data provided</returns>
    IList<T> Filter(IList<T> originalList, bool isStrict);
  }

  /// <summary>
  /// Every Find method passes isStrict on to the license filter.
  /// </summary>
  public interface IControllerProxy : IDataProxy<ControllerInfo>
  {
    /// <summary>
    /// Current count of controllers read from database proxy
    /// </summary>
    int CurrentControllerCount { get; }

    /// <summary>
    /// Current count of online controllers read from database proxy (where diagnostic status does not equal 'offline')
    /// </summary>
    int CurrentOnlineControllerCount { get; }

    /// <summary>
    /// Find all matching controllers
    /// </summary>
    /// <returns>List of all controllers after filter applied</returns>
    IList<ControllerInfo> FindAll(bool isStrict);

    /// <summary>
    /// Find matching controllers by site
    /// </summary>
    /// <param name="siteId">Site ID</param>
    /// <returns>List of controllers in a give site after filter applied</returns>
    IList<ControllerInfo> FindBySite(int siteId, bool isStrict);

    /// <summary>
    /// Find matching controllers by level
    /// </summary>
    /// <param name="level">Level</param>
    /// <returns>List of controllers on a give level after filter applied</returns>
    IList<ControllerInfo> FindByLevel(int level, bool isStrict);

    /// <summary>
    /// Find matching controllers by address
    /// </summary>
    /// <returns>List of controllers in a give address (and level if provided) after filter applied</returns>
    IList<ControllerInfo> FindByAddress(int buildingLevel, string address, bool isStrict);

    /// <summary>
    /// Find matching controller by controller ID
    /// </summary>
    /// <returns>Controller of a give ID after filter applied</returns>
    ControllerInfo FindByControllerId(int controllerId, bool isStrict);
    
  }
}
