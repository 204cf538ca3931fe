/*
 * Declares a cache entry with a last-update time, an expiry check and an update method, along with
 * callback delegates.
 */
namespace Dali.Jobs.Cache
{
  using System;
  
  using NLog;

  public delegate void UpdateCacheDelegate();
  public delegate void DataReadyDelegate(object data);
  public interface ICacheableProperty
  {
    DateTime LastUpdateTime { get; set; }

    bool IsExpired { get; }
    void Update();
  }
}
