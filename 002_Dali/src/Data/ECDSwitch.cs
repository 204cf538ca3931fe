/*
 * Maps one row of dbo.ECDSwitch through LINQ to SQL and packs the settings of up to four switch
 * profiles into shared integer columns. Several columns hold one bit or bit pair per profile.
 * DecodeProfiles spreads those bits onto the ECDSwitchProfile list when it is first loaded, the
 * per-column change handlers keep a loaded list in step, and EncodeProfiles folds profile values
 * back before Save submits. Timing, user sequences and profiles are loaded lazily, each in its own
 * short-lived data context, and cached until UpdateChildren replaces them. Save writes the switch
 * first so its generated SwitchId can be stamped on the children saved after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

using Dali.Common;
using Lorsalix.App.Common;

namespace Dali.Data
{
    /// <summary>
    /// Every mapped column uses UpdateCheck.Never, so conflict detection on update rests on the
    /// Timestamp rowversion alone.
    /// </summary>
    [Table(Name = "dbo.ECDSwitch")]
    public class ECDSwitch : INotifyPropertyChanging, INotifyPropertyChanged, IData
    {
        #region Firmware versions.

        /// <summary>
        /// From this revision up, AdjustFirmwareChange sets SupportFirmware158Features on profiles;
        /// 258 gives true, while 257 gives false unless the model is DC0402.
        /// </summary>
        public const int Firmware258 = 258;

        /// <summary>
        /// GetDelayConfigMode returns SwitchDelayConfig.New from this revision up, so 258 still
        /// gets Default.
        /// </summary>
        public const int Firmware259 = 259;

        public const int FirmwareV20 = 512;

        #endregion
        #region Sequence states.
        /// <summary>
        /// Values returned by ExtractOverrideSequence and accepted by StoreOverrideSequence, where
        /// each profile keeps one bit in the low nibble and one in the high nibble of
        /// OverrideSequence.
        /// </summary>
        public const int SEQUENCE_DISABLED = 0;
        public const int SEQUENCE_ONE = 1;
        public const int SEQUENCE_TWO = 2;
        /// <summary>
        /// Matches the four profiles that the decode, encode and handler loops walk with a literal
        /// 4.
        /// </summary>
        public const int PROFILE_COUNT = 4;
        #endregion
        #region Mapped columns.

        /// <summary>
        /// One shared instance with an empty name is passed on every PropertyChanging event, so
        /// listeners learn that a change is coming but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        /// <summary>
        /// Identity value; it stays 0 until the row is inserted, which is what IsInDatabase tests.
        /// </summary>
        private int _SwitchId;
        private int _SensorTargetRatios;
        private int _SensorComfortTargets;
        /// <summary>
        /// Two bits per profile: bit n in the low nibble and bit n+4 in the high nibble.
        /// </summary>
        private int _OverrideSequence;
        /// <summary>
        /// Two bits per profile at bits 2n and 2n+1, holding a trigger value from 0 to 3.
        /// </summary>
        private int _SequenceTrigger;
        /// <summary>
        /// Bit n holds profile n's EnableOnAndUp flag.
        /// </summary>
        private int _EnableOnAndUp;
        /// <summary>
        /// Bit n holds profile n's DisableToggleByCommand flag.
        /// </summary>
        private int _EnhancedToggleReset;
        private Binary _Timestamp;
        /// <summary>
        /// Bit n marks profile n as a presence sensor; bit n+4 is stored inverted, 0 meaning
        /// IsInverted is true.
        /// </summary>
        private short _SensorMode;
        private short _SlaveType;
        /// <summary>
        /// Two bits per profile at offset 2n, so profile 3 uses bits 6 and 7.
        /// </summary>
        private short _LEDColor;
        private short _PowerOnMode;

        /// <summary>
        /// Not a mapped column: it is held in memory only and copied onto cached profiles.
        /// </summary>
        protected int _FirmwareRevision;
        /// <summary>
        /// Lazily loaded children; null means not loaded yet, and the getters then query and cache
        /// them.
        /// </summary>
        protected ECDSwitchTiming _Timing;
        protected IList<ECDSequence> _UserSequences;
        protected IList<ECDSwitchProfile> _Profiles;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        public ECDSwitch()
        {
        }

        /// <summary>
        /// AutoSync.OnInsert copies the generated identity back into this object during
        /// SubmitChanges, which Save needs before it stamps the children.
        /// </summary>
        [Column(Storage = "_SwitchId", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int SwitchId
        {
            get { return this._SwitchId; }
            // Each mapped setter raises PropertyChanging before and PropertyChanged after the
            // write, and only when the value differs; LINQ to SQL change tracking listens to these
            // events.
            set
            {
                if (this._SwitchId != value)
                {
                    this.SendPropertyChanging();
                    this._SwitchId = value;
                    this.SendPropertyChanged("SwitchId");
                }
            }
        }

        [Column(Storage = "_SensorTargetRatios", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SensorTargetRatios
        {
            get { return this._SensorTargetRatios; }
            set
            {
                if (this._SensorTargetRatios != value)
                {
                    this.SendPropertyChanging();
                    this._SensorTargetRatios = value;
                    this.SendPropertyChanged("SensorTargetRatios");
                }
            }
        }

        [Column(Storage = "_SensorComfortTargets", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SensorComfortTargets
        {
            get { return this._SensorComfortTargets; }
            set
            {
                if (this._SensorComfortTargets != value)
                {
                    this.SendPropertyChanging();
                    this._SensorComfortTargets = value;
                    this.SendPropertyChanged("SensorComfortTargets");
                }
            }
        }

        [Column(Storage = "_OverrideSequence", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int OverrideSequence
        {
            get { return this._OverrideSequence; }
            set
            {
                if (this._OverrideSequence != value)
                {
                    this.SendPropertyChanging();
                    this._OverrideSequence = value;
                    this.SendPropertyChanged("OverrideSequence");
                    // Pushes the new packed value onto already cached profiles; this also runs
                    // when EncodeProfiles assigns the property.
                    this.OnOverrideSequenceChanged();
                }
            }
        }

        [Column(Storage = "_SequenceTrigger", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SequenceTrigger
        {
            get { return this._SequenceTrigger; }
            set
            {
                if (this._SequenceTrigger != value)
                {
                    this.SendPropertyChanging();
                    this._SequenceTrigger = value;
                    this.SendPropertyChanged("SequenceTrigger");
                    // Redistributes the trigger pairs onto cached profiles.
                    this.OnSequenceTriggerChanged();
                }
            }
        }

        [Column(Storage = "_EnableOnAndUp", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int EnableOnAndUp
        {
            get { return this._EnableOnAndUp; }
            set
            {
                if (this._EnableOnAndUp != value)
                {
                    this.SendPropertyChanging();
                    this._EnableOnAndUp = value;
                    this.SendPropertyChanged("EnableOnAndUp");
                    this.OnEnableOnAndUpChanged();
                }
            }
        }

        [Column(Storage = "_EnhancedToggleReset", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int EnhancedToggleReset
        {
            get { return this._EnhancedToggleReset; }
            set
            {
                if (this._EnhancedToggleReset != value)
                {
                    this.SendPropertyChanging();
                    this._EnhancedToggleReset = value;
                    this.SendPropertyChanged("EnhancedToggleReset");
                    this.OnEnhancedToggleResetChanged();
                }
            }
        }

        /// <summary>
        /// Server-generated rowversion: AutoSync.Always reloads it after every insert and update,
        /// and IsVersion makes it the version member that Attach(this, true) in Save needs.
        /// </summary>
        [Column(Storage = "_Timestamp", AutoSync = AutoSync.Always, DbType = "rowversion NOT NULL", CanBeNull = false, IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
        public Binary Timestamp
        {
            get { return this._Timestamp; }
            set
            {
                if (this._Timestamp != value)
                {
                    this.SendPropertyChanging();
                    this._Timestamp = value;
                    this.SendPropertyChanged("Timestamp");
                }
            }
        }

        [Column(Storage = "_SensorMode", DbType = "smallint NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short SensorMode
        {
            get { return this._SensorMode; }
            set
            {
                if (this._SensorMode != value)
                {
                    this.SendPropertyChanging();
                    this._SensorMode = value;
                    this.SendPropertyChanged("SensorMode");
                }
            }
        }

        [Column(Storage = "_SlaveType", DbType = "smallint NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short SlaveType
        {
            get { return this._SlaveType; }
            set
            {
                if (this._SlaveType != value)
                {
                    this.SendPropertyChanging();
                    this._SlaveType = value;
                    this.SendPropertyChanged("SlaveType");
                }
            }
        }

        [Column(Storage = "_LEDColor", DbType = "smallint NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short LEDColor
        {
            get { return this._LEDColor; }
            set
            {
                if (this._LEDColor != value)
                {
                    this.SendPropertyChanging();
                    this._LEDColor = value;
                    this.SendPropertyChanged("LEDColor");
                    this.OnLEDColorChanged();
                }
            }
        }

        [Column(Storage = "_PowerOnMode", DbType = "smallint NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public short PowerOnMode
        {
            get { return this._PowerOnMode; }
            set
            {
                if (this._PowerOnMode != value)
                {
                    this.SendPropertyChanging();
                    this._PowerOnMode = value;
                    this.SendPropertyChanged("PowerOnMode");
                }
            }
        }

        /// <summary>
        /// Every changing notification reuses emptyChangingEventArgs, so the name passed to
        /// SendPropertyChanged is the only property name listeners receive.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #region Custom methods.

        /// <summary>
        /// Indicates whether the switch has been stored in the database.
        /// </summary>
        public bool IsInDatabase
        {
            // Relies on identity values being positive; a new object has SwitchId 0 and so counts
            // as not stored.
            get { return this.SwitchId > 0; }
        }

        /// <summary>
        /// Gets or sets the device model (or null if using old data context class).
        /// </summary>
        public DeviceModel? Model { get; set; }

        /// <summary>
        /// Gets or sets the firmware revision.
        /// </summary>
        public int FirmwareRevision
        {
            get { return this._FirmwareRevision; }
            set
            {
                // Only PropertyChanged fires here, with no PropertyChanging beforehand;
                // AdjustFirmwareChange then copies the new revision to any cached profiles.
                if (this._FirmwareRevision != value)
                {
                    this._FirmwareRevision = value;
                    // Hack: force the notification.
                    this.SendPropertyChanged("FirmwareRevision");
                    this.AdjustFirmwareChange();
                }
            }
        }

        public ECDSwitchTiming Timing
        {
            get
            {
                // First access queries ECDSwitchTiming by SwitchId in a separate data context;
                // when no row exists, a new ECDSwitchTiming is cached, and it gets its SwitchId
                // only when Save runs.
                if (this._Timing == null)
                {
                    using (ConnectionManager cm = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings dc = cm.GetDataContext())
                        {
                            var timings = from t in dc.ECDSwitchTiming where t.SwitchId == this.SwitchId select t;
                            if (timings.Any())
                            {
                                this._Timing = timings.First();
                            }
                            else
                            {
                                this._Timing = new ECDSwitchTiming();
                            }
                        }
                    }
                }
                return this._Timing;
            }
        }

        public IList<Dali.Data.ECDSequence> UserSequences
        {
            get
            {
                if (this._UserSequences == null)
                {
                    using (ConnectionManager cm = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings dc = cm.GetDataContext())
                        {
                            // Two-step query: the link table yields the sequence ids of this
                            // switch, then the matching ECDSequence rows are fetched, with
                            // Contains becoming an IN clause in SQL.
                            var userSequences = from us in dc.ECDSwitchUserSequence where us.SwitchId == this.SwitchId select us.SequenceId;
                            var sequences = from s in dc.ECDSequence where userSequences.Contains(s.SequenceId) select s;
                            // ToList runs the query before the context is disposed and gives a
                            // list that accepts Add.
                            this._UserSequences = sequences.ToList();
                        }
                    }
                    // Pads to at least two sequences with unsaved ECDSequence objects; with none
                    // stored, the list holds two new ones, which Save later saves and links to
                    // this switch.
                    while (this._UserSequences.Count() < 2)
                    {
                        this._UserSequences.Add(new ECDSequence());
                    }
                }
                return this._UserSequences;
            }
        }

        public IList<ECDSwitchProfile> Profiles
        {
            get
            {
                if (this._Profiles == null)
                {
                    using (ConnectionManager cm = ConnectionManager.GetManager())
                    {
                        using (DALIBuildings dc = cm.GetDataContext())
                        {
                            // The list position of each profile is the profile number n used for
                            // every packed bit.
                            var profiles = from s in dc.ECDSwitchProfile where s.SwitchId == this.SwitchId select s;
                            this._Profiles = profiles.ToList();
                        }
                    }
                    // Pads to four profiles; with one stored row, positions 1 to 3 are new
                    // ECDSwitchProfile objects that still receive decoded values below.
                    while (this._Profiles.Count() < 4)
                    {
                        this._Profiles.Add(new ECDSwitchProfile());
                    }
                    // Decoding follows the padding so all four positions get their bits, and
                    // AdjustFirmwareChange then tags them with the firmware state.
                    this.DecodeProfiles();
                    // Adjust for firmware.
                    this.AdjustFirmwareChange();
                }
                return this._Profiles;
            }
        }

        /// <summary>
        /// Runs only once a profile list is cached; before that, DecodeProfiles applies the value
        /// on first load. The loop stops at four or at the list length, whichever comes first.
        /// </summary>
        private void OnOverrideSequenceChanged()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; (i < 4) && (i < this._Profiles.Count()); i++)
                {
                    this._Profiles[i].OverrideSequenceId = this.ExtractOverrideSequence(this.OverrideSequence, i);
                }
            }
        }

        private void OnSequenceTriggerChanged()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; (i < 4) && (i < this._Profiles.Count()); i++)
                {
                    this._Profiles[i].SequenceTriggerId = this.ExtractSequenceTrigger(this._SequenceTrigger, i);
                }
            }
        }

        /// <summary>
        /// Same pattern, one bit per profile.
        /// </summary>
        private void OnEnhancedToggleResetChanged()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; (i < 4) && (i < this._Profiles.Count()); i++)
                {
                    this._Profiles[i].DisableToggleByCommand = (BitwiseHelper.GetBit(this._EnhancedToggleReset, i) == 1);
                }
            }
        }

        private void OnEnableOnAndUpChanged()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; (i < 4) && (i < this._Profiles.Count()); i++)
                {
                    this._Profiles[i].EnableOnAndUp = (BitwiseHelper.GetBit(this._EnableOnAndUp, i) == 1);
                }
            }
        }

        /// <summary>
        /// Same pattern, two bits per profile.
        /// </summary>
        private void OnLEDColorChanged()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; (i < 4) && (i < this._Profiles.Count()); i++)
                {
                    // Profile n reads the two bits at offset 2n; for example, LEDColor 0b11100100
                    // gives 0, 1, 2 and 3 for profiles 0 to 3.
                    this._Profiles[i].LEDColor = (short)BitwiseHelper.Extract(this._LEDColor, i * 2, 2);
                }
            }
        }

        /// <summary>
        /// Copies every packed column into the per-profile properties of the first four list
        /// entries; entries past four are left alone, and nothing happens when no list is cached.
        /// </summary>
        public void DecodeProfiles()
        {
            if (this._Profiles != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i < this._Profiles.Count())
                    {
                        this._Profiles[i].IsPresenceSensor = (BitwiseHelper.GetBit(this._SensorMode, i) == 1);
                        // The high-nibble bit is read inverted: 0 at bit n+4 means IsInverted is
                        // true, and EncodeProfiles writes it back the same way.
                        this._Profiles[i].IsInverted = (BitwiseHelper.GetBit(this._SensorMode, i + 4) == 0);
                        this._Profiles[i].OverrideSequenceId = this.ExtractOverrideSequence(this.OverrideSequence, i);
                        this._Profiles[i].SequenceTriggerId = this.ExtractSequenceTrigger(this._SequenceTrigger, i);
                        this._Profiles[i].DisableToggleByCommand = (BitwiseHelper.GetBit(this._EnhancedToggleReset, i) == 1);
                        this._Profiles[i].EnableOnAndUp = (BitwiseHelper.GetBit(this._EnableOnAndUp, i) == 1);
                        this._Profiles[i].LEDColor = (short)BitwiseHelper.Extract(this._LEDColor, i * 2, 2);
                        // LEDBrightness is capped at 20 during decoding, so a loaded 35 becomes
                        // 20.
                        if (this._Profiles[i].LEDBrightness > 20)
                        {
                            this._Profiles[i].LEDBrightness = 20;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverse of DecodeProfiles: folds the first four profiles back into the packed columns.
        /// </summary>
        public void EncodeProfiles()
        {
            if (this._Profiles != null)
            {
                // Override and trigger values are rebuilt from zero, because their store helpers
                // only OR bits in and cannot clear an old bit.
                int runningSequenceOverride = 0;
                int runningSequenceTrigger = 0;
                for (int i = 0; i < 4; i++)
                {
                    if (i < this._Profiles.Count())
                    {
                        // These four columns are updated field by field through
                        // BitwiseHelper.Store, and the bits of positions with no profile are kept.
                        // The values go to backing fields, so no change events fire and the change
                        // handlers do not run.
                        this._SensorMode = (short)BitwiseHelper.Store(this._SensorMode, this._Profiles[i].IsPresenceSensor ? 1 : 0, i, 1);
                        this._SensorMode = (short)BitwiseHelper.Store(this._SensorMode, this._Profiles[i].IsInverted ? 0 : 1, i + 4, 1);
                        runningSequenceOverride = this.StoreOverrideSequence(runningSequenceOverride, i, this._Profiles[i].OverrideSequenceId);
                        runningSequenceTrigger = this.StoreSequenceTrigger(runningSequenceTrigger, i, this._Profiles[i].SequenceTriggerId);
                        this._EnhancedToggleReset = BitwiseHelper.Store(this._EnhancedToggleReset, this._Profiles[i].DisableToggleByCommand ? 1 : 0, i, 1);
                        this._EnableOnAndUp = BitwiseHelper.Store(this._EnableOnAndUp, this._Profiles[i].EnableOnAndUp ? 1 : 0, i, 1);
                        this._LEDColor = (short)BitwiseHelper.Store(this._LEDColor, this._Profiles[i].LEDColor, i * 2, 2);
                    }
                }
                // Assigning through the properties raises change events and runs the handlers,
                // which decode the new values straight back onto the same profiles.
                this.OverrideSequence = runningSequenceOverride;
                this.SequenceTrigger = runningSequenceTrigger;
            }
        }

        /// <summary>
        /// Saves the switch row, then each cached child; children never loaded or set are skipped.
        /// Returns true whenever it finishes without an exception.
        /// </summary>
        public bool Save()
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    if (!this.IsInDatabase)
                    {
                        // A new switch is queued for insert; SubmitChanges then fills SwitchId and
                        // Timestamp from the database.
                        dc.ECDSwitch.InsertOnSubmit(this);
                    }
                    else
                    {
                        // An existing switch is attached as modified, so every column is written;
                        // LINQ to SQL permits this because Timestamp is a version member.
                        dc.ECDSwitch.Attach(this, true);
                    }
                    // Encoding runs after insert or attach but before SubmitChanges, so the packed
                    // columns that are sent reflect the current profile values.
                    this.EncodeProfiles();
                    dc.SubmitChanges();
                }
            }
            // Children are saved only after submit, when SwitchId already holds the identity of a
            // newly inserted switch.
            if (this._Profiles != null)
            {
                foreach (Dali.Data.ECDSwitchProfile profile in this._Profiles)
                {
                    profile.SwitchId = this.SwitchId;
                    profile.Save();
                }
            }
            if (this._UserSequences != null)
            {
                foreach (ECDSequence us in this._UserSequences)
                {
                    // Newness is read before us.Save, and the link row is built after it, so the
                    // row carries the SequenceId the sequence has once saved; sequences already
                    // stored get no new link.
                    bool isNew = !us.IsInDatabase;
                    us.Save();
                    if (isNew)
                    {
                        // Create the association.
                        ECDSwitchUserSequence sus = new ECDSwitchUserSequence() { SequenceId = us.SequenceId, SwitchId = this.SwitchId };
                        sus.Save();
                    }
                }
            }
            if (this._Timing != null)
            {
                // Timing receives this switch's id before its own save.
                this._Timing.SwitchId = this.SwitchId;
                this._Timing.Save();
            }
            return true;
        }

        /// <summary>
        /// Queues deletion of the switch row and its DeviceSwitch rows, calls Delete on the timing,
        /// user sequences and profiles, then submits the queued deletions. Returns true whenever no
        /// exception is thrown.
        /// </summary>
        public bool Delete()
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    var toDelete = from p in dc.ECDSwitch where p.SwitchId == this._SwitchId select p;
                    dc.ECDSwitch.DeleteAllOnSubmit(toDelete);
                    var ds = from p in dc.DeviceSwitch where p.SwitchId == this._SwitchId select p;
                    dc.DeviceSwitch.DeleteAllOnSubmit(ds);
                    // Clean associated objects.
                    if (this.Timing != null) { this.Timing.Delete(); }
                    foreach (ECDSequence seq in this.UserSequences) { seq.Delete(); }
                    foreach (ECDSwitchProfile profile in this.Profiles) { profile.Delete(); }
                    // The switch and DeviceSwitch deletions reach the database only here, after
                    // every child Delete has returned.
                    dc.SubmitChanges(); 
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first row with the given id, or null when none matches; the context is
        /// disposed on return, and the child getters open contexts of their own.
        /// </summary>
        public static ECDSwitch FindById(int switchId)
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    var sw = from s in dc.ECDSwitch where s.SwitchId == switchId select s;
                    if (sw.Any())
                    {
                        return sw.First();
                    }
                }
            }
            return null;
        }

        // Store/retrieve source sequence.

        protected int ExtractOverrideSequence(int overrideSequence, int profileNo)
        {
            // Profile n owns bit n and bit n+4. Example: profile 2 gives mask 0x44, and a stored
            // 0x40 keeps only the high bit, so the result is SEQUENCE_ONE. A clear high bit gives
            // SEQUENCE_TWO, even when the low bit is also clear.
            byte mask = 0x11;
            mask <<= profileNo;
            overrideSequence &= mask;
            if ((overrideSequence & 0xF0) == 0) return SEQUENCE_TWO;
            if ((overrideSequence & 0x0F) == 0) return SEQUENCE_ONE;
            return SEQUENCE_DISABLED;
        }

        protected int StoreOverrideSequence(int sequenceOverride, int profileNo, int value)
        {
            // Inverse of the extraction: ONE sets only the high-nibble bit, TWO only the low one,
            // and disabled sets both. Any other value leaves mask 0, which ExtractOverrideSequence
            // reads back as SEQUENCE_TWO.
            byte mask = 0x00;
            switch (value)
            {
                case SEQUENCE_ONE:
                    mask = 0x10;
                    break;
                case SEQUENCE_TWO:
                    mask = 0x01;
                    break;
                case SEQUENCE_DISABLED:
                    mask = 0x11;
                    break;
            }
            // A byte holds the mask for profile numbers 0 to 3: 0x11 shifted by 3 is 0x88.
            // Example: SEQUENCE_TWO for profile 3 ORs in 0x08.
            mask <<= profileNo;
            sequenceOverride |= mask;
            return sequenceOverride;
        }

        protected int ExtractSequenceTrigger(int sequenceTrigger, int profileNo)
        {
            // Each profile takes two bits starting at 2n. Example: 0x9C gives 0, 3, 1 and 2 for
            // profiles 0 to 3.
            byte mask = (byte)(profileNo * 2);
            sequenceTrigger >>= mask;
            sequenceTrigger &= 0x03;
            if ((sequenceTrigger >= 0) && (sequenceTrigger <= 3))
            {
                return sequenceTrigger;
            }
            return 3;  // Default to use time.
        }

        protected int StoreSequenceTrigger(int sequenceTrigger, int profileNo, int value)
        {
            // ORs the value into bits 2n and 2n+1 of the running total; only values 0 to 3 stay
            // inside that profile's pair. Example: value 2 for profile 3 ORs in 0x80.
            byte shift = (byte)(profileNo * 2);
            byte valueShift = (byte)value;
            valueShift <<= shift;
            sequenceTrigger |= valueShift;
            return sequenceTrigger;
        }

        /// <summary>
        /// Handle firmware update changes that cause data incompatibilities.
        /// </summary>
        protected void AdjustFirmwareChange()
        {
            // Set light sensor state based on firmware revision.
            bool isSupportFirmware158Features = ((this._FirmwareRevision >= ECDSwitch.Firmware258) 
                || ((this.Model != null) && (this.Model == DeviceModel.DC0402)));
            // The flag is true from revision 258 up, or for model DC0402 at any revision; a null
            // Model never matches. Every cached profile receives the revision and the flag, and
            // with no profile list nothing changes.
            if (this._Profiles != null)
            {
                foreach (ECDSwitchProfile profile in this._Profiles)
                {
                    profile.FirmwareRevision = this._FirmwareRevision;
                    profile.SupportFirmware158Features = isSupportFirmware158Features;
                }
            }
            return;
        }
        #endregion

        /// <summary>
        /// Gets the switch delay configuration mode based on the firmare revision.
        /// </summary>
        /// <returns></returns>
        public SwitchDelayConfig GetDelayConfigMode()
        {
            // Example: 258 gives Default, while 259 and 512 give New.
            return (this._FirmwareRevision >= Firmware259 ? SwitchDelayConfig.New : SwitchDelayConfig.Default);
        }

        /// <summary>
        /// Gets a list of all targets configured for this switch.
        /// </summary>
        /// <returns></returns>
        public IList<ECDSwitchProfileTarget> GetAllTargets()
        {
            using (ConnectionManager cm = ConnectionManager.GetManager())
            {
                using (DALIBuildings dc = cm.GetDataContext())
                {
                    // Both queries compose into one SQL statement, and ToList runs it before the
                    // context is disposed; a deferred query could not run after disposal.
                    var profiles = from s in dc.ECDSwitchProfile where s.SwitchId == this.SwitchId select s;
                    var targets = from tgt in dc.ECDSwitchProfileTarget where profiles.Any(profile => profile.SwitchProfileId == tgt.SwitchProfileId) select tgt;
                    return targets.ToList();
                }
            }
        }

        /// <summary>
        /// Updates the child collections.
        /// </summary>
        /// <param name="timing">The timing instance.</param>
        /// <param name="userSequences">The user sequences.</param>
        /// <param name="profiles">The profiles.</param>
        public void UpdateChildren(ECDSwitchTiming timing, IList<ECDSequence> userSequences, IList<ECDSwitchProfile> profiles)
        {
            // Replaces the cached children, so the getters skip the database and Save persists
            // these objects. Profiles are not decoded here, so their own values stand, and
            // EncodeProfiles packs them on the next Save.
            this._Timing = timing;
            this._UserSequences = userSequences;
            this._Profiles = profiles;
            this.AdjustFirmwareChange();
        }

        /// <summary>
        /// Determines if switch type supports slave switch.
        /// </summary>
        /// <param name="model">The device model.</param>
        /// <param name="gtin">The GTIN.</param>
        /// <returns></returns>
        public static bool SupportSlaveSwitch(DeviceModel model, int? gtin)
        {
            // The comparison with the nullable gtin is lifted, so a null gtin is never equal to
            // the number and gives false.
            return ((model == DeviceModel.Switch) && (gtin == 46204022));
        }

        public static bool SupportAdvancedTiming(int switchNo)
        {
            // Only switch number 0 reports support.
            return(switchNo == 0);
        }
    }
}
