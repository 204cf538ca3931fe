/*
 * Maps one row of the link table to LINQ to SQL, keyed on the pair SwitchId and SequenceId. Each
 * database operation opens its own ConnectionManager and DALIBuildings context and disposes them
 * before returning, so an instance is never left attached between calls. Save first asks
 * IsInDatabase, so a stored pair is never inserted twice.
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
	/// Link of an ECDSwitch (SwitchId) to one of its user sequences (ECDSequence, SequenceId). Written by
	/// ECDSwitch.Save for each new user sequence; deleted with the sequence (ECDSequence.Delete).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ECDSwitchUserSequence")]
	public partial class ECDSwitchUserSequence : INotifyPropertyChanging, INotifyPropertyChanged, Common.IData
	{
		/// <summary>
		/// One shared instance serves every PropertyChanging event, since no property name is
		/// passed with it.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SwitchId;

		private int _SequenceId;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnSwitchIdChanging(int value);
		partial void OnSwitchIdChanged();
		partial void OnSequenceIdChanging(int value);
		partial void OnSequenceIdChanged();
		#endregion

		public ECDSwitchUserSequence()
		{
			OnCreated();
		}

		/// <summary>
		/// Neither key column is generated by the database, so callers must set both SwitchId and
		/// SequenceId before Save; changing either one points this object at a different row.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SwitchId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int SwitchId
		{
			get
			{
				return this._SwitchId;
			}
			set
			{
				// An equal value raises no events and calls no partial hooks.
				if ((this._SwitchId != value))
				{
					this.OnSwitchIdChanging(value);
					// PropertyChanging is raised before the field changes, so a tracking context
					// can still read the old value.
					this.SendPropertyChanging();
					this._SwitchId = value;
					this.SendPropertyChanged("SwitchId");
					this.OnSwitchIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SequenceId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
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
		/// Returns <c>true</c> if a row with this key (SwitchId, SequenceId) exists. The key is not generated, so
		/// the table is asked.
		/// </summary>
		public bool IsInDatabase
		{
			get
			{
				// Every read costs one query, so a Save of a new link makes two round trips: this
				// check, then the insert.
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				using (DALIBuildings db = manager.GetDataContext())
					return db.ECDSwitchUserSequence.Any(l => l.SwitchId == SwitchId && l.SequenceId == SequenceId);
			}
		}

		/// <summary>
		/// Inserts the link. Both columns form the key, so a stored link has nothing to update.
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			if (!IsInDatabase)
			{
				using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
				{
					using (DALIBuildings db = manager.GetDataContext())
					{
						db.ECDSwitchUserSequence.InsertOnSubmit(this);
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
					// Rows are selected by key rather than by attaching this instance. If no row
					// matches, nothing is deleted and the method still returns true.
					var queriedItems = (from l in db.ECDSwitchUserSequence where l.SwitchId == SwitchId && l.SequenceId == SequenceId select l);
					db.ECDSwitchUserSequence.DeleteAllOnSubmit<ECDSwitchUserSequence>(queriedItems);
					db.SubmitChanges();
				}
			}

			return true;
		}
	}
}
