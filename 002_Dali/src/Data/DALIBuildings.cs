/*
 * Gives typed access to the mapped tables of the database through a single LINQ to SQL
 * DataContext. Both constructors pass the same static attribute-based mapping, so table and column
 * names come from the attributes on the entity classes, and then run the OnCreated hook. Each
 * table property calls GetTable for its entity type. Queries through these tables run against the
 * connection, while InsertOnSubmit and DeleteAllOnSubmit calls take effect only at SubmitChanges.
 * The data classes get an instance from ConnectionManager.GetDataContext and dispose it at the end
 * of a using block, so each context lives for one operation.
 */
namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	/// <summary>
	/// The DALIBuildings database: one table for each mapped class.
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="DALIBuildings")]
	public partial class DALIBuildings : System.Data.Linq.DataContext
	{
		/// <summary>
		/// Static, so every context instance shares the mapping read from the attributes instead of
		/// building its own.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		#region Extensibility Method Definitions
		partial void OnCreated();
		#endregion

		/// <summary>
		/// Builds the context from a connection string; the context creates its own connection from
		/// it.
		/// </summary>
		public DALIBuildings(string connection) :
				base(connection, mappingSource)
		{
			OnCreated();
		}

		/// <summary>
		/// Builds the context over a connection that the caller supplies, instead of creating one.
		/// </summary>
		public DALIBuildings(System.Data.IDbConnection connection) :
				base(connection, mappingSource)
		{
			OnCreated();
		}

		public System.Data.Linq.Table<ActionInfo> ActionInfo
		{
			get
			{
				return this.GetTable<ActionInfo>();
			}
		}

		public System.Data.Linq.Table<ActionList> ActionList
		{
			get
			{
				return this.GetTable<ActionList>();
			}
		}

		public System.Data.Linq.Table<Category> Category
		{
			get
			{
				return this.GetTable<Category>();
			}
		}

		public System.Data.Linq.Table<ControllerInfo> ControllerInfo
		{
			get
			{
				return this.GetTable<ControllerInfo>();
			}
		}

		/// <summary>
		/// CustomZone.FindBySite, Save and Delete query and write zones through this table, each on
		/// a context they dispose afterwards.
		/// </summary>
		public System.Data.Linq.Table<CustomZone> CustomZone
		{
			get
			{
				return this.GetTable<CustomZone>();
			}
		}

		/// <summary>
		/// CustomZone.Delete queues the deletion of the zone's rows here before the zone row, and
		/// both deletions go to the database in the same SubmitChanges call.
		/// </summary>
		public System.Data.Linq.Table<CustomZoneGroup> CustomZoneGroup
		{
			get
			{
				return this.GetTable<CustomZoneGroup>();
			}
		}

		/// <summary>
		/// Device is mapped to dbo.Point, the same table as Point. These two properties therefore
		/// read the same rows through different classes: Device carries only the key, site and
		/// controller columns.
		/// </summary>
		public System.Data.Linq.Table<Device> Device
		{
			get
			{
				return this.GetTable<Device>();
			}
		}

		/// <summary>
		/// DeviceSensor.IsInDatabase, Save and Delete use this table. Each of these opens its own
		/// context, so a call never sees changes that are still pending in another context.
		/// </summary>
		public System.Data.Linq.Table<DeviceSensor> DeviceSensor
		{
			get
			{
				return this.GetTable<DeviceSensor>();
			}
		}

		/// <summary>
		/// Used in the same way as DeviceSensor, by DeviceSwitch.IsInDatabase, Save and Delete.
		/// </summary>
		public System.Data.Linq.Table<DeviceSwitch> DeviceSwitch
		{
			get
			{
				return this.GetTable<DeviceSwitch>();
			}
		}

		/// <summary>
		/// Read by DeviceType.FindAll, DeviceType.FindDescriptionByDeviceId and
		/// Device.GetDeviceTypeDescription. None of these writes to the table.
		/// </summary>
		public System.Data.Linq.Table<DeviceType> DeviceType
		{
			get
			{
				return this.GetTable<DeviceType>();
			}
		}

		public System.Data.Linq.Table<ECDSensor> ECDSensor
		{
			get
			{
				return this.GetTable<ECDSensor>();
			}
		}

		public System.Data.Linq.Table<ECDSensorAction> ECDSensorAction
		{
			get
			{
				return this.GetTable<ECDSensorAction>();
			}
		}

		public System.Data.Linq.Table<ECDSensorProfile> ECDSensorProfile
		{
			get
			{
				return this.GetTable<ECDSensorProfile>();
			}
		}

		public System.Data.Linq.Table<ECDSensorProfilePE> ECDSensorProfilePE
		{
			get
			{
				return this.GetTable<ECDSensorProfilePE>();
			}
		}

		public System.Data.Linq.Table<ECDSensorTarget> ECDSensorTarget
		{
			get
			{
				return this.GetTable<ECDSensorTarget>();
			}
		}

		public System.Data.Linq.Table<ECDSequence> ECDSequence
		{
			get
			{
				return this.GetTable<ECDSequence>();
			}
		}

		public System.Data.Linq.Table<ECDSwitch> ECDSwitch
		{
			get
			{
				return this.GetTable<ECDSwitch>();
			}
		}

		public System.Data.Linq.Table<ECDSwitchProfile> ECDSwitchProfile
		{
			get
			{
				return this.GetTable<ECDSwitchProfile>();
			}
		}

		public System.Data.Linq.Table<ECDSwitchProfileAction> ECDSwitchProfileAction
		{
			get
			{
				return this.GetTable<ECDSwitchProfileAction>();
			}
		}

		public System.Data.Linq.Table<ECDSwitchProfileTarget> ECDSwitchProfileTarget
		{
			get
			{
				return this.GetTable<ECDSwitchProfileTarget>();
			}
		}

		public System.Data.Linq.Table<ECDSwitchTiming> ECDSwitchTiming
		{
			get
			{
				return this.GetTable<ECDSwitchTiming>();
			}
		}

		public System.Data.Linq.Table<ECDSwitchUserSequence> ECDSwitchUserSequence
		{
			get
			{
				return this.GetTable<ECDSwitchUserSequence>();
			}
		}

		public System.Data.Linq.Table<ECGSettings> ECGSettings
		{
			get
			{
				return this.GetTable<ECGSettings>();
			}
		}

		public System.Data.Linq.Table<GraphicsCache> GraphicsCache
		{
			get
			{
				return this.GetTable<GraphicsCache>();
			}
		}

		public System.Data.Linq.Table<Group> Group
		{
			get
			{
				return this.GetTable<Group>();
			}
		}

		public System.Data.Linq.Table<GroupDevice> GroupDevice
		{
			get
			{
				return this.GetTable<GroupDevice>();
			}
		}

		public System.Data.Linq.Table<GroupInput> GroupInput
		{
			get
			{
				return this.GetTable<GroupInput>();
			}
		}

		public System.Data.Linq.Table<GroupNetworkValue> GroupNetworkValue
		{
			get
			{
				return this.GetTable<GroupNetworkValue>();
			}
		}

		public System.Data.Linq.Table<GroupOutput> GroupOutput
		{
			get
			{
				return this.GetTable<GroupOutput>();
			}
		}

		public System.Data.Linq.Table<GroupTimer> GroupTimer
		{
			get
			{
				return this.GetTable<GroupTimer>();
			}
		}

		public System.Data.Linq.Table<Holiday> Holiday
		{
			get
			{
				return this.GetTable<Holiday>();
			}
		}

		public System.Data.Linq.Table<IndirectCommands> IndirectCommands
		{
			get
			{
				return this.GetTable<IndirectCommands>();
			}
		}

		public System.Data.Linq.Table<Input> Input
		{
			get
			{
				return this.GetTable<Input>();
			}
		}

		public System.Data.Linq.Table<InputProfile> InputProfile
		{
			get
			{
				return this.GetTable<InputProfile>();
			}
		}

		public System.Data.Linq.Table<InputType> InputType
		{
			get
			{
				return this.GetTable<InputType>();
			}
		}

		public System.Data.Linq.Table<Location> Location
		{
			get
			{
				return this.GetTable<Location>();
			}
		}

		public System.Data.Linq.Table<LocationSettings> LocationSettings
		{
			get
			{
				return this.GetTable<LocationSettings>();
			}
		}

		public System.Data.Linq.Table<NetworkValue> NetworkValue
		{
			get
			{
				return this.GetTable<NetworkValue>();
			}
		}

		public System.Data.Linq.Table<Output> Output
		{
			get
			{
				return this.GetTable<Output>();
			}
		}

		/// <summary>
		/// Second mapping of dbo.Point, next to the Device property above. Use this one when rows
		/// are inserted or updated.
		/// </summary>
		public System.Data.Linq.Table<Point> Point
		{
			get
			{
				return this.GetTable<Point>();
			}
		}

		public System.Data.Linq.Table<PointDevice> PointDevice
		{
			get
			{
				return this.GetTable<PointDevice>();
			}
		}

		public System.Data.Linq.Table<PointInfo> PointInfo
		{
			get
			{
				return this.GetTable<PointInfo>();
			}
		}

		public System.Data.Linq.Table<Profile> Profile
		{
			get
			{
				return this.GetTable<Profile>();
			}
		}

		public System.Data.Linq.Table<Schedule> Schedule
		{
			get
			{
				return this.GetTable<Schedule>();
			}
		}

		public System.Data.Linq.Table<Sequence> Sequence
		{
			get
			{
				return this.GetTable<Sequence>();
			}
		}

		public System.Data.Linq.Table<StatusCallback> StatusCallback
		{
			get
			{
				return this.GetTable<StatusCallback>();
			}
		}

		public System.Data.Linq.Table<StatusCallbacks> StatusCallbacks
		{
			get
			{
				return this.GetTable<StatusCallbacks>();
			}
		}

		public System.Data.Linq.Table<Timer> Timer
		{
			get
			{
				return this.GetTable<Timer>();
			}
		}

		public System.Data.Linq.Table<TraceHistory> TraceHistory
		{
			get
			{
				return this.GetTable<TraceHistory>();
			}
		}
	}
}
