/*
 * NetworkValue is a LINQ to SQL entity for one row of dbo.NetworkValue, and each row belongs to a
 * controller identified by the pair SiteId and ControllerId. Every column setter raises
 * PropertyChanging and PropertyChanged only when the value differs, which lets a DataContext track
 * edits. The Flags integer packs per-value option bits, and its bit 7 is kept in step with
 * Enabled. The static finders, Save and Delete each open their own ConnectionManager and data
 * context and dispose them before returning. As a result, entities leave those methods detached,
 * and Save must either insert them or attach them as modified.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using Dali.Common;
using Lorsalix.App.Common;

namespace Dali.Data
{
    /// <summary>
    /// Where a network value comes from; the values index SourceTypeDescriptions.
    /// </summary>
    public enum NVSourceType : byte
    {
        /// <summary>
        /// Each member's numeric value is the index of its text in SourceTypeDescriptions, so a new
        /// member needs a description at the same position.
        /// </summary>
        Point = 0,
        AdvancedFunction = 1,
        GroupOverride = 2,
        Group = 3,
        /// <summary>
        /// ChannelNumberSummary tests the raw value 4, not this enum member, when choosing SourceId
        /// over Number.
        /// </summary>
        EthernetNVUDP = 4,
        AnalogChannel = 5,
        CorridorLinkingA = 6,
        CorridorLinkingB = 7,
        ZoneControl = 8,
        AndLinkingA = 9,
        AndLinkingB = 10
    }

    /// <summary>
    /// Every column property uses UpdateCheck.Never, so conflict detection on update relies only on
    /// the Timestamp version column.
    /// </summary>
    [Table(Name = "dbo.NetworkValue")]
    public class NetworkValue : INotifyPropertyChanging, INotifyPropertyChanged, IData, IControllerItem, ILocatable, IIdentifiable, IEquatable<NetworkValue>
    {
        /// <summary>
        /// One shared instance with an empty property name serves every PropertyChanging event, so
        /// listeners learn that something will change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);
        /// <summary>
        /// Public limit constant; no member of this class checks it.
        /// </summary>
        public const int MAX_NV_COUNT = 32;
        private int _NetworkValueId;

        private int _SiteId;

        private int _ControllerId;

        /// <summary>
        /// Backs NetworkValueNo; the Code property is a formatted string built from this number,
        /// not this field itself.
        /// </summary>
        private int _Code;

        private string _Description;

        private string _Location;

        private bool _Enabled;

        private int _Number;

        /// <summary>
        /// Holds an NVSourceType value widened to short; SourceType narrows it back through byte.
        /// </summary>
        private short _Type;

        private int _SourceId;

        private int _Param1;

        private int _Param2;

        /// <summary>
        /// Bit indexes 0 to 3 are profiles 1 to 4, 4 is only-if-unoccupied, 5 is only-if-on, 6 is
        /// occupied, and 7 mirrors Enabled.
        /// </summary>
        private int _Flags;

        private Binary _Timestamp;

        private string _Mask;

        /// <summary>
        /// Lazy or assigned reference to the owning controller; while it holds a value, the SiteId
        /// and ControllerId setters refuse changes.
        /// </summary>
        private EntityRef<ControllerInfo> _ControllerInfo;
        public const string DefaultMask = "255.255.255.255";
        
        /// <summary>
        /// Creates a new instance of NetworkValue
        /// </summary>
        public NetworkValue()
        {
            // Starts the reference unloaded so the foreign key setters accept values on a fresh
            // instance.
            this._ControllerInfo = default(EntityRef<ControllerInfo>);
        }
        
        /// <summary>
        /// Database identity primary key; AutoSync.OnInsert copies the generated value back after
        /// SubmitChanges, which flips IsInDatabase to true.
        /// </summary>
        [Column(Storage="_NetworkValueId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        public int NetworkValueId
        {
            get
            {
                return this._NetworkValueId;
            }
            set
            {
                // Setter pattern shared by all columns: skip equal values, raise Changing before
                // the write so a tracking DataContext can keep the original, then raise Changed
                // with the name.
                if ((this._NetworkValueId != value))
                {
                    this.SendPropertyChanging();
                    this._NetworkValueId = value;
                    this.SendPropertyChanged("NetworkValueId");
                }
            }
        }
        
        [Column(Storage="_SiteId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
                    // Once ControllerInfo is loaded or assigned, this part of the composite key
                    // cannot change and the setter throws; Save clears the reference before
                    // attaching.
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
        
        [Column(Storage="_ControllerId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
                    // Same rule as SiteId, since ControllerId is the second half of the
                    // association key.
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
        /// Equals uses this number together with SiteId and ControllerId as the identity of a
        /// network value.
        /// </summary>
        [Column(Storage="_Code", DbType="int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int NetworkValueNo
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
                    this.SendPropertyChanged("NetworkValueNo");
                }
            }
        }
        
        [Column(Storage="_Description", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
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
        /// NOT NULL in the database, which is why CreateDefault sets an empty string rather than
        /// leaving null.
        /// </summary>
        [Column(Storage="_Location", DbType="NVarChar(100) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._Location = value;
                    this.SendPropertyChanged("Location");
                }
            }
        }
        
        [Column(Storage="_Enabled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
                    // Runs after the Enabled notification, then writes Flags through its own
                    // setter, so listeners see a second Flags change.
                    this.OnEnabledChanged();
                }
            }
        }
        
        [Column(Storage="_Number", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int Number
        {
            get
            {
                return this._Number;
            }
            set
            {
                if ((this._Number != value))
                {
                    this.SendPropertyChanging();
                    this._Number = value;
                    this.SendPropertyChanged("Number");

                    // Also notifies ChannelNumberSummary, which shows Number for every source type
                    // except 4.
                    this.OnNumberChanged();
                }
            }
        }
        
        /// <summary>
        /// Raw source type with no range check here; SourceTypeDescription guards values beyond the
        /// description list.
        /// </summary>
        [Column(Storage="_Type", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                if ((this._Type != value))
                {
                    this.SendPropertyChanging();
                    this._Type = value;
                    this.SendPropertyChanged("Type");
                }
            }
        }
        
        [Column(Storage="_SourceId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int SourceId
        {
            get
            {
                return this._SourceId;
            }
            set
            {
                if ((this._SourceId != value))
                {
                    this.SendPropertyChanging();
                    this._SourceId = value;
                    this.SendPropertyChanged("SourceId");

                    // Refreshes the derived properties ChannelNumberSummary and SourceType for
                    // bound views.
                    this.OnSourceIdChanged();
                }
            }
        }
        
        [Column(Storage="_Param1", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int Param1
        {
            get
            {
                return this._Param1;
            }
            set
            {
                if ((this._Param1 != value))
                {
                    this.SendPropertyChanging();
                    this._Param1 = value;
                    this.SendPropertyChanged("Param1");
                }
            }
        }
        
        [Column(Storage="_Param2", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int Param2
        {
            get
            {
                return this._Param2;
            }
            set
            {
                if ((this._Param2 != value))
                {
                    this.SendPropertyChanging();
                    this._Param2 = value;
                    this.SendPropertyChanged("Param2");
                }
            }
        }
        
        [Column(Storage="_Flags", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int Flags
        {
            get
            {
                return this._Flags;
            }
            set
            {
                if ((this._Flags != value))
                {
                    this.SendPropertyChanging();
                    this._Flags = value;
                    this.SendPropertyChanged("Flags");
                }
            }
        }
        
        /// <summary>
        /// Database rowversion; AutoSync.Always reloads it after each insert or update, and as the
        /// version member it lets SubmitChanges detect a row changed elsewhere since this copy was
        /// read.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
        public Binary Timestamp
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
        
		/// <summary>
		/// Optional text column; CreateDefault leaves it null and does not apply DefaultMask.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Mask", DbType="nvarchar(128)", UpdateCheck=UpdateCheck.Never)]
		public string Mask
		{
			get
			{
				return this._Mask;
			}
			set
			{
				if ((this._Mask != value))
				{
					this.SendPropertyChanging();
					this._Mask = value;
					this.SendPropertyChanged("Mask");
				}
			}
		}
        
        /// <summary>
        /// Association on the composite key SiteId plus ControllerId; assigning an entity here
        /// fills the EntityRef, after which the key setters throw.
        /// </summary>
        [Association(Name="ControllerInfo_NetworkValue", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey = true)]
        public ControllerInfo ControllerInfo
        {
            get
            {
                return this._ControllerInfo.Entity;
            }
            set
            {
                if ((this._ControllerInfo.Entity != value))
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
        /// Uses the shared empty-name args, so the property name is only available from the Changed
        /// event.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// Builds fresh args per call; it is also used for derived names that have no backing
        /// column.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Data calculation returning true if this object represents a NetworkValue that
        /// has actually been persisted in the associated database.
        /// </summary>
        public bool IsInDatabase
        {
            // New instances have NetworkValueId 0, so Save inserts them; after insert the synced
            // identity makes this true.
            get
            {
                // We use '>' because NetworkValueId is an identity column.
                return (NetworkValueId > 0);
            }
        }

        public string Code
        {
            get
            {
                // Pads to two digits: NetworkValueNo 5 gives "NV05", 12 gives "NV12", and 123
                // gives "NV123".
                return string.Format("NV{0:00}", this.NetworkValueNo);
            }
        }

        public bool IsProfile1Active
        {
            get
            {
                // Reads bit index 0 of Flags; the setter writes through the Flags setter, so
                // change notifications and tracking still happen.
                return BitwiseHelper.GetBit(this.Flags, 0) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 0, value);
            }
        }

        public bool IsProfile2Active
        {
            get
            {
                // Bit index 1 of Flags, handled like profile 1.
                return BitwiseHelper.GetBit(this.Flags, 1) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 1, value);
            }
        }

        public bool IsProfile3Active
        {
            get
            {
                // Bit index 2 of Flags, handled like profile 1.
                return BitwiseHelper.GetBit(this.Flags, 2) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 2, value);
            }
        }

        public bool IsProfile4Active
        {
            get
            {
                // Bit index 3 of Flags, handled like profile 1.
                return BitwiseHelper.GetBit(this.Flags, 3) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 3, value);
            }
        }

        public bool IsOnlyIfUnoccupied
        {
            get
            {
                // Bit index 4 of Flags.
                return BitwiseHelper.GetBit(this.Flags, 4) == 1; 
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 4, value);
            }
        }

        public bool IsOnlyIfOn
        {
            get
            {
                // Bit index 5 of Flags.
                return BitwiseHelper.GetBit(this.Flags, 5) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 5, value);
            }
        }

        public bool IsOccupied
        {
            get
            {
                // Bit index 6 of Flags.
                return BitwiseHelper.GetBit(this.Flags, 6) == 1;
            }
            set
            {
                this.Flags = DaliFormatHelper.SetOrClearBit(this.Flags, 6, value);
            }
        }

        /// <summary>
        /// Called only from the Enabled setter when the value really changes; writing Flags
        /// directly does not update Enabled.
        /// </summary>
        void OnEnabledChanged()
        {
            if (this.Enabled)
            {
                this.Flags = BitwiseHelper.SetBit(this.Flags, 7);    
            }
            else
            {
                this.Flags = BitwiseHelper.ClearBit(this.Flags, 7);
            }
            
        }

        public static NetworkValue FindByID(int controllerId, int nvID)
        {
            // Matches on ControllerId and NetworkValueId but not SiteId; Any followed by First
            // issues two queries, and null is returned when nothing matches.
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings db = cm.GetDataContext())
                {
                    IQueryable<NetworkValue> query = from h in db.NetworkValue
                                       where
                                           h.ControllerId == controllerId && h.NetworkValueId == nvID
                                       select h;

                    return query.Any() ? query.First() : null;
                }
            }
        }

        /// <summary>
        /// Returns the configured source type.
        /// </summary>
        public NVSourceType SourceType
        {
            get
            {
                // The short is truncated to its low byte in an unchecked context, so Type 260
                // reads as 4, EthernetNVUDP, while 255 yields an undefined enum value.
                return (NVSourceType)(byte) this.Type;
            }
        }

        public string SourceTypeDescription
        {
            get
            {
                // there seem to be a lot of bad records in some database - the source type shouldn't be above 10, but there are some w/ 255. this should help prevent the index out of bounds exceptions...
                if (SourceTypeDescriptions.Count() <= this._Type)
                    return "Unknown Type";
                // The list holds 11 texts, so _Type 10 gives "AND Linking B", while 11 or 255
                // gives "Unknown Type".
                return SourceTypeDescriptions[this._Type];
            }
        }

        private void OnNumberChanged()
        {
            // Number feeds ChannelNumberSummary, so bound views need a refresh when it changes.
            SendPropertyChanged("ChannelNumberSummary");
        }

        private void OnSourceIdChanged()
        {
            SendPropertyChanged("ChannelNumberSummary");
            SendPropertyChanged("SourceType");
        }

        /// <summary>
        /// Returns a string representing the channel number. For an Ethernet NV source (type 4)
        /// this is the source id, otherwise the channel number.
        /// </summary>
        public string ChannelNumberSummary
        {
            get
            {
                // For example, Type 4 with SourceId 17 shows "17", and Type 0 with Number 3 shows
                // "3".
                switch (this._Type)
                {
                    case 4:
                        return Convert.ToString(this._SourceId);
                    default:
                        return Convert.ToString(this._Number);
                }
            }
        }

        /// <summary>
        /// Explicit need to save persistent NetworkValue
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Uses a fresh context per call, so the instance is never tracked beforehand and must
            // be inserted or attached.
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings db = cm.GetDataContext())
                {
                    if (!this.IsInDatabase)
                    {
                        // After SubmitChanges, AutoSync writes the new NetworkValueId and
                        // Timestamp back into this instance.
                        db.NetworkValue.InsertOnSubmit(this);
                    }
                    else
                    {
                        // this is an ugly objection around the linq to sql caching - basically linq to sql
                        // doesn't like changing the controller id without a specific object reference, while
                        // in our CC, GM etc programs the controllerId is just a int, no object reference. The
                        // workaround here is to reset the internal entity reference, and just reattach the actual
                        // network value - we shouldn't ever be changing the controller id (going from one controller
                        // to another) anyway.
                        this._ControllerInfo = default(EntityRef<ControllerInfo>);
                        // Attaching with asModified true sends every column in the update; it is
                        // allowed because the entity declares a version member, and a stale
                        // Timestamp surfaces as a conflict exception.
                        db.NetworkValue.Attach(this, true);
                    }
                    db.SubmitChanges();
                }
            }

            // Always returns true; database failures surface as exceptions from SubmitChanges.
            return true;
        }

        /// <summary>
        /// Explicit need to delete persistent NetworkValue
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            // An unsaved instance skips the database entirely and still reports true.
            if (this.IsInDatabase)
            {
                using (ConnectionManager cm = ConnectionManager.GetManager())
                {
                    using (DALIBuildings db = cm.GetDataContext())
                    {
                        var query = from s in db.NetworkValue
                                    where s.NetworkValueId == this.NetworkValueId
                                    select s;

                        // Deletes rows re-read by id in this context instead of attaching this
                        // instance, so the Timestamp is not compared and a missing row deletes
                        // nothing.
                        db.NetworkValue.DeleteAllOnSubmit(query);
                        db.SubmitChanges();
                    }
                }
            }

            return true;
        }

        public static IList<NetworkValue> FindByController(int siteId, int controllerId)
        {
            using (var cm = ConnectionManager.GetManager())
            {
                using (var db = cm.GetDataContext())
                {
                    // ToList materialises the rows before the context is disposed; no match gives
                    // an empty list.
                    return (from nv in db.NetworkValue
                            where nv.SiteId == siteId
                            where nv.ControllerId == controllerId
                            select nv).ToList();
                }
            }
        }
        public static NetworkValue FindByNetworkValueNo(int siteId, int controllerId, int networkValueNo)
        {
            using (var cm = ConnectionManager.GetManager())
            {
                using (var db = cm.GetDataContext())
                {
                    // Filters by site, controller and number; if several rows share them, First
                    // returns whichever the database yields first.
                    IQueryable<NetworkValue> query = from nv in db.NetworkValue
                                                     where nv.SiteId == siteId
                                                     where nv.ControllerId == controllerId
                                                     where nv.NetworkValueNo == networkValueNo
                                                     select nv;

                    if (query.Any())
                    {
                        return query.First();
                    }
                }
            }

            // Reached when no row matches.
            return null;
        }

        public static IList<string> GetUniqueLocations(int siteId, int controllerId)
        {
            IList<string> distinctLocations;
            using (var cm = ConnectionManager.GetManager())
            {
                using (var db = cm.GetDataContext())
                {
                    // Null and empty locations are dropped before Distinct, so blanks never appear
                    // in the list.
                    var baseQuery = from nv in db.NetworkValue
                                    where nv.SiteId == siteId
                                    where nv.ControllerId == controllerId
                                    where (nv.Location != null && nv.Location != string.Empty)
                                    select nv.Location;

                    // Sorting happens in the database after Distinct, so the order follows its
                    // collation.
                    var uniqueLocations = from location in baseQuery.Distinct()
                                          orderby location
                                          select location;
                    distinctLocations = uniqueLocations.ToList();
                }
            }
            return distinctLocations;
        }

        public string IdentificationId
        {
            get
            {
                // SiteId 3, ControllerId 12 and NetworkValueNo 5 give "SITE:3/CTRL:12/NV05".
                return string.Format("SITE:{0}/CTRL:{1}/{2}", this.SiteId, this.ControllerId, this.Code);
            }
        }

        #region Static stuff
        /// <summary>
        /// Positions match NVSourceType values from 0 to 10; the list is static and shared by every
        /// instance.
        /// </summary>
        public static IList<String> SourceTypeDescriptions = new List<String>() { "Point", "Advanced Function", "Group Override", "Group", "Ethernet NV (UDP)", "Analog Channel", "Corridor Linking A", "Corridor Linking B", "Zone Control", "AND Linking A", "AND Linking B" };
        #endregion
   
		#region IEquatable<NetworkValue> Members

		/// <summary>
		/// Identity ignores NetworkValueId, so an unsaved copy equals a stored row with the same
		/// site, controller and number.
		/// </summary>
		public bool Equals(NetworkValue other)
		{
			if (other == null)
			{
				return false;
			}

			if (object.ReferenceEquals(other, this))
			{
				return true;
			}

			return other.SiteId == this.SiteId &&
				   other.ControllerId == this.ControllerId &&
				   other.NetworkValueNo == this.NetworkValueNo;

		}

		#endregion

        public static NetworkValue CreateDefault()
        {
            // Param2 is the only field given a non-default value; NetworkValueId stays 0 so Save
            // inserts. Enabled false equals the field's initial value, so the setter skips and
            // Flags stays 0.
            NetworkValue val = new NetworkValue 
            {
                Description = String.Empty,
                Location = String.Empty,
                Enabled = false,
                Number = default(int),
                Type = default(short),
                SourceId = default(int),
                Param1 = default(int),
                Param2 = 2,
                Flags = default(int)
            };

            return val;
        }
    }
}
