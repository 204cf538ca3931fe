using System;
using System.Collections.Generic;

using System.Collections;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// Enhanced switch, with MAX_PROFILES profiles and MAX_USER_SEQUENCES user sequences.
    /// </summary>
    public class CyvetiaSwitchECD : ECG
    {
        public const int MAX_PROFILES = 4;

        public const int MAX_USER_SEQUENCES = 2;

        [XmlAttribute("S_AllcTarget")]
        public int sensor_allc_target;

        [XmlAttribute("S_ComfortTargets")]
        public int sensor_comfort_target;

        [XmlAttribute("SW_OverrideSequence")]
        public int switch_override_sequence;

        [XmlAttribute("SW_SequenceTrigger")]
        public int switch_sequence_trigger;

        [XmlAttribute("SW_EnableOnAndUp")]
        public int switch_Enable_ONandUp;

        [XmlAttribute("SW_LedColor")]
        public int switch_LedColor;

        [XmlAttribute("SW_EnhancedToggleReset")]
        public int switch_Enhanced_Toggle_Reset;

        [XmlAttribute("SW_PowerOnMode")]
        public int switch_PowerOnMode;

        /// <summary>
        /// Never null after construction. A file without SwitchTiming keeps the default timing.
        /// </summary>
        [XmlElement("SwitchTiming")]
        public CyvetiaSwitchTiming SwitchTiming;

        private ArrayList listProfiles;

        private ArrayList listSequences;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaSwitchECD() : base(0, true)
        {
            this.Initialise();
        }

        /// <summary>
        /// ECD with address and extended address
        /// </summary>
        /// <param name="bAddress"></param>
        /// <param name="bExtended"></param>
        public CyvetiaSwitchECD(byte bAddress, bool bExtended) : base(bAddress, bExtended)
        {
            this.Initialise();
        }

        private void Initialise()
        {
            this.SwitchTiming = new CyvetiaSwitchTiming();
            this.listProfiles = new ArrayList();
            for (int index = 0; index < CyvetiaSwitchECD.MAX_PROFILES; index++)
            {
                this.listProfiles.Add(new CyvetiaSwitchProfile());
            }
            this.listSequences = new ArrayList();
            for (int index = 0; index < CyvetiaSwitchECD.MAX_USER_SEQUENCES; index++)
            {
                this.listSequences.Add(new CyvetiaUserSequence());
            }
        }

        /// <summary>
        /// Switch profiles.
        /// </summary>
        [XmlElement("Profiles")]
        public CyvetiaSwitchProfile[] Profiles
        {
            get
            {
                CyvetiaSwitchProfile[] profiles = new CyvetiaSwitchProfile[this.listProfiles.Count];
                this.listProfiles.CopyTo(profiles);
                return profiles;
            }
            set
            {
                // A null value keeps the current profiles. Any other array replaces them whole.
                if (null == value)
                    return;
                this.listProfiles.Clear();
                this.listProfiles.AddRange(value);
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
                CyvetiaUserSequence[] sequences = new CyvetiaUserSequence[this.listSequences.Count];
                this.listSequences.CopyTo(sequences);
                return sequences;
            }
            set
            {
                // A null value keeps the current sequences. Any other array replaces them whole.
                if (null == value)
                    return;
                this.listSequences.Clear();
                this.listSequences.AddRange(value);
            }
        }
    }
}
