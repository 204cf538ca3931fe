/*
 * Maps one row of dbo.Point, a DALI device on one line of a controller, to a LINQ to SQL entity,
 * and adds the queries and saves that work on it. Each mapped property runs the same setter
 * sequence: it skips an equal value, calls the partial Changing hook, raises PropertyChanging,
 * stores the field, raises PropertyChanged with its name, then calls the Changed hook. Unmapped
 * members sit on top of the columns and are never saved: scan results, the verified model, the
 * data state, reset flags, derived codes and lazily loaded switch and sensor lists. Every database
 * member opens its own ConnectionManager and DALIBuildings context, materializes its result and
 * disposes both, so returned points are detached. Save therefore decides between insert and
 * attach-as-modified from PointId.
 */
namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;
	using Lorsalix.App.Common;
	using Lorsalix.App.Data.FactorySettings;
	using Dali.Common;

	/// <summary>
	/// A DALI device of a controller's line: a ballast (ECG) or an extended control device (ECD).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Point")]
	public partial class Point : AbstractData, INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.IControllerItem, ILocatable, Common.IIdentifiable, Common.IStateAware, ISyncable, IFactorySettingsItem, Lorsalix.App.IO.Common.IDALIDevice
	{
		/// <summary>
		/// Shared arguments with an empty property name, passed on every PropertyChanging. A
		/// listener on that event cannot tell which property is about to change; only
		/// PropertyChanged carries the name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Database identity; it stays 0 on a new instance until an insert writes the generated key
		/// back, and IsInDatabase tests it for a value above 0.
		/// </summary>
		private int _PointId;

		/// <summary>
		/// Together with _ControllerId, forms the two-column key of the ControllerInfo association.
		/// </summary>
		private int _SiteId;

		private int _ControllerId;

		/// <summary>
		/// Address on the line; Code prints it with two digits, so 5 appears as "05".
		/// </summary>
		private short _Address;

		/// <summary>
		/// Line number: Code prints "A" for 0 and "B" for anything else, and LineType casts it to
		/// DaliLine.
		/// </summary>
		private short _Line;

		/// <summary>
		/// Raw device type number; Model maps it to a DeviceModel and IsConfigurationSupported
		/// switches on it.
		/// </summary>
		private int _DeviceType;

		/// <summary>
		/// Optional link to a PointDevice row of the same site and controller; when null,
		/// DeviceInformation and Datasheet return null without querying.
		/// </summary>
		private System.Nullable<int> _DeviceTypeId;

		private string _Description;

		private string _Location;

		private bool _Enabled;

		private bool _IsExtended;

		private string _Extended;

		private bool _IsOffline;

		private System.Nullable<short> _DALIStatus;

		private byte _DeviceStatus;

		private bool _PollStatus;

		private bool _PollLevel;

		private bool _Priority;

		private string _Settings;

		private string _Scene;

		private int _FirmwareRevision;

		private System.Nullable<short> _VersionExtended;

		private short _SwitchCount;

		private short _SlaveType;

		private short _Version;

		private int _Groups;

		private System.Nullable<int> _gtin;

		private long _SerialNumber;

		private System.Nullable<byte> _Level;

		private System.Nullable<int> _RunHours;

		private System.Nullable<DateTime> _LastUpdateTime;

		private System.Nullable<DateTime> _LastSynced;

		/// <summary>
		/// An enum held in an Int NOT NULL column.
		/// </summary>
		private SyncSource _LastUpdateSource;

		/// <summary>
		/// Reference to the owning controller; while it is loaded or assigned, the SiteId and
		/// ControllerId setters throw.
		/// </summary>
		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		/// <summary>
		/// Hooks for other parts of this partial class. A Changing hook receives the new value
		/// while the field still holds the old one, and a Changed hook runs after both events. A
		/// hook with no implementation does nothing.
		/// </summary>
		partial void OnCreated();
		partial void OnPointIdChanging(int value);
		partial void OnPointIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnAddressChanging(short value);
		partial void OnAddressChanged();
		partial void OnLineChanging(short value);
		partial void OnLineChanged();
		partial void OnDeviceTypeChanging(int value);
		partial void OnDeviceTypeChanged();
		partial void OnDeviceTypeIdChanging(System.Nullable<int> value);
		partial void OnDeviceTypeIdChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnLocationChanging(string value);
		partial void OnLocationChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnIsExtendedChanging(bool value);
		partial void OnIsExtendedChanged();
		partial void OnExtendedChanging(string value);
		partial void OnExtendedChanged();
		partial void OnIsOfflineChanging(bool value);
		partial void OnIsOfflineChanged();
		partial void OnDALIStatusChanging(System.Nullable<short> value);
		partial void OnDALIStatusChanged();
		partial void OnDeviceStatusChanging(byte value);
		partial void OnDeviceStatusChanged();
		partial void OnPollStatusChanging(bool value);
		partial void OnPollStatusChanged();
		partial void OnPollLevelChanging(bool value);
		partial void OnPollLevelChanged();
		partial void OnPriorityChanging(bool value);
		partial void OnPriorityChanged();
		partial void OnSettingsChanging(string value);
		partial void OnSettingsChanged();
		partial void OnSceneChanging(string value);
		partial void OnSceneChanged();
		partial void OnFirmwareRevisionChanging(int value);
		partial void OnFirmwareRevisionChanged();
		partial void OnVersionExtendedChanging(System.Nullable<short> value);
		partial void OnVersionExtendedChanged();
		partial void OnSwitchCountChanging(short value);
		partial void OnSwitchCountChanged();
		partial void OnSlaveTypeChanging(short value);
		partial void OnSlaveTypeChanged();
		partial void OnVersionChanging(short value);
		partial void OnVersionChanged();
		partial void OnGroupsChanging(int value);
		partial void OnGroupsChanged();
		partial void OngtinChanging(System.Nullable<int> value);
		partial void OngtinChanged();
		partial void OnSerialNumberChanging(long value);
		partial void OnSerialNumberChanged();
		partial void OnLevelChanging(System.Nullable<byte> value);
		partial void OnLevelChanged();
		partial void OnRunHoursChanging(System.Nullable<int> value);
		partial void OnRunHoursChanged();
		partial void OnLastUpdateTimeChanging(System.Nullable<DateTime> value);
		partial void OnLastUpdateTimeChanged();
		partial void OnLastSyncedChanging(System.Nullable<DateTime> value);
		partial void OnLastSyncedChanged();
		partial void OnLastUpdateSourceChanging(SyncSource value);
		partial void OnLastUpdateSourceChanged();
		#endregion

		/// <summary>
		/// Resets the controller reference to empty, then calls OnCreated, the only place another
		/// part of the class can add construction logic.
		/// </summary>
		public Point()
		{
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		/// <summary>
		/// AutoSync.OnInsert copies the database-generated identity into PointId during the
		/// SubmitChanges that inserts the row. UpdateCheck.Never, used on every column here, keeps
		/// the column out of optimistic concurrency checks. Save's Attach(this, true) relies on
		/// this.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PointId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int PointId
		{
			get
			{
				return this._PointId;
			}
			set
			{
				// An equal value raises no events and calls no hooks, so a tracking DataContext
				// does not see the entity as changed.
				if ((this._PointId != value))
				{
					this.OnPointIdChanging(value);
					// PropertyChanging comes before the store so that a tracking DataContext can
					// snapshot the old values. Raising it after the assignment would lose the
					// original state.
					this.SendPropertyChanging();
					this._PointId = value;
					this.SendPropertyChanged("PointId");
					this.OnPointIdChanged();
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
					// The key columns belong to the association once it holds an entity, so
					// changing them then throws ForeignKeyReferenceAlreadyHasValueException. Save
					// clears the reference, which makes the key settable again.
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
					// Same rule as SiteId: the key cannot change while ControllerInfo is loaded or
					// assigned.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Address", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Address
		{
			get
			{
				return this._Address;
			}
			set
			{
				if ((this._Address != value))
				{
					this.OnAddressChanging(value);
					this.SendPropertyChanging();
					this._Address = value;
					this.SendPropertyChanged("Address");
					this.OnAddressChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Line", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Line
		{
			get
			{
				return this._Line;
			}
			set
			{
				if ((this._Line != value))
				{
					this.OnLineChanging(value);
					this.SendPropertyChanging();
					this._Line = value;
					this.SendPropertyChanged("Line");
					this.OnLineChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int DeviceType
		{
			get
			{
				return this._DeviceType;
			}
			set
			{
				if ((this._DeviceType != value))
				{
					this.OnDeviceTypeChanging(value);
					this.SendPropertyChanging();
					this._DeviceType = value;
					this.SendPropertyChanged("DeviceType");
					this.OnDeviceTypeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceTypeId", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> DeviceTypeId
		{
			get
			{
				return this._DeviceTypeId;
			}
			set
			{
				// The lifted != treats two nulls as equal and null against a number as unequal, so
				// clearing a set value raises the events.
				if ((this._DeviceTypeId != value))
				{
					this.OnDeviceTypeIdChanging(value);
					this.SendPropertyChanging();
					this._DeviceTypeId = value;
					this.SendPropertyChanged("DeviceTypeId");
					this.OnDeviceTypeIdChanged();
				}
			}
		}

		/// <summary>
		/// The column holds at most 200 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				// String != compares contents, so assigning an equal string from another instance
				// raises nothing.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Location", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsExtended", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsExtended
		{
			get
			{
				return this._IsExtended;
			}
			set
			{
				if ((this._IsExtended != value))
				{
					this.OnIsExtendedChanging(value);
					this.SendPropertyChanging();
					this._IsExtended = value;
					this.SendPropertyChanged("IsExtended");
					this.OnIsExtendedChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Extended", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Extended
		{
			get
			{
				return this._Extended;
			}
			set
			{
				if ((this._Extended != value))
				{
					this.OnExtendedChanging(value);
					this.SendPropertyChanging();
					this._Extended = value;
					this.SendPropertyChanged("Extended");
					this.OnExtendedChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsOffline", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsOffline
		{
			get
			{
				return this._IsOffline;
			}
			set
			{
				if ((this._IsOffline != value))
				{
					this.OnIsOfflineChanging(value);
					this.SendPropertyChanging();
					this._IsOffline = value;
					this.SendPropertyChanged("IsOffline");
					this.OnIsOfflineChanged();
				}
			}
		}

		/// <summary>
		/// Nullable; Save(byte, byte, int) fills it from a byte status.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DALIStatus", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> DALIStatus
		{
			get
			{
				return this._DALIStatus;
			}
			set
			{
				if ((this._DALIStatus != value))
				{
					this.OnDALIStatusChanging(value);
					this.SendPropertyChanging();
					this._DALIStatus = value;
					this.SendPropertyChanged("DALIStatus");
					this.OnDALIStatusChanged();
				}
			}
		}

		/// <summary>
		/// TinyInt maps to byte, so values range from 0 to 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceStatus", DbType="TinyInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public byte DeviceStatus
		{
			get
			{
				return this._DeviceStatus;
			}
			set
			{
				if ((this._DeviceStatus != value))
				{
					this.OnDeviceStatusChanging(value);
					this.SendPropertyChanging();
					this._DeviceStatus = value;
					this.SendPropertyChanged("DeviceStatus");
					this.OnDeviceStatusChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PollStatus", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool PollStatus
		{
			get
			{
				return this._PollStatus;
			}
			set
			{
				if ((this._PollStatus != value))
				{
					this.OnPollStatusChanging(value);
					this.SendPropertyChanging();
					this._PollStatus = value;
					this.SendPropertyChanged("PollStatus");
					this.OnPollStatusChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PollLevel", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool PollLevel
		{
			get
			{
				return this._PollLevel;
			}
			set
			{
				if ((this._PollLevel != value))
				{
					this.OnPollLevelChanging(value);
					this.SendPropertyChanging();
					this._PollLevel = value;
					this.SendPropertyChanged("PollLevel");
					this.OnPollLevelChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Priority", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Priority
		{
			get
			{
				return this._Priority;
			}
			set
			{
				if ((this._Priority != value))
				{
					this.OnPriorityChanging(value);
					this.SendPropertyChanging();
					this._Priority = value;
					this.SendPropertyChanged("Priority");
					this.OnPriorityChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Settings", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Settings
		{
			get
			{
				return this._Settings;
			}
			set
			{
				if ((this._Settings != value))
				{
					this.OnSettingsChanging(value);
					this.SendPropertyChanging();
					this._Settings = value;
					this.SendPropertyChanged("Settings");
					this.OnSettingsChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Scene
		{
			get
			{
				return this._Scene;
			}
			set
			{
				if ((this._Scene != value))
				{
					this.OnSceneChanging(value);
					this.SendPropertyChanging();
					this._Scene = value;
					this.SendPropertyChanged("Scene");
					this.OnSceneChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FirmwareRevision", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int FirmwareRevision
		{
			get
			{
				return this._FirmwareRevision;
			}
			set
			{
				if ((this._FirmwareRevision != value))
				{
					this.OnFirmwareRevisionChanging(value);
					this.SendPropertyChanging();
					this._FirmwareRevision = value;
					this.SendPropertyChanged("FirmwareRevision");
					this.OnFirmwareRevisionChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VersionExtended", DbType="SmallInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<short> VersionExtended
		{
			get
			{
				return this._VersionExtended;
			}
			set
			{
				if ((this._VersionExtended != value))
				{
					this.OnVersionExtendedChanging(value);
					this.SendPropertyChanging();
					this._VersionExtended = value;
					this.SendPropertyChanged("VersionExtended");
					this.OnVersionExtendedChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchCount", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short SwitchCount
		{
			get
			{
				return this._SwitchCount;
			}
			set
			{
				if ((this._SwitchCount != value))
				{
					this.OnSwitchCountChanging(value);
					this.SendPropertyChanging();
					this._SwitchCount = value;
					this.SendPropertyChanged("SwitchCount");
					this.OnSwitchCountChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SlaveType", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short SlaveType
		{
			get
			{
				return this._SlaveType;
			}
			set
			{
				if ((this._SlaveType != value))
				{
					this.OnSlaveTypeChanging(value);
					this.SendPropertyChanging();
					this._SlaveType = value;
					this.SendPropertyChanged("SlaveType");
					this.OnSlaveTypeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Version
		{
			get
			{
				return this._Version;
			}
			set
			{
				if ((this._Version != value))
				{
					this.OnVersionChanging(value);
					this.SendPropertyChanging();
					this._Version = value;
					this.SendPropertyChanged("Version");
					this.OnVersionChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Groups", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Groups
		{
			get
			{
				return this._Groups;
			}
			set
			{
				if ((this._Groups != value))
				{
					this.OnGroupsChanging(value);
					this.SendPropertyChanging();
					this._Groups = value;
					this.SendPropertyChanged("Groups");
					this.OnGroupsChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_gtin", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> gtin
		{
			get
			{
				return this._gtin;
			}
			set
			{
				if ((this._gtin != value))
				{
					this.OngtinChanging(value);
					this.SendPropertyChanging();
					this._gtin = value;
					this.SendPropertyChanged("gtin");
					this.OngtinChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SerialNumber", DbType="BigInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public long SerialNumber
		{
			get
			{
				return this._SerialNumber;
			}
			set
			{
				if ((this._SerialNumber != value))
				{
					this.OnSerialNumberChanging(value);
					this.SendPropertyChanging();
					this._SerialNumber = value;
					this.SendPropertyChanged("SerialNumber");
					this.OnSerialNumberChanged();
				}
			}
		}

		/// <summary>
		/// Nullable TinyInt: null or 0 to 255; Save(byte, byte, int) sets it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Level", DbType="TinyInt", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<byte> Level
		{
			get
			{
				return this._Level;
			}
			set
			{
				if ((this._Level != value))
				{
					this.OnLevelChanging(value);
					this.SendPropertyChanging();
					this._Level = value;
					this.SendPropertyChanged("Level");
					this.OnLevelChanged();
				}
			}
		}

		/// <summary>
		/// Nullable hours count written by Save(byte, byte, int).
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RunHours", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> RunHours
		{
			get
			{
				return this._RunHours;
			}
			set
			{
				if ((this._RunHours != value))
				{
					this.OnRunHoursChanging(value);
					this.SendPropertyChanging();
					this._RunHours = value;
					this.SendPropertyChanged("RunHours");
					this.OnRunHoursChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastUpdateTime", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<DateTime> LastUpdateTime
		{
			get
			{
				return this._LastUpdateTime;
			}
			set
			{
				if ((this._LastUpdateTime != value))
				{
					this.OnLastUpdateTimeChanging(value);
					this.SendPropertyChanging();
					this._LastUpdateTime = value;
					this.SendPropertyChanged("LastUpdateTime");
					this.OnLastUpdateTimeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastSynced", DbType="DateTime", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<DateTime> LastSynced
		{
			get
			{
				return this._LastSynced;
			}
			set
			{
				if ((this._LastSynced != value))
				{
					this.OnLastSyncedChanging(value);
					this.SendPropertyChanging();
					this._LastSynced = value;
					this.SendPropertyChanged("LastSynced");
					this.OnLastSyncedChanged();
				}
			}
		}

		/// <summary>
		/// LINQ to SQL converts the enum to and from the integer column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastUpdateSource", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public SyncSource LastUpdateSource
		{
			get
			{
				return this._LastUpdateSource;
			}
			set
			{
				if ((this._LastUpdateSource != value))
				{
					this.OnLastUpdateSourceChanging(value);
					this.SendPropertyChanging();
					this._LastUpdateSource = value;
					this.SendPropertyChanged("LastUpdateSource");
					this.OnLastUpdateSourceChanged();
				}
			}
		}

		/// <summary>
		/// The join uses both SiteId and ControllerId, matched pairwise with ControllerInfo's
		/// columns of the same names. IsForeignKey marks this side as the holder of the key.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_Point", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				// Compares entities by reference and only swaps the referenced entity. SiteId and
				// ControllerId keep their values, and no partial hook is called.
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

		/// <summary>
		/// Virtual so a derived class can change how change notification is raised; with no
		/// subscribers nothing is sent.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds new arguments for each call. The mapped setters and the unmapped properties below
		/// all share it.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// The ballast models whose settings can be written to the device.
		/// </summary>
		public static readonly IList<DeviceModel> ConfigurableECGModels = new List<DeviceModel>
		{
			DeviceModel.Fluorescent, DeviceModel.Emergency, DeviceModel.Discharge, DeviceModel.Halogen,
			DeviceModel.Incandescent, DeviceModel.Converter, DeviceModel.LED, DeviceModel.Switching, DeviceModel.ColorControl
		}.AsReadOnly();

		/// <summary>
		/// Cache for Switches; null means not loaded yet.
		/// </summary>
		private IList<ECDSwitch> _Switches;

		/// <summary>
		/// Cache for Sensors; null means not loaded yet.
		/// </summary>
		private IList<ECDSensor> _Sensors;

		/// <summary>
		/// Backing value for CurrentInvalidDataState; it is only changed through UpdateState.
		/// </summary>
		private InvalidDataState _CurrentInvalidDataState;

		/// <summary>
		/// Scan result held in memory only; no column maps it.
		/// </summary>
		private DaliQueryResult _QueryResult;

		/// <summary>
		/// Model reported by the device when last verified, held in memory only.
		/// </summary>
		private DeviceModel _ActualModel;

		/// <summary>
		/// Returns <c>true</c> if this <see cref="Point"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return PointId > 0; } }

		/// <summary>
		/// "E" or "P" (extended or not), the line and the address: EA05, PB12.
		/// </summary>
		public string Code { get { return $"{(IsExtended ? "E" : "P")}{(Line == 0 ? "A" : "B")}{Address:00}"; } }

		/// <summary>
		/// This <see cref="Point"/> instance identification id.
		/// </summary>
		public string IdentificationId { get { return string.Format("SITE:{0}/CTRL:{1}/{2}", SiteId, ControllerId, Code); } }

		/// <summary>
		/// Casts Line without a range check; a number with no DaliLine member still yields that
		/// number as a DaliLine.
		/// </summary>
		public DaliLine LineType { get { return (DaliLine)Line; } }

		/// <summary>
		/// The model, from the DALI device type.
		/// </summary>
		public DeviceModel Model
		{
			get
			{
				// The range test runs first and short-circuits, so the byte cast cannot wrap.
				// Without it, 300 would become 44 and could be taken for a defined model. Negative
				// values, values above 255 and undefined values all give Unknown.
				return (DeviceType >= 0 && DeviceType <= byte.MaxValue && Enum.IsDefined(typeof(DeviceModel), (byte)DeviceType))
					? (DeviceModel)DeviceType : DeviceModel.Unknown;
			}
		}

		/// <summary>
		/// The index of the device among the 128 fittings of the controller: line A takes 0 to 63,
		/// line B 64 to 127.
		/// </summary>
		public int FittingId { get { return DaliFormatHelper.GetControllerIndex(Address, Line, true); } }

		/// <summary>
		/// The device type the point is assigned to, or <c>null</c>.
		/// </summary>
		public PointDevice DeviceInformation
		{
			get
			{
				// An unset DeviceTypeId returns null without opening a connection.
				if (!DeviceTypeId.HasValue)
				{
					return null;
				}

				// Nothing is cached: every read opens a new context and queries again, and
				// Datasheet reads this property once per call. The match is on site, controller
				// and DeviceId, and FirstOrDefault gives null when no row fits.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.PointDevice.FirstOrDefault(d => d.SiteId == SiteId && d.ControllerId == ControllerId && d.DeviceId == DeviceTypeId.Value);
			}
		}

		/// <summary>
		/// The result of the last scan of the device; it is not stored.
		/// </summary>
		public DaliQueryResult QueryResult
		{
			// Raises only PropertyChanged and calls no hook. Being unmapped, the value never
			// reaches the database through Save.
			get { return _QueryResult; }
			set
			{
				if (_QueryResult != value)
				{
					_QueryResult = value;
					SendPropertyChanged("QueryResult");
				}
			}
		}

		/// <summary>
		/// The model the device at the address answered with when it was last verified; it is not
		/// stored.
		/// </summary>
		public DeviceModel ActualModel
		{
			// Same pattern as QueryResult: only PropertyChanged is raised and the value is not
			// stored.
			get { return _ActualModel; }
			set
			{
				if (_ActualModel != value)
				{
					_ActualModel = value;
					SendPropertyChanged("ActualModel");
				}
			}
		}

		/// <summary>
		/// The firmware revision as "major.minor": 514 gives "2.2".
		/// </summary>
		public string FirmwareRevisionText { get { return FormatHelper.GetDeviceFirmwareText(FirmwareRevision); } }

		/// <summary>
		/// The datasheet of the device type the point is assigned to, or <c>null</c>.
		/// </summary>
		public string Datasheet
		{
			get
			{
				// One query through DeviceInformation; null when there is no device type or no
				// matching row.
				PointDevice device = DeviceInformation;
				return device == null ? null : device.Datasheet;
			}
		}

		/// <summary>
		/// Whether the program can configure the device: control gear always; an extended device
		/// unless its firmware is of a newer major version than the latest the program knows for
		/// its device type (2.0 for the switch and the DALI IO, 2.2 for the sensors, as the device
		/// list gives new devices; the features of 2.10 are known).
		/// </summary>
		public bool IsConfigurationSupported
		{
			get
			{
				// Control gear returns true without looking at the firmware.
				if (!IsExtended)
				{
					return true;
				}

				// Switches on the raw DeviceType, not on Model, so an undefined type number still
				// reaches these cases.
				switch (DeviceType)
				{
					case 0xB5:
					case 0xEB:
						// Only the major byte is compared. 512 >> 8 is 2, so 0x020A (522) gives 2
						// and passes, while 0x0300 (768) gives 3 and fails.
						return (FirmwareRevision >> 8) <= (512 >> 8);
					case 0xB6:
					case 0xB7:
					case 0xFD:
						// 514 >> 8 is also 2; the shift drops the minor byte, so this group
						// accepts the same majors as the one above.
						return (FirmwareRevision >> 8) <= (514 >> 8);
				}

				// Extended types not listed above are always reported as configurable.
				return true;
			}
		}

		/// <summary>
		/// Whether the next download of the point to its controller asks it to reset the lamp hours
		/// or to clear the emergency test dates; neither is stored.
		/// </summary>
		public bool IsResetLampHourFlagged { get; private set; }

		/// <summary>
		/// Unmapped like IsResetLampHourFlagged; outside this class it is set only through
		/// FlagToClearEmergencyDate.
		/// </summary>
		public bool IsClearEmergencyDateFlagged { get; private set; }

		/// <summary>
		/// Sets the flag without raising a change event, so bound views are not told of it.
		/// </summary>
		public void FlagToResetLampHour(bool flag)
		{
			IsResetLampHourFlagged = flag;
		}

		/// <summary>
		/// Sets the flag without raising a change event; passing false withdraws the request.
		/// </summary>
		public void FlagToClearEmergencyDate(bool flag)
		{
			IsClearEmergencyDateFlagged = flag;
		}

		public DataState CurrentDataState
		{
			// Derived from the invalid state: Valid only for InvalidDataState.None, Invalid for
			// every other value.
			get { return _CurrentInvalidDataState == InvalidDataState.None ? DataState.Valid : DataState.Invalid; }
		}

		public InvalidDataState CurrentInvalidDataState { get { return _CurrentInvalidDataState; } }

		/// <summary>
		/// The only way to change the invalid state from outside the class.
		/// </summary>
		public void UpdateState(InvalidDataState invalidDataState)
		{
			// An equal state raises nothing. A new state raises both names because
			// CurrentDataState is computed from it. PropertyChanging is not raised, so the
			// DataContext does not count this as an entity change.
			if (_CurrentInvalidDataState != invalidDataState)
			{
				_CurrentInvalidDataState = invalidDataState;
				SendPropertyChanged("CurrentInvalidDataState");
				SendPropertyChanged("CurrentDataState");
			}
		}

		/// <summary>
		/// The switches of an extended device: those assigned, else those linked to it in the database.
		/// </summary>
		public IList<ECDSwitch> Switches
		{
			get
			{
				// Loads once: the query joins the DeviceSwitch links whose DeviceId equals PointId
				// to their ECDSwitch rows, ordered by SwitchId. ToList runs before the context is
				// disposed. An empty result is still a non-null list, so a point with no switches
				// is queried only once.
				if (_Switches == null)
				{
					using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
					using (DALIBuildings db = manager.GetDataContext())
						_Switches = (from link in db.DeviceSwitch
									 join sw in db.ECDSwitch on link.SwitchId equals sw.SwitchId
									 where link.DeviceId == PointId
									 orderby sw.SwitchId
									 select sw).ToList();
				}
				return _Switches;
			}
			// Replaces the cache without touching the database; assigning null makes the next read
			// query again.
			set { _Switches = value; }
		}

		/// <summary>
		/// The sensors of an extended device: those assigned, else those linked to it in the database.
		/// </summary>
		public IList<ECDSensor> Sensors
		{
			get
			{
				if (_Sensors == null)
				{
					// Same lazy load as Switches, through the DeviceSensor links, ordered by
					// SensorId; an empty list is cached as well.
					using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
					using (DALIBuildings db = manager.GetDataContext())
						_Sensors = (from link in db.DeviceSensor
									join sensor in db.ECDSensor on link.SensorId equals sensor.SensorId
									where link.DeviceId == PointId
									orderby sensor.SensorId
									select sensor).ToList();
				}
				return _Sensors;
			}
			set { _Sensors = value; }
		}

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database.
		/// </summary>
		public override bool Save()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// A PointId of 0 or less means insert. AutoSync then writes the new identity
					// into PointId, so a second Save on the same instance updates instead.
					if (!IsInDatabase)
					{ // this is new entity
						db.Point.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Clears the controller reference so that only this row is attached to the
						// new context. Afterwards ControllerInfo reads null, and the key setters
						// work again.
						this._ControllerInfo = default(EntityRef<ControllerInfo>); // detach link.
						// Attaching as modified without the original values requires the columns
						// to have no update check, which UpdateCheck.Never on every column
						// provides. The UPDATE finds the row by PointId and writes every mapped
						// column from this instance.
						db.Point.Attach(this, true);
					}
					// Any database error surfaces as an exception from SubmitChanges, so the
					// method never returns false.
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Saves the status the controller reported for the device.
		/// </summary>
		public void Save(byte status, byte level, int runHours)
		{
			// The three assignments change only the fields. The Save that follows writes every
			// column of this instance, not just these three. The byte status widens to the
			// nullable short column.
			DALIStatus = status;
			Level = level;
			RunHours = runHours;
			Save();
		}

		public bool Delete()
		{
			// A point never saved returns true with no database call.
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// Deletes by querying for PointId in a fresh context instead of attaching
						// this instance. A row that is already gone gives an empty sequence, and
						// SubmitChanges then does nothing. PointId is left unchanged, so
						// IsInDatabase stays true afterwards.
						db.Point.DeleteAllOnSubmit(db.Point.Where(p => p.PointId == PointId));
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns null when no row has the id; the returned point belongs to a disposed context.
		/// </summary>
		public static Point FindByPointId(int pointId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.FirstOrDefault(p => p.PointId == pointId);
		}

		/// <summary>
		/// Returns the points of the controller, on one line or, with any other value, on both.
		/// </summary>
		public static IList<Point> FindByControllerId(int controllerId, DaliLine line = DaliLine.All)
		{
			// Only A or B filters by line; All and any other value skip the line test through
			// !oneLine. Matching is on ControllerId alone, without SiteId. The order is line, then
			// ballasts before extended devices because false sorts first, then address.
			bool oneLine = line == DaliLine.A || line == DaliLine.B;
			short lineNo = (short)line;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.ControllerId == controllerId && (!oneLine || p.Line == lineNo))
					.OrderBy(p => p.Line).ThenBy(p => p.IsExtended).ThenBy(p => p.Address).ToList();
		}

		/// <summary>
		/// Same order as FindByControllerId, keeping only enabled points; the filter is on
		/// ControllerId without SiteId.
		/// </summary>
		public static IList<Point> FindByControllerEnabled(int controllerId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.ControllerId == controllerId && p.Enabled)
					.OrderBy(p => p.Line).ThenBy(p => p.IsExtended).ThenBy(p => p.Address).ToList();
		}

		public static IList<Point> FindByLine(int siteId, int controllerId, DaliLine line, bool isExtended)
		{
			// The enum is cast to its number and compared with the Line column, so a value other
			// than a single line matches only rows holding that number.
			short lineNo = (short)line;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.SiteId == siteId && p.ControllerId == controllerId && p.Line == lineNo && p.IsExtended == isExtended)
					.OrderBy(p => p.Address).ToList();
		}

		/// <summary>
		/// Returns the device at this address of the line, or <c>null</c>.
		/// </summary>
		public static Point FindByAddress(int siteId, int controllerId, DaliLine line, int address, bool isExtended)
		{
			// The int address is compared with the short column; the line is cast as in
			// FindByLine. Null when nothing matches.
			short lineNo = (short)line;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.FirstOrDefault(p => p.SiteId == siteId && p.ControllerId == controllerId && p.Line == lineNo
					&& p.Address == address && p.IsExtended == isExtended);
		}

		/// <summary>
		/// Returns the points of the controllers of one building address and level of a site.
		/// </summary>
		public static IList<Point> FindByAddress(int siteId, int buildingLevel, string address)
		{
			// The anonymous join keys must use the same member names and types on both sides,
			// which is why both are built as SiteId and ControllerId. Only points whose controller
			// has this site, building level and address are returned.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return (from p in db.Point
						join c in db.ControllerInfo on new { p.SiteId, p.ControllerId } equals new { c.SiteId, c.ControllerId }
						where c.SiteId == siteId && c.BuildingLevel == buildingLevel && c.Address == address
						orderby p.ControllerId, p.Line, p.Address
						select p).ToList();
		}

		public static Point FindById(int siteId, int controllerId, int address, bool isExtended, DaliLine line)
		{
			// Forwards to FindByAddress with the arguments reordered; the result is the same.
			return FindByAddress(siteId, controllerId, line, address, isExtended);
		}

		/// <summary>
		/// Returns the ballast at this address of the line (0 for A, 1 for B), or <c>null</c>.
		/// </summary>
		public static Point FindByID(int controllerId, byte line, byte address)
		{
			// The byte line and address are compared with the short columns. Only ballasts are
			// matched, SiteId is not tested, and the first matching row is returned.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.FirstOrDefault(p => p.ControllerId == controllerId && p.Line == line && p.Address == address && !p.IsExtended);
		}

		/// <summary>
		/// Returns every extended device, or every ballast.
		/// </summary>
		public static IList<Point> FindAll(bool isExtended)
		{
			// Covers every site, ordered by site, controller, line and address.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.IsExtended == isExtended)
					.OrderBy(p => p.SiteId).ThenBy(p => p.ControllerId).ThenBy(p => p.Line).ThenBy(p => p.Address).ToList();
		}

		/// <summary>
		/// Every point of the site, ballasts and extended devices mixed, ordered by controller,
		/// line and address.
		/// </summary>
		public static IList<Point> FindBySiteId(int siteId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.SiteId == siteId)
					.OrderBy(p => p.ControllerId).ThenBy(p => p.Line).ThenBy(p => p.Address).ToList();
		}

		/// <summary>
		/// Returns the extended devices, or the ballasts, of a site.
		/// </summary>
		public static IList<Point> FindBySiteId(int siteId, bool isExtended)
		{
			// Filters in memory after loading the whole site; Where keeps the database order.
			return FindBySiteId(siteId).Where(p => p.IsExtended == isExtended).ToList();
		}

		public static IList<Point> FindByBuildingLevel(int siteId, int buildingLevel)
		{
			// Joins on the same two-column key as FindByAddress(int, int, string), keeping points
			// of every controller at that building level of the site.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return (from p in db.Point
						join c in db.ControllerInfo on new { p.SiteId, p.ControllerId } equals new { c.SiteId, c.ControllerId }
						where c.SiteId == siteId && c.BuildingLevel == buildingLevel
						orderby p.ControllerId, p.Line, p.Address
						select p).ToList();
		}

		/// <summary>
		/// Returns the extended devices of the line that belong to the group.
		/// </summary>
		public static IList<Point> FindExtendedDeviceInGroup(int siteId, int controllerId, int groupId, DaliLine line)
		{
			// One row comes back per matching GroupDevice link, so a point linked to the same
			// group more than once appears that many times.
			short lineNo = (short)line;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return (from p in db.Point
						join gd in db.GroupDevice on p.PointId equals gd.DeviceId
						where p.SiteId == siteId && p.ControllerId == controllerId && p.Line == lineNo && p.IsExtended && gd.GroupId == groupId
						orderby p.Address
						select p).ToList();
		}

		/// <summary>
		/// Returns the list of unique locations used by the specified controller.
		/// </summary>
		public static IList<string> GetUniqueLocations(int siteId, int controllerId)
		{
			// Null and empty locations are dropped, but whitespace-only values are kept. Distinct
			// and OrderBy run in the database, so duplicates and order follow the database's
			// collation.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Point.Where(p => p.SiteId == siteId && p.ControllerId == controllerId)
					.Where(p => p.Location != null && p.Location != String.Empty)
					.Select(p => p.Location).Distinct().OrderBy(location => location).ToList();
		}
	}
}
