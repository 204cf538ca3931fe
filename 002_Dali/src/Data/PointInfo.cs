/*
 * Maps rows of the PointInfo table for reading only. Properties are plain fields with no change
 * notification, and Save and Delete return false without touching the database. Two static finders
 * query by controller or by exact address. Each finder creates its own data context and disposes
 * it before returning, so results must be materialised inside the call. Code turns the extended
 * flag, line and address into a short text label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq.Mapping;

using Dali.Common;

using Lorsalix.App.Common;

namespace Dali.Data {
    [Table(Name="dbo.PointInfo")]   
    public class PointInfo: IData {
        #region Private
        private int _PointId;
        private int _SiteId;
        private int _ControllerId;
        private short _Address;
        private short _Line;
        private int _DeviceType;
        /// <summary>
        /// Nullable fields such as this one, _DALIStatus, _ActuatorType and _LampType match the
        /// columns declared without NOT NULL.
        /// </summary>
        private int? _DeviceTypeId;
        private string _Description;
        private string _Location;

        /// <summary>
        /// Flags read straight from Bit NOT NULL columns; IsExtended also picks E or P in Code.
        /// </summary>
        private bool _Enabled;
        private bool _IsExtended;
        private short? _DALIStatus;
        private bool _PollStatus;
        private bool _PollLevel;
        private bool _Priority;
        private string _Settings;
        private string _Scene;
        private int _FirmwareRevision;
        private short _SwitchCount;
        private short _Version;
        private int _Groups;
        private string _Manufacturer;
        private short? _ActuatorType;
        private short? _LampType;
        #endregion

        #region Table Mapped
        /// <summary>
        /// Each setter only skips assigning an equal value. No event is raised, because the class
        /// implements no change notification interface.
        /// </summary>
        [Column(Storage="_PointId", DbType="Int NOT NULL")]
        public int PointId {
            get { return _PointId;  }
            set {
                if (_PointId != value) {
                    _PointId = value;
                }
            }
        }

        [Column(Storage="_SiteId", DbType="Int NOT NULL")]
        public int SiteId {
            get { return _SiteId;  }
            set {
                if (_SiteId != value) {
                    _SiteId = value;
                }
            }
        }

        [Column(Storage="_ControllerId", DbType="Int NOT NULL")]
        public int ControllerId {
            get { return _ControllerId;  }
            set {
                if (_ControllerId != value) {
                    _ControllerId = value;
                }
            }
        }

        /// <summary>
        /// Address is a short; FindByAddress compares it with an int parameter.
        /// </summary>
        [Column(Storage="_Address", DbType="SmallInt NOT NULL")]
        public short Address {
            get { return _Address;  }
            set {
                if (_Address != value) {
                    _Address = value;
                }
            }
        }

        /// <summary>
        /// Line selects the letter in Code: 0 gives A and any other value gives B.
        /// </summary>
        [Column(Storage="_Line", DbType="SmallInt NOT NULL")]
        public short Line {
            get { return _Line;  }
            set {
                if (_Line != value) {
                    _Line = value;
                }
            }
        }

        [Column(Storage="_DeviceType", DbType="Int NOT NULL")]
        public int DeviceType {
            get { return _DeviceType; }
            set {
                if (_DeviceType != value) {
                    _DeviceType = value;
                }
            }
        }

        [Column(Storage="_DeviceTypeId", DbType="Int")]
        public int? DeviceTypeId {
            get { return _DeviceTypeId; }
            set {
                if (_DeviceTypeId != value) {
                    _DeviceTypeId = value;
                }
            }
        }

        [Column(Storage="_Description", DbType="NVarChar(200)")]
        public string Description {
            get { return _Description; }
            set {
                if (_Description != value) {
                    _Description = value;
                }
            }
        }

        [Column(Storage="_Location", DbType="NVarChar(200)")]
        public string Location {
            get {
                return _Location;
            }
            set {
                if (_Location != value) {
                    _Location = value;
                }
            }
        }

        [Column(Storage="_Enabled", DbType="Bit NOT NULL")]
        public bool Enabled {
            get {
                return _Enabled;
            }
            set {
                if (_Enabled != value) {
                    _Enabled = value;
                }
            }
        }
        [Column(Storage="_IsExtended", DbType="Bit NOT NULL")]
        public bool IsExtended {
            get {
                return _IsExtended;
            }
            set {
                if (_IsExtended != value) {
                    _IsExtended = value;
                }
            }
        }
        [Column(Storage="_DALIStatus", DbType="SmallInt")]
        public short? DALIStatus {
            get {
                return _DALIStatus;
            }
            set {
                if (_DALIStatus != value) {
                    _DALIStatus = value;
                }
            }
        }
        [Column(Storage="_PollStatus", DbType="Bit NOT NULL")]
        public bool PollStatus {
            get {
                return _PollStatus;
            }
            set {
                if (_PollStatus != value) {
                    _PollStatus = value;
                }
            }
        }
        [Column(Storage="_PollLevel", DbType="Bit NOT NULL")]
        public bool PollLevel {
            get {
                return _PollLevel;
            }
            set {
                if (_PollLevel != value) {
                    _PollLevel = value;
                }
            }
        }
        [Column(Storage="_Priority", DbType="Bit NOT NULL")]
        public bool Priority {
            get {
                return _Priority;
            }
            set {
                if (_Priority != value) {
                    _Priority = value;
                }
            }
        }
        /// <summary>
        /// Settings and Scene are kept as raw strings of up to 200 characters; nothing in this
        /// class parses them.
        /// </summary>
        [Column(Storage="_Settings", DbType="NVarChar(200)")]
        public string Settings {
            get {
                return _Settings;
            }
            set {
                if (_Settings != value) {
                    _Settings = value;
                }
            }
        }
        [Column(Storage="_Scene", DbType="NVarChar(200)")]
        public string Scene {
            get {
                return _Scene;
            }
            set {
                if (_Scene != value) {
                    _Scene = value;
                }
            }
        }
        [Column(Storage="_FirmwareRevision", DbType="Int NOT NULL")]
        public int FirmwareRevision {
            get {
                return _FirmwareRevision;
            }
            set {
                if (_FirmwareRevision != value) {
                    _FirmwareRevision = value;
                }
            }
        }
        /// <summary>
        /// SwitchCount and Version are smallint columns, so their values fit in a short.
        /// </summary>
        [Column(Storage="_SwitchCount", DbType="SmallInt NOT NULL")]
        public short SwitchCount {
            get {
                return _SwitchCount;
            }
            set {
                if (_SwitchCount != value) {
                    _SwitchCount = value;
                }
            }
        }
        [Column(Storage="_Version", DbType="SmallInt NOT NULL")]
        public short Version {
            get {
                return _Version;
            }
            set {
                if (_Version != value) {
                    _Version = value;
                }
            }
        }


        [Column(Storage="_Groups", DbType="Int NOT NULL")]
        public int Groups {
            get {
                return _Groups;
            }
            set {
                if (_Groups != value) {
                    _Groups = value;
                }
            }
        }


        /// <summary>
        /// The column type limits this to 10 characters.
        /// </summary>
        [Column(Storage="_Manufacturer", DbType="NVarChar(10)")]
        public string Manufacturer {
            get {
                return _Manufacturer;
            }
            set {
                if (_Manufacturer != value) {
                    _Manufacturer = value;
                }
            }
        }

        [Column(Storage="_ActuatorType", DbType="SmallInt")]
        public short? ActuatorType {
            get {
                return _ActuatorType;
            }
            set {
                if (_ActuatorType != value) {
                    _ActuatorType = value;
                }
            }
        }

        [Column(Storage="_LampType", DbType="SmallInt")]
        public short? LampType {
            get {
                return _LampType;
            }
            set {
                if (_LampType != value) {
                    _LampType = value;
                }
            }
        }
        #endregion
        #region Derived Properties
        /// <summary>
        /// A positive PointId means the row came from the database. PointId is not marked
        /// database-generated, so a new object keeps 0 unless it is set.
        /// </summary>
        public bool IsInDatabase {
            get {
                return this.PointId > 0;
            }
        }
        public string Code {
            get {
                return $"{(IsExtended ? "E" : "P")}{(Line == 0 ? "A" : "B")}{Address:00}";
            }
        }
        #endregion

        /// <summary>
        /// Filters on both site and controller and returns a list, which may be empty. ToList runs
        /// the query before the finally block disposes the context; a bare query returned instead
        /// would fail when enumerated later.
        /// </summary>
        public static IList<PointInfo> FindByController(int siteId, int controllerId) {
            var d = DaliHelper.GetDB();
            try {
                return (from otp in d.PointInfo
                        where otp.SiteId == siteId
                        && otp.ControllerId == controllerId
                        select otp).ToList();
            } finally {
                // Disposed in finally so the context is released even if the query throws; that
                // exception still reaches the caller, unlike in FindByAddress.
                d.Dispose();
            }
        }
        /// <summary>
        /// Returns the first row matching site, controller, address and line, or null. lineType is
        /// a byte compared with the short Line column. First throws when nothing matches, and the
        /// catch turns that, and any other exception, into null, so callers cannot tell a missing
        /// point from a database error.
        /// </summary>
        public static PointInfo FindByAddress(int siteId, int controllerId, int address, byte lineType) {
            using (var oCm = ConnectionManager.GetManager()) {
                // The context is disposed in the finally block and the connection manager by the
                // using block, in that order, even when First throws.
                var db = oCm.GetDataContext();
                try {
                    // Matching several rows is not an error: without an ordering, the database
                    // decides which of them First returns.
                    var p = (from inp in db.PointInfo
                             where inp.SiteId == siteId
                             && inp.ControllerId == controllerId
                             && inp.Address == address
                             && inp.Line == lineType
                             select inp).First();
                    return p;
                } catch (Exception) {
                    return null;
                } finally {
                    db.Dispose();
                }
            }
        }

        /// <summary>
        /// THIS METHOD CANNOT BE IMPLEMENTED IN THIS APPLICATION.
        /// </summary>
        public bool Save()
        {
            // Returns false without any database access, so a caller checking the result sees the
            // save as not done.
            return false;
        }
        /// <summary>
        /// THIS METHOD CANNOT BE IMPLEMENTED IN THIS APPLICATION.
        /// </summary>
        public bool Delete()
        {
            // Likewise returns false and leaves the row in place.
            return false;
        }
    }
}
