/*
 * Maps rows of dbo.Category through LINQ to SQL: a database-generated CategoryId, the SiteId and
 * ControllerId of the owning controller, and its display settings. Each setter skips equal values
 * and otherwise raises PropertyChanging before the write and PropertyChanged after it, which lets
 * a tracking data context learn of edits. Unlike ActionList, the class holds no association,
 * query, save or delete code, so SiteId and ControllerId can change at any time.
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
	/// A display category of a controller.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Category")]
	public partial class Category : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance is shared by every PropertyChanging event, and its empty name tells a
		/// listener nothing about which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// This field stays 0 until an insert fills it from the identity column.
		/// </summary>
		private int _CategoryId;

		private int _SiteId;

		private int _ControllerId;

		private string _Name;

		private bool _Enabled;

		private short _Parent;

		private short _IconIndex;

		private string _Background;

		private short _Display;

		private string _Password;

		private int _PosX;

		private int _PosY;

		private int _Alignment;

		#region Extensibility Method Definitions
		/// <summary>
		/// A partial method with no implementing declaration has its calls dropped, together with
		/// the evaluation of their arguments, so these hooks cost nothing unless another part of
		/// the class implements them.
		/// </summary>
		partial void OnCreated();
		partial void OnCategoryIdChanging(int value);
		partial void OnCategoryIdChanged();
		partial void OnSiteIdChanging(int value);
		partial void OnSiteIdChanged();
		partial void OnControllerIdChanging(int value);
		partial void OnControllerIdChanged();
		partial void OnNameChanging(string value);
		partial void OnNameChanged();
		partial void OnEnabledChanging(bool value);
		partial void OnEnabledChanged();
		partial void OnParentChanging(short value);
		partial void OnParentChanged();
		partial void OnIconIndexChanging(short value);
		partial void OnIconIndexChanged();
		partial void OnBackgroundChanging(string value);
		partial void OnBackgroundChanged();
		partial void OnDisplayChanging(short value);
		partial void OnDisplayChanged();
		partial void OnPasswordChanging(string value);
		partial void OnPasswordChanged();
		partial void OnPosXChanging(int value);
		partial void OnPosXChanged();
		partial void OnPosYChanging(int value);
		partial void OnPosYChanged();
		partial void OnAlignmentChanging(int value);
		partial void OnAlignmentChanged();
		#endregion

		public Category()
		{
			// Field initializers run first, so every value is 0, false or null when OnCreated
			// runs.
			OnCreated();
		}

		/// <summary>
		/// AutoSync.OnInsert reads the identity back into CategoryId after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CategoryId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
		public int CategoryId
		{
			get
			{
				return this._CategoryId;
			}
			set
			{
				// An equal value raises no events. Otherwise the order is the partial hook, then
				// PropertyChanging so the old state can be recorded, then the write, then
				// PropertyChanged, then the partial hook.
				if ((this._CategoryId != value))
				{
					this.OnCategoryIdChanging(value);
					this.SendPropertyChanging();
					this._CategoryId = value;
					this.SendPropertyChanged("CategoryId");
					this.OnCategoryIdChanged();
				}
			}
		}

		/// <summary>
		/// There is no association here, so unlike ActionList's key setters this one never throws.
		/// </summary>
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
					this.OnControllerIdChanging(value);
					this.SendPropertyChanging();
					this._ControllerId = value;
					this.SendPropertyChanged("ControllerId");
					this.OnControllerIdChanged();
				}
			}
		}

		/// <summary>
		/// Name holds up to 200 characters. The string != compares contents, so assigning an equal
		/// copy raises no event.
		/// </summary>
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

		/// <summary>
		/// Every column has UpdateCheck.Never, so an update compares no stored values and the last
		/// write wins.
		/// </summary>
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
		/// Parent is a SmallInt NOT NULL column, so it is a short ranging from -32768 to 32767 and
		/// is never null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Parent", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Parent
		{
			get
			{
				return this._Parent;
			}
			set
			{
				if ((this._Parent != value))
				{
					this.OnParentChanging(value);
					this.SendPropertyChanging();
					this._Parent = value;
					this.SendPropertyChanged("Parent");
					this.OnParentChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IconIndex", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short IconIndex
		{
			get
			{
				return this._IconIndex;
			}
			set
			{
				if ((this._IconIndex != value))
				{
					this.OnIconIndexChanging(value);
					this.SendPropertyChanging();
					this._IconIndex = value;
					this.SendPropertyChanged("IconIndex");
					this.OnIconIndexChanged();
				}
			}
		}

		/// <summary>
		/// Background holds up to 200 characters and may be null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Background", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string Background
		{
			get
			{
				return this._Background;
			}
			set
			{
				if ((this._Background != value))
				{
					this.OnBackgroundChanging(value);
					this.SendPropertyChanging();
					this._Background = value;
					this.SendPropertyChanged("Background");
					this.OnBackgroundChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Display", DbType="SmallInt NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public short Display
		{
			get
			{
				return this._Display;
			}
			set
			{
				if ((this._Display != value))
				{
					this.OnDisplayChanging(value);
					this.SendPropertyChanging();
					this._Display = value;
					this.SendPropertyChanged("Display");
					this.OnDisplayChanged();
				}
			}
		}

		/// <summary>
		/// Password holds up to 50 characters, and the setter stores the value unchanged.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Password", DbType="NVarChar(50)", UpdateCheck=UpdateCheck.Never)]
		public string Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				if ((this._Password != value))
				{
					this.OnPasswordChanging(value);
					this.SendPropertyChanging();
					this._Password = value;
					this.SendPropertyChanged("Password");
					this.OnPasswordChanged();
				}
			}
		}

		/// <summary>
		/// PosX and PosY are Int NOT NULL columns and default to 0 on a new instance.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PosX", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PosX
		{
			get
			{
				return this._PosX;
			}
			set
			{
				if ((this._PosX != value))
				{
					this.OnPosXChanging(value);
					this.SendPropertyChanging();
					this._PosX = value;
					this.SendPropertyChanged("PosX");
					this.OnPosXChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PosY", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PosY
		{
			get
			{
				return this._PosY;
			}
			set
			{
				if ((this._PosY != value))
				{
					this.OnPosYChanging(value);
					this.SendPropertyChanging();
					this._PosY = value;
					this.SendPropertyChanged("PosY");
					this.OnPosYChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Alignment", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Alignment
		{
			get
			{
				return this._Alignment;
			}
			set
			{
				if ((this._Alignment != value))
				{
					this.OnAlignmentChanging(value);
					this.SendPropertyChanging();
					this._Alignment = value;
					this.SendPropertyChanged("Alignment");
					this.OnAlignmentChanged();
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Nothing is raised when no handler is attached, and the method is virtual so a subclass
		/// can extend both notifications.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Each call creates new event arguments carrying the name of the changed property.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	}
}
