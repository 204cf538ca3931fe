/*
 * Maps rows of the dbo.PointDevice table to objects through LINQ to SQL and wraps the data access
 * around them. Each column setter raises PropertyChanging before a real change and PropertyChanged
 * after it, and the DataContext uses these events for change tracking. The SiteId and ControllerId
 * pair links a device to a ControllerInfo. The static finders, Save, Delete and Copy each open
 * their own ConnectionManager and DataContext and dispose both before returning.
 * GetLowestAvailableId picks the next device number per controller with raw SQL, capped at
 * MAX_DEVICE, and Type loads the matching DeviceType row on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using Dali.Common;

namespace Dali.Data
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.PointDevice")]
    public class PointDevice : INotifyPropertyChanging, INotifyPropertyChanged, Dali.Common.IData
    {
        /// <summary>
        /// Upper bound for a device number from GetLowestAvailableId. A computed value above it,
        /// such as 41, raises a DaliException instead of being returned.
        /// </summary>
        public const int MAX_DEVICE = 40;

        #region // Member Variables

        private int _PointDeviceId;

        private int _SiteId;

        private int _ControllerId;

        private int _DeviceId;

        private string _Code;

        private bool _Enabled;

        private int _DeviceType;

        private string _Manufacturer;

        private short _ActuatorType;

        private short _LampType;

        private short _LampCount;

        private int _SavingsId;

        private System.Data.Linq.Binary _Timestamp;

        private string _Datasheet;

        private string _Description;

        /// <summary>
        /// Lazy reference to the owning controller, keyed by SiteId and ControllerId. While it
        /// holds a loaded or assigned value, the setters for those two keys throw.
        /// </summary>
        private EntityRef<ControllerInfo> _ControllerInfo;

        /// <summary>
        /// One shared instance with an empty property name goes to every PropertyChanging handler,
        /// so nothing is allocated per change. Handlers can't tell from it which property is about
        /// to change.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

        #endregion

        public PointDevice()
        {
            // Starts as an empty reference, so HasLoadedOrAssignedValue is false and SiteId and
            // ControllerId can be set on a new object.
            this._ControllerInfo = default(EntityRef<ControllerInfo>);
        }

        /// <summary>
        /// Identity key filled by the database. AutoSync.OnInsert copies the generated value back
        /// after SubmitChanges, and IsInDatabase then becomes true.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PointDeviceId", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int PointDeviceId
        {
            get
            {
                return this._PointDeviceId;
            }
            set
            {
                // Events fire only on a real change, so assigning the same value leaves the entity
                // unmodified for change tracking.
                if ((this._PointDeviceId != value))
                {
                    this.SendPropertyChanging();
                    this._PointDeviceId = value;
                    this.SendPropertyChanged("PointDeviceId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SiteId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    // The key columns may not drift from a ControllerInfo that is already loaded
                    // or assigned, so a change here then throws
                    // ForeignKeyReferenceAlreadyHasValueException. Save empties the reference
                    // before attaching.
                    if (this._ControllerInfo.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ControllerId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    // Same guard as SiteId, since the association key is the pair SiteId,
                    // ControllerId.
                    if (this._ControllerInfo.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ControllerId = value;
                    this.SendPropertyChanged("ControllerId");
                }
            }
        }

        /// <summary>
        /// Device number within one controller. GetLowestAvailableId proposes the next free one,
        /// and the list finders sort by it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DeviceId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._DeviceId = value;
                    this.SendPropertyChanged("DeviceId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Code", DbType = "NVarChar(20) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._Code = value;
                    this.SendPropertyChanged("Code");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Enabled", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._Enabled = value;
                    this.SendPropertyChanged("Enabled");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DeviceType", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._DeviceType = value;
                    // Drops the cached DeviceType row, so the next read of Type queries the
                    // specification for the new value.
                    this._Specification = null;
                    this.SendPropertyChanged("DeviceType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Manufacturer", DbType = "NVarChar(10) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string Manufacturer
        {
            get
            {
                return this._Manufacturer;
            }
            set
            {
                if ((this._Manufacturer != value))
                {
                    this.SendPropertyChanging();
                    this._Manufacturer = value;
                    this.SendPropertyChanged("Manufacturer");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ActuatorType", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short ActuatorType
        {
            get
            {
                return this._ActuatorType;
            }
            set
            {
                if ((this._ActuatorType != value))
                {
                    this.SendPropertyChanging();
                    this._ActuatorType = value;
                    this.SendPropertyChanged("ActuatorType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LampType", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short LampType
        {
            get
            {
                return this._LampType;
            }
            set
            {
                if ((this._LampType != value))
                {
                    this.SendPropertyChanging();
                    this._LampType = value;
                    this.SendPropertyChanged("LampType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LampCount", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short LampCount
        {
            get
            {
                return this._LampCount;
            }
            set
            {
                if ((this._LampCount != value))
                {
                    this.SendPropertyChanging();
                    this._LampCount = value;
                    this.SendPropertyChanged("LampCount");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SavingsId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SavingsId
        {
            get
            {
                return this._SavingsId;
            }
            set
            {
                if ((this._SavingsId != value))
                {
                    this.SendPropertyChanging();
                    this._SavingsId = value;
                    this.SendPropertyChanged("SavingsId");
                }
            }
        }

        /// <summary>
        /// Row version written by SQL Server on each insert and update. IsVersion makes it the
        /// concurrency token, and every other column is set to UpdateCheck.Never, so it is the only
        /// value compared when an attached copy is updated. AutoSync.Always reloads it after each
        /// submit.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Timestamp", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Datasheet", DbType = "text", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string Datasheet
        {
            get
            {
                return this._Datasheet;
            }
            set
            {
                if ((this._Datasheet != value))
                {
                    this.SendPropertyChanging();
                    this._Datasheet = value;
                    this.SendPropertyChanged("Datasheet");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Description", DbType = "nvarchar(200)", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Composite foreign key: both SiteId and ControllerId must match a ControllerInfo row.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ControllerInfo_PointDevice", Storage = "_ControllerInfo", ThisKey = "SiteId,ControllerId", OtherKey = "SiteId,ControllerId", IsForeignKey = true)]
        public ControllerInfo ControllerInfo
        {
            get
            {
                return this._ControllerInfo.Entity;
            }
            set
            {
                // Compares references, so assigning an equal but distinct ControllerInfo object
                // still counts as a change.
                if (((object)this._ControllerInfo.Entity != (object)value))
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
        /// Called before a field is overwritten, so a listening DataContext can record the original
        /// values first. Every setter keeps the order changing, assign, changed.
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
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the Description of the matching DeviceType row, or an empty string when
        /// DeviceType matches none. A miss leaves the cache null, so every later read queries the
        /// database again.
        /// </summary>
        public string Type
        {
            get
            {
                if (_Specification == null)
                {
                    FindSpecification();
                }

                if (_Specification == null)
                    return string.Empty;

                return _Specification.Description;
            }
        }

        /// <summary>
        /// Cache for Type, cleared by the DeviceType setter.
        /// </summary>
        protected DeviceType _Specification;

        protected void FindSpecification()
        {
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    // Any and First each send a query, so a hit costs two round trips.
                    var di = from dt in dc.DeviceType where dt.DeviceTypeId == this.DeviceType select dt;

                    if (di.Any())
                        _Specification = di.First();
                }
            }
        }

        public static IList<PointDevice> FindByController(int siteId, int controllerId)
        {
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    // ToList runs the query while the DataContext is still open. A deferred query
                    // returned from here would only run after the using blocks had disposed the
                    // context.
                    return (from dp in dc.PointDevice
                            where dp.SiteId == siteId
                            where dp.ControllerId == controllerId
                            orderby dp.DeviceId
                            select dp).ToList();
                }
            }
        }

        public static IList<PointDevice> FindByDeviceType(int siteId, int controllerId, int deviceType)
        {
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    // Same as FindByController with an extra DeviceType filter. Returns an empty
                    // list, not null, when nothing matches.
                    return (from dp in dc.PointDevice
                            where dp.SiteId == siteId
                            where dp.ControllerId == controllerId
                            where dp.DeviceType == deviceType
                            orderby dp.DeviceId
                            select dp).ToList();
                }
            }
        }

        /// <summary>
        /// Matches only ControllerId and DeviceId, and returns the first such row or null when none
        /// exists.
        /// </summary>
        public static PointDevice FindByID(int controllerId, byte ID)
        {
            PointDevice pointDevice = null;
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    var info = from p in dc.PointDevice
                               where p.ControllerId == controllerId
                               where p.DeviceId == ID
                               select p;

                    if (info.Any())
                    {
                        return info.First();
                    }
                }
            }
            return pointDevice;
        }

        /// <summary>
        /// Returns the smallest free device number for a controller. Any exception while connecting
        /// or running the query is caught and leaves the default of 1, which then passes the
        /// MAX_DEVICE check.
        /// </summary>
        public static int GetLowestAvailableId(int siteId, int controllerId)
        {
            int lowestId = 1;

            try
            {
                // ROW_NUMBER minus one gives the sorted DeviceIds the indexes 0, 1, 2 and so on,
                // and the first row whose DeviceId differs from its index marks a gap. For ids 0,
                // 1, 3 the indexes are 0, 1, 2, so the result is 2. With no gap, as in 0, 1, 2,
                // MIN is NULL and COALESCE falls back to MAX(DeviceId)+1, which gives 3.
                string sql = @"SELECT COALESCE(MIN(RowIndex), (SELECT MAX(DeviceId)+1 FROM PointDevice WHERE SiteId=@siteId AND ControllerId=@controllerId)) FROM
                    (
	                    SELECT (ROW_NUMBER() OVER (ORDER BY DeviceId) - 1) AS RowIndex, DeviceId FROM PointDevice WHERE SiteId=@siteId AND ControllerId=@controllerId
                    ) AS IndexedPointDevice
                    WHERE DeviceId <> RowIndex";
                using (SqlConnection connection = new SqlConnection(DaliHelper.GetConnectionString()))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(sql, connection);
                    command.Parameters.AddWithValue("@siteId", siteId);
                    command.Parameters.AddWithValue("@controllerId", controllerId);
                    object returnValue = command.ExecuteScalar();
                    // A controller with no rows makes both MIN and MAX NULL, and lowestId then
                    // stays at 1.
                    if (returnValue != DBNull.Value)
                        lowestId = Convert.ToInt32(returnValue);
                }
            }
            catch (Exception)
            { }

            if (lowestId > MAX_DEVICE)
            {
                throw new DaliException(string.Format("Maximum Device Information is reached.", MAX_DEVICE), true);
            }

            return lowestId;
        }

        public bool IsInDatabase
        {
            get
            {
                // A new object holds the default 0 until the insert writes back the generated key.
                return this.PointDeviceId > 0;
            }
        }

        public bool Save()
        {
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    // Insert path: SubmitChanges adds the row and writes back PointDeviceId and
                    // Timestamp.
                    if (!IsInDatabase)
                    {
                        dc.PointDevice.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Emptying the association stops Attach from pulling a ControllerInfo from
                        // an earlier DataContext into this one. The foreign key columns still hold
                        // the link.
                        this._ControllerInfo = default(EntityRef<ControllerInfo>);
                        // Passing true for asModified marks every column for update. The Timestamp
                        // read earlier must still match the stored row, or SubmitChanges throws
                        // ChangeConflictException.
                        dc.PointDevice.Attach(this, true);
                    }
                    dc.SubmitChanges();
                }

            }

            // Failures surface as exceptions, and no path returns false.
            return true;
        }

        public bool Delete()
        {
            using (var manager = ConnectionManager.GetManager())
            {

                using (var dc = manager.GetDataContext())
                {
                    // Point rows whose DeviceTypeId, SiteId and ControllerId match this device's
                    // number, site and controller are set to NULL before the PointDevice row is
                    // deleted.
                    dc.ExecuteCommand("UPDATE Point SET DeviceTypeId = NULL WHERE DeviceTypeId = {0} AND SiteId = {1} AND ControllerId = {2}", this._DeviceId, this._SiteId, this._ControllerId);
                    // Selects by primary key, so at most one row is removed, and an unknown id
                    // deletes nothing.
                    var q = from device in dc.PointDevice
                            where device.PointDeviceId == PointDeviceId
                            select device;

                    dc.PointDevice.DeleteAllOnSubmit(q);

                    dc.SubmitChanges();
                }

            }

            return true;
        }

        public static void Copy(int sourceSiteId, int sourceControllerId, int destinationSiteId, int destinationControllerId)
        {
            // Without this return, the DELETE would remove the source rows before the INSERT reads
            // them, leaving the controller empty.
            if(sourceSiteId == destinationSiteId && sourceControllerId == destinationControllerId)
                return;

            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {
                    // ExecuteCommand sends the values for {0} to {3} as SQL parameters. The
                    // destination's rows are replaced in one batch, and PointDeviceId and
                    // Timestamp are left for the database to generate.
                    dc.ExecuteCommand(@"DELETE FROM PointDevice WHERE SiteId={0} AND ControllerId={1}
                        INSERT INTO PointDevice (SiteId, ControllerId, DeviceId, Code, Description, Enabled, DeviceType, Manufacturer, ActuatorType, LampType, LampCount, SavingsId)
                        SELECT {0}, {1}, DeviceId, Code, Description, Enabled, DeviceType, Manufacturer, ActuatorType, LampType, LampCount, SavingsId FROM PointDevice WHERE SiteId={2} AND ControllerId={3}"
                        , destinationSiteId, destinationControllerId, sourceSiteId, sourceControllerId);
                }

            }
        }

        #region ECG types

        /// <summary>
        /// Static, so a single dictionary is shared across the whole process.
        /// </summary>
        public static IDictionary<string, PointDevice> ECGTypes { get; set; }

        /// <summary>
        /// Returns each distinct Description once for the given device type, across all sites and
        /// controllers. A NULL Description forms its own group, so the list can contain null.
        /// </summary>
        public static IList<string> GetUniqueDescription(int deviceType)
        {
            using (var manager = ConnectionManager.GetManager())
            {
                using (var dc = manager.GetDataContext())
                {

                    IQueryable<string> uniqueCodes = from dp in dc.PointDevice
                                                    where dp.DeviceType == deviceType
                                                    orderby dp.DeviceId
                                                    group dp by dp.Description into grp
                                                    select grp.FirstOrDefault().Description;


                    // Materialized before the context is disposed, as in FindByController.
                    return uniqueCodes.ToList();
                }

            }

        }

        #endregion
    }
}
