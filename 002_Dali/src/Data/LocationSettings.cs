/*
 * Maps one row of the LocationSettings table through LINQ to SQL and saves, deletes and looks up
 * rows itself. Every property setter raises PropertyChanging before a real change and
 * PropertyChanged after it, which lets the data context track edits. Save inserts or updates
 * depending on IsInDatabase, which rests on the database-generated identity. Each persistence
 * method opens its own ConnectionManager and DALIBuildings context and disposes them before
 * returning.
 */
using System;
using System.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;


using Dali.Common;

namespace Dali.Data {
    [Table(Name="dbo.LocationSettings")]   
	public class LocationSettings : INotifyPropertyChanging, INotifyPropertyChanged, IData {
		/// <summary>
		/// One shared args object with an empty property name is reused for every PropertyChanging
		/// notification, so listeners are not told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _LocationSettingsId;
		
		private int _SiteId;
		
		private string _Location;
		
		private double _Longitude;
		
		private double _Latitude;
		
		private int _TimeBias;
		
		private string _StandardText;
		
		private string _SummerText;


        public LocationSettings() {
		}
		
		/// <summary>
		/// The database assigns this identity on insert and AutoSync copies it back, so a new
		/// object keeps 0 until Save inserts it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LocationSettingsId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int LocationSettingsId {
			get {
				return this._LocationSettingsId;
			}
			set {
				// Assigning the current value raises no events; the same check guards every setter
				// below.
				if ((this._LocationSettingsId != value)) {
					this.SendPropertyChanging();
					this._LocationSettingsId = value;
					this.SendPropertyChanged("LocationSettingsId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="INT NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SiteId {
			get {
				return this._SiteId;
			}
			set {
				if ((this._SiteId != value)) {
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
				}
			}
		}
		
		/// <summary>
		/// The column is NOT NULL, so saving with Location set to null throws inside SubmitChanges,
		/// and Save then returns false.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Location", DbType="nvarchar(128) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Location {
			get {
				return this._Location;
			}
			set {
				if ((this._Location != value)) {
					this.SendPropertyChanging();
					this._Location = value;
					this.SendPropertyChanged("Location");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Longitude", DbType="float", UpdateCheck=UpdateCheck.Never)]
		public double Longitude {
			get {
				return this._Longitude;
			}
			set {
				if ((this._Longitude != value)) {
					this.SendPropertyChanging();
					this._Longitude = value;
					this.SendPropertyChanged("Longitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Latitude", DbType="float", UpdateCheck=UpdateCheck.Never)]
		public double Latitude {
			get {
				return this._Latitude;
			}
			set {
				if ((this._Latitude != value)) {
					this.SendPropertyChanging();
					this._Latitude = value;
					this.SendPropertyChanged("Latitude");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TimeBias", DbType="int", UpdateCheck=UpdateCheck.Never)]
		public int TimeBias {
			get {
				return this._TimeBias;
			}
			set {
				if ((this._TimeBias != value)) {
					this.SendPropertyChanging();
					this._TimeBias = value;
					this.SendPropertyChanged("TimeBias");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StandardText", DbType="nvarchar(50)", UpdateCheck=UpdateCheck.Never)]
		public string StandardText {
			get {
				return this._StandardText;
			}
			set {
				if ((this._StandardText != value)) {
					this.SendPropertyChanging();
					this._StandardText = value;
					this.SendPropertyChanged("StandardText");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SummerText", DbType="nvarchar(50)", UpdateCheck=UpdateCheck.Never)]
		public string SummerText {
			get {
				return this._SummerText;
			}
			set {
				if ((this._SummerText != value)) {
					this.SendPropertyChanging();
					this._SummerText = value;
					this.SendPropertyChanged("SummerText");
				}
			}
		}

        #region INotifyPropertyChanging Members
        public event PropertyChangingEventHandler PropertyChanging;	
		/// <summary>
		/// Raised before the field changes so a listening data context can record the original
		/// state.
		/// </summary>
		protected virtual void SendPropertyChanging() {
			if ((this.PropertyChanging != null)) {
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanged(String propertyName) {
			if ((this.PropertyChanged != null)) {
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #endregion
        #region Derived Properties
        /// <summary>
        /// True once LocationSettingsId is positive, as it is after an insert that synced back the
        /// identity; 0 means the object has not been saved.
        /// </summary>
        public bool IsInDatabase {
            get { return this._LocationSettingsId > 0; }
        }
        #endregion
#region Persistence Methods
        /// <summary>
        /// A new object is queued for insert. An existing one is attached as modified, which LINQ
        /// to SQL allows here because every column uses UpdateCheck.Never, and its whole row is
        /// written. Any exception from the attach or the submit is swallowed and reported as false.
        /// </summary>
        public bool Save() {
            using(ConnectionManager oCm = ConnectionManager.GetManager()) {
                using (DALIBuildings odc = oCm.GetDataContext()) {
                    try {
                        if (!IsInDatabase) {
                            odc.LocationSettings.InsertOnSubmit(this);
                        } else {
                            odc.LocationSettings.Attach(this, true);
                        }
                        odc.SubmitChanges();
                    } catch (Exception) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes every row whose id matches this object's and always returns true. An error from
        /// the query or from SubmitChanges propagates to the caller.
        /// </summary>
        public bool Delete() {
            using (ConnectionManager oCm = ConnectionManager.GetManager()) {
                using (DALIBuildings odc = oCm.GetDataContext()) {
                    var delElems = from p in odc.LocationSettings
                                       where p.LocationSettingsId == this._LocationSettingsId
                                       select p;
                    odc.LocationSettings.DeleteAllOnSubmit(delElems);
                    odc.SubmitChanges();
                }
            }
            return true;
        }
        #endregion
        #region Static Methods
        /// <summary>
        /// Returns the first row with the given SiteId, or null when none exists. Any and First
        /// each run a separate query, and the row is read before the context is disposed.
        /// </summary>
        public static LocationSettings FindBySiteId(int siteId) {
            using (ConnectionManager oCm = ConnectionManager.GetManager()) {
                using (DALIBuildings odc = oCm.GetDataContext()) {
                    var retval = from location in odc.LocationSettings
                            where location.SiteId == siteId
                            select location;
                    if(retval.Any()) {
                        return retval.First();
                    } else {
                        return null;
                    }
                }
            }
        }
        #endregion
    }
}
