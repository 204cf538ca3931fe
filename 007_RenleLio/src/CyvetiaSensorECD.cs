/*
 * Holds the configuration of an occupancy and light sensor: timing and behaviour values as XML
 * attributes or elements, a sensor switch, four sensor profiles and two user sequences. The
 * profiles and sequences live in private ArrayLists that XmlSerializer does not see, so they are
 * written and read only through the Profiles and UserSequences array properties. Those getters
 * hand out a fresh array, and the setters refill the list. Both address constructors fill the
 * lists with default objects and a new switch. The copy constructor copies every value field but
 * shares the profile, sequence and switch objects with its source.
 */
using System;
using System.Collections.Generic;

using System.Collections;

using System.Xml;
using System.Xml.Serialization;


namespace RenleLio
{
    /// <summary>
    /// Occupancy / Light Sensor
    /// </summary>
    public class CyvetiaSensorECD : ECG
    {
        /// <summary>
        /// Sets how many default profiles the constructors create. The Profiles setter does not
        /// enforce this count, so a deserialized document may leave more or fewer.
        /// </summary>
        public const int MAX_PROFILES = 4;

        public const int MAX_USER_SEQUENCES = 2;

        /// <summary>
        /// The timing fields below have no initializer and no constructor sets them, so a new
        /// sensor starts with 0 in each until a document or caller sets them.
        /// </summary>
        [XmlAttribute("DebounceTime")]
        public int DebounceT;

        [XmlAttribute("SpDebounceTime")]
        public int spDebounceT;

        [XmlAttribute("DebounceReleaseTime")]
        public int debounceReleaseT;

        [XmlAttribute("ShortTime")]
        public int shortTime;

        [XmlAttribute("LongPressStart")]
        public int longPressStart;

        [XmlAttribute("LongPressRepeat")]
        public int longPressRepeatRate;

        /// <summary>
        /// Fields with initializers get these values before any constructor body runs; the copy
        /// constructor and deserialization then overwrite them.
        /// </summary>
        [XmlElement("S_Enable_Motion_On")]
        public int sensor_motion_on = 255;

        [XmlElement("S_triggered_by_others")]
        public int sensor_triggered_by_others = 255;

        [XmlElement("S_last_on")]
        public int sensor_last_on = 255;

        [XmlAttribute("S_AllcTarget")]
        public int sensor_allc_target;

        [XmlAttribute("S_ComfortTargets")]
        public int sensor_comfort_target;

        [XmlAttribute("S_PE_LuxFollowing")]
        public int sensor_Lux_Following = 0x0f;

        [XmlAttribute("S_PE_Twilight_On")]
        public int sensor_Lux_TwilightOn = 100;

        [XmlAttribute("S_PE_Twilight_Off")]
        public int sensor_Lux_TwilightOff = 300;

        [XmlElement("SensorSwitch")]
        public CyvetiaSwitchECD m_SensorSwitch;

        [XmlAttribute("PermissionMode")]
        public int sensor_PermmisionMode = 255;

        [XmlElement("S_PEOffOnScene")]
        public int sensor_PE_OffOnScence;

        [XmlAttribute("SensorPing")]
        public int sensor_Ping = 0x01;

        [XmlAttribute("SensorPowerOnMode")]
        public int sensor_PowerOnMode = 0x01;

        [XmlAttribute("S_PE_Twilight_Enabled")]
        public int sensor_Lux_TwilightEnabled;

        [XmlAttribute("S_PE_Twilight_Use_Pir")]
        public int sensor_Lux_TwilightUsePir;

        [XmlAttribute("SensorLegacyMode")]
        public bool sensor_IsLegacyMode;

        /// <summary>
        /// This list is private and untyped, so it is not serialized directly; the Profiles
        /// property carries it.
        /// </summary>
        private ArrayList listProfiles;

        private ArrayList listSequenes;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaSensorECD() : base(0, true)
        {
            this.listProfiles = new ArrayList();
            for (int index = 0; index < CyvetiaSensorECD.MAX_PROFILES; index++)
            {
                this.listProfiles.Add(new CyvetiaSensorProfile());
            }
            this.listSequenes = new ArrayList();
            for (int index = 0; index < CyvetiaSensorECD.MAX_USER_SEQUENCES; index++)
            {
                this.listSequenes.Add(new CyvetiaUserSequence());
            }
            this.m_SensorSwitch = new CyvetiaSwitchECD();
        }

