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

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSensorProfilePE")]
	public partial class ECDSensorProfilePE : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		
		public const int MaxStepValue = 508;

		public const int MinStepValue = 4;

		/// <summary>
		/// TwilightUsePIR value: 1
		/// </summary>
		public const int TwilightUsePIREnabled = 1;

		/// <summary>
		/// TwilightUsePIR value: 0
		/// </summary>
		public const int TwilightUsePIRDisabled = 0;

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _PESettingsId;

		private int _SensorProfileId;

		private short _RatioTarget1;

		private short _RatioTarget2;

		private short _RatioTarget3;

		private short _RatioTarget4;

		private short _PEStep;

		private short _Tolerance;

		private short _ActionTime;

		private int _TwilightOff;

		private int _TwilightOn;

		private System.Data.Linq.Binary _Timestamp;

		private bool _TwilightUsePir;

		private EntityRef<ECDSensorProfile> _ECDSensorProfile;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnPESettingsIdChanging(int value);
		partial void OnPESettingsIdChanged();
		partial void OnSensorProfileIdChanging(int value);
		partial void OnSensorProfileIdChanged();
		partial void OnRatioTarget1Changing(short value);
		partial void OnRatioTarget1Changed();
		partial void OnRatioTarget2Changing(short value);
		partial void OnRatioTarget2Changed();
		partial void OnRatioTarget3Changing(short value);
		partial void OnRatioTarget3Changed();
		partial void OnRatioTarget4Changing(short value);
		partial void OnRatioTarget4Changed();
		partial void OnPEStepChanging(short value);
		partial void OnToleranceChanging(short value);
		partial void OnActionTimeChanging(short value);
		partial void OnActionTimeChanged();
		partial void OnTwilightOffChanging(int value);
		partial void OnTwilightOffChanged();
		partial void OnTwilightOnChanging(int value);
		partial void OnTwilightOnChanged();
		partial void OnTimestampChanging(System.Data.Linq.Binary value);
		partial void OnTimestampChanged();
		partial void OnTwilightUsePirChanging(bool value);
		partial void OnTwilightUsePirChanged();
		#endregion

		public ECDSensorProfilePE()
		{
			this._ECDSensorProfile = default(EntityRef<ECDSensorProfile>);
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PESettingsId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int PESettingsId
		{
			get
			{
				return this._PESettingsId;
			}
			set
			{
				if ((this._PESettingsId != value))
				{
					this.OnPESettingsIdChanging(value);
					this.SendPropertyChanging();
					this._PESettingsId = value;
					this.SendPropertyChanged("PESettingsId");
					this.OnPESettingsIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorProfileId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SensorProfileId
		{
			get
			{
				return this._SensorProfileId;
			}
			set
			{
				if ((this._SensorProfileId != value))
				{
					if (this._ECDSensorProfile.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSensorProfileIdChanging(value);
					this.SendPropertyChanging();
					this._SensorProfileId = value;
					this.SendPropertyChanged("SensorProfileId");
					this.OnSensorProfileIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RatioTarget1", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RatioTarget1
		{
			get
			{
				return this._RatioTarget1;
			}
			set
			{
				if ((this._RatioTarget1 != value))
				{
					this.OnRatioTarget1Changing(value);
					this.SendPropertyChanging();
					this._RatioTarget1 = value;
					this.SendPropertyChanged("RatioTarget1");
					this.OnRatioTarget1Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RatioTarget2", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RatioTarget2
		{
			get
			{
				return this._RatioTarget2;
			}
			set
			{
				if ((this._RatioTarget2 != value))
				{
					this.OnRatioTarget2Changing(value);
					this.SendPropertyChanging();
					this._RatioTarget2 = value;
					this.SendPropertyChanged("RatioTarget2");
					this.OnRatioTarget2Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RatioTarget3", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RatioTarget3
		{
			get
			{
				return this._RatioTarget3;
			}
			set
			{
				if ((this._RatioTarget3 != value))
				{
					this.OnRatioTarget3Changing(value);
					this.SendPropertyChanging();
					this._RatioTarget3 = value;
					this.SendPropertyChanged("RatioTarget3");
					this.OnRatioTarget3Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RatioTarget4", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short RatioTarget4
		{
			get
			{
				return this._RatioTarget4;
			}
			set
			{
				if ((this._RatioTarget4 != value))
				{
					this.OnRatioTarget4Changing(value);
					this.SendPropertyChanging();
					this._RatioTarget4 = value;
					this.SendPropertyChanged("RatioTarget4");
					this.OnRatioTarget4Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PEStep", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short PEStep
		{
			get
			{
				return this._PEStep;
			}
			set
			{
				if ((this._PEStep != value))
				{
					this.OnPEStepChanging(value);
					this.SendPropertyChanging();
					this._PEStep = value;
					this.SendPropertyChanged("PEStep");
					this.OnPEStepChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Tolerance", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Tolerance
		{
			get
			{
				return this._Tolerance;
			}
			set
			{
				if ((this._Tolerance != value))
				{
					this.OnToleranceChanging(value);
					this.SendPropertyChanging();
					this._Tolerance = value;
					this.SendPropertyChanged("Tolerance");
					this.OnToleranceChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ActionTime", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short ActionTime
		{
			get
			{
				return this._ActionTime;
			}
			set
			{
				if ((this._ActionTime != value))
				{
					this.OnActionTimeChanging(value);
					this.SendPropertyChanging();
					this._ActionTime = value;
					this.SendPropertyChanged("ActionTime");
					this.OnActionTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TwilightOff", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TwilightOff
		{
			get
			{
				return this._TwilightOff;
			}
			set
			{
				if ((this._TwilightOff != value))
				{
					this.OnTwilightOffChanging(value);
					this.SendPropertyChanging();
					this._TwilightOff = value;
					this.SendPropertyChanged("TwilightOff");
					this.OnTwilightOffChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TwilightOn", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int TwilightOn
		{
			get
			{
				return this._TwilightOn;
			}
			set
			{
				if ((this._TwilightOn != value))
				{
					this.OnTwilightOnChanging(value);
					this.SendPropertyChanging();
					this._TwilightOn = value;
					this.SendPropertyChanged("TwilightOn");
					this.OnTwilightOnChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TwilightUsePir", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool TwilightUsePir
		{
			get
			{
				return this._TwilightUsePir;
			}
			set
			{
				if ((this._TwilightUsePir != value))
				{
					this.OnTwilightUsePirChanging(value);
					this.SendPropertyChanging();
					this._TwilightUsePir = value;
					this.SendPropertyChanged("TwilightUsePir");
					this.OnTwilightUsePirChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ECDSensorProfile_ECDSensorProfilePE", Storage="_ECDSensorProfile", ThisKey="SensorProfileId", OtherKey="SensorProfileId", IsForeignKey=true)]
		public ECDSensorProfile ECDSensorProfile
		{
			get
			{
				return this._ECDSensorProfile.Entity;
			}
			set
			{
				ECDSensorProfile previousValue = this._ECDSensorProfile.Entity;
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._ECDSensorProfile.Entity = value;
					if ((value != null))
					{
						this._SensorProfileId = value.SensorProfileId;
					}
					this.SendPropertyChanged("ECDSensorProfile");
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
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns <c>true</c> if this <see cref="ECDSensorProfilePE"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return _PESettingsId > 0; } }

		/// <summary>
		/// Step.
		/// </summary>
		public int PEStepValue
		{
			get { return Lorsalix.App.Common.UtilHelper.Limit(_PEStep * 2 + 2, MinStepValue, MaxStepValue); }
			set { PEStep = (short)((Lorsalix.App.Common.UtilHelper.Limit(value, MinStepValue, MaxStepValue) - 2) / 2); }
		}

		/// <summary>
		/// Called when <see cref="PEStep"/> changed.
		/// </summary>
		private void OnPEStepChanged()
		{
			SendPropertyChanged("PEStepValue");
		}

		/// <summary>
		/// Tolerance percentage. Valid range: 0% - 63.75%.
		/// </summary>
		public double TolerancePercentage
		{
			get { return _Tolerance * 0.25; }
			set { _Tolerance = (short)(value / 0.25); }
		}

		/// <summary>
		/// Called when <see cref="Tolerance"/> changed.
		/// </summary>
		private void OnToleranceChanged()
		{
			SendPropertyChanged("TolerancePercentage");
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
					if (!IsInDatabase)
					{ // this is new entity
						db.ECDSensorProfilePE.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						this._ECDSensorProfile = default(EntityRef<ECDSensorProfile>); // detach link.
						db.ECDSensorProfilePE.Attach(this, true);
					}
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Removes this <see cref="ECDSensorProfilePE"/> instance from the database.
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					var queriedItems = (from p in db.ECDSensorProfilePE where p.PESettingsId == PESettingsId select p);
					db.ECDSensorProfilePE.DeleteAllOnSubmit<ECDSensorProfilePE>(queriedItems);
					db.SubmitChanges();
				}
			}

			return true;
		}
	}

	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Input")]
	public partial class Input : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.IControllerItem, ILocatable, Common.IIdentifiable, IEquatable<Input>
	{
		#region CONSTANTS

		public const int MAX_INPUT_COUNT = 16;

		public const int MAX_LEGACY_INPUT_COUNT = 32;

		#endregion

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _InputId;

		private int _SiteId;

		private int _ControllerId;

		private short _InputNo;

		private string _Description;

		private string _Location;

		private bool _Enabled;

		private bool _Inverted;

		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnInputIdChanging(int value);
		partial void OnInputIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnInputNoChanging(short value);
		partial void OnInputNoChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnLocationChanging(string value);
		partial void OnLocationChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnInvertedChanging(bool value);
		partial void OnInvertedChanged();
    #endregion

		public Input()
		{
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int InputId
		{
			get
			{
				return this._InputId;
			}
			set
			{
				if ((this._InputId != value))
				{
					this.OnInputIdChanging(value);
					this.SendPropertyChanging();
					this._InputId = value;
					this.SendPropertyChanged("InputId");
					this.OnInputIdChanged();
				}
			}
		}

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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputNo", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short InputNo
		{
			get
			{
				return this._InputNo;
			}
			set
			{
				if ((this._InputNo != value))
				{
					this.OnInputNoChanging(value);
					this.SendPropertyChanging();
					this._InputNo = value;
					this.SendPropertyChanged("InputNo");
					this.OnInputNoChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Location", DbType="NVarChar(200) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Location
		{
			get
			{
				return this._Location;
			}
			set
			{
				if ((this._Location != value))
				{
					this.OnLocationChanging(value);
					this.SendPropertyChanging();
					this._Location = value;
					this.SendPropertyChanged("Location");
					this.OnLocationChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Inverted", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Inverted
		{
			get
			{
				return this._Inverted;
			}
			set
			{
				if ((this._Inverted != value))
				{
					this.OnInvertedChanging(value);
					this.SendPropertyChanging();
					this._Inverted = value;
					this.SendPropertyChanged("Inverted");
					this.OnInvertedChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_Input", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				ControllerInfo previousValue = this._ControllerInfo.Entity;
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
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns <c>true</c> if this <see cref="Input"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return InputId > 0; } }

		/// <summary>
		/// Returns the code used to uniquely identify a <see cref="Input"/>.
		/// </summary>
		public string Code { get { return string.Format("IN{0:00}", InputNo); } }

		/// <summary>
		/// Returns the InputProfiles for an Input.
		/// </summary>
		public IList<InputProfile> InputProfiles
		{
			get
			{
				using(var manager = Common.ConnectionManager.GetManager())
				using (var db = manager.GetDataContext())
					return db.InputProfile.Where(ip => ip.InputId == InputId).OrderBy(ip => ip.ProfileId).ToList();
			}
		}

		/// <summary>
		/// Returns the list of <see cref="Input"/> objects of the specified controller from the database.
		/// </summary>
		/// <param name="siteId"></param>
		/// <param name="controllerId"></param>
		/// <returns></returns>
		public static IList<Input> FindByController(int siteId, int controllerId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Input.Where(inp => inp.SiteId == siteId).Where(inp => inp.ControllerId == controllerId).ToList();
		}

		/// <summary>
		/// Returns an <see cref="Input"/> object from the database.
		/// </summary>
		/// <param name="inputId"></param>
		/// <returns></returns>
		public static Input FindByInputId(int inputId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
			{
				IEnumerable<Input> foundItems = (from inp in db.Input where inp.InputId == inputId select inp);
				if (foundItems.Any())
				{
					return foundItems.First();
				}
			}

			return null;
		}

		/// <summary>
		/// Returns an <see cref="Input"/> object from the database. If no record is found, returns <c>null</c>.
		/// </summary>
		/// <param name="siteId"></param>
		/// <param name="controllerId"></param>
		/// <param name="inputNo"></param>
		/// <returns></returns>
		public static Input FindByInputNo(int siteId, int controllerId, int inputNo)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
			{
				var foundItems = (from inp in db.Input where inp.SiteId == siteId
								  where inp.ControllerId == controllerId
								  where inp.InputNo == inputNo
								select inp);
				if (foundItems.Any())
				{
					return foundItems.First();
				}
			}

			return null;
		}

		/// <summary>
		/// Status bit of input on the controller.
		/// </summary>
		public bool Status
		{
			get { return _Status; }
			set
			{
				if (_Status != value)
				{
					_Status = value;
					SendPropertyChanged("Status");
				}
			}
		}
		protected bool _Status = false;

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
					if (!IsInDatabase)
					{ // this is new entity
						db.Input.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						this._ControllerInfo = default(EntityRef<ControllerInfo>); // detach link.
						db.Input.Attach(this, true);
					}
					db.SubmitChanges();
				}
			}

			return true;
		}

		public bool Delete()
		{
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						var queriedItems = (from p in db.Input where p.InputId == InputId select p);
						db.Input.DeleteAllOnSubmit<Input>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns the list of unique locations used by the specified controller.
		/// </summary>
		/// <param name="siteId"></param>
		/// <param name="controllerId"></param>
		/// <returns></returns>
		public static IList<string> GetUniqueLocations(int siteId, int controllerId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
			{
                return db.Input.Where(p => p.SiteId == siteId)
                        .Where(p => p.ControllerId == controllerId)
                        .Where(p => p.Location != null && p.Location != String.Empty)
                        .Select(p => p.Location)
                        .Distinct()
                        .OrderBy(location => location)
                        .ToList();
			}
		}

		/// <summary>
		/// This <see cref="Input"/> instance identification id.
		/// </summary>
		public string IdentificationId { get { return string.Format("SITE:{0}/CTRL:{1}/{2}", SiteId, ControllerId, Code); } }

		/// <summary>
		/// Two inputs are equal when they share site, controller and input number.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool Equals(Input other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(other, this))
			{
				return true;
			}
			return other.SiteId == SiteId && other.ControllerId == ControllerId && other.InputNo == InputNo;
		}
	}
}
