/*
 * Reads rows of the point table through a narrow entity. It carries the key, site and controller
 * columns and two associations: the GroupDevice rows that share its point ID, and the
 * ControllerInfo matched on site and controller together. The constructor builds the GroupDevice
 * set with attach and detach callbacks, so adding a row to the set, or removing one, also sets or
 * clears that row's back reference. Once the controller reference is loaded or assigned, the site
 * and controller setters refuse to change. The static GetDeviceTypeDescription turns a model
 * number into text, first from the DeviceType table and then from DeviceModelHelper.
 */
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
	/// A second, narrow mapping of dbo.Point: column PointId as DeviceId, with the point's controller.
	/// It exists for GroupDevice.Device (GroupDevice.DeviceId holds a PointId), whose setter keeps
	/// Device.GroupDevice in step. Nothing inserts or updates through this class; use Point for that.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Point")]
	public partial class Device : INotifyPropertyChanging, INotifyPropertyChanged
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _DeviceId;

		private int _SiteId;

		private int _ControllerId;

		private EntitySet<GroupDevice> _GroupDevice;

		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnDeviceIdChanging(int value);
		partial void OnDeviceIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		#endregion

		public Device()
		{
			// The two callbacks run when a GroupDevice enters or leaves this set. Without them,
			// rows added to the set would keep a Device reference that does not point back to this
			// device.
			this._GroupDevice = new EntitySet<GroupDevice>(new Action<GroupDevice>(this.attach_GroupDevice), new Action<GroupDevice>(this.detach_GroupDevice));
			// A default EntityRef has no loaded or assigned value. Until that changes, SiteId and
			// ControllerId can be set freely.
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		/// <summary>
		/// The database column is PointId, exposed here as DeviceId. IsDbGenerated with
		/// AutoSync.OnInsert means the value comes from the identity column and is read back after
		/// an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="PointId", Storage="_DeviceId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
					// Once the reference holds a ControllerInfo, SiteId has to keep matching that
					// controller's key. A direct change is rejected with
					// ForeignKeyReferenceAlreadyHasValueException, so the column and the reference
					// cannot disagree.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ControllerId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
					// Same guard as for SiteId, because ControllerId is the second part of the
					// same two-column foreign key.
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

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Device_GroupDevice", Storage="_GroupDevice", ThisKey="DeviceId", OtherKey="DeviceId")]
		public EntitySet<GroupDevice> GroupDevice
		{
			get
			{
				return this._GroupDevice;
			}
			set
			{
				this._GroupDevice.Assign(value);
			}
		}

		/// <summary>
		/// The foreign key has two columns: a controller is found by SiteId and ControllerId
		/// together, so equal controller IDs on different sites refer to different controllers.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_Device", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				// Only the reference is replaced here; SiteId and ControllerId keep their current
				// values.
				ControllerInfo previousValue = this._ControllerInfo.Entity;
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._ControllerInfo.Entity = value;
					this.SendPropertyChanged("ControllerInfo");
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
		/// Raises PropertyChanging on this device first, so the tracker records the change, and
		/// then points the added row back at this device.
		/// </summary>
		private void attach_GroupDevice(GroupDevice entity)
		{
			this.SendPropertyChanging();
			entity.Device = this;
		}

		/// <summary>
		/// Counterpart of attach_GroupDevice: clears the back reference of the row that was removed
		/// from the set.
		/// </summary>
		private void detach_GroupDevice(GroupDevice entity)
		{
			this.SendPropertyChanging();
			entity.Device = null;
		}

		/// <summary>
		/// The description of a DALI device type (the values 0 to 10 of <see cref="DeviceModel"/>) from
		/// the DeviceType table, as PointDevice.Type reads it; when the table has no row for it, the
		/// model's name (<see cref="DeviceModelHelper.GetDescription"/>).
		/// </summary>
		/// <param name="model">The device model, as a number.</param>
		/// <returns></returns>
		public static string GetDeviceTypeDescription(int model)
		{
			// Example: for model 3, a DeviceType row with a non-empty description returns that
			// text. If the row is missing or its description is empty, the model is within 0 to
			// 255, so the helper's description for model 3 is returned. For model 300 with no row,
			// the range check fails and the result is an empty string.
			string description;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				description = db.DeviceType.Where(dt => dt.DeviceTypeId == model).Select(dt => dt.Description).FirstOrDefault();

			// A null or empty Description counts the same as a missing row. The range check
			// ensures that only values from 0 to 255 are cast to DeviceModel.
			if (string.IsNullOrEmpty(description) && model >= byte.MinValue && model <= byte.MaxValue)
			{
				description = DeviceModelHelper.GetDescription((DeviceModel)model);
			}
			// Whether the query returned null or the helper was skipped, the caller gets an empty
			// string, never null.
			return description ?? string.Empty;
		}
	}
}
