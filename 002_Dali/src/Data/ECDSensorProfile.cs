/*
 * Maps one row of the dbo.ECDSensorProfile table for LINQ to SQL, together with a set of unmapped
 * flags and lazily loaded child records. Each mapped setter raises PropertyChanging and then
 * PropertyChanged, and only when the value actually differs; a DataContext uses this to track
 * edits and bound views use it to refresh. PE settings and four target slots are fetched on first
 * read, each with its own short-lived context. Save writes the profile first so that its identity
 * key can be copied onto those children before they are saved. DecodeValues turns the stored Mode
 * code into PIR, lux and detection-mode flags, and EncodeValues folds them back, so callers edit
 * the flags between the two calls.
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

	/// <summary>
	/// Entity for dbo.ECDSensorProfile. Every column is marked UpdateCheck.Never, and Timestamp is
	/// the version member. This is what lets Save attach a detached instance as modified without
	/// holding its original values.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSensorProfile")]
	public class ECDSensorProfile : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		/// <summary>
		/// One shared instance with an empty property name is used for every PropertyChanging
		/// event, so listeners of that event cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// IsArcLevel compares OnMode with this value.
		/// </summary>
		public const int ARCLEVEL_MODE = 2;

        /// <summary>
        /// DetectionMode values. DecodeValues and EncodeValues translate between them and the
        /// stored Mode code, and the DetectionMode setter uses them to derive IsPIREnabled.
        /// </summary>
        public const int MODE_ABSENCE_DETECTION = 0;

        public const int MODE_PRESENCE_DETECTION = 1;

        public const int MODE_DISABLED = 2;

        public const int DefaultMODSensitivity = 2;

        public const int WarnSequenceNoAction = 7;

        public const int DetectionNoAction = 4;

		private int _SensorProfileId;

		private int _AdvancedFunction;

		private int _OverrideTime;

		private int _PowerOnMode;

		private int _IdleOffTime;

		private int _OffMode;

		private int _OnMode;

		private int _OnLevel;

		private int _Mode;

		private int _ListenOnMode;

		private int _ListenOffMode;

		private int _PIRSensitivity;

		private double _TargetLuxHighBytes;

		private int _TargetLuxLowBytes;

		private int _LuxTolerance;

		private int _LightActionTime;

		private int _LightStepTime;

		private int _QueryStatus;

		private int _ComfortLevel;

		private int _SensorRange;

		private int _SensorId;

		private System.Data.Linq.Binary _Timestamp;
		
		private short _WarnMode;

		private EntityRef<ECDSensor> _ECDSensor;

		/// <summary>
		/// The sensor reference starts empty and unloaded. The SensorId setter keeps working until
		/// something is loaded into or assigned to this reference.
		/// </summary>
		public ECDSensorProfile()
		{
			this._ECDSensor = default(EntityRef<ECDSensor>);
		}
		
		/// <summary>
		/// Identity key. AutoSync.OnInsert copies the database-generated value back after
		/// SubmitChanges, and Save relies on that to hand the new key to child records.
		/// IsInDatabase treats 0 as not yet inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorProfileId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SensorProfileId
		{
			get
			{
				return this._SensorProfileId;
			}
			set
			{
				// The equality guard stops events firing on a no-op assignment, so the change
				// tracker does not see the entity as dirty.
				if ((this._SensorProfileId != value))
				{
					this.SendPropertyChanging();
					this._SensorProfileId = value;
					this.SendPropertyChanged("SensorProfileId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AdvancedFunction", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int AdvancedFunction
		{
			get
			{
				return this._AdvancedFunction;
			}
			set
			{
				if ((this._AdvancedFunction != value))
				{
					this.SendPropertyChanging();
					this._AdvancedFunction = value;
					this.SendPropertyChanged("AdvancedFunction");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OverrideTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int OverrideTime
		{
			get
			{
				return this._OverrideTime;
			}
			set
			{
				if ((this._OverrideTime != value))
				{
					this.SendPropertyChanging();
					this._OverrideTime = value;
					this.SendPropertyChanged("OverrideTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PowerOnMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PowerOnMode
		{
			get
			{
				return this._PowerOnMode;
			}
			set
			{
				if ((this._PowerOnMode != value))
				{
					this.SendPropertyChanging();
					this._PowerOnMode = value;
					this.SendPropertyChanged("PowerOnMode");
					// PowerOnModeValue is derived from this field, so its change is raised as
					// well.
					this.OnPowerOnModeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IdleOffTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int IdleOffTime
		{
			get
			{
				return this._IdleOffTime;
			}
			set
			{
				if ((this._IdleOffTime != value))
				{
					this.SendPropertyChanging();
					this._IdleOffTime = value;
					this.SendPropertyChanged("IdleOffTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OffMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int OffMode
		{
			get
			{
				return this._OffMode;
			}
			set
			{
				if ((this._OffMode != value))
				{
					this.SendPropertyChanging();
					this._OffMode = value;
					this.SendPropertyChanged("OffMode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OnMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int OnMode
		{
			get
			{
				return this._OnMode;
			}
			set
			{
				if ((this._OnMode != value))
				{
					this.SendPropertyChanging();
					this._OnMode = value;
					this.SendPropertyChanged("OnMode");
					// IsArcLevel is derived from OnMode, so a change notification for it follows.
					this.OnOnModeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OnLevel", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int OnLevel
		{
			get
			{
				return this._OnLevel;
			}
			set
			{
				if ((this._OnLevel != value))
				{
					this.SendPropertyChanging();
					this._OnLevel = value;
					this.SendPropertyChanged("OnLevel");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Mode
		{
			get
			{
				return this._Mode;
			}
			set
			{
				if ((this._Mode != value))
				{
					this.SendPropertyChanging();
					this._Mode = value;
					this.SendPropertyChanged("Mode");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ListenOnMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ListenOnMode
		{
			get
			{
				return this._ListenOnMode;
			}
			set
			{
				if ((this._ListenOnMode != value))
				{
					this.SendPropertyChanging();
					this._ListenOnMode = value;
					this.SendPropertyChanged("ListenOnMode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ListenOffMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ListenOffMode
		{
			get
			{
				return this._ListenOffMode;
			}
			set
			{
				if ((this._ListenOffMode != value))
				{
					this.SendPropertyChanging();
					this._ListenOffMode = value;
					this.SendPropertyChanged("ListenOffMode");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PIRSensitivity", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PIRSensitivity
		{
			get
			{
				return this._PIRSensitivity;
			}
			set
			{
				if ((this._PIRSensitivity != value))
				{
					this.SendPropertyChanging();
					this._PIRSensitivity = value;
					this.SendPropertyChanged("PIRSensitivity");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TargetLuxHighBytes", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double TargetLuxHighBytes
		{
			get
			{
				return this._TargetLuxHighBytes;
			}
			set
			{
				if ((this._TargetLuxHighBytes != value))
				{
					this.SendPropertyChanging();
					this._TargetLuxHighBytes = value;
					this.SendPropertyChanged("TargetLuxHighBytes");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TargetLuxLowBytes", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TargetLuxLowBytes
		{
			get
			{
				return this._TargetLuxLowBytes;
			}
			set
			{
				if ((this._TargetLuxLowBytes != value))
				{
					this.SendPropertyChanging();
					this._TargetLuxLowBytes = value;
					this.SendPropertyChanged("TargetLuxLowBytes");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LuxTolerance", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LuxTolerance
		{
			get
			{
				return this._LuxTolerance;
			}
			set
			{
				if ((this._LuxTolerance != value))
				{
					this.SendPropertyChanging();
					this._LuxTolerance = value;
					this.SendPropertyChanged("LuxTolerance");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LightActionTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LightActionTime
		{
			get
			{
				return this._LightActionTime;
			}
			set
			{
				if ((this._LightActionTime != value))
				{
					this.SendPropertyChanging();
					this._LightActionTime = value;
					this.SendPropertyChanged("LightActionTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LightStepTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LightStepTime
		{
			get
			{
				return this._LightStepTime;
			}
			set
			{
				if ((this._LightStepTime != value))
				{
					this.SendPropertyChanging();
					this._LightStepTime = value;
					this.SendPropertyChanged("LightStepTime");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_QueryStatus", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int QueryStatus
		{
			get
			{
				return this._QueryStatus;
			}
			set
			{
				if ((this._QueryStatus != value))
				{
					this.SendPropertyChanging();
					this._QueryStatus = value;
					this.SendPropertyChanged("QueryStatus");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ComfortLevel", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ComfortLevel
		{
			get
			{
				return this._ComfortLevel;
			}
			set
			{
				if ((this._ComfortLevel != value))
				{
					this.SendPropertyChanging();
					this._ComfortLevel = value;
					this.SendPropertyChanged("ComfortLevel");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorRange", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SensorRange
		{
			get
			{
				return this._SensorRange;
			}
			set
			{
				if ((this._SensorRange != value))
				{
					this.SendPropertyChanging();
					this._SensorRange = value;
					this.SendPropertyChanged("SensorRange");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SensorId
		{
			get
			{
				return this._SensorId;
			}
			set
			{
				if ((this._SensorId != value))
				{
					// Once the ECDSensor reference has been loaded or assigned, changing the key
					// directly throws ForeignKeyReferenceAlreadyHasValueException, so the key
					// cannot drift away from the associated object.
					if (this._ECDSensor.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SensorId = value;
					this.SendPropertyChanged("SensorId");
				}
			}
		}
		
		/// <summary>
		/// Row version written by the server. AutoSync.Always refreshes it after every insert and
		/// update, and IsVersion makes it the concurrency check for Attach(this, true) in Save.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary Timestamp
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_WarnMode", DbType="smallint NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short WarnMode
		{
			get
			{
				return this._WarnMode;
			}
			set
			{
				if ((this._WarnMode != value))
				{
					this.SendPropertyChanging();
					this._WarnMode = value;
					this.SendPropertyChanged("WarnMode");
				}
			}
		}

		/// <summary>
		/// Association on SensorId. The setter only replaces the referenced entity; SensorId is not
		/// written here.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ECDSensor_ECDSensorProfile", Storage="_ECDSensor", ThisKey="SensorId", OtherKey="SensorId", IsForeignKey=true)]
		public ECDSensor ECDSensor
		{
			get
			{
				return this._ECDSensor.Entity;
			}
			set
			{
				if ((this._ECDSensor.Entity != value))
				{
					this.SendPropertyChanging();
					this._ECDSensor.Entity = value;
					this.SendPropertyChanged("ECDSensor");
				}
			}
		}

		#region Property Changing

		public event PropertyChangingEventHandler PropertyChanging;

		#endregion

		#region Property Changed

		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before the field is assigned, so a tracking DataContext can capture the old state
		/// first.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new event-args object is built for each call, carrying the property name.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
		
		#region Common.IData methods
        /// <summary>
        /// Never returns less than 1. A stored PowerOnMode of 0 or less reads as 1, and the same
        /// rule applies on write: setting 0 or -3 stores 1, while 5 stores 5. Writing through
        /// PowerOnMode keeps the column notifications and the PowerOnModeValue notification in one
        /// path.
        /// </summary>
        public int PowerOnModeValue
        {
            get { return _PowerOnMode > 0 ? _PowerOnMode : 1; }
            set { PowerOnMode = value > 0 ? value : 1; }
        }

        /// <summary>
        /// Relies on the identity column: a new instance keeps 0 until its insert has been
        /// submitted and AutoSync has copied the key back.
        /// </summary>
        public bool IsInDatabase
        {
            get { return SensorProfileId > 0; }
        }

        /// <summary>
        /// Held only in memory, with no Column attribute. Its setter raises PropertyChanged but not
        /// PropertyChanging.
        /// </summary>
        protected ECDSwitchProfile _SwitchProfile;
        public ECDSwitchProfile SwitchProfile
        {
            get { return _SwitchProfile; }
            set
            {
                if (_SwitchProfile != value)
                {
                    _SwitchProfile = value;
                    SendPropertyChanged("SwitchProfile");
                }
            }
        }

        /// <summary>
        /// The nullable flag records whether a lookup has run. null means not queried yet, true
        /// means a row was found, and false means none exists, so an absent row is not queried
        /// again on every read.
        /// </summary>
        protected ECDSensorProfilePE _PESettings;
        protected bool? _PESettingsAvailable;
        public ECDSensorProfilePE PESettings
        {
            get
            {
                // The query is skipped once a lookup has run or a value has been assigned. It
                // filters on the current SensorProfileId, so an unsaved profile searches with 0.
                if (_PESettingsAvailable == null && _PESettings == null)
                {
                    using (DALIBuildings dc = Common.DaliHelper.GetDB())
                    {
                        var q = from s in dc.ECDSensorProfilePE
                                    where s.SensorProfileId == SensorProfileId
                                    select s;
                        if (q.Any())
                        {
                            // Any() and then First() run two queries inside the same context. Only
                            // the first matching row is kept.
                            _PESettings = q.First();
                            _PESettingsAvailable = true;
                        }
                        else
                        {
                            _PESettingsAvailable = false;
                        }
                    }
                }
                return _PESettings;
            }
            // Assignment leaves _PESettingsAvailable alone. Setting null therefore does not
            // restart the lookup if it has already run.
            set
            {
                _PESettings = value;
                SendPropertyChanged("PESettings");
            }
        }

        /// <summary>
        /// Loaded once per instance and then cached. Later database changes are not seen until
        /// UpdateChildren replaces the list.
        /// </summary>
        protected IList<ECDSensorTarget> _Targets;
        public IList<ECDSensorTarget> Targets
        {
            get
            {
                if (_Targets == null)
                {
                    using (DALIBuildings dc = Common.DaliHelper.GetDB())
                    {
                        IQueryable<ECDSensorTarget> q = from s in dc.ECDSensorTarget
                                                            where s.SensorProfileId == SensorProfileId
                                                            select s;
                        _Targets = q.ToList();
                    }
                    while (_Targets.Count() < 4) _Targets.Add(new ECDSensorTarget());
                }
                return _Targets;
            }
        }
        public ECDSensorTarget Target1
        {
            // Each slot accessor returns null unless the list holds exactly four entries. If five
            // or more were loaded, all four slots read as null.
            get { return Targets.Count() == 4 ? Targets[0] : null; }
        }

        public ECDSensorTarget Target2
        {
            get { return Targets.Count() == 4 ? Targets[1] : null; }
        }

        public ECDSensorTarget Target3
        {
            get { return Targets.Count() == 4 ? Targets[2] : null; }
        }

        public ECDSensorTarget Target4
        {
            get { return Targets.Count() == 4 ? Targets[3] : null; }
        }

        /// <summary>
        /// True when OnMode equals ARCLEVEL_MODE (2). OnOnModeChanged raises the change for this
        /// property.
        /// </summary>
        public bool IsArcLevel
        {
            get
            {
                return _OnMode == ARCLEVEL_MODE;
            }
        }

        /// <summary>
        /// This flag and the flags below have no Column attribute, so LINQ to SQL neither loads nor
        /// stores them. Their setters raise PropertyChanged only.
        /// </summary>
        protected bool _IsLuxEnabled;
        public bool IsLuxEnabled { get { return _IsLuxEnabled; } set { if (_IsLuxEnabled != value) 
        { _IsLuxEnabled = value; SendPropertyChanged("IsLuxEnabled"); } } }
        protected bool _IsPIREnabled;
        public bool IsPIREnabled { get { return _IsPIREnabled; } set { if (_IsPIREnabled != value) 
        { _IsPIREnabled = value; SendPropertyChanged("IsPIREnabled"); } } }

        protected bool _IsEnableMotionOn;
        public bool IsEnableMotionOn
        {
            get { return _IsEnableMotionOn; }
            set
            {
                if (_IsEnableMotionOn != value)
                {
                    _IsEnableMotionOn = value;
                    SendPropertyChanged("IsEnableMotionOn");
                }
            }
        }

        protected bool _IsLuxDisabledForScenes;
        public bool IsLuxDisabledForScenes { get { return _IsLuxDisabledForScenes; } set { if (_IsLuxDisabledForScenes != value) 
        { _IsLuxDisabledForScenes = value; SendPropertyChanged("IsLuxDisabledForScenes"); } } }

        protected bool _IsAdjustTargetDynamically;
        public bool IsAdjustTargetDynamically { get { return _IsAdjustTargetDynamically; } set { if (_IsAdjustTargetDynamically != value) 
        { _IsAdjustTargetDynamically = value; SendPropertyChanged("IsAdjustTargetDynamically"); } } }

        protected bool _IsTwilightSwitchEnabled;
        public bool IsTwilightSwitchEnabled { get { return _IsTwilightSwitchEnabled; } set { if (_IsTwilightSwitchEnabled != value) 
        { _IsTwilightSwitchEnabled = value; SendPropertyChanged("IsTwilightSwitchEnabled"); } } }

        /// <summary>
        /// Also held only in memory. Changing it updates IsPIREnabled: presence (1) and absence (0)
        /// both enable PIR, and disabled (2) clears it. Assigning the current value does nothing,
        /// so IsPIREnabled is not refreshed then.
        /// </summary>
        protected int _DetectionMode;
        public int DetectionMode
        {
            get { return _DetectionMode; }
            set
            {
                if (_DetectionMode != value)
                {
                    _DetectionMode = value;
                    SendPropertyChanged("DetectionMode");
                    IsPIREnabled = _DetectionMode == MODE_PRESENCE_DETECTION || _DetectionMode == MODE_ABSENCE_DETECTION;
                }
            }
        }

        protected bool _IsLastOn;
        public bool IsLastOn { get { return _IsLastOn; } set { if (_IsLastOn != value) 
        { _IsLastOn = value; SendPropertyChanged("IsLastOn"); } } }

        protected bool _IsTriggeredByOthers;
        public bool IsTriggeredByOthers { get { return _IsTriggeredByOthers; } set { if (_IsTriggeredByOthers != value) 
        { _IsTriggeredByOthers = value; SendPropertyChanged("IsTriggeredByOthers"); } } }

        protected bool _IsPingDelayEnabled;
        public bool IsPingDelayEnabled { get { return _IsPingDelayEnabled; } set { if (_IsPingDelayEnabled != value) 
        { _IsPingDelayEnabled = value; SendPropertyChanged("IsPingDelayEnabled"); } } }

        protected short _PingDelayIndex;
        public short PingDelayIndex { get { return _PingDelayIndex; } set { if (_PingDelayIndex != value) 
        { _PingDelayIndex = value; SendPropertyChanged("PingDelayIndex"); } } }

        protected bool _IsSensorPingEnabled;
        public bool IsSensorPingEnabled { get { return _IsSensorPingEnabled; } set { if (_IsSensorPingEnabled != value) 
        { _IsSensorPingEnabled = value; SendPropertyChanged("IsSensorPingEnabled"); } } }

        protected bool _IsProfile1;
        public bool IsProfile1 { get { return _IsProfile1; } set { if (_IsProfile1 != value) 
        { _IsProfile1 = value; SendPropertyChanged("IsProfile1"); } } }

        protected bool _IsAdvSettingsApplicable;
        public bool IsAdvSettingsApplicable { get { return _IsAdvSettingsApplicable; } set { if (_IsAdvSettingsApplicable != value) 
        { _IsAdvSettingsApplicable = value; SendPropertyChanged("IsAdvSettingsApplicable"); } } }

        private void OnOnModeChanged()
        {
            SendPropertyChanged("IsArcLevel");
        }

        private void OnPowerOnModeChanged()
        {
            SendPropertyChanged("PowerOnModeValue");
        }

        private bool _IsLegacyModeApplicable;
        public bool IsLegacyModeApplicable { get { return _IsLegacyModeApplicable; } set { if (_IsLegacyModeApplicable != value) 
        { _IsLegacyModeApplicable = value; SendPropertyChanged("IsLegacyModeApplicable"); } } }
        
        /// <summary>
        /// Always returns true; errors surface as exceptions. The profile row is written and
        /// submitted first so that a newly inserted row has its identity key. That key is then
        /// stamped on the cached PE settings and targets, which are saved through their own Save
        /// methods. Children that were never read or assigned are not touched.
        /// </summary>
        public bool Save()
        {
            using (Common.ConnectionManager cm = Common.ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    // New rows are queued for insert. Existing rows are attached as modified,
                    // which relies on all columns using UpdateCheck.Never plus the Timestamp
                    // version.
                    if (IsInDatabase==false)
                    {
                        dc.ECDSensorProfile.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Clearing the sensor reference before Attach stops an ECDSensor loaded by
                        // another context from being attached along with this profile.
                        _ECDSensor = default(EntityRef<ECDSensor>);
                        dc.ECDSensorProfile.Attach(this, true);
                    }
                    dc.SubmitChanges();
                }
            }
            // These checks read the backing fields rather than the properties, so Save never
            // triggers a lazy load.
            if (_PESettings != null)
            {
                _PESettings.SensorProfileId = SensorProfileId;
                _PESettings.Save();
            }
            if (_Targets != null)
            {
                foreach (ECDSensorTarget target in _Targets)
                {
                    target.SensorProfileId = SensorProfileId;
                    target.Save();
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns true. Reading PESettings and Targets here triggers their lazy loads, so
        /// any stored children are found even if they were never read before. They are deleted
        /// before the profile row, which is removed through a query on its key, so this instance
        /// never has to be attached to the context.
        /// </summary>
        public bool Delete()
        {
            using (Common.ConnectionManager cm = Common.ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    if (PESettings != null) PESettings.Delete();
                    // The loaded list can include blank targets added by the padding in Targets,
                    // and each of them gets its own Delete call as well.
                    foreach (ECDSensorTarget target in Targets)
                    {
                        target.Delete();
                    }
                    var q = from p in dc.ECDSensorProfile
                            where p.SensorProfileId == this.SensorProfileId
                            select p;
                    dc.ECDSensorProfile.DeleteAllOnSubmit(q);
                    dc.SubmitChanges();
                }
            }
            return true;
        }

        #region "Conversion from Legacy ECDSensor to current ECDSensor"
        
        /// <summary>
        /// Maps the stored Mode code onto the flags: 1 sets PIR and lux on, 2 sets PIR only, 3 sets
        /// lux only, and 4 sets both off. Any other code leaves both flags as they were.
        /// DetectionMode is then derived: with PIR on, IsEnableMotionOn picks presence (1) or
        /// absence (0), otherwise it becomes disabled (2). For example, Mode 3 gives IsPIREnabled
        /// false and DetectionMode 2.
        /// </summary>
        public void DecodeValues()
        {
            switch (_Mode)
            {
                case 1:
                    IsPIREnabled = true;
                    IsLuxEnabled = true;
                    break;
                case 2:
                    IsPIREnabled = true;
                    IsLuxEnabled = false;
                    break;
                case 3:
                    IsPIREnabled = false;
                    IsLuxEnabled = true;
                    break;
                case 4:
                    IsPIREnabled = false;
                    IsLuxEnabled = false;
                    break;
            }
            if (IsPIREnabled == true)
            {
                // The DetectionMode setter sets IsPIREnabled again from the chosen value, and the
                // result agrees with the branch taken here.
                DetectionMode = (IsEnableMotionOn == true) ? MODE_PRESENCE_DETECTION : MODE_ABSENCE_DETECTION;
            }
            else
            {
                DetectionMode = MODE_DISABLED;
            }
        }

        /// <summary>
        /// Inverse of DecodeValues, driven by DetectionMode and IsLuxEnabled. IsPIREnabled is not
        /// read. For example, DetectionMode 1 with lux off sets _IsEnableMotionOn to true and _Mode
        /// to 2. Disabled with lux on gives 3. The backing fields are written directly, so no
        /// PropertyChanging or PropertyChanged events are raised for Mode or IsEnableMotionOn.
        /// </summary>
        public void EncodeValues()
        {
            if (DetectionMode == MODE_DISABLED)
            {
                _Mode= (IsLuxEnabled==true) ? 3 : 4;
            }
            else
            {
                // The motion flag is only rewritten when detection is enabled. In the disabled
                // case it keeps its previous value.
                _IsEnableMotionOn = DetectionMode == MODE_PRESENCE_DETECTION;
                _Mode = (IsLuxEnabled == true) ? 1 : 2;
            }
        }

        
        /// <summary>
        /// Replaces the cached children without notifications, so the next Save writes exactly
        /// these. _PESettingsAvailable is left untouched: passing null for peSettings before any
        /// lookup lets a later PESettings read query the database again. Passing null for targets
        /// lets Targets reload and pad the list on its next read.
        /// </summary>
        public void UpdateChildren(ECDSensorProfilePE peSettings, IList<ECDSensorTarget> targets)
        {
            _PESettings = peSettings;
            _Targets = targets;
        }

        #endregion
        #endregion
    }
}

#pragma warning restore 1591
