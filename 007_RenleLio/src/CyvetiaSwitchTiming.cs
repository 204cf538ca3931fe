/*
 * Holds six byte-sized switch timing settings with XML attribute names and supports copying. The
 * default constructor sets the starting values, the copy constructor takes every field from
 * another instance, and Clone returns such a copy.
 */
using System;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    public class CyvetiaSwitchTiming : ICloneable
    {
        [XmlAttribute("Debounce")]
        public byte Debounce;

        [XmlAttribute("ShortPress")]
        public byte ShortPress;

        [XmlAttribute("LongPressStart")]
        public byte LongPressStart;

        [XmlAttribute("LongPressRepeat")]
        public byte LongPressRepeat;

        [XmlAttribute("ReleaseDebounce")]
        public byte ReleaseDebounce;

        [XmlAttribute("ShortCurcuitTime")]
        public byte ShortCurcuitTime;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaSwitchTiming()
        {
            // XmlSerializer creates instances through this constructor, so these values remain
            // whenever a document omits an attribute.
            Debounce = 5;
            ShortPress = 25;
            LongPressStart = 41;
            LongPressRepeat = 1;
            ReleaseDebounce = 10;
            ShortCurcuitTime = 8;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public CyvetiaSwitchTiming(CyvetiaSwitchTiming other)
        {
            // All fields are bytes, so this field-by-field copy shares nothing with its source.
            Debounce = other.Debounce;
            ShortPress = other.ShortPress;
            LongPressStart = other.LongPressStart;
            LongPressRepeat = other.LongPressRepeat;
            ReleaseDebounce = other.ReleaseDebounce;
            ShortCurcuitTime = other.ShortCurcuitTime;
        }

        public object Clone()
        {
            return new CyvetiaSwitchTiming(this);
        }
    }
}
