// Stand-in for the client of the maker's update server (SoftwareUpdater), which can't be had: a
// check finds no new version, and a download downloads nothing.
namespace SoftwareUpdater
{
    using SoftwareUpdater.Models;

    public class SoftwareUpdateManager
    {
        /// <summary>The versions newer than curVersion that artifactUri lists: none here.</summary>
        public Artifacts executeSimpleGUICheck(string artifactUri, string curVersion, bool showErrors, bool showNoUpdate)
        {
            return new Artifacts();
        }

        /// <summary>Downloads and starts the given updates: nothing is downloaded here.</summary>
        public bool executeSimpleGUIDownload(string artifactUri, string curVersion, bool showErrors, Artifacts artifacts)
        {
            return false;
        }
    }
}

namespace SoftwareUpdater.Models
{
    using System.Collections.Generic;

    /// <summary>An update the server offers.</summary>
    public class Artifact
    {
    }

    /// <summary>The updates a check found.</summary>
    public class Artifacts : List<Artifact>
    {
    }
}
