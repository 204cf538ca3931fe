/*
 * Maps rows of dbo.ActionList, each keyed by a database-generated ActionListId and tied to its
 * ControllerInfo through the pair SiteId and ControllerId. Save inserts a row whose ActionListId
 * is still 0 and updates it otherwise; the identity read back on insert makes the next Save an
 * update. Steps converts between the Actions text and CommandStep objects through
 * CommandStep.Decode and Encode, and sets Length at the same time. FindById, Save and Delete each
 * open their own context through ConnectionManager.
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
	/// A command list of a controller (LST01 to LST20); Actions holds its encoded steps.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ActionList")]
	public partial class ActionList : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.IIdentifiable
	{
		/// <summary>
		/// One instance is shared by every PropertyChanging event, and its empty name points to no
		/// single property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _ActionListId;

		private int _SiteId;

		private int _ControllerId;

		private int _Id;

		private string _Code;

		private string _Description;

		private bool _Enabled;

		private short _Flags;

		private short _Length;

		private string _Actions;

		/// <summary>
		/// Holds the related controller, and while it has a loaded or assigned value, the SiteId
		/// and ControllerId setters throw.
		/// </summary>
		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnActionListIdChanging(int value);
		partial void OnActionListIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnIdChanging(int value);
		partial void OnIdChanged();
		partial void OnCodeChanging(string value);
		partial void OnCodeChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnFlagsChanging(short value);
		partial void OnFlagsChanged();
		partial void OnLengthChanging(short value);
		partial void OnLengthChanged();
		partial void OnActionsChanging(string value);
		partial void OnActionsChanged();
		#endregion

		public ActionList()
		{
			// Starts with no controller loaded or assigned, so the key setters accept values until
			// a controller is set or loaded.
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		/// <summary>
		/// AutoSync.OnInsert copies the identity the database assigns into ActionListId after the
		/// insert; until then it stays 0, which IsInDatabase reads as a new list.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ActionListId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int ActionListId
		{
			get
			{
				return this._ActionListId;
			}
			set
			{
				// An equal value raises nothing. Otherwise the order is the partial hook, then
				// PropertyChanging so a tracking context records the old state, then the write,
				// then PropertyChanged, then the partial hook.
				if ((this._ActionListId != value))
				{
					this.OnActionListIdChanging(value);
					this.SendPropertyChanging();
					this._ActionListId = value;
					this.SendPropertyChanged("ActionListId");
					this.OnActionListIdChanged();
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
					// Changing a key column while ControllerInfo is loaded or assigned would leave
					// the key and the referenced controller disagreeing, so the set is refused.
					// Set the ids before the reference is loaded or assigned.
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

		/// <summary>
		/// Id is the list number within its controller that FindById matches; it is separate from
		/// the ActionListId key.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}

		/// <summary>
		/// Code holds up to 10 characters and forms the last part of IdentificationId.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Code", DbType="NVarChar(10)", UpdateCheck=UpdateCheck.Never)]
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
					this.OnCodeChanging(value);
					this.SendPropertyChanging();
					this._Code = value;
					this.SendPropertyChanged("Code");
					this.OnCodeChanged();
				}
			}
		}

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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Enabled", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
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

		/// <summary>
		/// Flags holds ActionListFlags bits such as FirstCommand.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Flags", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Flags
		{
			get
			{
				return this._Flags;
			}
			set
			{
				if ((this._Flags != value))
				{
					this.OnFlagsChanging(value);
					this.SendPropertyChanging();
					this._Flags = value;
					this.SendPropertyChanged("Flags");
					this.OnFlagsChanged();
				}
			}
		}

		/// <summary>
		/// Length is written by the Steps setter as the highest enabled step number, from 0 to
		/// StepCount.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Length", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Length
		{
			get
			{
				return this._Length;
			}
			set
			{
				if ((this._Length != value))
				{
					this.OnLengthChanging(value);
					this.SendPropertyChanging();
					this._Length = value;
					this.SendPropertyChanged("Length");
					this.OnLengthChanged();
				}
			}
		}

		/// <summary>
		/// Steps writes StepCount steps of 8 hex characters each here, 160 characters in all.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Actions", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string Actions
		{
			get
			{
				return this._Actions;
			}
			set
			{
				if ((this._Actions != value))
				{
					this.OnActionsChanging(value);
					this.SendPropertyChanging();
					this._Actions = value;
					this.SendPropertyChanged("Actions");
					this.OnActionsChanged();
				}
			}
		}

		/// <summary>
		/// The join uses both SiteId and ControllerId, so a list belongs to one controller of one
		/// site.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_ActionList", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				// Setting the reference replaces only the entity and raises the change events;
				// SiteId and ControllerId keep their values.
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
		/// Returns <c>true</c> if this <see cref="ActionList"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return ActionListId > 0; } }

		/// <summary>
		/// Saves the changes to entity instance inside the specific record in the database.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					// A zero ActionListId means no identity has been assigned yet, so the row is
					// inserted.
					if (!IsInDatabase)
					{ // this is new entity
						db.ActionList.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Resetting the reference drops any controller loaded with this entity, so
						// Attach takes only this row into the new context. It also clears
						// HasLoadedOrAssignedValue, after which the key setters no longer throw.
						this._ControllerInfo = default(EntityRef<ControllerInfo>); // detach link.
						// Attaching as modified is allowed because every column has
						// UpdateCheck.Never, so SubmitChanges updates the columns without
						// comparing stored values.
						db.ActionList.Attach(this, true);
					}
					db.SubmitChanges();
				}
			}

			// True is returned whenever SubmitChanges does not throw, and failures come out as
			// exceptions.
			return true;
		}

		public bool Delete()
		{
			// A list never saved has nothing to remove, and the method still returns true.
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// The query selects by key instead of attaching this instance, and with no
						// matching row nothing is deleted.
						var queriedItems = (from p in db.ActionList where p.ActionListId == ActionListId select p);
						db.ActionList.DeleteAllOnSubmit<ActionList>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// This <see cref="ActionList"/> instance identification id.
		/// </summary>
		public string IdentificationId { get { return string.Format("SITE:{0}/CTRL:{1}/{2}", SiteId, ControllerId, Code); } }

		/// <summary>
		/// The number of steps of a command list.
		/// </summary>
		public const int StepCount = 20;

		/// <summary>
		/// The steps decoded from <see cref="Actions"/>; setting them encodes them back and sets
		/// <see cref="Length"/>, the number of steps the controller runs, to the last enabled one.
		/// </summary>
		public IList<CommandStep> Steps
		{
			// Each read decodes into new objects, so editing a returned step leaves Actions
			// unchanged until the list is assigned back.
			get { return CommandStep.Decode(Actions, StepCount); }
			set
			{
				// Encode writes exactly StepCount steps, padding with empty ones and dropping any
				// past StepCount.
				Actions = CommandStep.Encode(value, StepCount);
				// Each enabled step maps to its 1-based number and each disabled one to 0, then
				// the maximum is taken. For example, enabled steps at indexes 0 and 4 give 1, 0,
				// 0, 0, 5, so Length is 5. A null or empty list gives 0.
				Length = (short)(value == null ? 0 : value.Take(StepCount).Select((step, i) => step.IsEnabled ? i + 1 : 0).DefaultIfEmpty(0).Max());
			}
		}

		/// <summary>
		/// Returns the list with this number on the controller, or <c>null</c>.
		/// </summary>
		public static ActionList FindById(int siteId, int controllerId, byte id)
		{
			// FirstOrDefault runs inside the open context and gives null when no row matches; the
			// byte id widens to int for the comparison.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ActionList.FirstOrDefault(l => l.SiteId == siteId && l.ControllerId == controllerId && l.Id == id);
		}
	}

	/// <summary>
	/// The flags of a command list (ActionList.Flags), sent with it to the controller. The value
	/// is stated nowhere in the code.
	/// </summary>
	public enum ActionListFlags
	{
		/// <summary>
		/// Bit 0 of ActionList.Flags.
		/// </summary>
		FirstCommand = 1
	}
}
