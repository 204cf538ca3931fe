/*
 * Describes one timer template and loads the built-in defaults from an XML resource embedded in
 * the assembly.
 */
using System.Collections.Generic;
using Dali.Data;
using System.Xml.Serialization;

namespace Dali.Data
{
    public class TimerTemplate
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public int Duration { get; set; }
        public int Mask { get; set; }
        public int Style { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public int Interval { get; set; }


        /// <summary>
        /// Deserializes a new list on each call. Returns null if the resource stream is absent, and
        /// malformed XML makes XmlSerializer throw.
        /// </summary>
        public static IList<TimerTemplate> GetDefaultTemplates()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<TimerTemplate>));
            using(System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Dali.Resources.TimerTemplates.xml"))
            {
                if(stream != null)
                {
                    return serializer.Deserialize(stream) as IList<TimerTemplate>;
                }
            }
            return null;
        }
    }
}
