/*
 * Describes one device template and loads the built-in defaults from an XML resource embedded in
 * the assembly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Dali.Data
{
    public class PointDeviceTemplate
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int DeviceType { get; set; }
        public string Manufacturer { get; set; }
        public short ActuatorType { get; set; }
        public short LampType { get; set; }
        public short LampCount { get; set; }
        public int SavingsId { get; set; }

        /// <summary>
        /// Deserializes a new list on each call. Returns null when the resource is absent, and
        /// malformed XML makes XmlSerializer throw InvalidOperationException.
        /// </summary>
        public static IList<PointDeviceTemplate> GetDefaultTemplates()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<PointDeviceTemplate>));
            using(System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Dali.Resources.PointDeviceTemplates.xml"))
            {
                if(stream != null)
                {
                    return serializer.Deserialize(stream) as IList<PointDeviceTemplate>;
                }
            }
            return null;
        }
    }
}
