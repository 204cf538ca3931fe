namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;
	using Dali.Common;

	/// <summary>
	/// A site-level zone: a named set of groups from any controllers of one site. The groups are
	/// linked through CustomZoneGroup; List holds the zone's controllers (BuildingHelper.FormatControllerList).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CustomZone")]
	public partial class CustomZone : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _ID;

		private System.Nullable<int> _SiteID;

		private string _Name;

		private string _List;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnIDChanging(int value);
		partial void OnIDChanged();
		partial void OnSiteIDChanging(System.Nullable<int> value);
		partial void OnSiteIDChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnListChanging(string value);
		partial void OnListChanged();
		#endregion

		public CustomZone()
		{
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				if ((this._ID != value))
				{
					this.OnIDChanging(value);
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
					this.OnIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteID", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> SiteID
		{
			get
			{
				return this._SiteID;
			}
			set
			{
				if ((this._SiteID != value))
				{
					this.OnSiteIDChanging(value);
					this.SendPropertyChanging();
					this._SiteID = value;
					this.SendPropertyChanged("SiteID");
					this.OnSiteIDChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_List", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string List
		{
			get
			{
				return this._List;
			}
			set
			{
				if ((this._List != value))
				{
					this.OnListChanging(value);
					this.SendPropertyChanging();
					this._List = value;
					this.SendPropertyChanged("List");
					this.OnListChanged();
				}
			}
		}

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

		/// <summary>
		/// Returns <c>true</c> if this <see cref="CustomZone"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return ID > 0; } }

		/// <summary>
		/// The groups included in this zone, as a collection whose additions and removals are written
		/// to CustomZoneGroup by <see cref="ChildCollection{P,C}.Sync"/>. A new collection is built on
		/// every read, like the child collections of <see cref="Group"/>. A zone that is not saved yet
		/// has no groups; Sync reads the zone's ID only when it runs, so a zone saved in between gets
		/// its links written with its new ID.
		/// </summary>
		public ChildCollection<CustomZone, Group> GroupsIncluded
		{
			get
			{
				IList<Group> groups = IsInDatabase ? Group.FindByCustomZone(ID, true) : new System.Collections.Generic.List<Group>();
				return ChildCollection<CustomZone, Group>.Create(this, groups);
			}
		}

		/// <summary>
		/// Returns the custom zones of the specified site, ordered by name (the tree inserts new zones
		/// in name order, so its children have to start sorted).
		/// </summary>
		/// <param name="siteId"></param>
		/// <returns></returns>
		public static IList<CustomZone> FindBySite(int siteId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.CustomZone.Where(cz => cz.SiteID == siteId).OrderBy(cz => cz.Name).ToList();
		}

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database. A new zone
		/// gets its ID when the row is inserted.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					if (!IsInDatabase)
					{ // this is new entity
						db.CustomZone.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						db.CustomZone.Attach(this, true);
					}
					db.SubmitChanges();
				}
			}

			return true;
		}

		/// <summary>
		/// Deletes the zone and its links to groups; the groups themselves stay.
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						var links = (from czg in db.CustomZoneGroup where czg.CustomZoneId == ID select czg);
						db.CustomZoneGroup.DeleteAllOnSubmit<CustomZoneGroup>(links);
						var queriedItems = (from cz in db.CustomZone where cz.ID == ID select cz);
						db.CustomZone.DeleteAllOnSubmit<CustomZone>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}
	}
}
