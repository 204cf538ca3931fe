/*
 * Tracks edits to an observable list of child records that belong to one parent record, and later
 * writes only the net changes to the database. Callers edit the Children collection. Its change
 * events feed Add and Remove, which keep a pending-insert list and a pending-delete list, both
 * measured against the list last saved. Sync passes those lists to two delegates and then takes
 * the current children as the new saved state. CancelChanges instead rebuilds Children from that
 * saved state. The static Create overloads supply the delegates for each kind of link table.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using Dali.Data;
using Lorsalix.App.Common;
using System.Collections.Specialized;

namespace Dali.Common
{
	/// <summary>
	/// Both type arguments must be reference types that raise property change notices and implement
	/// IData. The constructor is protected; in this class the Create overloads are the callers that
	/// also set the database delegates.
	/// </summary>
	public class ChildCollection<P, C> : IChildCollection<P, C>, IChildCollection
		where P : class, INotifyPropertyChanged, IData
		where C : class, INotifyPropertyChanged, IData
	{
    /// <summary>
    /// Guards the pending add and delete lists during tracking, Sync and CancelChanges. Monitor
    /// locks are re-entrant, so a handler that runs on the same thread while CancelChanges holds
    /// the lock can take it again.
    /// </summary>
    protected object SyncRoot = new object();
    /// <summary>
    /// The baseline that both pending lists are measured against, meaning the children as last
    /// loaded or synced. It starts as the caller's list reference, and Sync replaces it with a new
    /// list.
    /// </summary>
    protected IList<C> _OriginalChildrenList;
    protected AsyncObservableCollection<C> _Children;
    protected P _Parent;
    protected IList<C> _ChildrenAdded;//childern added and removed since last committed
    protected IList<C> _ChildrenDeleted;
    /// <summary>
    /// Set by the Create overloads. When one is null, Sync leaves the matching pending list
    /// untouched.
    /// </summary>
    protected Action<P, IList<C>> AddToDB;
    protected Action<P, IList<C>> DeleteFromDB;
    protected bool _IsDirty;

    protected ChildCollection(P parent, IList<C> children)
      : base() {
      _Parent = parent;
      _ChildrenAdded = new List<C>();
      _ChildrenDeleted = new List<C>();
      _OriginalChildrenList = children;
      _Children = new AsyncObservableCollection<C>(children);
      // The handler is attached only after the collection is filled, so the initial children never
      // count as additions and the collection starts clean.
      _Children.CollectionChanged += new NotifyCollectionChangedEventHandler(Children_CollectionChanged);
    }

    /// <summary>
    /// Any change marks the collection dirty. A Replace carries both NewItems and OldItems, so it
    /// is counted as an add and a remove. A Clear (Reset) carries neither, so it is compared
    /// against the saved state and the pending adds instead.
    /// </summary>
    protected void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      _IsDirty = true;
      if (e.Action == NotifyCollectionChangedAction.Reset)
        lock (SyncRoot) {
          // Drops pending adds that are no longer present, which after a Clear means all of them.
          // The next loop queues each baseline child for deletion unless it is already queued.
          foreach (var child in _ChildrenAdded.Where(c => !_Children.Contains(c)).ToList())
            _ChildrenAdded.Remove(child);
          foreach (var child in _OriginalChildrenList.Where(c => !_Children.Contains(c) && !_ChildrenDeleted.Contains(c)).ToList())
            _ChildrenDeleted.Add(child);
        }
      // Items are handled one at a time, and anything that is not a C is skipped. For a Replace,
      // the added item is processed before the removed one.
      if (e.NewItems != null)
        foreach (var item in e.NewItems) {
          var child = item as C;
          if (child != null)
            Add(child);
        }

      if (e.OldItems != null)
        foreach (var item in e.OldItems) {
          var child = item as C;
          if (child != null)
            Remove(child);
        }
    }

    public AsyncObservableCollection<C> Children {
      get { return _Children; }
    }
    public IList<C> ChildrenAdded { get => _ChildrenAdded; }

    public IList<C> ChildrenDeleted { get => _ChildrenDeleted; }

    /// <summary>
    /// Cancels a pending delete first, so removing and then re-adding a baseline child nets out to
    /// nothing. Only children outside the baseline become pending inserts. Example: baseline {A,
    /// B}; removing B gives deletes {B}; adding C gives adds {C}; adding B again empties deletes
    /// and leaves adds {C}. The result is always true.
    /// </summary>
    protected bool Add(C child) {
      lock (SyncRoot) {
        if (_ChildrenDeleted.Contains(child)) {
          _ChildrenDeleted.Remove(child);
        }
        if (!_OriginalChildrenList.Contains(child))
          _ChildrenAdded.Add(child);
      }

      return true;
    }

    /// <summary>
    /// Mirror of Add. A child added since the last sync is only dropped from the pending adds,
    /// while a baseline child is queued for deletion. Example: baseline {A}; adding C and then
    /// removing C leaves both lists empty, so Sync writes nothing for C.
    /// </summary>
    protected bool Remove(C child) {
      lock (SyncRoot) {
        if (_ChildrenAdded.Contains(child)) {
          _ChildrenAdded.Remove(child);
        }
        if (_OriginalChildrenList.Contains(child))
          _ChildrenDeleted.Add(child);
      }
      return true;
    }

    /// <summary>
    /// Inserts run before deletes. Each list is cleared only after its delegate returns. If a
    /// delegate throws, that list, the later steps and the baseline update are all left as they
    /// were.
    /// </summary>
    public virtual bool Sync() {
      lock (SyncRoot) {
        if (AddToDB != null) {
          AddToDB(_Parent, _ChildrenAdded);
          _ChildrenAdded.Clear();
        }
        if (DeleteFromDB != null) {
          DeleteFromDB(_Parent, _ChildrenDeleted);
          _ChildrenDeleted.Clear();
        }
        _IsDirty = false;
      }
      // A new list is built from Children so that later edits to Children do not shift the
      // baseline the next round of tracking compares against.
      _OriginalChildrenList = _Children.Select(child => child).ToList();
      return true;
    }

    /// <summary>
    /// Clearing and refilling Children fires the change handler, which alters the pending lists and
    /// sets the dirty flag. That is why the lists are cleared and the flag reset only after the
    /// rebuild. With a null baseline nothing changes, and true is still returned.
    /// </summary>
    public virtual bool CancelChanges() {
      lock (SyncRoot) {
        if (_OriginalChildrenList != null) {
          _Children.Clear();
          foreach (C child in _OriginalChildrenList)
            _Children.Add(child);

          _ChildrenAdded.Clear();
          _ChildrenDeleted.Clear();
          _IsDirty = false;
        }
      }
      return true;
    }

    public bool IsDirty {
      get { return _IsDirty; }
    }


    /// <summary>
    /// Each delegate opens its own data context, queues one row per child and submits once, so a
    /// batch is written together. An empty list still calls SubmitChanges with nothing queued.
    /// Every new timer link row gets the fixed Mask value shown.
    /// </summary>
    public static ChildCollection<Group, Timer> Create(Group groupParent, IList<Timer> timerChildren) {

      Action<Group, IList<Timer>> addTimersToDB = (group, timersToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
          foreach (Timer timer in timersToAdd) {
            var groupTimer = new GroupTimer() { GroupId = group.GroupId, TimerId = timer.TimerId, Mask = "8000" };
            dataContext.GroupTimer.InsertOnSubmit(groupTimer);
          }
          dataContext.SubmitChanges();
        }
      };

      Action<Group, IList<Timer>> removeTimersFromDB = (parentGroup, timersToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
          foreach (Timer timer in timersToRemove) {
            // Looks up the link row by parent and child ids and deletes only the first match. A
            // timer with no row is skipped.
            var groupTimers = from gs in dataContext.GroupTimer
                              where gs.GroupId == parentGroup.GroupId
                              where gs.TimerId == timer.TimerId
                              select gs;

            if (groupTimers.Count() > 0)
              dataContext.GroupTimer.DeleteOnSubmit(groupTimers.First());
          }
          dataContext.SubmitChanges();
        }
      };

      return new ChildCollection<Group, Timer>(groupParent, timerChildren) { AddToDB = addTimersToDB, DeleteFromDB = removeTimersFromDB };
    }


		/// <summary>
		/// Same pattern as the timer overload, applied to the input link table, with no mask value.
		/// </summary>
		public static ChildCollection<Group, Input> Create(Group groupParent, IList<Input> inputChildren) {

			Action<Group, IList<Input>> addInputsToDB = (group, inputsToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Input input in inputsToAdd) {
						var groupInput = new GroupInput() {GroupId = group.GroupId, InputId = input.InputId };
						dataContext.GroupInput.InsertOnSubmit(groupInput);
					}
					dataContext.SubmitChanges();
				}
			};

			Action<Group, IList<Input>> removeInputsFromDB = (parentGroup, inputsToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Input input in inputsToRemove) {
						var groupInputs = from gi in dataContext.GroupInput
														where gi.GroupId == parentGroup.GroupId
														where gi.InputId == input.InputId
														select gi;

						if (groupInputs.Count() > 0)
							dataContext.GroupInput.DeleteOnSubmit(groupInputs.First());
					}
					dataContext.SubmitChanges();
				}
			};

			return new ChildCollection<Group, Input>(groupParent, inputChildren) { AddToDB = addInputsToDB, DeleteFromDB = removeInputsFromDB };
		}

		/// <summary>
		/// Same pattern again, applied to the output link table and keyed on OutputId.
		/// </summary>
		public static ChildCollection<Group, Output> Create(Group groupParent, IList<Output> outputChildren) {

			Action<Group, IList<Output>> addOutputsToDB = (group, outputsToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Output output in outputsToAdd) {
						var groupOutput = new GroupOutput() {GroupId = group.GroupId, OutputId = output.OutputId };
						dataContext.GroupOutput.InsertOnSubmit(groupOutput);
					}
					dataContext.SubmitChanges();
				}
			};

			Action<Group, IList<Output>> removeOutputsFromDB = (parentGroup, outputsToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Output output in outputsToRemove) {
						var groupOutputs = from gi in dataContext.GroupOutput
															 where gi.GroupId == parentGroup.GroupId
															 where gi.OutputId == output.OutputId
															 select gi;

						if (groupOutputs.Count() > 0)
							dataContext.GroupOutput.DeleteOnSubmit(groupOutputs.First());
					}
					dataContext.SubmitChanges();
				}
			};

			return new ChildCollection<Group, Output>(groupParent, outputChildren) { AddToDB = addOutputsToDB, DeleteFromDB = removeOutputsFromDB };
		}

		/// <summary>
		/// A point's PointId is stored in the link row's DeviceId column, and removal matches on
		/// that same column.
		/// </summary>
		public static ChildCollection<Group, Point> Create(Group groupParent, IList<Point> pointChildren) {

			Action<Group, IList<Point>> addPointsToDB = (group, pointsToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Point point in pointsToAdd) {
            var groupDevice = new GroupDevice() { GroupId = group.GroupId, DeviceId = point.PointId };
						dataContext.GroupDevice.InsertOnSubmit(groupDevice);
					}
					dataContext.SubmitChanges();
				}
			};

			Action<Group, IList<Point>> removePointsFromDB = (parentGroup, pointsToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Point device in pointsToRemove) {
						var groupDevices = from gd in dataContext.GroupDevice
															 where gd.GroupId == parentGroup.GroupId
															 where gd.DeviceId == device.PointId
															 select gd;

						if (groupDevices.Count() > 0)
							dataContext.GroupDevice.DeleteOnSubmit(groupDevices.First());
					}
					dataContext.SubmitChanges();
				}
			};

			return new ChildCollection<Group, Point>(groupParent, pointChildren) { AddToDB = addPointsToDB, DeleteFromDB = removePointsFromDB };
		}

		/// <summary>
		/// Network values follow the same insert-then-submit and first-match delete steps, keyed on
		/// NetworkValueId.
		/// </summary>
		public static ChildCollection<Group, NetworkValue> Create(Group groupParent, IList<NetworkValue> nvChildren) {

			Action<Group, IList<NetworkValue>> addNetworkValuesToDB = (group, nvsToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (NetworkValue networkValue in nvsToAdd) {
						var groupNetworkValue = new GroupNetworkValue() {GroupId = group.GroupId, NetworkValueId = networkValue.NetworkValueId };
						dataContext.GroupNetworkValue.InsertOnSubmit(groupNetworkValue);
					}
					dataContext.SubmitChanges();
				}
			};

			Action<Group, IList<NetworkValue>> removeNetworkValuesFromDB = (parentGroup, nvsToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (NetworkValue networkValue in nvsToRemove) {
						var groupNetworkValues = from gnv in dataContext.GroupNetworkValue
																		 where gnv.GroupId == parentGroup.GroupId
																		 where gnv.NetworkValueId == networkValue.NetworkValueId
																		 select gnv;

						if (groupNetworkValues.Count() > 0)
							dataContext.GroupNetworkValue.DeleteOnSubmit(groupNetworkValues.First());
					}
					dataContext.SubmitChanges();
				}
			};

			return new ChildCollection<Group, NetworkValue>(groupParent, nvChildren) { AddToDB = addNetworkValuesToDB, DeleteFromDB = removeNetworkValuesFromDB };
		}

		/// <summary>
		/// Here a custom zone is the parent, keyed by its ID, and groups are the children.
		/// </summary>
		public static ChildCollection<CustomZone, Group> Create(CustomZone customZoneParent, IList<Group> groupChildren) {

			Action<CustomZone, IList<Group>> addGroupsToDB = (customZone, groupsToAdd) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Group group in groupsToAdd) {
						var customZoneGroup = new CustomZoneGroup() { CustomZoneId = customZone.ID, GroupId = group.GroupId };
						dataContext.CustomZoneGroup.InsertOnSubmit(customZoneGroup);
					}
					dataContext.SubmitChanges();
				}
			};

			Action<CustomZone, IList<Group>> removeGroupsFromDB = (customZone, groupsToRemove) => {
        using (DALIBuildings dataContext = DaliHelper.GetDB()) {
					foreach (Group group in groupsToRemove) {
						var customZoneGroups = from czg in dataContext.CustomZoneGroup
																	 where czg.CustomZoneId == customZone.ID
																	 where czg.GroupId == @group.GroupId
																	 select czg;

						// Any is used to test for a matching row before the first match is
						// deleted. It has the same effect as the Count check in the other
						// overloads.
						if (customZoneGroups.Any())
							dataContext.CustomZoneGroup.DeleteOnSubmit(customZoneGroups.First());
					}
					dataContext.SubmitChanges();
				}
			};

			return new ChildCollection<CustomZone, Group>(customZoneParent, groupChildren) { AddToDB = addGroupsToDB, DeleteFromDB = removeGroupsFromDB };
		}

	}
}
