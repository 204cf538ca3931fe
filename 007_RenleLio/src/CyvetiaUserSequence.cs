using System;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// A sequence of three actions with a delay after each of the first two, used as a switch's
    /// user sequence and as a profile's own sequence.
    /// </summary>
    public class CyvetiaUserSequence
    {
        [XmlAttribute("Action01")]
        public byte m_Action01;

        [XmlAttribute("Delay01")]
        public byte m_Delay01;

        [XmlAttribute("Action02")]
        public byte m_Action02;

        [XmlAttribute("Delay02")]
        public byte m_Delay02;

        [XmlAttribute("Action03")]
        public byte m_Action03;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaUserSequence()
        {
            m_Action01 = 0;
            m_Delay01 = 0;
            m_Action02 = 0;
            m_Delay02 = 0;
            m_Action03 = 0;
        }
    }
}
