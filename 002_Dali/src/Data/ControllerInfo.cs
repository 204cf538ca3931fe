/*
 * Maps the dbo.ControllerInfo table through LINQ to SQL, together with the mode, broadcast and
 * trace enums it uses. Each column property acts only when the value differs. It then runs a
 * Changing hook, raises PropertyChanging, writes the field, raises PropertyChanged and runs a
 * Changed hook, so change tracking and bindings see each real edit once. Every persistence member
 * opens a new ConnectionManager and DALIBuildings context per call and disposes both before
 * returning, so results are detached, fully materialised objects or lists. Save decides between
 * insert and attach-as-modified by asking IsInDatabase first. Delete clears the controller's child
 * rows through DeleteInfo before removing the controller row itself.
 */
namespace Dali.Data
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;
  using System.Linq;

  using NLog;
  using AutoMapper;

  using Lorsalix.App.Common;

  using Dali.Common;
  using RenleLio;

  /// <summary>
  /// Controller Information
  /// </summary>
  public enum ControllerInfoMode
  {
    /// <summary>
    /// Members take the implicit values Run 0, Stop 1 and ButtonPress 2. The Mode column stores
    /// these numbers as Int, so reordering the members changes the meaning of stored rows; a new
    /// ControllerInfo starts in Run because it is 0.
    /// </summary>
    Run,
    Stop,
    ButtonPress
  }

  public enum ControllerInfoBroadcastStatus
  {
    /// <summary>
    /// Implicit values are On 0, Off 1 and Repeat 2.
    /// </summary>
    On,
    Off,
    Repeat
  }

  public enum ControllerInfoTraceStatus
  {
    /// <summary>
    /// On is 0, so a new ControllerInfo starts with TraceStatus On. The TraceStatus Int column
    /// holds these numbers, so swapping the members inverts every stored row.
    /// </summary>
    On,
    Off
  }

	/// <summary>
	/// A DALI line controller; SiteId and ControllerId are its key.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ControllerInfo")]
	public partial class ControllerInfo : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.IIdentifiable
	{
		/// <summary>
		/// One shared args instance with an empty name is reused for every PropertyChanging raise,
		/// so no change allocates one. Listeners therefore cannot tell from it which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Each backing field is the Storage named in its ColumnAttribute. When LINQ to SQL loads a
		/// row it writes these fields directly, bypassing the setters, so loading raises no change
		/// events and runs no hooks.
		/// </summary>
		private int _SiteId;

		private int _ControllerId;

		private string _Description;

		private string _Address;

		/// <summary>
		/// Holds the level plus 20, as ActualBuildingLevel defines; null reads back as level 0.
		/// </summary>
		private System.Nullable<int> _BuildingLevel;

		private string _Location;

		private string _IPAddress;

		private string _SubnetMask;

		private string _Gateway;

		private string _Port;

		private string _MACAddress;

		private string _Model;

		private int _Version;

		private int _Status;

		private int _ErrorCount;

		private int _Delay;

		private int _NVDelay;

		private string _DataCollection;

		private bool _IsBroadcast;

		private bool _IsBroadcastRepeat;

		private bool _IsPowerRestoreEnabled;

		private bool _ShouldRefreshProfile;

		private bool _ShouldRefreshSensor;

		/// <summary>
		/// A short, to match the SmallInt column of SelectorDefault.
		/// </summary>
		private short _SelectorDefault;

		private bool _IsOffline;

		/// <summary>
		/// Holds the enum whose underlying number the Mode Int column stores.
		/// </summary>
		private ControllerInfoMode _Mode;

		private ControllerInfoTraceStatus _TraceStatus;

		private string _LineA;

		private string _LineB;

		private System.Nullable<double> _Latitude;

		private System.Nullable<double> _Longitude;

		private System.Nullable<int> _TimeBias;

		private string _StandardText;

		private string _SummerText;

		/// <summary>
		/// Holds the Access database file that FindByDatabaseName and GetDBFilesUsed look up.
		/// </summary>
		private string _Controllerdb;

		/// <summary>
		/// Holds the XML device file names for lines A and B that FindByXmlDatabaseName and
		/// GetXMLFilesUsed compare against.
		/// </summary>
		private string _DeviceDataFileA;

		private string _DeviceDataFileB;

		#region Extensibility Method Definitions
		/// <summary>
		/// If no declaration implements these partial methods, the language removes their calls, so
		/// the setters pay nothing for them. When implemented, a Changing hook runs before any
		/// event is raised and can throw to reject the value, and a Changed hook runs after
		/// PropertyChanged.
		/// </summary>
		partial void OnCreated();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnAddressChanging(string value);
		partial void OnAddressChanged();
		partial void OnBuildingLevelChanging(System.Nullable<int> value);
		partial void OnBuildingLevelChanged();
		partial void OnLocationChanging(string value);
		partial void OnLocationChanged();
		partial void OnIPAddressChanging(string value);
		partial void OnIPAddressChanged();
		partial void OnSubnetMaskChanging(string value);
		partial void OnSubnetMaskChanged();
		partial void OnGatewayChanging(string value);
		partial void OnGatewayChanged();
		partial void OnPortChanging(string value);
		partial void OnPortChanged();
		partial void OnMACAddressChanging(string value);
		partial void OnMACAddressChanged();
		partial void OnModelChanging(string value);
		partial void OnModelChanged();
		partial void OnVersionChanging(int value);
		partial void OnVersionChanged();
		partial void OnStatusChanging(int value);
		partial void OnStatusChanged();
		partial void OnErrorCountChanging(int value);
		partial void OnErrorCountChanged();
		partial void OnDelayChanging(int value);
		partial void OnDelayChanged();
		partial void OnNVDelayChanging(int value);
		partial void OnNVDelayChanged();
		partial void OnDataCollectionChanging(string value);
		partial void OnDataCollectionChanged();
		partial void OnIsBroadcastChanging(bool value);
		partial void OnIsBroadcastChanged();
		partial void OnIsBroadcastRepeatChanging(bool value);
		partial void OnIsBroadcastRepeatChanged();
		partial void OnIsPowerRestoreEnabledChanging(bool value);
		partial void OnIsPowerRestoreEnabledChanged();
		partial void OnShouldRefreshProfileChanging(bool value);
		partial void OnShouldRefreshProfileChanged();
		partial void OnShouldRefreshSensorChanging(bool value);
		partial void OnShouldRefreshSensorChanged();
		partial void OnSelectorDefaultChanging(short value);
		partial void OnSelectorDefaultChanged();
		partial void OnIsOfflineChanging(bool value);
		partial void OnIsOfflineChanged();
		partial void OnModeChanging(ControllerInfoMode value);
		partial void OnModeChanged();
		partial void OnTraceStatusChanging(ControllerInfoTraceStatus value);
		partial void OnTraceStatusChanged();
		partial void OnLineAChanging(string value);
		partial void OnLineAChanged();
		partial void OnLineBChanging(string value);
		partial void OnLineBChanged();
		partial void OnLatitudeChanging(System.Nullable<double> value);
		partial void OnLatitudeChanged();
		partial void OnLongitudeChanging(System.Nullable<double> value);
		partial void OnLongitudeChanged();
		partial void OnTimeBiasChanging(System.Nullable<int> value);
		partial void OnTimeBiasChanged();
		partial void OnStandardTextChanging(string value);
		partial void OnStandardTextChanged();
		partial void OnSummerTextChanging(string value);
		partial void OnSummerTextChanged();
		partial void OnControllerdbChanging(string value);
		partial void OnControllerdbChanged();
		partial void OnDeviceDataFileAChanging(string value);
		partial void OnDeviceDataFileAChanged();
		partial void OnDeviceDataFileBChanging(string value);
		partial void OnDeviceDataFileBChanged();
		#endregion

		/// <summary>
		/// LINQ to SQL also uses this parameterless constructor when it materialises rows, so
		/// OnCreated runs for loaded objects as well as new ones.
		/// </summary>
		public ControllerInfo()
		{
			OnCreated();
		}

		/// <summary>
		/// SiteId and ControllerId together form the primary key. Every column uses
		/// UpdateCheck.Never, so no original values are compared on update, and this is what lets
		/// Save call Attach(this, true) without a version column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int SiteId
		{
			get
			{
				return this._SiteId;
			}
			set
			{
				// An equal value returns early, so assigning the same id raises nothing and LINQ
				// to SQL sees no change.
				if ((this._SiteId != value))
				{
					this.OnSiteIdChanging(value);
					// PropertyChanging must come before the write, because LINQ to SQL change
					// tracking copies the original state when it hears this event; raising it
					// afterwards would lose the old value.
					this.SendPropertyChanging();
					this._SiteId = value;
					// PropertyChanged carries the literal property name, so renaming a property
					// without changing this string would leave bindings stale.
					this.SendPropertyChanged("SiteId");
					this.OnSiteIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ControllerId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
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
					this.OnControllerIdChanging(value);
					this.SendPropertyChanging();
					this._ControllerId = value;
					this.SendPropertyChanged("ControllerId");
					this.OnControllerIdChanged();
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
				// String != compares by value, so assigning an equal string from another instance
				// is a no-op; changing null to an empty string counts as a change.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Address", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Address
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_BuildingLevel", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> BuildingLevel
		{
			get
			{
				return this._BuildingLevel;
			}
			set
			{
				// Nullable comparison treats null and null as equal and null and any number as
				// different, so clearing a level raises events exactly once.
				if ((this._BuildingLevel != value))
				{
					this.OnBuildingLevelChanging(value);
					this.SendPropertyChanging();
					this._BuildingLevel = value;
					this.SendPropertyChanged("BuildingLevel");
					this.OnBuildingLevelChanged();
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

		/// <summary>
		/// FindByIPAddress matches this text exactly, so the same address written differently, for
		/// example with padded octets, will not be found.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IPAddress", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string IPAddress
		{
			get
			{
				return this._IPAddress;
			}
			set
			{
				if ((this._IPAddress != value))
				{
					this.OnIPAddressChanging(value);
					this.SendPropertyChanging();
					this._IPAddress = value;
					this.SendPropertyChanged("IPAddress");
					this.OnIPAddressChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubnetMask", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string SubnetMask
		{
			get
			{
				return this._SubnetMask;
			}
			set
			{
				if ((this._SubnetMask != value))
				{
					this.OnSubnetMaskChanging(value);
					this.SendPropertyChanging();
					this._SubnetMask = value;
					this.SendPropertyChanged("SubnetMask");
					this.OnSubnetMaskChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Gateway", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Gateway
		{
			get
			{
				return this._Gateway;
			}
			set
			{
				if ((this._Gateway != value))
				{
					this.OnGatewayChanging(value);
					this.SendPropertyChanging();
					this._Gateway = value;
					this.SendPropertyChanged("Gateway");
					this.OnGatewayChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Port", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Port
		{
			get
			{
				return this._Port;
			}
			set
			{
				if ((this._Port != value))
				{
					this.OnPortChanging(value);
					this.SendPropertyChanging();
					this._Port = value;
					this.SendPropertyChanged("Port");
					this.OnPortChanged();
				}
			}
		}

		/// <summary>
		/// FindExistingController checks this text before the controller id, so a matching MAC
		/// takes precedence.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MACAddress", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string MACAddress
		{
			get
			{
				return this._MACAddress;
			}
			set
			{
				if ((this._MACAddress != value))
				{
					this.OnMACAddressChanging(value);
					this.SendPropertyChanging();
					this._MACAddress = value;
					this.SendPropertyChanged("MACAddress");
					this.OnMACAddressChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Model", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Model
		{
			get
			{
				return this._Model;
			}
			set
			{
				if ((this._Model != value))
				{
					this.OnModelChanging(value);
					this.SendPropertyChanging();
					this._Model = value;
					this.SendPropertyChanged("Model");
					this.OnModelChanged();
				}
			}
		}

		/// <summary>
		/// Int NOT NULL columns such as Version, Status, ErrorCount, Delay and NVDelay start at 0
		/// on a new object and are inserted as 0 unless set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Version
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Status", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Status
		{
			get
			{
				return this._Status;
			}
			set
			{
				if ((this._Status != value))
				{
					this.OnStatusChanging(value);
					this.SendPropertyChanging();
					this._Status = value;
					this.SendPropertyChanged("Status");
					this.OnStatusChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ErrorCount", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int ErrorCount
		{
			get
			{
				return this._ErrorCount;
			}
			set
			{
				if ((this._ErrorCount != value))
				{
					this.OnErrorCountChanging(value);
					this.SendPropertyChanging();
					this._ErrorCount = value;
					this.SendPropertyChanged("ErrorCount");
					this.OnErrorCountChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Delay", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Delay
		{
			get
			{
				return this._Delay;
			}
			set
			{
				if ((this._Delay != value))
				{
					this.OnDelayChanging(value);
					this.SendPropertyChanging();
					this._Delay = value;
					this.SendPropertyChanged("Delay");
					this.OnDelayChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NVDelay", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int NVDelay
		{
			get
			{
				return this._NVDelay;
			}
			set
			{
				if ((this._NVDelay != value))
				{
					this.OnNVDelayChanging(value);
					this.SendPropertyChanging();
					this._NVDelay = value;
					this.SendPropertyChanged("NVDelay");
					this.OnNVDelayChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DataCollection", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string DataCollection
		{
			get
			{
				return this._DataCollection;
			}
			set
			{
				if ((this._DataCollection != value))
				{
					this.OnDataCollectionChanging(value);
					this.SendPropertyChanging();
					this._DataCollection = value;
					this.SendPropertyChanged("DataCollection");
					this.OnDataCollectionChanged();
				}
			}
		}

		/// <summary>
		/// Bit NOT NULL columns map to bool and start false on a new object.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsBroadcast", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsBroadcast
		{
			get
			{
				return this._IsBroadcast;
			}
			set
			{
				if ((this._IsBroadcast != value))
				{
					this.OnIsBroadcastChanging(value);
					this.SendPropertyChanging();
					this._IsBroadcast = value;
					this.SendPropertyChanged("IsBroadcast");
					this.OnIsBroadcastChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsBroadcastRepeat", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsBroadcastRepeat
		{
			get
			{
				return this._IsBroadcastRepeat;
			}
			set
			{
				if ((this._IsBroadcastRepeat != value))
				{
					this.OnIsBroadcastRepeatChanging(value);
					this.SendPropertyChanging();
					this._IsBroadcastRepeat = value;
					this.SendPropertyChanged("IsBroadcastRepeat");
					this.OnIsBroadcastRepeatChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsPowerRestoreEnabled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool IsPowerRestoreEnabled
		{
			get
			{
				return this._IsPowerRestoreEnabled;
			}
			set
			{
				if ((this._IsPowerRestoreEnabled != value))
				{
					this.OnIsPowerRestoreEnabledChanging(value);
					this.SendPropertyChanging();
					this._IsPowerRestoreEnabled = value;
					this.SendPropertyChanged("IsPowerRestoreEnabled");
					this.OnIsPowerRestoreEnabledChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShouldRefreshProfile", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool ShouldRefreshProfile
		{
			get
			{
				return this._ShouldRefreshProfile;
			}
			set
			{
				if ((this._ShouldRefreshProfile != value))
				{
					this.OnShouldRefreshProfileChanging(value);
					this.SendPropertyChanging();
					this._ShouldRefreshProfile = value;
					this.SendPropertyChanged("ShouldRefreshProfile");
					this.OnShouldRefreshProfileChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShouldRefreshSensor", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool ShouldRefreshSensor
		{
			get
			{
				return this._ShouldRefreshSensor;
			}
			set
			{
				if ((this._ShouldRefreshSensor != value))
				{
					this.OnShouldRefreshSensorChanging(value);
					this.SendPropertyChanging();
					this._ShouldRefreshSensor = value;
					this.SendPropertyChanged("ShouldRefreshSensor");
					this.OnShouldRefreshSensorChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SelectorDefault", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short SelectorDefault
		{
			get
			{
				return this._SelectorDefault;
			}
			set
			{
				if ((this._SelectorDefault != value))
				{
					this.OnSelectorDefaultChanging(value);
					this.SendPropertyChanging();
					this._SelectorDefault = value;
					this.SendPropertyChanged("SelectorDefault");
					this.OnSelectorDefaultChanged();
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
		/// The enum property is stored as its underlying number in an Int column; any int read back
		/// becomes that enum value even if no member names it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public ControllerInfoMode Mode
		{
			get
			{
				return this._Mode;
			}
			set
			{
				if ((this._Mode != value))
				{
					this.OnModeChanging(value);
					this.SendPropertyChanging();
					this._Mode = value;
					this.SendPropertyChanged("Mode");
					this.OnModeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TraceStatus", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public ControllerInfoTraceStatus TraceStatus
		{
			get
			{
				return this._TraceStatus;
			}
			set
			{
				if ((this._TraceStatus != value))
				{
					this.OnTraceStatusChanging(value);
					this.SendPropertyChanging();
					this._TraceStatus = value;
					this.SendPropertyChanged("TraceStatus");
					this.OnTraceStatusChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LineA", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string LineA
		{
			get
			{
				return this._LineA;
			}
			set
			{
				if ((this._LineA != value))
				{
					this.OnLineAChanging(value);
					this.SendPropertyChanging();
					this._LineA = value;
					this.SendPropertyChanged("LineA");
					this.OnLineAChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LineB", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string LineB
		{
			get
			{
				return this._LineB;
			}
			set
			{
				if ((this._LineB != value))
				{
					this.OnLineBChanging(value);
					this.SendPropertyChanging();
					this._LineB = value;
					this.SendPropertyChanged("LineB");
					this.OnLineBChanged();
				}
			}
		}

		/// <summary>
		/// The Float columns map to nullable doubles; null means no coordinate is stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Latitude", DbType="Float", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<double> Latitude
		{
			get
			{
				return this._Latitude;
			}
			set
			{
				if ((this._Latitude != value))
				{
					this.OnLatitudeChanging(value);
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
					this.OnLatitudeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Longitude", DbType="Float", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<double> Longitude
		{
			get
			{
				return this._Longitude;
			}
			set
			{
				if ((this._Longitude != value))
				{
					this.OnLongitudeChanging(value);
					this.SendPropertyChanging();
					this._Longitude = value;
					this.SendPropertyChanged("Longitude");
					this.OnLongitudeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeBias", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> TimeBias
		{
			get
			{
				return this._TimeBias;
			}
			set
			{
				if ((this._TimeBias != value))
				{
					this.OnTimeBiasChanging(value);
					this.SendPropertyChanging();
					this._TimeBias = value;
					this.SendPropertyChanged("TimeBias");
					this.OnTimeBiasChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StandardText", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string StandardText
		{
			get
			{
				return this._StandardText;
			}
			set
			{
				if ((this._StandardText != value))
				{
					this.OnStandardTextChanging(value);
					this.SendPropertyChanging();
					this._StandardText = value;
					this.SendPropertyChanged("StandardText");
					this.OnStandardTextChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SummerText", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string SummerText
		{
			get
			{
				return this._SummerText;
			}
			set
			{
				if ((this._SummerText != value))
				{
					this.OnSummerTextChanging(value);
					this.SendPropertyChanging();
					this._SummerText = value;
					this.SendPropertyChanged("SummerText");
					this.OnSummerTextChanged();
				}
			}
		}

		/// <summary>
		/// The NVarChar(260) column matches the usual Windows path length limit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Controllerdb", DbType="NVarChar(260)", UpdateCheck=UpdateCheck.Never)]
		public string Controllerdb
		{
			get
			{
				return this._Controllerdb;
			}
			set
			{
				if ((this._Controllerdb != value))
				{
					this.OnControllerdbChanging(value);
					this.SendPropertyChanging();
					this._Controllerdb = value;
					this.SendPropertyChanged("Controllerdb");
					this.OnControllerdbChanged();
				}
			}
		}

		/// <summary>
		/// WizardFilesHelper.TryFind stores only the file name here, not the full path, and its
		/// scan skips names already listed by GetXMLFilesUsed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceDataFileA", DbType="NVarChar(260)", UpdateCheck=UpdateCheck.Never)]
		public string DeviceDataFileA
		{
			get
			{
				return this._DeviceDataFileA;
			}
			set
			{
				if ((this._DeviceDataFileA != value))
				{
					this.OnDeviceDataFileAChanging(value);
					this.SendPropertyChanging();
					this._DeviceDataFileA = value;
					this.SendPropertyChanged("DeviceDataFileA");
					this.OnDeviceDataFileAChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceDataFileB", DbType="NVarChar(260)", UpdateCheck=UpdateCheck.Never)]
		public string DeviceDataFileB
		{
			get
			{
				return this._DeviceDataFileB;
			}
			set
			{
				if ((this._DeviceDataFileB != value))
				{
					this.OnDeviceDataFileBChanging(value);
					this.SendPropertyChanging();
					this._DeviceDataFileB = value;
					this.SendPropertyChanged("DeviceDataFileB");
					this.OnDeviceDataFileBChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises only when there is a subscriber. It is virtual, so a derived class can change how
		/// the notification is raised.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Allocates new args carrying the property name on each call, and does nothing without
		/// subscribers.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Returns <c>true</c> if a controller with this site and id is in the database.
		/// </summary>
		public bool IsInDatabase
		{
			get
			{
				// Queries through a fresh context each time, so the result reflects the stored
				// rows at that moment and not any tracked state. It matches on the full key, so
				// the same ControllerId on another site does not count.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.ControllerInfo.Any(c => c.SiteId == SiteId && c.ControllerId == ControllerId);
			}
		}

		/// <summary>
		/// This <see cref="ControllerInfo"/> instance identification id.
		/// </summary>
		public string IdentificationId { get { return string.Format("SITE:{0}/CTRL:{1}", SiteId, ControllerId); } }

		/// <summary>
		/// The building level; BuildingLevel stores it plus 20, so level -20 is stored as 0.
		/// </summary>
		public int ActualBuildingLevel
		{
			// A null stored level counts as 20 and gives level 0; a stored 23 gives level 3, and a
			// stored 17 gives level -3.
			get { return (BuildingLevel ?? 20) - 20; }
			// Setting level -2 stores 18. There is no range check, and the addition is unchecked
			// by default, so a value near int.MaxValue wraps to a negative number.
			set { BuildingLevel = value + 20; }
		}

		/// <summary>
		/// The address the controllers of a building share.
		/// </summary>
		public string AddressDescription { get { return Address ?? string.Empty; } }

		/// <summary>
		/// Groups, Holidays and Points pass only ControllerId, while the other lists also pass
		/// SiteId.
		/// </summary>
		public IList<Group> Groups { get { return Group.FindByControllerId(ControllerId); } }

		public IList<Holiday> Holidays { get { return Holiday.FindByControllerId(ControllerId); } }

		public IList<Timer> Timers { get { return Timer.FindByController(SiteId, ControllerId); } }

		public IList<Sequence> Sequences { get { return Sequence.GetSequences(SiteId, ControllerId); } }

		public IList<Input> Inputs { get { return Input.FindByController(SiteId, ControllerId); } }

		public IList<Output> Outputs { get { return Output.FindByController(SiteId, ControllerId); } }

		public IList<Profile> Profiles { get { return Profile.FindByControllerId(SiteId, ControllerId); } }

		public IList<NetworkValue> NetworkValues { get { return NetworkValue.FindByController(SiteId, ControllerId); } }

		public IList<PointDevice> PointDevices { get { return PointDevice.FindByController(SiteId, ControllerId); } }

		/// <summary>
		/// ECDs and ECGs below each call this getter, so each one fetches the points again and then
		/// splits them on IsExtended in memory.
		/// </summary>
		public IList<Point> Points { get { return Point.FindByControllerId(ControllerId); } }

		/// <summary>
		/// The extended control devices (switches and sensors) of this controller.
		/// </summary>
		public IList<Point> ECDs { get { return Points.Where(p => p.IsExtended).ToList(); } }

		/// <summary>
		/// The control gear (ballasts) of this controller.
		/// </summary>
		public IList<Point> ECGs { get { return Points.Where(p => !p.IsExtended).ToList(); } }

		public IList<ActionList> ActionLists
		{
			get
			{
				// ToList runs the query before the context is disposed; returning the deferred
				// query instead would fail on first enumeration. The result is ordered by Id.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.ActionList.Where(l => l.SiteId == SiteId && l.ControllerId == ControllerId).OrderBy(l => l.Id).ToList();
			}
		}

		public IList<Category> Categories
		{
			get
			{
				// There is no OrderBy, so categories come back in whatever order the database
				// returns them.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.Category.Where(c => c.SiteId == SiteId && c.ControllerId == ControllerId).ToList();
			}
		}

		public IList<InputProfile> InputProfiles
		{
			get
			{
				// A profile belongs to this controller through its joined Input, whose SiteId and
				// ControllerId are filtered. The result is ordered by input id and then profile
				// id.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return (from ip in db.InputProfile
							join inp in db.Input on ip.InputId equals inp.InputId
							where inp.SiteId == SiteId && inp.ControllerId == ControllerId
							orderby ip.InputId, ip.ProfileId
							select ip).ToList();
			}
		}

		/// <summary>
		/// Saves the controller: a new row when none has its site and id, else an update.
		/// </summary>
		public bool Save()
		{
			// Read before the write context opens. IsInDatabase uses its own connection, so the
			// existence check and the write run in separate contexts.
			bool isInDatabase = IsInDatabase;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					if (!isInDatabase)
					{
						// An insert, because no row has this SiteId and ControllerId; every mapped
						// column is written from this object.
						db.ControllerInfo.InsertOnSubmit(this);
					}
					else
					{
						// Attach with asModified true marks every column for update from this
						// object without comparing originals. LINQ to SQL allows this here only
						// because all columns use UpdateCheck.Never.
						db.ControllerInfo.Attach(this, true);
					}
					// Any database error throws out of SubmitChanges, so Save returns true on
					// every path that completes and never returns false.
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Deletes the controller with everything it holds.
		/// </summary>
		public bool Delete()
		{
			// DeleteInfo submits its child deletes in its own context first; the controller row is
			// removed afterwards in a second, separate submit.
			DeleteInfo();
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// Deletes by querying the key rather than attaching this instance. It works on
					// a detached object and removes nothing if the row is already absent.
					db.ControllerInfo.DeleteAllOnSubmit(db.ControllerInfo.Where(c => c.SiteId == SiteId && c.ControllerId == ControllerId));
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Deletes what the controller holds (groups, holidays, timers, sequences, lists,
		/// categories, device types, inputs with their profiles, network values, outputs, points
		/// and profiles), keeping the controller itself.
		/// </summary>
		public void DeleteInfo()
		{
			// Copied to a local so the query expressions capture a plain int instead of reading
			// the property through this.
			int controllerId = ControllerId;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// Each DeleteAllOnSubmit enumerates its query at once, loading the rows so it
					// can mark them; the SQL deletes run at SubmitChanges. Every table here is
					// filtered by ControllerId alone, not SiteId, so the rows for that id on every
					// site are removed.
					db.Group.DeleteAllOnSubmit(db.Group.Where(grp => grp.ControllerId == controllerId));
					db.Holiday.DeleteAllOnSubmit(db.Holiday.Where(hol => hol.ControllerId == controllerId));
					db.Timer.DeleteAllOnSubmit(db.Timer.Where(tim => tim.ControllerId == controllerId));
					db.Sequence.DeleteAllOnSubmit(db.Sequence.Where(seq => seq.ControllerId == controllerId));
					db.ActionList.DeleteAllOnSubmit(db.ActionList.Where(list => list.ControllerId == controllerId));
					db.Category.DeleteAllOnSubmit(db.Category.Where(cat => cat.ControllerId == controllerId));
					db.PointDevice.DeleteAllOnSubmit(db.PointDevice.Where(dev => dev.ControllerId == controllerId));
					// This query is deferred and reused by the next two statements.
					var inputs = db.Input.Where(input => input.ControllerId == controllerId);
					// Profiles are selected through the input query, so only profiles whose
					// InputId belongs to one of this controller's inputs are removed, and they are
					// queued before the inputs themselves.
					db.InputProfile.DeleteAllOnSubmit(db.InputProfile.Where(ip => inputs.Any(inp => inp.InputId == ip.InputId)));
					db.Input.DeleteAllOnSubmit(inputs);
					db.NetworkValue.DeleteAllOnSubmit(db.NetworkValue.Where(nv => nv.ControllerId == controllerId));
					db.Output.DeleteAllOnSubmit(db.Output.Where(output => output.ControllerId == controllerId));
					db.Point.DeleteAllOnSubmit(db.Point.Where(point => point.ControllerId == controllerId));
					db.Profile.DeleteAllOnSubmit(db.Profile.Where(profile => profile.ControllerId == controllerId));
					// A single SubmitChanges sends all the queued deletes. LINQ to SQL wraps them
					// in a local transaction when none is active, so a failure leaves every table
					// unchanged.
					db.SubmitChanges();
				}
			}
		}

		/// <summary>
		/// Returns every controller, ordered by site and id.
		/// </summary>
		public static IList<ControllerInfo> FindAll()
		{
			// Each finder materialises its result before the context is disposed. The objects it
			// returns are detached, so a later Save reattaches them through Attach.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.OrderBy(c => c.SiteId).ThenBy(c => c.ControllerId).ToList();
		}

		/// <summary>
		/// Returns an empty list, not null, when the site has no controllers; results are ordered
		/// by ControllerId.
		/// </summary>
		public static IList<ControllerInfo> FindBySite(int siteId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.Where(c => c.SiteId == siteId).OrderBy(c => c.ControllerId).ToList();
		}

		/// <summary>
		/// Returns the ids of the sites that have controllers.
		/// </summary>
		public static IEnumerable<int> FindAvailableSites()
		{
			// Takes distinct site ids in ascending order. The List behind the IEnumerable is
			// materialised, so it can be enumerated after the context is disposed.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.Select(c => c.SiteId).Distinct().OrderBy(s => s).ToList();
		}

		/// <summary>
		/// Returns the controller with this id, or <c>null</c>; a controller id is unique across sites.
		/// </summary>
		public static ControllerInfo FindById(int controllerId)
		{
			// FirstOrDefault has no ordering, so if two sites share an id, the database decides
			// which row is returned.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.ControllerId == controllerId);
		}

		/// <summary>
		/// Returns the controller with this id on this site, or <c>null</c>.
		/// </summary>
		public static ControllerInfo FindById(int siteId, int controllerId)
		{
			// Matches the full primary key, so at most one row can match.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.SiteId == siteId && c.ControllerId == controllerId);
		}

		/// <summary>
		/// Searches every site; when two controllers share an address, the first row the database
		/// returns wins.
		/// </summary>
		public static ControllerInfo FindByIPAddress(string ipAddress)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.IPAddress == ipAddress);
		}

		/// <summary>
		/// Same as the overload above, but limited to one site.
		/// </summary>
		public static ControllerInfo FindByIPAddress(int siteId, string ipAddress)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.SiteId == siteId && c.IPAddress == ipAddress);
		}

		/// <summary>
		/// Returns the controller imported from this Access database file, or <c>null</c>.
		/// </summary>
		public static ControllerInfo FindByDatabaseName(string databaseName)
		{
			// An exact text match on Controllerdb, so the path must be passed in the same form it
			// was stored.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.Controllerdb == databaseName);
		}

		/// <summary>
		/// Returns the controller whose line A or line B devices came from this XML file, or <c>null</c>.
		/// </summary>
		public static ControllerInfo FindByXmlDatabaseName(string filePath)
		{
			// Matches either line's file, so a file used for line A of one controller and line B
			// of another returns whichever row comes first.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.FirstOrDefault(c => c.DeviceDataFileA == filePath || c.DeviceDataFileB == filePath);
		}

		/// <summary>
		/// Returns the controller with this MAC address, else the one with this id; when neither
		/// exists and <paramref name="createIfNotExist"/> is set, a new unsaved controller.
		/// </summary>
		public static ControllerInfo FindExistingController(string macAddress, int controllerId, bool createIfNotExist)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
			{
				// MAC takes precedence over id: with MAC X stored on controller 5, a call with (X,
				// 7) returns controller 5, not a controller with id 7.
				ControllerInfo found = db.ControllerInfo.FirstOrDefault(c => c.MACAddress == macAddress)
					?? db.ControllerInfo.FirstOrDefault(c => c.ControllerId == controllerId);
				// Returns the match, or null when nothing matched and creation is off.
				if (found != null || !createIfNotExist)
				{
					return found;
				}
			}

			// Built after the context is disposed, with only ControllerId and MACAddress set.
			// SiteId stays 0, and nothing is stored until Save is called.
			return new ControllerInfo { ControllerId = controllerId, MACAddress = macAddress };
		}

		/// <summary>
		/// Returns the Access database files the controllers were imported from.
		/// </summary>
		public static IList<string> GetDBFilesUsed()
		{
			// Null and empty names are excluded in the SQL, and Distinct removes repeats; the
			// order is unspecified.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ControllerInfo.Where(c => c.Controllerdb != null && c.Controllerdb != string.Empty).Select(c => c.Controllerdb).Distinct().ToList();
		}

		/// <summary>
		/// Returns the XML device files the controllers' lines were imported from.
		/// </summary>
		public static IList<string> GetXMLFilesUsed()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
			{
				// Runs two queries, one per line column, each materialised with ToList, then
				// concatenates the results in memory.
				var files = db.ControllerInfo.Select(c => c.DeviceDataFileA).ToList()
					.Concat(db.ControllerInfo.Select(c => c.DeviceDataFileB).ToList());
				// Filtering and Distinct run in memory, so a file used for line A of one
				// controller and line B of another appears once.
				return files.Where(f => !string.IsNullOrEmpty(f)).Distinct().ToList();
			}
		}
	}
}
