using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// Class CyvetiaPEECD keeps track of parameters specific for CyvetiaPE device.
    /// </summary>
    public class CyvetiaPEECD : ECG
    {
        #region Private Members
        /// <summary>
        /// Number of profiles the constructors create; the setter and copy constructor can leave a
        /// different count.
        /// </summary>
        public const int MAX_PROFILES = 4;

        private System.Collections.ArrayList listProfiles;
        #endregion

        /// <summary>
        /// PE Off On at Scene
        /// </summary>
        [XmlElement("S_PEOffOnScene")]
        public int sensor_PE_OffOnScence;

        /// <summary>
        /// Twilight Enabled
        /// </summary>
        [XmlAttribute("S_PE_Twilight_Enabled")]
        public int sensor_Lux_TwilightEnabled;

        /// <summary>
        /// Last shortfollow level requested
        /// </summary>
        public int sensor_last_on = 255;

        /// <summary>
        /// Lux Following (threshold level to activate short follow)
        /// </summary>
        [XmlAttribute("S_PE_LuxFollowing")]
        public int sensor_Lux_Following = 15;

        /// <summary>
        /// Twilight On (Threshold level to switch on light)
        /// </summary>
        [XmlAttribute("S_PE_Twilight_On")]
        public int sensor_Lux_TwilightOn = 100;

        /// <summary>
        /// Twilight Off (Threshold level to switch off light)
        /// </summary>
        [XmlAttribute("S_PE_Twilight_Off")]
        public int sensor_Lux_TwilightOff = 300;
        
        #region Constructors

        /// <summary>
        /// Parameterless constructor needed by XmlSerializer; the default profiles it adds are
        /// replaced when the Profiles element is read.
        /// </summary>
        public CyvetiaPEECD() : base(0, true)
        {
            listProfiles = new System.Collections.ArrayList();
            for (int i = 0; i < MAX_PROFILES; i++)
            {
                listProfiles.Add(new CyvetiaPEProfile());
            }
        }

        public CyvetiaPEECD(byte bAddress, bool bExtended) : base(bAddress, bExtended)
        {
            listProfiles = new System.Collections.ArrayList();
            for (int i = 0; i < MAX_PROFILES; i++)
            {
                listProfiles.Add(new CyvetiaPEProfile());
            }
        }

        public CyvetiaPEECD(CyvetiaPEECD other) : base(other)
        {
            listProfiles = new System.Collections.ArrayList();
            if (other != null)
            {
                sensor_PE_OffOnScence = other.sensor_PE_OffOnScence;
                sensor_Lux_TwilightEnabled = other.sensor_Lux_TwilightEnabled;
                sensor_last_on = other.sensor_last_on;
                sensor_Lux_Following = other.sensor_Lux_Following;
                sensor_Lux_TwilightOn = other.sensor_Lux_TwilightOn;
                sensor_Lux_TwilightOff = other.sensor_Lux_TwilightOff;
            }
            // A null source gives an empty profile list rather than MAX_PROFILES defaults.
            if (other != null && other.listProfiles != null)
            {
                // Adds the same profile objects, not copies, so the copy and the source share
                // profile state; a change to one profile shows in both.
                listProfiles.AddRange(other.listProfiles);
            }
        }

        #endregion

        /// <summary>
        /// Array of profiles data for the device.
        /// </summary>
        [XmlElement("Profiles")]
        public CyvetiaPEProfile[] Profiles
        {
            get
            {
                // Convert the ArrayList to an array of profiles
                CyvetiaPEProfile[] profiles = new CyvetiaPEProfile[listProfiles.Count];
                // Returns a new array each call, so replacing an element of it does not change the
                // list; the profile objects inside are still shared.
                listProfiles.CopyTo(profiles);
                return profiles;
            }

            set
            {
                // A null assignment is ignored and keeps the current profiles instead of clearing
                // them.
                if (value == null) return;

                // Convert the array of profiles into an ArrayList
                // The point of this ArrayList is that the actual assignment
                // does not have to worry about memory allocation, or
                // having the same size of array between source and destination

                CyvetiaPEProfile[] profiles = value;
                // The incoming array replaces the list whole, so its length sets the profile
                // count; it is not held to MAX_PROFILES.
                listProfiles.Clear();

                for (int i = 0; i < profiles.Length; i++)
                {
                    listProfiles.Add(profiles[i]);
                }
            }
        }
    }
}
