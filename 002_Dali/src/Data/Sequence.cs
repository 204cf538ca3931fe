namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// A sequence of a controller (SEQ01 to SEQ32); Steps holds its encoded steps.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Sequence")]
	public partial class Sequence : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData, Common.IIdentifiable
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SequenceId;

		private int _SiteId;

		private int _ControllerId;

		private int _Id;

		private string _Code;

		private string _Description;

		private bool _Enabled;

		private string _Steps;

		/// <summary>
		/// The association stays unloaded until it is read through a tracking context or assigned.
		/// </summary>
		private EntityRef<ControllerInfo> _ControllerInfo;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSequenceIdChanging(int value);
		partial void OnSequenceIdChanged();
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
		partial void OnStepsChanging(string value);
		partial void OnStepsChanged();
		#endregion

		public Sequence()
		{
			this._ControllerInfo = default(EntityRef<ControllerInfo>);
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SequenceId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int SequenceId
		{
			get
			{
				return this._SequenceId;
			}
			set
			{
				if ((this._SequenceId != value))
				{
					this.OnSequenceIdChanging(value);
					this.SendPropertyChanging();
					this._SequenceId = value;
					this.SendPropertyChanged("SequenceId");
					this.OnSequenceIdChanged();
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
					// Once ControllerInfo is loaded or assigned, the key columns are frozen so
					// they cannot disagree with the linked entity. Set SiteId before reading or
					// assigning ControllerInfo, as CreateNew does.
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
					// The same rule as for SiteId applies, because ControllerId is the second half
					// of the composite key.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Steps", DbType="NVarChar(MAX)", UpdateCheck=UpdateCheck.Never)]
		public string Steps
		{
			get
			{
				return this._Steps;
			}
			set
			{
				if ((this._Steps != value))
				{
					this.OnStepsChanging(value);
					this.SendPropertyChanging();
					this._Steps = value;
					this.SendPropertyChanged("Steps");
					this.OnStepsChanged();
				}
			}
		}

		/// <summary>
		/// The link matches on both SiteId and ControllerId, so a controller is identified only
		/// within its site.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ControllerInfo_Sequence", Storage="_ControllerInfo", ThisKey="SiteId,ControllerId", OtherKey="SiteId,ControllerId", IsForeignKey=true)]
		public ControllerInfo ControllerInfo
		{
			get
			{
				return this._ControllerInfo.Entity;
			}
			set
			{
				// This setter replaces only the linked entity and raises the events. SiteId and
				// ControllerId are not touched here.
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
		/// Returns <c>true</c> if this <see cref="Sequence"/> instance has been persisted to the database.
		/// </summary>
		public bool IsInDatabase { get { return SequenceId > 0; } }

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
					if (!IsInDatabase)
					{ // this is new entity
						db.Sequence.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						// Attach rejects an entity whose association still carries state from the
						// context it was loaded in. Resetting the link to unloaded lets the fresh
						// context accept it. After Save, ControllerInfo reads as null on this
						// instance.
						this._ControllerInfo = default(EntityRef<ControllerInfo>); // detach link.
						db.Sequence.Attach(this, true);
					}
					// Any database error propagates from here as an exception. The return value
					// never reports it.
					db.SubmitChanges();
				}
			}

			return true;
		}

		public bool Delete()
		{
			if (IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						// The row is matched on SequenceId only. If no row matches, nothing is
						// deleted.
						var queriedItems = (from p in db.Sequence where p.SequenceId == SequenceId select p);
						db.Sequence.DeleteAllOnSubmit<Sequence>(queriedItems);
						db.SubmitChanges();
					}
				}
			}

			return true;
		}

		/// <summary>
		/// This <see cref="Sequence"/> instance identification id.
		/// </summary>
		public string IdentificationId { get { return string.Format("SITE:{0}/CTRL:{1}/{2}", SiteId, ControllerId, Code); } }

		/// <summary>
		/// The number of steps of a sequence.
		/// </summary>
		public const int StepCount = 8;

		/// <summary>
		/// The steps decoded from <see cref="Steps"/>; setting them encodes them back.
		/// </summary>
		public IList<CommandStep> CommandSteps
		{
			// Steps is decoded on every read. Edits to the returned list reach Steps only when a
			// list is assigned back through the setter, which re-encodes it with StepCount.
			get { return CommandStep.Decode(Steps, StepCount); }
			set { Steps = CommandStep.Encode(value, StepCount); }
		}

		/// <summary>
		/// The code of the sequence number: SEQ01.
		/// </summary>
		public static string GenerateCode(int id)
		{
			// The number is padded to two digits. 1 gives "SEQ01", 32 gives "SEQ32", and 100 gives
			// "SEQ100", which still fits the NVarChar(10) Code column.
			return string.Format("SEQ{0:00}", id);
		}

		/// <summary>
		/// Returns a new, unsaved sequence of the controller with the sequence number given.
		/// </summary>
		public static Sequence CreateNew(int siteId, int controllerId, int id)
		{
			// SequenceId stays 0, so Save inserts the result. The keys are set while
			// ControllerInfo is unloaded, so the key setters do not throw. Steps starts as an
			// empty string rather than null.
			return new Sequence { SiteId = siteId, ControllerId = controllerId, Id = id, Code = GenerateCode(id), Enabled = true, Steps = string.Empty };
		}

		public static IList<Sequence> GetSequences(int siteId, int controllerId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Sequence.Where(s => s.SiteId == siteId && s.ControllerId == controllerId).OrderBy(s => s.Id).ToList();
		}

		public static IList<Sequence> FindByController(int controllerId)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Sequence.Where(s => s.ControllerId == controllerId).OrderBy(s => s.Id).ToList();
		}

		/// <summary>
		/// Returns the sequence with this number on the controller, or <c>null</c>.
		/// </summary>
		public static Sequence FindByID(int controllerId, int id)
		{
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.Sequence.FirstOrDefault(s => s.ControllerId == controllerId && s.Id == id);
		}
	}
}
