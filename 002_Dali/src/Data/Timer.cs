namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// A timer of a controller (TIM001 to TIM128).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Timer")]
	public partial class Timer : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		/// <summary>
		/// PropertyChanging carries no property name here, so every setter shares one empty-name
		/// args instance instead of allocating one per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _TimerId;

		private int _SiteId;

		private int _ControllerId;

		private System.Nullable<int> _Id;

		private string _Code;

		private string _Description;

		private bool _Enabled;

		private bool _Suspended;

		private System.Nullable<DateTime> _StartDate;

		private short _Duration;

		private System.Nullable<byte> _Frequency;

		private short _Mask;

		private short _Style;

		private int _StartTime;

		private int _EndTime;

		private int _Interval;

		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnTimerIdChanging(int value);
		partial void OnTimerIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnIdChanging(System.Nullable<int> value);
		partial void OnIdChanged();
		partial void OnCodeChanging(string value);
		partial void OnCodeChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnSuspendedChanging(bool value);
		partial void OnSuspendedChanged();
		partial void OnStartDateChanging(System.Nullable<DateTime> value);
		partial void OnStartDateChanged();
		partial void OnDurationChanging(short value);
		partial void OnDurationChanged();
		partial void OnFrequencyChanging(System.Nullable<byte> value);
		partial void OnFrequencyChanged();
		partial void OnMaskChanging(short value);
		partial void OnMaskChanged();
		partial void OnStyleChanging(short value);
		partial void OnStyleChanged();
		partial void OnStartTimeChanging(int value);
		partial void OnStartTimeChanged();
		partial void OnEndTimeChanging(int value);
		partial void OnEndTimeChanged();
		partial void OnIntervalChanging(int value);
		partial void OnIntervalChanged();
		#endregion

		public Timer()
		{
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		/// <summary>
		/// The database generates this identity, and AutoSync writes it back after the insert, so
		/// IsInDatabase turns true once Save inserts a new timer. Any positive value set by hand
		/// makes Save update instead of insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimerId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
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
					this.OnTimerIdChanging(value);
					this.SendPropertyChanging();
					this._TimerId = value;
					this.SendPropertyChanged("TimerId");
					this.OnTimerIdChanged();
				}
			}
		}

		/// <summary>
		/// Every column has UpdateCheck.Never, so no column takes part in the optimistic
		/// concurrency check. That lets Save attach a detached timer as modified, and the last save
		/// wins.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SiteId
		{
			get
			{
				return this._SiteId;
			}
			set
			{
				if ((this._SiteId != value))
				{
					// SiteId and ControllerId form the key of ControllerInfo. Once that reference
					// is loaded or assigned, changing either one throws
					// ForeignKeyReferenceAlreadyHasValueException.
					if (this._ControllerInfo.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSiteIdChanging(value);
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
					this.OnSiteIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ControllerId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ControllerId
		{
			get
			{
				return this._ControllerId;
			}
			set
			{
				if ((this._ControllerId != value))
				{
					// Same rule as SiteId: blocked while ControllerInfo is loaded or assigned.
					if (this._ControllerInfo.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnControllerIdChanging(value);
					this.SendPropertyChanging();
					this._ControllerId = value;
					this.SendPropertyChanged("ControllerId");
					this.OnControllerIdChanged();
				}
			}
		}

		/// <summary>
		/// The timer number on the controller, from which CreateNew builds Code. It is nullable, so
		/// rows without a number never match FindByID.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}

		/// <summary>
		/// NVarChar(10). CreateNew fills it with a three-digit number: id 7 gives "TIM007" and id
		/// 128 gives "TIM128".
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Code", DbType="NVarChar(10)", UpdateCheck=UpdateCheck.Never)]
		public string Code
		{
			get
			{
				return this._Code;
			}
			set
			{
				if ((this._Code != value))
				{
					this.OnCodeChanging(value);
					this.SendPropertyChanging();
					this._Code = value;
					this.SendPropertyChanged("Code");
					this.OnCodeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.OnDescriptionChanging(value);
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
					this.OnDescriptionChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Enabled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Enabled
		{
			get
			{
				return this._Enabled;
			}
			set
			{
				if ((this._Enabled != value))
				{
					this.OnEnabledChanging(value);
					this.SendPropertyChanging();
					this._Enabled = value;
					this.SendPropertyChanged("Enabled");
					this.OnEnabledChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Suspended", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Suspended
		{
			get
			{
				return this._Suspended;
			}
			set
			{
				if ((this._Suspended != value))
				{
					this.OnSuspendedChanging(value);
					this.SendPropertyChanging();
					this._Suspended = value;
					this.SendPropertyChanged("Suspended");
					this.OnSuspendedChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StartDate", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<DateTime> StartDate
		{
			get
			{
				return this._StartDate;
			}
			set
			{
				if ((this._StartDate != value))
				{
					this.OnStartDateChanging(value);
					this.SendPropertyChanging();
					this._StartDate = value;
					this.SendPropertyChanged("StartDate");
					this.OnStartDateChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Duration", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Duration
		{
			get
			{
				return this._Duration;
			}
			set
			{
				if ((this._Duration != value))
				{
					this.OnDurationChanging(value);
					this.SendPropertyChanging();
					this._Duration = value;
					this.SendPropertyChanged("Duration");
					this.OnDurationChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Frequency", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<byte> Frequency
		{
			get
			{
				return this._Frequency;
			}
			set
			{
				if ((this._Frequency != value))
				{
					this.OnFrequencyChanging(value);
					this.SendPropertyChanging();
					this._Frequency = value;
					this.SendPropertyChanged("Frequency");
					this.OnFrequencyChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mask", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Mask
		{
			get
			{
				return this._Mask;
			}
			set
			{
				if ((this._Mask != value))
				{
					this.OnMaskChanging(value);
					this.SendPropertyChanging();
					this._Mask = value;
					this.SendPropertyChanged("Mask");
					this.OnMaskChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Style", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Style
		{
			get
			{
				return this._Style;
			}
			set
			{
				if ((this._Style != value))
				{
					this.OnStyleChanging(value);
					this.SendPropertyChanging();
					this._Style = value;
					this.SendPropertyChanged("Style");
					this.OnStyleChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StartTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int StartTime
		{
			get
			{
				return this._StartTime;
			}
			set
			{
				if ((this._StartTime != value))
				{
					this.OnStartTimeChanging(value);
					this.SendPropertyChanging();
					this._StartTime = value;
					this.SendPropertyChanged("StartTime");
					this.OnStartTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EndTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int EndTime
		{
			get
			{
				return this._EndTime;
			}
			set
			{
				if ((this._EndTime != value))
				{
					this.OnEndTimeChanging(value);
					this.SendPropertyChanging();
					this._EndTime = value;
					this.SendPropertyChanged("EndTime");
					this.OnEndTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Interval", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Interval
		{
			get
			{
				return this._Interval;
			}
			set
			{
				if ((this._Interval != value))
				{
					this.OnIntervalChanging(value);
					this.SendPropertyChanging();
					this._Interval = value;
					this.SendPropertyChanged("Interval");
					this.OnIntervalChanged();
				}
			}
		}

		/// <summary>
		/// The pair SiteId and ControllerId identifies the controller.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_Timer", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				ControllerInfo previousValue = this._ControllerInfo.Entity;
				// Only the reference and the change events are set here; SiteId and ControllerId
				// keep their values.
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._ControllerInfo.Entity = value;
					this.SendPropertyChanged("ControllerInfo");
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

		/// <summary>
		/// Returns <c>true</c> if this <see cref="Timer"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return TimerId > 0; } }

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			// Each call opens and disposes its own context, so no context tracks this instance
			// between calls.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					if (!IsInDatabase)
					{ // this is new entity
						db.Timer.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Dropping the reference keeps Attach from taking in a ControllerInfo
						// loaded by another context. Afterwards ControllerInfo reads null on this
						// instance.
						this._ControllerInfo = default(EntityRef<ControllerInfo>); // detach link.
						// Attached as modified, so every column is written, not just the changed
						// ones.
						db.Timer.Attach(this, true);
					}
					db.SubmitChanges();
				}
			}

			// Always true; a failed insert or update surfaces as an exception from SubmitChanges.
			return true;
		}

		public bool Delete()
		{
			// An unsaved timer has no row, so the call does nothing and still returns true.
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// The row is queried by TimerId in the fresh context rather than attached.
						// If it is already gone, nothing is deleted and no error follows.
						var queriedItems = (from p in db.Timer where p.TimerId == TimerId select p);
						db.Timer.DeleteAllOnSubmit<Timer>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		private string _ActionSummary;

		/// <summary>
		/// The start date used where a timer has none.
		/// </summary>
		public static readonly DateTime DefaultStartDate = new DateTime(2000, 1, 1);

		/// <summary>
		/// What the timer does to its groups; set by GroupTimer.RefreshActionSummary, not stored.
		/// </summary>
		public string ActionSummary
		{
			get { return _ActionSummary; }
			set
			{
				if (_ActionSummary != value)
				{
					_ActionSummary = value;
					// This is not a column, so no PropertyChanging is raised and change tracking
					// ignores it.
					SendPropertyChanged("ActionSummary");
				}
			}
		}

		/// <summary>
		/// Returns a new, unsaved timer of the controller with the timer number given.
		/// </summary>
		public static Timer CreateNew(int siteId, int controllerId, int id)
		{
			// TimerId stays 0, so Save inserts. The keys are set while ControllerInfo is
			// unassigned, so their setters do not throw.
			return new Timer { SiteId = siteId, ControllerId = controllerId, Id = id, Code = string.Format("TIM{0:000}", id), Enabled = true, StartDate = DefaultStartDate };
		}

		public static IList<Timer> FindByController(int siteId, int controllerId)
		{
			// ToList runs the query before the context is disposed; a lazy sequence would fail
			// when read afterwards.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Timer.Where(t => t.SiteId == siteId && t.ControllerId == controllerId).OrderBy(t => t.Id).ToList();
		}

		/// <summary>
		/// Returns the timer with this number on the controller, or <c>null</c>.
		/// </summary>
		public static Timer FindByID(int controllerId, byte id)
		{
			// Matches on ControllerId and Id only, not SiteId, and returns the first such row or
			// null.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Timer.FirstOrDefault(t => t.ControllerId == controllerId && t.Id == id);
		}
	}
}
