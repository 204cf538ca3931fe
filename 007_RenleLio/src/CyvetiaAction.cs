using System;

using System.Xml;
using System.Xml.Serialization;

namespace RenleLio
{
    /// <summary>
    /// One action of a switch profile.
    /// </summary>
    public class CyvetiaAction
    {
        [XmlAttribute("Action")]
        public int Action;

        /// <summary>
        /// Default constructor
        /// </summary>
        public CyvetiaAction()
        {
            Action = 0;
        }
    }
}
