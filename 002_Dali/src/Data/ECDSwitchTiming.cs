/*
 * Maps one row of dbo.ECDSwitchTiming, the button timing values of a switch, and raises change
 * events so LINQ to SQL can track edits. Each column setter does nothing when the value is equal.
 * Otherwise it calls the partial Changing hook, raises PropertyChanging, stores the value, raises
 * PropertyChanged with the property name, and then calls the Changed hook. SwitchId is the foreign
 * key behind the _ECDSwitch reference. Save and Delete each open and dispose their own data
 * context, and IsInDatabase, true once the identity key is above zero, chooses between insert and
 * update.
 */
namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The button timings of an ECDSwitch (0 or 1 row per switch). ECDSwitch.Timing keeps a new instance
	/// when the switch has no row, and ECDSwitch.Save stores it after setting its SwitchId, so the row has
	/// its own identity key.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSwitchTiming")]
	public partial class ECDSwitchTiming : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		/// <summary>
		/// A single shared instance with an empty property name, passed on every PropertyChanging,
		/// so listeners are not told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SwitchTimingId;

		private int _SwitchId;

		private int _Debounce;

		private int _ShortPress;

		private int _LongPressStart;

		private int _LongPressRepeat;

		private int _ReleaseDebounce;

		private int _ShortCircuitTime;

		/// <summary>
		/// Holds the ECDSwitch association. While it has no loaded or assigned value, SwitchId can
		/// still be set directly.
		/// </summary>
		private EntityRef<ECDSwitch> _ECDSwitch;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSwitchTimingIdChanging(int value);
		partial void OnSwitchTimingIdChanged();
		partial void OnSwitchIdChanging(int value);
		partial void OnSwitchIdChanged();
		partial void OnDebounceChanging(int value);
		partial void OnDebounceChanged();
		partial void OnShortPressChanging(int value);
		partial void OnShortPressChanged();
		partial void OnLongPressStartChanging(int value);
		partial void OnLongPressStartChanged();
		partial void OnLongPressRepeatChanging(int value);
		partial void OnLongPressRepeatChanged();
		partial void OnReleaseDebounceChanging(int value);
		partial void OnReleaseDebounceChanged();
		partial void OnShortCircuitTimeChanging(int value);
		partial void OnShortCircuitTimeChanged();
		#endregion

		public ECDSwitchTiming()
		{
			// Starts with no entity, so the SwitchId setter accepts a value on a new instance.
			this._ECDSwitch = default(EntityRef<ECDSwitch>);
			OnCreated();
		}

		/// <summary>
		/// The identity key is generated by the database. AutoSync.OnInsert copies it back after an
		/// insert, so IsInDatabase becomes true after the first Save.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchTimingId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SwitchTimingId
		{
			get
			{
				return this._SwitchTimingId;
			}
			set
			{
				if ((this._SwitchTimingId != value))
				{
					this.OnSwitchTimingIdChanging(value);
					this.SendPropertyChanging();
					this._SwitchTimingId = value;
					this.SendPropertyChanged("SwitchTimingId");
					this.OnSwitchTimingIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SwitchId
		{
			get
			{
				return this._SwitchId;
			}
			set
			{
				if ((this._SwitchId != value))
				{
					// Once a switch entity is loaded or assigned, the key belongs to that
					// reference, so a direct change is rejected with LINQ to SQL's exception. Save
					// clears the reference before an update.
					if (this._ECDSwitch.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSwitchIdChanging(value);
					this.SendPropertyChanging();
					this._SwitchId = value;
					this.SendPropertyChanged("SwitchId");
					this.OnSwitchIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Debounce", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Debounce
		{
			get
			{
				return this._Debounce;
			}
			set
			{
				if ((this._Debounce != value))
				{
					this.OnDebounceChanging(value);
					this.SendPropertyChanging();
					this._Debounce = value;
					this.SendPropertyChanged("Debounce");
					this.OnDebounceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShortPress", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ShortPress
		{
			get
			{
				return this._ShortPress;
			}
			set
			{
				if ((this._ShortPress != value))
				{
					this.OnShortPressChanging(value);
					this.SendPropertyChanging();
					this._ShortPress = value;
					this.SendPropertyChanged("ShortPress");
					this.OnShortPressChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LongPressStart", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LongPressStart
		{
			get
			{
				return this._LongPressStart;
			}
			set
			{
				if ((this._LongPressStart != value))
				{
					this.OnLongPressStartChanging(value);
					this.SendPropertyChanging();
					this._LongPressStart = value;
					this.SendPropertyChanged("LongPressStart");
					this.OnLongPressStartChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LongPressRepeat", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LongPressRepeat
		{
			get
			{
				return this._LongPressRepeat;
			}
			set
			{
				if ((this._LongPressRepeat != value))
				{
					this.OnLongPressRepeatChanging(value);
					this.SendPropertyChanging();
					this._LongPressRepeat = value;
					this.SendPropertyChanged("LongPressRepeat");
					this.OnLongPressRepeatChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ReleaseDebounce", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ReleaseDebounce
		{
			get
			{
				return this._ReleaseDebounce;
			}
			set
			{
				if ((this._ReleaseDebounce != value))
				{
					this.OnReleaseDebounceChanging(value);
					this.SendPropertyChanging();
					this._ReleaseDebounce = value;
					this.SendPropertyChanged("ReleaseDebounce");
					this.OnReleaseDebounceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShortCircuitTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ShortCircuitTime
		{
			get
			{
				return this._ShortCircuitTime;
			}
			set
			{
				if ((this._ShortCircuitTime != value))
				{
					this.OnShortCircuitTimeChanging(value);
					this.SendPropertyChanging();
					this._ShortCircuitTime = value;
					this.SendPropertyChanged("ShortCircuitTime");
					this.OnShortCircuitTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ECDSwitch_ECDSwitchTiming", Storage="_ECDSwitch", ThisKey="SwitchId", OtherKey="SwitchId", IsForeignKey=true)]
		public ECDSwitch ECDSwitch
		{
			get
			{
				return this._ECDSwitch.Entity;
			}
			set
			{
				ECDSwitch previousValue = this._ECDSwitch.Entity;
				// Compares references, so assigning the same switch object raises no events.
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._ECDSwitch.Entity = value;
					this.SendPropertyChanged("ECDSwitch");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises only when a handler is attached, always with the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The gap between ShortPress and the long press start that GetForcedLongPressValue keeps. It
		/// is the gap of the device defaults (ShortPress 25, LongPressStart 41: CyvetiaSwitchTiming,
		/// BaseSwitchBlueprint).
		/// </summary>
		public const int LONG_PRESS_START_GAP = 16;

		/// <summary>
		/// Returns <c>true</c> if this <see cref="ECDSwitchTiming"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return SwitchTimingId > 0; } }

		/// <summary>
		/// The long press start forced from a short press period: the short press plus
		/// <see cref="LONG_PRESS_START_GAP"/>, at most 255.
		/// </summary>
		/// <param name="shortPress">The short press period.</param>
		/// <returns></returns>
		public static byte GetForcedLongPressValue(byte shortPress)
		{
			// The sum is computed as an int, so it cannot wrap before Math.Min. For example, 25
			// gives 41 and 240 gives 256, which is clamped to 255.
			return (byte)Math.Min(shortPress + LONG_PRESS_START_GAP, byte.MaxValue);
		}

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// The choice rests only on SwitchTimingId. A new instance with key 0 is
					// inserted, and any other key is treated as an existing row.
					if (!IsInDatabase)
					{ // this is new entity
						db.ECDSwitchTiming.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Dropping the switch reference keeps a switch object from an earlier
						// context out of this Attach, so only the timing row is taken in.
						this._ECDSwitch = default(EntityRef<ECDSwitch>); // detach link.
						// Passing true marks every column as modified. This is accepted because
						// every column uses UpdateCheck.Never, so the update is matched on the key
						// alone.
						db.ECDSwitchTiming.Attach(this, true);
					}
					// For an insert, this fills SwitchTimingId through AutoSync, so a second Save
					// on the same instance updates instead of inserting again.
					db.SubmitChanges();
				}
			}

			// Returns true whenever it gets here; a failed submit surfaces as an exception from
			// SubmitChanges, not as false.
			return true;
		}

		/// <summary>
		/// Deletes the row; an instance that was never stored is left alone.
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			// An unsaved instance, with key 0, has no row to remove, and the method still returns
			// true.
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// Queries the row by key in the new context instead of attaching this
						// instance, so zero or one row is removed whatever this object has loaded.
						var queriedItems = (from t in db.ECDSwitchTiming where t.SwitchTimingId == SwitchTimingId select t);
						db.ECDSwitchTiming.DeleteAllOnSubmit<ECDSwitchTiming>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}
	}
}
