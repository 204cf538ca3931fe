using System.Xml.Serialization;
using RenleLio;

namespace Dali.Common.Template
{
    /// <summary>
    /// Template of one PE (lux) sensor.
    /// </summary>
    [XmlRoot("DeviceTemplate")]
    public class EcdSensorPETemplate : IDeviceTemplate
    {
        [XmlElement("SensorPE")]
        public CyvetiaPEECD SensorPE { get; set; }
    }
}
