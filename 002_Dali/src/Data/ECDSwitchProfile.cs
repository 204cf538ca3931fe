/*
 * Maps one row of the dbo.ECDSwitchProfile table for LINQ to SQL and adds in-memory state and
 * lazily loaded children that are not columns. The column properties raise PropertyChanging before
 * and PropertyChanged after each real change, which is how a DataContext tracks edits. Some
 * setters also update derived properties or refresh the action options. The Sequence, Actions and
 * Targets getters each open their own short-lived data context on first use and cache the result,
 * and UpdateChildren can replace those caches directly. Save writes the cached sequence first,
 * then this row, then the cached actions and targets under the row's id, while Delete removes the
 * row, its actions and targets, and then the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.ComponentModel;
using System.Data.Linq.Provider;
using Dali.Common;
using System.Data.SqlClient;
using Lorsalix.App.DALI.Common;
using Lorsalix.App.Common;

namespace Dali.Data
{
	/// <summary>
	/// Mapped column properties are written by LINQ to SQL through their Storage fields when rows
	/// are read, so the change handlers in their setters run only for assignments made by code, not
	/// during materialization.
	/// </summary>
	[Table(Name="dbo.ECDSwitchProfile")]
    public class ECDSwitchProfile : INotifyPropertyChanging, INotifyPropertyChanged, IData
    {
        /// <summary>
        /// Top of the stored LEDBrightness scale; ActualLEDBrightness treats this value specially
        /// for firmware revisions of 512 and above.
        /// </summary>
        public const int MaxLEDBrightness = 20;

        /// <summary>
        /// Backing fields of the mapped columns, named in the Storage of each Column attribute;
        /// LINQ to SQL reads and writes them directly, bypassing the setters.
        /// </summary>
        private int _SwitchProfileId;
        private int _FunctionType;
        private int _LEDBrightness;
        private int _LEDMode;
        private int _AdvancedFunction;
        private int _SequenceOverrideTime;
        private int _SequenceOverrideMode;
        private int _InvertedSensor;
        private int _ProfileSequenceId;
        private bool _IsPresenceSensor;
        private bool _IsInverted;
        private int _SwitchId;
        private System.Data.Linq.Binary _Timestamp;
        /// <summary>
        /// Association holders for the related sequence and switch; Save resets both to empty
        /// before attaching an existing row.
        /// </summary>
        private EntityRef<ECDSequence> _ECDSequence;
        private EntityRef<ECDSwitch> _ECDSwitch;

        #region NotifyPropertyChanging and NotifyPropertyChanged Events

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// One shared args instance with an empty property name, reused for every PropertyChanging
        /// notification so no allocation is made per change.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs =
                new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Raises PropertyChanging with no property name; each mapped setter calls this before
        /// writing its field so a tracking DataContext can record the original values first.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the named property; the unmapped properties further down call
        /// only this, never the changing notification.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Starts both associations empty, so neither foreign key setter refuses a new value until
        /// an entity is loaded or assigned.
        /// </summary>
        public ECDSwitchProfile()
        {
            this._ECDSequence = default(EntityRef<ECDSequence>);
            this._ECDSwitch = default(EntityRef<ECDSwitch>);
        }

        /// <summary>
        /// Identity key generated by the database; AutoSync.OnInsert copies the new value back
        /// after an insert, which Save relies on to stamp children with the id. A value of 0 means
        /// the row is not yet stored.
        /// </summary>
        [Column(Storage="_SwitchProfileId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, UpdateCheck=UpdateCheck.Never)]
        public int SwitchProfileId
        {
            get
            {
                return this._SwitchProfileId;
            }
            set
            {
                if ((this._SwitchProfileId != value))
                {
                    this.SendPropertyChanging();
                    this._SwitchProfileId = value;
                    this.SendPropertyChanged("SwitchProfileId");
                }
            }
        }
        
        [Column(Storage="_FunctionType", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int FunctionType
        {
            get
            {
                return this._FunctionType;
            }
            set
            {
                if ((this._FunctionType != value))
                {
                    this.SendPropertyChanging();
                    this._FunctionType = value;
                    this.SendPropertyChanged("FunctionType");
                    // Runs after the change is published; it resets every action to the default
                    // for the new function type and re-announces FunctionTypeId. It also loads
                    // Actions from the database if they are not cached yet.
                    this.OnFunctionTypeChanged();
                }
            }
        }
        
        [Column(Storage="_LEDBrightness", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int LEDBrightness
        {
            get
            {
                return this._LEDBrightness;
            }
            set
            {
                if ((this._LEDBrightness != value))
                {
                    this.SendPropertyChanging();
                    this._LEDBrightness = value;
                    this.SendPropertyChanged("LEDBrightness");
                }
            }
        }
        
        [Column(Storage="_LEDMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int LEDMode
        {
            get
            {
                return this._LEDMode;
            }
            set
            {
                if ((this._LEDMode != value))
                {
                    this.SendPropertyChanging();
                    this._LEDMode = value;
                    this.SendPropertyChanged("LEDMode");
                }
            }
        }
        
        [Column(Storage="_AdvancedFunction", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int AdvancedFunction
        {
            get
            {
                return this._AdvancedFunction;
            }
            set
            {
                if ((this._AdvancedFunction != value))
                {
                    this.SendPropertyChanging();
                    this._AdvancedFunction = value;
                    this.SendPropertyChanged("AdvancedFunction");
                    // SequenceUsed and SequenceFlagUsed are both computed from this value, so they
                    // are re-announced here; their own setters write through this setter and reach
                    // the same notifications.
                    this.OnAdvancedFunctionChanged();
                }
            }
        }
        
        [Column(Storage="_SequenceOverrideTime", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int SequenceOverrideTime
        {
            get
            {
                return this._SequenceOverrideTime;
            }
            set
            {
                if ((this._SequenceOverrideTime != value))
                {
                    this.SendPropertyChanging();
                    this._SequenceOverrideTime = value;
                    this.SendPropertyChanged("SequenceOverrideTime");
                }
            }
        }
        
        [Column(Storage="_SequenceOverrideMode", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int SequenceOverrideMode
        {
            get
            {
                return this._SequenceOverrideMode;
            }
            set
            {
                if ((this._SequenceOverrideMode != value))
                {
                    this.SendPropertyChanging();
                    this._SequenceOverrideMode = value;
                    this.SendPropertyChanged("SequenceOverrideMode");
                }
            }
        }
        
        [Column(Storage="_InvertedSensor", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int InvertedSensor
        {
            get
            {
                return this._InvertedSensor;
            }
            set
            {
                if ((this._InvertedSensor != value))
                {
                    this.SendPropertyChanging();
                    this._InvertedSensor = value;
                    this.SendPropertyChanged("InvertedSensor");
                }
            }
        }
        
        [Column(Storage="_ProfileSequenceId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int ProfileSequenceId
        {
            get
            {
                return this._ProfileSequenceId;
            }
            set
            {
                if ((this._ProfileSequenceId != value))
                {
					// Once a sequence entity has been loaded or assigned through ECDSequence, the
					// key can no longer be changed directly and this throws
					// ForeignKeyReferenceAlreadyHasValueException; Save assigns this key from the
					// cached Sequence, so that path passes the same check.
					if (this._ECDSequence.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.SendPropertyChanging();
                    this._ProfileSequenceId = value;
                    this.SendPropertyChanged("ProfileSequenceId");
                }
            }
        }
        
        [Column(Storage="_IsPresenceSensor", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public bool IsPresenceSensor
        {
            get
            {
                return this._IsPresenceSensor;
            }
            set
            {
                if ((this._IsPresenceSensor != value))
                {
                    this.SendPropertyChanging();
                    this._IsPresenceSensor = value;
                    this.SendPropertyChanged("IsPresenceSensor");
                    // FunctionTypeId depends on this flag only when FunctionType is 7, so the
                    // handler re-announces it just in that case.
                    this.OnIsPresenceSensorChanged();
                }
            }
        }
        
        [Column(Storage="_IsInverted", DbType="Bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public bool IsInverted
        {
            get
            {
                return this._IsInverted;
            }
            set
            {
                if ((this._IsInverted != value))
                {
                    this.SendPropertyChanging();
                    this._IsInverted = value;
                    this.SendPropertyChanged("IsInverted");
                }
            }
        }
        
        [Column(Storage="_SwitchId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public int SwitchId
        {
            get
            {
                return this._SwitchId;
            }
            set
            {
                if ((this._SwitchId != value))
                {
					// Same rule for the switch: after ECDSwitch has been loaded or assigned,
					// changing SwitchId throws.
					if (this._ECDSwitch.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
                    this.SendPropertyChanging();
                    this._SwitchId = value;
                    this.SendPropertyChanged("SwitchId");
                }
            }
        }
        
        /// <summary>
        /// Row version generated by the database and refreshed after every insert and update; as
        /// the version member it is what lets Save attach an existing row as modified.
        /// </summary>
        [Column(Storage="_Timestamp", AutoSync=AutoSync.Always, DbType="rowversion NOT NULL", CanBeNull=false, IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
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
        
        [Association(Name="ECDSequence_ECDSwitchProfile", Storage="_ECDSequence", ThisKey="ProfileSequenceId", OtherKey="SequenceId", IsForeignKey=true)]
        public ECDSequence ECDSequence
        {
            get
            {
                return this._ECDSequence.Entity;
            }
            set
            {
                // Only swaps the referenced entity; it does not copy SequenceId into
                // ProfileSequenceId. This mapped association is separate from the cached Sequence
                // property below.
                if (((object)this._ECDSequence.Entity != (object)value))
                {
                    this.SendPropertyChanging();
                    this._ECDSequence.Entity = value;
                    this.SendPropertyChanged("ECDSequence");
                }
            }
        }
        
        [Association(Name="ECDSwitch_ECDSwitchProfile", Storage="_ECDSwitch", ThisKey="SwitchId", OtherKey="SwitchId", IsForeignKey=true)]
        public ECDSwitch ECDSwitch
        {
            get
            {
                return this._ECDSwitch.Entity;
            }
            set
            {
                // Likewise, SwitchId is not updated when the switch entity is replaced here.
                if (((object)this._ECDSwitch.Entity != (object)value))
                {
                    this.SendPropertyChanging();
                    this._ECDSwitch.Entity = value;
                    this.SendPropertyChanged("ECDSwitch");
                }
            }
        }

		#region Propertires

        public bool IsInDatabase
        {
            get
            {
                // Relies on the identity key being 0 on new objects and positive once the database
                // has assigned it.
                return (SwitchProfileId > 0);
            }
        }

        /// <summary>
        /// The properties in this region have no Column attribute, so SubmitChanges never writes
        /// them; their setters raise only PropertyChanged.
        /// </summary>
        protected int _OverrideSequenceId;
        public int OverrideSequenceId
        {
            get
            {
                return _OverrideSequenceId;
            }
            set
            {
                if (_OverrideSequenceId != value)
                {
                    _OverrideSequenceId = value;
                    this.SendPropertyChanged("OverrideSequenceId");
                }
            }
        }

        protected int _SequenceTriggerId;
        public int SequenceTriggerId
        {
            get
            {
                return _SequenceTriggerId;
            }
            set
            {
                if (_SequenceTriggerId != value)
                {
                    _SequenceTriggerId = value;
                    this.SendPropertyChanged("SequenceTriggerId");
                }
            }
        }

        protected bool _DisableToggleByCommand;
        public bool DisableToggleByCommand
        {
            get
            {
                return _DisableToggleByCommand;
            }
            set
            {
                if (_DisableToggleByCommand != value)
                {
                    _DisableToggleByCommand = value;
                    this.SendPropertyChanged("DisableToggleByCommand");
                }
            }
        }

        protected bool _EnableOnAndUp;
        public bool EnableOnAndUp
        {
            get
            {
                return _EnableOnAndUp;
            }
            set
            {
                if (_EnableOnAndUp != value)
                {
                    _EnableOnAndUp = value;
                    this.SendPropertyChanged("EnableOnAndUp");
                }
            }
        }

        private short _LEDColor;
        public short LEDColor
        {
            get
            {
                return _LEDColor;
            }
            set
            {
                if (_LEDColor != value)
                {
                    _LEDColor = value;
                    this.SendPropertyChanged("LEDColor");
                }
            }
        }

        protected ECDSequence _Sequence = null;
        public ECDSequence Sequence
        {
            get
            {
                // Loaded once, through a context that is disposed before returning, so the cached
                // sequence is detached. When no row matches, _Sequence stays null and the next
                // read queries again.
                if (_Sequence == null)
                {
                    using (ConnectionManager conManager = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings daliData = conManager.GetDataContext())
                        {
                            IQueryable<ECDSequence> profileSequences = daliData.ECDSequence.Where(s => s.SequenceId == ProfileSequenceId);
                            if (profileSequences.Any())
                            {
                                _Sequence = profileSequences.First();
                                _Sequence.IsProfileSequence = true;
                                // Uses the firmware revision at load time; FirmwareRevision must
                                // be set before the first read, because changing it later does not
                                // update the cached sequence.
                                _Sequence.IsOldStyleProfileSequence = (_FirmwareRevision < 512);
                            }
                        }
                    }
                }
                return _Sequence;
            }
            set
            {
                // Assigning bypasses the query and raises no notification; Save then saves this
                // object and takes its SequenceId.
                _Sequence = value;
            }
        }

        protected IList<ECDSwitchProfileAction> _Actions = null;
        public IList<ECDSwitchProfileAction> Actions
        {
            get
            {
                // Loaded once per object through its own disposed context, like Sequence.
                if (_Actions == null)
                {
                    using (ConnectionManager conManager = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings daliData = conManager.GetDataContext())
                        {
                            IQueryable<ECDSwitchProfileAction> actions = daliData.ECDSwitchProfileAction.Where(a => a.SwitchProfileId == SwitchProfileId);
                            _Actions = actions.ToList<ECDSwitchProfileAction>();
                        }
                    }

                    // Pads the list to four slots with new, unsaved actions, so a profile with two
                    // stored actions reads back as two stored plus two new. A stored list of more
                    // than four is kept as it is.
                    while (_Actions.Count < 4)
                    {
                        _Actions.Add(new ECDSwitchProfileAction());
                    }
                }
                return _Actions;
            }
        }

        protected IList<ECDSwitchProfileTarget> _Targets = null;
        public IList<ECDSwitchProfileTarget> Targets
        {
            get
            {
                if (_Targets == null)
                {
                    using (ConnectionManager conManager = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings daliData = conManager.GetDataContext())
                        {
                            IQueryable<ECDSwitchProfileTarget> targets = daliData.ECDSwitchProfileTarget.Where(a => a.SwitchProfileId == SwitchProfileId);
                            _Targets = targets.ToList<ECDSwitchProfileTarget>();
                        }
                    }

                    // Same four-slot padding for targets.
                    while (_Targets.Count < 4)
                    {
                        _Targets.Add(new ECDSwitchProfileTarget());
                    }
                }
                return _Targets;
            }
        }

        protected bool _SupportFirmware158Features;
        public bool SupportFirmware158Features
        {
            get
            {
                return _SupportFirmware158Features;
            }
            set
            {
                if (_SupportFirmware158Features != value)
                {
                    _SupportFirmware158Features = value;
                    this.SendPropertyChanged("SupportFirmware158Features");
                }
            }
        }

        /// <summary>
        /// Compared against 512 by Sequence and ActualLEDBrightness; set it before reading either.
        /// </summary>
        private int _FirmwareRevision = 0;
        public int FirmwareRevision
        {
            get 
            {
                return _FirmwareRevision;
            }
            set
            {
                if (_FirmwareRevision != value)
                {
                    _FirmwareRevision = value;
                    this.SendPropertyChanged("FirmwareRevision");
                }
            }
        }

        public int SequenceUsed 
        {
            get 
            {
                // Reads the part of AdvancedFunction selected by the arguments 0 and 6 to
                // BitwiseHelper.Extract; the setter writes back through AdvancedFunction, so that
                // column's change tracking and notifications apply.
                return BitwiseHelper.Extract(AdvancedFunction, 0, 6);
            }            
            set
            {
                AdvancedFunction = BitwiseHelper.Store(AdvancedFunction, value, 0, 6);
            }
        }

        public int SequenceFlagUsed
        {
            get
            {
                return BitwiseHelper.Extract(AdvancedFunction, 6, 2);
            }
            set
            {
                AdvancedFunction = BitwiseHelper.Store(AdvancedFunction, value, 6, 2);
            }
        }

        public ECDSwitchProfileTarget Target1
        {
            get
            {
                // Returns null unless the list holds exactly four items, the padded size; a stored
                // list of five or more makes all four slot properties null. Reading any slot
                // triggers the lazy load.
                return (Targets.Count == 4)? Targets[0] : null;
            }
        }

        public ECDSwitchProfileTarget Target2
        {
            get
            {
                return (Targets.Count == 4) ? Targets[1] : null;
            }
        }

        public ECDSwitchProfileTarget Target3
        {
            get
            {
                return (Targets.Count == 4) ? Targets[2] : null;
            }
        }

        public ECDSwitchProfileTarget Target4
        {
            get
            {
                return (Targets.Count == 4) ? Targets[3] : null;
            }
        }

        public ECDSwitchProfileAction Action1
        {
            get
            {
                // Same exactly-four rule for the actions.
                return (Actions.Count == 4) ? Actions[0] : null;
            }
        }

        public ECDSwitchProfileAction Action2
        {
            get
            {
                return (Actions.Count == 4) ? Actions[1] : null;
            }
        }

        public ECDSwitchProfileAction Action3
        {
            get
            {
                return (Actions.Count == 4) ? Actions[2] : null;
            }
        }

        public ECDSwitchProfileAction Action4
        {
            get
            {
                return (Actions.Count == 4) ? Actions[3] : null;
            }
        }

        public int FunctionTypeId 
        {
            get
            {
                // Function type 7 is split into two ids by IsPresenceSensor: 7 with the flag set
                // reads as 100, without it as 101. Every other type is returned unchanged, so
                // FunctionType 3 reads as 3.
                int funcType = _FunctionType;
                int id;
                switch (funcType)
                {
                    case 7:
                        if (_IsPresenceSensor)
                        {
                            id = 100;
                        }
                        else
                        {
                            id = 101;
                        }
                        break;
                    default:

                        id = _FunctionType;
                        break;
                }
                return id;
            }
            set
            {
                int id = value;
                switch (value)
                {
                    // Reverse mapping: 100 and 101 both store FunctionType 7 and differ only in
                    // IsPresenceSensor; setting 7 directly leaves the flag as it was.
                    case 100:
                        FunctionType = 7;
                        IsPresenceSensor = true;
                        break;
                    case 101:
                        FunctionType = 7;
                        IsPresenceSensor = false;
                        break;
                    default:
                        FunctionType = value;
                        break;
                }
            }
        }

        public int ActualLEDBrightness
        {
            get
            {
                // Below revision 512 the stored value is used unchanged in both directions.
                if (_FirmwareRevision < 512)
                {
                    return _LEDBrightness;
                }
                else
                {
                    if (_LEDBrightness != MaxLEDBrightness)
                    {
                        // From revision 512 on, stored steps scale by 12, except the top step 20,
                        // which reads as 255 instead of 240. Stored 8 reads as 96; stored 20 reads
                        // as 255.
                        return _LEDBrightness * 12;
                    }
                    else
                    {
                        return 255;
                    }
                }
            }
            set
            {
                if (_FirmwareRevision < 512)
                {
                    LEDBrightness = value;
                }
                else
                {
                    // Integer division truncates and the result is capped at 20. Writing 100
                    // stores 8, which reads back as 96. Writing 255 gives 21, capped to 20, which
                    // reads back as 255. Writing 239 stores 19, which reads back as 228.
                    LEDBrightness = Math.Min(value / 12, MaxLEDBrightness);
                }
            }
        }

        #endregion

        #region Property Change Handlers

        private void OnFunctionTypeChanged()
        {
            // Passing true discards the current action values in favour of the defaults for the
            // new type.
            UpdateActionOptions(true);
            this.SendPropertyChanged("FunctionTypeId");
        }

        private void OnIsPresenceSensorChanged()
        {
            if (_FunctionType == 7)
            {
                this.SendPropertyChanged("FunctionTypeId");
            }
        }

        private void OnAdvancedFunctionChanged()
        {
            this.SendPropertyChanged("SequenceUsed");
            this.SendPropertyChanged("SequenceFlagUsed");
        }

        #endregion

        /// <summary>
        /// Walks every action slot, loading Actions if needed. For slot i+1 under the current
        /// FunctionType it asks ActionTag for the options, default value, frame and read-only flag,
        /// then applies them to that action. With useDefaultValue false, each action keeps its
        /// current Action value instead of the default.
        /// </summary>
        public void UpdateActionOptions(bool useDefaultValue = true)
        {
            for (int i = 0; i < Actions.Count; i++)
            {
                IList<ActionTag> actionOptions;
                int defaultValue;
                string selectedFrame;
                bool readOnly;
                ActionTag.GetActionOptions(FunctionType, i + 1, out actionOptions, out defaultValue, out selectedFrame, out readOnly);

                int actionValue = useDefaultValue ? defaultValue : Actions[i].Action;
                Actions[i].UpdateActionSet(actionOptions, actionValue, selectedFrame, readOnly);
            }
        }

        public bool Save()
        {
            // The sequence is saved first so its SequenceId is known before the row that refers to
            // it is written; a sequence that was never read or assigned is left alone.
            if (_Sequence != null)
            {
                _Sequence.Save();
                ProfileSequenceId = _Sequence.SequenceId;
            }

            using (ConnectionManager conManager = ConnectionManager.GetManager())
            {
                using (DALIBuildings daliData = conManager.GetDataContext())
                {
                    // New rows are inserted. Stored rows are attached as modified, which relies on
                    // the Timestamp version member, and then every mapped column is written.
                    if (!IsInDatabase)
                    {
                        daliData.ECDSwitchProfile.InsertOnSubmit(this);
                    }
                    else
                    {
                        // Clears the associations so the attach covers this row and does not carry
                        // the related sequence or switch objects into the new context. After this,
                        // ECDSequence and ECDSwitch read null on this object.
                        this._ECDSequence = default(EntityRef<ECDSequence>);
                        this._ECDSwitch = default(EntityRef<ECDSwitch>);
                        daliData.ECDSwitchProfile.Attach(this, true);
                    }
                    daliData.SubmitChanges();
                }

            }

            // Runs after SubmitChanges so a newly inserted row already carries its generated id.
            // Only collections that were loaded or passed to UpdateChildren are saved, padded new
            // entries included; untouched collections are not read here.
            if (_Actions != null)
            {
                foreach (ECDSwitchProfileAction action in _Actions)
                {
                    action.SwitchProfileId = SwitchProfileId;
                    action.Save();
                }
            }

            if (_Targets != null)
            {
                foreach (ECDSwitchProfileTarget target in _Targets)
                {
                    target.SwitchProfileId = SwitchProfileId;
                    target.Save();
                }
            }

            // There is no false path, and the result ignores the outcome of the child saves.
            return true;
        }

        public bool Delete()
        {
            using (ConnectionManager conManager = ConnectionManager.GetManager())
            {
                using (DALIBuildings daliData = conManager.GetDataContext())
                {
                    // Deletes by key through a query, so this object need not be attached to the
                    // context.
                    IQueryable<ECDSwitchProfile> toDelete = daliData.ECDSwitchProfile.Where(p => p.SwitchProfileId == SwitchProfileId);
                    daliData.ECDSwitchProfile.DeleteAllOnSubmit<ECDSwitchProfile>(toDelete);

                    // Reads through the Actions and Targets getters, so uncached children are
                    // loaded here, padded entries included; each child removes itself through its
                    // own Delete.
                    foreach (ECDSwitchProfileAction action in Actions)
                    {
                        action.Delete();
                    }

                    foreach (ECDSwitchProfileTarget target in Targets)
                    {
                        target.Delete();
                    }

                    daliData.SubmitChanges();

                    // The sequence is deleted after the profile row's changes are submitted; the
                    // Sequence getter may query for it at this point.
                    this.Sequence.Delete();                    
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces all three cached children without loading or notifying; the next Save writes
        /// exactly these objects, and a null argument makes the matching getter load from the
        /// database again on its next read.
        /// </summary>
        public void UpdateChildren(ECDSequence profileSequence, IList<ECDSwitchProfileAction> actions, IList<ECDSwitchProfileTarget> targets)
        {
            _Sequence = profileSequence;
            _Actions = actions;
            _Targets = targets;
        }
    }
}
