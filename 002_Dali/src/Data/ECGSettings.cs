/*
 * Maps one row of the dbo.ECGSettings table to an object through LINQ to SQL attributes, and moves
 * its values to and from a LineControllerPrime.BMBallast. Every column setter raises
 * PropertyChanging before storing a new value and PropertyChanged after it, which lets a
 * DataContext track edits. Save, Delete and FindByPointId each open their own ConnectionManager
 * and DALIBuildings context and dispose both before returning. A typical flow reads a ballast into
 * the row with Update or Copy, stores it with Save, and later rebuilds a BMBallast with Extract.
 * IsInDatabase, driven by the database-generated ECGSettingsId, decides whether Save inserts or
 * updates.
 */
using System;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.ComponentModel;

namespace Dali.Data
{
    /// <summary>
    /// Every column attribute uses UpdateCheck.Never, so updates carry no optimistic concurrency
    /// check. That is also what lets Save attach an instance as modified without knowing its
    /// original values.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECGSettings")]
    public class ECGSettings : INotifyPropertyChanging, INotifyPropertyChanged, Dali.Common.IData
    {
        /// <summary>
        /// This single instance, with an empty property name, is passed on every PropertyChanging
        /// event. Listeners learn that some property is about to change but not which one; the name
        /// arrives only with PropertyChanged.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        /// <summary>
        /// Identity key filled in by the database; it stays 0 on a new instance until an insert is
        /// submitted, and IsInDatabase relies on that.
        /// </summary>
        private int _ECGSettingsId;
        
        private int _PointId;
        
        private short _VersionNo;

        private short _DeviceType;

        private short _PhysicalMinLevel;
        
        private short _ActualLevel;
        
        private short _MaxLevel;
        
        private short _MinLevel;
        
        private short _PowerOnLevel;
        
        private short _SystemFailure;
        
        private short _FadeTime;
        
        private short _FadeRate;
        
        private short _Group1To7;
        
        private short _Group8To15;
        
        private short _Scene1;
        
        private short _Scene2;
        
        private short _Scene3;
        
        private short _Scene4;
        
        private short _Scene5;
        
        private short _Scene6;
        
        private short _Scene7;
        
        private short _Scene8;
        
        private short _Scene9;
        
        private short _Scene10;
        
        private short _Scene11;
        
        private short _Scene12;
        
        private short _Scene13;
        
        private short _Scene14;
        
        private short _Scene15;
        
        private short _Scene16;
        
        /// <summary>
        /// OriginalMaxLevel and OriginalMinLevel are the only nullable value columns, so they can
        /// record the absence of a value where the other level columns would hold 0.
        /// </summary>
        private global::System.Nullable<short> _OriginalMaxLevel;
        
        private global::System.Nullable<short> _OriginalMinLevel;

        /// <summary>
        /// Holds the associated Point. The default value has no entity, so Point reads null until
        /// it is assigned, and until then PointId can be changed freely.
        /// </summary>
        private EntityRef<Point> _Point;

        public ECGSettings()
        {
            // Starts the association empty; Save resets it the same way before attaching an
            // existing row.
            this._Point = default(EntityRef<Point>);
        }

