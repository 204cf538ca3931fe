/*
 * Maps a row of the dbo.Profile table to a LINQ to SQL entity that raises change notifications and
 * can save, delete and look itself up. Each column setter ignores an equal value; otherwise it
 * calls its partial Changing hook, raises PropertyChanging, stores the value, raises
 * PropertyChanged and calls its Changed hook. SiteId and ControllerId together form the foreign
 * key to ControllerInfo, and they refuse changes once that reference is loaded or assigned. Save,
 * Delete and FindByControllerId each open a connection manager and a data context for one unit of
 * work and dispose both before returning. GetDefaultProfile builds unsaved entities without
 * touching the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Dali.Common;
using System.Data.Linq.Mapping;

namespace Dali.Data
{
    /// <summary>
    /// LINQ to SQL based Profile entity
    /// </summary>
    [Table(Name = "dbo.Profile")]
    public partial class Profile : INotifyPropertyChanging, INotifyPropertyChanged, IData
    {
        /// <summary>
        /// Identity value from the database; it stays 0 until the first insert, which is what
        /// IsInDatabase tests.
        /// </summary>
        private int _ProfileId;
        private int _SiteId;
        private int _ControllerId;
        private string _Description;
        private bool _Enabled;
        private int _TimerId;
        /// <summary>
        /// Row version that LINQ to SQL uses as the concurrency token when Save attaches an
        /// existing profile as modified.
        /// </summary>
        private System.Data.Linq.Binary _Timestamp;
        /// <summary>
        /// Backing reference for the ControllerInfo association; the default struct value means
        /// nothing is loaded or assigned yet.
        /// </summary>
        private System.Data.Linq.EntityRef<ControllerInfo> _ControllerInfo;

        public const int PointStartIndex = 1;

        /// <summary>
        /// One shared instance with an empty property name is reused for every PropertyChanging
        /// raise, so no allocation happens per change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        public Profile()
        {
            // Starting with an empty reference keeps the SiteId and ControllerId setters usable
            // until ControllerInfo is loaded or assigned.
            this._ControllerInfo = default(System.Data.Linq.EntityRef<ControllerInfo>);
            OnCreated();
        }

        /// <summary>
        /// AutoSync.OnInsert writes the generated identity back into _ProfileId during
        /// SubmitChanges, so the same instance reports IsInDatabase afterwards.
        /// </summary>
        [Column(Storage = "_ProfileId", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int ProfileId
        {
            get
            {
                return this._ProfileId;
            }
            set
            {
                // Assigning the current value raises no events, so the change tracker does not
                // treat the entity as modified.
                if ((this._ProfileId != value))
                {
                    this.OnProfileIdChanging(value);
                    this.SendPropertyChanging();
                    this._ProfileId = value;
                    this.SendPropertyChanged("ProfileId");
                    this.OnProfileIdChanged();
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
                    // After ControllerInfo is loaded or assigned, a direct key change would
                    // disagree with the reference, so LINQ to SQL throws here before any hook or
                    // event runs.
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
                    // Same rule as SiteId, because both columns form the composite foreign key.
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

        [Column(Storage = "_Description", DbType = "NVarChar(200)", UpdateCheck = UpdateCheck.Never)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                // Strings compare by value, so changing null to an empty string still counts as a
                // change and raises events.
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
                    this.OnEnabledChanging(value);
                    this.SendPropertyChanging();
                    this._Enabled = value;
                    this.SendPropertyChanged("Enabled");
                    this.OnEnabledChanged();
                }
            }
        }

        [Column(Storage = "_TimerId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int TimerId
        {
            get
            {
                return this._TimerId;
            }
            set
            {
                if ((this._TimerId != value))
                {
                    this.OnTimerIdChanging(value);
                    this.SendPropertyChanging();
                    this._TimerId = value;
                    this.SendPropertyChanged("TimerId");
                    this.OnTimerIdChanged();
                }
            }
        }

        /// <summary>
        /// IsVersion puts this value in the WHERE clause of updates, so a row changed since it was
        /// read makes SubmitChanges report a conflict; AutoSync.Always refreshes it after every
        /// insert and update.
        /// </summary>
        [Column(Storage = "_Timestamp", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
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

        /// <summary>
        /// Joins on the composite pair SiteId and ControllerId, matched to the same-named columns
        /// of ControllerInfo.
        /// </summary>
        [Association(Name = "ControllerInfo_Profile", Storage = "_ControllerInfo", ThisKey = "SiteId,ControllerId", OtherKey = "SiteId,ControllerId", IsForeignKey = true)]
        public ControllerInfo ControllerInfo
        {
            get
            {
                return this._ControllerInfo.Entity;
            }
            set
            {
                // Compared by reference, so assigning another object with equal data still counts
                // as a change.
                if ((this._ControllerInfo.Entity != value))
                {
                    this.OnControllerInfoChanging(value);
                    this.SendPropertyChanging();
                    this._ControllerInfo.Entity = value;
                    this.SendPropertyChanged("ControllerInfo");
                    this.OnControllerInfoChanged();
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The LINQ to SQL change tracker listens for this to record original values, so every
        /// setter raises it before writing its field.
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
                // A new argument object is created on each call, unlike PropertyChanging, because
                // it carries the name of the changed property.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Treats any positive identity as a stored row; profiles built by FindByControllerId
        /// padding or GetDefaultProfile have ProfileId 0, so Save inserts them.
        /// </summary>
        public bool IsInDatabase { get { return ProfileId > 0; } }

        /// <summary>
        /// Saves the profile.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            using (var mgr = ConnectionManager.GetManager())
            {
                using (var db = mgr.GetDataContext())
                {
                    // New profiles are queued for insert, and SubmitChanges then fills ProfileId
                    // and Timestamp back in.
                    if (!IsInDatabase)
                    {
                        db.Profile.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Dropping any reference loaded through an earlier data context leaves
                        // only the key columns on the entity before it joins this new context, and
                        // unlocks the key setters again.
                        this._ControllerInfo = default(System.Data.Linq.EntityRef<ControllerInfo>);
                        // Attaching with true marks every column modified; the update relies on
                        // Timestamp to detect rows that changed since this copy was read.
                        db.Profile.Attach(this, true);
                    }
                    // One SubmitChanges runs the single insert or update inside this context.
                    db.SubmitChanges();
                }
            }

            // True is returned on every path that does not throw, so failures reach the caller
            // only as exceptions.
            return true;
        }

        /// <summary>
        /// Deletes the profile.
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            using (var mgr = ConnectionManager.GetManager())
            {
                using (var db = mgr.GetDataContext())
                {
                    // The query is deferred until DeleteAllOnSubmit enumerates it; if no row has
                    // this ProfileId nothing is deleted and the method still returns true.
                    var deleteProfile = db.Profile.Where(profile => profile.ProfileId == this.ProfileId);
                    db.Profile.DeleteAllOnSubmit(deleteProfile);
                    db.SubmitChanges();
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the profiles of a controller, padded to at least four.
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="controllerId"></param>
        /// <returns></returns>
        public static IList<Profile> FindByControllerId(int siteId, int controllerId)
        {
            using (var mgr = ConnectionManager.GetManager())
            {
                using (var db = mgr.GetDataContext())
                {
                    // ToList runs the query before the context is disposed, so the caller gets a
                    // list it can use without a live connection.
                    var profiles = db.Profile.Where(profile => profile.SiteId == siteId)
                                             .Where(profile => profile.ControllerId == controllerId).ToList();
                        
                    // Always return a minimum of 4 profiles
                    if(profiles.Count < 4)
                    {
                        // Pads the list up to four: one stored profile gets three blank ones
                        // appended, while five stored profiles are returned unchanged.
                        for(var index = profiles.Count; index < 4; index++)
                        {
                            // Padding entries have ProfileId 0 and an empty ControllerInfo
                            // reference, so the key setters accept them and a later Save inserts
                            // them.
                            profiles.Add(new Profile{SiteId=siteId, ControllerId= controllerId, Enabled=false, TimerId=0});
                        }
                    }
                    return profiles;
                }
            }            
        }

        /// <summary>
        /// Gets the default system profiles.
        /// </summary>
        /// <returns></returns>
        public static IList<Profile> GetDefaultProfile()
        {
            // Always four unsaved profiles, two enabled and two blank; SiteId and ControllerId
            // stay at 0 until the caller assigns them.
            return new List<Profile>
                                     { new Profile {Description = "Office Hours", TimerId = 3, Enabled = true},
                                       new Profile {Description = "After Hours", TimerId = 4, Enabled = true},
                                       new Profile {Description = string.Empty, TimerId = 0, Enabled = false},
                                       new Profile {Description = string.Empty, TimerId = 0, Enabled = false}
                                     };
        }

        /// <summary>
        /// Optional hooks called by the constructor and setters; under C# partial method rules, a
        /// hook that is never implemented is dropped together with its calls.
        /// </summary>
        partial void OnCreated();
        partial void OnProfileIdChanging(int value);
        partial void OnProfileIdChanged();
        partial void OnSiteIdChanging(int value);
        partial void OnSiteIdChanged();
        partial void OnControllerIdChanging(int value);
        partial void OnControllerIdChanged();
        partial void OnDescriptionChanging(string value);
        partial void OnDescriptionChanged();
        partial void OnEnabledChanging(bool value);
        partial void OnEnabledChanged();
        partial void OnTimerIdChanging(int value);
        partial void OnTimerIdChanged();
        partial void OnTimestampChanging(System.Data.Linq.Binary value);
        partial void OnTimestampChanged();
        partial void OnControllerInfoChanging(ControllerInfo value);
        partial void OnControllerInfoChanged();
    }
}
