/*
 * Maps rows of dbo.ActionInfo through LINQ to SQL and reads them back. Each setter raises the
 * change hooks and events a data context tracks. FindAll opens a context through ConnectionManager
 * and reads every row ordered by ActionId, and GetDefaultList turns that list into (description,
 * id) pairs.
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
	/// The description of a DALI command action, shared by all controllers.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.ActionInfo")]
	public partial class ActionInfo : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One instance is shared by every PropertyChanging event, and its empty name points to no
		/// single property, so a listener cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _ActionId;

		private string _Description;

		#region Extensibility Method Definitions
		partial void OnCreated();
		partial void OnActionIdChanging(int value);
		partial void OnActionIdChanged();
		partial void OnDescriptionChanging(string value);
		partial void OnDescriptionChanged();
		#endregion

		public ActionInfo()
		{
			OnCreated();
		}

		/// <summary>
		/// ActionId is the primary key but not database-generated, so the value set here is the one
		/// stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ActionId", DbType="Int NOT NULL", IsPrimaryKey=true, UpdateCheck=UpdateCheck.Never)]
		public int ActionId
		{
			get
			{
				return this._ActionId;
			}
			set
			{
				// Setting the same value returns at once with no events. Otherwise the order is
				// the partial hook, then PropertyChanging so a tracking context can record the old
				// state, then the write, then PropertyChanged, then the partial hook.
				if ((this._ActionId != value))
				{
					this.OnActionIdChanging(value);
					this.SendPropertyChanging();
					this._ActionId = value;
					this.SendPropertyChanged("ActionId");
					this.OnActionIdChanged();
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

		public static IList<ActionInfo> FindAll()
		{
			// ToList runs the query while the context is open, because a deferred query would only
			// run after both usings had disposed it.
			using (Common.ConnectionManager manager = Common.ConnectionManager.GetManager())
			using (DALIBuildings db = manager.GetDataContext())
				return db.ActionInfo.OrderBy(a => a.ActionId).ToList();
		}

		/// <summary>
		/// The actions as (description, id) pairs, ordered by id.
		/// </summary>
		public static IList<KeyValuePair<string, int>> GetDefaultList()
		{
			// Each call queries the database again, and with no rows it returns an empty list.
			return FindAll().Select(a => new KeyValuePair<string, int>(a.Description, a.ActionId)).ToList();
		}
	}
}
