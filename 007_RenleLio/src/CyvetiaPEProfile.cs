/*
 * Holds one profile's photo-electric settings for XML serialization. The scalar settings map to
 * XML attributes, and the targets sit in a private ArrayList exposed as the PETargets array. The
 * constructor fills MAX_TARGETS targets, each built with its index, so a new profile always starts
 * with four. When the serializer writes a profile it reads PETargets through the getter's copy;
 * when it reads one, it hands the whole array to the setter.
 */
using System;
using System.Collections.Generic;

using System.Collections;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// Photo-electric (lux) settings of one profile, with MAX_TARGETS targets. A PE sensor holds
    /// these as its profiles; a sensor profile holds one as its PE settings.
    /// </summary>
    public class CyvetiaPEProfile
    {
        /// <summary>
        /// Sets only how many targets the constructor creates; the PETargets setter does not check
        /// the count of an array it is given.
        /// </summary>
        public const int MAX_TARGETS = 4;

        /// <summary>
        /// List of targets
        /// </summary>
        private ArrayList listPETargets;

        [XmlAttribute("PE_RatioTarget1")]
        public byte m_RatioTarget1;

        [XmlAttribute("PE_RatioTarget2")]
        public byte m_RatioTarget2;

        [XmlAttribute("PE_RatioTarget3")]
        public byte m_RatioTarget3;

        [XmlAttribute("PE_RatioTarget4")]
        public byte m_RatioTarget4;

        [XmlAttribute("PE_Step")]
        public byte m_PE_Step;

        [XmlAttribute("PE_Tolerance")]
        public byte m_PE_Tolerance;

        [XmlAttribute("PE_ActionTime")]
        public byte m_PE_ActionTime;

        [XmlAttribute("PE_TwilightOff")]
        public int m_PE_TwilightOff;

        [XmlAttribute("PE_TwilightOn")]
        public int m_PE_TwilightOn;

        [XmlAttribute("S_TargetLuxHB")]
        public float sensor_target_lux_hb;

        [XmlAttribute("S_TargetLuxLB")]
        public int sensor_target_lux_lb;

        [XmlAttribute("S_LUX_Tolerance")]
        public int sensor_lux_tolerance;

        [XmlAttribute("S_LightActionTime")]
        public int sensor_light_action_time;

        [XmlAttribute("S_LightStepTime")]
        public int sensor_light_step_time;

        [XmlAttribute("S_QueryStatus")]
        public int sensor_query_status;

        [XmlAttribute("S_ComfortLevel")]
        public int sensor_comfort_level;

        [XmlAttribute("S_LUX_Range")]
        public int lux_sensor_range;

        [XmlAttribute("S_Mode")]
        public int _sensor_mode;

        public CyvetiaPEProfile()
        {
            this.listPETargets = new ArrayList();
            for (int index = 0; index < MAX_TARGETS; index++)
            {
                // Each target gets its position, 0 to 3, as its constructor argument.
                this.listPETargets.Add(new CyvetiaTarget(index));
            }
        }

        [XmlElement("PETargets")]
        public CyvetiaTarget[] PETargets
        {
            get
            {
                // Copies into a new array sized to the list, so replacing a slot in the returned
                // array leaves the profile's own list unchanged.
                CyvetiaTarget[] targets = new CyvetiaTarget[this.listPETargets.Count];
                this.listPETargets.CopyTo(targets);
                return targets;
            }
            set
            {
                // A null value keeps the current targets. Any other array replaces them whole.
                if (null == value)
                    return;
                // An empty array leaves the profile with no targets, and a longer array keeps
                // every element, even past MAX_TARGETS.
                this.listPETargets.Clear();
                this.listPETargets.AddRange(value);
            }
        }
    }
}
