/*
 * Declares an item in a firmware upgrade that raises property changes. It exposes a name, old and
 * new revisions, a firmware file, progress and outcome flags, cancellability, the time it was
 * added, a status and a status text.
 */
namespace Dali.Common
{
  using System;
  using System.ComponentModel;

  using Lorsalix.App.Common;

  public interface IUpgradableObject : INotifyPropertyChanged
  {
    string Name { get; }

    string OldFirmwareRev { get; }

    string NewFirmwareRev { get; set; }

    string FirmwareFileName { get; set; }

    bool IsProgressing { get; }

    bool Failed { get; }

    bool Completed { get; }

    bool IsCancellable { get; }

    DateTime AddedOn { get; }

    UpgradeStatus Status { get; }

    string StatusText { get; }
  }
}
