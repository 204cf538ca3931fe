/*
 * Maps one row of the dbo.[Group] table through LINQ to SQL attributes, holding a DALI group's
 * stored settings and its last reported status. Each mapped setter raises PropertyChanging and
 * PropertyChanged only when the value really changes, so a DataContext can track edits; the Status
 * setter also decodes status bits into Enabled, IsOn, IsOccupied and IsOverriden. Every static
 * finder opens its own connection and data context and returns a list built with ToList, so
 * results stay usable after the context is disposed. The child selections are read from link
 * tables on demand, and SyncChildren folds them into the mask columns that Save then writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Linq;

using Dali.Common;
using Lorsalix.App.Common;

namespace Dali.Data
{
    /// <summary>
    /// The table name is bracketed because GROUP is a reserved word in T-SQL.
    /// </summary>
    [Table(Name = "dbo.[Group]")]
    public class Group : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IData, IControllerItem, IIdentifiable
    {
        /// <summary>
        /// Upper bound of Id on the main line: LineType treats Ids up to 64 as Main and higher ones
        /// as Auxiliary, and FindByControllerId searches Ids from 1 to twice this value, 128.
        /// </summary>
        public const int MAX_GROUP_NO = 64;
        public const int MAX_GROUP_TIMEZONES_NO = 100;
        public const int DefaultSelector = 0;
        public const int MaxNativeGroupNo = 16;

        /// <summary>
        /// One shared instance with an empty property name is passed for every PropertyChanging
        /// event, so listeners learn that the object is about to change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _GroupId;
        
        private int _SiteId;
        
        private int _ControllerId;
        
        /// <summary>
        /// Group number used by LineType, the Id-range finders and GetGroupIndex; it is nullable
        /// and separate from the database key _GroupId.
        /// </summary>
        private System.Nullable<int> _Id;
        
        private string _Code;
        
        private string _Description;
        
        private System.Nullable<int> _CategoryId;
        
        private string _Inputs;
        
        private string _Outputs;
        
        private string _Points;
        
        private string _Schedule;
        
        private string _ScheduleFlags;
        
        private string _NVs;
        
        private string _Notes;
        
        private System.Nullable<int> _SelectorId;
        
        private string _Graphics;
        
        private bool _Enabled;
        
        private bool _IsOn;
        
        private bool _IsOverriden;
        
        private bool _IsOccupied;
        
        private short _TimerElapsed;
        
        private System.Nullable<System.DateTime> _LastUpdateTime;
        
        private System.Nullable<int> _Status;
        
        private System.Nullable<int> _TimerValue;
        
        private System.Nullable<System.DateTime> _LastSynced;

        private bool _ShouldReadSelector;

        /// <summary>
        /// _GroupIndex and _Bank carry no Column attribute, so they are never loaded or saved; each
        /// stays -1 until a caller sets it.
        /// </summary>
        private int _GroupIndex = -1;

        private int _Bank = -1;

        public Group()
        {
        }

        /// <summary>
        /// Identity key generated by the database; AutoSync.OnInsert copies the new value back into
        /// the object after SubmitChanges inserts it, which is what later makes IsInDatabase true.
        /// </summary>
        [Column(Storage = "_GroupId", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int GroupId
        {
            get
            {
                return this._GroupId;
            }
            set
            {
                // Assigning the current value again raises no events and does not mark the entity
                // as changed.
                if ((this._GroupId != value))
                {
                    // PropertyChanging must fire before the field changes so that change tracking
                    // can record the original state first.
                    this.SendPropertyChanging();
                    this._GroupId = value;
                    this.SendPropertyChanged("GroupId");
                }
            }
        }

        [Column(Storage = "_SiteId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [Column(Storage = "_ControllerId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
                    this.SendPropertyChanging();
                    this._ControllerId = value;
                    this.SendPropertyChanged("ControllerId");
                }
            }
        }

        /// <summary>
        /// Nullable, so a group with no number yet can still be stored; note that null compares as
        /// neither in nor out of the ranges used by the finders, so such rows are never returned by
        /// FindByControllerId.
        /// </summary>
        [Column(Storage = "_Id", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public Nullable<int> Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_Code", DbType = "NVarChar(20)", UpdateCheck = UpdateCheck.Never)]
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

        [Column(Storage = "_Description", DbType = "NVarChar(128)", UpdateCheck = UpdateCheck.Never)]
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

        [Column(Storage = "_CategoryId", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public Nullable<int> CategoryId
        {
            get
            {
                return this._CategoryId;
            }
            set
            {
                if ((this._CategoryId != value))
                {
                    this.SendPropertyChanging();
                    this._CategoryId = value;
                    this.SendPropertyChanged("CategoryId");
                }
            }
        }

        /// <summary>
        /// Eight characters wide, matching the eight hex digits SyncChildren writes from the input
        /// selection mask.
        /// </summary>
        [Column(Storage = "_Inputs", DbType = "NVarChar(8)", UpdateCheck = UpdateCheck.Never)]
        public string Inputs
        {
            get
            {
                return this._Inputs;
            }
            set
            {
                if ((this._Inputs != value))
                {
                    this.SendPropertyChanging();
                    this._Inputs = value;
                    this.SendPropertyChanged("Inputs");
                }
            }
        }
        
        /// <summary>
        /// Holds the two hex digits SyncChildren writes from the output selection mask.
        /// </summary>
        [Column(Storage = "_Outputs", DbType = "NVarChar(4)", UpdateCheck = UpdateCheck.Never)]
        public string Outputs
        {
            get
            {
                return this._Outputs;
            }
            set
            {
                if ((this._Outputs != value))
                {
                    this.SendPropertyChanging();
                    this._Outputs = value;
                    this.SendPropertyChanged("Outputs");
                }
            }
        }
        
        /// <summary>
        /// Filled by SyncChildren with the string built from the fitting ids of the selected points
        /// that are not extended.
        /// </summary>
        [Column(Storage = "_Points", DbType = "NVarChar(64)", UpdateCheck = UpdateCheck.Never)]
        public string Points
        {
            get
            {
                return this._Points;
            }
            set
            {
                if ((this._Points != value))
                {
                    this.SendPropertyChanging();
                    this._Points = value;
                    this.SendPropertyChanged("Points");
                }
            }
        }

        /// <summary>
        /// Schedule and ScheduleFlags are both produced together by
        /// GroupTimerCollection.GenerateMasks during SyncChildren.
        /// </summary>
        [Column(Storage = "_Schedule", DbType = "NVarChar(200)", UpdateCheck = UpdateCheck.Never)]
        public string Schedule
        {
            get
            {
                return this._Schedule;
            }
            set
            {
                if ((this._Schedule != value))
                {
                    this.SendPropertyChanging();
                    this._Schedule = value;
                    this.SendPropertyChanged("Schedule");
                }
            }
        }
        
        [Column(Storage = "_ScheduleFlags", DbType = "NVarChar(200)", UpdateCheck = UpdateCheck.Never)]
        public string ScheduleFlags
        {
            get
            {
                return this._ScheduleFlags;
            }
            set
            {
                if ((this._ScheduleFlags != value))
                {
                    this.SendPropertyChanging();
                    this._ScheduleFlags = value;
                    this.SendPropertyChanged("ScheduleFlags");
                }
            }
        }
        
        /// <summary>
        /// Eight hex digits of the network value selection mask, written by SyncChildren.
        /// </summary>
        [Column(Storage = "_NVs", DbType = "NVarChar(8)", UpdateCheck = UpdateCheck.Never)]
        public string NVs
        {
            get
            {
                return this._NVs;
            }
            set
            {
                if ((this._NVs != value))
                {
                    this.SendPropertyChanging();
                    this._NVs = value;
                    this.SendPropertyChanged("NVs");
                }
            }
        }
        
        [Column(Storage = "_Notes", DbType = "Text", UpdateCheck = UpdateCheck.Never)]
        public string Notes
        {
            get
            {
                return this._Notes;
            }
            set
            {
                if ((this._Notes != value))
                {
                    this.SendPropertyChanging();
                    this._Notes = value;
                    this.SendPropertyChanged("Notes");
                }
            }
        }
        
        [Column(Storage = "_SelectorId", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public Nullable<int> SelectorId
        {
            get
            {
                return this._SelectorId;
            }
            set
            {
                if ((this._SelectorId != value))
                {
                    this.SendPropertyChanging();
                    this._SelectorId = value;
                    this.SendPropertyChanged("SelectorId");
                }
            }
        }
        
        [Column(Storage = "_Graphics", DbType = "NVarChar(200)", UpdateCheck = UpdateCheck.Never)]
        public string Graphics
        {
            get
            {
                return this._Graphics;
            }
            set
            {
                if ((this._Graphics != value))
                {
                    this.SendPropertyChanging();
                    this._Graphics = value;
                    this.SendPropertyChanged("Graphics");
                }
            }
        }
        
        [Column(Storage = "_Enabled", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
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

        [Column(Storage = "_IsOn", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public bool IsOn
        {
            get
            {
                return this._IsOn;
            }
            set
            {
                if ((this._IsOn != value))
                {
                    this.SendPropertyChanging();
                    this._IsOn = value;
                    this.SendPropertyChanged("IsOn");
                }
            }
        }

        [Column(Storage = "_IsOverriden", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public bool IsOverriden
        {
            get
            {
                return this._IsOverriden;
            }
            set
            {
                if ((this._IsOverriden != value))
                {
                    this.SendPropertyChanging();
                    this._IsOverriden = value;
                    this.SendPropertyChanged("IsOverriden");
                }
            }
        }

        [Column(Storage = "_IsOccupied", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public bool IsOccupied
        {
            get
            {
                return this._IsOccupied;
            }
            set
            {
                if ((this._IsOccupied != value))
                {
                    this.SendPropertyChanging();
                    this._IsOccupied = value;
                    this.SendPropertyChanged("IsOccupied");
                }
            }
        }
        
        /// <summary>
        /// SmallInt column, so values are limited to the short range of -32768 to 32767.
        /// </summary>
        [Column(Storage = "_TimerElapsed", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short TimerElapsed
        {
            get
            {
                return this._TimerElapsed;
            }
            set
            {
                if ((this._TimerElapsed != value))
                {
                    this.SendPropertyChanging();
                    this._TimerElapsed = value;
                    this.SendPropertyChanged("TimerElapsed");
                }
            }
        }
        
        [Column(Storage = "_LastUpdateTime", DbType = "DateTime", UpdateCheck = UpdateCheck.Never)]
        public Nullable<System.DateTime> LastUpdateTime
        {
            get
            {
                return this._LastUpdateTime;
            }
            set
            {
                if ((this._LastUpdateTime != value))
                {
                    this.SendPropertyChanging();
                    this._LastUpdateTime = value;
                    this.SendPropertyChanged("LastUpdateTime");
                }
            }
        }
        
        [Column(Storage = "_Status", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public Nullable<int> Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                if ((this._Status != value))
                {
                    this.SendPropertyChanging();
                    this._Status = value;
                    this.SendPropertyChanged("Status");
                    // Decoding runs only after a real change to Status and after its own
                    // PropertyChanged event, so listeners see Status change first and then the
                    // derived flags.
                    this.OnStatusChanged();
                }
            }
        }
        
        [Column(Storage = "_TimerValue", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public Nullable<int> TimerValue
        {
            get
            {
                return this._TimerValue;
            }
            set
            {
                if ((this._TimerValue != value))
                {
                    this.SendPropertyChanging();
                    this._TimerValue = value;
                    this.SendPropertyChanged("TimerValue");
                }
            }
        }
        
        [Column(Storage = "_LastSynced", DbType = "datetime", UpdateCheck = UpdateCheck.Never)]
        public Nullable<System.DateTime> LastSynced
        {
            get
            {
                return this._LastSynced;
            }
            set
            {
                if ((this._LastSynced != value))
                {
                    this.SendPropertyChanging();
                    this._LastSynced = value;
                    this.SendPropertyChanged("LastSynced");
                }
            }
        }

        /// <summary>
        /// Mapped like the other columns, so it is persisted by Save and SaveSelectorSettings.
        /// </summary>
        [Column(Storage = "_ShouldReadSelector", DbType = "Bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public bool ShouldReadSelector
        {
            get { return _ShouldReadSelector; }
            set
            {
                if (_ShouldReadSelector != value)
                {
                    SendPropertyChanging();
                    _ShouldReadSelector = value;
                    SendPropertyChanged("ShouldReadSelector");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Virtual so a subclass can change how notifications are raised; both helpers do nothing
        /// when no handler is attached.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// A new PropertyChangedEventArgs is made per call because, unlike the changing event, it
        /// carries the name of the changed property.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /****************************** IData ******************************/
        public bool IsInDatabase {
            get
            {
                // The identity column starts at 0 on a new object and only receives a positive
                // value from the database, so a non-positive key means the row has not been
                // inserted yet.
                return GroupId > 0;
            }
        }

        /// <summary>
        /// Group index in DALI controller (PLC) , starting from group1
        /// </summary>
        public int GroupIndex
        {
            get
            {
                return this._GroupIndex;
            }
            set
            {
                this._GroupIndex = value;
            }
        }

        /// <summary>
        /// Bank Id
        /// </summary>
        public int Bank
        {
            get
            {
                return this._Bank;
            }
            set
            {
                this._Bank = value;
            }
        }

        public DaliLine LineType
        {
            get
            {
                // The comparison is a lifted nullable one: a null Id gives false here, so a group
                // with no Id reports Auxiliary.
                if(this.Id <= Group.MAX_GROUP_NO)
                {
                    return DaliLine.Main;
                }
                else
                {
                    return DaliLine.Auxiliary;
                }
            }
        }

        public static IList<Group> FindByControllerId(int controllerId, DaliLine line = DaliLine.Any)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    // The range depends on line: Auxiliary gives Ids 65 to 128, Main gives 1 to
                    // 64, and Any or any other value gives 1 to 128.
                    int idLowLimit = (line == DaliLine.Auxiliary)? (Group.MAX_GROUP_NO+1) : 1;
                    int idHighLimit = (line == DaliLine.Main) ? Group.MAX_GROUP_NO : (Group.MAX_GROUP_NO * 2);                    
                    var query = from g in context.Group
                                where g.ControllerId == controllerId
                                where g.Id >= idLowLimit
                                where g.Id <= idHighLimit
                               select g;                    
                    // No orderby is applied, so the order of the returned groups is whatever the
                    // database yields.
                    return query.ToList();
                }
            }
        }

        public static IList<Group> FindBySiteId(int siteId)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    // Groups of one site, sorted by controller and then by group number; SiteId in
                    // the sort key is constant here.
                    var query = from g in context.Group
                                where g.SiteId == siteId
                                orderby g.SiteId, g.ControllerId, g.Id
                                select g;
                    return query.ToList();
                }
            }
        }

        public static IList<Group> FindByLevelId(int siteId, int levelId)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    // The anonymous types join on three fields at once, so a group is kept only
                    // when its controller belongs to the given site and sits on the given building
                    // level; controllers with no level cannot match.
                    var query = from g in context.Group
                                join controller in context.ControllerInfo
                                on new { site = siteId, controllerId = g.ControllerId, level = levelId }
                                equals new { site = controller.SiteId, controllerId = controller.ControllerId, level = controller.BuildingLevel.Value }
                                select new { g, controller };
                    // The groups are projected out of the join pairs before ToList, so only Group
                    // objects are returned.
                    return query.OrderBy(h => h.g.SiteId).OrderBy(h => h.g.ControllerId).OrderBy(h => h.g.Id).Select(h => h.g).ToList();
                }
            }
        }
        
        public static IList<Group> FindByControllerIdEnabled(int controllerId)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    // Only enabled groups, sorted by group number.
                    var query = from g in context.Group
                                where g.ControllerId == controllerId
                                where g.Enabled == true
                                orderby g.Id
                                select g;
                    return query.ToList(); ;
                }
            }
        }

        public static IList<Group> FindAll()
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    // Every group of every site, sorted by site, then controller, then group
                    // number.
                    var query = from g in context.Group
                                orderby g.SiteId, g.ControllerId, g.Id
                                select g;
                    return query.ToList();
                }
            }
        }

        /// <summary>
        /// Returns the group with this code on the given controller, or null when there is none.
        /// </summary>
        public static Group FindByCode(int controllerId, string code)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    var query = from g in context.Group
                                where g.ControllerId == controllerId
                                where g.Code == code
                                select g;

                    // Any and First run as two separate queries; with no ordering, if several rows
                    // share the code, which one First returns is not fixed.
                    if(query.Any())
                    {
                        return query.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// The byte parameter is widened for the comparison with the nullable Id, so only groups
        /// numbered 0 to 255 can be found; returns null when there is no match.
        /// </summary>
        public static Group FindByID(int controllerId, byte glueID)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    var query = from g in context.Group
                                where g.ControllerId == controllerId
                                where g.Id == glueID
                                select g;

                    if (query.Any())
                    {
                        return query.First();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// alreadyIncluded selects the side: true returns groups linked to the custom zone through
        /// CustomZoneGroup, false returns all groups, of any site, that are not linked to it.
        /// </summary>
        public static IList<Group> FindByCustomZone(int customZoneId, bool alreadyIncluded)
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    
                    IEnumerable<CustomZoneGroup> customZoneGroups =  from czg in context.CustomZoneGroup
                            where czg.CustomZoneId == customZoneId
                            select czg;

                    // Each group is kept when whether any link row points to it equals
                    // alreadyIncluded.
                    var query = from g in context.Group
                                where customZoneGroups.Any(czg => czg.GroupId == g.GroupId) == alreadyIncluded
                                orderby g.SiteId, g.ControllerId, g.Id
                                select g;
                    return query.ToList();
                }
            }
        }

        /// <summary>
        /// Called only from the Status setter. A null Status leaves every flag unchanged.
        /// </summary>
        private void OnStatusChanged()
        {
            if (_Status.HasValue)
            {
                // Assigning through the properties rather than the fields means each derived flag
                // raises its own change events.
                Enabled = _Status.Value.GetBit(7) == 1;
                // When the enabled bit is clear, IsOn, IsOccupied and IsOverriden keep whatever
                // values they had before.
                if (this.Enabled)
                {
                    IsOn = _Status.Value.GetBit(0) == 1;
                    IsOccupied = _Status.Value.GetBit(1) == 1;
                    IsOverriden = _Status.Value.GetBit(2) ==  1;              
                }
            }
        }
        /// <summary>
        /// Timer
        /// </summary>
        public ChildCollection<Group, Timer> TimerSelected
        {
            get
            {
                // A new collection is built on every read, so changes made to one instance are not
                // seen through a later read.
                return GroupTimerCollection.Create(this);
            }
        }

        /// <summary>
        /// Point
        /// </summary>
        public ChildCollection<Group, Point> PointSelected
        {
            get
            {
                // Every read opens a connection and runs the query again; ToList materialises the
                // points before the context is disposed, and the result is wrapped in a fresh
                // collection each time.
                using (var conMgr = ConnectionManager.GetManager())
                {
                    using (var context = conMgr.GetDataContext())
                    {
                        var query = from p in context.Point
                                    join gd in context.GroupDevice
                                    on p.PointId equals gd.DeviceId
                                    select new { p, gd };
                        
                        var result = query.Where(h => h.gd.GroupId == this._GroupId).Select(h => h.p);
                        return ChildCollection<Group, Point>.Create(this, result.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// NetworkValue
        /// </summary>
        public ChildCollection<Group, NetworkValue> NetworkValueSelected
        {
            get
            {
                using (var conMgr = ConnectionManager.GetManager())
                {
                    using (var context = conMgr.GetDataContext())
                    {
                        var query = from nv in context.NetworkValue
                                    join gnv in context.GroupNetworkValue
                                    on nv.NetworkValueId equals gnv.NetworkValueId
                                    select new { nv, gnv };

                        // Filtering on _GroupId after the join keeps only network values linked to
                        // this group; for an unsaved group with key 0 the list is normally empty.
                        var result = query.Where(h => h.gnv.GroupId == this._GroupId).Select(h => h.nv);
                        return ChildCollection<Group, NetworkValue>.Create(this, result.ToList());                    
                    }
                }
            }
        }

        /// <summary>
        /// Input
        /// </summary>
        public ChildCollection<Group, Input> InputSelected
        {
            get
            {
                using (var conMgr = ConnectionManager.GetManager())
                {
                    using (var context = conMgr.GetDataContext())
                    {
                        var query = from i in context.Input
                                    join gi in context.GroupInput
                                    on i.InputId equals gi.InputId
                                    select new { i, gi };

                        // Same pattern as the other selections: join through GroupInput, filter on
                        // this group's key, materialise before disposal.
                        var result = query.Where(h => h.gi.GroupId == this._GroupId).Select(h => h.i);
                        return ChildCollection<Group, Input>.Create(this, result.ToList());                    
                    }
                }
            }
        }

        /// <summary>
        /// Output
        /// </summary>
        public ChildCollection<Group, Output> OutputSelected
        {
            get
            {
                using (var conMgr = ConnectionManager.GetManager())
                {
                    using (var context = conMgr.GetDataContext())
                    {
                        var query = from o in context.Output
                                    join go in context.GroupOutput
                                    on o.OutputId equals go.OutputId
                                    select new { o, go };

                        // Outputs come through GroupOutput in the same way.
                        var result = query.Where(h => h.go.GroupId == this._GroupId).Select(h => h.o);
                        return ChildCollection<Group, Output>.Create(this, result.ToList());                    
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the mask columns from the current child links: inputs, outputs, network values
        /// and timers become hex or mask strings, and points contribute only their fitting ids when
        /// not extended. Each child property read here queries the database again. The backing
        /// fields are written directly, so no change events fire; Save compensates by attaching the
        /// whole object as modified.
        /// </summary>
        public void SyncChildren()
        {            
            //update mapping

            //input
            var inputNos = InputSelected.Children.Select(item => (int)item.InputNo).ToList();
            // Input numbers become a selection mask formatted as eight upper-case hex digits.
            _Inputs = DaliFormatHelper.GetSelectionMask(inputNos, true).ToString("X8");
            
            //output
            var outputNos = OutputSelected.Children.Select(item => (int)item.OutputNo).ToList();
            // Output numbers are formatted with two hex digits, which fits the NVarChar(4) column.
            _Outputs = DaliFormatHelper.GetSelectionMask(outputNos, true).ToString("X2");

            //point
            var fittingIds = 
                (from p in PointSelected.Children
                where p.IsExtended == false
                select p.FittingId).ToList();
            //Aux support 
            _Points = DaliFormatHelper.GetSelectionMask(fittingIds, 32, true);

            //network value
            var networkValueNos = NetworkValueSelected.Children.Select(item => (int)item.NetworkValueNo).ToList();
            // Network values use the same mask helper with its flag set to false, unlike inputs,
            // outputs and points, and are written as eight hex digits.
            _NVs = DaliFormatHelper.GetSelectionMask(networkValueNos, false).ToString("X8");
            
            //timer            
            var timeZoneChildren = TimerSelected as GroupTimerCollection;
            // The cast relies on TimerSelected returning a GroupTimerCollection; GenerateMasks
            // fills both schedule fields through out parameters.
            timeZoneChildren.GenerateMasks(out _Schedule, out _ScheduleFlags);
        }

        /// <summary>
        /// Returns true when the row was written and false when anything failed, including errors
        /// while rebuilding the masks in SyncChildren; the exception itself is discarded.
        /// </summary>
        public bool Save()
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    try
                    {
                        //update children
                        SyncChildren();

                        //update group
                        if (!IsInDatabase)
                        {
                            // A new group is inserted; after SubmitChanges the generated GroupId
                            // is copied back, so a second Save on the same object takes the update
                            // path.
                            context.Group.InsertOnSubmit(this);                            
                        }
                        else
                        {
                            // Attaching with asModified true makes LINQ to SQL update every mapped
                            // column without reading the row first, which it allows only because
                            // all columns use UpdateCheck.Never.
                            context.Group.Attach(this, true);
                        }
                        
                        // SubmitChanges wraps its commands in a transaction when none is open, so
                        // a failure leaves the row as it was.
                        context.SubmitChanges();                        
                        
                    }
                    catch(Exception)
                    {
                        return false;
                    }                    
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the current column values of an existing group without calling SyncChildren, so
        /// the mask columns are saved exactly as they stand. Returns false for a group that was
        /// never inserted; exceptions from the database are not caught here.
        /// </summary>
        public bool SaveSelectorSettings()
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {
                    if (IsInDatabase)
                    {
                        context.Group.Attach(this, true);
                        context.SubmitChanges();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the group together with its rows in the six link tables. All deletes are queued
        /// and sent in one SubmitChanges call, so either all of them succeed or an exception
        /// propagates to the caller.
        /// </summary>
        public bool Delete()
        {
            using (var conMgr = ConnectionManager.GetManager())
            {
                using (var context = conMgr.GetDataContext())
                {   
                    var inputQuery = from i in context.GroupInput
                                     where i.GroupId == GroupId
                                     select i;
                    // DeleteAllOnSubmit enumerates the query and loads the matching link rows
                    // before marking them; for a group that was never saved, GroupId is 0 and
                    // nothing matches.
                    context.GroupInput.DeleteAllOnSubmit(inputQuery);
                        
                    var outputQuery = from o in context.GroupOutput
                                      where o.GroupId == GroupId
                                      select o;
                    context.GroupOutput.DeleteAllOnSubmit(outputQuery);

                    var networkValueQuery = from n in context.GroupNetworkValue
                                            where n.GroupId == GroupId
                                            select n;
                    context.GroupNetworkValue.DeleteAllOnSubmit(networkValueQuery);

                    var timerQuery = from t in context.GroupTimer
                                     where t.GroupId == GroupId
                                     select t;
                    context.GroupTimer.DeleteAllOnSubmit(timerQuery);

                    var deviceQuery = from d in context.GroupDevice
                                      where d.GroupId == GroupId
                                      select d;
                    context.GroupDevice.DeleteAllOnSubmit(deviceQuery);

                    var customZoneGroupQuery = from czg in context.CustomZoneGroup
                                               where czg.GroupId == GroupId
                                               select czg;
                    context.CustomZoneGroup.DeleteAllOnSubmit(customZoneGroupQuery);

                    var groupQuery = from p in context.Group
                                     where p.GroupId == GroupId
                                     select p;
                    // The group row is found again by key in this context rather than passing this
                    // object, which belongs to no context here.
                    context.Group.DeleteAllOnSubmit(groupQuery);
                    
                    context.SubmitChanges();
                }
            }            
            // Reached only when SubmitChanges did not throw, so true is the only value returned.
            return true;
        }

        public string IdentificationId
        {
            get
            {
                // Builds a path-like identifier, for example "SITE:3/CTRL:12/" followed by the
                // code; a null Code adds nothing after the last slash.
                return "SITE:" + SiteId.ToString() + "/CTRL:" + ControllerId.ToString() + "/" + Code;
            }
        } 

        /// <summary>
        /// Derives the index from Id through DaliFormatHelper.GetDALIIndex and returns 0 when Id is
        /// null; it does not read or change the GroupIndex property.
        /// </summary>
        public int GetGroupIndex()
        {
            if(_Id.HasValue)
            {
                return DaliFormatHelper.GetDALIIndex(_Id.Value, false);
            }
            else
            {
                return 0;
            }
        }
    }
}
