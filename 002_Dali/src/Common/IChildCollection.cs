/*
 * Declares the contract for a parent's editable child collection. It exposes a dirty flag with
 * Sync and CancelChanges. The generic form adds the observable children and the added and deleted
 * lists.
 */
namespace Dali.Common
{
  using System.Collections.Generic;
  using System.ComponentModel;

  using Lorsalix.App.Common;

  public interface IChildCollection
  {
    bool IsDirty { get; }

    bool Sync();

    bool CancelChanges();
  }

  public interface IChildCollection<P, C> : IChildCollection
    where P : INotifyPropertyChanged, IData
    where C : INotifyPropertyChanged, IData
  {
    AsyncObservableCollection<C> Children { get; }

    IList<C> ChildrenAdded { get; }

    IList<C> ChildrenDeleted { get; }
  }
}
