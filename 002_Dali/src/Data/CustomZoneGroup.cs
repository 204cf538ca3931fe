/*
 * Maps the link table between custom zones and groups as a LINQ to SQL entity whose two integer
 * columns together form the primary key, so a given zone and group pair can be stored only once.
 * Each setter acts only when the new value differs from the stored one. It then runs the partial
 * Changing hook, raises PropertyChanging, stores the value, raises PropertyChanged and runs the
 * Changed hook, in that order. Raising PropertyChanging before the store is what lets a
 * DataContext that tracks this instance record the change.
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
	/// Link of a CustomZone (CustomZoneId = CustomZone.ID) to a Group (GroupId). Rows are inserted and
	/// deleted through the DataContext (ChildCollection, Group.Delete), so the class has no Save.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.CustomZoneGroup")]
	public partial class CustomZoneGroup : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging event, so
		/// no object is allocated per change. Listeners learn only that the entity is about to
		/// change, not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _CustomZoneId;

		private int _GroupId;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnCustomZoneIdChanging(int value);
		partial void OnCustomZoneIdChanged();
		partial void OnGroupIdChanging(int value);
		partial void OnGroupIdChanged();
		#endregion

		public CustomZoneGroup()
		{
			OnCreated();
		}

		/// <summary>
		/// Half of the composite key. The value is not generated by the database, so the caller
		/// must set it, together with GroupId, before the row is inserted.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CustomZoneId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int CustomZoneId
		{
			get
			{
				return this._CustomZoneId;
			}
			set
			{
				if ((this._CustomZoneId != value))
				{
					this.OnCustomZoneIdChanging(value);
					this.SendPropertyChanging();
					this._CustomZoneId = value;
					this.SendPropertyChanged("CustomZoneId");
					this.OnCustomZoneIdChanged();
				}
			}
		}

		/// <summary>
		/// Other half of the key. The zone ID alone is not unique: one zone has a row for each of
		/// its groups.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				if ((this._GroupId != value))
				{
					this.OnGroupIdChanging(value);
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
					this.OnGroupIdChanged();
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
	}
}
