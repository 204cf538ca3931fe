/*
 * Maps three link tables, each joining a group to a timer, a network value or a device, and two
 * plain status tables to LINQ to SQL entity classes. Each link class raises change events so a
 * data context can track it, and treats a null rowversion Timestamp as "not yet stored". Save
 * opens a fresh context and either inserts the object or attaches it as modified, then submits.
 * Delete removes rows by the composite key. GroupTimer also turns its hex Mask into an
 * InputProfileAction and back, and keeps an attached timer's ActionSummary in step with that
 * action.
 */
#pragma warning disable 1591

namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using Dali.Common;

	/// <summary>
	/// Row of dbo.GroupTimer; the pair GroupId plus TimerId is the primary key, so one group holds
	/// a given timer at most once.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupTimer")]
	public class GroupTimer : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{
		#region GroupTimer Members

		/// <summary>
		/// Used when Mask is null; four hex digits, matching both the nvarchar(4) column and the
		/// "X4" format that Save writes back.
		/// </summary>
		public const string DEFAULT_MASK = "8000";		
		#endregion
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging raise, so
		/// listeners learn that something is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupId;
		private int _TimerId;		
		private global::System.Data.Linq.Binary _Timestamp;
		private string _Mask;
		/// <summary>
		/// Holds the loaded or assigned Group; it stays default until a context loads it or the
		/// Group setter assigns it.
		/// </summary>
		private EntityRef<Group> _Group;
		private EntityRef<Timer> _Timer;
	
		public GroupTimer()
		{
			this._Group = default(EntityRef<Group>);
			this._Timer = default(EntityRef<Timer>);
		}
		
		/// <summary>
		/// GroupId sets the Group association's key.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				if ((this._GroupId != value))
				{
					// Once a Group entity is loaded or assigned, the association owns this key, so
					// changing the raw id would make the two disagree and LINQ to SQL's exception
					// is thrown instead.
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// Changing is raised before the store so a tracking context can record the
					// original value first.
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
				}
			}
		}				
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimerId", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int TimerId
		{
			get
			{
				return this._TimerId;
			}
			set
			{
				if ((this._TimerId != value))
				{
					// Same rule as GroupId: a loaded or assigned Timer locks TimerId.
					if (this._Timer.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TimerId = value;
					this.SendPropertyChanged("TimerId");
				}
			}
		}
				
		/// <summary>
		/// rowversion written by the server; AutoSync Always copies the new value back after each
		/// insert or update. It is null until the row is loaded or inserted, which IsInDatabase
		/// relies on, and as the version member it backs the concurrency check when Save attaches
		/// the object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public global::System.Data.Linq.Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
				}
			}
		}

        /// <summary>
        /// Nullable hex text of up to four characters; Action parses it and Save rewrites it from
        /// Action.Param.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mask", DbType="nvarchar(4)")]
        public string Mask
        {
            get
            {
                return this._Mask;
            }
            set
            {
                if ((this._Mask != value))
                {
                    this.SendPropertyChanging();
                    this._Mask = value;
                    this.SendPropertyChanged("Mask");
                }
            }
        }
		
		/// <summary>
		/// The setter only stores the entity and does not copy the group's id into GroupId, so
		/// GroupId must be set on its own.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_GroupTimer", Storage="_Group", ThisKey="GroupId", OtherKey="GroupId", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				if ((this._Group.Entity != value))
				{
					this.SendPropertyChanging();
					this._Group.Entity = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Timer_GroupTimer", Storage="_Timer", ThisKey="TimerId", OtherKey="TimerId", IsForeignKey=true)]
		public Timer Timer
		{
			get
			{
				return this._Timer.Entity;
			}
			set
			{
				if ((this._Timer.Entity != value))
				{
					this.SendPropertyChanging();
					this._Timer.Entity = value;
					this.SendPropertyChanged("Timer");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Does nothing when no one is subscribed; a context that tracks this object subscribes to
		/// receive it.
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

	    #region GroupTimer Members

        /// <summary>
        /// False for a newly built object, true once loaded from the database or after an insert
        /// has synced Timestamp back; Save and Delete branch on it.
        /// </summary>
        public bool IsInDatabase
        {
            get { return this.Timestamp != null; }
        }

        /// <summary>
        /// Not a mapped column, so it is never saved; it is separate from the Timer association
        /// held in _Timer.
        /// </summary>
        private Timer _TimerInstance = null;

        public Timer TimerInstance
        {
            get
            {
                return _TimerInstance;
            }
            // Assigning the same instance does nothing. Only PropertyChanged is raised, so a
            // tracking context records no change from this property.
            set
            {
                if (_TimerInstance != value)
                {
                    _TimerInstance = value;
                    SendPropertyChanged("TimerInstance");
                    RefreshActionSummary();
                }
            }
        }

        /// <summary>
        /// Built lazily by the Action getter and not mapped; its Param carries the numeric form of
        /// Mask.
        /// </summary>
        private InputProfileAction _Action = null;

        public InputProfileAction Action
        {
            get
            {
                if (_Action == null)
                {
                    // Mask is read as hexadecimal, so the default "8000" becomes 32768. A null
                    // Mask is read as DEFAULT_MASK, and text that is not hex throws
                    // FormatException. The Action is built once and cached, so later changes to
                    // Mask are not seen here until Save writes Param back over it.
                    double mask = int.Parse(Mask ?? DEFAULT_MASK, System.Globalization.NumberStyles.HexNumber);
                    _Action = new InputProfileAction();
                    // _Action is assigned before this subscription and before Param is set, so if
                    // setting Param raises PropertyChanged, the handler's call back into Action
                    // gets this same object rather than building another.
                    _Action.PropertyChanged += new PropertyChangedEventHandler(Action_PropertyChanged);
                    _Action.Param = mask;
                }

                return _Action;
            }
        }

        /// <summary>
        /// Any change inside the action is passed on as a change to "Action", and the timer's
        /// summary text is rebuilt.
        /// </summary>
        protected void Action_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SendPropertyChanged("Action");
            RefreshActionSummary();
        }

        /// <summary>
        /// If the underlying TimerInstance and Action properties are set then set the TimerInstance's 
        /// ActionSummary to the proper string value
        /// </summary>
        protected void RefreshActionSummary()
        {
            // Refresh the summary text (if required)
            if (_TimerInstance != null && (Action != null))
            {
                // Reaching the Action getter in the check above builds the action on first use, so
                // a Mask that is not hex can throw FormatException from here; the getter never
                // returns null.
                Lorsalix.App.Common.InputProfileActionType actionType;

                // Bridges two enum types by name: the ActionType value's text is parsed as
                // InputProfileActionType, and if that text does not parse, the summary is left as
                // it was.
                if (Enum.TryParse<Lorsalix.App.Common.InputProfileActionType>(this.Action.ActionType.ToString(), out actionType))
                {
                    this._TimerInstance.ActionSummary = ActionCollection.ActionTypeDescriptions[actionType];
                }
            }
        }

		/// <summary>
		/// Find a GroupTimer instance associated with the provided group and timer ids
		/// </summary>
		/// <param name="groupId">id of group to search by</param>
		/// <param name="timerId">id of timer to search by</param>
		/// <returns>the GroupTimer found or NULL</returns>
		public static GroupTimer FindByTimerId(int groupId, int timerId)
		{
			// Each call opens its own manager and context and disposes both before returning, so a
			// found GroupTimer is no longer tracked; Save later attaches it to a fresh context.
			using (ConnectionManager manager = ConnectionManager.GetManager())
			{
				using (DALIBuildings ctx = manager.GetDataContext())
				{
					var matchingTimers = from t in ctx.GroupTimer
                                    where t.GroupId == groupId && t.TimerId == timerId
                                    select t;
							

					// Any and First each run a query; because the pair is the primary key, at most
					// one row can match.
					if (matchingTimers.Any())
					{
						return (matchingTimers.First());
					}
				}
			}

			// Reached when no row has this group and timer pair.
			return null;
		}
   
        #endregion

        #region GroupTimer IData Members
        
        /// <summary>
        /// Save any changes to this group timer object to the 
        /// database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Save()
        {
            using (ConnectionManager manager = ConnectionManager.GetManager())
            {
                using (DALIBuildings ctx = manager.GetDataContext())
                {
                    // Refresh the mask (from the action object (if needed)
                    if (_Action != null)
                    {
                        // Runs only if Action was read at some point; otherwise Mask keeps its
                        // loaded text. Convert.ToInt32 rounds the double: Param 32768 gives
                        // "8000", 255 gives "00FF". Param must stay within 0 to 65535 for the text
                        // to fit the four-character column, since 65536 would give "10000".
                        double newMask = this.Action.Param;
                        this.Mask = Convert.ToInt32(newMask).ToString("X4");
                    }

                    // Insert/update the database
                    if (!this.IsInDatabase)
                    {
                        // After SubmitChanges the server-generated Timestamp is synced back, so
                        // IsInDatabase turns true and the next Save takes the update branch.
                        ctx.GroupTimer.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Set missing props as required
                        this._Group = new EntityRef<Group>();
                        this._Timer = new EntityRef<Timer>();
                        // Attaching as modified needs a version member, which Timestamp provides;
                        // the update sends every column and compares the carried Timestamp, so a
                        // row changed elsewhere since it was read makes SubmitChanges throw a
                        // change conflict.
                        ctx.GroupTimer.Attach(this, true);
                    }

                    ctx.SubmitChanges();
                }
            }

            // There is no catch, so failures surface as exceptions from the context; a completed
            // call always returns true.
            return true;
        }

        /// <summary>
        /// Deletes this group timer from the database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Delete()
        {
            // An object that was never stored is left alone, and the method still returns true.
            if (this.IsInDatabase)
            {
                using (ConnectionManager manager = ConnectionManager.GetManager())
                {
                    using (DALIBuildings ctx = manager.GetDataContext())
                    {
                        // Rows are found by key instead of attaching this object, so the delete
                        // does not depend on this object's Timestamp.
                        var sceneSets = from gt in ctx.GroupTimer
                                        where gt.GroupId == this.GroupId && gt.TimerId == this.TimerId
                                        select gt;

                        // LINQ to SQL reads the matching rows first and then issues one delete for
                        // each.
                        ctx.GroupTimer.DeleteAllOnSubmit(sceneSets);
                        ctx.SubmitChanges();
                    }
                }
            }

            return true;
        }

        #endregion
	}
	
	/// <summary>
	/// Row of dbo.GroupNetworkValue linking a group to a network value by a composite key; Save and
	/// Delete follow the same pattern as GroupTimer, without the mask step.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupNetworkValue")]
	public class GroupNetworkValue : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupId;
		
		private int _NetworkValueId;
		
		private global::System.Data.Linq.Binary _Timestamp;
		
		private EntityRef<Group> _Group;
		
		private EntityRef<NetworkValue> _NetworkValue;
	
		public GroupNetworkValue()
		{
			this._Group = default(EntityRef<Group>);
			this._NetworkValue = default(EntityRef<NetworkValue>);
		}
				
		/// <summary>
		/// Key columns skip the update check; concurrency rests on Timestamp alone.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				if ((this._GroupId != value))
				{
					// A loaded or assigned Group locks GroupId, as in GroupTimer.
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NetworkValueId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int NetworkValueId
		{
			get
			{
				return this._NetworkValueId;
			}
			set
			{
				if ((this._NetworkValueId != value))
				{
					// A loaded or assigned NetworkValue locks NetworkValueId.
					if (this._NetworkValue.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._NetworkValueId = value;
					this.SendPropertyChanged("NetworkValueId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public global::System.Data.Linq.Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_GroupNetworkValue", Storage="_Group", ThisKey="GroupId", OtherKey="GroupId", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				if ((this._Group.Entity != value))
				{
					this.SendPropertyChanging();
					this._Group.Entity = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		/// <summary>
		/// Like Group, this setter stores only the entity and leaves NetworkValueId unchanged.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="NetworkValue_GroupNetworkValue", Storage="_NetworkValue", ThisKey="NetworkValueId", OtherKey="NetworkValueId", IsForeignKey=true)]
		public NetworkValue NetworkValue
		{
			get
			{
				return this._NetworkValue.Entity;
			}
			set
			{
				if ((this._NetworkValue.Entity != value))
				{
					this.SendPropertyChanging();
					this._NetworkValue.Entity = value;
					this.SendPropertyChanged("NetworkValue");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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

        #region GroupNetworkValue Members
        /// <summary>
        /// Same rule as GroupTimer: a non-null Timestamp means the row was loaded or inserted.
        /// </summary>
        public bool IsInDatabase
        {
            get { return this.Timestamp != null; }
        }
        #endregion

        #region GroupNetworkValue IData Members

        /// <summary>
        /// Save any changes to this GroupNetworkValue object to the 
        /// database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Save()
        {
            using (ConnectionManager manager = ConnectionManager.GetManager())
            {
                using (DALIBuildings ctx = manager.GetDataContext())
                {
                    // Insert/update the database
                    if (!this.IsInDatabase)
                    {
                        // New row; its Timestamp comes back from the server on submit.
                        ctx.GroupNetworkValue.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Set missing props as required
                        this._Group = new EntityRef<Group>();
                        // Together with the Group reset above, this drops loaded associations
                        // before attaching as modified; the key ids are kept.
                        this._NetworkValue = new EntityRef<NetworkValue>();
                        ctx.GroupNetworkValue.Attach(this, true);
                    }

                    ctx.SubmitChanges();
                }   
            }

            return true;
        }

        /// <summary>
        /// Delete this group network value from the database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Delete()
        {	
            // Unsaved objects are skipped and true is still returned.
            if (this.IsInDatabase )
            {
                using (ConnectionManager manager = ConnectionManager.GetManager())
                {
                    using (DALIBuildings ctx = manager.GetDataContext())
                    {
                        var sceneSets = from gnv in ctx.GroupNetworkValue
                                        where gnv.GroupId == this.GroupId && gnv.NetworkValueId == this.NetworkValueId
                                        select gnv;

                        // Deletes every row matching the key pair; the composite primary key
                        // limits that to one.
                        ctx.GroupNetworkValue.DeleteAllOnSubmit(sceneSets);
                        ctx.SubmitChanges();
                    }
                }
            }

            return true;
        }

        #endregion
    }
	
	/// <summary>
	/// Row of dbo.GroupDevice linking a group to a device; unlike the other link classes, its
	/// Device setter keeps both sides of the association in step.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupDevice")]
	public class GroupDevice : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupId;		
		private int _DeviceId;		
		private global::System.Data.Linq.Binary _Timestamp;
		
		/// <summary>
		/// Holds the loaded or assigned Device; the Device setter also updates DeviceId and the
		/// device's GroupDevice collection.
		/// </summary>
		private EntityRef<Device> _Device;
		
		private EntityRef<Group> _Group;
	
		public GroupDevice()
		{
			this._Device = default(EntityRef<Device>);
			this._Group = default(EntityRef<Group>);
		}
						
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				if ((this._GroupId != value))
				{
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int DeviceId
		{
			get
			{
				return this._DeviceId;
			}
			set
			{
				if ((this._DeviceId != value))
				{
					// A loaded or assigned Device locks DeviceId; set the Device property instead
					// to move this link.
					if (this._Device.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._DeviceId = value;
					this.SendPropertyChanged("DeviceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public global::System.Data.Linq.Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Device_GroupDevice", Storage="_Device", ThisKey="DeviceId", OtherKey="DeviceId", IsForeignKey=true)]
		public Device Device
		{
			get
			{
				return this._Device.Entity;
			}
			set
			{
				// The condition is also true when nothing was loaded or assigned yet, so assigning
				// null to an empty reference still runs and resets DeviceId to 0.
				Device previousValue = this._Device.Entity;
				if (((previousValue != value) 
							|| (this._Device.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared before Remove, so if removal from the collection calls back into
						// this setter, there is nothing left to undo.
						this._Device.Entity = null;
						previousValue.GroupDevice.Remove(this);
					}
					this._Device.Entity = value;
					if ((value != null))
					{
						// Adds this link to the new device's collection so both ends agree.
						value.GroupDevice.Add(this);
						// Written to the field, not the DeviceId property, so its lock check does
						// not throw and no separate DeviceId event is raised.
						this._DeviceId = value.DeviceId;
					}
					else
					{
						// With no device, DeviceId becomes 0.
						this._DeviceId = default(int);
					}
					this.SendPropertyChanged("Device");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_GroupDevice", Storage="_Group", ThisKey="GroupId", OtherKey="GroupId", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				// Like GroupTimer's Group, this stores only the entity and leaves GroupId
				// unchanged.
				if ((this._Group.Entity != value))
				{
					this.SendPropertyChanging();
					this._Group.Entity = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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
        #region GroupDevice Members
        /// <summary>
        /// A non-null Timestamp marks a loaded or inserted row.
        /// </summary>
        public bool IsInDatabase
        {
            get { return this.Timestamp != null; }
        }
        #endregion

        #region GroupDevice IData Members

        /// <summary>
        /// Save any changes to this GroupDevice object to the 
        /// database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Save()
        {
            using (ConnectionManager manager = ConnectionManager.GetManager())
            {
                using (DALIBuildings ctx = manager.GetDataContext())
                {
                    // Insert/update the database
                    if (!this.IsInDatabase)
                    {
                        // New row; the server-generated Timestamp is synced back on submit.
                        ctx.GroupDevice.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Set missing props as required
                        this._Group = new EntityRef<Group>();
                        // The loaded Group and Device are dropped before attaching as modified.
                        // Device now reads null, while DeviceId and GroupId keep their values.
                        this._Device = new EntityRef<Device>();
                        ctx.GroupDevice.Attach(this, true);
                    }

                    ctx.SubmitChanges();
                }
            }

            return true;
        }

        /// <summary>
        /// Deletes this group device from the database
        /// </summary>
        /// <returns>true if success else false</returns>
        public bool Delete()
        {
            if (this.IsInDatabase)
            {
                using (ConnectionManager manager = ConnectionManager.GetManager())
                {
                    // Here the context comes from DaliHelper.GetDB; the manager only wraps the
                    // block.
                    using (DALIBuildings ctx = DaliHelper.GetDB())
                    {
                        var sceneSets = from gd in ctx.GroupDevice
                                        where gd.GroupId == this.GroupId && gd.DeviceId == this.DeviceId
                                        select gd;

                        // Reads the matching rows, then deletes each one on submit.
                        ctx.GroupDevice.DeleteAllOnSubmit(sceneSets);
                        ctx.SubmitChanges();
                    }
                }
            }

            return true;
        }

        #endregion
    }

	/// <summary>
	/// Row of dbo.StatusCallbacks with no primary key, change events or IData. LINQ to SQL can
	/// query such rows but cannot insert, update or delete them through a context.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.StatusCallbacks")]
	public class StatusCallbacks
	{
		private string _IP_Dest;
		
		private int _CollectionID;
		
		private int _SiteID;
		
		private int _ControllerID;
		
		private short _InfoType;
		
		private short _Addr;
				
		public StatusCallbacks()
		{
		}
		/// <summary>
		/// NChar(15) is fixed width, so a shorter value is padded with trailing spaces and comes
		/// back that way when read.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IP_Dest", DbType="NChar(15) NOT NULL", CanBeNull=false)]
		public string IP_Dest
		{
			get
			{
				return this._IP_Dest;
			}
			set
			{
				// Setters only compare and store; with no change events, a context can track these
				// objects only by comparing snapshots.
				if ((this._IP_Dest != value))
				{					
					this._IP_Dest = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CollectionID", DbType="Int NOT NULL")]
		public int CollectionID
		{
			get
			{
				return this._CollectionID;
			}
			set
			{
				if ((this._CollectionID != value))
				{					
					this._CollectionID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteID", DbType="Int NOT NULL")]
		public int SiteID
		{
			get
			{
				return this._SiteID;
			}
			set
			{
				if ((this._SiteID != value))
				{					
					this._SiteID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ControllerID", DbType="Int NOT NULL")]
		public int ControllerID
		{
			get
			{
				return this._ControllerID;
			}
			set
			{
				if ((this._ControllerID != value))
				{					
					this._ControllerID = value;
				}
			}
		}
		
		/// <summary>
		/// SmallInt maps to short, so values run from -32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InfoType", DbType="SmallInt NOT NULL")]
		public short InfoType
		{
			get
			{
				return this._InfoType;
			}
			set
			{
				if ((this._InfoType != value))
				{					
					this._InfoType = value;
				}
			}
		}
		
		/// <summary>
		/// Also SmallInt, stored as a short.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Addr", DbType="SmallInt NOT NULL")]
		public short Addr
		{
			get
			{
				return this._Addr;
			}
			set
			{
				if ((this._Addr != value))
				{					
					this._Addr = value;
				}
			}
		}
	}
	
	/// <summary>
	/// Same shape as StatusCallbacks, but mapped to dbo.StatusCallback and carrying RequestType in
	/// place of InfoType; it has no primary key either.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.StatusCallback")]
	public class StatusCallback
	{
		private string _IP_Dest;
		
		private int _CollectionID;
		
		private int _SiteID;
		
		private int _ControllerID;
		
		private short _RequestType;
		
		private short _Addr;
				
		public StatusCallback()
		{
		}
		/// <summary>
		/// Fixed width NChar(15); shorter values come back padded with spaces.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IP_Dest", DbType="NChar(15) NOT NULL", CanBeNull=false)]
		public string IP_Dest
		{
			get
			{
				return this._IP_Dest;
			}
			set
			{
				if ((this._IP_Dest != value))
				{					
					this._IP_Dest = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CollectionID", DbType="Int NOT NULL")]
		public int CollectionID
		{
			get
			{
				return this._CollectionID;
			}
			set
			{
				if ((this._CollectionID != value))
				{					
					this._CollectionID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteID", DbType="Int NOT NULL")]
		public int SiteID
		{
			get
			{
				return this._SiteID;
			}
			set
			{
				if ((this._SiteID != value))
				{					
					this._SiteID = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ControllerID", DbType="Int NOT NULL")]
		public int ControllerID
		{
			get
			{
				return this._ControllerID;
			}
			set
			{
				if ((this._ControllerID != value))
				{					
					this._ControllerID = value;
				}
			}
		}
		
		/// <summary>
		/// SmallInt column held as a short, with the same range as Addr.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RequestType", DbType="SmallInt NOT NULL")]
		public short RequestType
		{
			get
			{
				return this._RequestType;
			}
			set
			{
				if ((this._RequestType != value))
				{					
					this._RequestType = value;
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Addr", DbType="SmallInt NOT NULL")]
		public short Addr
		{
			get
			{
				return this._Addr;
			}
			set
			{
				if ((this._Addr != value))
				{					
					this._Addr = value;
				}
			}
		}
	}
}
#pragma warning restore 1591
