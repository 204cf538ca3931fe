/*
 * Maps the link table between points and sensors, keyed on both columns, and handles its own
 * persistence. IsInDatabase asks the table whether the key pair exists, Save inserts a row only
 * when that check finds nothing, and Delete removes the rows that match the same pair. Each of
 * these calls opens its own ConnectionManager and DataContext and disposes both before returning.
 * As a result, Save on a new link reaches the database twice: once for the check and once for the
 * insert.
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
	/// Link of a Point (DeviceId = Point.PointId) to one of its ECDSensor rows (SensorId). Deleted with the
	/// sensor (ECDSensor.Delete).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.DeviceSensor")]
	public partial class DeviceSensor : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DeviceId;

		private int _SensorId;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnDeviceIdChanging(int value);
		partial void OnDeviceIdChanged();
		partial void OnSensorIdChanging(int value);
		partial void OnSensorIdChanged();
		#endregion

		public DeviceSensor()
		{
			OnCreated();
		}

		/// <summary>
		/// Part of the composite key. It is not generated, so it must be set before Save, and Save,
		/// IsInDatabase and Delete all use it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DeviceId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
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
					this.OnDeviceIdChanging(value);
					this.SendPropertyChanging();
					this._DeviceId = value;
					this.SendPropertyChanged("DeviceId");
					this.OnDeviceIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SensorId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int SensorId
		{
			get
			{
				return this._SensorId;
			}
			set
			{
				if ((this._SensorId != value))
				{
					this.OnSensorIdChanging(value);
					this.SendPropertyChanging();
					this._SensorId = value;
					this.SendPropertyChanged("SensorId");
					this.OnSensorIdChanged();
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
		/// Returns <c>true</c> if a row with this key (DeviceId, SensorId) exists. The key is not generated, so
		/// the table is asked.
		/// </summary>
		public bool IsInDatabase
		{
			get
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.DeviceSensor.Any(l => l.DeviceId == DeviceId && l.SensorId == SensorId);
			}
		}

		/// <summary>
		/// Inserts the link. Both columns form the key, so a stored link has nothing to update.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			// For a link that is already stored, Save writes nothing and still returns true.
			if (!IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						db.DeviceSensor.InsertOnSubmit(this);
						// Both Save and Delete return true on every path that completes; a failure
						// in SubmitChanges escapes as an exception.
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		public bool Delete()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// Selects by the key pair. When no row matches, the delete list is empty,
					// SubmitChanges writes nothing, and the method still returns true.
					var queriedItems = (from l in db.DeviceSensor where l.DeviceId == DeviceId && l.SensorId == SensorId select l);
					db.DeviceSensor.DeleteAllOnSubmit<DeviceSensor>(queriedItems);
					db.SubmitChanges();
				}
			}

			return true;
		}
	}
}
