/*
 * Maps one row of the dbo.ECDSequence table for LINQ to SQL, holding three action ids and two
 * delays. Each mapped setter raises change events so a DataContext can track edits. Save inserts
 * the entity or attaches it as modified, depending on whether its identity key has been assigned.
 * Delete removes the row and its ECDSwitchUserSequence links in one submit. GetDelay returns one
 * of the two stored delays, decoded in ECD mode.
 */
namespace Dali.Data
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.Sql;
	using System.Data.SqlTypes;
    using Dali.Common;

	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data.Linq.SqlClient;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;

	[Table(Name = "dbo.ECDSequence")]
	public class ECDSequence : INotifyPropertyChanging, INotifyPropertyChanged, IData
	{
		/// <summary>
		/// One shared instance with an empty property name is reused for every PropertyChanging
		/// event, so listeners cannot tell which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _SequenceId;
		private int _ActionId1;
		private int _Delay1;
		private int _ActionId2;
		private int _Delay2;
		private int _ActionId3;
		private Binary _Timestamp;
				
		public ECDSequence() 
		{
		}
		
		/// <summary>
		/// The database assigns this identity key, and it is copied back after insert. IsInDatabase
		/// and Save rely on it staying 0 until then.
		/// </summary>
		[Column(Storage = "_SequenceId", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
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
					// Changing is raised before the field is overwritten so a tracking DataContext
					// can record the original value first.
					this.SendPropertyChanging();
					this._SequenceId = value;
					this.SendPropertyChanged("SequenceId");
				}
			}
		}
        
		[Column(Storage = "_ActionId1", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int ActionId1
		{
			get
			{
				return this._ActionId1;
			}
			set
			{
				if ((this._ActionId1 != value))
				{
					this.SendPropertyChanging();
					this._ActionId1 = value;
					this.SendPropertyChanged("ActionId1");
				}
			}
		}
		
		[Column(Storage = "_Delay1", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int Delay1
		{
			get
			{
				return this._Delay1;
			}
			set
			{
				if ((this._Delay1 != value))
				{
					this.SendPropertyChanging();
					this._Delay1 = value;
					this.SendPropertyChanged("Delay1");
				}
			}
		}
		
		[Column(Storage = "_ActionId2", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int ActionId2
		{
			get
			{
				return this._ActionId2;
			}
			set
			{
				if ((this._ActionId2 != value))
				{
					this.SendPropertyChanging();
					this._ActionId2 = value;
					this.SendPropertyChanged("ActionId2");
				}
			}
		}
		
		[Column(Storage = "_Delay2", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int Delay2
		{
			get
			{
				return this._Delay2;
			}
			set
			{
				if ((this._Delay2 != value))
				{
					this.SendPropertyChanging();
					this._Delay2 = value;
					this.SendPropertyChanged("Delay2");
				}
			}
		}
		
		[Column(Storage = "_ActionId3", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
		public int ActionId3
		{
			get
			{
				return this._ActionId3;
			}
			set
			{
				if ((this._ActionId3 != value))
				{
					this.SendPropertyChanging();
					this._ActionId3 = value;
					this.SendPropertyChanged("ActionId3");
				}
			}
		}
		
		/// <summary>
		/// As the version column, this rowversion is compared on update, so saving with a stale
		/// Timestamp makes SubmitChanges throw a change conflict. AutoSync.Always refreshes it
		/// after every submit.
		/// </summary>
		[Column(Storage = "_Timestamp", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
		public Binary Timestamp
		{
			get
			{
				return this._Timestamp;
			}
			set
			{
				if ((this._Timestamp != value))
				{
					this.SendPropertyChanging();
					this._Timestamp = value;
					this.SendPropertyChanged("Timestamp");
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

        #region Properties & Functions
        /// <summary>
        /// Gets a value indicating whether this instance is in database.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is in database; otherwise, <c>false</c>.
        /// </value>
        public bool IsInDatabase
        {
            // A new instance has SequenceId 0, so it counts as not stored until an insert fills in
            // the identity.
            get { return SequenceId > 0; }
        }

        /// <summary>
        /// These flags have no Column attribute, so they are never persisted.
        /// IsOldStyleProfileSequence switches off the ECD decoding in GetDelay.
        /// </summary>
        public bool IsProfileSequence { get; set; }
        public bool IsOldStyleProfileSequence { get; set; }

        public bool Save()
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    // A new entity is queued for insert. A stored one is attached as modified,
                    // which makes SubmitChanges write all its columns.
                    if (!IsInDatabase)
                        dc.ECDSequence.InsertOnSubmit(this);
                    else
                        dc.ECDSequence.Attach(this, true);

                    // Any database or conflict error propagates out of here, so the method returns
                    // true only after a successful submit.
                    dc.SubmitChanges();
                }
            }
            return true;
        }

        public bool Delete()
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    // This matches by key alone, so if the row is already gone nothing is deleted
                    // and no error is raised.
                    var r = from p in dc.ECDSequence
                            where p.SequenceId == SequenceId
                            select p;

                    dc.ECDSequence.DeleteAllOnSubmit(r);

                    var u = from ur in dc.ECDSwitchUserSequence
                            where ur.SequenceId == SequenceId
                            select ur;

                    // Both deletions go in a single SubmitChanges call.
                    dc.ECDSwitchUserSequence.DeleteAllOnSubmit(u);
                    dc.SubmitChanges();
                }
            }
            return true;
        }

        public void GetDelay(int delayNo, Lorsalix.App.Common.SwitchDelayConfig mode, out int delayValue, out bool isInMinute)
        {
            delayValue = 0;
            isInMinute = true;
            // Any delayNo above 2 yields 0 in minutes. Any value other than 1, including 0 or a
            // negative number, reads Delay2.
            if (delayNo > 2) return;
            delayValue = (delayNo == 1) ? Delay1 : Delay2;

            // Outside ECD mode, or for old-style sequences, the raw stored value is returned as
            // minutes.
            if (!this.IsOldStyleProfileSequence
                    && mode == Lorsalix.App.Common.SwitchDelayConfig.ECD)
            {
                // Bit 7 of the stored value selects the unit, and the bit is cleared before the
                // value is used. For example, if GetBit gives 0 and ClearBit leaves 5, the result
                // is 10 with isInMinute false.
                isInMinute = Lorsalix.App.Common.BitwiseHelper.GetBit(delayValue, 7) == 1;
                delayValue = Lorsalix.App.Common.BitwiseHelper.ClearBit(delayValue, 7);

                if (isInMinute == false)
                    delayValue = delayValue * 2;
            }
        }

        #endregion
	}
}