        /// <summary>
        /// AutoSync.OnInsert makes SubmitChanges write the generated identity back into
        /// _ECGSettingsId after an insert. For example, a new row that gets identity 42 leaves
        /// ECGSettingsId at 42, IsInDatabase turns true, and the next Save updates instead of
        /// inserting.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ECGSettingsId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        public int ECGSettingsId
        {
            get
            {
                return this._ECGSettingsId;
            }
            set
            {
                // The equality guard means assigning the same value raises no events and marks
                // nothing as changed; every setter below follows this pattern.
                if ((this._ECGSettingsId != value))
                {
                    // The changing notification must come before the field write, so that a
                    // tracking context can note the change before the old value is lost.
                    this.SendPropertyChanging();
                    this._ECGSettingsId = value;
                    this.SendPropertyChanged("ECGSettingsId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PointId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int PointId
        {
            get
            {
                return this._PointId;
            }
            set
            {
                if ((this._PointId != value))
                {
                    // Once Point has been loaded or assigned, the key must be changed through the
                    // Point property. Setting PointId directly then throws
                    // ForeignKeyReferenceAlreadyHasValueException before any event fires.
                    if (this._Point.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PointId = value;
                    this.SendPropertyChanged("PointId");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_VersionNo", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short VersionNo
        {
            get
            {
                return this._VersionNo;
            }
            set
            {
                if ((this._VersionNo != value))
                {
                    this.SendPropertyChanging();
                    this._VersionNo = value;
                    this.SendPropertyChanged("VersionNo");
                }
            }
        }

        /// <summary>
        /// DeviceType, VersionNo, PhysicalMinLevel, ActualLevel and the two group columns are
        /// filled only by Update; Copy leaves them unchanged.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DeviceType", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short DeviceType
        {
            get
            {
                return _DeviceType;
            }
            set
            {
                if ((this._DeviceType != value))
                {
                    this.SendPropertyChanging();
                    this._DeviceType = value;
                    this.SendPropertyChanged("DeviceType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PhysicalMinLevel", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short PhysicalMinLevel
        {
            get
            {
                return this._PhysicalMinLevel;
            }
            set
            {
                if ((this._PhysicalMinLevel != value))
                {
                    this.SendPropertyChanging();
                    this._PhysicalMinLevel = value;
                    this.SendPropertyChanged("PhysicalMinLevel");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ActualLevel", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short ActualLevel
        {
            get
            {
                return this._ActualLevel;
            }
            set
            {
                if ((this._ActualLevel != value))
                {
                    this.SendPropertyChanging();
                    this._ActualLevel = value;
                    this.SendPropertyChanged("ActualLevel");
                }
            }
        }
        
        /// <summary>
        /// MaxLevel and MinLevel hold the current limits and come from the ballast's Maximum and
        /// Minimum. OriginalMaxLevel and OriginalMinLevel are filled separately from
        /// OriginalMaximumValue and OriginalMinimumValue.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MaxLevel", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short MaxLevel
        {
            get
            {
                return this._MaxLevel;
            }
            set
            {
                if ((this._MaxLevel != value))
                {
                    this.SendPropertyChanging();
                    this._MaxLevel = value;
                    this.SendPropertyChanged("MaxLevel");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_MinLevel", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short MinLevel
        {
            get
            {
                return this._MinLevel;
            }
            set
            {
                if ((this._MinLevel != value))
                {
                    this.SendPropertyChanging();
                    this._MinLevel = value;
                    this.SendPropertyChanged("MinLevel");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PowerOnLevel", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short PowerOnLevel
        {
            get
            {
                return this._PowerOnLevel;
            }
            set
            {
                if ((this._PowerOnLevel != value))
                {
                    this.SendPropertyChanging();
                    this._PowerOnLevel = value;
                    this.SendPropertyChanged("PowerOnLevel");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SystemFailure", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short SystemFailure
        {
            get
            {
                return this._SystemFailure;
            }
            set
            {
                if ((this._SystemFailure != value))
                {
                    this.SendPropertyChanging();
                    this._SystemFailure = value;
                    this.SendPropertyChanged("SystemFailure");
                }
            }
        }

        /// <summary>
        /// FadeTime and FadeRate are copied as plain values with no null handling, unlike the level
        /// columns around them.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FadeTime", DbType = "SmallInt NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short FadeTime
        {
            get
            {
                return this._FadeTime;
            }
            set
            {
                if ((this._FadeTime != value))
                {
                    this.SendPropertyChanging();
                    this._FadeTime = value;
                    this.SendPropertyChanged("FadeTime");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FadeRate", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short FadeRate
        {
            get
            {
                return this._FadeRate;
            }
            set
            {
                if ((this._FadeRate != value))
                {
                    this.SendPropertyChanging();
                    this._FadeRate = value;
                    this.SendPropertyChanged("FadeRate");
                }
            }
        }
        
        /// <summary>
        /// Group1To7 is read from BMBallast.Group0_7 and written back to it in Extract, narrowed to
        /// a byte; Group8To15 pairs with Group8_15 the same way.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Group1To7", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Group1To7
        {
            get
            {
                return this._Group1To7;
            }
            set
            {
                if ((this._Group1To7 != value))
                {
                    this.SendPropertyChanging();
                    this._Group1To7 = value;
                    this.SendPropertyChanged("Group1To7");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Group8To15", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Group8To15
        {
            get
            {
                return this._Group8To15;
            }
            set
            {
                if ((this._Group8To15 != value))
                {
                    this.SendPropertyChanging();
                    this._Group8To15 = value;
                    this.SendPropertyChanged("Group8To15");
                }
            }
        }
        
        /// <summary>
        /// Scene1 to Scene16 map by position to BMBallast.Scenes indices 0 to 15 in both Copy and
        /// Extract, so Scene1 is Scenes[0] and Scene16 is Scenes[15].
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene1", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene1
        {
            get
            {
                return this._Scene1;
            }
            set
            {
                if ((this._Scene1 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene1 = value;
                    this.SendPropertyChanged("Scene1");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene2", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene2
        {
            get
            {
                return this._Scene2;
            }
            set
            {
                if ((this._Scene2 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene2 = value;
                    this.SendPropertyChanged("Scene2");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene3", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene3
        {
            get
            {
                return this._Scene3;
            }
            set
            {
                if ((this._Scene3 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene3 = value;
                    this.SendPropertyChanged("Scene3");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene4", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene4
        {
            get
            {
                return this._Scene4;
            }
            set
            {
                if ((this._Scene4 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene4 = value;
                    this.SendPropertyChanged("Scene4");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene5", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene5
        {
            get
            {
                return this._Scene5;
            }
            set
            {
                if ((this._Scene5 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene5 = value;
                    this.SendPropertyChanged("Scene5");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene6", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene6
        {
            get
            {
                return this._Scene6;
            }
            set
            {
                if ((this._Scene6 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene6 = value;
                    this.SendPropertyChanged("Scene6");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene7", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene7
        {
            get
            {
                return this._Scene7;
            }
            set
            {
                if ((this._Scene7 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene7 = value;
                    this.SendPropertyChanged("Scene7");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene8", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene8
        {
            get
            {
                return this._Scene8;
            }
            set
            {
                if ((this._Scene8 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene8 = value;
                    this.SendPropertyChanged("Scene8");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene9", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene9
        {
            get
            {
                return this._Scene9;
            }
            set
            {
                if ((this._Scene9 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene9 = value;
                    this.SendPropertyChanged("Scene9");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene10", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene10
        {
            get
            {
                return this._Scene10;
            }
            set
            {
                if ((this._Scene10 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene10 = value;
                    this.SendPropertyChanged("Scene10");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene11", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene11
        {
            get
            {
                return this._Scene11;
            }
            set
            {
                if ((this._Scene11 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene11 = value;
                    this.SendPropertyChanged("Scene11");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene12", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene12
        {
            get
            {
                return this._Scene12;
            }
            set
            {
                if ((this._Scene12 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene12 = value;
                    this.SendPropertyChanged("Scene12");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene13", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene13
        {
            get
            {
                return this._Scene13;
            }
            set
            {
                if ((this._Scene13 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene13 = value;
                    this.SendPropertyChanged("Scene13");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene14", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene14
        {
            get
            {
                return this._Scene14;
            }
            set
            {
                if ((this._Scene14 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene14 = value;
                    this.SendPropertyChanged("Scene14");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene15", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene15
        {
            get
            {
                return this._Scene15;
            }
            set
            {
                if ((this._Scene15 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene15 = value;
                    this.SendPropertyChanged("Scene15");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Scene16", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public short Scene16
        {
            get
            {
                return this._Scene16;
            }
            set
            {
                if ((this._Scene16 != value))
                {
                    this.SendPropertyChanging();
                    this._Scene16 = value;
                    this.SendPropertyChanged("Scene16");
                }
            }
        }
        
        /// <summary>
        /// The column is a nullable smallint, and a null passes unchanged through Copy and Extract
        /// instead of becoming 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OriginalMaxLevel", DbType="smallint", UpdateCheck=UpdateCheck.Never)]
        public global::System.Nullable<short> OriginalMaxLevel
        {
            get
            {
                return this._OriginalMaxLevel;
            }
            set
            {
                // Comparing Nullable<short> values treats two nulls as equal and treats null as
                // different from any number, so assigning null to a null field raises nothing.
                if ((this._OriginalMaxLevel != value))
                {
                    this.SendPropertyChanging();
                    this._OriginalMaxLevel = value;
                    this.SendPropertyChanged("OriginalMaxLevel");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OriginalMinLevel", DbType="smallint", UpdateCheck=UpdateCheck.Never)]
        public global::System.Nullable<short> OriginalMinLevel
        {
            get
            {
                return this._OriginalMinLevel;
            }
            set
            {
                if ((this._OriginalMinLevel != value))
                {
                    this.SendPropertyChanging();
                    this._OriginalMinLevel = value;
                    this.SendPropertyChanged("OriginalMinLevel");
                }
            }
        }
        
        /// <summary>
        /// The association joins this row's PointId to Point.PointId, and IsForeignKey marks this
        /// row as the child side.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Point_ECGSettings", Storage="_Point", ThisKey="PointId", OtherKey="PointId", IsForeignKey=true)]
        public Point Point
        {
            get
            {
                // Yields null when nothing has been loaded or assigned, as on a new instance or
                // after Save clears the reference.
                return this._Point.Entity;
            }
            set
            {
                if ((this._Point.Entity != value))
                {
                    this.SendPropertyChanging();
                    this._Point.Entity = value;
                    this.SendPropertyChanged("Point");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both senders are virtual, so a subclass can change how notifications go out; every
        /// setter here calls them in changing-then-changed order.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // The null check lets setters run when nobody has subscribed, as on an instance built
            // with new or an object initializer.
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                // A new PropertyChangedEventArgs is built each time so that it carries the
                // property's name, unlike the shared changing arguments.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IData Members

        /// <summary>
        /// Indicates whether the ECGSettings object has been stored in the database.
        /// </summary>
        public bool IsInDatabase
        {
            get
            {
                // Relies on stored identity values being positive; a new instance has 0 and counts
                // as not stored.
                return ECGSettingsId > 0;
            }
        }

        /// <summary>
        /// Inserts or updates the ECGSettings object in the database, deleting any previous information.
        /// </summary>
        /// <returns>Returns true when the object has been successfully saved, returns false otherwise.</returns>
        public bool Save()
        {
            // Get a database connection
            using (Dali.Common.ConnectionManager conn = Dali.Common.ConnectionManager.GetManager())
            using (DALIBuildings db = conn.GetDataContext())
            {
                // Any exception from the insert, the attach or the submit is caught and turned
                // into a false return, so callers get only the boolean and no exception detail.
                try
                {
                    // Write the changes to the database, inserting or updating as necessary.
                    if (!IsInDatabase)
                    {
                        // InsertOnSubmit only queues the row; the identity is assigned when
                        // SubmitChanges runs.
                        db.ECGSettings.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Clearing the association before Attach means Attach sees no Point taken
                        // from an earlier context and works on this row alone. As a result, Point
                        // reads null after a Save that takes the update path.
                        this._Point = default(EntityRef<Point>);
                        // Passing true attaches the row as modified, so SubmitChanges writes every
                        // mapped column, matched by ECGSettingsId, not just the ones that changed.
                        // This is permitted because no column has an update check.
                        db.ECGSettings.Attach(this, true);
                    }

                    // For an insert, this is also the point where the identity is read back
                    // through AutoSync.
                    db.SubmitChanges();
                }
                catch (Exception)
                {
                    // The using blocks still dispose the context and the connection manager on
                    // this path.
                    return false;
                }
            }
            // The data was successfully submitted.
            return true;
        }

        /// <summary>
        /// Removes the ECGSettings object(s) from the database.
        /// </summary>
        /// <returns>Returns true when the objects have been successfully deleted, returns false otherwise.</returns>
        public bool Delete()
        {
            // Get a database connection
            using (Dali.Common.ConnectionManager conn = Dali.Common.ConnectionManager.GetManager())
            using (DALIBuildings db = conn.GetDataContext())
            {
                // Query all the matching ECGSettings objects
                var results = from p in db.ECGSettings
                              where p.ECGSettingsId == this.ECGSettingsId
                              select p;

                // Remove them all.
                db.ECGSettings.DeleteAllOnSubmit(results);

                // Commit the changes.
                db.SubmitChanges();
            }
            // Delete has no catch, so a failing query or submit throws out of the method. Reaching
            // this line means the submit finished, including when no row matched and nothing was
            // removed.
            return true;
        }

        #endregion

        /// <summary>
        /// Finds the ECG Settings for a specific point.
        /// </summary>
        /// <param name="pointId">Point identifier.</param>
        public static ECGSettings FindByPointId(int pointId)
        {
            // Uses a short-lived connection and context for this lookup alone; both are disposed
            // before the method returns.
            using (Dali.Common.ConnectionManager conn = Dali.Common.ConnectionManager.GetManager())
            using (DALIBuildings db = conn.GetDataContext())
            {
                // The query is deferred: Any and First below each run it against the database, so
                // it is sent twice when a match exists.
                IQueryable<ECGSettings> matches = from p in db.ECGSettings
                              where p.PointId == pointId
                              select p;

                // If several rows share the PointId, First returns whichever the database yields
                // first, because the query has no ordering. With no match, control falls through
                // to return null.
                if (matches.Any())
                    return matches.First();
            }
            return null;
        }

        /// <summary>
        /// Creates a set of default ECGSettings with the default Max and Min levels.
        /// </summary>
        public static ECGSettings CreateDefaultSettings()
        {
            // Builds an unsaved instance. ECGSettingsId stays 0, so Save will insert it; PointId
            // stays 0, so a caller must set it or Point before saving. FadeTime, ActualLevel,
            // DeviceType, VersionNo, PhysicalMinLevel and both group columns keep their zero
            // defaults. The initializer runs each setter, but no handlers are subscribed yet, so
            // no events fire.
            return new ECGSettings
            {                
                MaxLevel = 254,
                MinLevel = 1,
                SystemFailure = 254,
                PowerOnLevel = 254,
                FadeRate = 7,
                Scene1 = 255,
                Scene2 = 255,
                Scene3 = 255,
                Scene4 = 255,
                Scene5 = 255,
                Scene6 = 255,
                Scene7 = 255,
                Scene8 = 255,
                Scene9 = 255,
                Scene10 = 255,
                Scene11 = 255,
                Scene12 = 255,
                Scene13 = 255,
                Scene14 = 255,
                Scene15 = 255,
                Scene16 = 255
        };
        }

        /// <summary>
        /// Updates the stored version of this ballast
        /// </summary>
        /// <param name="ballastInfo"></param>
        public void Update(LineControllerPrime.BMBallast ballastInfo)
        {
            // Sets the fields that Copy leaves out, then calls Copy for the levels, fade values,
            // scenes and original limits. One call therefore refreshes every column except the two
            // keys. The casts convert each ballast value to the short column type.
            VersionNo = (short)ballastInfo.Version;
            // DeviceTypeId is assigned without a cast, so it converts implicitly to short.
            DeviceType = ballastInfo.DeviceTypeId;
            PhysicalMinLevel = (short)ballastInfo.PhysicalMinimum;
            ActualLevel = (short)ballastInfo.ActualLevel;
            Group1To7 = (short)ballastInfo.Group0_7;
            Group8To15 = (short)ballastInfo.Group8_15;
            // Copy runs last and assigns none of the fields set above, so their order does not
            // matter.
            Copy(ballastInfo);
        }

        /// <summary>
        /// Copies the level, fade, scene and original-limit values from a ballast, without touching
        /// the keys, version, device type, physical minimum, actual level or groups. Each level
        /// object may be null and then stores 0; for example, a ballast whose Minimum is null gives
        /// MinLevel 0. Scenes must be non-null and hold at least 16 entries, because indices 0 to
        /// 15 are read directly and only the entries are null-checked.
        /// </summary>
        public void Copy(LineControllerPrime.BMBallast ballastInfo)
        {
            MaxLevel = (short)(ballastInfo.Maximum?.Value ?? 0);
            MinLevel = (short)(ballastInfo.Minimum?.Value ?? 0);
            PowerOnLevel = (short)(ballastInfo.PowerOnLevel?.Value ?? 0);
            SystemFailure = (short)(ballastInfo.SystemFail?.Value ?? 0);
            // Assigned without casts, so these ballast values convert implicitly to short.
            FadeTime = ballastInfo.FadeTime;
            FadeRate = ballastInfo.FadeRate;
            // If Scenes is null, or an index is out of range, an exception is thrown here or
            // further down. Any level and fade values already assigned above stay in place.
            Scene1 = (short)(ballastInfo.Scenes[0]?.Value ?? 0);
            Scene2 = (short)(ballastInfo.Scenes[1]?.Value ?? 0);
            Scene3 = (short)(ballastInfo.Scenes[2]?.Value ?? 0);
            Scene4 = (short)(ballastInfo.Scenes[3]?.Value ?? 0);
            Scene5 = (short)(ballastInfo.Scenes[4]?.Value ?? 0);
            Scene6 = (short)(ballastInfo.Scenes[5]?.Value ?? 0);
            Scene7 = (short)(ballastInfo.Scenes[6]?.Value ?? 0);
            Scene8 = (short)(ballastInfo.Scenes[7]?.Value ?? 0);
            Scene9 = (short)(ballastInfo.Scenes[8]?.Value ?? 0);
            Scene10 = (short)(ballastInfo.Scenes[9]?.Value ?? 0);
            Scene11 = (short)(ballastInfo.Scenes[10]?.Value ?? 0);
            Scene12 = (short)(ballastInfo.Scenes[11]?.Value ?? 0);
            Scene13 = (short)(ballastInfo.Scenes[12]?.Value ?? 0);
            Scene14 = (short)(ballastInfo.Scenes[13]?.Value ?? 0);
            Scene15 = (short)(ballastInfo.Scenes[14]?.Value ?? 0);
            Scene16 = (short)(ballastInfo.Scenes[15]?.Value ?? 0);
            // The original limits are copied as nullable values, so a ballast without them stores
            // null rather than 0.
            OriginalMaxLevel = ballastInfo.OriginalMaximumValue;
            OriginalMinLevel = ballastInfo.OriginalMinimumValue;
        }

        /// <summary>
        /// Returns a specialized LineControllerPrime Ballast object reflecting the values of this database entry.
        /// </summary>
        /// <returns>LineControllerPrime.BMBallast</returns>
        public LineControllerPrime.BMBallast Extract()
        {
            // Builds a new ballast from the stored columns, narrowing every short to a byte. In an
            // unchecked context only the low 8 bits survive, so a stored 300 becomes 44, while
            // values from 0 to 255 pass through unchanged. Each level and all 16 scenes are
            // wrapped in new ArcPowerLevel objects, so none comes back null, even where Copy
            // stored 0 for a missing one.
            return new LineControllerPrime.BMBallast
            {
                Version = (byte)VersionNo,
                DeviceTypeId = (byte)this.DeviceType,
                PhysicalMinimum = (byte)PhysicalMinLevel,
                ActualLevel = (byte)ActualLevel,
                Maximum = new ArcPowerLevel((byte)MaxLevel),
                Minimum = new ArcPowerLevel((byte)MinLevel),
                PowerOnLevel = new ArcPowerLevel((byte)PowerOnLevel),
                SystemFail = new ArcPowerLevel((byte)SystemFailure),
                FadeTime = (byte)FadeTime,
                FadeRate = (byte)FadeRate,
                Group0_7 = (byte)Group1To7,
                Group8_15 = (byte)Group8To15,
                Scenes = new ArcPowerLevel[]
                {
                    new ArcPowerLevel((byte)Scene1),
                    new ArcPowerLevel((byte)Scene2),
                    new ArcPowerLevel((byte)Scene3),
                    new ArcPowerLevel((byte)Scene4),
                    new ArcPowerLevel((byte)Scene5),
                    new ArcPowerLevel((byte)Scene6),
                    new ArcPowerLevel((byte)Scene7),
                    new ArcPowerLevel((byte)Scene8),
                    new ArcPowerLevel((byte)Scene9),
                    new ArcPowerLevel((byte)Scene10),
                    new ArcPowerLevel((byte)Scene11),
                    new ArcPowerLevel((byte)Scene12),
                    new ArcPowerLevel((byte)Scene13),
                    new ArcPowerLevel((byte)Scene14),
                    new ArcPowerLevel((byte)Scene15),
                    new ArcPowerLevel((byte)Scene16)
                },
                OriginalMaximumValue = this._OriginalMaxLevel,
                OriginalMinimumValue = this._OriginalMinLevel
            };
        }
    }
}
