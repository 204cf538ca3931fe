/*
 * Maps three SQL tables to LINQ to SQL entity classes that save and delete themselves: a trace log
 * row, and two link rows that join a Group to an Input or to an Output. Each property setter
 * raises PropertyChanging before it writes and PropertyChanged after, so a DataContext tracking
 * the object can record the original value first. TraceHistory's InsertTrace overloads fill the
 * fields and then call Save, which always inserts. The link classes use their rowversion Timestamp
 * to choose between insert and update. Every database call opens and disposes its own context.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
namespace Dali.Data
{



	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.TraceHistory")]
	public class TraceHistory : INotifyPropertyChanging, INotifyPropertyChanged, Dali.Common.IData
	{
		
		/// <summary>
		/// One shared args object with an empty property name is passed for every PropertyChanging
		/// event, so no allocation is made per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _ID;
		
		private System.DateTime _TraceTimeStamp;
		
		private System.DateTime _EntryTimeStamp;
		
		private int _PanelID;
		
		private int _TransactionID;
		
		private int _TraceType;
		
		private System.Nullable<int> _Param1;
		
		private System.Nullable<int> _Param2;
		
		private System.Nullable<int> _Param3;
		
		private System.Nullable<int> _Param4;
		
		private System.Nullable<int> _Param5;
		
		private System.Nullable<int> _Param6;
		
		private System.Nullable<int> _Param7;
		
		private string _Notes;
		
		public TraceHistory()
		{
		}
		
		/// <summary>
		/// Identity column: the value is made by the database, and AutoSync.OnInsert copies it back
		/// into _ID after SubmitChanges. A new instance holds 0 until then.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ID", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int ID
		{
			get
			{
				return this._ID;
			}
			set
			{
				// The events are raised only on a real change; assigning the current value does
				// nothing.
				if ((this._ID != value))
				{
					// Changing is raised before the field is written, so a tracker still sees the
					// old value when it copies the original.
					this.SendPropertyChanging();
					this._ID = value;
					this.SendPropertyChanged("ID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TraceTimeStamp", DbType="DateTime NOT NULL")]
		public System.DateTime TraceTimeStamp
		{
			get
			{
				return this._TraceTimeStamp;
			}
			set
			{
				if ((this._TraceTimeStamp != value))
				{
					this.SendPropertyChanging();
					this._TraceTimeStamp = value;
					this.SendPropertyChanged("TraceTimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EntryTimeStamp", DbType="DateTime NOT NULL")]
		public System.DateTime EntryTimeStamp
		{
			get
			{
				return this._EntryTimeStamp;
			}
			set
			{
				if ((this._EntryTimeStamp != value))
				{
					this.SendPropertyChanging();
					this._EntryTimeStamp = value;
					this.SendPropertyChanged("EntryTimeStamp");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PanelID", DbType="Int NOT NULL")]
		public int PanelID
		{
			get
			{
				return this._PanelID;
			}
			set
			{
				if ((this._PanelID != value))
				{
					this.SendPropertyChanging();
					this._PanelID = value;
					this.SendPropertyChanged("PanelID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TransactionID", DbType="Int NOT NULL")]
		public int TransactionID
		{
			get
			{
				return this._TransactionID;
			}
			set
			{
				if ((this._TransactionID != value))
				{
					this.SendPropertyChanging();
					this._TransactionID = value;
					this.SendPropertyChanged("TransactionID");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TraceType", DbType="Int NOT NULL")]
		public int TraceType
		{
			get
			{
				return this._TraceType;
			}
			set
			{
				if ((this._TraceType != value))
				{
					this.SendPropertyChanging();
					this._TraceType = value;
					this.SendPropertyChanged("TraceType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param1", DbType="Int")]
		public System.Nullable<int> Param1
		{
			get
			{
				return this._Param1;
			}
			set
			{
				if ((this._Param1 != value))
				{
					this.SendPropertyChanging();
					this._Param1 = value;
					this.SendPropertyChanged("Param1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param2", DbType="Int")]
		public System.Nullable<int> Param2
		{
			get
			{
				return this._Param2;
			}
			set
			{
				if ((this._Param2 != value))
				{
					this.SendPropertyChanging();
					this._Param2 = value;
					this.SendPropertyChanged("Param2");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param3", DbType="Int")]
		public System.Nullable<int> Param3
		{
			get
			{
				return this._Param3;
			}
			set
			{
				if ((this._Param3 != value))
				{
					this.SendPropertyChanging();
					this._Param3 = value;
					this.SendPropertyChanged("Param3");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param4", DbType="Int")]
		public System.Nullable<int> Param4
		{
			get
			{
				return this._Param4;
			}
			set
			{
				if ((this._Param4 != value))
				{
					this.SendPropertyChanging();
					this._Param4 = value;
					this.SendPropertyChanged("Param4");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param5", DbType="Int")]
		public System.Nullable<int> Param5
		{
			get
			{
				return this._Param5;
			}
			set
			{
				if ((this._Param5 != value))
				{
					this.SendPropertyChanging();
					this._Param5 = value;
					this.SendPropertyChanged("Param5");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param6", DbType="Int")]
		public System.Nullable<int> Param6
		{
			get
			{
				return this._Param6;
			}
			set
			{
				if ((this._Param6 != value))
				{
					this.SendPropertyChanging();
					this._Param6 = value;
					this.SendPropertyChanged("Param6");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Param7", DbType="Int")]
		public System.Nullable<int> Param7
		{
			get
			{
				return this._Param7;
			}
			set
			{
				if ((this._Param7 != value))
				{
					this.SendPropertyChanging();
					this._Param7 = value;
					this.SendPropertyChanged("Param7");
				}
			}
		}
		
		/// <summary>
		/// NChar(50) is a fixed-length column, so a value read back from SQL Server comes padded
		/// with trailing spaces to 50 characters.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Notes", DbType="NChar(50)")]
		public string Notes
		{
			get
			{
				return this._Notes;
			}
			set
			{
				if ((this._Notes != value))
				{
					this.SendPropertyChanging();
					this._Notes = value;
					this.SendPropertyChanged("Notes");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		

		/// <summary>
		/// Called by every setter before its field changes; it does nothing when no handler is
		/// attached.
		/// </summary>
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
		/// Always inserts this object through a fresh context; it never issues an update. The
		/// result is always true, and a failed submit comes out as an exception instead.
		/// </summary>
		public bool Save()
		{
		    using (var db = Dali.Common.DaliHelper.GetDB())
		    {
		        db.TraceHistory.InsertOnSubmit(this);
                db.SubmitChanges();
            }

		    return true;
        }

        public bool Delete()
		{
		    // Trace rows cannot be deleted through this type; the call always throws.
		    throw new NotSupportedException();
		}

		/// <summary>
		/// Writes the backing fields directly, so no change events fire for these assignments. The
		/// row is then inserted by Save.
		/// </summary>
		public void InsertTrace(int Day, int Month, int Year, int Hour, int Min, int Sec, int PanelID, int TransID, int TraceType, int P1, int P2, int P3, int P4, int P5, int P6, int P7, string Note)
		{
            // The DateTime constructor checks the parts: Day=31, Month=4 (April has 30 days)
            // throws ArgumentOutOfRangeException before anything is saved.
            _TraceTimeStamp = new DateTime(Year, Month, Day, Hour, Min, Sec);
			// Entry time is taken from the local clock at the moment of the call, while the trace
			// time comes from the caller.
			_EntryTimeStamp = DateTime.Now;
			_PanelID = PanelID;
			_TransactionID = TransID;
			_TraceType = TraceType;
			// The int arguments widen to int?, so rows written through either overload never hold
			// NULL in Param1 to Param7.
			_Param1 = P1;
			_Param2 = P2;
			_Param3 = P3;
			_Param4 = P4;
			_Param5 = P5;
			_Param6 = P6;
			_Param7 = P7;
			_Notes = Note;
			
			Save();
		}

		/// <summary>
		/// Same as the other overload, but takes a ready-made trace time instead of its separate
		/// parts.
		/// </summary>
		public void InsertTrace(DateTime TraceStamp, int PanelID, int TransID, int TraceType, int P1, int P2, int P3, int P4, int P5, int P6, int P7, string Note)
		{
			_TraceTimeStamp = TraceStamp;
			_EntryTimeStamp = DateTime.Now;
			_PanelID = PanelID;
			_TransactionID = TransID;
			_TraceType = TraceType;
			_Param1 = P1;
			_Param2 = P2;
			_Param3 = P3;
			_Param4 = P4;
			_Param5 = P5;
			_Param6 = P6;
			_Param7 = P7;
			_Notes = Note;
            Save();
		}

        public bool IsInDatabase
        {
            // Relies on the identity being copied back on insert: 0 before Save, then for example
            // 42 afterwards.
            get { return ID > 0; }
        }
    }

	/// <summary>
	/// Link row joining one Group to one Input. The key is the pair (GroupId, InputId).
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupInput")]
	public class GroupInput : INotifyPropertyChanging, INotifyPropertyChanged, Dali.Common.IData
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupId;
		
		private int _InputId;
		
		/// <summary>
		/// SQL rowversion, also used as the version column. It is null until the row has been
		/// inserted or loaded, which is what IsInDatabase tests.
		/// </summary>
		private System.Data.Linq.Binary _Timestamp;
		
		private EntityRef<Group> _Group;
		
		private EntityRef<Input> _Input;
		
		/// <summary>
		/// Both associations start empty, so the key setters may be used until a Group or Input is
		/// loaded or assigned.
		/// </summary>
		public GroupInput()
		{
			this._Group = default(EntityRef<Group>);
			this._Input = default(EntityRef<Input>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
					// Once the Group association holds a value, changing the key column directly
					// would leave the two out of step, so the change is refused.
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InputId", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
					this.SendPropertyChanging();
					this._InputId = value;
					this.SendPropertyChanged("InputId");
				}
			}
		}
		
		/// <summary>
		/// AutoSync.Always reloads the rowversion after every insert and update, so after Save the
		/// instance carries the current value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary Timestamp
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_GroupInput", Storage="_Group", ThisKey="GroupId", OtherKey="GroupId", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				// Only the association is replaced here; the setter itself does not write
				// _GroupId.
				if ((this._Group.Entity != value))
				{
					this.SendPropertyChanging();
					this._Group.Entity = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Input_GroupInput", Storage="_Input", ThisKey="InputId", OtherKey="InputId", IsForeignKey=true)]
		public Input Input
		{
			get
			{
				return this._Input.Entity;
			}
			set
			{
				if ((this._Input.Entity != value))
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

        public bool IsInDatabase
        {
            // A non-null Timestamp means the row came from, or was already written to, the
            // database. A freshly constructed instance is therefore always inserted by Save.
            get { return Timestamp != null; }
        }
     
        public bool Save()
		{
		    using (var cm = Dali.Common.ConnectionManager.GetManager())
		    {
		        using (DALIBuildings db = cm.GetDataContext())
		        {
		            // Insert or update is decided only by the Timestamp, not by querying the table
		            // for the key pair.
		            if (!IsInDatabase) //do an insert if no timestamp...
		            {
		                db.GroupInput.InsertOnSubmit(this);
		            }
		            else
		            {
		                // The association references are cleared before attaching, so only this
		                // row enters the new context, not a Group or Input loaded earlier.
		                this._Group = default(EntityRef<Group>);
		                this._Input = default(EntityRef<Input>);
		                // Attach with true marks the whole object as modified. LINQ to SQL allows
		                // that without original values because Timestamp is the version column.
		                db.GroupInput.Attach(this, true);
                    }
		            // Runs the single insert or update. Any failure surfaces as an exception;
		            // otherwise the method returns true.
		            db.SubmitChanges();
		        }
		    }
			return true;
		}

        // WARNING - note that there a tricks to deleting because of the keys...
		public bool Delete()
		{
		    // Rows never saved are skipped, and the method still returns true.
		    if (IsInDatabase)
		    {
		        using (var cm = Dali.Common.ConnectionManager.GetManager())
		        {
		            using (DALIBuildings db = cm.GetDataContext())
		            {
		                // Rows are matched by both key parts in the new context, so this instance
		                // never has to be attached for the delete.
		                var delgi = db.GroupInput.Where(gi => gi.GroupId == GroupId).Where(gi => gi.InputId == InputId);
                        db.GroupInput.DeleteAllOnSubmit(delgi);
		                db.SubmitChanges();
		            }
		        }
		    }
		    return true;
		}

        /// <summary>
        /// Returns the link row for the key pair, or null when none exists.
        /// </summary>
        public static GroupInput FindById(int groupId, int inputId)
	    {
	        using (var cm = Dali.Common.ConnectionManager.GetManager())
	        {
	            using (DALIBuildings db = cm.GetDataContext())
	            {
                    var gis = db.GroupInput.Where(gi => gi.GroupId == groupId).Where(gi => gi.InputId == inputId);
                    // Count and First are two separate queries on the same filter.
                    if (gis.Count() > 0)
	                {
                        // The returned object outlives its disposed context, but its Timestamp is
                        // loaded, so a later Save on it takes the Attach/update path.
                        var gi = gis.First();
	                    return gi;
	                }
	            }
	        }
	        return null;
	    }

	    /// <summary>
	    /// Find the groups containing the input
	    /// </summary>
	    public static IList<Group> FindRelatedGroups(Input input)
	    {
	        using (var cm = Dali.Common.ConnectionManager.GetManager())
	        {
	            using (DALIBuildings db = cm.GetDataContext())
	            {
                    // Builds a deferred subquery of distinct group ids for this input; it is only
                    // sent as part of the next query.
                    var groupIds = db.GroupInput.Where(gi => gi.InputId == input.InputId)
                        .Select(gi => gi.GroupId).Distinct();
                    // ToList runs the query while the context is still open; a deferred query
                    // returned past the using blocks would meet a disposed context. An input that
                    // belongs to no group gives an empty list.
                    return db.Group.Where(g => groupIds.Contains(g.GroupId)).ToList();
	            }
	        }
	    }

	}

	/// <summary>
	/// Link row joining one Group to one Output, keyed on (GroupId, OutputId). It follows the same
	/// rules as GroupInput.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.GroupOutput")]
	public class GroupOutput : INotifyPropertyChanging, INotifyPropertyChanged, Dali.Common.IData
	{
		
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _GroupId;
		
		private int _OutputId;
		
		private System.Data.Linq.Binary _Timestamp;
		
		private EntityRef<Group> _Group;
		
		private EntityRef<Output> _Output;
		
		public GroupOutput()
		{
			this._Group = default(EntityRef<Group>);
			this._Output = default(EntityRef<Output>);
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL", IsPrimaryKey=true)]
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
					// As in GroupInput, the key cannot change once the Group association has been
					// loaded or assigned.
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OutputId", DbType="Int NOT NULL", IsPrimaryKey=true)]
		public int OutputId
		{
			get
			{
				return this._OutputId;
			}
			set
			{
				if ((this._OutputId != value))
				{
					// The same guard applies to the Output association and the OutputId column.
					if (this._Output.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._OutputId = value;
					this.SendPropertyChanged("OutputId");
				}
			}
		}
		
		/// <summary>
		/// Rowversion. It is null before insert, and AutoSync.Always refreshes it after every
		/// submit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary Timestamp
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_GroupOutput", Storage="_Group", ThisKey="GroupId", OtherKey="GroupId", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				if ((this._Group.Entity != value))
				{
					this.SendPropertyChanging();
					this._Group.Entity = value;
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Output_GroupOutput", Storage="_Output", ThisKey="OutputId", OtherKey="OutputId", IsForeignKey=true)]
		public Output Output
		{
			get
			{
				return this._Output.Entity;
			}
			set
			{
				if ((this._Output.Entity != value))
				{
					this.SendPropertyChanging();
					this._Output.Entity = value;
					this.SendPropertyChanged("Output");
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
        public bool IsInDatabase
        {
            // A null Timestamp sends Save down the insert path.
            get { return Timestamp != null; }
        }
     
        public bool Save()
		{
            using (var cm = Dali.Common.ConnectionManager.GetManager())
            {
                using (DALIBuildings db = cm.GetDataContext())
		        {
		            // Without a timestamp the row is inserted; otherwise the existing row is
		            // updated by attaching this object.
		            if (!IsInDatabase) //do an insert if no timestamp...
		            {
		                db.GroupOutput.InsertOnSubmit(this);
		            }
		            else
		            {
		                // The associations are reset so that only this row is attached and no
		                // Group or Output object goes with it.
		                this._Group = default(EntityRef<Group>);
		                this._Output = default(EntityRef<Output>);
		                // Attaching as modified depends on Timestamp being the version column;
		                // without it LINQ to SQL would need the original values.
		                db.GroupOutput.Attach(this, true);
                    }
		            db.SubmitChanges();
               }
           }
		    return true;
		}

        // WARNING - note that there a tricks to deleting because of the keys...
		public bool Delete()
		{
		    // If the row was never saved, nothing is deleted, and true is still returned.
		    if (IsInDatabase)
		    {
		        using (var cm = Dali.Common.ConnectionManager.GetManager())
		        {
		            using (DALIBuildings db = cm.GetDataContext())
		            {
		                // Matches on both key parts, so at most the one link row for this Group
		                // and Output pair is removed.
		                var delgo = db.GroupOutput.Where(go => go.GroupId == GroupId).Where(go => go.OutputId == OutputId);
		                db.GroupOutput.DeleteAllOnSubmit(delgo);
		                db.SubmitChanges();
		            }
		        }
		    }
		    return true;
		}

	    /// <summary>
	    /// Find the groups containing the output
	    /// </summary>
	    public static IList<Group> FindRelatedGroups(Output output)
	    {
	        using (var cm = Dali.Common.ConnectionManager.GetManager())
	        {
	            using (DALIBuildings db = cm.GetDataContext())
	            {
                    // Distinct group ids for the output, kept as a subquery inside the final
                    // query.
                    var groupIds = db.GroupOutput.Where(go => go.OutputId == output.OutputId)
                        .Select(go => go.GroupId).Distinct();
                    // The list is filled before the context is disposed. An output that belongs to
                    // no group gives an empty list.
                    return db.Group.Where(g => groupIds.Contains(g.GroupId)).ToList();
	            }
	        }
	    }
	}
}
#pragma warning restore 1591
