/*
 * Maps one row of the dbo.Schedule table to a LINQ to SQL entity that can save, delete and query
 * itself. Every mapped property setter runs the same sequence, and only when the new value differs
 * from the stored one: a partial Changing hook, the PropertyChanging event, the field write, the
 * PropertyChanged event, then a partial Changed hook. Save and Delete each open their own
 * ConnectionManager and DALIBuildings context and dispose both before returning. The static
 * finders query the same table, filter on TriggerTime, Done and Failed, and return lists sorted by
 * TriggerTime.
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
	/// A timer, sequence or holiday (SchType 0, 1, 2) to be sent to the controllers of SchList
	/// at TriggerTime by the scheduler service, which flags it Done, or Failed.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Schedule")]
	public partial class Schedule : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.ISchedulePlan
	{
		/// <summary>
		/// One shared argument object with an empty property name serves every PropertyChanging
		/// event. Listeners therefore learn that the entity is about to change, but not which
		/// property, and no setter call allocates new arguments for this event.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Identity key written by the database. It stays zero until the row is inserted, and
		/// IsInDatabase tests exactly that.
		/// </summary>
		private int _ScheduleId;

		private string _SchName;

		private string _SchDescription;

		private string _SchList;

		private int _SchType;

		private DateTime _TriggerTime;

		private int _Id;

		private string _Code;

		private string _Description;

		private bool _Enabled;

		private bool _Suspended;

		/// <summary>
		/// Nullable because the StartDate column allows NULL; every other value-type column here is
		/// NOT NULL.
		/// </summary>
		private System.Nullable<DateTime> _StartDate;

		private int _Duration;

		/// <summary>
		/// A byte matches the TinyInt column type, so values run from 0 to 255.
		/// </summary>
		private byte _Frequency;

		private int _Mask;

		private int _Style;

		private int _StartTime;

		private int _EndTime;

		private int _Interval;

		private string _Data;

		private bool _Done;

		private bool _Failed;

		#region Extensibility Method Definitions
		/// <summary>
		/// These partial hooks have no effect unless another part of this partial class gives them
		/// a body. Each Changing hook sees the incoming value before the field is written, and each
		/// Changed hook runs after the PropertyChanged event.
		/// </summary>
		partial void OnCreated();
		partial void OnScheduleIdChanging(int value);
		partial void OnScheduleIdChanged();
		partial void OnSchNameChanging(string value);
		partial void OnSchNameChanged();
		partial void OnSchDescriptionChanging(string value);
		partial void OnSchDescriptionChanged();
		partial void OnSchListChanging(string value);
		partial void OnSchListChanged();
		partial void OnSchTypeChanging(int value);
		partial void OnSchTypeChanged();
		partial void OnTriggerTimeChanging(DateTime value);
		partial void OnTriggerTimeChanged();
		partial void OnIdChanging(int value);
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
		partial void OnDurationChanging(int value);
		partial void OnDurationChanged();
		partial void OnFrequencyChanging(byte value);
		partial void OnFrequencyChanged();
		partial void OnMaskChanging(int value);
		partial void OnMaskChanged();
		partial void OnStyleChanging(int value);
		partial void OnStyleChanged();
		partial void OnStartTimeChanging(int value);
		partial void OnStartTimeChanged();
		partial void OnEndTimeChanging(int value);
		partial void OnEndTimeChanged();
		partial void OnIntervalChanging(int value);
		partial void OnIntervalChanged();
		partial void OnDataChanging(string value);
		partial void OnDataChanged();
		partial void OnDoneChanging(bool value);
		partial void OnDoneChanged();
		partial void OnFailedChanging(bool value);
		partial void OnFailedChanged();
		#endregion

		public Schedule()
		{
			// Runs the OnCreated hook, if one exists, both for new instances and for those LINQ to
			// SQL builds from query results.
			OnCreated();
		}

		/// <summary>
		/// IsDbGenerated with AutoSync.OnInsert makes SubmitChanges read the new identity back into
		/// _ScheduleId after an insert. A second Save on the same instance therefore takes the
		/// update branch.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ScheduleId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int ScheduleId
		{
			get
			{
				return this._ScheduleId;
			}
			set
			{
				// The equality check keeps repeated assignments of the same value from raising
				// events or marking the entity as changed.
				if ((this._ScheduleId != value))
				{
					this.OnScheduleIdChanging(value);
					// PropertyChanging is raised before the field is written because LINQ to SQL
					// change tracking keeps the original values when it sees this event. Raising
					// it after the write would record the new value as the original.
					this.SendPropertyChanging();
					this._ScheduleId = value;
					// The name passed here must match the property exactly, or bindings that
					// listen to PropertyChanged miss the update.
					this.SendPropertyChanged("ScheduleId");
					this.OnScheduleIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SchName", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string SchName
		{
			get
			{
				return this._SchName;
			}
			set
			{
				if ((this._SchName != value))
				{
					this.OnSchNameChanging(value);
					this.SendPropertyChanging();
					this._SchName = value;
					this.SendPropertyChanged("SchName");
					this.OnSchNameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SchDescription", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string SchDescription
		{
			get
			{
				return this._SchDescription;
			}
			set
			{
				if ((this._SchDescription != value))
				{
					this.OnSchDescriptionChanging(value);
					this.SendPropertyChanging();
					this._SchDescription = value;
					this.SendPropertyChanged("SchDescription");
					this.OnSchDescriptionChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SchList", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string SchList
		{
			get
			{
				return this._SchList;
			}
			set
			{
				if ((this._SchList != value))
				{
					this.OnSchListChanging(value);
					this.SendPropertyChanging();
					this._SchList = value;
					this.SendPropertyChanged("SchList");
					this.OnSchListChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SchType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SchType
		{
			get
			{
				return this._SchType;
			}
			set
			{
				if ((this._SchType != value))
				{
					this.OnSchTypeChanging(value);
					this.SendPropertyChanging();
					this._SchType = value;
					this.SendPropertyChanged("SchType");
					this.OnSchTypeChanged();
				}
			}
		}

		/// <summary>
		/// TriggerTime drives every finder below, both as a filter and as the sort order.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TriggerTime", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public DateTime TriggerTime
		{
			get
			{
				return this._TriggerTime;
			}
			set
			{
				if ((this._TriggerTime != value))
				{
					this.OnTriggerTimeChanging(value);
					this.SendPropertyChanging();
					this._TriggerTime = value;
					this.SendPropertyChanged("TriggerTime");
					this.OnTriggerTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Id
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Duration", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Duration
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Frequency", DbType="TinyInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public byte Frequency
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mask", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Mask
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Style", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Style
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Data", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string Data
		{
			get
			{
				return this._Data;
			}
			set
			{
				if ((this._Data != value))
				{
					this.OnDataChanging(value);
					this.SendPropertyChanging();
					this._Data = value;
					this.SendPropertyChanged("Data");
					this.OnDataChanged();
				}
			}
		}

		/// <summary>
		/// Done and Failed are separate bits. FindOverdue treats a row as pending only while both
		/// are false, but FindFutureSchedules tests only Done.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Done", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Done
		{
			get
			{
				return this._Done;
			}
			set
			{
				if ((this._Done != value))
				{
					this.OnDoneChanging(value);
					this.SendPropertyChanging();
					this._Done = value;
					this.SendPropertyChanged("Done");
					this.OnDoneChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Failed", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Failed
		{
			get
			{
				return this._Failed;
			}
			set
			{
				if ((this._Failed != value))
				{
					this.OnFailedChanging(value);
					this.SendPropertyChanging();
					this._Failed = value;
					this.SendPropertyChanged("Failed");
					this.OnFailedChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every setter calls this before its field changes. It does nothing when no handler is
		/// subscribed.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds fresh PropertyChangedEventArgs carrying the property's name on each call, unlike
		/// the shared arguments used for PropertyChanging.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns <c>true</c> if this <see cref="Schedule"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return ScheduleId > 0; } }

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			// Each Save opens its own manager and data context and disposes both on exit. The
			// changes go out in one SubmitChanges, and no tracked state carries over to the next
			// call.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// A ScheduleId of zero or less means the row was never inserted. For example,
					// a new Schedule with ScheduleId 0 is inserted; once SubmitChanges syncs back
					// an identity such as 17, the next Save updates instead.
					if (!IsInDatabase)
					{ // this is new entity
						db.Schedule.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Attaching as modified without original values works only because every
						// column uses UpdateCheck.Never and there is no version column. The UPDATE
						// then writes every mapped column and finds the row by ScheduleId alone.
						db.Schedule.Attach(this, true);
					}
					// A database error surfaces as an exception from SubmitChanges. The true
					// result is reached only after the insert or update has gone through.
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Deletes the row whose key equals this instance's ScheduleId. An instance that was never
		/// saved, with ScheduleId 0, skips the database entirely and still returns true.
		/// </summary>
		public bool Delete()
		{
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// The row is selected by key inside this context rather than by attaching
						// this instance, so a detached object can be deleted. If the row is
						// already gone, the query is empty and nothing is deleted.
						var queriedItems = (from p in db.Schedule where p.ScheduleId == ScheduleId select p);
						db.Schedule.DeleteAllOnSubmit<Schedule>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns every schedule, by trigger time.
		/// </summary>
		public static IList<Schedule> FindAll()
		{
			// ToList runs the query before the using blocks dispose the context. Returning the
			// deferred query instead would fail when it is enumerated after disposal.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Schedule.OrderBy(s => s.TriggerTime).ToList();
		}

		/// <summary>
		/// Returns the schedules that are due and neither done nor failed.
		/// </summary>
		public static IList<Schedule> FindOverdue()
		{
			// Reading the clock once sends a single fixed value into the query. The value is local
			// time as DateTime.Now gives it, so stored TriggerTime values are compared as local
			// times.
			DateTime now = DateTime.Now;
			// A row whose TriggerTime equals now counts as overdue here and not as future in
			// FindFutureSchedules, because this test is <= and that one is >.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Schedule.Where(s => s.TriggerTime <= now && !s.Done && !s.Failed).OrderBy(s => s.TriggerTime).ToList();
		}

		/// <summary>
		/// Returns the schedules that failed on some of their controllers.
		/// </summary>
		public static IList<Schedule> FindFailedSchedules()
		{
			// Filters on Failed alone, so a row flagged both Done and Failed is still returned.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Schedule.Where(s => s.Failed).OrderBy(s => s.TriggerTime).ToList();
		}

		/// <summary>
		/// Returns the schedules still to come.
		/// </summary>
		public static IList<Schedule> FindFutureSchedules()
		{
			// Only Done is excluded, so a future row flagged Failed still appears here. A row due
			// exactly now is left to FindOverdue.
			DateTime now = DateTime.Now;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Schedule.Where(s => s.TriggerTime > now && !s.Done).OrderBy(s => s.TriggerTime).ToList();
		}
	}
}
