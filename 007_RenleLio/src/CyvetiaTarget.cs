using System;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// One target of a switch, sensor or PE profile.
    /// </summary>
    public class CyvetiaTarget
    {
        [XmlAttribute("Target")]
        public byte Target;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaTarget()
        {
            Target = 0;
        }

        /// <summary>
        /// Constructor by target
        /// </summary>
        /// <param name="target"></param>
        public CyvetiaTarget(int target)
        {
            Target = (byte)target;
        }
    }
}
