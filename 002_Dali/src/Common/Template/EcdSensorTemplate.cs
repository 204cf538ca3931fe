using System.Xml.Serialization;
using RenleLio;

namespace Dali.Common.Template
{
    /// <summary>
    /// Template of one sensor (the PIR and the multi-sensor models).
    /// </summary>
    [XmlRoot("DeviceTemplate")]
    public class EcdSensorTemplate : IDeviceTemplate
    {
        [XmlElement("Sensor")]
        public CyvetiaSensorECD Sensor { get; set; }
    }
}
