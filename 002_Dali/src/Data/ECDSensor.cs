namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;
	using Dali.Common;
	using Lorsalix.App.Common;

	/// <summary>
	/// The sensor part of an extended control device (multi-sensor, PIR sensor, PE sensor), linked to its
	/// Point through DeviceSensor. Like ECDSwitch, several columns pack one bit per profile (bit i for
	/// profile i): DecodeProfiles spreads them over the four ECDSensorProfile objects, EncodeProfiles packs
	/// them back. A multi-sensor also has a switch, linked to the same Point through DeviceSwitch.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSensor")]
	public partial class ECDSensor : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SensorId;

		private int _SensorTargetRatios;

		private int _SensorComfortTargets;

		private int _MotionOn;

		private int _TriggeredByOthers;

		private int _LastOn;

		private int _PEOffOnScene;

		private int _LuxFollowing;

		private System.Nullable<short> _TwilightEnabled;

		private short _Ping;

		private short _PermissionMode;

		private short _PowerOnMode;

		private bool _IsLegacyMode;

		private bool _IsLuxLevelPolled;

		private System.Data.Linq.Binary _Timestamp;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSensorIdChanging(int value);
		partial void OnSensorIdChanged();
		partial void OnSensorTargetRatiosChanging(int value);
		partial void OnSensorTargetRatiosChanged();
		partial void OnSensorComfortTargetsChanging(int value);
		partial void OnSensorComfortTargetsChanged();
		partial void OnMotionOnChanging(int value);
		partial void OnMotionOnChanged();
		partial void OnTriggeredByOthersChanging(int value);
		partial void OnTriggeredByOthersChanged();
		partial void OnLastOnChanging(int value);
		partial void OnLastOnChanged();
		partial void OnPEOffOnSceneChanging(int value);
		partial void OnPEOffOnSceneChanged();
		partial void OnLuxFollowingChanging(int value);
		partial void OnLuxFollowingChanged();
		partial void OnTwilightEnabledChanging(System.Nullable<short> value);
		partial void OnTwilightEnabledChanged();
		partial void OnPingChanging(short value);
		partial void OnPingChanged();
		partial void OnPermissionModeChanging(short value);
		partial void OnPermissionModeChanged();
		partial void OnPowerOnModeChanging(short value);
		partial void OnPowerOnModeChanged();
		partial void OnIsLegacyModeChanging(bool value);
		partial void OnIsLegacyModeChanged();
		partial void OnIsLuxLevelPolledChanging(bool value);
		partial void OnIsLuxLevelPolledChanged();
		partial void OnTimestampChanging(System.Data.Linq.Binary value);
		partial void OnTimestampChanged();
		#endregion

		public ECDSensor()
		{
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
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
					this.OnSensorIdChanging(value);
					this.SendPropertyChanging();
					this._SensorId = value;
					this.SendPropertyChanged("SensorId");
					this.OnSensorIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorTargetRatios", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SensorTargetRatios
		{
			get
			{
				return this._SensorTargetRatios;
			}
			set
			{
				if ((this._SensorTargetRatios != value))
				{
					this.OnSensorTargetRatiosChanging(value);
					this.SendPropertyChanging();
					this._SensorTargetRatios = value;
					this.SendPropertyChanged("SensorTargetRatios");
					this.OnSensorTargetRatiosChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorComfortTargets", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SensorComfortTargets
		{
			get
			{
				return this._SensorComfortTargets;
			}
			set
			{
				if ((this._SensorComfortTargets != value))
				{
					this.OnSensorComfortTargetsChanging(value);
					this.SendPropertyChanging();
					this._SensorComfortTargets = value;
					this.SendPropertyChanged("SensorComfortTargets");
					this.OnSensorComfortTargetsChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MotionOn", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int MotionOn
		{
			get
			{
				return this._MotionOn;
			}
			set
			{
				if ((this._MotionOn != value))
				{
					this.OnMotionOnChanging(value);
					this.SendPropertyChanging();
					this._MotionOn = value;
					this.SendPropertyChanged("MotionOn");
					this.OnMotionOnChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TriggeredByOthers", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TriggeredByOthers
		{
			get
			{
				return this._TriggeredByOthers;
			}
			set
			{
				if ((this._TriggeredByOthers != value))
				{
					this.OnTriggeredByOthersChanging(value);
					this.SendPropertyChanging();
					this._TriggeredByOthers = value;
					this.SendPropertyChanged("TriggeredByOthers");
					this.OnTriggeredByOthersChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastOn", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LastOn
		{
			get
			{
				return this._LastOn;
			}
			set
			{
				if ((this._LastOn != value))
				{
					this.OnLastOnChanging(value);
					this.SendPropertyChanging();
					this._LastOn = value;
					this.SendPropertyChanged("LastOn");
					this.OnLastOnChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PEOffOnScene", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PEOffOnScene
		{
			get
			{
				return this._PEOffOnScene;
			}
			set
			{
				if ((this._PEOffOnScene != value))
				{
					this.OnPEOffOnSceneChanging(value);
					this.SendPropertyChanging();
					this._PEOffOnScene = value;
					this.SendPropertyChanged("PEOffOnScene");
					this.OnPEOffOnSceneChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LuxFollowing", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int LuxFollowing
		{
			get
			{
				return this._LuxFollowing;
			}
			set
			{
				if ((this._LuxFollowing != value))
				{
					this.OnLuxFollowingChanging(value);
					this.SendPropertyChanging();
					this._LuxFollowing = value;
					this.SendPropertyChanged("LuxFollowing");
					this.OnLuxFollowingChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TwilightEnabled", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> TwilightEnabled
		{
			get
			{
				return this._TwilightEnabled;
			}
			set
			{
				if ((this._TwilightEnabled != value))
				{
					this.OnTwilightEnabledChanging(value);
					this.SendPropertyChanging();
					this._TwilightEnabled = value;
					this.SendPropertyChanged("TwilightEnabled");
					this.OnTwilightEnabledChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Ping", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Ping
		{
			get
			{
				return this._Ping;
			}
			set
			{
				if ((this._Ping != value))
				{
					this.OnPingChanging(value);
					this.SendPropertyChanging();
					this._Ping = value;
					this.SendPropertyChanged("Ping");
					this.OnPingChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PermissionMode", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short PermissionMode
		{
			get
			{
				return this._PermissionMode;
			}
			set
			{
				if ((this._PermissionMode != value))
				{
					this.OnPermissionModeChanging(value);
					this.SendPropertyChanging();
					this._PermissionMode = value;
					this.SendPropertyChanged("PermissionMode");
					this.OnPermissionModeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PowerOnMode", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short PowerOnMode
		{
			get
			{
				return this._PowerOnMode;
			}
			set
			{
				if ((this._PowerOnMode != value))
				{
					this.OnPowerOnModeChanging(value);
					this.SendPropertyChanging();
					this._PowerOnMode = value;
					this.SendPropertyChanged("PowerOnMode");
					this.OnPowerOnModeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsLegacyMode", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsLegacyMode
		{
			get
			{
				return this._IsLegacyMode;
			}
			set
			{
				if ((this._IsLegacyMode != value))
				{
					this.OnIsLegacyModeChanging(value);
					this.SendPropertyChanging();
					this._IsLegacyMode = value;
					this.SendPropertyChanged("IsLegacyMode");
					this.OnIsLegacyModeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsLuxLevelPolled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsLuxLevelPolled
		{
			get
			{
				return this._IsLuxLevelPolled;
			}
			set
			{
				if ((this._IsLuxLevelPolled != value))
				{
					this.OnIsLuxLevelPolledChanging(value);
					this.SendPropertyChanging();
					this._IsLuxLevelPolled = value;
					this.SendPropertyChanged("IsLuxLevelPolled");
					this.OnIsLuxLevelPolledChanged();
				}
			}
		}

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
					this.OnTimestampChanging(value);
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
					this.OnTimestampChanged();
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

		#region Custom methods.

		/// <summary>
		/// The number of profiles of a sensor, one for each bit slot of the packed columns.
		/// </summary>
		public const int PROFILE_COUNT = 4;

		protected int _FirmwareRevision;

		protected ECDSwitch _Switch;

		protected bool _IsSwitchLoaded;

		protected IList<ECDSensorProfile> _Profiles;

		/// <summary>
		/// Indicates whether the sensor has been stored in the database.
		/// </summary>
		public bool IsInDatabase
		{
			// The identity column is assigned by the database, so an unsaved sensor still has 0.
			get { return this.SensorId > 0; }
		}

		/// <summary>
		/// Gets or sets the firmware revision. Not a mapped column (as in ECDSwitch).
		/// </summary>
		public int FirmwareRevision
		{
			get { return this._FirmwareRevision; }
			set
			{
				if (this._FirmwareRevision != value)
				{
					this._FirmwareRevision = value;
					this.SendPropertyChanged("FirmwareRevision");
				}
			}
		}

		/// <summary>
		/// The switch of a multi-sensor, or null for a sensor without one. It is the one given to
		/// UpdateChildren; otherwise, for a stored sensor, the switch linked (DeviceSwitch) to the same
		/// Point as this sensor (DeviceSensor), read once.
		/// </summary>
		public ECDSwitch Switch
		{
			get
			{
				if (!this._IsSwitchLoaded && this.IsInDatabase)
				{
					using (ConnectionManager cm = ConnectionManager.GetManager())
					{
						using (DALIBuildings dc = cm.GetDataContext())
						{
							var switches = from ds in dc.DeviceSensor
										   join dsw in dc.DeviceSwitch on ds.DeviceId equals dsw.DeviceId
										   join sw in dc.ECDSwitch on dsw.SwitchId equals sw.SwitchId
										   where ds.SensorId == this.SensorId
										   orderby sw.SwitchId
										   select sw;
							this._Switch = switches.FirstOrDefault();
						}
					}
					this._IsSwitchLoaded = true;
				}
				return this._Switch;
			}
		}

		/// <summary>
		/// The four profiles, read once by SensorId and padded with new, unsaved profiles (as in
		/// ECDSwitch.Profiles), then decoded from the packed columns.
		/// </summary>
		public IList<ECDSensorProfile> Profiles
		{
			get
			{
				if (this._Profiles == null)
				{
					if (this.IsInDatabase)
					{
						using (ConnectionManager cm = ConnectionManager.GetManager())
						{
							using (DALIBuildings dc = cm.GetDataContext())
							{
								var profiles = from p in dc.ECDSensorProfile where p.SensorId == this.SensorId orderby p.SensorProfileId select p;
								this._Profiles = profiles.ToList();
							}
						}
					}
					else
					{
						this._Profiles = new List<ECDSensorProfile>();
					}
					while (this._Profiles.Count() < PROFILE_COUNT)
					{
						this._Profiles.Add(new ECDSensorProfile());
					}
					this.DecodeProfiles();
				}
				return this._Profiles;
			}
		}

		/// <summary>
		/// Replaces the switch and the profiles without decoding; callers call DecodeProfiles next.
		/// A null switch means the sensor has none.
		/// </summary>
		/// <param name="sw">The switch of a multi-sensor, or null.</param>
		/// <param name="profiles">The profiles.</param>
		public void UpdateChildren(ECDSwitch sw, IList<ECDSensorProfile> profiles)
		{
			this._Switch = sw;
			this._IsSwitchLoaded = true;
			this._Profiles = profiles;
		}

		/// <summary>
		/// Spreads the packed columns over the loaded profiles: bit i of MotionOn, TriggeredByOthers,
		/// LastOn, PEOffOnScene, LuxFollowing and TwilightEnabled gives profile i's IsEnableMotionOn,
		/// IsTriggeredByOthers, IsLastOn, IsLuxDisabledForScenes, IsAdjustTargetDynamically and
		/// IsTwilightSwitchEnabled. Profile i also gets the switch's profile i, and then decodes its
		/// own Mode (which needs IsEnableMotionOn first). Does nothing until profiles are loaded.
		/// </summary>
		public void DecodeProfiles()
		{
			if (this._Profiles != null)
			{
				ECDSwitch sw = this.Switch;
				IList<ECDSwitchProfile> switchProfiles = (sw != null) ? sw.Profiles : null;
				int twilightEnabled = this._TwilightEnabled ?? 0;
				for (int i = 0; (i < PROFILE_COUNT) && (i < this._Profiles.Count()); i++)
				{
					ECDSensorProfile profile = this._Profiles[i];
					profile.IsProfile1 = (i == 0);
					profile.IsEnableMotionOn = (BitwiseHelper.GetBit(this._MotionOn, i) == 1);
					profile.IsTriggeredByOthers = (BitwiseHelper.GetBit(this._TriggeredByOthers, i) == 1);
					profile.IsLastOn = (BitwiseHelper.GetBit(this._LastOn, i) == 1);
					profile.IsLuxDisabledForScenes = (BitwiseHelper.GetBit(this._PEOffOnScene, i) == 1);
					profile.IsAdjustTargetDynamically = (BitwiseHelper.GetBit(this._LuxFollowing, i) == 1);
					profile.IsTwilightSwitchEnabled = (BitwiseHelper.GetBit(twilightEnabled, i) == 1);
					profile.SwitchProfile = (switchProfiles != null && i < switchProfiles.Count()) ? switchProfiles[i] : null;
					profile.DecodeValues();
				}
			}
		}

		/// <summary>
		/// The reverse of DecodeProfiles: each loaded profile encodes its Mode, then its flags are
		/// stored into bit i of the packed columns; the other bits are kept. The fields are written
		/// directly, as ECDSwitch.EncodeProfiles does; Save sends every column anyway.
		/// </summary>
		public void EncodeProfiles()
		{
			if (this._Profiles != null)
			{
				int twilightEnabled = this._TwilightEnabled ?? 0;
				for (int i = 0; (i < PROFILE_COUNT) && (i < this._Profiles.Count()); i++)
				{
					ECDSensorProfile profile = this._Profiles[i];
					profile.EncodeValues();
					this._MotionOn = BitwiseHelper.Store(this._MotionOn, profile.IsEnableMotionOn ? 1 : 0, i, 1);
					this._TriggeredByOthers = BitwiseHelper.Store(this._TriggeredByOthers, profile.IsTriggeredByOthers ? 1 : 0, i, 1);
					this._LastOn = BitwiseHelper.Store(this._LastOn, profile.IsLastOn ? 1 : 0, i, 1);
					this._PEOffOnScene = BitwiseHelper.Store(this._PEOffOnScene, profile.IsLuxDisabledForScenes ? 1 : 0, i, 1);
					this._LuxFollowing = BitwiseHelper.Store(this._LuxFollowing, profile.IsAdjustTargetDynamically ? 1 : 0, i, 1);
					twilightEnabled = BitwiseHelper.Store(twilightEnabled, profile.IsTwilightSwitchEnabled ? 1 : 0, i, 1);
				}
				// A missing value stays missing when no profile turns twilight on.
				if (this._TwilightEnabled.HasValue || twilightEnabled != 0)
				{
					this._TwilightEnabled = (short)twilightEnabled;
				}
			}
		}

		/// <summary>
		/// Saves the sensor, then (after SubmitChanges, so a new sensor has its SensorId) its switch
		/// and its profiles, if they were loaded or supplied. Lazy getters are not triggered here.
		/// </summary>
		public bool Save()
		{
			using (ConnectionManager cm = ConnectionManager.GetManager())
			{
				using (DALIBuildings dc = cm.GetDataContext())
				{
					// Encoding must happen before SubmitChanges so the packed columns hold the
					// current profile settings when the row is written.
					this.EncodeProfiles();
					if (!this.IsInDatabase)
					{
						dc.ECDSensor.InsertOnSubmit(this);
					}
					else
					{
						// Every column uses UpdateCheck.Never, and Timestamp is the version member.
						dc.ECDSensor.Attach(this, true);
					}
					dc.SubmitChanges();
				}
			}
			if (this._Switch != null)
			{
				this._Switch.Save();
			}
			if (this._Profiles != null)
			{
				foreach (ECDSensorProfile profile in this._Profiles)
				{
					profile.SensorId = this.SensorId;
					profile.Save();
				}
			}
			return true;
		}

		/// <summary>
		/// Deletes the sensor, its links to points and its profiles. The switch of a multi-sensor is
		/// linked to the Point itself (DeviceSwitch) and is not deleted here.
		/// </summary>
		public bool Delete()
		{
			if (this.IsInDatabase)
			{
				using (ConnectionManager cm = ConnectionManager.GetManager())
				{
					using (DALIBuildings dc = cm.GetDataContext())
					{
						var toDelete = from s in dc.ECDSensor where s.SensorId == this._SensorId select s;
						dc.ECDSensor.DeleteAllOnSubmit(toDelete);
						var ds = from p in dc.DeviceSensor where p.SensorId == this._SensorId select p;
						dc.DeviceSensor.DeleteAllOnSubmit(ds);
						// Clean associated objects.
						foreach (ECDSensorProfile profile in this.Profiles) { profile.Delete(); }
						dc.SubmitChanges();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the points with a sensor whose lux level is polled (IsLuxLevelPolled); the
		/// sensors are reached through DeviceSensor (DeviceId = PointId).
		/// </summary>
		public static IList<Point> GetSensorsForLuxLevelPolling()
		{
			using (ConnectionManager cm = ConnectionManager.GetManager())
			{
				using (DALIBuildings dc = cm.GetDataContext())
				{
					var pointIds = from ds in dc.DeviceSensor
								   join s in dc.ECDSensor on ds.SensorId equals s.SensorId
								   where s.IsLuxLevelPolled
								   select ds.DeviceId;
					var points = from p in dc.Point
								 where pointIds.Contains(p.PointId)
								 orderby p.PointId
								 select p;
					return points.ToList();
				}
			}
		}

		#endregion
	}
}
