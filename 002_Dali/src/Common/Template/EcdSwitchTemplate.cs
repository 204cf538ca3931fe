using System.Xml.Serialization;
using RenleLio;

namespace Dali.Common.Template
{
    /// <summary>
    /// Template of one enhanced switch.
    /// </summary>
    [XmlRoot("DeviceTemplate")]
    public class EcdSwitchTemplate : IDeviceTemplate
    {
        [XmlElement("Switch")]
        public CyvetiaSwitchECD Switch { get; set; }

        /// <summary>
        /// The switch of a Switch-model device, whose template is saved whole (DeviceTemplate).
        /// </summary>
        [XmlElement("Device")]
        public CyvetiaSwitchECD Device { get; set; }
    }
}
