/*
 * A LINQ to SQL entity for the dbo.ECDSwitchProfileTarget table that links one integer Target
 * value to a parent ECDSwitchProfile through SwitchProfileId. Each setter changes the field only
 * when the new value differs, raising PropertyChanging before the write and PropertyChanged after
 * it. TargetType and TargetAddress are read and written through DaliTargetHelper on the stored
 * Target, and any change to Target re-announces both of them. Save and Delete each open their own
 * ConnectionManager and data context, so the entity is not tracked by any context between calls.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using Dali.Common;

namespace Dali.Data
{
	[Table(Name="dbo.ECDSwitchProfileTarget")]
	public class ECDSwitchProfileTarget : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// no allocation is made per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _SwitchProfileTargetId;
		
		private int _SwitchProfileId;
		
		private int _Target;
		
		private System.Data.Linq.Binary _Timestamp;

        /// <summary>
        /// A null cache means the property has never been read or written, and the setters then
        /// apply the value unconditionally.
        /// </summary>
        private int? _TargetType = null;
        private int? _TargetAddress = null;
		
		private EntityRef<ECDSwitchProfile> _ECDSwitchProfile;

        #region Constructors
		
		public ECDSwitchProfileTarget()
		{
			this._ECDSwitchProfile = default(EntityRef<ECDSwitchProfile>);
		}
        #endregion

		#region Properties
        /// <summary>
        /// The database generates this identity key, and AutoSync.OnInsert copies it back after
        /// insert, which is what makes IsInDatabase true afterwards.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchProfileTargetId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SwitchProfileTargetId
		{
			get
			{
				return this._SwitchProfileTargetId;
			}
			set
			{
				if ((this._SwitchProfileTargetId != value))
				{
					this.SendPropertyChanging();
					this._SwitchProfileTargetId = value;
					this.SendPropertyChanged("SwitchProfileTargetId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchProfileId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SwitchProfileId
		{
			get
			{
				return this._SwitchProfileId;
			}
			set
			{
				if ((this._SwitchProfileId != value))
				{
					// Once the parent is loaded or assigned, the key can change only through the
					// ECDSwitchProfile property, so the key and the reference cannot disagree.
					if (this._ECDSwitchProfile.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SwitchProfileId = value;
					this.SendPropertyChanged("SwitchProfileId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Target", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Target
		{
			get
			{
				return this._Target;
			}
			set
			{
				if ((this._Target != value))
				{
					this.SendPropertyChanging();
					this._Target = value;
					this.SendPropertyChanged("Target");
					// TargetType and TargetAddress are both derived from Target, so their
					// listeners are told here as well.
					this.OnTargetChanged();
				}
			}
		}
		
		/// <summary>
		/// The server maintains this rowversion, and AutoSync.Always refreshes it after every
		/// insert and update. Attach(this, true) in Save needs this version member for its
		/// concurrency check.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ECDSwitchProfile_ECDSwitchProfileTarget", Storage="_ECDSwitchProfile", ThisKey="SwitchProfileId", OtherKey="SwitchProfileId", IsForeignKey=true)]
		public ECDSwitchProfile ECDSwitchProfile
		{
			get
			{
				return this._ECDSwitchProfile.Entity;
			}
			set
			{
				// Assigning null clears the reference but leaves _SwitchProfileId at its old
				// value.
				if ((this._ECDSwitchProfile.Entity != value))
				{
					this.SendPropertyChanging();
					this._ECDSwitchProfile.Entity = value;
					if ((value != null))
					{
						// The key is written to the field directly, because the SwitchProfileId
						// setter would throw now that the reference holds a value.
						this._SwitchProfileId = value.SwitchProfileId;
					}
					this.SendPropertyChanged("ECDSwitchProfile");
				}
			}
		}

        #endregion

		#region INotifyPropertyChanging and PropertyChanged
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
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
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region IData
		public bool IsInDatabase 
		{
			get 
			{
				// A new object has an id of 0, so it counts as not stored until an insert syncs
				// back a positive identity.
				return this.SwitchProfileTargetId > 0;
			}
		}

        public int TargetType
        {
            get
            {
                // Recomputed from _Target on every read. The setter compares against _Target, and
                // until the first read or write of the cached field the setter always applies.
                _TargetType = DaliTargetHelper.ExtractTargetType(_Target);
                return _TargetType.Value;
            }
            set
            {
                // The value is skipped only when the cache is set and the type decoded from
                // _Target already equals it. For example, setting 3 on a fresh object applies even
                // if Target already decodes to 3.
                if (!(_TargetType.HasValue && DaliTargetHelper.ExtractTargetType(_Target) == value))
                {
                    _TargetType = value;
                    // The new Target is computed from the type alone, so no part of the previous
                    // Target is passed in.
                    this.Target = DaliTargetHelper.GetDefaultTarget(_TargetType.Value);
                    this.SendPropertyChanged("TargetType");
                }
            }
        }

        public int TargetAddress
        {
            get
            {
                _TargetAddress = DaliTargetHelper.ExtractTargetAddress(_Target);
                return _TargetAddress.Value;
            }
            set
            {
                if (!(_TargetAddress.HasValue && DaliTargetHelper.ExtractTargetAddress(_Target) == value))
                {
                    _TargetAddress = value;
                    // The current _Target is passed along with the new address, unlike the
                    // TargetType setter, which builds Target from the type only.
                    this.Target = DaliTargetHelper.StoreTargetAddress(_Target, _TargetAddress.Value);
                    this.SendPropertyChanged("TargetAddress");
                }
            }
        }

        private void OnTargetChanged()
        {
            SendPropertyChanged("TargetType");
            SendPropertyChanged("TargetAddress");
        }

		/// <summary>
		/// The method always returns true, and failures from SubmitChanges propagate as exceptions.
		/// </summary>
		public bool Save() 
		{
            using (ConnectionManager m = ConnectionManager.GetManager())
            {
                using (DALIBuildings db = m.GetDataContext())
                {
                    if (!this.IsInDatabase)
                        db.ECDSwitchProfileTarget.InsertOnSubmit(this);
                    else
                    {
                        // The parent reference is dropped so that the fresh context attaches only
                        // this row. Attach(this, true) then marks it modified for the update.
                        this._ECDSwitchProfile = default(EntityRef<ECDSwitchProfile>);
                        db.ECDSwitchProfileTarget.Attach(this, true);
                    }

                    db.SubmitChanges();
                }
            }

			return true;
		}

		public bool Delete() 
		{
            using (ConnectionManager m = ConnectionManager.GetManager())
            {
                using (DALIBuildings db = m.GetDataContext())
                {
                    // If no row has this id, an empty sequence is deleted, nothing changes, and
                    // the method still returns true.
                    var datalist = from p in db.ECDSwitchProfileTarget
                                   where p.SwitchProfileTargetId == this.SwitchProfileTargetId
                                   select p;

                    db.ECDSwitchProfileTarget.DeleteAllOnSubmit(datalist);
                    db.SubmitChanges();
                }
            }
            
			return true;
		}
		#endregion
	}
}
