/*
 * Maps the lookup table that gives each device type number a description. The number is the key
 * and is not generated by the database. Two static reads, each on its own short-lived context,
 * serve callers: FindAll returns every row in order of type number, and FindDescriptionByDeviceId
 * returns a single description. Device.GetDeviceTypeDescription runs the same lookup but falls
 * back to DeviceModelHelper when the row or its description is missing.
 */
namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The description of a device type, shared by all controllers.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.DeviceType")]
	public partial class DeviceType : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DeviceTypeId;

		private string _Description;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnDeviceTypeIdChanging(int value);
		partial void OnDeviceTypeIdChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		#endregion

		public DeviceType()
		{
			OnCreated();
		}

		/// <summary>
		/// The key is supplied by the code, not generated, so the type number itself identifies the
		/// row.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceTypeId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int DeviceTypeId
		{
			get
			{
				return this._DeviceTypeId;
			}
			set
			{
				if ((this._DeviceTypeId != value))
				{
					this.OnDeviceTypeIdChanging(value);
					this.SendPropertyChanging();
					this._DeviceTypeId = value;
					this.SendPropertyChanged("DeviceTypeId");
					this.OnDeviceTypeIdChanged();
				}
			}
		}

		/// <summary>
		/// Nullable column. FindDescriptionByDeviceId turns a null here into an empty string.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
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
					this.OnDescriptionChanging(value);
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
					this.OnDescriptionChanged();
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

		public static IList<DeviceType> FindAll()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.DeviceType.OrderBy(d => d.DeviceTypeId).ToList();
		}

		/// <summary>
		/// Returns the description of the device type, or an empty string when it is unknown.
		/// </summary>
		public static string FindDescriptionByDeviceId(int deviceTypeId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.DeviceType.Where(d => d.DeviceTypeId == deviceTypeId).Select(d => d.Description).FirstOrDefault() ?? string.Empty;
		}
	}
}
