namespace Dali.Data
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// One of the four profiles of a controller input (ProfileId 1 to 4). Param1 to Param4 each pack one
	/// action (InputProfileAction1 to 4); Param5 to Param8 hold the input type's other values, such as
	/// the long press and repeat durations in Param6 and Param7.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.InputProfile")]
	public partial class InputProfile : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _InputId;

		private int _ProfileId;

		private bool _Enabled;

		private short _InputType;

		private double _Param1;

		private double _Param2;

		private double _Param3;

		private double _Param4;

		private double _Param5;

		private double _Param6;

		private double _Param7;

		private double _Param8;

		private EntityRef<Input> _Input;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnInputIdChanging(int value);
		partial void OnInputIdChanged();
		partial void OnProfileIdChanging(int value);
		partial void OnProfileIdChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnInputTypeChanging(short value);
		partial void OnInputTypeChanged();
		partial void OnParam1Changing(double value);
		partial void OnParam1Changed();
		partial void OnParam2Changing(double value);
		partial void OnParam2Changed();
		partial void OnParam3Changing(double value);
		partial void OnParam3Changed();
		partial void OnParam4Changing(double value);
		partial void OnParam4Changed();
		partial void OnParam5Changing(double value);
		partial void OnParam5Changed();
		partial void OnParam6Changing(double value);
		partial void OnParam6Changed();
		partial void OnParam7Changing(double value);
		partial void OnParam7Changed();
		partial void OnParam8Changing(double value);
		partial void OnParam8Changed();
		#endregion

		public InputProfile()
		{
			this._Input = default(EntityRef<Input>);
			OnCreated();
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int InputId
		{
			get
			{
				return this._InputId;
			}
			set
			{
				if ((this._InputId != value))
				{
					if (this._Input.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnInputIdChanging(value);
					this.SendPropertyChanging();
					this._InputId = value;
					this.SendPropertyChanged("InputId");
					this.OnInputIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProfileId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int ProfileId
		{
			get
			{
				return this._ProfileId;
			}
			set
			{
				if ((this._ProfileId != value))
				{
					this.OnProfileIdChanging(value);
					this.SendPropertyChanging();
					this._ProfileId = value;
					this.SendPropertyChanged("ProfileId");
					this.OnProfileIdChanged();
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputType", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short InputType
		{
			get
			{
				return this._InputType;
			}
			set
			{
				if ((this._InputType != value))
				{
					this.OnInputTypeChanging(value);
					this.SendPropertyChanging();
					this._InputType = value;
					this.SendPropertyChanged("InputType");
					this.OnInputTypeChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param1", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param1
		{
			get
			{
				return this._Param1;
			}
			set
			{
				if ((this._Param1 != value))
				{
					this.OnParam1Changing(value);
					this.SendPropertyChanging();
					this._Param1 = value;
					this.SendPropertyChanged("Param1");
					this.OnParam1Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param2", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param2
		{
			get
			{
				return this._Param2;
			}
			set
			{
				if ((this._Param2 != value))
				{
					this.OnParam2Changing(value);
					this.SendPropertyChanging();
					this._Param2 = value;
					this.SendPropertyChanged("Param2");
					this.OnParam2Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param3", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param3
		{
			get
			{
				return this._Param3;
			}
			set
			{
				if ((this._Param3 != value))
				{
					this.OnParam3Changing(value);
					this.SendPropertyChanging();
					this._Param3 = value;
					this.SendPropertyChanged("Param3");
					this.OnParam3Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param4", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param4
		{
			get
			{
				return this._Param4;
			}
			set
			{
				if ((this._Param4 != value))
				{
					this.OnParam4Changing(value);
					this.SendPropertyChanging();
					this._Param4 = value;
					this.SendPropertyChanged("Param4");
					this.OnParam4Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param5", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param5
		{
			get
			{
				return this._Param5;
			}
			set
			{
				if ((this._Param5 != value))
				{
					this.OnParam5Changing(value);
					this.SendPropertyChanging();
					this._Param5 = value;
					this.SendPropertyChanged("Param5");
					this.OnParam5Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param6", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param6
		{
			get
			{
				return this._Param6;
			}
			set
			{
				if ((this._Param6 != value))
				{
					this.OnParam6Changing(value);
					this.SendPropertyChanging();
					this._Param6 = value;
					this.SendPropertyChanged("Param6");
					this.OnParam6Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param7", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param7
		{
			get
			{
				return this._Param7;
			}
			set
			{
				if ((this._Param7 != value))
				{
					this.OnParam7Changing(value);
					this.SendPropertyChanging();
					this._Param7 = value;
					this.SendPropertyChanged("Param7");
					this.OnParam7Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param8", DbType="Float NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public double Param8
		{
			get
			{
				return this._Param8;
			}
			set
			{
				if ((this._Param8 != value))
				{
					this.OnParam8Changing(value);
					this.SendPropertyChanging();
					this._Param8 = value;
					this.SendPropertyChanged("Param8");
					this.OnParam8Changed();
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Input_InputProfile", Storage="_Input", ThisKey="InputId", OtherKey="InputId", IsForeignKey=true)]
		public Input Input
		{
			get
			{
				return this._Input.Entity;
			}
			set
			{
				Input previousValue = this._Input.Entity;
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this._Input.Entity = value;
					this.SendPropertyChanged("Input");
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

		private InputProfileAction _InputProfileAction1;

		private InputProfileAction _InputProfileAction2;

		private InputProfileAction _InputProfileAction3;

		private InputProfileAction _InputProfileAction4;

		private Input _ParentInput;

		/// <summary>
		/// Returns <c>true</c> if a row with this profile's key (InputId, ProfileId) exists. The key is
		/// not generated, so the table is asked.
		/// </summary>
		public bool IsInDatabase
		{
			get
			{
				if (InputId <= 0)
				{
					return false;
				}

				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.InputProfile.Any(ip => ip.InputId == InputId && ip.ProfileId == ProfileId);
			}
		}

		/// <summary>
		/// The input this profile belongs to, read from the database once per InputId.
		/// </summary>
		public Input ParentInput
		{
			get
			{
				if (_ParentInput == null || _ParentInput.InputId != InputId)
				{
					_ParentInput = Input.FindByInputId(InputId);
				}
				return _ParentInput;
			}
		}

		/// <summary>
		/// The names of the input types (the InputType table, imported with a controller's
		/// database), in the order of their numbers: <see cref="InputType"/> is a position in it.
		/// </summary>
		public static IList<string> ProfileTypes
		{
			get { return Data.InputType.FindAll().Select(t => t.Description).ToList(); }
		}

		/// <summary>
		/// The name of this profile's input type, or an empty text when the type is not known.
		/// </summary>
		public string InputProfileType
		{
			get
			{
				IList<string> types = ProfileTypes;
				return InputType >= 0 && InputType < types.Count ? types[InputType] : string.Empty;
			}
		}

		/// <summary>
		/// The first action, unpacked from <see cref="Param1"/>. The same instance is returned on every
		/// read; a change to it is packed back into Param1 at once (so the profile raises its own
		/// change), and a new Param1 is unpacked into it.
		/// </summary>
		public InputProfileAction InputProfileAction1
		{
			get { return _InputProfileAction1 ?? (_InputProfileAction1 = CreateInputProfileAction(1)); }
		}

		/// <summary>
		/// The second action, over <see cref="Param2"/> (see <see cref="InputProfileAction1"/>).
		/// </summary>
		public InputProfileAction InputProfileAction2
		{
			get { return _InputProfileAction2 ?? (_InputProfileAction2 = CreateInputProfileAction(2)); }
		}

		/// <summary>
		/// The third action, over <see cref="Param3"/> (see <see cref="InputProfileAction1"/>).
		/// </summary>
		public InputProfileAction InputProfileAction3
		{
			get { return _InputProfileAction3 ?? (_InputProfileAction3 = CreateInputProfileAction(3)); }
		}

		/// <summary>
		/// The fourth action, over <see cref="Param4"/> (see <see cref="InputProfileAction1"/>).
		/// </summary>
		public InputProfileAction InputProfileAction4
		{
			get { return _InputProfileAction4 ?? (_InputProfileAction4 = CreateInputProfileAction(4)); }
		}

		/// <summary>
		/// Builds the action over Param1 to Param4 (actionNo 1 to 4). InputProfileAction.Param is
		/// repacked from the action's properties on every read, and setting it unpacks without raising
		/// events, so the two directions cannot call each other in a loop.
		/// </summary>
		protected InputProfileAction CreateInputProfileAction(int actionNo)
		{
			var action = new InputProfileAction();
			action.Param = GetActionParam(actionNo);
			action.PropertyChanged += (sender, e) => SetActionParam(actionNo, ((InputProfileAction)sender).Param);
			return action;
		}

		protected double GetActionParam(int actionNo)
		{
			switch (actionNo)
			{
				case 1: return _Param1;
				case 2: return _Param2;
				case 3: return _Param3;
				default: return _Param4;
			}
		}

		protected void SetActionParam(int actionNo, double value)
		{
			switch (actionNo)
			{
				case 1: Param1 = value; break;
				case 2: Param2 = value; break;
				case 3: Param3 = value; break;
				default: Param4 = value; break;
			}
		}

		partial void OnParam1Changed()
		{
			if (_InputProfileAction1 != null) { _InputProfileAction1.Param = _Param1; }
		}

		partial void OnParam2Changed()
		{
			if (_InputProfileAction2 != null) { _InputProfileAction2.Param = _Param2; }
		}

		partial void OnParam3Changed()
		{
			if (_InputProfileAction3 != null) { _InputProfileAction3.Param = _Param3; }
		}

		partial void OnParam4Changed()
		{
			if (_InputProfileAction4 != null) { _InputProfileAction4.Param = _Param4; }
		}

		/// <summary>
		/// Inserts the profile when no row has its key, else updates the row.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			bool isNew = !IsInDatabase;
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			{
				using (DALIBuildings db = manager.GetDataContext())
				{
					if (isNew)
					{ // this is new entity
						db.InputProfile.InsertOnSubmit(this);
					}
					else
					{ // this is existing entity, attempt to update.
						this._Input = default(EntityRef<Input>); // detach link.
						db.InputProfile.Attach(this, true);
					}
					db.SubmitChanges();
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
					var queriedItems = (from ip in db.InputProfile where ip.InputId == InputId && ip.ProfileId == ProfileId select ip);
					db.InputProfile.DeleteAllOnSubmit<InputProfile>(queriedItems);
					db.SubmitChanges();
				}
			}

			return true;
		}
	}

	/// <summary>
	/// The type of a controller input profile (InputProfile.InputType). No status is 0 (the
	/// profile editor's "no change"); the other values are stated nowhere in the code: they are
	/// numbered in the order the input profile editors name them.
	/// </summary>
	public enum InputProfileInputType
	{
		NoStatus = 0,
		SwitchOn = 1,
		KeyPress = 2,
		KeyCLick = 3,
		KeyHold = 4,
		KeyRelease = 5,
		MsoPress = 6,
		Active = 7,
		SwitchPair = 8,
		ThreeWay = 9,
		Auto_Paired = 10,
		Momentary = 11,
		PushButton = 12,
		ResetAction = 13
	}
}
