// Stand-in for the maker's application library (Lorsalix.App): what installing a database runs: its version
// and the scripts that make it, in order (read from XML).
namespace Lorsalix.App.Common.Update
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [XmlRoot("InstallManifest")]
    public class InstallManifest
    {
        public InstallManifest()
        {
            Scripts = new List<string>();
        }

        /// <summary>The version of the database the scripts make.</summary>
        [XmlAttribute]
        public string Version { get; set; }

        [XmlArray("Scripts"), XmlArrayItem("Script")]
        public List<string> Scripts { get; set; }

        [XmlIgnore]
        public IManifestResourceProvider ResourceProvider { get; set; }
    }
}
