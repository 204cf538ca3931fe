/*
 * Models a controller with up to four switch configurations in a fixed array and makes deep copies
 * of it. The constructors size the array from ECG.DC0402_SWITCH_COUNT and fill its slots with new
 * switches. The copy constructor, which Clone uses, rebuilds each slot through an XML round trip
 * in CopySwitch, so the copy shares no switch objects with its source. Profiles exposes the array
 * to XmlSerializer, which writes it as repeated Switches elements.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;
using System.Xml.Serialization;


namespace RenleLio
{
    /// <summary>
    /// DC0402 has four switch profiles.
    /// </summary>
    public class CyvetiaDC0402ECD : ECG
    {
        /// <summary>
        /// Holds one switch per slot. Slots that were never filled stay null, and setting Profiles
        /// replaces the whole array.
        /// </summary>
        private CyvetiaSwitchECD[] _ListOfSwitches;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaDC0402ECD() : base(0, true)
        {
            this.SwitchCount = 4;
            this._ListOfSwitches = new CyvetiaSwitchECD[ECG.DC0402_SWITCH_COUNT];
            for (int index = 0; index < ECG.DC0402_SWITCH_COUNT; index++)
            {
                this._ListOfSwitches[index] = new CyvetiaSwitchECD();
            }
        }

        /// <summary>
        /// Construct a ECD with a number of switch defined.
        /// </summary>
        /// <param name="switchCount"></param>
        public CyvetiaDC0402ECD(byte switchCount)
            : base(0, true)
        {
            this.SwitchCount = switchCount;
            // The array always has DC0402_SWITCH_COUNT slots, whatever switchCount is. With
            // switchCount 2, slots 0 and 1 get switches and slots 2 and 3 stay null; a count above
            // four runs the loop past the end and throws IndexOutOfRangeException.
            this._ListOfSwitches = new CyvetiaSwitchECD[ECG.DC0402_SWITCH_COUNT];
            for (int index = 0; index < this.SwitchCount; index++)
            {
                this._ListOfSwitches[index] = new CyvetiaSwitchECD();
            }
        }

        /// <summary>
        /// ECD with address and extended address
        /// </summary>
        /// <param name="bAddress"></param>
        /// <param name="bExtended"></param>
        public CyvetiaDC0402ECD(byte bAddress, bool bExtended) : base(bAddress, bExtended)
        {
            this.SwitchCount = ECG.DC0402_SWITCH_COUNT;
            this._ListOfSwitches = new CyvetiaSwitchECD[ECG.DC0402_SWITCH_COUNT];
            for (int index = 0; index < ECG.DC0402_SWITCH_COUNT; index++)
            {
                this._ListOfSwitches[index] = new CyvetiaSwitchECD();
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public CyvetiaDC0402ECD(CyvetiaDC0402ECD other)
            : base(other)
        {
            this._ListOfSwitches = new CyvetiaSwitchECD[other._ListOfSwitches.Length];
            // CopyTo copies only references, so the loop below must replace each slot with its own
            // copy, or both objects would edit the same switches.
            other._ListOfSwitches.CopyTo(this._ListOfSwitches, 0);
            for (int index = 0; index < this._ListOfSwitches.Length; index++)
            {
                this._ListOfSwitches[index] = CopySwitch(this._ListOfSwitches[index]);
            }
        }

        /// <summary>
        /// Makes an independent copy of a switch through its XML form.
        /// </summary>
        private static CyvetiaSwitchECD CopySwitch(CyvetiaSwitchECD source)
        {
            if (source == null)
            {
                return null;
            }
            // Using the runtime type keeps the fields of any derived switch type in the copy. Only
            // members that XmlSerializer writes survive the round trip.
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return (CyvetiaSwitchECD)serializer.Deserialize(stream);
            }
        }

        [XmlElement("Switches")]
        public CyvetiaSwitchECD[] Profiles
        {
            get
            {
                return this._ListOfSwitches;
            }
            set
            {
                // Stores the caller's array without copying it, so later changes to that array
                // show through this object.
                this._ListOfSwitches = value;
            }
        }

        #region ICloneable Members
        public override object Clone()
        {
            // Unlike ECG.Clone, this returns a copy whose switches are independent of the
            // original.
            return new CyvetiaDC0402ECD(this);
        }
        #endregion
    }
}