        /// <summary>
        /// ControlGear with address and extended address
        /// </summary>
        /// <param name="bAddress"></param>
        /// <param name="bExtended"></param>
        public CyvetiaSensorECD(byte bAddress, bool bExtended) : base(bAddress,bExtended)
        {
            this.listProfiles = new ArrayList();
            for (int index = 0; index < CyvetiaSensorECD.MAX_PROFILES; index++)
            {
                this.listProfiles.Add(new CyvetiaSensorProfile());
            }
            this.listSequenes = new ArrayList();
            for (int index = 0; index < CyvetiaSensorECD.MAX_USER_SEQUENCES; index++)
            {
                this.listSequenes.Add(new CyvetiaUserSequence());
            }
            this.m_SensorSwitch = new CyvetiaSwitchECD();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public CyvetiaSensorECD(CyvetiaSensorECD other) : base(other)
        {
            this.DebounceT = other.DebounceT;
            this.spDebounceT = other.spDebounceT;
            this.debounceReleaseT = other.debounceReleaseT;
            this.shortTime = other.shortTime;
            this.longPressStart = other.longPressStart;
            this.longPressRepeatRate = other.longPressRepeatRate;
            this.sensor_motion_on = other.sensor_motion_on;
            this.sensor_triggered_by_others = other.sensor_triggered_by_others;
            this.sensor_last_on = other.sensor_last_on;
            this.sensor_allc_target = other.sensor_allc_target;
            this.sensor_comfort_target = other.sensor_comfort_target;
            this.sensor_Lux_Following = other.sensor_Lux_Following;
            this.sensor_Lux_TwilightOn = other.sensor_Lux_TwilightOn;
            this.sensor_Lux_TwilightOff = other.sensor_Lux_TwilightOff;
            this.sensor_PermmisionMode = other.sensor_PermmisionMode;
            this.sensor_PE_OffOnScence = other.sensor_PE_OffOnScence;
            this.sensor_Ping = other.sensor_Ping;
            this.sensor_PowerOnMode = other.sensor_PowerOnMode;
            this.sensor_Lux_TwilightEnabled = other.sensor_Lux_TwilightEnabled;
            this.sensor_Lux_TwilightUsePir = other.sensor_Lux_TwilightUsePir;
            this.sensor_IsLegacyMode = other.sensor_IsLegacyMode;
            // The new ArrayList is a separate list but holds the same profile and sequence objects
            // as the source, so editing a profile in one sensor also changes it in the other.
            this.listProfiles = new ArrayList(other.listProfiles);
            this.listSequenes = new ArrayList(other.listSequenes);
            // The switch is shared by reference, not copied.
            this.m_SensorSwitch = other.m_SensorSwitch;
        }


        /// <summary>
        /// Cyvetia sensor profiles - there are four profiles defined. 
        /// </summary>
        [XmlElement("Profiles")]
        public CyvetiaSensorProfile[] Profiles
        {
            get
            {
                // Returns a new array on each call, so replacing an entry in the result leaves the
                // list unchanged, while editing a profile in it affects this sensor.
                CyvetiaSensorProfile[] profiles = new CyvetiaSensorProfile[this.listProfiles.Count];
                this.listProfiles.CopyTo(profiles);
                return profiles;
            }
            set
            {
                // A null assignment is ignored and keeps the current profiles; an empty array
                // clears them all.
                if (null == value)
                    return;
                CyvetiaSensorProfile[] profiles = value;
                // Clearing first means a non-null array replaces the four default profiles instead
                // of adding to them, which is how a deserialized document's profiles take their
                // place.
                this.listProfiles.Clear();
                foreach (CyvetiaSensorProfile profile in profiles)
                {
                    this.listProfiles.Add(profile);
                }
            }
        }

        /// <summary>
        /// User defined sequences.
        /// </summary>
        [XmlElement("UserSequences")]
        public CyvetiaUserSequence[] UserSequences
        {
            get
            {
                // Behaves like the Profiles getter: a new array each call, holding shared sequence
                // objects.
                CyvetiaUserSequence[] sequences = new CyvetiaUserSequence[this.listSequenes.Count];
                this.listSequenes.CopyTo(sequences);
                return sequences;
            }
            set
            {
                // Follows the same rules as the Profiles setter: null is ignored, and anything
                // else replaces the whole list.
                if (null == value)
                    return;
                CyvetiaUserSequence[] sequences = value;
                this.listSequenes.Clear();
                foreach (CyvetiaUserSequence sequence in sequences)
                {
                    this.listSequenes.Add(sequence);
                }
            }
        }
    }
}
