namespace Dali.Jobs.Cache
{
  public delegate void CacheUpdatedHandler(ICacheableObject cache);
  /// <summary>
  /// To enable a cacheable object for Dali Background, we update it thought cache update mechanism and customised setting.
  /// </summary>
  public interface ICacheableObject
  {
    /// <summary>
    /// Raised after the cached Instance has been refreshed.
    /// </summary>
    event CacheUpdatedHandler CacheUpdate;

    object Instance { get;}
  }
}
