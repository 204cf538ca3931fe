namespace Dali.Data
{
  using System;

  using Lorsalix.App.Common;

  public interface ISyncable
  {
    /// <summary>
    /// Null means the object has never been synced.
    /// </summary>
    DateTime? LastSynced { get; set; }

    SyncSource LastUpdateSource { get; set; }
  }
}
