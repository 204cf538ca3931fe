using System.Xml.Serialization;
using RenleLio;

namespace Dali.Common.Template
{
    /// <summary>
    /// Template of a whole device; Device holds the device as its own class (a DC0402 with its
    /// switches, for one).
    /// </summary>
    [XmlRoot("DeviceTemplate")]
    [XmlInclude(typeof(CyvetiaSwitchECD))]
    [XmlInclude(typeof(CyvetiaSensorECD))]
    [XmlInclude(typeof(CyvetiaPEECD))]
    [XmlInclude(typeof(CyvetiaDC0402ECD))]
    public class DeviceTemplate : IDeviceTemplate
    {
        [XmlElement("Device")]
        public ECG Device { get; set; }
    }
}
