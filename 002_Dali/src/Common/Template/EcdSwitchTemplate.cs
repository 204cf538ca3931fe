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
    }
}
