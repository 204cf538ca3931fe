/*
 * Maps the link table between points and switches; its rules match those of DeviceSensor, with
 * SwitchId in place of SensorId. The key pair is the whole row and neither part is generated.
 * IsInDatabase queries the table for that pair, Save inserts only when that query finds no row,
 * and Delete removes whatever rows match. Every call opens and disposes its own ConnectionManager
 * and DataContext, so nothing carries over from one call to the next.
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
	/// Link of a Point (DeviceId = Point.PointId) to one of its ECDSwitch rows (SwitchId). Deleted with the
	/// switch (ECDSwitch.Delete).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.DeviceSwitch")]
	public partial class DeviceSwitch : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DeviceId;

		private int _SwitchId;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnDeviceIdChanging(int value);
		partial void OnDeviceIdChanged();
		partial void OnSwitchIdChanging(int value);
		partial void OnSwitchIdChanged();
		#endregion

		public DeviceSwitch()
		{
			OnCreated();
		}

		/// <summary>
		/// First half of the key. Set both IDs before calling Save or Delete, because both methods
		/// read them directly.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int SwitchId
		{
			get
			{
				return this._SwitchId;
			}
			set
			{
				if ((this._SwitchId != value))
				{
					this.OnSwitchIdChanging(value);
					this.SendPropertyChanging();
					this._SwitchId = value;
					this.SendPropertyChanged("SwitchId");
					this.OnSwitchIdChanged();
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
		/// Returns <c>true</c> if a row with this key (DeviceId, SwitchId) exists. The key is not generated, so
		/// the table is asked.
		/// </summary>
		public bool IsInDatabase
		{
			get
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.DeviceSwitch.Any(l => l.DeviceId == DeviceId && l.SwitchId == SwitchId);
			}
		}

		/// <summary>
		/// Inserts the link. Both columns form the key, so a stored link has nothing to update.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			// A link that is already stored is left as it is, and the method reports success
			// anyway.
			if (!IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						db.DeviceSwitch.InsertOnSubmit(this);
						// The insert goes to the database here. If the DeviceSwitch table rejects
						// the row, the exception from SubmitChanges propagates out of Save.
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
					// Matches rows by both IDs; a pair that was never stored produces an empty
					// delete and a true result.
					var queriedItems = (from l in db.DeviceSwitch where l.DeviceId == DeviceId && l.SwitchId == SwitchId select l);
					db.DeviceSwitch.DeleteAllOnSubmit<DeviceSwitch>(queriedItems);
					// Both Save and Delete return true on every path that completes; a failure in
					// SubmitChanges escapes as an exception.
					db.SubmitChanges();
				}
			}

			return true;
		}
	}
}
