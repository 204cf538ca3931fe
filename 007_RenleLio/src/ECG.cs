/*
 * Base record for a controlled device: address, identity, status, version and switch fields
 * written as XML attributes, plus copying and a switch-count check. The switch and sensor types
 * call the address constructor. The copy constructor copies every field and is the base of their
 * copy constructors, while Clone makes a shallow member copy.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// Enable Control Gear
    /// </summary>
    public class ECG : ICloneable
    {
        public const byte DC0402_SWITCH_COUNT = 4;

        /// <summary>
        /// These values are stored cast to byte in SlaveType, and all of them fit in a byte.
        /// </summary>
        public enum SLAVE_TYPE : int
        {
            SingleSlave = 0,
            DoubleSlave = 0x1,
            RotarySlave = 0x02,
            AudioSpeaker = 0x03,
            Disabled = 0xFF
        }

        [XmlAttribute("Extended")]
        public bool Extended;

        [XmlAttribute("QueryResult")]
        public byte QueryResult;

        [XmlAttribute("Address")]
        public byte Address;

        [XmlAttribute("DeviceType")]
        public byte DeviceType;    

        [XmlIgnore]        
        public Nullable<int> gtin;
        /// <summary>
        /// XmlSerializer writes this attribute only when GTINSpecified returns true, so an unset
        /// gtin is left out rather than written as 0. Reading a GTIN attribute sets gtin through
        /// the setter.
        /// </summary>
        [XmlAttribute("GTIN")]
        public int GTIN 
        {
            // Reads as 0 when gtin is null; only GTINSpecified tells that apart from a stored 0.
            get { return gtin == null ? 0 : gtin.Value; }
            set { gtin = value; }
        }
        public Boolean GTINSpecified
        {
            get { return gtin != null; }
        }

        [XmlAttribute("Version")]
        public byte Version;

        [XmlAttribute("Status")]
        public byte Status;

        [XmlAttribute("Status2")]
        public byte Status2;

        [XmlAttribute("Groups")]
        public UInt16 Groups;

        [XmlAttribute("SerialNumber")]
        public UInt32 SerialNumber;

        [XmlAttribute("FirmwareVersion")]
        public UInt32 VersionNumber;

        [XmlAttribute("ExtendedVersion")]
        public UInt32 ExtendedVersion;

        [XmlAttribute("SwitchCount")]
        public byte SwitchCount;

        [XmlAttribute("SlaveType")]
        public byte SlaveType;

        [XmlAttribute("Location")]
        public String Location;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ECG()
        {
            DeviceType = 0xFF;        // SD not initialized
            VersionNumber = 0x0102;
            SlaveType = (byte)SLAVE_TYPE.Disabled;
            SwitchCount = 0; 
        }

        /// <summary>
        /// Constructor by address
        /// </summary>
        /// <param name="bAddress"></param>
        public ECG(byte bAddress, bool bExtended)
        {
            // Unlike the default constructor, this one leaves VersionNumber at 0 and sets
            // QueryResult to 2.
            Address = bAddress;
            Extended = bExtended;
            DeviceType = 0xFF;
            SlaveType = (byte)SLAVE_TYPE.Disabled;
            QueryResult = 2;
            SwitchCount = 0;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public ECG(ECG other)
        {
            this.Extended = other.Extended;
            this.QueryResult = other.QueryResult;
            this.Address = other.Address;
            this.DeviceType = other.DeviceType;
            // Copying the nullable keeps an unset GTIN unset in the copy.
            this.gtin = other.gtin;
            this.Version = other.Version;
            this.Status = other.Status;
            this.Status2 = other.Status2;
            this.Groups = other.Groups;
            this.SerialNumber = other.SerialNumber;
            this.VersionNumber = other.VersionNumber;
            this.ExtendedVersion = other.ExtendedVersion;
            this.SwitchCount = other.SwitchCount;
            this.SlaveType = other.SlaveType;
            this.Location = other.Location;
        }
        
        /// <summary>
        /// True only for exactly four switches; a CyvetiaDC0402ECD built with switchCount 3 returns
        /// false.
        /// </summary>
        public bool IsDC0402()
        {
            return this.SwitchCount == DC0402_SWITCH_COUNT ? true : false;
        }

        #region ICloneable Members
        /// <summary>
        /// Clone method
        /// </summary>
        /// <returns></returns>
        public virtual object Clone()
        {
            // This is a shallow copy, so reference fields are shared with the clone.
            // CyvetiaDC0402ECD overrides it.
            return this.MemberwiseClone();
        }
        #endregion
    }
}
