namespace Dali.Data
{
  using System;

  using Lorsalix.App.Common;

  /// <summary>
  /// Where an object's data last came from. Software is 0, so it is the default.
  /// </summary>
  public enum SyncSource
  {
    Software,
    Device,
    Database
  }

  public interface ISyncable
  {
    /// <summary>
    /// Null means the object has never been synced.
    /// </summary>
    DateTime? LastSynced { get; set; }

    SyncSource LastUpdateSource { get; set; }
  }
}
